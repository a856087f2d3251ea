/*
 * Encrypts bytes with AES in 16-byte blocks, feeds the ciphertext to an HMAC-SHA1, and writes it
 * to an inner stream. The constructor derives keys from the password and at once writes the salt
 * and password verifier. Writes then encrypt whole blocks and keep any tail in pendingBlock.
 * Finishing, triggered by ResetStream or GetInnerStream, emits the last partial block and the
 * first 10 bytes of the HMAC, after which further writes throw.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo {
	/**
	 * Encrypts the data written to it with AES and appends an HMAC-SHA1
	 * authentication code when finished, as used by AES encrypted zip entries.
	 */
	internal sealed class ZipAesWriteStream : IStreamState {
		public const int AesBlockSize = 16;

		internal IStreamState innerStream;
		internal byte[] aesKey;
		internal byte[] hmacKey;
		internal byte[] salt;
		internal byte[] passwordVerifier;
		internal AesEncryptor aesEncryptor;
		internal KeyedHashAlgorithm hmac;
		/// <summary>
		/// Counts only the salt, verifier and 10-byte code, not the data; CloseEntry adds it to the
		/// entry's size.
		/// </summary>
		internal int bytesWritten;
		internal bool finished;
		internal int pendingCount;

		private void DeriveKeys(int strength, byte[] password, AesExtraData data) {
			data.DeriveKeys(password, strength);
			salt = data.GetSalt();
			aesKey = data.GetAesKey();
			hmacKey = data.GetHmacKey();
			passwordVerifier = data.GetPasswordVerifier();
			// Cipher and HMAC setup errors are rethrown as IOException, like every other failure
			// in this stream.
			try {
				aesEncryptor = new AesEncryptor(aesKey);
				hmac = CryptoUtilities.CreateKeyedHashAlgorithm("hmacsha1");
				CryptoUtilities.SetHmacKey(hmac, hmacKey);
				hmac.Initialize();
			} catch (Exception e) {
				throw new IOException(PgpException.GetMessage(e));
			}
		}

		/* Holds the bytes of a block that is not yet complete. */
		internal byte[] pendingBlock = new byte[16];

		public ZipAesWriteStream(IStreamState inner, int strength, byte[] password, AesExtraData data) {
			innerStream = inner;
			try {
				DeriveKeys(strength, password, data);
			} catch (Exception e) {
				throw new IOException(PgpException.GetMessage(e));
			}
			inner.WriteStreamBuffer(salt, 0, salt.Length);
			inner.WriteStreamBuffer(passwordVerifier, 0, passwordVerifier.Length);
			bytesWritten += salt.Length + passwordVerifier.Length;
		}

		public int GetBytesWritten() {
			return bytesWritten;
		}

		public void SetStreamFlag(bool flag) {
		}

		public void WriteStreamBuffer(byte[] data, int offset, int length) {
			if (finished) {
				throw new IOException("Zip AES output was already finished.");
			}
			try {
				/* Complete a partially filled block first. */
				if (pendingCount > 0) {
					// Example: with 5 bytes pending and 30 new, take is 11; the block fills, is
					// encrypted and written, leaving offset+11 and 19 bytes for the step below.
					int take = AesBlockSize - pendingCount;
					if (length < take) {
						take = length;
					}
					SystemUtils.CopyElements(data, offset, pendingBlock, pendingCount, take);
					pendingCount += take;
					if (pendingCount == AesBlockSize) {
						// The block is encrypted in place and the HMAC runs over the ciphertext,
						// not the plain bytes.
						aesEncryptor.Transform(pendingBlock);
						byte[] unused = new byte[pendingBlock.Length];
						hmac.TransformBlock(pendingBlock, 0, pendingBlock.Length, unused, 0);
						innerStream.WriteStreamBuffer(pendingBlock, 0, AesBlockSize);
						pendingCount = 0;
					}
					offset += take;
					length -= take;
				}

				/* Encrypt all whole blocks, keep the rest for later. */
				if (length > 0) {
					// Continuing the example, 19 bytes give whole = 16 encrypted now and 3 copied
					// to pendingBlock.
					int whole = length - length % AesBlockSize;
					if (whole > 0) {
						byte[] block = StringHelper.CopyRange(data, offset, whole);
						aesEncryptor.Transform(block);
						hmac.TransformBlock(block, 0, block.Length, block, 0);
						innerStream.WriteStreamBuffer(block, 0, block.Length);
					}
					SystemUtils.CopyElements(data, offset + whole, pendingBlock, 0, length % AesBlockSize);
					pendingCount = length % AesBlockSize;
				}
			} catch (Exception e) {
				throw new IOException(PgpException.GetMessage(e));
			}
		}

		public void SetStreamMode(int value) {
			byte[] single = new byte[1];
			single[0] = (byte)value;
			WriteStreamBuffer(single, 0, 1);
		}

		public IStreamState GetInnerStream() {
			// Finishes on the first call, so the inner stream already holds the authentication
			// code; later calls just return it.
			if (!finished) {
				FinishEncryption();
			}
			return innerStream;
		}

		private void FinishEncryption() {
			try {
				if (pendingCount > 0) {
					aesEncryptor.Transform(pendingBlock);
					// Only the pendingCount bytes are hashed and written, so the output ends at
					// the real data length.
					hmac.TransformBlock(pendingBlock, 0, pendingCount, pendingBlock, 0);
					innerStream.WriteStreamBuffer(pendingBlock, 0, pendingCount);
				}
				hmac.TransformFinalBlock(SecurityProvider.EmptyBytes, 0, 0);
				byte[] code = CryptoUtilities.GetHashValue(hmac);
				// Only the first 10 bytes of the HMAC value are written.
				innerStream.WriteStreamBuffer(code, 0, 10);
				bytesWritten += 10;
				finished = true;
			} catch (Exception e) {
				throw new IOException(PgpException.GetMessage(e));
			}
		}

		public void ResetStream() {
			if (!finished) {
				FinishEncryption();
				return;
			}
			throw new IOException("Zip AES output was already finished.");
		}

		public void CloseStream() {
			innerStream.CloseStream();
		}

		public void SetStreamName(string name) {
			throw new IOException("Not supported.");
		}

		public bool HasStreamName(string name) {
			throw new IOException("Not supported.");
		}

		public void FlushStream() {
			throw new IOException("Not supported.");
		}

		public bool IsStreamOpen() {
			return false;
		}
	}
}
