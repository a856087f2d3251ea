using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// The default provider's DSA. Imported parameters are brought to the lengths the platform
	/// expects (P, G and Y as long as P rounded to 64 bits; Q and X as long as the subgroup).
	/// Signatures are r || s (format 0) or a DER sequence (format 1).
	/// </summary>
	internal sealed class IDsaAlgorithm : DsaCryptoProvider
	{
		private int format;

		/// <summary>
		/// Drops the current key.
		/// </summary>
		public void Reset()
		{
			Release();
		}

		/// <summary>
		/// Imports DSA parameters.
		/// </summary>
		public void ImportParameters(DSAParameters parameters)
		{
			try
			{
				Normalize(ref parameters);
				DSA value = DSA.Create();
				value.ImportParameters(parameters);
				SetCurrent(value);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException2("Invalid DSA parameters: " + ex.Message);
			}
		}

		/// <summary>
		/// Exports the key; the platform already gives the parameters at their normal lengths.
		/// </summary>
		public DSAParameters ExportParameters(bool includePrivateParameters, bool normalize)
		{
			return ExportParameters(includePrivateParameters);
		}

		/// <summary>
		/// Selects the signature format: 1 for a DER sequence, anything else for r || s.
		/// </summary>
		public void SetSignatureFormat(int value)
		{
			format = value;
		}

		private DSASignatureFormat Format
		{
			get
			{
				return format == 1 ? DSASignatureFormat.Rfc3279DerSequence : DSASignatureFormat.IeeeP1363FixedFieldConcatenation;
			}
		}

		/// <summary>
		/// Signs a hash; the hash name is not needed by DSA.
		/// </summary>
		public byte[] CreateSignature(byte[] hash, string hashAlgorithm)
		{
			try
			{
				return Current.CreateSignature(hash, Format);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException2("Cannot sign: " + ex.Message);
			}
		}

		public bool VerifySignature(byte[] hash, string hashAlgorithm, byte[] signature)
		{
			try
			{
				return Current.VerifySignature(hash, signature, Format);
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		private static byte[] Fit(byte[] value, int length)
		{
			if (value == null)
			{
				return null;
			}
			int start = 0;
			while (value.Length - start > length && value[start] == 0)
			{
				start++;
			}
			byte[] result = new byte[length];
			int count = Math.Min(length, value.Length - start);
			Array.Copy(value, value.Length - count, result, length - count, count);
			return result;
		}

		private static void Normalize(ref DSAParameters parameters)
		{
			int keyBytes = ((parameters.P.Length * 8 + 8) / 64) * 64 / 8;
			parameters.P = Fit(parameters.P, keyBytes);
			parameters.G = Fit(parameters.G, keyBytes);
			parameters.Y = Fit(parameters.Y, keyBytes);
			int qBytes = parameters.Q.Length;
			while (qBytes > 20 && parameters.Q[parameters.Q.Length - qBytes] == 0)
			{
				qBytes--;
			}
			qBytes = qBytes <= 20 ? 20 : qBytes <= 28 ? 28 : 32;
			parameters.Q = Fit(parameters.Q, qBytes);
			parameters.X = Fit(parameters.X, qBytes);
		}
	}
}
