/*
 * Adapts a System.Security.Cryptography.AsymmetricAlgorithm for DSA use. Key-size reads and
 * changes go through CryptoUtilities, and a CryptoException2 from them is rethrown as
 * PgpException. Every DSA operation casts the held algorithm to IDsaAlgorithm, so the object
 * passed in must implement that interface or those calls throw InvalidCastException.
 */
namespace Ixvazo
{
	internal sealed class DsaAlgorithmWrapper
	{
		private int keySize;
		private System.Security.Cryptography.AsymmetricAlgorithm algorithm;

		internal DsaAlgorithmWrapper(System.Security.Cryptography.AsymmetricAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		internal DsaAlgorithmWrapper(System.Security.Cryptography.AsymmetricAlgorithm algorithm, int keySize)
		{
			this.algorithm = algorithm;
			this.keySize = keySize;
		}

		protected internal System.Security.Cryptography.AsymmetricAlgorithm GetAlgorithm()
		{
			return algorithm;
		}

		public int GetKeySize()
		{
			int result;
			try
			{
				result = CryptoUtilities.GetAsymmetricKeySize(algorithm);
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
			return result;
		}

		public void SetKeySize(int size)
		{
			try
			{
				CryptoUtilities.SetAsymmetricKeySize(algorithm, size);
				// The field changes only after the algorithm accepts the size, so a failing size
				// leaves it as it was.
				keySize = size;
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		public void Reset()
		{
			((IDsaAlgorithm)algorithm).Reset();
		}

		public void ImportParameters(System.Security.Cryptography.DSAParameters parameters)
		{
			((IDsaAlgorithm)algorithm).ImportParameters(parameters);
		}

		public System.Security.Cryptography.DSAParameters ExportParameters(bool includePrivate)
		{
			// This export always asks for normalized parameters; ExportParametersCore lets the
			// caller skip normalization, as DsaSigner.GenerateKey does.
			return ExportParametersCore(includePrivate, true);
		}

		public System.Security.Cryptography.DSAParameters ExportParametersCore(bool includePrivate, bool normalize)
		{
			return ((IDsaAlgorithm)algorithm).ExportParameters(includePrivate, normalize);
		}

		/// <summary>
		/// The format is state on the algorithm, so it is set on every call before signing;
		/// VerifySignature does the same before verifying.
		/// </summary>
		public byte[] CreateSignature(byte[] hash, string hashAlgorithm, int format)
		{
			((IDsaAlgorithm)algorithm).SetSignatureFormat(format);
			return ((IDsaAlgorithm)algorithm).CreateSignature(hash, hashAlgorithm);
		}

		public bool VerifySignature(byte[] hash, string hashAlgorithm, byte[] signature, int format)
		{
			((IDsaAlgorithm)algorithm).SetSignatureFormat(format);
			return ((IDsaAlgorithm)algorithm).VerifySignature(hash, hashAlgorithm, signature);
		}
	}
}
