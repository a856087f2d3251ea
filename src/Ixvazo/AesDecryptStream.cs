/*
 * Decrypts AES-CBC data read from a ByteStream2. The constructor first reads a little-endian
 * header from the source: the IV, header size, key bit length, flags, an encrypted random block
 * and a verifier. It hashes the password with SHA-1 to derive a master key and decrypts the random
 * block with it. It then hashes the IV and the decrypted random data to derive the file key that
 * decrypts the data. Reads pull 64 KiB chunks from the source and decrypt them; the chunk that
 * brings the byte count to dataLength goes through TransformFinalBlock.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo {
	internal sealed class AesDecryptStream : ByteStream2 {
		private ByteStream2 source;

		private SymmetricAlgorithm cipher;

		private ICryptoTransform decryptor;

		/// <summary>
		/// Bytes of encrypted data after the header: it starts as the given length and is reduced
		/// by the IV and header sizes, so FillBuffer can tell which chunk is the last.
		/// </summary>
		private long dataLength;

		private int bufferLength;

		/// <summary>
		/// Both bufferPos and bufferLength start at 0, so the first ReadByte fills the buffer.
		/// </summary>
		private int bufferPos;

		private int totalRead;

		private byte[] buffer;

		public AesDecryptStream(ByteStream2 input, byte[] password, long length, long crc, long uncompressedSize) {
			try {
				source = input;
				dataLength = length;
				// A zero IV size means no IV is stored. A 16-byte IV is built from the CRC's low
				// four bytes and the eight bytes of the uncompressed size, both little-endian;
				// e.g. CRC 0x11223344 gives 44 33 22 11. Only its first 12 bytes are hashed later.
				int ivSize = ReadUInt16();
				byte[] iv = null;
				if (ivSize == 0) {
					ivSize = 12;
					iv = new byte[16];
					iv[0] = (byte)(crc & 255);
					iv[1] = (byte)(crc >> 8 & 255);
					iv[2] = (byte)(crc >> 16 & 255);
					iv[3] = (byte)(crc >> 24 & 255);
					iv[4] = (byte)(uncompressedSize & 255);
					iv[5] = (byte)(uncompressedSize >> 8 & 255);
					iv[6] = (byte)(uncompressedSize >> 16 & 255);
					iv[7] = (byte)(uncompressedSize >> 24 & 255);
					iv[8] = (byte)(uncompressedSize >> 32 & 255);
					iv[9] = (byte)(uncompressedSize >> 40 & 255);
					iv[10] = (byte)(uncompressedSize >> 48 & 255);
					iv[11] = (byte)(uncompressedSize >> 56 & 255);
				} else {
					iv = new byte[ivSize];
					input.Read(iv, 0, iv.Length);
					// A stored IV counts against the data length.
					dataLength -= ivSize;
				}
				int headerSize = ReadUInt32();
				// The 6 covers the 2-byte IV size and this 4-byte field.
				dataLength -= 6 + headerSize;
				ReadUInt16();
				ReadUInt16();
				// Only bitLength / 8 bytes of each derived key are used; e.g. 256 takes 32 of the
				// 40 bytes DeriveKey returns.
				int bitLength = ReadUInt16();
				// Any flag value without the low bit set throws here, and the catch below rethrows
				// it as error 199.
				if ((ReadUInt16() & 1) != 1) {
					throw new PgpException(702, "Not implemented.");
				}
				byte[] encryptedRandom = new byte[ReadUInt16()];
				input.Read(encryptedRandom, 0, encryptedRandom.Length);
				byte[] reserved = new byte[4];
				input.Read(reserved, 0, reserved.Length);
				byte[] verifier = new byte[ReadUInt16()];
				input.Read(verifier, 0, verifier.Length);
				cipher = CryptoUtilities.CreateSymmetricAlgorithm("aes");
				CryptoUtilities.SetCipherMode(cipher, CipherMode.CBC);
				// Master key: SHA-1 of the whole password, expanded by DeriveKey and truncated to
				// the key length.
				HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA1");
				hashAlgorithm.Initialize();
				hashAlgorithm.TransformFinalBlock(password, 0, password.Length);
				byte[] rgbHash = hashAlgorithm.Hash;
				byte[] masterKey = StringHelper.SubArray(DeriveKey(rgbHash), 0, bitLength / 8);
				decryptor = cipher.CreateDecryptor(masterKey, iv);
				byte[] randomData = decryptor.TransformFinalBlock(encryptedRandom, 0, encryptedRandom.Length);
				hashAlgorithm.Initialize();
				// File key: SHA-1 over the first ivSize bytes of the IV, followed by the decrypted
				// random data minus its last 16 bytes.
				hashAlgorithm.TransformBlock(iv, 0, ivSize, iv, 0);
				hashAlgorithm.TransformFinalBlock(randomData, 0, randomData.Length - 16);
				rgbHash = hashAlgorithm.Hash;
				byte[] fileKey = StringHelper.SubArray(DeriveKey(rgbHash), 0, bitLength / 8);
				decryptor = cipher.CreateDecryptor(fileKey, iv);
				// The verifier passes in place through the file-key decryptor before FillBuffer
				// uses the same decryptor for data.
				decryptor.TransformBlock(verifier, 0, verifier.Length, verifier, 0);
			}
			catch (Exception) {
				throw new PgpException(199, "Error creating keys.");
			}
		}

		/// <summary>
		/// Expands a hash to twice its length. The hash is XORed into a 64-byte block of 54 and
		/// into one of 92, each block is hashed with SHA-1, and the two digests are joined, giving
		/// 40 bytes for a 20-byte hash.
		/// </summary>
		private byte[] DeriveKey(byte[] hash) {
			byte[] key = new byte[hash.Length * 2];
			try {
				byte[] pad = new byte[64];
				for (int i = 0; i < pad.Length; i++) {
					pad[i] = 54;
					if (i < hash.Length) {
						pad[i] ^= hash[i];
					}
				}
				HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm("SHA1");
				byte[] firstHalf = hashAlgorithm.ComputeHash(pad);
				Array.Copy(firstHalf, 0, key, 0, firstHalf.Length);
				pad = new byte[64];
				for (int j = 0; j < pad.Length; j++) {
					pad[j] = 92;
					if (j < hash.Length) {
						pad[j] ^= hash[j];
					}
				}
				byte[] secondHalf = hashAlgorithm.ComputeHash(pad);
				Array.Copy(secondHalf, 0, key, firstHalf.Length, secondHalf.Length);
			}
			catch (Exception) {
				throw new PgpException(199, "Error creating keys.");
			}
			return key;
		}

		private int ReadUInt16() {
			return ReadLittleEndian(2);
		}

		private int ReadUInt32() {
			return ReadLittleEndian(4);
		}

		/// <summary>
		/// Reads one byte at a time so that an early end of stream raises IOException.
		/// </summary>
		private int ReadLittleEndian(int size) {
			byte[] bytes = new byte[size];
			for (int i = 0; i < size; i++) {
				int value = source.ReadByte();
				if (value == -1) {
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[i] = (byte)value;
			}
			return ToInt32LittleEndian(bytes, 0, size);
		}

		/// <summary>
		/// Walks from the last byte back, so the first byte ends up lowest; e.g. 34 12 gives
		/// 0x1234. A 4-byte value with the top bit set comes back negative.
		/// </summary>
		private int ToInt32LittleEndian(byte[] bytes, int offset, int count) {
			int result = 0;
			for (int i = count - 1; i >= 0; i--) {
				result = (result << 8) + (bytes[offset + i] & 255);
			}
			return result;
		}

		/// <summary>
		/// Returns how many bytes were copied, which is less than count only at the end of the
		/// data.
		/// </summary>
		public override int Read(byte[] target, int offset, int count) {
			int i;
			for (i = 0; i < count; i++) {
				int value = ReadByte();
				if (value == -1) {
					break;
				}
				target[offset + i] = (byte)value;
			}
			return i;
		}

		public override int ReadByte() {
			if (bufferPos >= bufferLength) {
				bufferPos = 0;
				if (!FillBuffer()) {
					return -1;
				}
			}
			return buffer[bufferPos++] & 255;
		}

		/// <summary>
		/// Reads up to 64 KiB of ciphertext. When the running total equals dataLength,
		/// TransformFinalBlock flushes the decryptor. Otherwise TransformBlock writes into a buffer
		/// 16 bytes larger than the chunk and returns how many bytes it produced.
		/// </summary>
		private bool FillBuffer() {
			byte[] chunk = new byte[65536];
			int read = source.Read(chunk, 0, chunk.Length);
			if (read <= 0) {
				return false;
			}
			totalRead += read;
			if (totalRead == dataLength) {
				try {
					buffer = decryptor.TransformFinalBlock(chunk, 0, read);
				}
				catch (Exception) {
					throw new PgpException(199, "Error decrypting data.");
				}
				bufferLength = buffer.Length;
			} else {
				buffer = new byte[65552];
				try {
					bufferLength = decryptor.TransformBlock(chunk, 0, read, buffer, 0);
				}
				catch (Exception) {
					throw new PgpException(199, "Error decrypting data.");
				}
			}
			return true;
		}
	}
}
