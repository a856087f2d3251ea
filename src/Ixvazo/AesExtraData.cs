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
		internal byte[] u;
		private bool fixedSalt;
		private byte[] aesKey;
		private byte[] hmacKey;
		private byte[] verifier;

		/// <summary>
		/// True reuses the salt in u (given, or made by the first derivation) for every entry.
		/// </summary>
		public void r(bool fixedSalt) {
			this.fixedSalt = fixedSalt;
		}

		public void r(byte[] password, int strength) {
			int keyLength = 8 * (strength + 1);
			if (u == null || !fixedSalt) {
				u = RandomNumberGenerator.GetBytes(keyLength / 2);
			}
			byte[] derived = Rfc2898DeriveBytes.Pbkdf2(password, u, 1000, HashAlgorithmName.SHA1, 2 * keyLength + 2);
			aesKey = derived.AsSpan(0, keyLength).ToArray();
			hmacKey = derived.AsSpan(keyLength, keyLength).ToArray();
			verifier = derived.AsSpan(2 * keyLength, 2).ToArray();
		}

		public byte[] a() {
			return u;
		}

		public byte[] H() {
			return aesKey;
		}

		public byte[] F() {
			return hmacKey;
		}

		public byte[] r() {
			return verifier;
		}
	}
}
