/*
 * Wraps one PasswordKeyDerivation and exposes its settings through paired getters and setters
 * named for hash algorithm, iteration count, key size, password, salt, random salt and PBKDF
 * variant, plus derivation and reset operations. Hash and PBKDF variants are plain int codes
 * declared as constants here; the name-based accessors translate between those codes and
 * upper-case strings. Setters and operations rethrow PgpException as CryptoException, getters do
 * not. The instance hands itself to the derivation object at construction and, through
 * ISizeReader, forwards messages to an optional KeyDerivationListener.
 */
using System;

namespace Ixvazo
{
	internal class KeyDerivationOptions : ISizeReader, IDisposable
	{
		/// <summary>
		/// Hash algorithm codes 0 to 9, matching the switch cases in GetAlgorithmName and
		/// SetAlgorithmNameText.
		/// </summary>
		public const int HmacSha1 = 0;

		public const int HmacSha224 = 1;

		public const int HmacSha256 = 2;

		public const int HmacSha384 = 3;

		public const int HmacSha512 = 4;

		public const int HmacMd5 = 5;

		public const int HmacRipemd160 = 6;

		public const int Sha1 = 7;

		public const int Md5 = 8;

		public const int Md2 = 9;

		/// <summary>
		/// PBKDF variant codes; they share values with the hash codes but form a separate set,
		/// matching GetPbkdfName and SetPbkdfNameText.
		/// </summary>
		public const int Pbkdf1 = 0;

		public const int Pbkdf2 = 1;

		/// <summary>
		/// Null after Dispose; all getters, setters and operations dereference it.
		/// </summary>
		private PasswordKeyDerivation derivation;

		private KeyDerivationListener listener;

		public KeyDerivationOptions()
			: this((KeyDerivationListener)null)
		{
		}

		public KeyDerivationOptions(KeyDerivationListener listener)
			: this(listener, (object)null)
		{
		}

		/// <summary>
		/// A null owner means this instance is passed twice. Defaults: hash code 0 (HmacSha1),
		/// 10000 iterations, 1024 through IntToString (the call SetKeySize uses), empty password
		/// and salt, derived flag off, variant 1 (Pbkdf2). A PgpException at any step silently
		/// skips the remaining defaults.
		/// </summary>
		public KeyDerivationOptions(KeyDerivationListener listener, object owner)
		{
			this.listener = listener;
			try
			{
				derivation = new PasswordKeyDerivation(this, ((owner == null) ? ((object)this) : owner));
				derivation.SetHashAlgorithm(0);
				derivation.SetIterationCount(10000);
				derivation.IntToString(1024);
				derivation.SetPassword(new byte[0]);
				derivation.SetSalt(new byte[0]);
				derivation.SetDerived(false);
				derivation.SetAlgorithm(1);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// The null check makes repeated calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (derivation != null)
			{
				derivation.Dispose();
				derivation = null;
			}
		}

		public void SetListener(KeyDerivationListener value)
		{
			listener = value;
		}

		public int GetAlgorithmCode()
		{
			return derivation.GetSyncLock();
		}

		/// <summary>
		/// Maps the stored code to its name, e.g. code 2 gives "HMACSHA256". Any code outside 0 to
		/// 9 raises a PgpException that the catch below turns into a CryptoException.
		/// </summary>
		public string GetAlgorithmName()
		{
			try
			{
				int code = this.GetAlgorithmCode();
				switch (code)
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
				default:
					throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetAlgorithmCode(int value)
		{
			try
			{
				derivation.SetHashAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching ignores case because the input is upper-cased first, so "hmacsha256" selects
		/// code 2. Null or an unknown name raises PgpException, rethrown as CryptoException; a
		/// valid name goes through SetAlgorithmCode, which applies its own wrapping.
		/// </summary>
		public void SetAlgorithmNameText(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "HMACSHA1":
					SetAlgorithmCode(0);
					break;
				case "HMACSHA224":
					SetAlgorithmCode(1);
					break;
				case "HMACSHA256":
					SetAlgorithmCode(2);
					break;
				case "HMACSHA384":
					SetAlgorithmCode(3);
					break;
				case "HMACSHA512":
					SetAlgorithmCode(4);
					break;
				case "HMACMD5":
					SetAlgorithmCode(5);
					break;
				case "HMACRIPEMD160":
					SetAlgorithmCode(6);
					break;
				case "SHA1":
					SetAlgorithmCode(7);
					break;
				case "MD5":
					SetAlgorithmCode(8);
					break;
				case "MD2":
					SetAlgorithmCode(9);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetIterations()
		{
			return derivation.GetIterationCount();
		}

		public void SetIterations(int value)
		{
			try
			{
				derivation.SetIterationCount(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetDerivedKey()
		{
			return derivation.GetDerivedKey();
		}

		public int GetKeySize()
		{
			return derivation.GetLastError();
		}

		/// <summary>
		/// Same IntToString call the constructor uses to set the 1024 default.
		/// </summary>
		public void SetKeySize(int value)
		{
			try
			{
				derivation.IntToString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetPassword()
		{
			return derivation.IsLegacyPlatformSecurity();
		}

		public void SetPassword(byte[] value)
		{
			try
			{
				derivation.SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Only the offset/length slice, as returned by StringHelper.CopyRange, becomes the
		/// password.
		/// </summary>
		public void SetPasswordRange(byte[] value, int offset, int length)
		{
			try
			{
				derivation.SetPassword(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes with the derivation's encoding name, so the same text can give different
		/// password bytes if that encoding changes.
		/// </summary>
		public void SetPasswordText(string value)
		{
			try
			{
				derivation.SetPassword(TextEncoder.GetBytes(value, derivation.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public byte[] GetSalt()
		{
			return derivation.GetSalt();
		}

		public void SetSalt(byte[] value)
		{
			try
			{
				derivation.SetSalt(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSaltRange(byte[] value, int offset, int length)
		{
			try
			{
				derivation.SetSalt(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSaltText(string value)
		{
			try
			{
				derivation.SetSalt(TextEncoder.GetBytes(value, derivation.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsRandomSalt()
		{
			return derivation.IsDerived();
		}

		public void SetRandomSalt(bool value)
		{
			try
			{
				derivation.SetDerived(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetPbkdfCode()
		{
			return derivation.GetAlgorithm();
		}

		/// <summary>
		/// Code 0 gives "PBKDF1", 1 gives "PBKDF2"; anything else ends as a CryptoException.
		/// </summary>
		public string GetPbkdfName()
		{
			try
			{
				int code = GetPbkdfCode();
				switch (code)
				{
				case 0:
					return "PBKDF1";
				case 1:
					return "PBKDF2";
				default:
					throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPbkdfCode(int value)
		{
			try
			{
				derivation.SetAlgorithm(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive like SetAlgorithmNameText: "pbkdf2" selects code 1; null or any other
		/// name fails as CryptoException.
		/// </summary>
		public void SetPbkdfNameText(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "PBKDF1":
					SetPbkdfCode(0);
					break;
				case "PBKDF2":
					SetPbkdfCode(1);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ConvertText(string value)
		{
			try
			{
				return derivation.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs DeriveKey on the wrapped object, with PgpException rewrapped.
		/// </summary>
		public void ValidateSettings()
		{
			try
			{
				derivation.DeriveKey();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls Reset on the wrapped object; the listener field and the wrapped object itself are
		/// kept.
		/// </summary>
		public void ResetSettings()
		{
			try
			{
				derivation.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ISizeReader callback: passes code and message to the listener, or drops them when none
		/// is set.
		/// </summary>
		public virtual void ReadSizeText(int code, string message)
		{
			if (listener != null)
			{
				listener.ReportMessage(code, message);
			}
		}
	}
}
