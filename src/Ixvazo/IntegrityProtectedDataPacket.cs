/*
 * Reads and writes an integrity-protected encrypted data packet: a version octet, then a
 * CFB-encrypted stream of a random prefix, the message, a two-byte marker (211, 20) and a 20-byte
 * digest of everything before it. On reading, InitDecryption checks the prefix and starts
 * hashAlgorithm with it. DecryptInto (parsed body) or repeated FillBuffer calls (streamed body)
 * then release plaintext while holding back the last 22 bytes in decryptedData, and
 * VerifyIntegrity must run afterwards to finish and compare the digest. On writing, InitEncryption
 * prepares the prefix, encryptor and hash, and EncryptAndAppend, or FlushBuffer and OnFinishing,
 * produce the stream. The CFB stream is not restarted after the prefix.
 */
using System;
namespace Ixvazo
{
	/// <summary>
	/// Symmetrically Encrypted Integrity Protected Data Packet (Tag 18)
	/// </summary>
	internal sealed class IntegrityProtectedDataPacket : PacketStream
	{
		/// <summary>
		/// Written as the first body octet and read back by ReadBody, which accepts only 1;
		/// IsNeedingDecode returns it.
		/// </summary>
		private int version;
		private int blockSize;
		private System.Security.Cryptography.ICryptoTransform cryptoTransform;
		/// <summary>
		/// Count of ciphertext bytes in pendingBuffer carried between FillBuffer passes; after each
		/// pass it is below blockSize or zero.
		/// </summary>
		private int pendingCount;
		/// <summary>
		/// Spans a whole read or write: the prefix, then message bytes as they pass, then the
		/// marker. VerifyIntegrity, EncryptAndAppend or OnFinishing finalize it.
		/// </summary>
		internal System.Security.Cryptography.HashAlgorithm hashAlgorithm;
		private TextBuffer encryptedData = new TextBuffer();
		/// <summary>
		/// On the decrypt path this holds old-format plaintext past the check bytes; on the encrypt
		/// path it holds the plaintext prefix until FlushBuffer sends it.
		/// </summary>
		private TextBuffer prefixData = new TextBuffer();
		/// <summary>
		/// Plaintext not yet released. FillBuffer keeps the last 22 bytes (marker and digest) here
		/// for VerifyIntegrity, and DecryptInto stores exactly those 22.
		/// </summary>
		private TextBuffer decryptedData = new TextBuffer();
		/// <summary>
		/// Holds a leftover partial block plus one 131072-byte read, which fits within its 262144
		/// bytes.
		/// </summary>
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
			return encryptedData.GetBytes();
		}

		public int OutputLength()
		{
			base.EnsureParsed();
			return encryptedData.GetLength();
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
				// The prefix is decrypted from the start of the body under an all-zero IV, and
				// this same transform carries on into the message.
				cryptoTransform = cipher.CreateDecryptor(key, (new byte[blockSize]));
				TextBuffer check = new TextBuffer();
				int prefixLength = blockSize+2;
				int length = blockSize*2;
				byte[] header = new byte[length];
				if (IsNewFormat())
				{
					int read=0;
					read = ReadChunk(header, length);
					// A streamed body may deliver the two header blocks over several chunks.
					// Reading repeats until 2*blockSize bytes arrive, a read returns nothing, or
					// GetBodyLength() turns false.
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
					// For an old-format body the header is copied from the parsed body and capped
					// at its length.
					length = PgpCryptoHelper.MinimumOf(length, OutputLength());
					PgpCryptoHelper.TransformBytes(EnsureParsed(), 0, header, 0, length);
				}
				if (length < prefixLength)
				{
					throw new PgpException(130, "Not enough data.");
				}
				byte[] decrypted = new byte[length];
				cryptoTransform.TransformBlock(header, 0, length, decrypted, 0);
				check.SetBytes(decrypted);
				// The last two prefix bytes must repeat the two before them; for prefixLength 18
				// this compares byte 15 with 17 and byte 14 with 16.
				if (check.GetCharAt(prefixLength-3) != check.GetCharAt(prefixLength-1) || check.GetCharAt(prefixLength-4) != check.GetCharAt(prefixLength-2))
				{
					throw new PgpException(130, "The key is invalid.");
				}
				hashAlgorithm = PgpCryptoHelper.CreateHashAlgorithm(2);
				// The digest starts with the whole prefix, check bytes included, which matches
				// what the writing side hashes first.
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, check.GetBytes(), prefixLength);
				prefixData.Assign(check);
				// check holds the whole decrypted header, so removing prefixLength bytes leaves
				// the plaintext already decoded past the prefix: blockSize-2 bytes when two full
				// blocks were read.
				prefixData.RemoveStart(prefixLength);	/* Strip the preambule and the check bytes */
				if (IsNewFormat())
				{
					// For a streamed body that plaintext moves to decryptedData, so FillBuffer
					// releases it before any new chunk.
					decryptedData.Assign(prefixData);
					prefixData.Clear();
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
				// Resumes where the header pass stopped: with a 16-byte block, 14 leftover bytes
				// plus prefixLength 18 give offset 32, the header length.
				int offset = prefixData.GetLength()+blockSize+2;
				output.Assign(prefixData);
				output.Append(cryptoTransform.TransformFinalBlock(EnsureParsed(), offset, OutputLength()-offset));
				// The 2-byte marker and the 20-byte hash are left out here; VerifyIntegrity hashes
				// the marker.
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, output.GetBytes(), output.GetLength()-22);
				// The saved tail goes to VerifyIntegrity, and the caller's output is trimmed to
				// the message alone.
				decryptedData.Assign(output.GetBytesFrom(output.GetLength()-22), 22);
				output.SetLength(output.GetLength()-22);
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
				// Copies the third- and fourth-last bytes over the last two so that the reader's
				// check passes.
				prefix.SetCharAt(prefix.GetLength()-1, prefix.GetCharAt(prefix.GetLength()-3));
				prefix.SetCharAt(prefix.GetLength()-2, prefix.GetCharAt(prefix.GetLength()-4));
				prefixData.Assign(prefix);
				cryptoTransform = cipher.CreateEncryptor(key, (new byte[blockSize]));
				// A fresh hash is made on each call; the prefix is not encrypted here, since
				// EncryptAndAppend or the first FlushBuffer sends it along with the data.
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
				// Hash order matches the reader: prefix, message, then the two marker bytes,
				// before the digest is taken.
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, prefixData.GetBytes(), prefixData.GetLength());
				PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, data, length);
				byte []mdcHeader = new byte[2];
				mdcHeader[0] = 211; /* Static MDC Packet Header */
				mdcHeader[1] = 20;  /* Static 20 bytes length */
				PgpCryptoHelper.HashFinalize(hashAlgorithm, mdcHeader, 2);
				TextBuffer plain = new TextBuffer();
				plain.Append(prefixData.GetBytes(), prefixData.GetLength());
				plain.Append(data, length);
				plain.Append(mdcHeader, 2);
				// The plaintext is prefix, message, marker and digest, encrypted as one stream;
				// with a 16-byte block and 100 message bytes that is 18+100+2+20 = 140 bytes.
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, plain);
				encryptedData.SetBytes(cryptoTransform.TransformFinalBlock(plain.GetBytes(), 0, plain.GetLength()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
			}
		}

		public void VerifyIntegrity()
		{
			bool modified = true;
			// Any tail that is not exactly 22 bytes starting with 211, 20 counts as modified, and
			// no hashing is done.
			if (decryptedData.GetLength() == 22 && decryptedData.GetCharAt(0) == 211 && decryptedData.GetCharAt(1) == 20)
			{
				try
				{
					// The length here is 22 minus 20, so only the 2 marker bytes finish the hash.
					PgpCryptoHelper.HashFinalize(hashAlgorithm, decryptedData.GetBytes(), decryptedData.GetLength()-20);
				}
				catch (System.Exception ex)
				{
					throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
				}
				// With the marker gone, the 20 stored digest bytes remain for comparison with the
				// computed digest.
				decryptedData.RemoveStart(2);
				TextBuffer digest = new TextBuffer();
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, digest);
				modified = !digest.Equal(decryptedData.GetBytes(), decryptedData.GetLength());
			}
			if (modified)
			{
				throw new PgpException(123, "The decrypted data was modified.");
			}
			// Cleared only after a successful check; a failure throws before this point and leaves
			// the tail in place.
			decryptedData.Clear();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			Packet.WriteOctets(output, version, 1);
			if (!GetTag() && encryptedData.GetLength() <= 0)
			{
				throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));
			}
			output.Append(encryptedData.GetBytes(), encryptedData.GetLength());
		}

		protected internal override void ReadBody()
		{
			version = ReadOctets(1);
			// Any version other than 1 throws with a message naming the version, and the encrypted
			// data is left unread.
			if (version == 1)
			{
				encryptedData.Clear();
				CopyOctets(encryptedData, -1);
				return;
			}
			TextBuffer message = new TextBuffer();
			message.SetText("Do not support version ");
			message.Append(version);
			message.Add(" symmetrically encrypted integrity protected data packet.");
			throw new PgpException(108, message.GetText());
		}

		protected internal override void FillBuffer()
		{
			bufferPosition=0;
			bufferCount=0;
			byte[] chunk = new byte[131072];
			// The chunk counts as last when GetBodyLength() is false or when GetBody() reports
			// zero after a read.
			bool lastChunk = !GetBodyLength();
			int read = 0;
			// Keeps reading until more than 22 plaintext bytes are available, the last chunk is
			// seen, or a read returns nothing, so the 22-byte tail can be held back.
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
						// Rounds down to whole blocks: 37 pending bytes with a 16-byte block
						// decrypt 32 and move 5 to the front of pendingBuffer.
						int blockBytes = pendingCount/blockSize*blockSize;
						// On the last chunk, if the data fits under 131072 bytes, the partial
						// final block is finished as well.
						if (lastChunk && blockBytes + bufferCount < 131072)
						{
							decryptedData.Append(cryptoTransform.TransformFinalBlock(pendingBuffer, 0, pendingCount));
							pendingCount=0;
						}
						else
						{
							byte[] plain = new byte[blockBytes];
							cryptoTransform.TransformBlock(pendingBuffer, 0, blockBytes, plain, 0);
							decryptedData.Append(plain, blockBytes);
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
			} while (!lastChunk && (decryptedData.GetLength() <= 22 && read > 0));
			// Releases all but the last 22 plaintext bytes to buffer and hashes them; 100 bytes in
			// decryptedData release 78 and keep 22. The end of the stream is not known in advance,
			// so the tail is always held back.
			if (decryptedData.GetLength() > 22)
			{
				PgpCryptoHelper.TransformBytes(decryptedData.GetBytes(), 0, buffer, bufferCount, decryptedData.GetLength()-22);
				bufferCount+=decryptedData.GetLength()-22;
				try
				{
					PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, decryptedData.GetBytes(), decryptedData.GetLength()-22);
				}
				catch (CryptoException2 ex)
				{
					throw new PgpException(ex, 130, PgpCryptoHelper.GetErrorDescription(130));
				}
				decryptedData.RemoveStart(decryptedData.GetLength()-22);
			}
		}

		protected internal override void FlushBuffer()
		{
			TextBuffer combined = new TextBuffer();
			byte[] data = buffer;
			int length = bufferCount;
			/* If the data has been buffered and flushed then add these buffers to the message digest */
			if (prefixData.GetLength() > 0)
			{
				// Only the first flush finds prefixData set; the prefix then goes before the
				// buffered data so that it is hashed and encrypted with the first blocks.
				combined.Append(prefixData.GetBytes(), prefixData.GetLength());
				prefixData.Clear();
				combined.Append(buffer, bufferCount);
				data = combined.GetBytes();
				length = combined.GetLength();
			}
			// 18 prefix bytes plus 100 buffered bytes give 118: 112 are hashed, encrypted and
			// written, and 6 are copied back to the start of buffer.
			int blockBytes = length/blockSize*blockSize;
			if (blockBytes > 0)
			{
				byte[] encrypted = new byte[blockBytes];
				try
				{
					// Hashing plaintext blocks in write order keeps the digest in step with what
					// FillBuffer hashes when reading.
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
					plain.Append(buffer, bufferCount);
					// Leftover plaintext must enter the hash before the marker bytes that finalize
					// it.
					PgpCryptoHelper.HashUpdateFromStart(hashAlgorithm, buffer, bufferCount);
				}
				byte []mdcHeader = new byte[2];
				mdcHeader[0] = 211; /* Static MDC Packet Header */
				mdcHeader[1] = 20;  /* Static 20 bytes length */
				PgpCryptoHelper.HashFinalize(hashAlgorithm, mdcHeader, 2);
				/* Finalize the hashing */
				plain.Append(mdcHeader, 2);
				PgpCryptoHelper.AppendHashDigest(hashAlgorithm, plain);
				encrypted.SetBytes(cryptoTransform.TransformFinalBlock(plain.GetBytes(), 0, plain.GetLength()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
			}
			WritePayload(encrypted.GetBytes(), encrypted.GetLength());
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\tVersion: ");
			textBuffer.Append(IsNeedingDecode());
			textBuffer.Add("\r\n\tEncrypted Data: ");
			// Streamed or tagged packets print a placeholder instead of a hex dump; new-format
			// packets also print GetBody() as len.
			if (this.IsNewFormat() || this.GetTag())
			{
				textBuffer.Add("[Dynamic Data]");
				if (this.IsNewFormat())
				{
					textBuffer.Add(", len = ");
					textBuffer.Append(GetBody());
				}
			}
			else
			{
				PgpCryptoHelper.AppendHexEncoded(EnsureParsed(), OutputLength(), textBuffer);
			}
			return textBuffer.GetText();
		}
	}
}
