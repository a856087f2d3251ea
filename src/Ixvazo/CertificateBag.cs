/*
 * Pairs one parsed certificate with the local key ID and friendly name read from its bag, and
 * caches thumbprint strings that are computed from the certificate the first time each is asked
 * for.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	internal sealed class CertificateBag
	{
		internal CertificateChoice Certificate;
		internal bool HasPrivateKey;
		internal string LocalKeyId = "";
		internal string FriendlyName = "";
		internal string Md5Thumbprint = "";
		internal string Sha1Thumbprint = "";
		internal string Sha256Thumbprint = "";

		public CertificateBag()
		{
		}

		/// <summary>
		/// An empty cached value means the thumbprint has not been computed yet. With no
		/// certificate, the method returns "" and tries again on the next call. The hash covers the
		/// bytes returned by Certificate.IsIncludeHeader().
		/// </summary>
		public string ComputeMd5Thumbprint()
		{
			if (this.Md5Thumbprint.Length == 0 && this.Certificate != null)
			{
				this.Md5Thumbprint = CertificateEncoding.ComputeHashHex("MD5", this.Certificate.IsIncludeHeader());
			}
			return this.Md5Thumbprint;
		}

		public string ComputeSha1Thumbprint()
		{
			if (this.Sha1Thumbprint.Length == 0 && this.Certificate != null)
			{
				this.Sha1Thumbprint = CertificateEncoding.ComputeHashHex("SHA1", this.Certificate.IsIncludeHeader());
			}
			return this.Sha1Thumbprint;
		}

		public string ComputeSha256Thumbprint()
		{
			if (this.Sha256Thumbprint.Length == 0 && this.Certificate != null)
			{
				this.Sha256Thumbprint = CertificateEncoding.ComputeHashHex("SHA256", this.Certificate.IsIncludeHeader());
			}
			return this.Sha256Thumbprint;
		}

		internal static int[] Flags = null;

	}
}
