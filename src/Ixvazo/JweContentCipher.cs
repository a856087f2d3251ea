using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// JWE content encryption (RFC 7516/7518): AES-CBC with HMAC-SHA2 (A128CBC-HS256,
	/// A192CBC-HS384, A256CBC-HS512) or AES-GCM, with the encoded protected header as additional
	/// authenticated data and "zip":"DEF" applied to the plaintext. EncryptContent uses the IV
	/// already in jwe.InitVector when there is one, else a random IV.
	/// </summary>
	internal sealed class JweContentCipher
	{
		public void EncryptContent(byte[] key, byte[] payload, JweComponents jwe)
		{
			JweHeader header = jwe.Header;
			byte[] aad = GetAad(header);
			if (IsDeflate(header))
			{
				payload = Deflate(payload, true);
			}
			try
			{
				if (jwe.InitVector.GetLength() <= 0)
				{
					XmlSignatureHelper.AppendInt(jwe.InitVector, header.IsGcmEnc() ? 12 : 16);
				}
				byte[] iv = jwe.InitVector.GetBytes();
				if (header.IsGcmEnc())
				{
					byte[] cipherText = new byte[payload.Length];
					byte[] tag = new byte[16];
					using (AesGcm gcm = new AesGcm(key, 16))
					{
						gcm.Encrypt(iv, payload, cipherText, tag, aad);
					}
					jwe.CipherText.SetBytes(cipherText);
					jwe.AuthTag.SetBytes(tag);
				}
				else if (header.IsCbcEnc())
				{
					int half = key.Length / 2;
					byte[] cipherText;
					using (Aes aes = Aes.Create())
					{
						aes.Key = Slice(key, half, half);
						cipherText = aes.EncryptCbc(payload, iv, PaddingMode.PKCS7);
					}
					jwe.CipherText.SetBytes(cipherText);
					jwe.AuthTag.SetBytes(ComputeCbcTag(header, Slice(key, 0, half), aad, iv, cipherText));
				}
				else
				{
					throw new PgpException(103, "Unsupported ContentEncryptionAlgorithm.");
				}
			}
			catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
			{
				throw new PgpException(ex, 114, "Error encrypting: " + ex.Message);
			}
		}

		public byte[] DecryptContent(byte[] key, JweComponents jwe)
		{
			JweHeader header = jwe.Header;
			byte[] aad = GetAad(header);
			byte[] iv = jwe.InitVector.GetBytes();
			byte[] cipherText = jwe.CipherText.GetBytes();
			byte[] tag = jwe.AuthTag.GetBytes();
			byte[] plainText;
			try
			{
				if (header.IsGcmEnc())
				{
					plainText = new byte[cipherText.Length];
					using (AesGcm gcm = new AesGcm(key, 16))
					{
						gcm.Decrypt(iv, cipherText, tag, plainText, aad);
					}
				}
				else if (header.IsCbcEnc())
				{
					int half = key.Length / 2;
					byte[] expected = ComputeCbcTag(header, Slice(key, 0, half), aad, iv, cipherText);
					if (!CryptographicOperations.FixedTimeEquals(expected, tag))
					{
						throw new PgpException(115, "Error decrypting: Authentication tag mismatch.");
					}
					using (Aes aes = Aes.Create())
					{
						aes.Key = Slice(key, half, half);
						plainText = aes.DecryptCbc(cipherText, iv, PaddingMode.PKCS7);
					}
				}
				else
				{
					throw new PgpException(103, "Unsupported ContentEncryptionAlgorithm.");
				}
			}
			catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
			{
				throw new PgpException(ex, 115, "Error decrypting: " + ex.Message);
			}
			return IsDeflate(header) ? Deflate(plainText, false) : plainText;
		}

		private static byte[] GetAad(JweHeader header)
		{
			TextBuffer encoded = new TextBuffer();
			header.AppendEncodedHeader(encoded);
			return encoded.GetBytes();
		}

		private static bool IsDeflate(JweHeader header)
		{
			return StringHelper.EqualsIgnoreCase(header.GetX5c(), "DEF");
		}

		/// <summary>HMAC over AAD || IV || ciphertext || AAD bit length, cut to its first half.</summary>
		private static byte[] ComputeCbcTag(JweHeader header, byte[] macKey, byte[] aad, byte[] iv, byte[] cipherText)
		{
			byte[] input = new byte[aad.Length + iv.Length + cipherText.Length + 8];
			Buffer.BlockCopy(aad, 0, input, 0, aad.Length);
			Buffer.BlockCopy(iv, 0, input, aad.Length, iv.Length);
			Buffer.BlockCopy(cipherText, 0, input, aad.Length + iv.Length, cipherText.Length);
			long bits = (long)aad.Length * 8;
			for (int i = 0; i < 8; i++)
			{
				input[input.Length - 1 - i] = (byte)(bits >> (8 * i));
			}
			byte[] mac;
			switch (header.GetEncAlgIndex())
			{
				case 0:
					mac = HMACSHA256.HashData(macKey, input);
					break;
				case 1:
					mac = HMACSHA384.HashData(macKey, input);
					break;
				default:
					mac = HMACSHA512.HashData(macKey, input);
					break;
			}
			return Slice(mac, 0, mac.Length / 2);
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			Buffer.BlockCopy(data, offset, result, 0, count);
			return result;
		}

		private static byte[] Deflate(byte[] data, bool compress)
		{
			try
			{
				using (MemoryStream output = new MemoryStream())
				{
					if (compress)
					{
						using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
						{
							deflate.Write(data, 0, data.Length);
						}
					}
					else
					{
						using (DeflateStream inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
						{
							inflate.CopyTo(output);
						}
					}
					return output.ToArray();
				}
			}
			catch (InvalidDataException ex)
			{
				throw new PgpException(ex, 115, "Error decrypting: " + ex.Message);
			}
		}
	}
}
