using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// The 36-byte MD5 digest followed by the SHA-1 digest of the same data.
	/// </summary>
	internal sealed class Md5Sha1Algorithm : HashAlgorithm
	{
		private IncrementalHash md5;
		private IncrementalHash sha1;

		public Md5Sha1Algorithm()
		{
			HashSizeValue = 288;
			md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
			sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
		}

		public override void Initialize()
		{
			md5.GetHashAndReset();
			sha1.GetHashAndReset();
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			md5.AppendData(array, offset, count);
			sha1.AppendData(array, offset, count);
		}

		protected override byte[] HashFinal()
		{
			byte[] result = new byte[36];
			Array.Copy(md5.GetHashAndReset(), 0, result, 0, 16);
			Array.Copy(sha1.GetHashAndReset(), 0, result, 16, 20);
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				md5.Dispose();
				sha1.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
