/*
 * Holds an AsymmetricAlgorithm and forwards each operation to it as YH, adding nothing but the
 * cast. Apart from c, which returns the stored algorithm, every member casts on each call, so an
 * algorithm that is not a YH fails with InvalidCastException at first use rather than at
 * construction.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
namespace talvoria
{
	internal sealed class RTz
	{
		private AsymmetricAlgorithm algorithm;

		internal RTz(AsymmetricAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		protected internal AsymmetricAlgorithm c()
		{
			return this.algorithm;
		}

		public void q(int curve)
		{
			((YH)this.algorithm).a(curve);
		}

		public int f()
		{
			return ((YH)this.algorithm).Y();
		}

		public void X()
		{
			((YH)this.algorithm).R();
		}

		public void D(byte[] keyBlob)
		{
			((YH)this.algorithm).Di(keyBlob);
		}

		public YY f(bool includePrivateKey)
		{
			return ((YH)this.algorithm).q(includePrivateKey);
		}

		public byte[] s(bool includePrivateKey, bool forKeyAgreement)
		{
			return ((YH)this.algorithm).L(includePrivateKey, forKeyAgreement);
		}

		public void n(byte[] context)
		{
			((YH)this.algorithm).w(context);
		}

		public bool w()
		{
			return ((YH)this.algorithm).q();
		}

		public void c(bool usePrehash)
		{
			((YH)this.algorithm).s(usePrehash);
		}

		public void a(bool useInternalApi)
		{
			((YH)this.algorithm).v(useInternalApi);
		}

		public bool n()
		{
			return ((YH)this.algorithm).g();
		}

		public void e(bool strict)
		{
			((YH)this.algorithm).K(strict);
		}

		public bool Y()
		{
			return ((YH)this.algorithm).p();
		}

		public void s(YY key)
		{
			((YH)this.algorithm).z(key);
		}

		public void Y(int format)
		{
			((YH)this.algorithm).R(format);
		}

		public byte[] B(byte[] hash)
		{
			return ((YH)this.algorithm).DD(hash);
		}

		public bool h(byte[] hash, byte[] signature)
		{
			return ((YH)this.algorithm).Y(hash, signature);
		}

		/// <summary>
		/// Forwards the Concat key-agreement inputs in the order RTC.QG gathers them, with the hash
		/// algorithm passed as a name string.
		/// </summary>
		public byte[] T(YY key, string hashAlgorithm, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			return ((YH)this.algorithm).v(key, hashAlgorithm, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
		}

		/// <summary>
		/// kdf is RTC's keyAgreementKdf; when it is 12, prepend and append carry the TLS label and
		/// seed.
		/// </summary>
		public byte[] f(YY key, int kdf, byte[] prepend, byte[] append, byte[] hmacKey)
		{
			return ((YH)this.algorithm).e(key, kdf, prepend, append, hmacKey);
		}

		public byte[] p(byte[] data)
		{
			return ((YH)this.algorithm).Dx(data);
		}

		public bool p(byte[] data, byte[] signature)
		{
			return ((YH)this.algorithm).v(data, signature);
		}

		/// <summary>
		/// RTC.ProcessData calls this before any of the cipher calls below and always passes false
		/// for option.
		/// </summary>
		public void V(byte[] iv, int encryptionKeySize, int hmacKeySize, int encryptionAlgorithm, int macHashAlgorithm, int kdfHashAlgorithm, byte[] hmacOptionalInfo, int kdf, byte[] kdfOptionalInfo, bool option, bool encrypt, bool useOldKeyDerivation)
		{
			((YH)this.algorithm).X(iv, encryptionKeySize, hmacKeySize, encryptionAlgorithm, macHashAlgorithm, kdfHashAlgorithm, hmacOptionalInfo, kdf, kdfOptionalInfo, option, encrypt, useOldKeyDerivation);
		}

		public byte[] J(byte[] data)
		{
			return ((YH)this.algorithm).DG(data);
		}

		public byte[] I(byte[] data)
		{
			return ((YH)this.algorithm).DK(data);
		}

		/// <summary>
		/// RTC uses T with offset and count for each encryption chunk and s() for the final one; J
		/// with offset and count and J() form the decryption pair.
		/// </summary>
		public byte[] T(byte[] buffer, int offset, int count)
		{
			return ((YH)this.algorithm).v(buffer, offset, count);
		}

		public byte[] J(byte[] buffer, int offset, int count)
		{
			return ((YH)this.algorithm).s(buffer, offset, count);
		}

		public byte[] s()
		{
			return ((YH)this.algorithm).T();
		}

		public byte[] J()
		{
			return ((YH)this.algorithm).K();
		}
	}
}
