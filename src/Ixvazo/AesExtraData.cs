using System;
using System.Security.Cryptography;

namespace Ixvazo {
	/// <summary>
	/// Key material of WinZip AES entries (extra field 0x9901): PBKDF2-HMAC-SHA1 with 1000
	/// iterations turns the password and salt into the AES key, the HMAC key and the 2-byte
	/// password verifier. Strength 1, 2 or 3 means 128, 192 or 256 bits, with a salt of half the
	/// key length.
	/// </summary>
	internal sealed class AesExtraData {
		/// <summary>
		/// The salt; kept for the next derivation when the salt is fixed.
		/// </summary>
		internal byte[] salt;
		private bool fixedSalt;
		private byte[] aesKey;
		private byte[] hmacKey;
		private byte[] verifier;

		/// <summary>
		/// True reuses the salt in u (given, or made by the first derivation) for every entry.
		/// </summary>
		public void SetFixedSalt(bool fixedSalt) {
			this.fixedSalt = fixedSalt;
		}

		public void DeriveKeys(byte[] password, int strength) {
			int keyLength = 8 * (strength + 1);
			if (salt == null || !fixedSalt) {
				salt = RandomNumberGenerator.GetBytes(keyLength / 2);
			}
			byte[] derived = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 2 * keyLength + 2);
			aesKey = derived.AsSpan(0, keyLength).ToArray();
			hmacKey = derived.AsSpan(keyLength, keyLength).ToArray();
			verifier = derived.AsSpan(2 * keyLength, 2).ToArray();
		}

		public byte[] GetSalt() {
			return salt;
		}

		public byte[] GetAesKey() {
			return aesKey;
		}

		public byte[] GetHmacKey() {
			return hmacKey;
		}

		public byte[] GetPasswordVerifier() {
			return verifier;
		}
	}
}
