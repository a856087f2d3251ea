using System;

namespace Ixvazo {
	/// <summary>
	/// Reads a WinZip AES entry: salt and password verifier first, then AES-CTR data and the
	/// 10-byte authentication code, which is read past.
	/// </summary>
	internal sealed class ZipAesReadStream : ByteStream2 {
		private readonly ByteStream2 source;
		private readonly AesEncryptor decryptor;
		private long remaining;

		/// <summary>
		/// Length is the stored entry size, which includes the salt, verifier and code.
		/// </summary>
		public ZipAesReadStream(ByteStream2 input, byte[] password, int strength, long length, AesExtraData data) {
			source = input;
			byte[] salt = ReadFully(4 * (strength + 1));
			byte[] verifier = ReadFully(2);
			data.salt = salt;
			data.SetFixedSalt(true);
			data.DeriveKeys(password, strength);
			if (!verifier.AsSpan().SequenceEqual(data.GetPasswordVerifier())) {
				throw new PgpException(105, "The password supplied is incorrect.");
			}
			decryptor = new AesEncryptor(data.GetAesKey());
			remaining = length - salt.Length - verifier.Length - 10;
		}

		private byte[] ReadFully(int count) {
			byte[] result = new byte[count];
			int done = 0;
			while (done < count) {
				int read = source.Read(result, done, count - done);
				if (read <= 0) {
					break;
				}
				done += read;
			}
			return result;
		}

		public override int ReadByte() {
			byte[] single = new byte[1];
			return Read(single, 0, 1) <= 0 ? -1 : single[0];
		}

		/// <summary>
		/// Returns -1 at the end; the authentication code is read past after the last byte.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			if (remaining <= 0) {
				return -1;
			}
			if (count > remaining) {
				count = (int)remaining;
			}
			int read = source.Read(buffer, offset, count);
			if (read <= 0) {
				return read;
			}
			decryptor.Transform(buffer, offset, read);
			remaining -= read;
			if (remaining == 0) {
				ReadFully(10);
			}
			return read;
		}
	}
}
