/*
 * Wraps an AsymmetricAlgorithm and forwards key-size, key import and export, encryption,
 * decryption, signing and verifying calls to it. Every method except GetAlgorithm, GetKeySize and
 * SetKeySize casts the algorithm to RsaProvider, so those calls need that type and otherwise fail
 * with InvalidCastException. In the key-size methods, CryptoException2 is rethrown as
 * PgpException.
 */
namespace Ixvazo
{
	internal sealed class AsymmetricKeyWrapper
	{
		private System.Security.Cryptography.AsymmetricAlgorithm algorithm;
		/// <summary>
		/// Set by the two-argument constructor and by SetKeySize, but GetKeySize asks the algorithm
		/// for its size and never reads this field.
		/// </summary>
		private int keySize;

		internal AsymmetricKeyWrapper(System.Security.Cryptography.AsymmetricAlgorithm a)
		{
			algorithm = a;
		}

		internal AsymmetricKeyWrapper(System.Security.Cryptography.AsymmetricAlgorithm a, int b)
		{
			algorithm = a;
			keySize = b;
		}

		protected internal System.Security.Cryptography.AsymmetricAlgorithm GetAlgorithm()
		{
			return algorithm;
		}

		public int GetKeySize()
		{
			try
			{
				return CryptoUtilities.GetAsymmetricKeySize(algorithm);
			}
			catch (CryptoException2 b)
			{
				throw new PgpException(b);
			}
		}

		public void SetKeySize(int a)
		{
			try
			{
				CryptoUtilities.SetAsymmetricKeySize(algorithm, a);
				// The field changes only after the provider accepts the size, so a rejected value
				// leaves it as it was.
				keySize = a;
			}
			catch (CryptoException2 b)
			{
				throw new PgpException(b);
			}
		}

		/// <summary>
		/// Only clears the provider's keys; RsaOperation follows this with ExportParametersCore,
		/// which calls ExportOrGenerateKey, to get usable parameters.
		/// </summary>
		public void GenerateKey()
		{
			((RsaProvider)algorithm).ClearKeys();
		}

		public void ImportParameters(System.Security.Cryptography.RSAParameters a)
		{
			((RsaProvider)algorithm).ImportKeyParameters(a);
		}

		public System.Security.Cryptography.RSAParameters ExportParameters(bool a)
		{
			return ExportParametersCore(a, true);
		}

		public System.Security.Cryptography.RSAParameters ExportParametersCore(bool a, bool b)
		{
			return ((RsaProvider)algorithm).ExportOrGenerateKey(a, b);
		}

		public byte[] EncryptData(byte[] a, bool b, byte[] c, object d, string e)
		{
			return ((RsaProvider)algorithm).EncryptWithOaepParameters(a, b, c, d, e);
		}

		public byte[] DecryptData(byte[] a, bool b, byte[] c, object d, string e)
		{
			return ((RsaProvider)algorithm).DecryptWithOaepParameters(a, b, c, d, e);
		}

		public byte[] SignValue(byte[] a, string b, bool c, int d)
		{
			return ((RsaProvider)algorithm).SignWithOptions(a, b, c, b, d);
		}

		public bool VerifyValue(byte[] a, string b, byte[] c, bool d, int e, bool f)
		{
			return ((RsaProvider)algorithm).VerifyHashCore(a, b, c, d, b, e, f);
		}
	}
}
