using System;
namespace Ixvazo
{
	/// <summary>
	/// Symmetrically Encrypted Integrity Protected Data Packet (Tag 18)
	/// </summary>
	internal sealed class IntegrityProtectedDataPacket : PacketStream
	{
		private int version;
		private int blockSize;
		private System.Security.Cryptography.ICryptoTransform cryptoTransform;
		private int pendingCount;
		internal System.Security.Cryptography.HashAlgorithm hashAlgorithm;
		private TextBuffer encryptedData = new TextBuffer();
		private TextBuffer prefixData = new TextBuffer();
		private TextBuffer decryptedData = new TextBuffer();
		private byte[] pendingBuffer = new byte[262144];

		public IntegrityProtectedDataPacket()
			: base()
		{
			SetTag(18);
			version = 1;
			blockSize = 0;
			pendingCount = 0;
		}

		public int IsNeedingDecode()
		{
			base.EnsureParsed();
			return version;
		}

		public byte[] EnsureParsed()
		{
			base.EnsureParsed();
			return encryptedData.ToByteArray();
		}

		public int OutputLength()
		{
			base.EnsureParsed();
			return encryptedData.ByteCount();
		}

		public override int GetPacketTag()
		{
			return 1;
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
				TextBuffer check = new TextBuffer();
				int prefixLength = blockSize+2;
				int length = blockSize*2;
				byte[] header = new byte[length];
				if (IsNewFormat())
				{
					int read=0;
					read = ReadChunk(header, length);
					if(read < length && GetBodyLength())
					{
						int total=read;
						byte []chunk = new byte[length];
						for(; total<length && (GetBodyLength() && read>0); total+=read)
						{
							read = ReadChunk(chunk, length-total);
							if(read <= 0)
								break;
							PgpCryptoHelper.TransformBytes(chunk, 0, header, total, read);
						}
						read = total;
					}
					length = PgpCryptoHelper.MinimumOf(length, read);
				}
				else
				{
					length = PgpCryptoHelper.MinimumOf(length, OutputLength());
					PgpCryptoHelper.TransformBytes(EnsureParsed(), 0, header, 0, length);
				}
				if (length < prefixLength)
				{
					throw new PgpException(130, "Not enough data.");
				}
				byte[] decrypted = new byte[length];
				cryptoTransform.TransformBlock(header, 0, length, decrypted, 0);
				check.SetContent(decrypted);
				if (check.GetCharAt(prefixLength-3) != check.GetCharAt(prefixLength-1) || check.GetCharAt(prefixLength-4) != check.GetCharAt(prefixLength-2))
				{
					throw new PgpException(130, "The key is invalid.");
				}
				hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm(2);
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, check.ToByteArray(), prefixLength);
				prefixData.SetContent(check);
				prefixData.RemoveStart(prefixLength);	/* Strip the preambule and the check bytes */
				if (IsNewFormat())
				{
					decryptedData.SetContent(prefixData);
					prefixData.ClearContent();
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
				int offset = prefixData.ByteCount()+blockSize+2;
				output.SetContent(prefixData);
				output.AddBytes(cryptoTransform.TransformFinalBlock(EnsureParsed(), offset, OutputLength()-offset));
				// The 2-byte marker and the 20-byte hash are left out here; VerifyIntegrity hashes
				// the marker.
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, output.ToByteArray(), output.ByteCount()-22);
				decryptedData.SetContent(output.CopyBytesFrom(output.ByteCount()-22), 22);
				output.Resize(output.ByteCount()-22);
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
				prefix.SetCharAt(prefix.ByteCount()-1, prefix.GetCharAt(prefix.ByteCount()-3));
				prefix.SetCharAt(prefix.ByteCount()-2, prefix.GetCharAt(prefix.ByteCount()-4));
				prefixData.SetContent(prefix);
				cryptoTransform = cipher.CreateEncryptor(key, (new byte[blockSize]));
				hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm(2);
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void EncryptAndAppend(byte[] key, int keyOffset, int algorithm, byte[] data, int length)
		{
			try
			{
				this.InitEncryption(key, keyOffset, algorithm);
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, prefixData.ToByteArray(), prefixData.ByteCount());
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, data, length);
				byte []mdcHeader = new byte[2];
				mdcHeader[0] = 211; /* Static MDC Packet Header */
				mdcHeader[1] = 20;  /* Static 20 bytes length */
				PgpCryptoHelper.HashFinalize(hashAlgorithm, mdcHeader, 2);
				TextBuffer plain = new TextBuffer();
				plain.AddBytes(prefixData.ToByteArray(), prefixData.ByteCount());
				plain.AddBytes(data, length);
				plain.AddBytes(mdcHeader, 2);
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, plain);
				encryptedData.SetContent(cryptoTransform.TransformFinalBlock(plain.ToByteArray(), 0, plain.ByteCount()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void VerifyIntegrity()
		{
			bool modified = true;
			if (decryptedData.ByteCount() == 22 && decryptedData.GetCharAt(0) == 211 && decryptedData.GetCharAt(1) == 20)
			{
				try
				{
					PgpCryptoHelper.HashFinalize(hashAlgorithm, decryptedData.ToByteArray(), decryptedData.ByteCount()-20);
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
				}
				decryptedData.RemoveStart(2);
				TextBuffer digest = new TextBuffer();
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, digest);
				modified = !digest.EqualTo(decryptedData.ToByteArray(), decryptedData.ByteCount());
			}
			if (modified)
			{
				throw new PgpException(123, "The decrypted data was modified.");
			}
			decryptedData.ClearContent();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, version, 1);
			if (!GetTag() && encryptedData.ByteCount() <= 0)
			{
				throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));
			}
			output.AddBytes(encryptedData.ToByteArray(), encryptedData.ByteCount());
		}

		protected internal override void ReadBody()
		{
			version = ReadOctets(1);
			if (version == 1)
			{
				encryptedData.ClearContent();
				CopyOctets(encryptedData, -1);
				return;
			}
			TextBuffer message = new TextBuffer();
			message.SetContent("Do not support version ");
			message.AddInt(version);
			message.Add(" symmetrically encrypted integrity protected data packet.");
			throw new PgpException(108, message.ToText());
		}

		protected internal override void FillBuffer()
		{
			bufferPosition=0;
			bufferCount=0;
			byte[] chunk = new byte[131072];
			bool lastChunk = !GetBodyLength();
			int read = 0;
			do
			{
				read = ReadChunk(chunk, 131072);
				if (!lastChunk && GetBody() == 0)
				{
					lastChunk = true;
				}
				if (read > 0)
				{
					PgpCryptoHelper.TransformBytes(chunk, 0, pendingBuffer, pendingCount, read);
					pendingCount+=read;
				}
				if(pendingCount > 0)
				{
					try
					{
						int blockBytes = pendingCount/blockSize*blockSize;
						if (lastChunk && blockBytes + bufferCount < 131072)
						{
							decryptedData.AddBytes(cryptoTransform.TransformFinalBlock(pendingBuffer, 0, pendingCount));
							pendingCount=0;
						}
						else
						{
							byte[] plain = new byte[blockBytes];
							cryptoTransform.TransformBlock(pendingBuffer, 0, blockBytes, plain, 0);
							decryptedData.AddBytes(plain, blockBytes);
							if(blockBytes < pendingCount)
							{
								PgpCryptoHelper.TransformBytes(pendingBuffer, blockBytes, pendingBuffer, 0, pendingCount-blockBytes);
								pendingCount-=blockBytes;
							}
							else
							{
								pendingCount=0;
							}
						}
					}
					catch (System.Exception ex)
					{
						throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
					}
				}
			} while (!lastChunk && (decryptedData.ByteCount() <= 22 && read > 0));
			if (decryptedData.ByteCount() > 22)
			{
				PgpCryptoHelper.TransformBytes(decryptedData.ToByteArray(), 0, buffer, bufferCount, decryptedData.ByteCount()-22);
				bufferCount+=decryptedData.ByteCount()-22;
				try
				{
					PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, decryptedData.ToByteArray(), decryptedData.ByteCount()-22);
				}
				catch (CryptoException2 ex)
				{
					throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
				}
				decryptedData.RemoveStart(decryptedData.ByteCount()-22);
			}
		}

		protected internal override void FlushBuffer()
		{
			TextBuffer combined = new TextBuffer();
			byte[] data = buffer;
			int length = bufferCount;
			/* If the data has been buffered and flushed then add these buffers to the message digest */
			if (prefixData.ByteCount() > 0)
			{
				combined.AddBytes(prefixData.ToByteArray(), prefixData.ByteCount());
				prefixData.ClearContent();
				combined.AddBytes(buffer, bufferCount);
				data = combined.ToByteArray();
				length = combined.ByteCount();
			}
			int blockBytes = length/blockSize*blockSize;
			if (blockBytes > 0)
			{
				byte[] encrypted = new byte[blockBytes];
				try
				{
					PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, data, blockBytes);
					cryptoTransform.TransformBlock(data, 0, blockBytes, encrypted, 0);
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
				}
				WritePayload(encrypted, blockBytes);
			}
			bufferCount=length-blockBytes;
			PgpCryptoHelper.TransformBytes(data, blockBytes, buffer, 0, bufferCount);
		}

		protected internal override void OnFinishing()
		{
			TextBuffer encrypted = new TextBuffer();
			try
			{
				TextBuffer plain = new TextBuffer();
				if (bufferCount > 0)
				{
					plain.AddBytes(buffer, bufferCount);
					PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, buffer, bufferCount);
				}
				byte []mdcHeader = new byte[2];
				mdcHeader[0] = 211; /* Static MDC Packet Header */
				mdcHeader[1] = 20;  /* Static 20 bytes length */
				PgpCryptoHelper.HashFinalize(hashAlgorithm, mdcHeader, 2);
				/* Finalize the hashing */
				plain.AddBytes(mdcHeader, 2);
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, plain);
				encrypted.SetContent(cryptoTransform.TransformFinalBlock(plain.ToByteArray(), 0, plain.ByteCount()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
			}
			WritePayload(encrypted.ToByteArray(), encrypted.ByteCount());
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\tVersion: ");
			textBuffer.AddInt(IsNeedingDecode());
			textBuffer.Add("\r\n\tEncrypted Data: ");
			if (this.IsNewFormat() || this.GetTag())
			{
				textBuffer.Add("[Dynamic Data]");
				if (this.IsNewFormat())
				{
					textBuffer.Add(", len = ");
					textBuffer.AddInt(GetBody());
				}
			}
			else
			{
				PgpCryptoHelper.AppendHexEncoded(EnsureParsed(), OutputLength(), textBuffer);
			}
			return textBuffer.ToText();
		}
	}
}
