/*
 * Manages a keyring and one current key: it opens and saves keyrings from files or bytes, and it
 * imports, creates, deletes, signs, revokes and exports keys. Each public operation packs its
 * arguments into an object array and passes it to Invoke. Invoke dispatches on a method id to a
 * private Do method and, on a PgpException, reports the error before rethrowing it. Settings are
 * read and written by name through Config and kept in fields that the Do methods read when they
 * act. The Report methods log, raise owner events and append tab-separated rows to a shared
 * buffer, which the listing methods clear first and then return.
 */
using Ixvazo;

namespace KeyManagement
{
	internal sealed class KeyManager : PgpComponentBase
	{
		/// <summary>
		/// Method ids consumed only by the switch in Invoke; each public wrapper passes exactly one
		/// of them, and the values must stay distinct or the switch will not compile.
		/// </summary>
		private const int MethodListKeys = 0;
		private const int MethodSaveKeyring = 1;
		private const int MethodImportKey = 2;
		private const int MethodDeleteKey = 3;
		private const int MethodCreateKey = 4;
		private const int MethodAddUserId = 5;
		private const int MethodExportSecretKey = 6;
		private const int MethodSignUserId = 7;
		private const int MethodChangeExpirationDate = 8;
		private const int MethodChangePassphrase = 9;
		private const int MethodExportPublicKey = 10;
		private const int MethodListSignatures = 11;
		private const int MethodListSubkeys = 12;
		private const int MethodReset = 13;
		private const int MethodLoadKeyring = 14;
		private const int MethodVerifyPassphrase = 15;
		private const int MethodImportKeyFromBytes = 16;
		private const int MethodRevokeKey = 17;
		private const int MethodAddRevoker = 18;
		private const int MethodAddSubkey = 19;
		private const int MethodLoadKeyringFromBytes = 20;

		/// <summary>
		/// Current key that most operations act on; SetKey never leaves it null, so "no key" is
		/// represented by a fresh empty PgpKey.
		/// </summary>
		private PgpKey key;
		/// <summary>
		/// Primary key length for CreateKey and the subkey length fallback when subkeyLength is 0;
		/// from 2048 up it also makes automatic hash selection ask for 256 bits.
		/// </summary>
		private int publicKeyLength;
		/// <summary>
		/// Set through the DSAPublicSubKeyLength config name but used for any subkey algorithm; 0
		/// means use publicKeyLength.
		/// </summary>
		private int subkeyLength;
		private int keyUsage;
		private int subkeyUsage;
		private int keyValidityDays;
		private int logLevel;
		private bool importAllKeys;
		private bool autoSelectHashAlgorithm;
		private bool createRsaSubkeyForEncrypt;
		private bool allowEmptyPassword;
		private bool passphraseOption;
		/// <summary>
		/// Written through Config and applied by RevokeKey; reading RevocationCode through Config
		/// returns the current key's code instead of this field.
		/// </summary>
		private int revocationCode;
		/// <summary>
		/// Passed to SignUserId, Revoke and AddRevoker; it is set in the constructor, not in
		/// SetDefaults.
		/// </summary>
		private int keySelectionMethod;
		/// <summary>
		/// Stays null unless the owner given to the constructor implements KeyManagerEvents, in
		/// which case every event and log line goes to it.
		/// </summary>
		private KeyManagerEvents events;
		/// <summary>
		/// Path from the last successful OpenKeyring, returned by GetKeyring; cleared when loading
		/// from bytes and on Reset.
		/// </summary>
		private TextBuffer keyringPath = new TextBuffer();
		private Keyring keyring = new Keyring();
		/// <summary>
		/// Shared output of the listing methods; the Report methods append rows to it through
		/// AppendRow, and each listing clears it first.
		/// </summary>
		private TextBuffer listOutput = new TextBuffer();
		/// <summary>
		/// Armored certificate from the last RevokeKey; cleared at the start of each revoke and on
		/// Reset.
		/// </summary>
		private TextBuffer revocationCertificate = new TextBuffer();
		private TextBuffer signatureHashAlgorithm = new TextBuffer();
		private TextBuffer keyEncryptionAlgorithm = new TextBuffer();
		private TextBuffer publicKeyAlgorithm = new TextBuffer();
		private TextBuffer subkeyAlgorithm = new TextBuffer();
		private TextBuffer curve = new TextBuffer();
		private TextBuffer subkeyCurve = new TextBuffer();
		/// <summary>
		/// File names passed with the path to Open, Save and Import; OpenKeyring treats the pair of
		/// default names specially.
		/// </summary>
		private TextBuffer publicKeyringFile = new TextBuffer();
		private TextBuffer secretKeyringFile = new TextBuffer();
		private TextBuffer revocationReason = new TextBuffer();

		/// <summary>
		/// SetDefaults runs before the keyring and the first key are wired to this instance, and
		/// the key selection method starts at 2.
		/// </summary>
		public KeyManager(object owner, object context) : base(context)
		{
			if (owner is KeyManagerEvents)
			{
				events = (KeyManagerEvents)owner;
			}
			SetDefaults();
			keyring.SetOwner(this);
			key = new PgpKey();
			key.SetLogger(this);
			key.SetEventSink(this);
			keySelectionMethod = 2;
		}

		/// <summary>
		/// Never returns null, because SetKey and the constructor always store a key object.
		/// </summary>
		public PgpKey GetKey()
		{
			return key;
		}

		/// <summary>
		/// A null value becomes a new empty PgpKey. The logger and event sink are attached each
		/// time, so a key taken from the keyring logs and raises events through this instance.
		/// </summary>
		public void SetKey(PgpKey value)
		{
			key = value != null ? value : new PgpKey();
			key.SetLogger(this);
			key.SetEventSink(this);
		}

		public string GetKeyring()
		{
			return keyringPath.ToText();
		}

		/// <summary>
		/// With an empty path and both file names still at their defaults (compared ignoring case),
		/// nothing is opened and the current key becomes empty. Otherwise the keyring opens and the
		/// first key matching "*" becomes current. Clearing first keeps keys from an earlier
		/// keyring out, and keyringPath is updated only after Open returns.
		/// </summary>
		public void OpenKeyring(string path)
		{
			keyring.Clear();
			if (PgpUtil.IsNullOrEmpty(path) && publicKeyringFile.EqualsIgnoreCase("pubring.gpg") && secretKeyringFile.EqualsIgnoreCase("secring.gpg"))
			{
				SetKey(null);
			}
			else
			{
				keyring.Open(path, publicKeyringFile.ToText(), secretKeyringFile.ToText());
				SetKey(keyring.FindKey("*"));
			}
			keyringPath.Set(path);
		}

		/// <summary>
		/// When both lengths are 0, the current key becomes empty and nothing is opened;
		/// keyringPath is cleared in every case since byte data has no path.
		/// </summary>
		public void OpenKeyringFromBytes(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
		{
			keyring.Clear();
			keyringPath.Clear();
			if (publicLength == 0 && secretLength == 0)
			{
				SetKey(null);
				return;
			}
			keyring.OpenFromBytes(publicData, publicLength, secretData, secretLength);
			SetKey(keyring.FindKey("*"));
		}

		public int GetKeySelectionMethod()
		{
			return keySelectionMethod;
		}

		public void SetKeySelectionMethod(int value)
		{
			keySelectionMethod = value;
		}

		/// <summary>
		/// Reads the current key's flags; after Reset this is the empty key's value.
		/// </summary>
		public int GetKeyUsageFlags()
		{
			return key.GetUsageFlags();
		}

		public string ListKeys()
		{
			return Invoke(MethodListKeys, null);
		}

		public void SaveKeyring(string path)
		{
			object[] args = new object[] { path };
			Invoke(MethodSaveKeyring, args);
		}

		public void ImportKey(string path, string userId)
		{
			object[] args = new object[] { path, userId };
			Invoke(MethodImportKey, args);
		}

		/// <summary>
		/// A null array throws NullReferenceException at data.Length before Invoke runs, so that
		/// failure never reaches ReportError.
		/// </summary>
		public void ImportKeyFromBytes(byte[] data, string userId)
		{
			int length = data.Length;
			object[] args = new object[] { data, length, userId };
			Invoke(MethodImportKeyFromBytes, args);
		}

		public void DeleteKey(string userId)
		{
			object[] args = new object[] { userId };
			Invoke(MethodDeleteKey, args);
		}

		public void CreateKey(string userId, string passphrase)
		{
			object[] args = new object[] { userId, passphrase };
			Invoke(MethodCreateKey, args);
		}

		public void AddSubkey()
		{
			Invoke(MethodAddSubkey, null);
		}

		public void LoadKeyring(string path)
		{
			object[] args = new object[] { path };
			Invoke(MethodLoadKeyring, args);
		}

		/// <summary>
		/// Both arrays must be non-null; two empty arrays reach OpenKeyringFromBytes with lengths 0
		/// and leave the current key empty.
		/// </summary>
		public void LoadKeyringFromBytes(byte[] publicData, byte[] secretData)
		{
			int secretLength = secretData.Length;
			int publicLength = publicData.Length;
			object[] args = new object[] { publicData, publicLength, secretData, secretLength };
			Invoke(MethodLoadKeyringFromBytes, args);
		}

		public void AddUserId(string userId)
		{
			object[] args = new object[] { userId };
			Invoke(MethodAddUserId, args);
		}

		public void ExportSecretKey(string path, bool useArmor)
		{
			object[] args = new object[] { path, useArmor };
			Invoke(MethodExportSecretKey, args);
		}

		public void SignUserId(string userId, string issuerId)
		{
			object[] args = new object[] { userId, issuerId };
			Invoke(MethodSignUserId, args);
		}

		public void ChangeExpirationDate(int days)
		{
			object[] args = new object[] { days };
			Invoke(MethodChangeExpirationDate, args);
		}

		public void ChangePassphrase(string passphrase)
		{
			object[] args = new object[] { passphrase };
			Invoke(MethodChangePassphrase, args);
		}

		public void ExportPublicKey(string path, bool useArmor)
		{
			object[] args = new object[] { path, useArmor };
			Invoke(MethodExportPublicKey, args);
		}

		public string ListSignatures()
		{
			// Result is the rows that reach listOutput while the current key lists its signatures.
			return Invoke(MethodListSignatures, null);
		}

		public string ListSubkeys()
		{
			return Invoke(MethodListSubkeys, null);
		}

		public bool VerifyPassphrase(string passphrase)
		{
			object[] args = new object[] { passphrase };
			// DoVerifyPassphrase returns "TRUE" or an empty string, so any non-empty result maps
			// to true.
			return Invoke(MethodVerifyPassphrase, args).Length > 0;
		}

		/// <summary>
		/// Returns the armored revocation certificate built by DoRevokeKey, also kept in
		/// revocationCertificate.
		/// </summary>
		public string RevokeKey(string keyId)
		{
			object[] args = new object[] { keyId };
			return Invoke(MethodRevokeKey, args);
		}

		public void AddRevoker(string revokerId)
		{
			object[] args = new object[] { revokerId };
			Invoke(MethodAddRevoker, args);
		}

		public void Reset()
		{
			// Clears the key, keyring and outputs but keeps every setting made through Config.
			Invoke(MethodReset, null);
		}

		/// <summary>
		/// A get of a recognised name returns its value. A set stores the value and falls through
		/// to return an empty string. Names whose test includes IsGet, such as RawKeyData or
		/// Revoker, are read-only: a set of them skips that branch and keeps testing the names
		/// below. Names matched by none go to base.Config.
		/// </summary>
		protected internal override string Config(ConfigItem item)
		{
			if (item.Is("PublicKeyLength"))
			{
				if (item.IsGet())
				{
					return publicKeyLength.ToString();
				}
				publicKeyLength = item.GetInt();
			}
			else if (item.Is("DSAPublicSubKeyLength"))
			{
				if (item.IsGet())
				{
					return subkeyLength.ToString();
				}
				// Used by CreateKey and DoAddSubkey whatever the subkey algorithm.
				subkeyLength = item.GetInt();
			}
			else if (item.Is("KeyUsage"))
			{
				if (item.IsGet())
				{
					return keyUsage.ToString();
				}
				keyUsage = item.GetInt();
			}
			else if (item.Is("SubkeyUsage"))
			{
				if (item.IsGet())
				{
					return subkeyUsage.ToString();
				}
				subkeyUsage = item.GetInt();
			}
			else if (item.IsGet() && item.Is("CurrentKeyPrimaryKeyUsageFlags"))
			{
				// Read-only; a set of this name skips the branch and keeps testing the names
				// below.
				return GetKeyUsageFlags().ToString();
			}
			else if (item.Is("PublicKeySignatureHashAlgorithm"))
			{
				if (item.IsGet())
				{
					return signatureHashAlgorithm.ToText();
				}
				signatureHashAlgorithm.Set(item.GetValue());
			}
			else if (item.Is("KeyEncryptionAlgorithm"))
			{
				if (item.IsGet())
				{
					return keyEncryptionAlgorithm.ToText();
				}
				keyEncryptionAlgorithm.Set(item.GetValue());
			}
			else if (item.Is("PublicKeyAlgorithm"))
			{
				if (item.IsGet())
				{
					return publicKeyAlgorithm.ToText();
				}
				publicKeyAlgorithm.Set(item.GetValue());
			}
			else if (item.Is("SubKeyAlgorithm"))
			{
				if (item.IsGet())
				{
					return subkeyAlgorithm.ToText();
				}
				subkeyAlgorithm.Set(item.GetValue());
			}
			else if (item.Is("Curve"))
			{
				if (item.IsGet())
				{
					return curve.ToText();
				}
				curve.Set(item.GetValue());
			}
			else if (item.Is("SubkeyCurve"))
			{
				if (item.IsGet())
				{
					return subkeyCurve.ToText();
				}
				subkeyCurve.Set(item.GetValue());
			}
			else if (item.Is("KeyValidityTime"))
			{
				if (item.IsGet())
				{
					return keyValidityDays.ToString();
				}
				keyValidityDays = item.GetInt();
			}
			else if (item.Is("RawKeyData") && item.IsGet())
			{
				TextBuffer dump = new TextBuffer();
				// Read-only text built by DumpState from the keyring and current key.
				DumpState(dump);
				return dump.ToText();
			}
			else if (item.Is("ImportAllKeys"))
			{
				if (item.IsGet())
				{
					return importAllKeys.ToString();
				}
				importAllKeys = item.GetBool();
			}
			else if (item.Is("PublicKeyringFile"))
			{
				if (item.IsGet())
				{
					return publicKeyringFile.ToText();
				}
				publicKeyringFile.Set(item.GetValue());
			}
			else if (item.Is("SecretKeyringFile"))
			{
				if (item.IsGet())
				{
					return secretKeyringFile.ToText();
				}
				secretKeyringFile.Set(item.GetValue());
			}
			else if (item.Is("VersionHeader"))
			{
				if (item.IsGet())
				{
					return PgpUtil.GetVersionHeader();
				}
				// The version header is held by PgpUtil rather than in a field of this instance.
				PgpUtil.SetVersionHeader(item.GetValue());
			}
			else if (item.Is("KeyIdLength"))
			{
				if (item.IsGet())
				{
					return PgpUtil.KeyIdLength.ToString();
				}
				// Only 8 is kept; any other value, such as 16 or 0, stores 4. The length is a
				// PgpUtil member, so it applies beyond this instance.
				PgpUtil.KeyIdLength = item.GetInt() == 8 ? 8 : 4;
			}
			else if (item.Is("KeyPreferredSymmetricAlgorithms") && item.IsGet())
			{
				TextBuffer algorithms = new TextBuffer();
				// Reads the current key's own preferences, unlike the Preferred*Algorithms names
				// below, which use lists held by PgpUtil.
				GetKey().GetPreferredSymmetricAlgorithms(algorithms);
				return PgpUtil.FormatAlgorithmList(11, algorithms.GetBytes());
			}
			else if (item.Is("KeyPreferredHashAlgorithms") && item.IsGet())
			{
				TextBuffer algorithms = new TextBuffer();
				GetKey().GetPreferredHashAlgorithms(algorithms);
				return PgpUtil.FormatAlgorithmList(21, algorithms.GetBytes());
			}
			else if (item.Is("KeyPreferredCompressionAlgorithms") && item.IsGet())
			{
				TextBuffer algorithms = new TextBuffer();
				GetKey().GetPreferredCompressionAlgorithms(algorithms);
				return PgpUtil.FormatAlgorithmList(22, algorithms.GetBytes());
			}
			else if (item.Is("LogLevel"))
			{
				if (item.IsGet())
				{
					return logLevel.ToString();
				}
				logLevel = item.GetInt();
			}
			else if (item.Is("PreferredSymmetricAlgorithms"))
			{
				if (item.IsGet())
				{
					return ListConverter.Join(ListConverter.ToInts(8, PgpUtil.GetPreferredSymmetricAlgorithms()));
				}
				// The text is split into a list, converted to bytes, and passed with its count;
				// reading converts the stored bytes back and joins them.
				byte[] values = ListConverter.FromInts(8, ListConverter.Split(item.GetValue()));
				PgpUtil.SetPreferredSymmetricAlgorithms(values, values.Length);
			}
			else if (item.Is("PreferredHashAlgorithms"))
			{
				if (item.IsGet())
				{
					return ListConverter.Join(ListConverter.ToInts(8, PgpUtil.GetPreferredHashAlgorithms()));
				}
				byte[] values = ListConverter.FromInts(8, ListConverter.Split(item.GetValue()));
				PgpUtil.SetPreferredHashAlgorithms(values, values.Length);
			}
			else if (item.Is("PreferredCompressionAlgorithms"))
			{
				if (item.IsGet())
				{
					return ListConverter.Join(ListConverter.ToInts(8, PgpUtil.GetPreferredCompressionAlgorithms()));
				}
				byte[] values = ListConverter.FromInts(8, ListConverter.Split(item.GetValue()));
				PgpUtil.SetPreferredCompressionAlgorithms(values, values.Length);
			}
			else if (item.Is("AutoSelectDSASignatureHashAlgorithm") || item.Is("EnsureValidDSASignatureHashAlgorithm"))
			{
				if (item.IsGet())
				{
					// Both names read and write the same flag, which drives hash selection in
					// DoCreateKey and SelectSignatureHash.
					return autoSelectHashAlgorithm.ToString();
				}
				autoSelectHashAlgorithm = item.GetBool();
			}
			else if (item.Is("CreateRsaSubkeyForEncrypt"))
			{
				if (item.IsGet())
				{
					return createRsaSubkeyForEncrypt.ToString();
				}
				createRsaSubkeyForEncrypt = item.GetBool();
			}
			else if (item.Is("AllowEmptyPassword"))
			{
				if (item.IsGet())
				{
					return allowEmptyPassword.ToString();
				}
				allowEmptyPassword = item.GetBool();
			}
			else if (item.Is(""))
			{
				if (item.IsGet())
				{
					return passphraseOption.ToString();
				}
				passphraseOption = item.GetBool();
			}
			else if (item.Is("Revoker") && item.IsGet())
			{
				return GetKey().GetRevoker();
			}
			else if (item.Is("RevocationCode"))
			{
				if (item.IsGet())
				{
					// Get and set differ here: reading reports the current key's revocation code,
					// while writing stores the code used by later revokes.
					return GetKey().GetRevocationCode().ToString();
				}
				revocationCode = item.GetInt();
			}
			else if (item.Is("RevocationReason"))
			{
				if (item.IsGet())
				{
					// Likewise, reading gives the current key's reason, while writing sets the
					// reason DoRevokeKey applies.
					return GetKey().GetRevocationReason();
				}
				revocationReason.Set(item.GetValue());
			}
			else if (item.Is("UseFipsCompliantAlgorithms"))
			{
				if (item.IsGet())
				{
					return PgpUtil.IsFipsMode().ToString();
				}
				PgpUtil.SetFipsMode(item.GetBool());
				// Turning FIPS mode on replaces CAST5 with AES128 as key encryption algorithm;
				// turning it off leaves the algorithm unchanged.
				if (PgpUtil.IsFipsMode() && keyEncryptionAlgorithm.EqualsExact("CAST5"))
				{
					keyEncryptionAlgorithm.Set("AES128");
				}
			}
			else if (item.Is("ContinueOnInvalidKey"))
			{
				if (item.IsGet())
				{
					// Held by the keyring, not by this instance.
					return keyring.GetContinueOnInvalidKey().ToString();
				}
				keyring.SetContinueOnInvalidKey(item.GetBool());
			}
			else if (item.Is("KeySelectionMethod"))
			{
				if (item.IsGet())
				{
					return GetKeySelectionMethod().ToString();
				}
				SetKeySelectionMethod(item.GetInt());
			}
			else
			{
				return base.Config(item);
			}
			// Every set of a recognised name ends here with an empty string.
			return "";
		}

		/// <summary>
		/// Dispatches a method id to its Do method and casts args by position, so each cast must
		/// match the array its public wrapper builds. Only a PgpException is reported through
		/// ReportError and then rethrown with its stack intact; other exceptions pass unreported.
		/// An unknown id does nothing, and operations without a result return an empty string.
		/// </summary>
		private string Invoke(int method, object[] args)
		{
			string result = "";
			try
			{
				switch (method)
				{
					case MethodListKeys:
						result = DoListKeys();
						break;
					case MethodSaveKeyring:
						DoSaveKeyring((string)args[0]);
						break;
					case MethodLoadKeyring:
						// Loading goes straight to the public OpenKeyring and OpenKeyringFromBytes
						// methods.
						OpenKeyring((string)args[0]);
						break;
					case MethodLoadKeyringFromBytes:
						OpenKeyringFromBytes((byte[])args[0], (int)args[1], (byte[])args[2], (int)args[3]);
						break;
					case MethodImportKey:
						DoImportKey((string)args[0], (string)args[1]);
						break;
					case MethodImportKeyFromBytes:
						DoImportKeyFromBytes((byte[])args[0], (int)args[1], (string)args[2]);
						break;
					case MethodDeleteKey:
						DoDeleteKey((string)args[0]);
						break;
					case MethodCreateKey:
						DoCreateKey((string)args[0], (string)args[1]);
						break;
					case MethodAddSubkey:
						DoAddSubkey();
						break;
					case MethodAddUserId:
						DoAddUserId((string)args[0]);
						break;
					case MethodExportSecretKey:
						DoExportSecretKey((string)args[0], (bool)args[1]);
						break;
					case MethodSignUserId:
						DoSignUserId((string)args[0], (string)args[1]);
						break;
					case MethodChangeExpirationDate:
						DoChangeExpirationDate((int)args[0]);
						break;
					case MethodChangePassphrase:
						DoChangePassphrase((string)args[0]);
						break;
					case MethodExportPublicKey:
						DoExportPublicKey((string)args[0], (bool)args[1]);
						break;
					case MethodListSignatures:
						result = DoListSignatures();
						break;
					case MethodListSubkeys:
						result = DoListSubkeys();
						break;
					case MethodReset:
						DoReset();
						break;
					case MethodVerifyPassphrase:
						result = DoVerifyPassphrase((string)args[0]);
						break;
					case MethodRevokeKey:
						result = DoRevokeKey((string)args[0]);
						break;
					case MethodAddRevoker:
						DoAddRevoker((string)args[0]);
						break;
				}
			}
			catch (PgpException ex)
			{
				ReportError(ex.GetCode(), ex.GetMessage());
				throw;
			}
			return result;
		}

		/// <summary>
		/// Clears listOutput and then reports each keyring key. ReportKey appends one tab-separated
		/// row per key, so the result has one line per key, or is empty for an empty keyring. The
		/// three buffers are cleared for each key, so no value carries over from the key before.
		/// </summary>
		private string DoListKeys()
		{
			listOutput.Clear();
			LogInfo("Listing keys from current keyring");
			TextBuffer userId = new TextBuffer();
			TextBuffer keyId = new TextBuffer();
			TextBuffer fingerprint = new TextBuffer();
			ObjectList keys = keyring.GetKeys();
			for (int i = 0; i < keys.Count(); i++)
			{
				PgpKey item = (PgpKey)keys.Get(i);
				userId.Clear();
				keyId.Clear();
				fingerprint.Clear();
				item.GetUserId(userId);
				item.GetKeyId(keyId);
				item.GetFingerprint(fingerprint);
				ReportKey(userId.ToText(), keyId.ToText(), fingerprint.ToText(), item.HasSecretKey(), item.GetAlgorithm(), item.GetKeyLength(), item.GetCurve());
				LogKey(item, true, true);
			}
			LogInfo("Finished key listing");
			return listOutput.ToText();
		}

		private void DoSaveKeyring(string path)
		{
			keyring.Save(path, publicKeyringFile.ToText(), secretKeyringFile.ToText());
		}

		/// <summary>
		/// Import receives the user id in a buffer that is read back afterwards, so whatever Import
		/// leaves in it selects the new current key; a null from FindKey becomes an empty key in
		/// SetKey.
		/// </summary>
		private void DoImportKey(string path, string userId)
		{
			TextBuffer userIdBuffer = new TextBuffer();
			userIdBuffer.Set(userId);
			keyring.Import(path, publicKeyringFile.ToText(), secretKeyringFile.ToText(), userIdBuffer, importAllKeys);
			SetKey(keyring.FindKey(userIdBuffer.ToText()));
			if (key != null)
			{
				LogVerbose("Current key:");
				LogKey(key, true, true);
			}
		}

		private void DoImportKeyFromBytes(byte[] data, int length, string userId)
		{
			TextBuffer userIdBuffer = new TextBuffer();
			userIdBuffer.Set(userId);
			keyring.ImportFromBytes(data, length, userIdBuffer, importAllKeys);
			SetKey(keyring.FindKey(userIdBuffer.ToText()));
			if (key != null)
			{
				LogVerbose("Current key:");
				LogKey(key, true, true);
			}
		}

		/// <summary>
		/// Before Delete runs, the code checks whether the current key matches userId by user id or
		/// key id. Only in that case is the first remaining key selected; otherwise the current key
		/// stays.
		/// </summary>
		private void DoDeleteKey(string userId)
		{
			bool wasCurrent = false;
			if (key != null)
			{
				wasCurrent = key.HasUserId(userId) || key.HasKeyId(userId);
			}
			keyring.Delete(userId);
			if (wasCurrent)
			{
				SetKey(keyring.FindKey("*"));
			}
		}

		/// <summary>
		/// With automatic selection, the wanted hash size starts at 160 bits. Algorithm ids 19 and
		/// 22 take it from the curve, and other algorithms with publicKeyLength of 2048 or more ask
		/// for 256. With the defaults, RSA and 2048 give 256 bits, which SelectHashAlgorithm weighs
		/// against the configured SHA256. The chosen name, not the configured one, goes to
		/// CreateKey.
		/// </summary>
		private void DoCreateKey(string userId, string passphrase)
		{
			TextBuffer hashAlgorithm = new TextBuffer();
			LogInfo("Starting to create key");
			hashAlgorithm.Assign(signatureHashAlgorithm);
			PgpKey created;
			if (autoSelectHashAlgorithm)
			{
				int hashBits = 160;
				byte algorithmId = PgpUtil.GetPublicKeyAlgorithmId(publicKeyAlgorithm.ToText());
				if (algorithmId == 19 || algorithmId == 22)
				{
					// The curve name is resolved together with the algorithm id before its hash
					// size is looked up.
					hashBits = PgpUtil.GetCurveHashBits(PgpUtil.GetCurveId(algorithmId, curve.ToText()));
				}
				else if (publicKeyLength >= 2048)
				{
					hashBits = 256;
				}
				hashAlgorithm.Set(PgpUtil.GetHashAlgorithmName(PgpUtil.SelectHashAlgorithm(publicKeyAlgorithm.ToText(), hashBits, PgpUtil.GetHashAlgorithmId(hashAlgorithm.ToText()))));
				// A log line appears only when the chosen name differs from the configured one.
				if (!hashAlgorithm.EqualsExact(signatureHashAlgorithm.ToText()))
				{
					TextBuffer message = new TextBuffer();
					message.Set("Auto change signature hash algorithm to \"");
					message.Append(hashAlgorithm.ToText());
					message.Append("\"");
					LogInfo(message.ToText());
				}
			}
			// A subkeyLength of 0 falls back to publicKeyLength, so the defaults give subkey
			// length 2048; validity days become seconds. The new key becomes current.
			created = keyring.CreateKey(userId, passphrase, publicKeyLength, subkeyLength > 0 ? subkeyLength : publicKeyLength, keyUsage, hashAlgorithm.ToText(), keyEncryptionAlgorithm.ToText(), publicKeyAlgorithm.ToText(), curve.ToText(), subkeyAlgorithm.ToText(), subkeyCurve.ToText(), subkeyUsage, PgpUtil.DaysToSeconds(keyValidityDays), createRsaSubkeyForEncrypt, allowEmptyPassword);
			SetKey(created);
		}

		/// <summary>
		/// Needs the current key's secret part. The subkey uses subkeyAlgorithm, subkeyCurve and
		/// the same length fallback as DoCreateKey, with the hash id from SelectSignatureHash.
		/// </summary>
		private void DoAddSubkey()
		{
			TextBuffer message = new TextBuffer();
			message.Set("Adding subkey to current key.");
			LogInfo(message.ToText());
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			byte hashAlgorithm = SelectSignatureHash(message);
			key.AddSubkey(subkeyAlgorithm.ToText(), subkeyCurve.ToText(), subkeyLength > 0 ? subkeyLength : publicKeyLength, subkeyUsage, PgpUtil.DaysToSeconds(keyValidityDays), hashAlgorithm);
		}

		private void DoAddUserId(string userId)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Adding user id \"");
			message.Append(userId);
			message.Append("\" to current key");
			LogInfo(message.ToText());
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			// The hash is chosen before the user id is checked, so an unsupported hash (126) is
			// reported ahead of an invalid user id (121).
			byte hashAlgorithm = SelectSignatureHash(message);
			if (!PgpUtil.IsValidUserId(userId))
			{
				throw new PgpException(121, PgpUtil.GetErrorMessage(121));
			}
			key.AddUserId(userId, hashAlgorithm);
			LogVerbose("Current key:");
			LogKey(key, true, true);
			LogInfo("The user id is added to current key");
		}

		private void DoExportSecretKey(string path, bool useArmor)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Exporting current secret key to \"");
			message.Append(path);
			message.Append("\" ");
			message.Append(useArmor ? "with" : "without");
			message.Append(" ASCII armor");
			LogInfo(message.ToText());
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			TextBuffer data = new TextBuffer();
			LogVerbose("Exporting current key");
			// Serialises the secret key packets into data; with armor, the bytes are swapped for
			// their armored form before being written.
			PacketWriter.Write(key.GetSecretKeyPackets(), data);
			LogKey(key, true, true);
			if (useArmor)
			{
				TextBuffer armored = new TextBuffer();
				LogVerbose("Starting ASCII armor encoding");
				ArmorEncoder.Encode(armored, data.GetBytes(), data.Length(), 2);
				data.Assign(armored);
				LogVerbose("Finished ASCII armor encoding");
			}
			WriteFile(path, data);
			LogInfo("Finished exporting secret key");
		}

		private void DoSignUserId(string userId, string issuerId)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Signing user id \"");
			message.Append(userId);
			message.Append("\" of current key by key \"");
			message.Append(issuerId);
			message.Append("\"");
			LogInfo(message.ToText());
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			TextBuffer target = new TextBuffer();
			byte hashAlgorithm = SelectSignatureHash(message);
			target.Set(userId);
			// A target of "*", in any case, skips the existence check and goes to SignUserId
			// unchanged.
			if (!target.EqualsIgnoreCase("*") && !key.HasUserId(userId))
			{
				throw new PgpException(114, "The UserId does not exist in the current key.");
			}
			// The issuer comes from the keyring, not from the current key, and it must hold its
			// secret part.
			PgpKey issuer = keyring.FindKey(issuerId);
			if (issuer == null || !issuer.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the issuer key.");
			}
			LogVerbose("Issuer key:");
			LogKey(issuer, true, true);
			// Attaches this instance to the issuer so its logging and event callbacks come here,
			// as SetKey does for the current key.
			issuer.SetLogger(this);
			issuer.SetEventSink(this);
			key.SignUserId(userId, issuer, hashAlgorithm, keySelectionMethod);
			LogVerbose("Current key:");
			LogKey(key, true, true);
			LogInfo("Finished signing user id");
		}

		private void DoChangeExpirationDate(int days)
		{
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			// The secret part is required, and days become seconds through PgpUtil.DaysToSeconds.
			key.SetExpiration(PgpUtil.DaysToSeconds(days));
			LogVerbose("Current key:");
			LogKey(key, true, true);
		}

		private void DoChangePassphrase(string passphrase)
		{
			// The empty passphrase check runs before the key checks, so with AllowEmptyPassword
			// off an empty value fails with 122 even for a key without a secret part.
			if (!allowEmptyPassword && PgpUtil.IsNullOrEmpty(passphrase))
			{
				throw new PgpException(122, PgpUtil.GetErrorMessage(122));
			}
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			key.ChangePassphrase(passphrase, passphraseOption);
		}

		private void DoExportPublicKey(string path, bool useArmor)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Exporting current public key to \"");
			message.Append(path);
			message.Append("\" ");
			message.Append(useArmor ? "with" : "without");
			message.Append(" ASCII armor");
			LogInfo(message.ToText());
			// A key with either a public or a secret part can be exported.
			if (key == null || !key.HasPublicKey() && !key.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			TextBuffer data = new TextBuffer();
			LogVerbose("Exporting current key");
			PacketWriter.Write(key.GetPublicKeyPackets(), data);
			LogKey(key, true, true);
			if (useArmor)
			{
				TextBuffer armored = new TextBuffer();
				LogVerbose("Starting ASCII armor encoding");
				ArmorEncoder.Encode(armored, data.GetBytes(), data.Length(), 1);
				data.Assign(armored);
				LogVerbose("Finished ASCII armor encoding");
			}
			WriteFile(path, data);
			LogInfo("Finished exporting public key");
		}

		private string DoListSignatures()
		{
			LogInfo("Listing signatures of current key");
			if (key == null || !key.HasPublicKey() && !key.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			// listOutput is cleared only after the check, so a failing call leaves the previous
			// listing in place.
			listOutput.Clear();
			LogVerbose("Current key:");
			LogKey(key, true, true);
			key.ListSignatures();
			LogInfo("Finished signature listing");
			return listOutput.ToText();
		}

		private string DoListSubkeys()
		{
			LogInfo("Listing subkeys of current key");
			if (key == null || !key.HasPublicKey() && !key.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			listOutput.Clear();
			LogVerbose("Current key:");
			LogKey(key, true, true);
			key.ListSubkeys();
			LogInfo("Finished subkey listing");
			return listOutput.ToText();
		}

		/// <summary>
		/// Returns "TRUE" or an empty string, the string form Invoke passes back; VerifyPassphrase
		/// turns it into a bool.
		/// </summary>
		private string DoVerifyPassphrase(string passphrase)
		{
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			LogInfo("Starting verify passphrase of current key");
			LogVerbose("Current key:");
			LogKey(key, true, true);
			string result = key.VerifyPassphrase(passphrase) ? "TRUE" : "";
			LogInfo("Finished verify passphrase");
			return result;
		}

		/// <summary>
		/// An empty or "*" keyId means the current key's own id. If the current key carries that
		/// id, it revokes itself; otherwise the target is looked up in the keyring. The current key
		/// always acts as revoker. The revocation is written, armored into revocationCertificate
		/// and returned, and the buffer is cleared first so a failed call leaves it empty.
		/// </summary>
		private string DoRevokeKey(string keyId)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Revoking key \"");
			message.Append(keyId);
			message.Append("\" by current key");
			LogInfo(message.ToText());
			revocationCertificate.Clear();
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			byte hashAlgorithm;
			TextBuffer target = new TextBuffer();
			hashAlgorithm = SelectSignatureHash(message);
			target.Set(keyId);
			if (target.Length() <= 0 || target.EqualsIgnoreCase("*"))
			{
				// GetKeyId writes the current key's id into target, replacing the empty or "*"
				// value.
				key.GetKeyId(target);
				message.Set("Use key id \"");
				message.Append(target.ToText());
				message.Append("\"");
				LogVerbose(message.ToText());
			}
			PgpKey revoked = null;
			if (key.HasKeyId(target.ToText()))
			{
				revoked = key;
			}
			else
			{
				revoked = FindKey(target.ToText());
			}
			if (revoked == null)
			{
				throw new PgpException(114, "Target key is not found.");
			}
			LogVerbose("Current key:");
			LogKey(key, true, true);
			// Uses the configured revocationCode and revocationReason and the key selection
			// method.
			revoked.Revoke(key, target.ToText(), hashAlgorithm, revocationCode, revocationReason.ToText(), keySelectionMethod);
			LogVerbose("Revoked key:");
			LogKey(revoked, true, true);
			LogInfo("The key is revoked");
			TextBuffer certificate = new TextBuffer();
			revoked.WriteRevocation(target.ToText(), certificate);
			// Uses the same armor type as public key export.
			ArmorEncoder.Encode(revocationCertificate, certificate.GetBytes(), certificate.Length(), 1);
			return revocationCertificate.ToText();
		}

		/// <summary>
		/// A revokerId matching one of the current key's user ids is refused with 138. Otherwise
		/// the revoker is looked up in the keyring, and only its presence is required, not a secret
		/// part.
		/// </summary>
		private void DoAddRevoker(string revokerId)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Adding revoker \"");
			message.Append(revokerId);
			message.Append("\" to current key");
			LogInfo(message.ToText());
			if (key == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!key.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			if (key.HasUserId(revokerId))
			{
				throw new PgpException(138, "You cannot appoint a key as its own designated revoker.");
			}
			byte hashAlgorithm = SelectSignatureHash(message);
			PgpKey revoker = FindKey(revokerId);
			if (revoker == null)
			{
				throw new PgpException(114, "Revoker public key is not found.");
			}
			LogVerbose("Revoker key:");
			LogKey(revoker, true, true);
			key.AddRevoker(revoker, false, hashAlgorithm, keySelectionMethod);
			LogVerbose("Current key:");
			LogKey(key, true, true);
			LogInfo("The revoker is added to current key");
		}

		/// <summary>
		/// Configuration fields are not touched, so values set through Config survive a reset.
		/// </summary>
		private void DoReset()
		{
			LogInfo("Resetting");
			SetKey(null);
			keyringPath.Clear();
			keyring.Clear();
			listOutput.Clear();
			revocationCertificate.Clear();
			LogInfo("Finished reset");
		}

		/// <summary>
		/// Called only from the constructor. subkeyLength 0 means follow publicKeyLength, and
		/// logLevel 1 lets only info messages through.
		/// </summary>
		private void SetDefaults()
		{
			signatureHashAlgorithm.Set("SHA256");
			keyEncryptionAlgorithm.Set("CAST5");
			publicKeyAlgorithm.Set("RSA");
			subkeyAlgorithm.Clear();
			curve.Clear();
			keyringPath.Clear();
			listOutput.Clear();
			revocationCertificate.Clear();
			publicKeyringFile.Set("pubring.gpg");
			secretKeyringFile.Set("secring.gpg");
			publicKeyLength = 2048;
			subkeyLength = 0;
			keyUsage = 15;
			subkeyUsage = 12;
			keyValidityDays = 365;
			logLevel = 1;
			importAllKeys = true;
			autoSelectHashAlgorithm = true;
			createRsaSubkeyForEncrypt = true;
			allowEmptyPassword = false;
			passphraseOption = false;
			revocationCode = 0;
			revocationReason.Clear();
		}

		/// <summary>
		/// Starts from the configured hash. With auto-selection on, SelectHashAlgorithm may swap it
		/// based on the current key's algorithm and hash size, and a change is logged. The result
		/// must pass the current algorithm policy, or error 126 is thrown. The caller's message
		/// buffer is overwritten whenever a change is logged or the hash is refused.
		/// </summary>
		private byte SelectSignatureHash(TextBuffer message)
		{
			byte hashAlgorithm = PgpUtil.GetHashAlgorithmId(signatureHashAlgorithm.ToText());
			if (autoSelectHashAlgorithm)
			{
				byte selected = PgpUtil.SelectHashAlgorithm(key.GetAlgorithm(), key.GetHashSize(), hashAlgorithm);
				if (selected != hashAlgorithm)
				{
					hashAlgorithm = selected;
					message.Set("Auto change signature hash algorithm to \"");
					message.Append(PgpUtil.GetHashAlgorithmName(hashAlgorithm));
					message.Append("\"");
					LogInfo(message.ToText());
				}
			}
			if (!PgpUtil.IsAlgorithmAllowed(AlgorithmPolicy.Current, 7, hashAlgorithm))
			{
				message.Set("Unsupported hash: ");
				message.Append(PgpUtil.GetHashAlgorithmName(hashAlgorithm));
				message.Append(".");
				throw new PgpException(126, message.ToText());
			}
			return hashAlgorithm;
		}

		/// <summary>
		/// Appends the keyring text and, when a key is set, the key text, each under a header line.
		/// </summary>
		private void DumpState(TextBuffer output)
		{
			output.Append("=Keyring====================\r\n");
			output.Append(keyring.ToString());
			if (key != null)
			{
				output.Append("=Key====================\r\n");
				output.Append(key.ToString());
			}
		}

		/// <summary>
		/// Writes the row's values into listOutput separated by tabs and ends them with
		/// LineSeparator; three values a, b, c give a, tab, b, tab, c and one separator. An empty
		/// row writes nothing, not even the separator.
		/// </summary>
		private void AppendRow(ValueList row)
		{
			if (row.Count() <= 0)
			{
				return;
			}
			for (int i = 0; i < row.Count(); i++)
			{
				listOutput.AppendValue(row.GetValue(i), row.GetLength(i));
				if (i < row.Count() - 1)
				{
					listOutput.AppendChar('\t');
				}
			}
			listOutput.Append(LineSeparator);
		}

		/// <summary>
		/// An IOException from opening or writing is wrapped in PgpException, so Invoke reports it.
		/// An IOException from Close is ignored, so it cannot replace an earlier exception or fail
		/// a finished write.
		/// </summary>
		private void WriteFile(string path, TextBuffer data)
		{
			FileOutput file = null;
			try
			{
				file = new FileOutput(path);
				file.Write(data.GetBytes(), 0, data.Length());
			}
			catch (System.IO.IOException ex)
			{
				throw new PgpException(ex);
			}
			finally
			{
				if (file != null)
				{
					try
					{
						file.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Searches only the keyring, so DoRevokeKey and DoAddRevoker look among the loaded keys.
		/// </summary>
		public override PgpKey FindKey(string id)
		{
			return keyring.FindKey(id);
		}

		/// <summary>
		/// Not routed through Invoke, so it reports 114 itself before throwing; on failure the
		/// current key stays unchanged.
		/// </summary>
		public override void SelectKey(string id)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Changing current key to \"");
			message.Append(id);
			message.Append("\"");
			LogInfo(message.ToText());
			PgpKey found = keyring.FindKey(id);
			if (found == null)
			{
				ReportError(114, PgpUtil.GetErrorMessage(114));
				throw new PgpException(114, PgpUtil.GetErrorMessage(114));
			}
			LogInfo("Finished changing key");
			SetKey(found);
		}

		/// <summary>
		/// The same array is passed along, so anything a handler stores in it is seen by the
		/// caller.
		/// </summary>
		public override void OnPassphrase(string userId, string keyId, string[] passphrase)
		{
			ReportPassphrase(userId, keyId, passphrase);
		}

		public override void OnSubkey(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			ReportSubkey(keyId, fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
		}

		public override void OnSignature(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			ReportSignature(userId, issuerKeyId, issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
		}

		/// <summary>
		/// Info lines pass at logLevel 1 and up, verbose at 2 and up, debug at 3 and up; 0 silences
		/// all.
		/// </summary>
		public override void LogInfo(string text)
		{
			if (logLevel >= 1)
			{
				RaiseLog(text);
			}
		}

		public override void LogVerbose(string text)
		{
			if (logLevel >= 2)
			{
				RaiseLog(text);
			}
		}

		public override void LogDebug(string text)
		{
			if (logLevel >= 3)
			{
				RaiseLog(text);
			}
		}

		/// <summary>
		/// Packets are dumped from level 2; the extra detail flag is set only at level 3 or more.
		/// </summary>
		public override void LogPackets(ObjectList packets)
		{
			if (logLevel >= 2)
			{
				TextBuffer text = new TextBuffer();
				Packet.Dump(text, packets, (logLevel >= 3));
				RaiseLog(text.ToText());
			}
		}

		public override void LogPacket(Packet packet)
		{
			if (logLevel >= 2)
			{
				// Level 2 logs the packet summary, and level 3 or more logs its full text.
				RaiseLog(logLevel >= 3 ? packet.ToString() : packet.GetSummary());
			}
		}

		public override void LogKey(PgpKey target, bool includeSubkeys, bool includeUserIds)
		{
			if (logLevel >= 2)
			{
				// Describe gets the detail flag only at level 3 or more.
				RaiseLog(target.Describe((logLevel >= 3), includeSubkeys, includeUserIds));
			}
		}

		/// <summary>
		/// Logs the details at verbose level, formats the issuer key id, raises the event with that
		/// formatted id and appends a nine-column row. Signature classes 16 to 19 and validity
		/// values 1 to 3 get names in the log text; any other value leaves an empty pair of quotes.
		/// </summary>
		protected internal void ReportSignature(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			TextBuffer formattedKeyId = new TextBuffer();
			ValueList row = new ValueList();
			TextBuffer message = new TextBuffer();
			message.Set("Found signature info. User id is \"");
			message.Append(userId);
			message.Append("\", issuer key id is \"");
			message.Append(issuerKeyId);
			message.Append("\", issuer user id is \"");
			message.Append(issuerUserId);
			message.Append("\", public key algorithm is \"");
			message.Append(algorithm);
			message.Append("\", curve is \"");
			message.Append(curveName);
			message.Append("\", hash algorithm is \"");
			message.Append(hashAlgorithm);
			message.Append("\", creation time is \"");
			message.Append(creationTime);
			message.Append("\", signature class is \"");
			switch (signatureClass)
			{
				case 16:
					message.Append("Generic Signature");
					break;
				case 17:
					message.Append("Personal Signature");
					break;
				case 18:
					message.Append("Casual Signature");
					break;
				case 19:
					message.Append("Positive Signature (self-signed)");
					break;
			}
			message.Append("\", validity status is \"");
			switch (validity)
			{
				case 1:
					message.Append("Invalid");
					break;
				case 2:
					message.Append("Valid");
					break;
				case 3:
					message.Append("Unknown (the issuer's public key could not be found)");
					break;
			}
			message.Append("\"");
			LogVerbose(message.ToText());
			formattedKeyId.Set(issuerKeyId);
			// FormatKeyId changes the buffer in place; the raw id appears only in the log message.
			PgpUtil.FormatKeyId(formattedKeyId);
			RaiseSignature(userId, formattedKeyId.ToText(), issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
			row.AddText(userId);
			row.AddText(formattedKeyId.ToText());
			row.AddText(issuerUserId);
			row.AddText(algorithm);
			row.AddText(curveName);
			row.AddText(hashAlgorithm);
			row.AddText(creationTime);
			row.AddInt(signatureClass);
			row.AddInt(validity);
			AppendRow(row);
		}

		/// <summary>
		/// Follows the ReportSignature pattern with a seven-column row: user id, formatted key id,
		/// fingerprint, True or False for the secret part, algorithm, length and curve.
		/// </summary>
		public void ReportKey(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength, string curveName)
		{
			TextBuffer formattedKeyId = new TextBuffer();
			ValueList row = new ValueList();
			TextBuffer message = new TextBuffer();
			message.Set("Found a key.  User id is \"");
			message.Append(userId);
			message.Append("\", key id is \"");
			message.Append(keyId);
			message.Append("\", fingerprint is \"");
			message.Append(fingerprint);
			message.Append("\", ");
			message.Append(hasSecretKey ? "has" : "no");
			message.Append(" secret key, public key algorithm is \"");
			message.Append(algorithm);
			message.Append("\", key length is \"");
			message.AppendInt(keyLength);
			message.Append("\", curve is \"");
			message.Append(curveName);
			message.Append("\"");
			LogVerbose(message.ToText());
			formattedKeyId.Set(keyId);
			PgpUtil.FormatKeyId(formattedKeyId);
			RaiseKey(userId, formattedKeyId.ToText(), fingerprint, hasSecretKey, algorithm, keyLength, curveName);
			row.AddText(userId);
			row.AddText(formattedKeyId.ToText());
			row.AddText(fingerprint);
			row.AddText(hasSecretKey ? "True" : "False");
			row.AddText(algorithm);
			row.AddInt(keyLength);
			row.AddText(curveName);
			AppendRow(row);
		}

		/// <summary>
		/// Logs and raises the passphrase event with a formatted key id; no row is added.
		/// </summary>
		public void ReportPassphrase(string userId, string keyId, string[] passphrase)
		{
			TextBuffer formattedKeyId = new TextBuffer();
			TextBuffer message = new TextBuffer();
			message.Set("Trying passphrase for key(");
			message.Append(userId);
			message.Append(", id=");
			message.Append(keyId);
			message.Append(")");
			LogVerbose(message.ToText());
			formattedKeyId.Set(keyId);
			PgpUtil.FormatKeyId(formattedKeyId);
			RaisePassphrase(userId, formattedKeyId.ToText(), passphrase);
		}

		/// <summary>
		/// Appends a nine-column row; usage appears in the log message and the event but not in the
		/// row.
		/// </summary>
		public void ReportSubkey(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			TextBuffer formattedKeyId = new TextBuffer();
			ValueList row = new ValueList();
			TextBuffer message = new TextBuffer();
			message.Set("Found a subkey. Key id is \"");
			message.Append(keyId);
			message.Append("\", fingerprint is \"");
			message.Append(fingerprint);
			message.Append("\", public key algorithm is \"");
			message.Append(algorithm);
			message.Append("\", key length is \"");
			message.AppendInt(keyLength);
			message.Append("\", curve is \"");
			message.Append(curveName);
			message.Append("\", key flags is \"");
			message.AppendInt(keyFlags);
			message.Append("\", key usage is \"");
			message.Append(usage);
			message.Append("\", creation time is \"");
			message.Append(creationTime);
			message.Append("\", expiration time is \"");
			message.Append(expirationTime);
			message.Append("\", revoked is \"");
			message.Append(revoked ? "True" : "False");
			message.Append("\"");
			LogVerbose(message.ToText());
			formattedKeyId.Set(keyId);
			PgpUtil.FormatKeyId(formattedKeyId);
			RaiseSubkey(formattedKeyId.ToText(), fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
			row.AddText(formattedKeyId.ToText());
			row.AddText(fingerprint);
			row.AddText(algorithm);
			row.AddInt(keyLength);
			row.AddText(curveName);
			row.AddInt(keyFlags);
			row.AddText(creationTime);
			row.AddText(expirationTime);
			row.AddText(revoked ? "True" : "False");
			AppendRow(row);
		}

		/// <summary>
		/// Logs at info level, so logLevel 0 hides the text, while OnError still raises the error
		/// event.
		/// </summary>
		public void ReportError(int code, string text)
		{
			TextBuffer message = new TextBuffer();
			message.Set("Error[");
			message.AppendInt(code);
			message.Append("]: ");
			message.Append(text);
			LogInfo(message.ToText());
			OnError(code, text);
		}

		public override void OnError(int code, string text)
		{
			if (events != null)
			{
				events.FireError(code, text);
			}
		}

		/// <summary>
		/// Each Raise method does nothing when the owner did not implement KeyManagerEvents.
		/// </summary>
		public void RaiseSignature(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			if (events != null)
			{
				events.FireSignature(userId, issuerKeyId, issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
			}
		}

		public void RaiseKey(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength, string curveName)
		{
			if (events != null)
			{
				events.FireKey(userId, keyId, fingerprint, hasSecretKey, algorithm, keyLength, curveName);
			}
		}

		public void RaisePassphrase(string userId, string keyId, string[] passphrase)
		{
			if (events != null)
			{
				events.FirePassphrase(userId, keyId, passphrase);
			}
		}

		public void RaiseSubkey(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			if (events != null)
			{
				events.FireSubkey(keyId, fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
			}
		}

		/// <summary>
		/// Every log method ends here after its level filter.
		/// </summary>
		public void RaiseLog(string text)
		{
			if (events != null)
			{
				events.FireLog(text);
			}
		}
	}
}
