using System.Security.Cryptography;

namespace Ixvazo {
	/// <summary>
	/// AES in counter mode as WinZip AES uses it: a 16-byte little-endian counter starting at 1,
	/// whose encryption is XORed over the data. The same call encrypts and decrypts.
	/// </summary>
	internal sealed class AesEncryptor {
		private readonly Aes aes;
		private readonly byte[] counter = new byte[16];
		private readonly byte[] keyStream = new byte[16];
		private int used = 16;

		public AesEncryptor(byte[] key) {
			aes = Aes.Create();
			aes.Key = key;
		}

		public void Transform(byte[] data) {
			Transform(data, 0, data.Length);
		}

		/// <summary>
		/// Continues the key stream where the last call stopped.
		/// </summary>
		public void Transform(byte[] data, int offset, int count) {
			for (int i = offset; i < offset + count; i++) {
				if (used == 16) {
					for (int j = 0; j < 16 && ++counter[j] == 0; j++) {
					}
					aes.EncryptEcb(counter, keyStream, PaddingMode.None);
					used = 0;
				}
				data[i] ^= keyStream[used++];
			}
		}
	}
}
