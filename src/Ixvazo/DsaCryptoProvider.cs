using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// DSA on the platform's DSA. A key pair of KeySize bits is generated on first use unless
	/// parameters were imported; changing KeySize drops the current key.
	/// </summary>
	internal class DsaCryptoProvider : AsymmetricAlgorithm
	{
		private DSA dsa;

		public DsaCryptoProvider()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 3072, 64) };
			KeySizeValue = 1024;
		}

		public override int KeySize
		{
			get
			{
				return dsa == null ? KeySizeValue : dsa.KeySize;
			}
			set
			{
				base.KeySize = value;
				Release();
			}
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return "DSA";
			}
		}

		protected DSA Current
		{
			get
			{
				if (dsa == null)
				{
					try
					{
						dsa = DSA.Create(KeySizeValue);
					}
					catch (CryptographicException ex)
					{
						throw new CryptoException2("Cannot create DSA key: " + ex.Message);
					}
				}
				return dsa;
			}
		}

		protected void SetCurrent(DSA value)
		{
			Release();
			dsa = value;
			KeySizeValue = value.KeySize;
		}

		protected void Release()
		{
			if (dsa != null)
			{
				dsa.Dispose();
				dsa = null;
			}
		}

		/// <summary>
		/// Exports the key, generating one first when none is set.
		/// </summary>
		public DSAParameters ExportParameters(bool includePrivateParameters)
		{
			try
			{
				return Current.ExportParameters(includePrivateParameters);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException2(ex.Message);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Release();
			}
			base.Dispose(disposing);
		}
	}
}
