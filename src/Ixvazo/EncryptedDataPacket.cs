using System;
namespace Ixvazo
{
	/// <summary>
	/// Symmetrically Encrypted Data Packet (Tag 9)
	/// </summary>
	internal sealed class EncryptedDataPacket : PacketStream
	{
		private int blockSize;
		private System.Security.Cryptography.ICryptoTransform cryptoTransform;
		private TextBuffer prefixData = new TextBuffer();
		private TextBuffer pendingData = new TextBuffer();
		private TextBuffer encryptedData = new TextBuffer();

		public EncryptedDataPacket()
			: base()
		{
			this.SetTag(9);
		}

		public override int GetPacketTag()
		{
			return 0;
		}

		public byte[] GetBody()
		{
			this.EnsureParsed();
			return encryptedData.I();
		}

		public int GetBodyLength()
		{
			this.EnsureParsed();
			return encryptedData.N();
		}

		public void InitDecryption(byte[] key, int keyOffset, int algorithm)
		{
			/* Do the symmetric initialization */
			try
			{
				System.Security.Cryptography.SymmetricAlgorithm cipher = PgpCryptoHelper.CreateSymmetricAlgorithm(algorithm);
				PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
				PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
				blockSize = PgpCryptoHelper.GetKeySize(cipher)/8;
				cryptoTransform = cipher.CreateDecryptor(key, (new byte[blockSize]));
				int prefixLength = blockSize+2;
				int length = blockSize*2;
				byte[] header = new byte[length];
				if (this.IsNewFormat())
				{
					int read=0;
					read = ReadChunk(header, length);
					length = PgpCryptoHelper.MinimumOf(length, read);
				}
				else
				{
					length = PgpCryptoHelper.MinimumOf(length, ((Packet)this).GetBodyLength());
					PgpCryptoHelper.TransformBytes(((Packet)this).GetBody(), 0, header, 0, length);
				}
				if (length < prefixLength)
				{
					throw new PgpException(130, "Not enough data.");
				}
				TextBuffer check = new TextBuffer();
				byte[] decrypted = new byte[length];
				cryptoTransform.TransformBlock(header, 0, length, decrypted, 0);
				check.O(decrypted);
				if (check.rC(prefixLength-3) != check.rC(prefixLength-1) || check.rC(prefixLength-4) != check.rC(prefixLength-2))
				{
					throw new PgpException(130, "The key is invalid.");
				}
				cryptoTransform = cipher.CreateDecryptor(key, StringHelper.a(header, 2, blockSize));
				prefixData.Q(header, length);
				prefixData.ra(prefixLength);	/* Strip the preambule and the check bytes */
				if (this.IsNewFormat())
				{
					pendingData.rY(prefixData);
					prefixData.B();
				}
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void DecryptInto(byte[] key, int keyOffset, int algorithm, TextBuffer output)
		{
			try
			{
				InitDecryption(key, keyOffset, algorithm);
				output.O(cryptoTransform.TransformFinalBlock(((Packet)this).GetBody(), blockSize+2, ((Packet)this).GetBodyLength()-blockSize-2));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void InitEncryption(byte[] key, int keyOffset, int algorithm)
		{
			try
			{
				System.Security.Cryptography.SymmetricAlgorithm cipher = PgpCryptoHelper.CreateSymmetricAlgorithm(algorithm);
				PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
				PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
				blockSize = PgpCryptoHelper.GetKeySize(cipher)/8;
				TextBuffer prefix = new TextBuffer();
				PgpCryptoHelper.AppendFingerprintAlgorithm(prefix, blockSize+2);
				prefix.Y(prefix.N()-1, prefix.rC(prefix.N()-3));
				prefix.Y(prefix.N()-2, prefix.rC(prefix.N()-4));
				prefixData.rY(prefix);
				cryptoTransform = cipher.CreateEncryptor(key, (new byte[blockSize]));
				encryptedData.O(cryptoTransform.TransformFinalBlock(prefixData.I(), 0, prefixData.N()));
				cryptoTransform = cipher.CreateEncryptor(key, StringHelper.a(encryptedData.I(), 2, blockSize));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void EncryptAndAppend(byte[] key, int keyOffset, int algorithm, byte[] data, int length)
		{
			try
			{
				InitEncryption(key, keyOffset, algorithm);
				encryptedData.K(cryptoTransform.TransformFinalBlock(data, 0, length));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		protected internal override void FillBuffer()
		{
			bufferPosition=0;
			base.bufferCount=0;
			byte[] chunk = new byte[131072];
			bool lastChunk = !base.GetBodyLength();
			int read = 0;
			read = ReadChunk(chunk, 131072);
			if (!lastChunk && base.GetBody() == 0)
			{
				lastChunk = true;
			}
			if (read > 0)
			{
				pendingData.E(chunk, read);
			}
			if (pendingData.N() > 0)
			{
				try
				{
					int blockBytes = pendingData.N()/blockSize*blockSize;
					TextBuffer plain = new TextBuffer();
					if (lastChunk && blockBytes + base.bufferCount < 131072)
					{
						plain.O(cryptoTransform.TransformFinalBlock(pendingData.I(), 0, pendingData.N()));
						pendingData.B();
						PgpCryptoHelper.TransformBytes(plain.I(), 0, buffer, base.bufferCount, plain.N());
						base.bufferCount += plain.N();
					}
					else
					{
						cryptoTransform.TransformBlock(pendingData.I(), 0, blockBytes, buffer, base.bufferCount);
						pendingData.ra(blockBytes);
						base.bufferCount += blockBytes;
					}
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
				}
			}
		}

		protected internal override void FlushBuffer()
		{
			if (prefixData.N() > 0)
			{
				prefixData.B();
			}
			int blockBytes = base.bufferCount/blockSize*blockSize;
			if (blockBytes > 0)
			{
				byte[] encrypted = new byte[blockBytes];
				try
				{
					cryptoTransform.TransformBlock(buffer, 0, blockBytes, encrypted, 0);
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
				}
				WritePayload(encrypted, blockBytes);
			}
			base.bufferCount-=blockBytes;
			PgpCryptoHelper.TransformBytes(buffer, blockBytes, buffer, 0, base.bufferCount);
		}

		protected internal override void OnFinishing()
		{
			TextBuffer encrypted = new TextBuffer();
			try
			{
				TextBuffer plain = new TextBuffer();
				if (base.bufferCount > 0)
				{
					plain.E(buffer, base.bufferCount);
				}
				encrypted.O(cryptoTransform.TransformFinalBlock(plain.I(), 0, plain.N()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
			}
			WritePayload(encrypted.I(), encrypted.N());
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			if (!GetTag() && encryptedData.N() <= 0)
			{
				throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));
			}
			output.E(encryptedData.I(), encryptedData.N());
		}

		protected internal override void ReadBody()
		{
			encryptedData.B();
			CopyOctets(encryptedData, -1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.r("\r\n\tEncrypted Data: ");
			if (this.IsNewFormat() || this.GetTag())
			{
				textBuffer.r("[Dynamic Data]");
				if (this.IsNewFormat())
				{
					textBuffer.r(", len = ");
					textBuffer.X(base.GetBody());
				}
			}
			else
			{
				PgpCryptoHelper.AppendHexEncoded(((Packet)this).GetBody(), ((Packet)this).GetBodyLength(), textBuffer);
			}
			return textBuffer.H();
		}
	}
}
