namespace Ixvazo
{
	using System;

	/// <summary>
	/// Elliptic-curve key as curve id (the version: 0 P-256, 1 P-384, 2 P-521, 10 secp256k1 and
	/// the other CertificateKey ids) plus the big-endian public coordinates and private scalar.
	/// An Edwards or Montgomery key (Ed25519, X25519, ...) keeps its raw public key as X and its
	/// raw private key as D, and has no Y.
	/// </summary>
	internal sealed class EcKeyPair
	{
		private int version;
		private byte[] publicX;
		private byte[] publicY;
		private byte[] privateD;

		public EcKeyPair()
		{
			this.ResetKey();
		}

		/// <summary>Clears the coordinates and the private scalar; the curve id returns to 0.</summary>
		public void ResetKey()
		{
			this.version = 0;
			this.publicX = null;
			this.publicY = null;
			this.privateD = null;
		}

		public int GetVersion()
		{
			return this.version;
		}

		public void SetVersion(int value)
		{
			this.version = value;
		}

		/// <summary>True when the key holds no public point.</summary>
		public bool IsKeyEmpty()
		{
			return IsEmpty(this.publicX) || (IsPoint() && IsEmpty(this.publicY));
		}

		private bool IsPoint()
		{
			CertificateKey key = new CertificateKey();
			key.curveId = this.version;
			return key.IsWeierstrassCurve();
		}

		/// <summary>True when the key holds no private scalar (the public point may be present).</summary>
		public bool IsPublicKeyMissing()
		{
			return IsEmpty(this.privateD);
		}

		public byte[] GetPublicX()
		{
			return this.publicX;
		}

		public byte[] GetPublicY()
		{
			return this.publicY;
		}

		public byte[] GetPrivateD()
		{
			return this.privateD;
		}

		public void SetPublicXRange(byte[] data, int offset, int length)
		{
			this.publicX = Slice(data, offset, length);
		}

		public void SetPublicYRange(byte[] data, int offset, int length)
		{
			this.publicY = Slice(data, offset, length);
		}

		public void SetPrivateDRange(byte[] data, int offset, int length)
		{
			this.privateD = Slice(data, offset, length);
		}

		/// <summary>
		/// Takes the curve id and public point of another key; the private scalar is dropped.
		/// </summary>
		public void CopyPublicPartFrom(EcKeyPair other)
		{
			this.version = other.version;
			this.publicX = Copy(other.publicX);
			this.publicY = Copy(other.publicY);
			this.privateD = null;
		}

		/// <summary>
		/// Takes the curve id and public point of a CertificateKey, and its private scalar when
		/// includePrivate is set.
		/// </summary>
		public void LoadKeyParams(CertificateKey key, bool includePrivate)
		{
			this.version = key.curveId;
			this.publicX = Copy(key.IsWeierstrassCurve() ? key.publicX : key.rawPublicKey);
			this.publicY = key.IsWeierstrassCurve() ? Copy(key.publicY) : null;
			this.privateD = includePrivate ? Copy(key.IsWeierstrassCurve() ? key.privateScalar : key.rawPrivateKey) : null;
		}

		/// <summary>
		/// Writes the curve id and public point into a new CertificateKey, with the private scalar
		/// when includePrivate is set.
		/// </summary>
		public void ExportKeyParams(ref CertificateKey key, bool includePrivate)
		{
			key = new CertificateKey();
			key.curveId = this.version;
			if (!key.IsWeierstrassCurve())
			{
				key.rawPublicKey = Copy(this.publicX);
				key.rawPrivateKey = includePrivate ? Copy(this.privateD) : null;
				return;
			}
			key.publicX = Copy(this.publicX);
			key.publicY = Copy(this.publicY);
			if (includePrivate)
			{
				key.privateScalar = Copy(this.privateD);
			}
		}

		private static bool IsEmpty(byte[] value)
		{
			return value == null || value.Length == 0;
		}

		private static byte[] Copy(byte[] value)
		{
			return value == null ? null : (byte[])value.Clone();
		}

		private static byte[] Slice(byte[] data, int offset, int length)
		{
			if (data == null)
			{
				return null;
			}
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, length);
			return result;
		}
	}
}
