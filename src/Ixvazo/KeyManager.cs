/*
 * Puts an NtlmAuthenticator engine, and the CertificateManager2 credential object it holds, behind
 * one flat set of get and set methods, most of them a single forwarded call. The constructor seeds
 * the engine before any other use. The SetKeyInfo methods replace the whole credential object,
 * while the later key accessors read or edit whichever object engine.GetCharsetModeValue() returns
 * at that moment. Enum-like settings travel both as integer indexes and as upper-case names,
 * translated by paired switch tables. Key events leave through an optional IHeaderWriter3 sink
 * that can be swapped at any time.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Wraps NtlmAuthenticator. Setters convert PgpException into CryptoException; getters pass values
	/// through unwrapped.
	/// </summary>
	internal class KeyManager : ITextWriter, IDisposable
	{
		/// <summary>
		/// GetNtlmVersionName turns these indexes into "NTLMV_1" and "NTLMV_2", and
		/// SetNtlmVersionName turns those names back into them; any other index read from the
		/// engine makes GetNtlmVersionName throw.
		/// </summary>
		public const int NtlmV1 = 1;
		public const int NtlmV2 = 2;
		/// <summary>
		/// Created once in the constructor and set to null by Dispose. Every member except Dispose,
		/// SetSink and RaiseKeyEvent dereferences it without a null check, so those calls fail with
		/// NullReferenceException after Dispose.
		/// </summary>
		private NtlmAuthenticator engine;
		/// <summary>
		/// Receiver for RaiseKeyEvent. It may be null, and then events are dropped.
		/// </summary>
		private IHeaderWriter3 sink;
		/// <summary>
		/// Both shorter constructors chain to the three-argument one, so every instance gets the
		/// same engine setup; missing sink and owner arrive there as null.
		/// </summary>
		public KeyManager() : this((IHeaderWriter3)null)
		{
		}
		public KeyManager(IHeaderWriter3 target) : this(target, null)
		{
		}
		public KeyManager(IHeaderWriter3 target, object owner)
		{
			sink = target;
			// A PgpException from any seeding step is swallowed, so construction still succeeds.
			// The steps after the failing one are skipped, and if the NtlmAuthenticator
			// constructor itself throws, engine stays null.
			try
			{
				// The engine gets this manager as its first argument. Its second argument is the
				// given owner or, when owner is null, this manager again.
				engine = new NtlmAuthenticator(this, ((owner == null) ? this : owner));
				// Seed values: an empty challenge token, protocol 1 (the NtlmV1 constant), and
				// empty strings for the encoding and the username.
				engine.SetChallengeToken(new byte[0]);
				engine.SetProtocol(1);
				engine.SetEncoding("");
				engine.SetUsername("");
			}
			catch (PgpException)
			{
			}
		}
		public void Dispose()
		{
			// The null check makes a second Dispose call do nothing.
			if (engine != null)
			{
				engine.Dispose();
				engine = null;
			}
		}
		/// <summary>
		/// Passing null turns event forwarding off until another sink is set.
		/// </summary>
		public void SetSink(IHeaderWriter3 target)
		{
			sink = target;
		}
		public byte[] GetEncodedKey()
		{
			return engine.IsReady();
		}
		public byte[] GetKeyData()
		{
			return engine.GetConfiguration();
		}
		public void SetKeyData(byte[] data)
		{
			try
			{
				// The caller's array goes to SetChallengeToken as it is. SetKeyBlob and the
				// SetKeyInfo byte overloads pass a clone instead.
				engine.SetChallengeToken(data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyDataRange(byte[] data, int offset, int length)
		{
			try
			{
				// The engine receives the array that StringHelper.CopyRange builds from data,
				// offset and length, never data itself.
				engine.SetChallengeToken(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyText(string text)
		{
			try
			{
				// The text becomes bytes through TextEncoder, using the charset name that
				// engine.GetEncodingName() reports at the time of the call.
				engine.SetChallengeToken(TextEncoder.GetBytes(text, engine.GetEncodingName()));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public byte[] GetRawKey()
		{
			return engine.GetSyncLock();
		}
		public int GetNtlmVersionIndex()
		{
			return engine.IsWindowsPlatform();
		}
		public string GetNtlmVersionName()
		{
			try
			{
				int index = GetNtlmVersionIndex();
				// Example: an index of 2 gives "NTLMV_2". An index of 3 raises a PgpException with
				// the message "The Enum value '3' is invalid.", which the catch below rewraps as a
				// CryptoException.
				switch (index)
				{
				case 1:
					return "NTLMV_1";
				case 2:
					return "NTLMV_2";
				default:
					throw new PgpException("The Enum value '" + index.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetNtlmVersionIndex(int index)
		{
			try
			{
				// The index is not range-checked here, so the engine alone decides whether values
				// other than 1 and 2 are accepted.
				engine.SetProtocol(index);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetNtlmVersionName(string name)
		{
			try
			{
				// A null name is rejected before ToUpper is reached, because ToUpper on null would
				// throw a NullReferenceException that the PgpException catch does not convert.
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Matching is case-insensitive through ToUpper, so "ntlmv_2" and "NtlmV_2" both
				// select index 2. Any other text, including a name with surrounding spaces,
				// throws.
				switch (name.ToUpper())
				{
				case "NTLMV_1":
					this.SetNtlmVersionIndex(1);
					break;
				case "NTLMV_2":
					this.SetNtlmVersionIndex(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetPassword()
		{
			return engine.IsLegacyPlatformSecurity();
		}
		public void SetPassword(string password)
		{
			try
			{
				engine.SetEncoding(password);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passing null clears the key info. ResetKeyInfo instead installs a fresh empty
		/// CertificateManager2, so later engine.GetCharsetModeValue() calls still have an object to work on.
		/// </summary>
		public void ClearKeyInfo()
		{
			try
			{
				// The cast gives the null literal the CertificateManager2 type, so the call binds
				// to that SetCredentials overload.
				engine.SetCredentials((CertificateManager2)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ResetKeyInfo()
		{
			try
			{
				engine.SetCredentials(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Like every SetKeyInfo variant, this builds a new CertificateManager2 from its arguments
		/// alone and installs it with SetCredentials, rather than editing the current credential
		/// object.
		/// </summary>
		public void SetKeyInfo(string encoded)
		{
			try
			{
				engine.SetCredentials(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoBytes(byte[] encoded)
		{
			try
			{
				// The array is cloned before CertificateManager2 sees it, so later edits to the
				// caller's array cannot reach the stored credentials. A null argument stays null
				// instead of failing on Clone.
				engine.SetCredentials(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoIdentity(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				engine.SetCredentials(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoFull(int storeType, string store, string storePassword, string subject, string option)
		{
			try
			{
				engine.SetCredentials(new CertificateManager2(storeType, store, storePassword, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoWithBlob(int storeType, string store, string storePassword, byte[] subjectData)
		{
			try
			{
				// Only subjectData is cloned here. The store name and password strings pass
				// through unchanged.
				engine.SetCredentials(new CertificateManager2(storeType, store, storePassword, (subjectData != null) ? ((byte[])subjectData.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoWithBytes(int storeType, byte[] storeData, string storePassword, string subject)
		{
			try
			{
				// In this overload storeData is the byte argument that gets cloned, and subject
				// stays a string.
				engine.SetCredentials(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoFullBytes(int storeType, byte[] storeData, string storePassword, string subject, string option)
		{
			try
			{
				engine.SetCredentials(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, subject, option));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyInfoBlobs(int storeType, byte[] storeData, string storePassword, byte[] subjectData)
		{
			try
			{
				// Both byte arguments are cloned, each with its own null check, so either one may
				// be null independently.
				engine.SetCredentials(new CertificateManager2(storeType, (storeData != null) ? ((byte[])storeData.Clone()) : null, storePassword, (subjectData != null) ? ((byte[])subjectData.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Every accessor from here reads from whatever engine.GetCharsetModeValue() currently holds. After
		/// ClearKeyInfo that may be null, and these calls would then fail.
		/// </summary>
		public string GetKeyName()
		{
			return engine.GetCharsetModeValue().GetNotAfter();
		}
		/// <summary>
		/// The array comes back exactly as the credential object gives it; this method makes no
		/// copy, unlike SetKeyBlob.
		/// </summary>
		public byte[] GetKeyBlob()
		{
			return engine.GetCharsetModeValue().GetPublicBytes();
		}
		public void SetKeyBlob(byte[] data)
		{
			try
			{
				// Cloning keeps the stored key data independent of the caller's array, and null
				// passes through as null.
				engine.GetCharsetModeValue().SetKeyData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyBlobRange(byte[] data, int offset, int length)
		{
			try
			{
				// The slice from CopyRange is handed on without a further Clone.
				engine.GetCharsetModeValue().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Text goes through StringHelper.GetLatin1Bytes, not the charset-based TextEncoder used by
		/// SetKeyText.
		/// </summary>
		public void SetKeyBlobText(string text)
		{
			try
			{
				// The bytes come from StringHelper.GetBytes, which takes no charset argument, so
				// the engine's GetEncodingName setting plays no part here, unlike in SetKeyText.
				engine.GetCharsetModeValue().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyAlgorithm()
		{
			return engine.GetCharsetModeValue().GetNotBefore();
		}
		public string GetKeyCurve()
		{
			return engine.GetCharsetModeValue().GetExtKeyUsage();
		}
		public void SetKeyCurve(string value)
		{
			try
			{
				engine.GetCharsetModeValue().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyFingerprint()
		{
			return engine.GetCharsetModeValue().GetMd5Fingerprint();
		}
		public string GetKeyFormat()
		{
			return engine.GetCharsetModeValue().GetCommonName();
		}
		public string GetKeyUsage()
		{
			return engine.GetCharsetModeValue().GetPrivateKeyExport();
		}
		public bool IsKeyExportable()
		{
			return engine.GetCharsetModeValue().HasPrivateKey();
		}
		public string GetKeyHash()
		{
			return engine.GetCharsetModeValue().GetPrivateKeyInfo();
		}
		public string GetKeySalt()
		{
			return engine.GetCharsetModeValue().GetPrivateKeyExportXml();
		}
		public string GetKeyIssuer()
		{
			return engine.GetCharsetModeValue().GetKeyAlgorithmName();
		}
		public void SetKeyIssuer(string value)
		{
			try
			{
				engine.GetCharsetModeValue().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetKeyStrength()
		{
			return engine.GetCharsetModeValue().GetVersion();
		}
		public string GetKeyPadding()
		{
			return engine.GetCharsetModeValue().GetSerialNumber();
		}
		public string GetKeyMode()
		{
			return engine.GetCharsetModeValue().GetSignature();
		}
		public byte[] GetKeyCertificate()
		{
			return engine.GetCharsetModeValue().GetCertData();
		}
		public void SetKeyCertificate(byte[] data)
		{
			try
			{
				// The array is cloned as in SetKeyBlob. The Range and Text variants below pass
				// freshly built arrays instead.
				engine.GetCharsetModeValue().SetCertData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyCertificateRange(byte[] data, int offset, int length)
		{
			try
			{
				engine.GetCharsetModeValue().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetKeyCertificateText(string text)
		{
			try
			{
				engine.GetCharsetModeValue().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyVersion()
		{
			return engine.GetCharsetModeValue().GetStorePassword();
		}
		public void SetKeyVersion(string value)
		{
			try
			{
				engine.GetCharsetModeValue().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetStorageIndex()
		{
			return engine.GetCharsetModeValue().GetStoreType();
		}
		public string GetStorageName()
		{
			try
			{
				int index = GetStorageIndex();
				// The table covers indexes 0 through 22, plus 99 for "AUTO". Indexes 23 to 98 and
				// negative values fall to the default branch. Example: 7 returns "PEMKEY_BLOB",
				// and 50 throws "The Enum value '50' is invalid." wrapped in a CryptoException.
				switch (index)
				{
				case 0:
					return "USER";
				case 1:
					return "MACHINE";
				case 2:
					return "PFXFILE";
				case 3:
					return "PFXBLOB";
				case 4:
					return "JKSFILE";
				case 5:
					return "JKSBLOB";
				case 6:
					return "PEMKEY_FILE";
				case 7:
					return "PEMKEY_BLOB";
				case 8:
					return "PUBLIC_KEY_FILE";
				case 9:
					return "PUBLIC_KEY_BLOB";
				case 10:
					return "SSHPUBLIC_KEY_BLOB";
				case 11:
					return "P7BFILE";
				case 12:
					return "P7BBLOB";
				case 13:
					return "SSHPUBLIC_KEY_FILE";
				case 14:
					return "PPKFILE";
				case 15:
					return "PPKBLOB";
				case 16:
					return "XMLFILE";
				case 17:
					return "XMLBLOB";
				case 18:
					return "JWKFILE";
				case 19:
					return "JWKBLOB";
				case 20:
					return "SECURITY_KEY";
				case 21:
					return "BCFKSFILE";
				case 22:
					return "BCFKSBLOB";
				case 99:
					return "AUTO";
				default:
					throw new PgpException("The Enum value '" + index.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetStorageIndex(int index)
		{
			try
			{
				// No range check is done here. SetStorageName only ever passes 0 to 22 or 99.
				engine.GetCharsetModeValue().SetStoreType(index);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void SetStorageName(string name)
		{
			try
			{
				if (name == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// This is the inverse of the GetStorageName table and is again case-insensitive,
				// so "pfxblob" upper-cases to "PFXBLOB" and sets index 3. Both tables must change
				// together when a storage kind is added.
				switch (name.ToUpper())
				{
				case "USER":
					this.SetStorageIndex(0);
					break;
				case "MACHINE":
					this.SetStorageIndex(1);
					break;
				case "PFXFILE":
					this.SetStorageIndex(2);
					break;
				case "PFXBLOB":
					this.SetStorageIndex(3);
					break;
				case "JKSFILE":
					this.SetStorageIndex(4);
					break;
				case "JKSBLOB":
					this.SetStorageIndex(5);
					break;
				case "PEMKEY_FILE":
					this.SetStorageIndex(6);
					break;
				case "PEMKEY_BLOB":
					this.SetStorageIndex(7);
					break;
				case "PUBLIC_KEY_FILE":
					this.SetStorageIndex(8);
					break;
				case "PUBLIC_KEY_BLOB":
					this.SetStorageIndex(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					this.SetStorageIndex(10);
					break;
				case "P7BFILE":
					this.SetStorageIndex(11);
					break;
				case "P7BBLOB":
					this.SetStorageIndex(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					this.SetStorageIndex(13);
					break;
				case "PPKFILE":
					this.SetStorageIndex(14);
					break;
				case "PPKBLOB":
					this.SetStorageIndex(15);
					break;
				case "XMLFILE":
					this.SetStorageIndex(16);
					break;
				case "XMLBLOB":
					this.SetStorageIndex(17);
					break;
				case "JWKFILE":
					this.SetStorageIndex(18);
					break;
				case "JWKBLOB":
					this.SetStorageIndex(19);
					break;
				case "SECURITY_KEY":
					this.SetStorageIndex(20);
					break;
				case "BCFKSFILE":
					this.SetStorageIndex(21);
					break;
				case "BCFKSBLOB":
					this.SetStorageIndex(22);
					break;
				case "AUTO":
					this.SetStorageIndex(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + name + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyAlias()
		{
			return engine.GetCharsetModeValue().GetSubjectNameText();
		}
		public void SetKeyAlias(string value)
		{
			try
			{
				engine.GetCharsetModeValue().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyContainer()
		{
			return engine.GetCharsetModeValue().GetSubjectAltNames();
		}
		public string GetKeyProvider()
		{
			return engine.GetCharsetModeValue().GetSubjectKeyHash();
		}
		public string GetKeyUser()
		{
			return engine.GetCharsetModeValue().GetSubjectText();
		}
		public string GetKeyMachine()
		{
			return engine.GetCharsetModeValue().GetIssuerHash();
		}
		public string GetKeyFile()
		{
			return engine.GetCharsetModeValue().GetKeyUsageName();
		}
		public void SetKeyFile(string value)
		{
			try
			{
				engine.GetCharsetModeValue().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public int GetKeyLength()
		{
			return engine.GetCharsetModeValue().GetKeyUsageFlags();
		}
		public void SetKeyLength(int value)
		{
			try
			{
				engine.GetCharsetModeValue().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string GetKeyDescription()
		{
			return engine.GetCharsetModeValue().GetSignatureAlgorithm();
		}
		public string GetKeyInfo()
		{
			return engine.IsPlatformSecurityEnabled();
		}
		public void SetKeyInfoName(string value)
		{
			try
			{
				engine.SetUsername(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public string LookupKeyInfo(string value)
		{
			try
			{
				return engine.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ValidateKey()
		{
			try
			{
				engine.ThrowPendingErrors();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void ResetKey()
		{
			try
			{
				engine.GetLastError();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		public void FinishKey()
		{
			try
			{
				engine.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Virtual so that a subclass can intercept events. The base version forwards code and
		/// message unchanged to the sink's OnKeyEvent, or does nothing when no sink is set.
		/// </summary>
		public virtual void RaiseKeyEvent(int code, string message)
		{
			if (sink != null)
			{
				sink.OnKeyEvent(code, message);
			}
		}
	}
}
