/*
 * Fronts a ServerHost with getters, setters and action methods over four areas: host settings, a
 * keyed entry table from ConnectionServer.OpenRecordFile(), the certificate from
 * GetServerCertificate(), and an indexed FileEntry list from GetCharsetModeValue(). The
 * constructor builds the host with this object as its IQueryWriter and sets four start values.
 * Setters, certificate creation, record actions, FindRecordValue and the two name getters wrap a
 * PgpException in CryptoException; other getters do not. The Raise and Notify methods forward
 * their arguments to the IFieldSender listener. After Dispose, host is null and any member using
 * it throws NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class KeyContainer2 : IQueryWriter, IPayloadEncoder, System.IDisposable
	{
		/// <summary>
		/// The four Mode constants run from 0 to 3, the range of codes GetKeyUsageName names; the
		/// constructor's SetConnectionMode(3) has the value of ModeThree.
		/// </summary>
		public const int ModeNone = 0;
	
		public const int ModeOne = 1;
	
		public const int ModeTwo = 2;
	
		public const int ModeThree = 3;

		/// <summary>
		/// Set only in the constructor and cleared by Dispose; members cast it to ConnectionServer,
		/// SecureTcpClient or SecurityProvider to reach host members through those types.
		/// </summary>
		private ServerHost host;
		/// <summary>
		/// Null until set; every Raise and Notify method checks it on each call, so SetListener can
		/// swap it at any time.
		/// </summary>
		private IFieldSender listener;

		/// <summary>
		/// Both shorter constructors chain to the three-argument one, passing null for the missing
		/// listener and cookie.
		/// </summary>
		public KeyContainer2() : this((IFieldSender) null)
		{
		}
		public KeyContainer2(IFieldSender callback) : this(callback, null)
		{
		}

		public KeyContainer2(IFieldSender callback, object cookie)
		{
			listener = callback;
			// A PgpException while building or setting up the host is caught here and ends the
			// setup early; if the ServerHost constructor itself threw, host stays null.
			try
			{
				// The host holds this object as its IQueryWriter; without a cookie, this object is
				// passed as the cookie too.
				host = new ServerHost((IQueryWriter) this, (cookie != null) ? cookie : this);

				// These four start values are the ones SetCacheTime, SetIterationCount, SetArmored
				// and SetKeyUsage change later: keep-alive level 0, local port 21, active false,
				// and connection mode 3, which GetKeyUsageName reports as "NONE".
				host.SetKeepAliveLevel(0);

				((SecureTcpClient) host).SetLocalPort(21);

				host.SetActive(false);

				host.SetConnectionMode(3);

			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Disposes the host once; a second call finds host null and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (host != null)
			{
				host.Dispose();
				host = null;
			}
		}

		public void SetListener(IFieldSender callback)
		{
			listener = callback;
		}

		/// <summary>
		/// Sizes the array from Keys.Count and copies the keys into it, so an empty table gives an
		/// empty array. OpenRecordFile() is called once for the count and again for the copy.
		/// </summary>
		public object[] ListEntryKeys()
		{
			var keys = new object[((ConnectionServer)host).OpenRecordFile().Keys.Count];
			((ConnectionServer)host).OpenRecordFile().Keys.CopyTo(keys, 0);
			return keys;
		}

		/// <summary>
		/// Takes the key as a string, while the entry getters take object; a caller can check a key
		/// here before the getters index the table with it.
		/// </summary>
		public bool ContainsEntry(string key)
		{
			return ((ConnectionServer)host).OpenRecordFile().ContainsKey(key);
		}

		/// <summary>
		/// Each entry getter calls OpenRecordFile() again, indexes it by key and casts the value to
		/// IKeyEntry; what an unknown key yields is up to that table, and a value of another type
		/// makes the cast throw InvalidCastException.
		/// </summary>
		public string GetEntryText(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetLastCommand();
		}

		public int GetEntryNumber(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetSessionIndex();
		}

		public string GetEntryLabel(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetLocalPath();
		}

		public string GetEntryFormat(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetCurrentDirectory();
		}

		public byte[] GetEntryBytes(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetFileData();
		}

		/// <summary>
		/// Clones the array before the entry gets it, so later edits to the caller's array do not
		/// reach the entry; null is passed as null.
		/// </summary>
		public void SetEntryBytes(object key, byte[] value)
		{
			try
			{
				((IKeyEntry) ((ConnectionServer) host).OpenRecordFile()[key]).SetBuffer((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Stores what StringHelper.CopyRange returns for offset and length instead of the whole
		/// array.
		/// </summary>
		public void SetEntrySegment(object key, byte[] value, int offset, int length)
		{
			try
			{
				((IKeyEntry) ((ConnectionServer) host).OpenRecordFile()[key]).SetBuffer(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Converts the text with StringHelper.GetBytes; no encoding name is passed.
		/// </summary>
		public void SetEntryText(object key, string text)
		{
			try
			{
				((IKeyEntry) ((ConnectionServer) host).OpenRecordFile()[key]).SetBuffer(StringHelper.GetBytes(text));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetEntryComment(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).IsWindowsPlatform();
		}

		public bool IsEntryFlagged(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).IsTlsRequested();
		}

		public string GetEntryFileName(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetLocalAddress();
		}

		public string GetEntryAlias(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetRemoteHost();
		}

		public int GetEntryFlags(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetRemotePort();
		}

		public int GetEntryLength(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).GetTimeoutSeconds();
		}

		/// <summary>
		/// Takes only a key and returns the entry's IsPlatformSecurityEnabled string; nothing is
		/// written to the entry.
		/// </summary>
		public string SetEntryDescription(object key)
		{
			return ((IKeyEntry)((ConnectionServer)host).OpenRecordFile()[key]).IsPlatformSecurityEnabled();
		}

		public int GetSessionState()
		{
			return host.GetSynchronizeEvents();
		}

		public void SetSessionState(int value)
		{
			try
			{
				host.SetIdleTimeout(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetPassphrase()
		{
			return host.IsLegacyPlatformSecurity();
		}

		public void SetPassphrase(string value)
		{
			try
			{
				host.SetLocalRootDir(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public int GetCacheTime()
		{
			return ((ConnectionServer) host).IsWindowsPlatform();
		}

		public void SetCacheTime(int value)
		{
			try
			{
				// Changes the keep-alive level that the constructor starts at 0.
				host.SetKeepAliveLevel(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public bool IsCacheEnabled()
		{
			return host.GetDataStream();
		}

		public void SetCacheEnabled(bool value)
		{
			try
			{
				host.SetListening(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetHashName()
		{
			return host.GetLocalHost();
		}

		public void SetHashName(string value)
		{
			try
			{
				host.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetIterationCount()
		{
			return host.GetLocalPort();
		}

		/// <summary>
		/// Uses the SecureTcpClient view of the host, as the constructor does when it sets port 21;
		/// GetIterationCount reads host.GetLocalPort() without a cast.
		/// </summary>
		public void SetIterationCount(int value)
		{
			try
			{
				((SecureTcpClient)host).SetLocalPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsArmored()
		{
			return host.IsActive();
		}

		/// <summary>
		/// Changes the active flag that the constructor starts as false.
		/// </summary>
		public void SetArmored(bool value)
		{
			try
			{
				host.SetActive(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Hands null to SetServerCertificate; the Primary and Secondary accessors below use
		/// whatever GetServerCertificate returns at the moment of each call.
		/// </summary>
		public void ClearSecret()
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(null);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Each Create method builds a CertificateManager2 through one of its constructor overloads
		/// and hands it to SetServerCertificate; this one uses the parameterless overload.
		/// </summary>
		public void CreateEmptySecret()
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CreateTextSecret(string value)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(value));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Clones the array first, so the certificate object holds a copy the caller cannot edit
		/// later; null is passed as null. The other Create methods clone their arrays the same way
		/// and pass strings unchanged.
		/// </summary>
		public void CreateBinarySecret(byte[] value)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2((value != null) ? (byte[]) value.Clone() : null));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// type goes to CertificateManager2 with the three strings, unchecked here.
		/// </summary>
		public void CreateSecretWithTexts(int type, string first, string second, string third)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(type, first, second, third));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CreateSecretWithFields(int type, string first, string second, string third, string fourth)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(type, first, second, third, fourth));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CreateSecretWithBlob(int type, string first, string second, byte[] data)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(type, first, second, (data != null) ? (byte[]) data.Clone() : null));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CreateSecretWithLeadingBlob(int type, byte[] data, string first, string second)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(type, (data != null) ? (byte[]) data.Clone() : null, first, second));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CreateSecretWithBlobFields(int type, byte[] data, string first, string second, string third)
		{
			try
			{
				((SecureTcpClient)host).SetServerCertificate(new CertificateManager2(type, (data != null) ? (byte[]) data.Clone() : null, first, second, third));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Both arrays are cloned separately, and either one may be null.
		/// </summary>
		public void CreateSecretWithTwoBlobs(int type, byte[] data, string first, byte[] secondData)
		{
			try
			{
				((SecureTcpClient) host).SetServerCertificate(new CertificateManager2(type, (data != null) ? (byte[]) data.Clone() : null, first, (secondData != null) ? (byte[]) secondData.Clone() : null));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Every Primary and Secondary certificate getter fetches the certificate anew; if
		/// GetServerCertificate returns null, the call throws NullReferenceException.
		/// </summary>
		public string GetPrimaryText()
		{
			return host.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetPrimaryBytes()
		{
			return host.GetServerCertificate().GetPublicBytes();
		}

		public void SetPrimaryBytes(byte[] value)
		{
			try
			{
				// Clones before storing as key data, as the Create methods do with their arrays.
				host.GetServerCertificate().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SetPrimarySegment(byte[] value, int offset, int length)
		{
			try
			{
				host.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SetPrimaryText(string text)
		{
			try
			{
				host.GetServerCertificate().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetPrimaryInfo()
		{
			return host.GetServerCertificate().GetNotBefore();
		}

		public string GetPrimaryName()
		{
			return host.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetPrimaryPassword(string value)
		{
			try
			{
				host.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetPrimaryFingerprint()
		{
			return host.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetPrimaryAlgorithm()
		{
			return host.GetServerCertificate().GetCommonName();
		}

		public string GetPrimaryHash()
		{
			return host.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool IsPrimaryEnabled()
		{
			return host.GetServerCertificate().HasPrivateKey();
		}

		public string GetPrimarySubject()
		{
			return host.GetServerCertificate().GetPrivateKeyInfo();
		}
		
		public string GetPrimaryIssuer()
		{
			return host.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetPrimaryPolicy()
		{
			return host.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetPrimaryPolicy(string value)
		{
			try
			{
				host.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public int GetPrimarySize()
		{
			return host.GetServerCertificate().GetVersion();
		}

		public string GetPrimaryFormat()
		{
			return host.GetServerCertificate().GetSerialNumber();
		}

		public string GetPrimaryUsage()
		{
			return host.GetServerCertificate().GetSignature();
		}

		public byte[] GetPrimaryData()
		{
			return host.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// The certificate data setters follow the key data setters: a cloned array, a CopyRange
		/// segment, or StringHelper.GetBytes for text.
		/// </summary>
		public void SetPrimaryData(byte[] value)
		{
			try
			{
				host.GetServerCertificate().SetCertData((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SetPrimaryDataSegment(byte[] value, int offset, int length)
		{
			try
			{
				host.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SetPrimaryDataText(string text)
		{
			try
			{
				host.GetServerCertificate().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetPrimaryAddress()
		{
			return host.GetServerCertificate().GetStorePassword();
		}

		public void SetPrimaryAddress(string value)
		{
			try
			{
				host.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Returns the raw store type code; GetKeyFormatName turns the same code into its name.
		/// </summary>
		public int GetKeyFormat()
		{
			return host.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Maps the store type code to its name, for example 2 gives "PFXFILE" and 99 gives "AUTO".
		/// Codes 0 to 22 and 99 are known; any other, such as 23, raises a PgpException carrying
		/// "The Enum value '23' is invalid.", which the catch below turns into a CryptoException.
		/// </summary>
		public string GetKeyFormatName()
		{
			try
			{
				int i = GetKeyFormat();
				switch (i)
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
						throw new PgpException("The Enum value '" + i.ToString() + "' is invalid.");
				}
			}
			catch (PgpException fe)
			{
				// Wraps both the switch's own PgpException and any PgpException from reading the
				// store type.
				throw new CryptoException(fe);
			}
		}

		public void SetKeyFormat(int value)
		{
			try
			{
				host.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		/// <summary>
		/// Reverse of GetKeyFormatName: the name is upper-cased first, so "pfxblob" selects 3. Both
		/// switches must list the same name and code pairs for a name to come back unchanged.
		/// </summary>
		public void SetKeyFormatByName(string value)
		{
			try
			{
				// Null is rejected with a PgpException, which ends as a CryptoException just like
				// an unknown name.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				switch (value.ToUpper())
				{
					case "USER":
						// Goes through SetKeyFormat, so a name sets the store type by the same
						// path as a numeric code.
						this.SetKeyFormat(0);
						break;
					case "MACHINE":
						this.SetKeyFormat(1);
						break;
					case "PFXFILE":
						this.SetKeyFormat(2);
						break;
					case "PFXBLOB":
						this.SetKeyFormat(3);
						break;
					case "JKSFILE":
						this.SetKeyFormat(4);
						break;
					case "JKSBLOB":
						this.SetKeyFormat(5);
						break;
					case "PEMKEY_FILE":
						this.SetKeyFormat(6);
						break;
					case "PEMKEY_BLOB":
						this.SetKeyFormat(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetKeyFormat(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetKeyFormat(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetKeyFormat(10);
						break;
					case "P7BFILE":
						this.SetKeyFormat(11);
						break;
					case "P7BBLOB":
						this.SetKeyFormat(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetKeyFormat(13);
						break;
					case "PPKFILE":
						this.SetKeyFormat(14);
						break;
					case "PPKBLOB":
						this.SetKeyFormat(15);
						break;
					case "XMLFILE":
						this.SetKeyFormat(16);
						break;
					case "XMLBLOB":
						this.SetKeyFormat(17);
						break;
					case "JWKFILE":
						this.SetKeyFormat(18);
						break;
					case "JWKBLOB":
						this.SetKeyFormat(19);
						break;
					case "SECURITY_KEY":
						this.SetKeyFormat(20);
						break;
					case "BCFKSFILE":
						this.SetKeyFormat(21);
						break;
					case "BCFKSBLOB":
						this.SetKeyFormat(22);
						break;
					case "AUTO":
						this.SetKeyFormat(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetSecondaryText()
		{
			return host.GetServerCertificate().GetSubjectNameText();
		}

		public void SetSecondaryText(string value)
		{
			try
			{
				host.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetSecondaryName()
		{
			return host.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetSecondaryInfo()
		{
			return host.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetSecondaryFingerprint()
		{
			return host.GetServerCertificate().GetSubjectText();
		}

		public string GetSecondaryAlgorithm()
		{
			return host.GetServerCertificate().GetIssuerHash();
		}

		public string GetSecondaryHash()
		{
			return host.GetServerCertificate().GetKeyUsageName();
		}

		public void SetSecondaryHash(string value)
		{
			try
			{
				host.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public int GetSecondarySize()
		{
			return host.GetServerCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Key usage flags are passed on as a plain int, with no range checked here.
		/// </summary>
		public void SetSecondarySize(int value)
		{
			try
			{
				host.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public string GetSecondaryFormat()
		{
			return host.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The enabled flag and the key usage below go to the host's connection-mode members, not
		/// to the certificate.
		/// </summary>
		public bool IsSecondaryEnabled()
		{
			return host.IsConnectionModeSet();
		}

		public void SetSecondaryEnabled(bool value)
		{
			try
			{
				host.SetConnectionModeEnabled(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Returns the host's connection mode, which the constructor starts at 3.
		/// </summary>
		public int GetKeyUsage()
		{
			return host.GetConnectionMode();
		}

		/// <summary>
		/// Names the connection mode: 0 "AUTOMATIC", 1 "IMPLICIT", 2 "EXPLICIT", 3 "NONE"; with the
		/// constructor's start value of 3 this gives "NONE". Any other code ends as a
		/// CryptoException.
		/// </summary>
		public string GetKeyUsageName()
		{
			try
			{
				int i = GetKeyUsage();
				switch (i)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new PgpException("The Enum value '" + i.ToString() + "' is invalid.");
				}
			}
			catch (PgpException fe)
			{
				throw new CryptoException(fe);
			}
		}

		public void SetKeyUsage(int value)
		{
			try
			{
				host.SetConnectionMode(value);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Upper-cases the name, so "explicit" selects 2; null or an unknown name ends as a
		/// CryptoException, and SetKeyUsage wraps failures from the host itself.
		/// </summary>
		public void SetKeyUsageByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}

				switch (value.ToUpper())
				{
					case "AUTOMATIC":
						this.SetKeyUsage(0);
						break;
					case "IMPLICIT":
						this.SetKeyUsage(1);
						break;
					case "EXPLICIT":
						this.SetKeyUsage(2);
						break;
					case "NONE":
						this.SetKeyUsage(3);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// The sub-item list comes from host.GetCharsetModeValue(), fetched on every call; valid
		/// indexes are 0 to GetSubItemCount() - 1, and items are cast to FileEntry.
		/// </summary>
		public int GetSubItemCount()
		{
			return host.GetCharsetModeValue().Count;
		}

		public int GetSubItemNumber(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).GetPermissionFlags();
		}

		public bool IsSubItemFlagged(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).HasFileSystemEntry();
		}

		public string GetSubItemName(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).GetLinkTarget();
		}

		public string GetSubItemText(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).GetFullPath();
		}

		public string GetSubItemLabel(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).GetOwnerName();
		}

		public string GetSubItemFormat(int index)
		{
			return ((FileEntry)host.GetCharsetModeValue()[index]).GetGroupName();
		}

		/// <summary>
		/// Passes all seven arguments unchanged to host.ConfigureSession, keySize as a long;
		/// nothing is checked here.
		/// </summary>
		public void AddRecord(String keyIdentifier, String privateKeyAlgo, long keySize, String expiryDate, bool addSKIExtension, int keyPairCount, string certificateValidityType)
		{
			try
			{
				host.ConfigureSession(keyIdentifier, privateKeyAlgo, keySize, expiryDate, addSKIExtension, keyPairCount, certificateValidityType);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Passes name, the three strings and flags to host.AddUser as they are.
		/// </summary>
		public void AddNamedRecord(string name, string first, string second, string third, int flags)
		{
			try
			{
				host.AddUser(name, first, second, third, flags);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Calls ApplyConfig through the SecurityProvider type and returns its string, wrapping a
		/// PgpException like the setters do.
		/// </summary>
		public string FindRecordValue(string key)
		{
			try
			{
				return ((SecurityProvider)host).ApplyConfig(key);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// This and each following record action make exactly one host call and only add the
		/// exception wrapping; none checks state or enforces an order among them.
		/// </summary>
		public void RemoveRecord(string name)
		{
			try
			{
				host.ParseLong(name);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ResetRecords()
		{
			try
			{
				host.PauseBriefly();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void SelectRecord(string name)
		{
			try
			{
				host.CloseClient(name);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ImportRecordText(string text)
		{
			try
			{
				host.GetLength(text);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void CommitRecords()
		{
			try
			{
				host.Reset();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// The explicit cast to ByteStream2 throws InvalidCastException for any other Stream, which
		/// escapes the PgpException catch unwrapped; null passes the cast. ReadRecordStream casts
		/// the same way.
		/// </summary>
		public void WriteRecordStream(string name, Stream stream)
		{
			try
			{
				host.SetSessionSendStream(name, (ByteStream2) stream);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		public void ReadRecordStream(string name, Stream stream)
		{
			try
			{
				host.SetSessionReceiveStream(name, (ByteStream2) stream);
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Calls GetSyncLock through the ConnectionServer type, wrapping a PgpException.
		/// </summary>
		public void FlushRecords()
		{
			try
			{
				((ConnectionServer) host).GetSyncLock();
			}
			catch (PgpException exception)
			{
				throw new CryptoException(exception);
			}
		}

		/// <summary>
		/// Each Raise and Notify method forwards its arguments unchanged to the listener handler of
		/// the same shape and does nothing while listener is null; being virtual, a subclass can
		/// act on the event without a listener.
		/// </summary>
		public virtual void RaiseEntryListed(string sdpUrlNodeId, string sdpUserName, string sdpPassword, string[] nodeList)
		{
			if (listener != null)
			{
				listener.OnEntryListed(sdpUrlNodeId, sdpUserName, sdpPassword, nodeList);
			}
		}

		public virtual void RaiseEntryDeleted(string nodeId)
		{
			if (listener != null)
			{
				listener.OnEntryDeleted(nodeId);
			}
		}

		/// <summary>
		/// nodeVisibility is passed on as the same array, so a listener that writes into it changes
		/// the caller's array.
		/// </summary>
		public virtual void RaiseFlagsChanged(string nodeId, int nodeStatus, bool[] nodeVisibility)
		{
			if (listener != null)
			{
				listener.OnFlagsChanged(nodeId, nodeStatus, nodeVisibility);
			}
		}

		public virtual void RaiseSubjectCreated(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnSubjectCreated(sdpUrlNodeId, sdpUserName, sdpPassword, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseKeyPairGenerated(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnKeyPairGenerated(sdpUrlNodeId, sdpUserName, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseCertificateImported(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool isSaveGetOverrideNodeId, string[] docsGuid, string[] srcDocsName, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnCertificateImported(sdpUrlNodeId, sdpUserName, sdpPassword, isSaveGetOverrideNodeId, docsGuid, srcDocsName, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseRecordUpdated(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnRecordUpdated(sdpUrlNodeId, sdpUserName, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseLabelCleared(string nodeId)
		{
			if (listener != null)
			{
				listener.OnLabelCleared(nodeId);
			}
		}

		public virtual void RaiseCounterAdvanced(string sdpUrlNodeId, string sdpUserName, int iVersion, int LevelRetrieval, string ClusterGUID)
		{
			if (listener != null)
			{
				listener.OnCounterAdvanced(sdpUrlNodeId, sdpUserName, iVersion, LevelRetrieval, ClusterGUID);
			}
		}

		public virtual void RaiseValueSet(string nodeId, int nodeStatus, string nodeGUID)
		{
			if (listener != null)
			{
				listener.OnValueSet(nodeId, nodeStatus, nodeGUID);
			}
		}

		public virtual void RaiseRecordRemoved(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnRecordRemoved(sdpUrlNodeId, sdpUserName, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseSignatureCompleted(string sdpUrlNodeId, string sdpUserName, long docHandle, bool isSaveGetOverrideNodeId, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnSignatureCompleted(sdpUrlNodeId, sdpUserName, docHandle, isSaveGetOverrideNodeId, docsGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseDataExported(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnDataExported(sdpUrlNodeId, sdpUserName, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, docsGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseDataImported(string sdpUrlNodeId, string sdpUserName, bool useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnDataImported(sdpUrlNodeId, sdpUserName, useGuidToIdentifyAndVersionToIdentifyUniqueDocForGuid, docsGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseItemAdded(string sdpUrlNodeId, string sdpUserName, string sdpPassword, bool isSaveGetOverrideNodeId, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnItemAdded(sdpUrlNodeId, sdpUserName, sdpPassword, isSaveGetOverrideNodeId, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseBundleSaved(string sdpUrlNodeId, string sdpUserName, long docHandle, bool isSaveGetOverrideNodeId, bool forceDownload, bool IncludeSignDeep, string[] docsGuid, int[] versionsOrder, string[] retrievedDocs)
		{
			if (listener != null)
			{
				listener.OnBundleSaved(sdpUrlNodeId, sdpUserName, docHandle, isSaveGetOverrideNodeId, forceDownload, IncludeSignDeep, docsGuid, versionsOrder, retrievedDocs);
			}
		}

		public virtual void RaiseAttributeSet(string nodeId, int nodeStatus, string nodeGUID, string nodeTimeStamp)
		{
			if (listener != null)
			{
				listener.OnAttributeSet(nodeId, nodeStatus, nodeGUID, nodeTimeStamp);
			}
		}

		public virtual void RaiseAttributeRemoved(string nodeId, int nodeStatus, string nodeGUID)
		{
			if (listener != null)
			{
				listener.OnAttributeRemoved(nodeId, nodeStatus, nodeGUID);
			}
		}

		/// <summary>
		/// The Notify methods forward to handlers with other names: this one to OnBlobWritten,
		/// NotifyStrings to OnChainResolved, and NotifyPair to OnPairCleared.
		/// </summary>
		public virtual void NotifyBlob(string sdpUrlNodeId, byte[] newDocFile, string targetdocspath, string targetdocsname, string owner, bool[] isExceptionOccured)
		{
			if (listener != null)
			{
				// newDocFile and isExceptionOccured are not copied, so the listener works on the
				// caller's own arrays.
				listener.OnBlobWritten(sdpUrlNodeId, newDocFile, targetdocspath, targetdocsname, owner, isExceptionOccured);
			}
		}

		public virtual void NotifyStrings(string sdpUrlNodeId, string sdpUserName, string sdpPassword, int[] versionsOrder, string[] retrievedDocs, string[] guidDocs, string[] DocNames)
		{
			if (listener != null)
			{
				listener.OnChainResolved(sdpUrlNodeId, sdpUserName, sdpPassword, versionsOrder, retrievedDocs, guidDocs, DocNames);
			}
		}

		public virtual void NotifyPair(string sdpURLNodeId, string sdpUserName)
		{
			if (listener != null)
			{
				listener.OnPairCleared(sdpURLNodeId, sdpUserName);
			}
		}

		public virtual void RaiseTagAssigned(string nodeId, string nodeGUID, int maxnode)
		{
			if (listener != null)
			{
				listener.OnTagAssigned(nodeId, nodeGUID, maxnode);
			}
		}

		/// <summary>
		/// Doc reaches OnSealedPayload without a copy, along with Version and the long Offset.
		/// </summary>
		public virtual void RaiseSealedPayload(string sdpURLNodeId, string sdpUserName, int Version, long Offset, byte[] Doc)
		{
			if (listener != null)
			{
				listener.OnSealedPayload(sdpURLNodeId, sdpUserName, Version, Offset, Doc);
			}
		}

		public virtual void RaiseKeyFileWritten(string sdpUrlNodeId, string sdpUserName, int iVersion, string Disposition, string targetdocspath, string[] origDocsName, string[] targetDocsName, bool[] isExceptionOccured)
		{
			if (listener != null)
			{
				listener.OnKeyFileWritten(sdpUrlNodeId, sdpUserName, iVersion, Disposition, targetdocspath, origDocsName, targetDocsName, isExceptionOccured);
			}
		}
	}
}
