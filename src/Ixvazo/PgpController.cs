/*
 * Runs keyring and key operations against one selected key. Public wrappers pack their arguments
 * into an object array and call Invoke with a numeric code. Invoke runs the matching Core method;
 * for a PgpException it reports the code and message, then rethrows. State shared across calls is
 * the KeyringManager, the current PgpKeyManager and configuration fields set through
 * ApplyConfigProperty. The listing operations clear the output buffer, and the Report methods each
 * append one tab-separated row and mirror the values to the optional IMessageWriter2. Log text
 * goes through level-gated methods: level 1 for progress, 2 for details and 3 for verbose dumps.
 */
using System;
using System.Runtime.CompilerServices;
namespace Ixvazo
{

	internal sealed class PgpController : PgpPacketHandler
	{

		/// <summary>
		/// The switch in Invoke matches bare literals, so each value here must stay equal to its
		/// case label. CreateKeyCore and InitializeDefaults also use some of these constants as
		/// plain numbers (19, 15 and 12), so changing one changes more than dispatch.
		/// </summary>
		private const int FunctionListKeys = 0;
		private const int FunctionSaveKeyring = 1;
		private const int FunctionImportKeyFile = 2;
		private const int FunctionDeleteKey = 3;
		private const int FunctionCreateKey = 4;
		private const int FunctionAddUserId = 5;
		private const int FunctionExportSecretKey = 6;
		private const int FunctionSignUserId = 7;
		private const int FunctionSetExpiration = 8;
		private const int FunctionChangePassphrase = 9;
		private const int FunctionExportPublicKey = 10;
		private const int FunctionListSignatures = 11;
		private const int FunctionListSubkeys = 12;
		private const int FunctionReset = 13;
		private const int FunctionLoadKeyring = 14;
		private const int FunctionVerifyPassphrase = 15;
		private const int FunctionImportKeyData = 16;
		private const int FunctionRevokeKey = 17;
		private const int FunctionAddRevoker = 18;
		private const int FunctionAddSubkey = 19;
		private const int FunctionLoadKeyringData = 20;

		/// <summary>
		/// Key that most operations act on. It is set in the constructor and replaced only through
		/// SetCurrentKey, which substitutes an empty PgpKeyManager for null, so it is never null.
		/// </summary>
		private PgpKeyManager currentKey;
		/// <summary>
		/// Text last passed to LoadKeyring, returned by GetOutput; LoadKeyringData and Reset clear
		/// it.
		/// </summary>
		private TextBuffer keyringFiles = new TextBuffer();
		private KeyringManager keyring = new KeyringManager();
		/// <summary>
		/// Collects the tab-separated rows written by AppendOutputRow; each listing method clears
		/// it first and returns its text.
		/// </summary>
		private TextBuffer output = new TextBuffer();
		/// <summary>
		/// Holds the armored revocation certificate from the last RevokeKey call; it is cleared at
		/// the start of each revoke, so a failed revoke leaves it empty.
		/// </summary>
		private TextBuffer revocationOutput = new TextBuffer();
		private int publicKeyLength;
		/// <summary>
		/// Zero means the subkey takes publicKeyLength, as resolved in CreateKeyCore and
		/// AddSubkeyCore.
		/// </summary>
		private int subkeyLength;
		private TextBuffer signatureHashAlgorithm = new TextBuffer();
		private TextBuffer keyEncryptionAlgorithm = new TextBuffer();
		private TextBuffer publicKeyAlgorithm = new TextBuffer();
		private TextBuffer subkeyAlgorithm = new TextBuffer();
		private TextBuffer curve = new TextBuffer();
		private TextBuffer subkeyCurve = new TextBuffer();
		private TextBuffer publicKeyringFile = new TextBuffer();
		private TextBuffer secretKeyringFile = new TextBuffer();
		private TextBuffer revocationReason = new TextBuffer();
		private int keyUsage;
		private int subkeyUsage;
		private int keyValidityDays;
		private int logLevel;
		private bool importAllKeys;
		private bool autoSelectHash;
		private bool createRsaSubkeyForEncrypt;
		private bool allowEmptyPassword;
		private bool passphraseOption;
		private int revocationCode;
		/// <summary>
		/// Passed to CertifyUserId, CertifyKey and AddRevoker. The constructor sets it to 2 after
		/// InitializeDefaults runs, and Reset does not touch it.
		/// </summary>
		private int keySelectionMethod;
		/// <summary>
		/// Null when the constructor's first argument is not an IMessageWriter2; WriteTokenCode and
		/// every Notify method then do nothing.
		/// </summary>
		private IMessageWriter2 messageWriter;

		/// <summary>
		/// The first argument becomes the message writer only if it implements IMessageWriter2; the
		/// second goes to the base handler. Defaults are set before the keyring and the key are
		/// wired to report back through this controller.
		/// </summary>
		public PgpController(object c, object f) : base(f)
		{
			if (c is IMessageWriter2)
			{
				messageWriter = (IMessageWriter2) c;
			}

			InitializeDefaults();
			keyring.SetListener(this);
			currentKey = new PgpKeyManager();
			currentKey.SetMonitor(this);
			currentKey.SetPassphraseProvider(this);
			keySelectionMethod = 2;
		}

		/// <summary>
		/// Get the current key
		/// </summary>

		public PgpKeyManager GetSyncLock()
		{
			return currentKey;
		}

		/// <summary>
		/// Set the current key; a null key is replaced by an empty one
		/// </summary>

		public void SetCurrentKey(PgpKeyManager c)
		{
			currentKey = c != null ? c : new PgpKeyManager();
			// Monitor and passphrase provider are reattached on every replacement, so the new
			// key's log output and passphrase prompts come back to this controller.
			currentKey.SetMonitor(this);
			currentKey.SetPassphraseProvider(this);
		}

		/// <summary>
		/// Returns the keyring text stored by LoadKeyring, not the listing output.
		/// </summary>
		public string GetOutput()
		{
			return keyringFiles.GetText();
		}

		/// <summary>
		/// Reset the keyrings. This function is used to Reset a context for another cryptographic
		/// operation.
		/// 
		/// <para>
		/// -- If the input value is empty and the default keyring files are set, the current
		/// key is reset.
		/// </para>
		/// </summary>

		public void LoadKeyring(string c)
		{
			// Existing keys are dropped first so the newly loaded keys do not mix with earlier
			// ones.
			keyring.ClearKeys();
			// With an empty argument and both file names still at their defaults, nothing is
			// loaded and the current key becomes empty. Any other case loads from the files, and
			// the key matched by "*" becomes current.
			if (PgpCryptoHelper.IsNullOrEmptyText(c) && publicKeyringFile.Equal("pubring.gpg") && secretKeyringFile.Equal("secring.gpg"))
			{
				SetCurrentKey((PgpKeyManager) null);
			}
			else
			{
				keyring.LoadKeyFiles(c, publicKeyringFile.GetText(), secretKeyringFile.GetText());
				SetCurrentKey(keyring.FindKey("*"));
			}
			// Stored even when nothing was loaded, so GetOutput echoes the argument.
			keyringFiles.SetText(c);
		}
		/// <summary>
		/// Reset the keyrings. This function is used to reset a context for another cryptographic
		/// operation.
		/// 
		/// oPublicKeyring: [in] buffer that holds the file content of public keyring
		/// oPublicKeyringLength: [in] length in byte of public keyring
		/// oSecretKeyring: [in] buffer that holds the file content of secret keyring
		/// oSecretKeyringLength: [in] length in byte of secret keyring
		/// </summary>
		public void LoadKeyringData(byte[] c, int f, byte[] n, int p)
		{
			keyring.ClearKeys();
			keyringFiles.Clear();
			// Both lengths zero means no data, so the current key is set empty without calling
			// LoadKeyData. If only one length is zero, the data is still loaded.
			if (f == 0 && p == 0)
			{
				SetCurrentKey((PgpKeyManager) null);
			}
			else
			{
				keyring.LoadKeyData(c, f, n, p);
				SetCurrentKey(keyring.FindKey("*"));
			}
		}

		public int GetKeySelection()
		{
			return keySelectionMethod;
		}

		public void SetState(int c)
		{
			keySelectionMethod = c;
		}

		/// <summary>
		/// Returns the current key's GetTrustLevel value, which ApplyConfigProperty reports as
		/// CurrentKeyPrimaryKeyUsageFlags.
		/// </summary>
		public int GetLastError()
		{
			return currentKey.GetTrustLevel();
		}

		/// <summary>
		/// Code 0 runs the key listing and returns its tab-separated rows.
		/// </summary>
		public string IsLegacyPlatformSecurity()
		{
			return Invoke(0, null);
		}

		/// <summary>
		/// Code 1 saves the keyring, passing this argument along with the configured keyring file
		/// names.
		/// </summary>
		public void SetEncoding(string c)
		{
			object[] f = new object[]{c};
			Invoke(1, f);
		}

		/// <summary>
		/// Code 2 imports a key file; the second argument is the selector used afterwards to choose
		/// the current key.
		/// </summary>
		public void UnlockKey(string c, string f)
		{
			object[] n = new object[]{c, f};
			Invoke(2, n);
		}

		/// <summary>
		/// The whole array is imported because its length is passed as the data length.
		/// </summary>
		public void ImportKeyData(byte[] c, string f)
		{
			int n = c.Length;
			object[] p = new object[]{c, n, f};
			Invoke(FunctionImportKeyData, p);
		}

		/// <summary>
		/// Code 3 deletes the matching key and reselects if the current key was the one deleted.
		/// </summary>
		public void DeleteKey(string c)
		{
			object[] f = new object[]{c};
			Invoke(3, f);
		}

		/// <summary>
		/// Code 4 creates a key from the configured algorithms and lengths and makes it current.
		/// </summary>
		public void CreateKey(string c, string f)
		{
			object[] n = new object[]{c, f};
			Invoke(4, n);
		}

		public void AddSubkey()
		{
			Invoke(FunctionAddSubkey, null);
		}

		/// <summary>
		/// Code 14 reloads the keyring from the given text through LoadKeyring.
		/// </summary>
		public void ApplyConfig(string c)
		{
			object[] f = new object[]{c};
			Invoke(14, f);
		}

		/// <summary>
		/// Packs the arrays in the order LoadKeyringData expects: first array and its length, then
		/// second array and its length.
		/// </summary>
		public void ImportKeyringBytes(byte[] c, byte[] f)
		{
			int n = f.Length;
			int p = c.Length;
			object[] aa = new object[]{c, p, f, n};
			Invoke(20, aa);
		}

		/// <summary>
		/// Code 5 adds the given user id to the current key.
		/// </summary>
		public void GetLength(string c)
		{
			object[] f = new object[]{c};
			Invoke(5, f);
		}

		public void ExportSecretKey(string c, bool f)
		{
			object[] n = new object[]{c, f};
			Invoke(6, n);
		}

		public void SignUserId(string c, string f)
		{
			object[] n = new object[]{c, f};
			Invoke(7, n);
		}

		/// <summary>
		/// Code 8 sets the current key's expiration; the argument is a number of days.
		/// </summary>
		public void SetKeyExpiration(int c)
		{
			object[] f = new object[]{c};
			Invoke(8, f);
		}

		/// <summary>
		/// Code 9 changes the current key's passphrase to the argument.
		/// </summary>
		public void ParseInt(string c)
		{
			object[] f = new object[]{c};
			Invoke(9, f);
		}

		public void ExportPublicKey(string c, bool f)
		{
			object[] n = new object[]{c, f};
			Invoke(10, n);
		}

		public string ListSignatures()
		{
			return Invoke(11, null);
		}

		public string ListSubkeys()
		{
			return Invoke(FunctionListSubkeys, null);
		}

		/// <summary>
		/// Code 15 returns "TRUE" on success and an empty string otherwise, so a non-empty result
		/// means the passphrase unlocked the current key.
		/// </summary>
		public bool ParseLong(string c)
		{
			object[] f = new object[]{c};
			return Invoke(FunctionVerifyPassphrase, f).Length > 0;
		}

		/// <summary>
		/// Returns the ASCII-armored revocation certificate.
		/// </summary>
		public string RevokeKey(string c)
		{
			object[] f = new object[]{c};
			return Invoke(17, f);
		}

		public void AddRevoker(string c)
		{
			object[] f = new object[]{c};
			Invoke(FunctionAddRevoker, f);
		}

		/// <summary>
		/// Code 13 clears keys, selection and buffers but keeps the configuration.
		/// </summary>
		public void Reset()
		{
			Invoke(PgpController.FunctionReset, null);
		}

		/// <summary>
		/// Each recognized name reads its setting when the property has no value and writes it
		/// otherwise, returning an empty string after a write. Read-only names such as RawKeyData
		/// are tested together with IsValueless, so given a value they fall through the later tests
		/// and end at the base class. Unrecognized names also go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty c)
		{
			if (c.IsNamed("PublicKeyLength"))
			{
				if (c.IsValueless())
				{
					return publicKeyLength.ToString() ?? "";
				}
				publicKeyLength = c.GetIntValue();
			}
			else if (c.IsNamed("DSAPublicSubKeyLength"))
			{
				if (c.IsValueless())
				{
					return subkeyLength.ToString() ?? "";
				}
				subkeyLength = c.GetIntValue();
			}
			else if (c.IsNamed("KeyUsage"))
			{
				if (c.IsValueless())
				{
					return keyUsage.ToString() ?? "";
				}
				keyUsage = c.GetIntValue();
			}
			else if (c.IsNamed("SubkeyUsage"))
			{
				if (c.IsValueless())
				{
					return subkeyUsage.ToString() ?? "";
				}
				subkeyUsage = c.GetIntValue();
			}
			else
			{
				// Read-only: reports the current key's GetTrustLevel value.
				if (c.IsValueless() && c.IsNamed("CurrentKeyPrimaryKeyUsageFlags"))
				{
					return GetLastError().ToString() ?? "";
				}
				if (c.IsNamed("PublicKeySignatureHashAlgorithm"))
				{
					if (c.IsValueless())
					{
						return signatureHashAlgorithm.GetText();
					}
					signatureHashAlgorithm.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("KeyEncryptionAlgorithm"))
				{
					if (c.IsValueless())
					{
						return keyEncryptionAlgorithm.GetText();
					}
					keyEncryptionAlgorithm.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("PublicKeyAlgorithm"))
				{
					if (c.IsValueless())
					{
						return publicKeyAlgorithm.GetText();
					}
					publicKeyAlgorithm.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("SubKeyAlgorithm"))
				{
					if (c.IsValueless())
					{
						return subkeyAlgorithm.GetText();
					}
					subkeyAlgorithm.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("Curve"))
				{
					if (c.IsValueless())
					{
						return curve.GetText();
					}
					curve.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("SubkeyCurve"))
				{
					if (c.IsValueless())
					{
						return subkeyCurve.GetText();
					}
					subkeyCurve.SetText(c.GetRawValue());
				}
				else if (c.IsNamed("KeyValidityTime"))
				{
					if (c.IsValueless())
					{
						return keyValidityDays.ToString() ?? "";
					}
					keyValidityDays = c.GetIntValue();
				}
				else
				{
					// Read-only dump of the keyring and, when present, the current key.
					if (c.IsNamed("RawKeyData") && c.IsValueless())
					{
						TextBuffer n = new TextBuffer();
						DumpRawKeyData(n);
						return n.GetText();
					}
					if (c.IsNamed("ImportAllKeys"))
					{
						if (c.IsValueless())
						{
							return importAllKeys.ToString() ?? "";
						}
						importAllKeys = c.GetBooleanValue();
					}
					else if (c.IsNamed("PublicKeyringFile"))
					{
						if (c.IsValueless())
						{
							return publicKeyringFile.GetText();
						}
						publicKeyringFile.SetText(c.GetRawValue());
					}
					else if (c.IsNamed("SecretKeyringFile"))
					{
						if (c.IsValueless())
						{
							return secretKeyringFile.GetText();
						}
						secretKeyringFile.SetText(c.GetRawValue());
					}
					else if (c.IsNamed("VersionHeader"))
					{
						if (c.IsValueless())
						{
							// The version header text is kept by PgpCryptoHelper rather than by
							// this controller.
							return PgpCryptoHelper.GetProductInfo();
						}
						PgpCryptoHelper.SetProductInfo(c.GetRawValue());
					}
					else if (c.IsNamed("KeyIdLength"))
					{
						if (c.IsValueless())
						{
							return PgpCryptoHelper.paddingBlockFactor.ToString() ?? "";
						}
						// Any value other than 8 is stored as 4; for example, 16 becomes 4. The
						// setting lives in PgpCryptoHelper, not in this instance.
						PgpCryptoHelper.paddingBlockFactor = c.GetIntValue() == 8 ? 8 : 4;
					}
					else
					{
						// Each of the three key-preference reads fills a buffer from the current
						// key, then has PgpCryptoHelper describe it as subpacket type 11, 21 or
						// 22.
						if (c.IsNamed("KeyPreferredSymmetricAlgorithms") && c.IsValueless())
						{
							TextBuffer p = new TextBuffer();
							GetSyncLock().WriteOwnerTrust(p);
							return PgpCryptoHelper.DescribeSubpacketValues(11, p.GetBytes());
						}
						if (c.IsNamed("KeyPreferredHashAlgorithms") && c.IsValueless())
						{
							TextBuffer aa = new TextBuffer();
							GetSyncLock().WriteRevocation(aa);
							return PgpCryptoHelper.DescribeSubpacketValues(21, aa.GetBytes());
						}
						if (c.IsNamed("KeyPreferredCompressionAlgorithms") && c.IsValueless())
						{
							TextBuffer ab = new TextBuffer();
							GetSyncLock().WriteExpiration(ab);
							return PgpCryptoHelper.DescribeSubpacketValues(22, ab.GetBytes());
						}
						if (c.IsNamed("LogLevel"))
						{
							if (c.IsValueless())
							{
								return logLevel.ToString() ?? "";
							}
							logLevel = c.GetIntValue();
						}
						else if (c.IsNamed("PreferredSymmetricAlgorithms"))
						{
							if (c.IsValueless())
							{
								// Preferences are read as text produced by StringHelper.Encode
								// with mode 8. Writes decode with the same mode and pass the full
								// decoded length.
								return StringHelper.GetString(StringHelper.Encode(8, PgpCryptoHelper.GetSymmetricPreferences()));
							}
							byte[] an = StringHelper.DecodeText(8, StringHelper.GetBytes(c.GetRawValue()));
							PgpCryptoHelper.SetSymmetricPreferences(an, an.Length);
						}
						else if (c.IsNamed("PreferredHashAlgorithms"))
						{
							if (c.IsValueless())
							{
								return StringHelper.GetString(StringHelper.Encode(8, PgpCryptoHelper.GetHashPreferences()));
							}
							byte[] ao = StringHelper.DecodeText(8, StringHelper.GetBytes(c.GetRawValue()));
							PgpCryptoHelper.SetHashPreferences(ao, ao.Length);
						}
						else if (c.IsNamed("PreferredCompressionAlgorithms"))
						{
							if (c.IsValueless())
							{
								return StringHelper.GetString(StringHelper.Encode(8, PgpCryptoHelper.GetCompressionPreferences()));
							}
							byte[] ap = StringHelper.DecodeText(8, StringHelper.GetBytes(c.GetRawValue()));
							PgpCryptoHelper.SetCompressionPreferences(ap, ap.Length);
						}
						else if (c.IsNamed("AutoSelectDSASignatureHashAlgorithm") || c.IsNamed("EnsureValidDSASignatureHashAlgorithm"))
						{
							// Both names control one flag, which SelectSignatureHash and
							// CreateKeyCore consult before choosing a hash.
							if (c.IsValueless())
							{
								return autoSelectHash.ToString() ?? "";
							}
							autoSelectHash = c.GetBooleanValue();
						}
						else if (c.IsNamed("CreateRsaSubkeyForEncrypt"))
						{
							if (c.IsValueless())
							{
								return createRsaSubkeyForEncrypt.ToString() ?? "";
							}
							createRsaSubkeyForEncrypt = c.GetBooleanValue();
						}
						else if (c.IsNamed("AllowEmptyPassword"))
						{
							if (c.IsValueless())
							{
								return allowEmptyPassword.ToString() ?? "";
							}
							allowEmptyPassword = c.GetBooleanValue();
						}
						else if (c.IsNamed(""))
						{
							// The stored flag is passed to ChangePassphrase as its second
							// argument.
							if (c.IsValueless())
							{
								return passphraseOption.ToString() ?? "";
							}
							passphraseOption = c.GetBooleanValue();
						}
						else
						{
							// Revoker, RevocationCode and RevocationReason read from the current
							// key (GetPassphraseText, GetSubkeyFlags, GetIssuerText). Writes to
							// the last two set the fields RevokeKey uses.
							if (c.IsNamed("Revoker") && c.IsValueless())
							{
								return GetSyncLock().GetPassphraseText();
							}
							if (c.IsNamed("RevocationCode"))
							{
								if (c.IsValueless())
								{
									return GetSyncLock().GetSubkeyFlags().ToString() ?? "";
								}
								revocationCode = c.GetIntValue();
							}
							else if (c.IsNamed("RevocationReason"))
							{
								if (c.IsValueless())
								{
									return GetSyncLock().GetIssuerText();
								}
								revocationReason.SetText(c.GetRawValue());
							}
							else if (c.IsNamed("UseFipsCompliantAlgorithms"))
							{
								if (c.IsValueless())
								{
									return PgpCryptoHelper.IsFipsMode().ToString() ?? "";
								}
								// Enabling this also replaces a CAST5 key encryption algorithm
								// with AES128; disabling it later does not restore CAST5.
								PgpCryptoHelper.SetFipsMode(c.GetBooleanValue());
								if (PgpCryptoHelper.IsFipsMode() && keyEncryptionAlgorithm.EqualsIgnoreCase("CAST5"))
								{
									keyEncryptionAlgorithm.SetText("AES128");
								}
							}
							else if (c.IsNamed("ContinueOnInvalidKey"))
							{
								if (c.IsValueless())
								{
									return keyring.IsStrict().ToString() ?? "";
								}
								// Stored in the keyring through SetStrict rather than in a field
								// here.
								keyring.SetStrict(c.GetBooleanValue());
							}
							else if (c.IsNamed("KeySelectionMethod"))
							{
								if (c.IsValueless())
								{
									return GetKeySelection().ToString() ?? "";
								}
								SetState(c.GetIntValue());
							}
							else
							{
								return base.ApplyConfigProperty(c);
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Runs the Core method for the code, unpacking arguments in the order the wrappers packed
		/// them. A PgpException is reported through ReportError, which logs at level 1 and notifies
		/// the writer, and is then rethrown; other exceptions pass through unreported. An unknown
		/// code does nothing and returns an empty string, as do codes whose methods produce no
		/// text.
		/// </summary>
		private string Invoke(int c, object[] f)
		{
			string n = "";
			PgpException p = null;
			try
			{
				switch (c)
				{
					case 0:
						n = ListKeysCore();
						break;

					case 1:
						SaveKeyringCore((string) f[0]);
						break;

					case 14:
						LoadKeyring((string) f[0]);
						break;

					case 20:
						LoadKeyringData((byte[]) f[0], (int) f[1], (byte[]) f[2], (int) f[3]);
						break;

					case 2:
						ImportKeyFileCore((string) f[0], (string) f[1]);
						break;

					case 16:
						ImportKeyDataCore((byte[]) f[0], (int) f[1], (string) f[2]);
						break;

					case 3:
						DeleteKeyCore((string) f[0]);
						break;

					case 4:
						CreateKeyCore((string) f[0], (string) f[1]);
						break;

					case 19:
						AddSubkeyCore();
						break;

					case 5:
						AddUserIdCore((string) f[0]);
						break;

					case 6:
						ExportSecretKeyCore((string) f[0], (bool) f[1]);
						break;

					case 7:
						SignUserIdCore((string) f[0], (string) f[1]);
						break;

					case 8:
						SetKeyExpirationCore((int) f[0]);
						break;

					case 9:
						ChangePassphraseCore((string) f[0]);
						break;

					case 10:
						ExportPublicKeyCore((string) f[0], (bool) f[1]);
						break;

					case 11:
						n = ListSignaturesCore();
						break;

					case 12:
						n = ListSubkeysCore();
						break;

					case 13:
						ResetCore();
						break;

					case 15:
						n = VerifyPassphraseCore((string) f[0]);
						break;

					case 17:
						n = RevokeKeyCore((string) f[0]);
						break;

					case 18:
						AddRevokerCore((string) f[0]);
						break;
				}
			}
			catch (PgpException aa)
			{
				p = aa;
			}
			finally
			{
				if (p != null)
				{
					ReportError(p.GetErrorCode(), p.GetErrorMessage());
					throw p;
				}
			}
			return n;
		}

		/// <summary>
		/// Clears output and writes one row per keyring key through ReportKeyFound. Three buffers,
		/// filled by WriteFingerprint, WriteSecretKey and WritePrimary, go positionally into
		/// ReportKeyFound's parameters. So do the user id text, user id count and armored public
		/// key. An empty keyring gives only the two log messages and an empty result.
		/// </summary>
		private string ListKeysCore()
		{
			output.Clear();
			ProcessKeyUserId("Listing keys from current keyring");
			TextBuffer c = new TextBuffer();
			TextBuffer f = new TextBuffer();
			TextBuffer n = new TextBuffer();
			ObjectList p = keyring.GetKeys();
			for (int aa = 0; aa < p.GetCount(); aa++)
			{
				PgpKeyManager ab = (PgpKeyManager) p.Get(aa);
				// The buffers are reused for every key, so they are cleared to keep one key's text
				// out of the next row.
				c.Clear();
				f.Clear();
				n.Clear();
				ab.WriteFingerprint(c);
				ab.WriteSecretKey(f);
				ab.WritePrimary(n);
				ReportKeyFound(c.GetText(), f.GetText(), n.GetText(), ab.HasSecretKey(), ab.GetUserIdsText(), ab.GetUserIdCount(), ab.GetArmoredPublicKey());
				ApplyKeyFlags(ab, true, true);
			}
			ProcessKeyUserId("Finished key listing");
			return output.GetText();
		}

		private void SaveKeyringCore(string c)
		{
			keyring.SaveKeyring(c, publicKeyringFile.GetText(), secretKeyringFile.GetText());
		}

		/// <summary>
		/// The selector buffer is handed to the import, and whatever text it holds afterwards picks
		/// the current key.
		/// </summary>
		private void ImportKeyFileCore(string c, string f)
		{
			TextBuffer n = new TextBuffer();
			n.SetText(f);
			keyring.ImportKeyFile(c, publicKeyringFile.GetText(), secretKeyringFile.GetText(), n, importAllKeys);
			SetCurrentKey(keyring.FindKey(n.GetText()));
			if (currentKey != null)
			{
				ProcessKeyFingerprint("Current key:");
				ApplyKeyFlags(currentKey, true, true);
			}
		}

		/// <summary>
		/// Same flow as ImportKeyFileCore, with the key bytes and their length taken from memory.
		/// </summary>
		private void ImportKeyDataCore(byte[] c, int f, string n)
		{
			TextBuffer p = new TextBuffer();
			p.SetText(n);
			keyring.ImportKeyData(c, f, p, importAllKeys);
			SetCurrentKey(keyring.FindKey(p.GetText()));
			if (currentKey != null)
			{
				ProcessKeyFingerprint("Current key:");
				ApplyKeyFlags(currentKey, true, true);
			}
		}

		private void DeleteKeyCore(string c)
		{
			// The match is tested before deleting, while the current key still reflects the
			// removed entry; when it matched, the key found by "*" becomes current.
			bool f = false;
			if (currentKey != null)
			{
				f = currentKey.HasKeyId(c) || currentKey.HasUserId(c);
			}
			keyring.DeleteKey(c);
			if (f)
			{
				SetCurrentKey(keyring.FindKey("*"));
			}
		}

		/// <summary>
		/// Builds a key from the configured settings and makes it current. The hash name is copied
		/// into a local buffer, so automatic selection never changes the configured
		/// signatureHashAlgorithm.
		/// </summary>
		private void CreateKeyCore(string c, string f)
		{
			TextBuffer n = new TextBuffer();
			ProcessKeyUserId("Starting to create key");
			n.Assign(signatureHashAlgorithm);
			if (autoSelectHash)
			{
				// Bit-length hint for hash selection. It is 160 by default, comes from the curve
				// for algorithm ids 19 and 22, and is 256 for other algorithms with a key length
				// of 2048 or more. With the defaults (RSA, 2048) the hint is 256; a 1024-bit key
				// keeps 160.
				int aa = 160;
				byte ab = PgpCryptoHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm.GetText());
				if (ab == FunctionAddSubkey || ab == 22)
				{
					aa = PgpCryptoHelper.GetEcdsaBitLength(PgpCryptoHelper.ValidateCurveForAlgorithm(ab, curve.GetText()));
				}
				else if (publicKeyLength >= 2048)
				{
					aa = 256;
				}
				n.SetText(PgpCryptoHelper.GetHashAlgorithmName(PgpCryptoHelper.SelectHashAlgorithm(publicKeyAlgorithm.GetText(), aa, PgpCryptoHelper.ParseHashAlgorithmId(n.GetText()))));
				if (!n.EqualsIgnoreCase(signatureHashAlgorithm.GetText()))
				{
					TextBuffer ac = new TextBuffer();
					ac.SetText("Auto change signature hash algorithm to \"");
					ac.Add(n.GetText());
					ac.Add("\"");
					ProcessKeyUserId(ac.GetText());
				}
			}
			// A subkey length of 0 falls back to the public key length, so the defaults give 2048
			// for both; validity days are converted to seconds.
			PgpKeyManager p = keyring.CreateKey(c, f, publicKeyLength, subkeyLength > 0 ? subkeyLength : publicKeyLength, keyUsage, n.GetText(), keyEncryptionAlgorithm.GetText(), publicKeyAlgorithm.GetText(), curve.GetText(), subkeyAlgorithm.GetText(), subkeyCurve.GetText(), subkeyUsage, PgpCryptoHelper.DaysToSeconds(keyValidityDays), createRsaSubkeyForEncrypt, allowEmptyPassword);
			SetCurrentKey(p);
		}

		/// <summary>
		/// Adds a subkey to the current key, which must hold its secret key. The log buffer goes to
		/// SelectSignatureHash, which may overwrite it with its own messages.
		/// </summary>
		private void AddSubkeyCore()
		{
			TextBuffer c = new TextBuffer();
			c.SetText("Adding subkey to current key.");
			ProcessKeyUserId(c.GetText());
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			byte f = SelectSignatureHash(c);
			currentKey.AddSubkey(subkeyAlgorithm.GetText(), subkeyCurve.GetText(), subkeyLength > 0 ? subkeyLength : publicKeyLength, subkeyUsage, PgpCryptoHelper.DaysToSeconds(keyValidityDays), f);
		}

		private void AddUserIdCore(string c)
		{
			TextBuffer f = new TextBuffer();
			f.SetText("Adding user id \"");
			f.Add(c);
			f.Add("\" to current key");
			ProcessKeyUserId(f.GetText());
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			// The hash is checked before the user id format, so an unsupported hash (code 126) is
			// reported ahead of a malformed user id (121).
			byte n = SelectSignatureHash(f);
			if (!PgpCryptoHelper.MatchesUserIdPattern(c))
			{
				throw new PgpException(121, PgpCryptoHelper.GetErrorDescription(121));
			}
			// ChangeOwnerTrust receives the new user id and the chosen hash.
			currentKey.ChangeOwnerTrust(c, n);
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			ProcessKeyUserId("The user id is added to current key");
		}

		private void ExportSecretKeyCore(string c, bool f)
		{
			TextBuffer n = new TextBuffer();
			n.SetText("Exporting current secret key to \"");
			n.Add(c);
			n.Add("\" ");
			n.Add(f ? "with" : "without");
			n.Add(" ASCII armor");
			ProcessKeyUserId(n.GetText());
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			TextBuffer p = new TextBuffer();
			ProcessKeyFingerprint("Exporting current key");
			// The secret key ring is serialized into p. When requested, p is replaced by its
			// ASCII-armored form (armor type 2) before being written.
			TransferableKey.ExportKey(currentKey.GetSecretKeyRing(), p);
			ApplyKeyFlags(currentKey, true, true);
			if (f)
			{
				TextBuffer aa = new TextBuffer();
				ProcessKeyFingerprint("Starting ASCII armor encoding");
				ArmoredStream.EncodeBlock(aa, p.GetBytes(), p.GetLength(), 2);
				p.Assign(aa);
				ProcessKeyFingerprint("Finished ASCII armor encoding");
			}
			WriteToFile(c, p);
			ProcessKeyUserId("Finished exporting secret key");
		}

		private void SignUserIdCore(string c, string f)
		{
			TextBuffer n = new TextBuffer();
			n.SetText("Signing user id \"");
			n.Add(c);
			n.Add("\" of current key by key \"");
			n.Add(f);
			n.Add("\"");
			ProcessKeyUserId(n.GetText());
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			// Only the current key's presence is required before the hash is chosen; the issuer's
			// secret key is checked afterwards.
			byte p = SelectSignatureHash(n);
			TextBuffer ab = new TextBuffer();
			ab.SetText(c);
			// A user id of "*" skips the existence check; any other value must pass
			// currentKey.HasKeyId.
			if (!ab.Equal("*") && !currentKey.HasKeyId(c))
			{
				throw new PgpException(114, "The UserId does not exist in the current key.");
			}
			PgpKeyManager aa = keyring.FindKey(f);
			if (aa == null || !aa.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the issuer key.");
			}
			ProcessKeyFingerprint("Issuer key:");
			ApplyKeyFlags(aa, true, true);
			// The issuer is wired to this controller so its passphrase prompts and log output come
			// back here.
			aa.SetMonitor(this);
			aa.SetPassphraseProvider(this);
			currentKey.CertifyUserId(c, aa, p, keySelectionMethod);
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			ProcessKeyUserId("Finished signing user id");
		}

		private void SetKeyExpirationCore(int c)
		{
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			// The day count is converted to seconds before ChangeExpiration.
			currentKey.ChangeExpiration(PgpCryptoHelper.DaysToSeconds(c));
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
		}

		private void ChangePassphraseCore(string c)
		{
			// Unless allowEmptyPassword is set, an empty passphrase is rejected with code 122
			// before the key is examined.
			if (!allowEmptyPassword && PgpCryptoHelper.IsNullOrEmptyText(c))
			{
				throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
			}
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			currentKey.ChangePassphrase(c, passphraseOption);
		}

		private void ExportPublicKeyCore(string c, bool f)
		{
			TextBuffer n = new TextBuffer();
			n.SetText("Exporting current public key to \"");
			n.Add(c);
			n.Add("\" ");
			n.Add(f ? "with" : "without");
			n.Add(" ASCII armor");
			ProcessKeyUserId(n.GetText());
			// Fails only when the key has neither a public nor a secret part, so a key holding
			// only a secret part still reaches the public export.
			if (currentKey == null || !currentKey.HasPublicKey() && !currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			TextBuffer p = new TextBuffer();
			ProcessKeyFingerprint("Exporting current key");
			TransferableKey.ExportKey(currentKey.GetPublicKeyRing(), p);
			ApplyKeyFlags(currentKey, true, true);
			if (f)
			{
				TextBuffer aa = new TextBuffer();
				ProcessKeyFingerprint("Starting ASCII armor encoding");
				// Armor type 1 here, against 2 for the secret key export.
				ArmoredStream.EncodeBlock(aa, p.GetBytes(), p.GetLength(), 1);
				p.Assign(aa);
				ProcessKeyFingerprint("Finished ASCII armor encoding");
			}
			WriteToFile(c, p);
			ProcessKeyUserId("Finished exporting public key");
		}

		private string ListSignaturesCore()
		{
			ProcessKeyUserId("Listing signatures of current key");
			if (currentKey == null || !currentKey.HasPublicKey() && !currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			// Output is cleared only after the emptiness check, so a failed call keeps the
			// previous rows. Rows appended while refreshing, for example through
			// WriteSignatureDetails and ReportSignatureInfo, become the result.
			output.Clear();
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			currentKey.RefreshSignatures();
			ProcessKeyUserId("Finished signature listing");
			return output.GetText();
		}

		private string ListSubkeysCore()
		{
			ProcessKeyUserId("Listing subkeys of current key");
			if (currentKey == null || !currentKey.HasPublicKey() && !currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The key is empty.");
			}
			// Same ordering as ListSignaturesCore; rows appended during RefreshUserIds, for
			// example through WriteKeyDetails, form the result.
			output.Clear();
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			currentKey.RefreshUserIds();
			ProcessKeyUserId("Finished subkey listing");
			return output.GetText();
		}

		private string VerifyPassphraseCore(string c)
		{
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			ProcessKeyUserId("Starting verify passphrase of current key");
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			// Yields "TRUE" or an empty string; ParseLong tests only the length.
			string f = currentKey.TryUnlock(c) ? "TRUE" : "";
			ProcessKeyUserId("Finished verify passphrase");
			return f;
		}

		private string RevokeKeyCore(string c)
		{
			TextBuffer f = new TextBuffer();
			f.SetText("Revoking key \"");
			f.Add(c);
			f.Add("\" by current key");
			ProcessKeyUserId(f.GetText());
			revocationOutput.Clear();
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			byte n = SelectSignatureHash(f);
			TextBuffer p = new TextBuffer();
			p.SetText(c);
			// An empty or "*" target means the current key itself: its WriteSecretKey output is
			// written into p, which then names the target.
			if (p.GetLength() <= 0 || p.Equal("*"))
			{
				currentKey.WriteSecretKey(p);
				f.SetText("Use key id \"");
				f.Add(p.GetText());
				f.Add("\"");
				ProcessKeyFingerprint(f.GetText());
			}
			PgpKeyManager aa = null;
			// A target matching one of the current key's user ids revokes the current key;
			// otherwise the keyring is searched.
			if (currentKey.HasUserId(p.GetText()))
			{
				aa = currentKey;
			}
			else
			{
				aa = FindKey(p.GetText());
			}
			if (aa == null)
			{
				throw new PgpException(114, "Target key is not found.");
			}
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			// The target is revoked with the current key as signer, using the configured
			// revocation code and reason.
			aa.CertifyKey(currentKey, p.GetText(), n, revocationCode, revocationReason.GetText(), keySelectionMethod);
			ProcessKeyFingerprint("Revoked key:");
			ApplyKeyFlags(aa, true, true);
			ProcessKeyUserId("The key is revoked");
			TextBuffer ab = new TextBuffer();
			// The certificate is armored with type 1 into revocationOutput, which is also the
			// returned text.
			aa.WriteRevocationCert(p.GetText(), ab);
			ArmoredStream.EncodeBlock(revocationOutput, ab.GetBytes(), ab.GetLength(), 1);
			return revocationOutput.GetText();
		}

		private void AddRevokerCore(string c)
		{
			TextBuffer f = new TextBuffer();
			f.SetText("Adding revoker \"");
			f.Add(c);
			f.Add("\" to current key");
			ProcessKeyUserId(f.GetText());
			if (currentKey == null)
			{
				throw new PgpException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new PgpException(114, "The secret key is not available in the current key.");
			}
			// A revoker matching the current key's own id is refused with code 138 before any hash
			// is chosen or lookup made.
			if (currentKey.HasKeyId(c))
			{
				throw new PgpException(138, "You cannot appoint a key as its own designated revoker.");
			}
			byte n = SelectSignatureHash(f);
			PgpKeyManager p = FindKey(c);
			if (p == null)
			{
				throw new PgpException(114, "Revoker public key is not found.");
			}
			ProcessKeyFingerprint("Revoker key:");
			ApplyKeyFlags(p, true, true);
			// The false argument and keySelectionMethod are passed unchanged to the current key.
			currentKey.AddRevoker(p, false, n, keySelectionMethod);
			ProcessKeyFingerprint("Current key:");
			ApplyKeyFlags(currentKey, true, true);
			ProcessKeyUserId("The revoker is added to current key");
		}

		/// <summary>
		/// Clears the selection, loaded keys and all result buffers, but leaves every configuration
		/// field and keySelectionMethod as they are.
		/// </summary>
		private void ResetCore()
		{
			ProcessKeyUserId("Resetting");
			SetCurrentKey((PgpKeyManager) null);
			keyringFiles.Clear();
			keyring.ClearKeys();
			output.Clear();
			revocationOutput.Clear();
			ProcessKeyUserId("Finished reset");
		}

		/// <summary>
		/// Sets configuration defaults. It is called only from the constructor, so Reset does not
		/// restore them. Key usage defaults to 15 and subkey usage to 12 through the reused
		/// dispatch constants.
		/// </summary>
		private void InitializeDefaults()
		{
			signatureHashAlgorithm.SetText("SHA256");
			keyEncryptionAlgorithm.SetText("CAST5");
			publicKeyAlgorithm.SetText("RSA");
			subkeyAlgorithm.Clear();
			curve.Clear();
			keyringFiles.Clear();
			output.Clear();
			revocationOutput.Clear();
			publicKeyringFile.SetText("pubring.gpg");
			secretKeyringFile.SetText("secring.gpg");
			publicKeyLength = 2048;
			subkeyLength = 0;
			keyUsage = FunctionVerifyPassphrase;
			subkeyUsage = FunctionListSubkeys;
			keyValidityDays = 365;
			logLevel = 1;
			importAllKeys = true;
			autoSelectHash = true;
			createRsaSubkeyForEncrypt = true;
			allowEmptyPassword = false;
			passphraseOption = false;
			revocationCode = 0;
			revocationReason.Clear();
		}

		/// <summary>
		/// Returns the hash id for a signature made with the current key. With autoSelectHash on,
		/// PgpCryptoHelper may swap the configured hash based on the current key's user id text and
		/// subkey count. The change is logged through the caller's buffer, overwriting its text.
		/// The result must pass ContainsByte against PgpConstants.PreferredHashAlgorithms with a
		/// count of 7, or code 126 is thrown.
		/// </summary>
		private byte SelectSignatureHash(TextBuffer c)
		{
			byte f = PgpCryptoHelper.ParseHashAlgorithmId(signatureHashAlgorithm.GetText());
			if (autoSelectHash)
			{
				byte n = PgpCryptoHelper.SelectHashAlgorithm(currentKey.GetUserIdsText(), currentKey.GetSubkeyCount(), f);
				if (n != f)
				{
					f = n;
					c.SetText("Auto change signature hash algorithm to \"");
					c.Add(PgpCryptoHelper.GetHashAlgorithmName(f));
					c.Add("\"");
					ProcessKeyUserId(c.GetText());
				}
			}
			if (!PgpCryptoHelper.ContainsByte(PgpConstants.PreferredHashAlgorithms, 7, f))
			{
				c.SetText("Unsupported hash: ");
				c.Add(PgpCryptoHelper.GetHashAlgorithmName(f));
				c.Add(".");
				throw new PgpException(126, c.GetText());
			}
			return f;
		}

		/// <summary>
		/// Writes the keyring text and then the current key text, each under a separator header
		/// ending in CRLF.
		/// </summary>
		private void DumpRawKeyData(TextBuffer c)
		{
			c.Add("=Keyring====================\r\n");
			c.Add(keyring.ToString());
			if (currentKey != null)
			{
				c.Add("=Key====================\r\n");
				c.Add(currentKey.ToString());
			}
		}

		/// <summary>
		/// Writes one row: each item with its length, a tab between items and CRLF at the end, so
		/// three items give two tabs. An empty stack writes nothing, not even the line break.
		/// </summary>
		private void AppendOutputRow(ValueStack c)
		{
			if (c.Count() <= 0)
			{
				return;
			}
			for (int f = 0; f < c.Count(); f++)
			{
				output.SetFirstChars(c.ItemAsText(f), c.ItemLength(f));
				if (f < c.Count() - 1)
				{
					output.Append('\t');
				}
			}
			output.Add("\r\n");
		}

		/// <summary>
		/// An IOException while writing is rethrown as PgpException so Invoke reports it. An
		/// IOException in the finally block is ignored so it cannot replace that error.
		/// </summary>
		private void WriteToFile(string c, TextBuffer f)
		{
			FileOutputStream n = null;
			try
			{
				n = new FileOutputStream(c);
				n.bJ(f.GetBytes(), 0, f.GetLength());
				return;
			}
			catch (System.IO.IOException p)
			{
				throw new PgpException(p);
			}
			finally
			{
				if (n != null)
				{
					try
					{
						n.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		public override PgpKeyManager FindKey(string c)
		{
			return keyring.FindKey(c);
		}

		/// <summary>
		/// Makes the key matching the argument current. It reports code 114 itself before throwing
		/// because it does not run inside Invoke. On failure the current key is left unchanged.
		/// </summary>
		public override void ProcessUserIdData(string c)
		{
			TextBuffer f = new TextBuffer();
			f.SetText("Changing current key to \"");
			f.Add(c);
			f.Add("\"");
			ProcessKeyUserId(f.GetText());
			PgpKeyManager n = keyring.FindKey(c);
			if (n == null)
			{
				ReportError(114, PgpCryptoHelper.GetErrorDescription(114));
				throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
			}
			ProcessKeyUserId("Finished changing key");
			SetCurrentKey(n);
		}

		/// <summary>
		/// Forwards passphrase requests from keys, with their array, through TryPassphrase to the
		/// message writer.
		/// </summary>
		public override void ReadSubpackets(string c, string f, string[] n)
		{
			TryPassphrase(c, f, n);
		}

		public override void WriteKeyDetails(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			ReportSubkeyFound(keyId, fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
		}

		public override void WriteSignatureDetails(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			ReportSignatureInfo(userId, issuerKeyId, issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
		}

		/// <summary>
		/// Level-gated logging: progress from level 1, details from 2 and verbose text from 3; a
		/// logLevel of 0 silences all three.
		/// </summary>
		public override void ProcessKeyUserId(string c)
		{
			if (logLevel >= 1)
			{
				NotifyMessage(c);
			}
		}

		public override void ProcessKeyFingerprint(string c)
		{
			if (logLevel >= 2)
			{
				NotifyMessage(c);
			}
		}

		public override void ProcessKeyServer(string c)
		{
			if (logLevel >= 3)
			{
				NotifyMessage(c);
			}
		}

		/// <summary>
		/// Packets are listed from level 2; level 3 asks for the detailed form.
		/// </summary>
		public override void ProcessPacketList(ObjectList c)
		{
			if (logLevel >= 2)
			{
				TextBuffer f = new TextBuffer();
				Packet.WritePackets(f, c, (logLevel >= 3));
				NotifyMessage(f.GetText());
			}
		}

		public override void ProcessPacket(Packet c)
		{
			if (logLevel >= 2)
			{
				NotifyMessage(logLevel >= 3 ? c.ToString() : c.Describe());
			}
		}

		/// <summary>
		/// The verbose flag comes from logLevel; the other two flags pass through.
		/// </summary>
		public override void ApplyKeyFlags(PgpKeyManager c, bool f, bool n)
		{
			if (logLevel >= 2)
			{
				NotifyMessage(c.Describe(logLevel >= 3, f, n));
			}
		}

		/// <summary>
		/// Logs a readable line at level 2, then forwards and records the same values with the
		/// issuer key id trimmed by TrimBufferToLimit. The row has nine columns in parameter order.
		/// </summary>
		protected internal void ReportSignatureInfo(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			TextBuffer af = new TextBuffer();
			ValueStack ag = new ValueStack();
			TextBuffer ah = new TextBuffer();
			ah.SetText("Found signature info. User id is \"");
			ah.Add(userId);
			ah.Add("\", issuer key id is \"");
			ah.Add(issuerKeyId);
			ah.Add("\", issuer user id is \"");
			ah.Add(issuerUserId);
			ah.Add("\", public key algorithm is \"");
			ah.Add(algorithm);
			ah.Add("\", curve is \"");
			ah.Add(curveName);
			ah.Add("\", hash algorithm is \"");
			ah.Add(hashAlgorithm);
			ah.Add("\", creation time is \"");
			ah.Add(creationTime);
			ah.Add("\", signature class is \"");
			// Only classes 16 to 19 have names; any other class leaves the quoted text empty.
			switch (signatureClass)
			{
				case 16:
					ah.Add("Generic Signature");
					break;
				case 17:
					ah.Add("Personal Signature");
					break;
				case 18:
					ah.Add("Casual Signature");
					break;
				case 19:
					ah.Add("Positive Signature (self-signed)");
					break;
			}
			ah.Add("\", validity status is \"");
			// Validity values 1 to 3 have text; others leave it empty.
			switch (validity)
			{
				case 1:
					ah.Add("Invalid");
					break;
				case 2:
					ah.Add("Valid");
					break;
				case 3:
					ah.Add("Unknown (the issuer's public key could not be found)");
					break;
			}
			ah.Add("\"");
			ProcessKeyFingerprint(ah.GetText());
			af.SetText(issuerKeyId);
			PgpCryptoHelper.TrimBufferToLimit(af);
			NotifySignatureInfo(userId, af.GetText(), issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
			ag.PushString(userId);
			ag.PushString(af.GetText());
			ag.PushString(issuerUserId);
			ag.PushString(algorithm);
			ag.PushString(curveName);
			ag.PushString(hashAlgorithm);
			ag.PushString(creationTime);
			ag.PushInt(signatureClass);
			ag.PushInt(validity);
			AppendOutputRow(ag);
		}

		/// <summary>
		/// Logs the key at level 2, forwards it with the key id trimmed, and appends a seven-column
		/// row in which hasSecretKey appears as "True" or "False".
		/// </summary>
		public void ReportKeyFound(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength, string curveName)
		{
			TextBuffer ad = new TextBuffer();
			ValueStack ae = new ValueStack();
			TextBuffer af = new TextBuffer();
			af.SetText("Found a key.  User id is \"");
			af.Add(userId);
			af.Add("\", key id is \"");
			af.Add(keyId);
			af.Add("\", fingerprint is \"");
			af.Add(fingerprint);
			af.Add("\", ");
			af.Add(hasSecretKey ? "has" : "no");
			af.Add(" secret key, public key algorithm is \"");
			af.Add(algorithm);
			af.Add("\", key length is \"");
			af.Append(keyLength);
			af.Add("\", curve is \"");
			af.Add(curveName);
			af.Add("\"");
			ProcessKeyFingerprint(af.GetText());
			ad.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(ad);
			NotifyKeyFound(userId, ad.GetText(), fingerprint, hasSecretKey, algorithm, keyLength, curveName);
			ae.PushString(userId);
			ae.PushString(ad.GetText());
			ae.PushString(fingerprint);
			ae.PushString(hasSecretKey ? "True" : "False");
			ae.PushString(algorithm);
			ae.PushInt(keyLength);
			ae.PushString(curveName);
			AppendOutputRow(ae);
		}

		/// <summary>
		/// Logs the request at level 2 and forwards it with the trimmed id; the string array goes
		/// to the message writer as it is.
		/// </summary>
		public void TryPassphrase(string c, string f, string[] n)
		{
			TextBuffer p = new TextBuffer();
			TextBuffer aa = new TextBuffer();
			aa.SetText("Trying passphrase for key(");
			aa.Add(c);
			aa.Add(", id=");
			aa.Add(f);
			aa.Add(")");
			ProcessKeyFingerprint(aa.GetText());
			p.SetText(f);
			PgpCryptoHelper.TrimBufferToLimit(p);
			NotifyPassphraseRequest(c, p.GetText(), n);
		}

		/// <summary>
		/// Follows the ReportKeyFound pattern, but the usage text is logged and forwarded yet left
		/// out of the row, giving nine columns for ten parameters.
		/// </summary>
		public void ReportSubkeyFound(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			TextBuffer ag = new TextBuffer();
			ValueStack ah = new ValueStack();
			TextBuffer ai = new TextBuffer();
			ai.SetText("Found a subkey. Key id is \"");
			ai.Add(keyId);
			ai.Add("\", fingerprint is \"");
			ai.Add(fingerprint);
			ai.Add("\", public key algorithm is \"");
			ai.Add(algorithm);
			ai.Add("\", key length is \"");
			ai.Append(keyLength);
			ai.Add("\", curve is \"");
			ai.Add(curveName);
			ai.Add("\", key flags is \"");
			ai.Append(keyFlags);
			ai.Add("\", key usage is \"");
			ai.Add(usage);
			ai.Add("\", creation time is \"");
			ai.Add(creationTime);
			ai.Add("\", expiration time is \"");
			ai.Add(expirationTime);
			ai.Add("\", revoked is \"");
			ai.Add(revoked ? "True" : "False");
			ai.Add("\"");
			ProcessKeyFingerprint(ai.GetText());
			ag.SetText(keyId);
			PgpCryptoHelper.TrimBufferToLimit(ag);
			NotifySubkeyFound(ag.GetText(), fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
			ah.PushString(ag.GetText());
			ah.PushString(fingerprint);
			ah.PushString(algorithm);
			ah.PushInt(keyLength);
			ah.PushString(curveName);
			ah.PushInt(keyFlags);
			ah.PushString(creationTime);
			ah.PushString(expirationTime);
			ah.PushString(revoked ? "True" : "False");
			AppendOutputRow(ah);
		}

		/// <summary>
		/// Logs "Error[code]: message" at level 1 and forwards the code and message to the writer.
		/// </summary>
		public void ReportError(int c, string f)
		{
			TextBuffer n = new TextBuffer();
			n.SetText("Error[");
			n.Append(c);
			n.Add("]: ");
			n.Add(f);
			ProcessKeyUserId(n.GetText());
			WriteTokenCode(c, f);
		}

		public override void WriteTokenCode(int c, string f)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardInfo(c, f);
			}
		}

		public void NotifySignatureInfo(string userId, string issuerKeyId, string issuerUserId, string algorithm, string curveName, string hashAlgorithm, string creationTime, int signatureClass, int validity)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardDetail(userId, issuerKeyId, issuerUserId, algorithm, curveName, hashAlgorithm, creationTime, signatureClass, validity);
			}
		}

		public void NotifyKeyFound(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength, string curveName)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardRecord(userId, keyId, fingerprint, hasSecretKey, algorithm, keyLength, curveName);
			}
		}

		public void NotifyPassphraseRequest(string c, string f, string[] n)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardBatch(c, f, n);
			}
		}

		public void NotifySubkeyFound(string keyId, string fingerprint, string algorithm, int keyLength, string curveName, int keyFlags, string usage, string creationTime, string expirationTime, bool revoked)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardSummary(keyId, fingerprint, algorithm, keyLength, curveName, keyFlags, usage, creationTime, expirationTime, revoked);
			}
		}

		/// <summary>
		/// Log messages reach the writer only through ForwardClosed; without a writer they are
		/// dropped.
		/// </summary>
		public void NotifyMessage(string c)
		{
			if (messageWriter != null)
			{
				messageWriter.ForwardClosed(c);
			}
		}
	}
}
