using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Base of the library's RSA: subclasses supply PKCS #1 v1.5 encryption and decryption and the
	/// key import and export; the short-named members are the same operations under the names
	/// callers use.
	/// </summary>
	internal abstract class RsaCipher : RSA
	{
		public abstract byte[] DecryptPkcs1(byte[] rgbData);

		public abstract byte[] EncryptPkcs1(byte[] rgbData);

		public abstract RSAParameters ExportKeyParameters(bool includePrivateParameters);

		public abstract void ImportKeyParameters(RSAParameters parameters);

		public virtual string KeyExchangeAlgorithmName
		{
			get
			{
				return "RSA";
			}
		}

		public virtual string SignatureAlgorithmUri
		{
			get
			{
				return "RSA";
			}
		}

		public override string KeyExchangeAlgorithm
		{
			get
			{
				return KeyExchangeAlgorithmName;
			}
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return SignatureAlgorithmUri;
			}
		}

		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			return ExportKeyParameters(includePrivateParameters);
		}

		public override void ImportParameters(RSAParameters parameters)
		{
			ImportKeyParameters(parameters);
		}

		public byte[] Encrypt(byte[] rgbData)
		{
			return EncryptPkcs1(rgbData);
		}

		public byte[] Decrypt(byte[] rgbData)
		{
			return DecryptPkcs1(rgbData);
		}

		public byte[] Wn(byte[] rgbData)
		{
			return EncryptPkcs1(rgbData);
		}

		public byte[] WA(byte[] rgbData)
		{
			return DecryptPkcs1(rgbData);
		}

		public void Wc(RSAParameters parameters)
		{
			ImportKeyParameters(parameters);
		}

		public RSAParameters Wf(bool includePrivateParameters)
		{
			return ExportKeyParameters(includePrivateParameters);
		}
	}
}
