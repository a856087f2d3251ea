/*
 * Holds a session-key packet protected by a passphrase: a version, a symmetric algorithm id, an
 * S2kSpecifier and optional encrypted key bytes. Its getters parse the body lazily through
 * EnsureParsed. DecryptSessionKey derives a key from the passphrase through the S2kSpecifier; when
 * encrypted key bytes are present, it decrypts them under that key in CFB mode with a zero IV,
 * leaving the result in the caller's buffer. ReadBody and WriteBody use the same field order.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Symmetric Key Encrypted Session Key Packet
	/// </summary>
	internal sealed class SymmetricKeyEncryptedSessionKeyPacket : Packet
	{
		private int version;
		private byte algorithm;
		private S2kSpecifier s2k = new S2kSpecifier();
		private TextBuffer encryptedKey = new TextBuffer();

		public SymmetricKeyEncryptedSessionKeyPacket()
			: base()
		{
			this.SetTag(3);
			// The defaults are version 4, the only version ReadBody accepts, and algorithm id 3.
			version = 4;
			algorithm = (byte)3;
		}

		public int Version()
		{
			this.EnsureParsed();
			return version;
		}

		public byte Algorithm()
		{
			this.EnsureParsed();
			return algorithm;
		}

		public void SetAlgorithm(byte value)
		{
			/* Package into the packet as well */
			if (algorithm != value)
			{
				algorithm = value;
				this.MarkNeedsEncode();
			}
		}

		public S2kSpecifier GetBodyLength()
		{
			this.EnsureParsed();
			return s2k;
		}

		public byte[] IsSubpacket()
		{
			this.EnsureParsed();
			return encryptedKey.GetBytes();
		}

		public int EncryptedKeyLength()
		{
			this.EnsureParsed();
			return encryptedKey.GetLength();
		}

		public void DecryptSessionKey(string passphrase, TextBuffer key)
		{
			/* Do the symmetric initialization */
			try
			{
				// The key size in bits comes from the algorithm id; with no encrypted key bytes,
				// the derived key itself is the result.
				this.GetBodyLength().DeriveKey(key, passphrase, PgpCryptoHelper.GetSymmetricKeySizeBits(algorithm));
				if (this.IsSubpacket() != null && this.EncryptedKeyLength() > 0)
				{
					System.Security.Cryptography.SymmetricAlgorithm cipher = PgpCryptoHelper.CreateSymmetricAlgorithm((int)algorithm);
					PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
					PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
					// The IV is a zero block sized from GetKeySize/8, and the decrypted bytes
					// replace the derived key in key.
					System.Security.Cryptography.ICryptoTransform decryptor = cipher.CreateDecryptor(key.GetBytes(), (new byte[PgpCryptoHelper.GetKeySize(cipher)/8]));
					key.SetBytes(decryptor.TransformFinalBlock(IsSubpacket(), 0, EncryptedKeyLength()));
				}
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, version, 1);
			Packet.WriteOctets(output, ((int)algorithm & 255), 1);
			Packet.WriteField(output, s2k);
			if (encryptedKey.GetLength() >= 0)
			{
				output.Append(encryptedKey.GetBytes(), encryptedKey.GetLength());
			}
		}

		protected internal override void ReadBody()
		{
			version = ReadOctets(1);
			algorithm = (byte)ReadOctets(1);
			// All fields are read before the version is checked, so an unsupported version throws
			// only after the whole body has been parsed.
			ReadField(s2k);
			encryptedKey.Clear();
			CopyOctets(encryptedKey, -1);
			if (version != 4)
			{
				TextBuffer message = new TextBuffer();
				message.SetText("Do not support version ");
				message.Append(version);
				message.Add(" symmetric key encrypted session key packet.");
				throw new PgpException(108, message.GetText());
			}
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\tVersion: ");
			textBuffer.Append(this.Version());
			textBuffer.Add("\r\n\tSymmetric Algorithm: ");
			textBuffer.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(this.Algorithm()));
			textBuffer.Add("\r\n\tS2K: ");
			textBuffer.Add(s2k.ToString());
			textBuffer.Add("\r\n\tEncrypted Session Key: ");
			// The encrypted key is shown as hex over its full length.
			PgpCryptoHelper.AppendHexEncoded(this.IsSubpacket(), this.EncryptedKeyLength(), textBuffer);
			return textBuffer.GetText();
		}
	}
}
