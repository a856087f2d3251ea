/*
 * Reads and writes an encrypted data packet whose body is a CFB-encrypted random prefix followed
 * by the message, with no digest in this class. InitDecryption decrypts the first two blocks under
 * a zero IV, checks the repeated check bytes, and then rebuilds the decryptor with an IV cut from
 * the header ciphertext at offset 2. DecryptInto runs that step and decrypts a parsed body in one
 * call, while FillBuffer streams a body chunk by chunk after InitDecryption. Writing mirrors this:
 * InitEncryption puts the encrypted prefix in encryptedData and resets the encryptor the same way,
 * then EncryptAndAppend, or FlushBuffer and OnFinishing, add the message. blockSize,
 * cryptoTransform and the TextBuffer fields are shared by these steps, so the matching Init call
 * must run first.
 */
using System;
namespace Ixvazo
{
	/// <summary>
	/// Symmetrically Encrypted Data Packet (Tag 9)
	/// </summary>
	internal sealed class EncryptedDataPacket : PacketStream
	{
		/// <summary>
		/// Set by each Init method to one eighth of PgpCryptoHelper.GetKeySize for the chosen
		/// cipher; prefix sizes and whole-block splits all derive from it.
		/// </summary>
		private int blockSize;
		private System.Security.Cryptography.ICryptoTransform cryptoTransform;
		/// <summary>
		/// On the decrypt path this holds ciphertext from the header that lies past the prefix; on
		/// the encrypt path it holds the plaintext prefix until the first FlushBuffer.
		/// </summary>
		private TextBuffer prefixData = new TextBuffer();
		/// <summary>
		/// Ciphertext that FillBuffer has received but not yet decrypted; before the last chunk
		/// only whole blocks leave it.
		/// </summary>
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
			return encryptedData.GetBytes();
		}

		public int GetBodyLength()
		{
			this.EnsureParsed();
			return encryptedData.GetLength();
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
				// The first pass decrypts the prefix from the very start of the body, so it uses
				// an all-zero IV of blockSize bytes.
				cryptoTransform = cipher.CreateDecryptor(key, (new byte[blockSize]));
				// The prefix is blockSize bytes plus two check bytes, and two blocks are read to
				// cover it; with a 16-byte block, prefixLength is 18 and the header is 32 bytes.
				int prefixLength = blockSize+2;
				int length = blockSize*2;
				byte[] header = new byte[length];
				if (this.IsNewFormat())
				{
					int read=0;
					// A new-format body is streamed, so the header comes from a single ReadChunk
					// call and may be shorter than requested.
					read = ReadChunk(header, length);
					length = PgpCryptoHelper.MinimumOf(length, read);
				}
				else
				{
					// An old-format body is already parsed, so the header is copied from its start
					// and capped at the body length.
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
				check.SetBytes(decrypted);
				// The last two prefix bytes must repeat the two before them; with prefixLength 18
				// this compares byte 15 with 17 and byte 14 with 16. A mismatch means the key is
				// wrong.
				if (check.GetCharAt(prefixLength-3) != check.GetCharAt(prefixLength-1) || check.GetCharAt(prefixLength-4) != check.GetCharAt(prefixLength-2))
				{
					throw new PgpException(130, "The key is invalid.");
				}
				// Restarts the CFB stream with an IV cut from the header ciphertext at offset 2,
				// so decryption of the message begins again at body offset blockSize+2 instead of
				// continuing the first pass.
				cryptoTransform = cipher.CreateDecryptor(key, StringHelper.CopyRange(header, 2, blockSize));
				// Keeps the header ciphertext past the prefix, length minus prefixLength bytes, so
				// those bytes survive once the header has been consumed.
				prefixData.Assign(header, length);
				prefixData.RemoveStart(prefixLength);	/* Strip the preambule and the check bytes */
				if (this.IsNewFormat())
				{
					// For a streamed body those bytes are queued in pendingData, and FillBuffer
					// decrypts them ahead of the next chunk.
					pendingData.Assign(prefixData);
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
				// Starts at offset blockSize+2 to skip the prefix and decrypts the rest of the
				// parsed body as one final block with the restarted transform.
				output.SetBytes(cryptoTransform.TransformFinalBlock(((Packet)this).GetBody(), blockSize+2, ((Packet)this).GetBodyLength()-blockSize-2));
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
				// Copies the third- and fourth-last bytes over the last two, so the check in
				// InitDecryption passes on the reading side.
				prefix.SetCharAt(prefix.GetLength()-1, prefix.GetCharAt(prefix.GetLength()-3));
				prefix.SetCharAt(prefix.GetLength()-2, prefix.GetCharAt(prefix.GetLength()-4));
				prefixData.Assign(prefix);
				cryptoTransform = cipher.CreateEncryptor(key, (new byte[blockSize]));
				// Encrypts the prefix under a zero IV and stores the ciphertext as the start of
				// the body.
				encryptedData.SetBytes(cryptoTransform.TransformFinalBlock(prefixData.GetBytes(), 0, prefixData.GetLength()));
				// Resets the encryptor with an IV cut from that ciphertext at offset 2, as
				// InitDecryption does when reading.
				cryptoTransform = cipher.CreateEncryptor(key, StringHelper.CopyRange(encryptedData.GetBytes(), 2, blockSize));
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
				// Each call runs InitEncryption again, which replaces encryptedData with a new
				// encrypted prefix before the message is appended.
				encryptedData.Append(cryptoTransform.TransformFinalBlock(data, 0, length));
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
			// The chunk counts as last when base.GetBodyLength() is false or when base.GetBody()
			// reports zero after the read.
			bool lastChunk = !base.GetBodyLength();
			int read = 0;
			read = ReadChunk(chunk, 131072);
			if (!lastChunk && base.GetBody() == 0)
			{
				lastChunk = true;
			}
			if (read > 0)
			{
				pendingData.Append(chunk, read);
			}
			if (pendingData.GetLength() > 0)
			{
				try
				{
					// Rounds down to whole blocks: 100 pending bytes with a 16-byte block give 96,
					// leaving 4 bytes for the next call.
					int blockBytes = pendingData.GetLength()/blockSize*blockSize;
					TextBuffer plain = new TextBuffer();
					// On the last chunk, if the data fits under 131072 bytes, everything is
					// finished at once, including a trailing partial block; otherwise only whole
					// blocks are decrypted straight into buffer.
					if (lastChunk && blockBytes + base.bufferCount < 131072)
					{
						plain.SetBytes(cryptoTransform.TransformFinalBlock(pendingData.GetBytes(), 0, pendingData.GetLength()));
						pendingData.Clear();
						PgpCryptoHelper.TransformBytes(plain.GetBytes(), 0, buffer, base.bufferCount, plain.GetLength());
						base.bufferCount += plain.GetLength();
					}
					else
					{
						cryptoTransform.TransformBlock(pendingData.GetBytes(), 0, blockBytes, buffer, base.bufferCount);
						pendingData.RemoveStart(blockBytes);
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
			if (prefixData.GetLength() > 0)
			{
				// Drops the plaintext prefix left by InitEncryption before the first streamed
				// block is encrypted.
				prefixData.Clear();
			}
			// Only whole blocks are encrypted and written: 70 buffered bytes with a 16-byte block
			// send 64 and move the last 6 to the front of buffer.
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
					plain.Append(buffer, base.bufferCount);
				}
				// Finishes the CFB stream with whatever partial block remains, even an empty one,
				// and writes it as the last payload.
				encrypted.SetBytes(cryptoTransform.TransformFinalBlock(plain.GetBytes(), 0, plain.GetLength()));
			}
			catch (System.Exception ex)
			{
				throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
			}
			WritePayload(encrypted.GetBytes(), encrypted.GetLength());
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// A packet with no encrypted data is rejected unless GetTag() is true.
			if (!GetTag() && encryptedData.GetLength() <= 0)
			{
				throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));
			}
			output.Append(encryptedData.GetBytes(), encryptedData.GetLength());
		}

		protected internal override void ReadBody()
		{
			// Cleared first so that parsing again does not append to old content.
			encryptedData.Clear();
			CopyOctets(encryptedData, -1);
		}

		public override string ToString()
		{
			base.ToString();
			textBuffer.Add("\r\n\tEncrypted Data: ");
			// Streamed or tagged packets print a placeholder instead of a hex dump of the body;
			// new-format packets also print base.GetBody() as len.
			if (this.IsNewFormat() || this.GetTag())
			{
				textBuffer.Add("[Dynamic Data]");
				if (this.IsNewFormat())
				{
					textBuffer.Add(", len = ");
					textBuffer.Append(base.GetBody());
				}
			}
			else
			{
				PgpCryptoHelper.AppendHexEncoded(((Packet)this).GetBody(), ((Packet)this).GetBodyLength(), textBuffer);
			}
			return textBuffer.GetText();
		}
	}
}
