/*
 * Derives a key from a password and salt using PBKDF2 or PBKDF1. Callers set the algorithm, hash
 * selector, iteration count, key length, password and salt, then call DeriveKey. DeriveKey checks
 * the combination in ValidateSettings, runs the chosen derivation and stores the result, which
 * GetDerivedKey reads back. Hash selectors 0 to 6 map to HMAC names for PBKDF2, and 7 to 9 map to
 * plain hash names for PBKDF1. Reset clears the password, salt, result and derived flag but keeps
 * the numeric settings.
 */
namespace Ixvazo
{
	internal sealed class PasswordKeyDerivation : SecurityProvider
	{
		/// <summary>
		/// Hash selectors and algorithm selectors share numbers. Pbkdf1 and Pbkdf2 go to
		/// SetAlgorithm and the rest go to SetHashAlgorithm, so HmacSha1 and Pbkdf1 are both 0.
		/// </summary>
		public const int HmacSha1 = 0;
		public const int HmacSha224 = 1;
		public const int Pbkdf1 = 0;
		public const int Pbkdf2 = 1;
		public const int HmacSha256 = 2;
		public const int HmacSha384 = 3;
		public const int HmacSha512 = 4;
		public const int HmacMd5 = 5;
		public const int HmacRipemd160 = 6;
		public const int Sha1 = 7;
		public const int Md5 = 8;
		public const int Md2 = 9;
		private int hashAlgorithm;
		private int iterationCount;
		private int keyLength;
		private int algorithm;
		private bool derived;
		protected internal ISizeReader Host;
		private bool allowEmptyPassword;
		private TextBuffer password = new TextBuffer();
		private TextBuffer salt = new TextBuffer();
		private TextBuffer derivedKey = new TextBuffer();

		/// <summary>
		/// Defaults are PBKDF2 with HMACSHA1, 10000 iterations, key length 1024 and no empty
		/// password. Host is set only when the first argument implements ISizeReader; otherwise it
		/// stays null.
		/// </summary>
		public PasswordKeyDerivation(object c, object f) : base(f)
		{
			if (c is ISizeReader)
			{
				Host = (ISizeReader)c;
			}
			hashAlgorithm = 0;
			iterationCount = 10000;
			keyLength = 1024;
			algorithm = 1;
			allowEmptyPassword = false;

			ClearBuffers();
		}

		public void SetHashAlgorithm(int c)
		{
			hashAlgorithm = c;
		}

		public int GetSyncLock()
		{
			return hashAlgorithm;
		}

		public void SetAlgorithm(int c)
		{
			algorithm = c;
		}

		public int GetAlgorithm()
		{
			return algorithm;
		}

		public void SetIterationCount(int c)
		{
			iterationCount = c;
		}

		public int GetIterationCount()
		{
			return iterationCount;
		}

		public void IntToString(int c)
		{
			keyLength = c;
		}

		public int GetLastError()
		{
			return keyLength;
		}

		public byte[] IsLegacyPlatformSecurity()
		{
			return password.GetBytes();
		}

		public void SetPassword(byte[] c)
		{
			password.SetBytes(c);
		}

		public void SetSalt(byte[] c)
		{
			salt.SetBytes(c);
		}

		public byte[] GetSalt()
		{
			return salt.GetBytes();
		}

		/// <summary>
		/// When the derived flag is set, the stored raw key is returned in its encoded form and
		/// the stored key itself stays raw.
		/// </summary>
		public byte[] GetDerivedKey()
		{
			if (derived)
			{
				TextBuffer c = new TextBuffer();
				XmlSignatureHelper.EncodeHashBytes(derivedKey.GetBytes(), derivedKey.GetLength(), c);
				return c.GetBytes();
			}
			return derivedKey.GetBytes();
		}

		public bool IsDerived()
		{
			return derived;
		}

		public void SetDerived(bool c)
		{
			derived = c;
		}

		public bool GetAllowEmptyPassword()
		{
			return allowEmptyPassword;
		}

		public void SetAllowEmptyPassword(bool c)
		{
			allowEmptyPassword = c;
		}

		public void Reset()
		{
			ClearBuffers();
		}

		/// <summary>
		/// DeriveKey never sets the derived flag; it keeps whatever SetDerived last set, and
		/// ClearBuffers sets it to false.
		/// </summary>
		public void DeriveKey()
		{
			ValidateSettings();
			try
			{
				if (algorithm == 1)
				{
					Pbkdf2KeyDerivation c = new Pbkdf2KeyDerivation();
					// PBKDF2 gets keyLength unchanged, the password as bytes, and a keyed hash
					// built from the selector's name.
					derivedKey.SetBytes(c.ComputeDerivedKey(CryptoUtilities.CreateKeyedHashAlgorithm(GetHashAlgorithmName(hashAlgorithm)), password.GetBytes(), salt.GetBytes(), iterationCount, keyLength));
				}
				else
				{
					// PBKDF1 gets keyLength / 8, so the default 1024 requests 128, and it takes
					// the password as text rather than bytes.
					derivedKey.SetBytes(Pbkdf1Deriver.DeriveKeyCore(iterationCount, GetHashAlgorithmName(hashAlgorithm), password.GetText(), salt.GetBytes(), keyLength / 8, false));
				}
			}
			catch (CryptoException2 f)
			{
				// Derivation failures surface as PgpException code 117 carrying the original
				// message.
				throw new PgpException(117, f.Message);
			}
		}

		/// <summary>
		/// Only AllowEmptyPassword is handled here. With no value, it returns the current flag as
		/// "True" or "False". With a value, it sets the flag and returns empty text. Other names go
		/// to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty c)
		{
			if (c.IsNamed("AllowEmptyPassword"))
			{
				if (c.IsValueless())
				{
					var res = GetAllowEmptyPassword() + "";
					return res ?? "";
				}
				SetAllowEmptyPassword(c.GetBooleanValue());
			}
			else
			{
				return base.ApplyConfigProperty(c);
			}
			return "";
		}

		protected internal void ClearBuffers()
		{
			password.Clear();
			salt.Clear();
			derivedKey.Clear();
			derived = false;
		}

		/// <summary>
		/// An empty password fails first with 116 unless allowed. Key length must be a positive
		/// multiple of 8, so 1020 fails with 108 (1020 % 8 = 4). For PBKDF1, MD5 (8) and MD2 (9)
		/// allow at most 128 and SHA1 (7) at most 160. Algorithm values other than 0 and 1 skip the
		/// hash checks.
		/// </summary>
		private void ValidateSettings()
		{
			if (!allowEmptyPassword && password.GetLength() <= 0)
			{
				throw new PgpException(116, "No password specified.");
			}
			if (keyLength % 8 != 0 || keyLength < 1)
			{
				throw new PgpException(108, "Invalid key length, the value must be divisible by 8.");
			}
			if (algorithm == 0)
			{
				if ((hashAlgorithm != 7) && (hashAlgorithm != 8) && (hashAlgorithm != 9))
				{
					throw new PgpException(118, "Invalid hash algorithm for PBKDF1.");
				}
				if ((hashAlgorithm == 8) || (hashAlgorithm == 9))
				{
					if (keyLength > 128)
					{
						throw new PgpException(108, "Invalid key length, the maximum value is 128.");
					}
				}
				if ((hashAlgorithm == 7) && (keyLength > 160))
				{
					throw new PgpException(108, "Invalid key length, the maximum value is 160.");
				}
			}
			else if (algorithm == 1)
			{
				if ((hashAlgorithm == 7) || (hashAlgorithm == 8) || (hashAlgorithm == 9))
				{
					throw new PgpException(118, "Invalid hash algorithm for PBKDF2.");
				}
			}
		}

		private string GetHashAlgorithmName(int c)
		{
			switch (c)
			{
				case 0:
					return "HMACSHA1";
				case 1:
					return "HMACSHA224";
				case 2:
					return "HMACSHA256";
				case 3:
					return "HMACSHA384";
				case 4:
					return "HMACSHA512";
				case 5:
					return "HMACMD5";
				case 6:
					return "HMACRIPEMD160";
				case 7:
					return "SHA1";
				case 8:
					return "MD5";
				case 9:
					return "MD2";
			}
			// Selectors outside 0 to 9 yield empty text, and ValidateSettings does not reject them
			// for PBKDF2.
			return "";
		}
	}
}
