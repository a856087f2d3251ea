using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// RSA with PKCS #1 v1.5 padding for encryption. Encrypt and Decrypt, and their short names,
	/// go to the padded operations of the implementation.
	/// </summary>
	internal abstract class RsaCipher : AsymmetricAlgorithm
	{
		public abstract byte[] DecryptPkcs1(byte[] rgbData);

		public abstract byte[] EncryptPkcs1(byte[] rgbData);

		public abstract RSAParameters ExportKeyParameters(bool includePrivateParameters);

		public abstract void ImportKeyParameters(RSAParameters parameters);

		public abstract string KeyExchangeAlgorithmName { get; }

		public abstract string SignatureAlgorithmUri { get; }

		public override string KeyExchangeAlgorithm
		{
			get { return KeyExchangeAlgorithmName; }
		}

		public override string SignatureAlgorithm
		{
			get { return SignatureAlgorithmUri; }
		}

		public byte[] Decrypt(byte[] rgbData)
		{
			return DecryptPkcs1(rgbData);
		}
		public byte[] WA(byte[] rgbData) { return Decrypt(rgbData); }

		public byte[] Encrypt(byte[] rgbData)
		{
			return EncryptPkcs1(rgbData);
		}
		public byte[] Wn(byte[] rgbData) { return Encrypt(rgbData); }

		public void ImportParameters(RSAParameters parameters)
		{
			ImportKeyParameters(parameters);
		}
		public void Wc(RSAParameters parameters) { ImportParameters(parameters); }

		public RSAParameters ExportParameters(bool includePrivateParameters)
		{
			return ExportKeyParameters(includePrivateParameters);
		}
		public RSAParameters Wf(bool includePrivateParameters) { return ExportParameters(includePrivateParameters); }
	}
}
