/*
 * Exposes one MllpServer through flat getters and setters. Per-connection values are looked up by
 * id in the table returned by server.OpenRecordFile(), and certificate values are reached through
 * server.GetServerCertificate(). Setters and operations rethrow any PgpException as a
 * CryptoException, while plain getters let exceptions through unwrapped. The constructor hands
 * this object to the server, and its audit and notify methods relay their arguments to an optional
 * ITokenSender listener that SetListener can replace at any time.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class KeyStoreWrapper2 : IAuditWriter, IPayloadEncoder, IDisposable
	{
		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		/// <summary>
		/// Created in the constructor and set to null by Dispose. Every member except SetListener
		/// and the audit and notify forwarders dereferences it, so none of those can be used after
		/// disposal.
		/// </summary>
		private MllpServer server;

		/// <summary>
		/// Target of the forwarded audit and notify calls. When it is null those calls are dropped.
		/// </summary>
		private ITokenSender callback;

		public KeyStoreWrapper2()
			: this((ITokenSender)null)
		{
		}

		public KeyStoreWrapper2(ITokenSender callback)
			: this(callback, (object)null)
		{
		}

		public KeyStoreWrapper2(ITokenSender callback, object owner)
		{
			this.callback = callback;
			try
			{
				// This object is always the server's first argument, and it is also the second
				// argument when no owner is given.
				server = new MllpServer(this, owner == null ? this : owner);
				// The server starts at keep-alive level 0, with TCP keep-alive off, local port 0
				// and inactive. A PgpException thrown during this setup is caught and not
				// rethrown, so the constructor still completes.
				server.SetKeepAliveLevel(0);
				server.SetTcpKeepAlive(false);
				((SecureTcpClient)server).SetLocalPort(0);
				server.SetActive(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Because server is nulled after disposal, a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (server != null)
			{
				server.Dispose();
				server = null;
			}
		}

		public void SetListener(ITokenSender callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// The array is sized from the key count of one OpenRecordFile() call and filled from a
		/// second call, so the table must not change between them. With no connections the result
		/// is an empty array.
		/// </summary>
		public object[] GetEntryNames()
		{
			object[] names = new object[server.OpenRecordFile().Keys.Count];
			server.OpenRecordFile().Keys.CopyTo((Array)names, 0);
			return names;
		}

		/// <summary>
		/// The per-connection members below index the table directly with connectionId, so they
		/// need an id for which this returns true.
		/// </summary>
		public bool HasEntry(string connectionId)
		{
			return server.OpenRecordFile().ContainsKey((object)connectionId);
		}

		/// <summary>
		/// Each per-connection getter fetches the table again, looks up connectionId, casts the
		/// entry to MllpServerConnection and returns one of its values. None of these getters wrap
		/// exceptions.
		/// </summary>
		public bool GetBoolValue(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).IsConnected();
		}

		/// <summary>
		/// Per-connection setters use the same lookup and rethrow a PgpException as a
		/// CryptoException that carries it. Other exceptions, such as a failed cast, pass through
		/// unchanged.
		/// </summary>
		public void SetBoolValue(object connectionId, bool value)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).ConnectInternal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The entry is cast through MllpServerConnection to SocketConnection, so its type must
		/// satisfy both casts.
		/// </summary>
		public string GetTextValue(object connectionId)
		{
			return ((SocketConnection)(MllpServerConnection)server.OpenRecordFile()[connectionId]).GetLocalPath();
		}

		public byte[] GetBytesValue(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetRecordFile();
		}

		/// <summary>
		/// The connection receives a clone of data, so later changes to the caller's array do not
		/// reach it. A null array is passed on as null.
		/// </summary>
		public void SetBytesValue(object connectionId, byte[] data)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetInputData(data != null ? ((byte[])data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The connection receives the result of StringHelper.CopyRange for offset and length, not
		/// the caller's array.
		/// </summary>
		public void SetBytesRange(object connectionId, byte[] data, int offset, int length)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetInputData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text form of SetBytesValue: text is turned into bytes by StringHelper.GetBytes
		/// before it reaches SetInputData.
		/// </summary>
		public void SetTextBytes(object connectionId, string text)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetInputData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetStringValue(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetDelay();
		}

		public void SetStringValue(object connectionId, string value)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).ParseIntLenient(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The returned value is cast to Stream, so the connection's input stream must be one.
		/// </summary>
		public Stream GetStreamValue(object connectionId)
		{
			return (Stream)((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetInputStream();
		}

		/// <summary>
		/// The explicit cast needs a ByteStream2. Any other Stream raises an InvalidCastException,
		/// which the PgpException handler does not catch.
		/// </summary>
		public void SetStreamValue(object connectionId, Stream stream)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both this method and GetRawBytes call CleanSession on the entry. This one converts the
		/// bytes with StringHelper.BytesToString, while GetRawBytes returns them as they are.
		/// </summary>
		public string GetNameValue(object connectionId)
		{
			return StringHelper.BytesToString(((MllpServerConnection)server.OpenRecordFile()[connectionId]).CleanSession());
		}

		public byte[] GetRawBytes(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).CleanSession();
		}

		public string GetFormattedText(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).IsWindowsPlatform();
		}

		public void SetTextEntry(object connectionId, string value)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetOutputFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public Stream GetStreamAlt(object connectionId)
		{
			return (Stream)((MllpServerConnection)server.OpenRecordFile()[connectionId]).AttachCurrentThread();
		}

		/// <summary>
		/// Has the same ByteStream2 cast requirement as SetStreamValue, applied to the output
		/// stream.
		/// </summary>
		public void SetStreamAlt(object connectionId, Stream stream)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyText(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetRemoteHost();
		}

		public int GetIntA(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetRemotePort();
		}

		public int GetIntB(object connectionId)
		{
			return ((MllpServerConnection)server.OpenRecordFile()[connectionId]).GetTimeoutSeconds();
		}

		public void SetIntValue(object connectionId, int value)
		{
			try
			{
				((MllpServerConnection)server.OpenRecordFile()[connectionId]).SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetCount()
		{
			return ((ConnectionServer)server).IsWindowsPlatform();
		}

		/// <summary>
		/// The mode value goes to SetKeepAliveLevel unchanged. The constructor starts the server at
		/// level 0.
		/// </summary>
		public void SetMode(int mode)
		{
			try
			{
				server.SetKeepAliveLevel(mode);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsFlagOn()
		{
			return server.IsTcpKeepAlive();
		}

		public void SetFlagX(bool value)
		{
			try
			{
				server.SetTcpKeepAlive(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsFlagY()
		{
			return server.GetDataStream();
		}

		public void SetFlagZ(bool value)
		{
			try
			{
				server.SetListening(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetLabel()
		{
			return server.GetLocalHost();
		}

		public void SetLabel(string value)
		{
			try
			{
				server.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetIndex()
		{
			return server.GetLocalPort();
		}

		public void SetIndex(int value)
		{
			try
			{
				((SecureTcpClient)server).SetLocalPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool IsEnabled()
		{
			return server.IsActive();
		}

		/// <summary>
		/// The constructor leaves the server inactive, so it stays inactive until this is called
		/// with true.
		/// </summary>
		public void SetEnabled(bool value)
		{
			try
			{
				server.SetActive(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// ClearKeyParams installs no certificate, and ResetKeyParams installs a
		/// CertificateManager2 built with no arguments. Each SetKeyParams overload builds a new
		/// CertificateManager2 from its arguments and replaces the server's certificate with it.
		/// </summary>
		public void ClearKeyParams()
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate((CertificateManager2)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ResetKeyParams()
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsName(string certificate)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(certificate));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// This overload and the byte-array overloads below clone each non-null array before it
		/// reaches CertificateManager2, so the caller may reuse its buffer afterwards. A null array
		/// is passed as null.
		/// </summary>
		public void SetKeyParamsBytes(byte[] certificate)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2((certificate != null) ? ((byte[])certificate.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsCore(int storeType, string store, string password, string subject)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsFull(int storeType, string store, string password, string subject, string settings)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, password, subject, settings));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsBlob(int storeType, string store, string password, byte[] data)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, password, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsWithBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsWithBytesExt(int storeType, byte[] store, string password, string subject, string settings)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, settings));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetKeyParamsBothBytes(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (data != null) ? ((byte[])data.Clone()) : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Certificate getters read from whatever GetServerCertificate() returns at the moment of
		/// the call, and none of them wrap exceptions.
		/// </summary>
		public string GetComment()
		{
			return server.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetDataBytes()
		{
			return server.GetServerCertificate().GetPublicBytes();
		}

		/// <summary>
		/// Certificate setters change the object returned by GetServerCertificate() rather than
		/// installing a new certificate. data is cloned first, and null stays null.
		/// </summary>
		public void SetDataBytes(byte[] data)
		{
			try
			{
				server.GetServerCertificate().SetKeyData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The range and text forms follow the same pattern as SetBytesRange and SetTextBytes, but
		/// target the certificate's key data.
		/// </summary>
		public void SetDataRange(byte[] data, int offset, int length)
		{
			try
			{
				server.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetDataText(string text)
		{
			try
			{
				server.GetServerCertificate().SetKeyData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSubject()
		{
			return server.GetServerCertificate().GetNotBefore();
		}

		public string GetIssuer()
		{
			return server.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetIssuerText(string value)
		{
			try
			{
				server.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSerial()
		{
			return server.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetAlias()
		{
			return server.GetServerCertificate().GetCommonName();
		}

		public string GetPassword()
		{
			return server.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool IsPasswordSet()
		{
			return server.GetServerCertificate().HasPrivateKey();
		}

		public string GetFormatName()
		{
			return server.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetPrivateName()
		{
			return server.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetPathName()
		{
			return server.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetPathName(string value)
		{
			try
			{
				server.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetDepth()
		{
			return server.GetServerCertificate().GetVersion();
		}

		public string GetFingerprint()
		{
			return server.GetServerCertificate().GetSerialNumber();
		}

		public string GetThumbprint()
		{
			return server.GetServerCertificate().GetSignature();
		}

		public byte[] GetRawKey()
		{
			return server.GetServerCertificate().GetCertData();
		}

		/// <summary>
		/// Follows the clone, range and text pattern of SetDataBytes, applied through SetCertData
		/// instead of SetKeyData.
		/// </summary>
		public void SetRawKey(byte[] data)
		{
			try
			{
				server.GetServerCertificate().SetCertData((data != null) ? ((byte[])data.Clone()) : null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRawKeyRange(byte[] data, int offset, int length)
		{
			try
			{
				server.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRawKeyText(string text)
		{
			try
			{
				server.GetServerCertificate().SetCertData(StringHelper.GetBytes(text));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetAttribute()
		{
			return server.GetServerCertificate().GetStorePassword();
		}

		public void SetAttribute(string value)
		{
			try
			{
				server.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the raw number, which GetKeyStorageName translates to a name.
		/// </summary>
		public int GetKeyStorageType()
		{
			return server.GetServerCertificate().GetStoreType();
		}

		/// <summary>
		/// Values 0 through 22 each map to one name, and 99 maps to AUTO. For example 3 gives
		/// PFXBLOB, and 21 gives BCFKSFILE. Any other value, such as 23 or -1, raises a
		/// PgpException whose message contains the number, and this method's own handler turns it
		/// into a CryptoException.
		/// </summary>
		public string GetKeyStorageName()
		{
			try
			{
				int storageType = GetKeyStorageType();
				switch (storageType)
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
					throw new PgpException("The Enum value '" + storageType + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// No range check is made here, so the number reaches SetStoreType as given.
		/// </summary>
		public void SetKeyStorageType(int storageType)
		{
			try
			{
				server.GetServerCertificate().SetStoreType(storageType);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reverses GetKeyStorageName, and ToUpper makes the match case-insensitive: "pfxfile" and
		/// "PfxFile" both set type 2, and "auto" sets 99. A null or unknown name raises a
		/// PgpException inside the try, which leaves as a CryptoException.
		/// </summary>
		public void SetKeyStorageName(string storageName)
		{
			try
			{
				if (storageName == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (storageName.ToUpper())
				{
				case "USER":
					SetKeyStorageType(0);
					break;
				case "MACHINE":
					SetKeyStorageType(1);
					break;
				case "PFXFILE":
					SetKeyStorageType(2);
					break;
				case "PFXBLOB":
					SetKeyStorageType(3);
					break;
				case "JKSFILE":
					SetKeyStorageType(4);
					break;
				case "JKSBLOB":
					SetKeyStorageType(5);
					break;
				case "PEMKEY_FILE":
					SetKeyStorageType(6);
					break;
				case "PEMKEY_BLOB":
					SetKeyStorageType(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetKeyStorageType(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetKeyStorageType(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetKeyStorageType(10);
					break;
				case "P7BFILE":
					SetKeyStorageType(11);
					break;
				case "P7BBLOB":
					SetKeyStorageType(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetKeyStorageType(13);
					break;
				case "PPKFILE":
					SetKeyStorageType(14);
					break;
				case "PPKBLOB":
					SetKeyStorageType(15);
					break;
				case "XMLFILE":
					SetKeyStorageType(16);
					break;
				case "XMLBLOB":
					SetKeyStorageType(17);
					break;
				case "JWKFILE":
					SetKeyStorageType(18);
					break;
				case "JWKBLOB":
					SetKeyStorageType(19);
					break;
				case "SECURITY_KEY":
					SetKeyStorageType(20);
					break;
				case "BCFKSFILE":
					SetKeyStorageType(21);
					break;
				case "BCFKSBLOB":
					SetKeyStorageType(22);
					break;
				case "AUTO":
					SetKeyStorageType(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + storageName + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetKeyUsage()
		{
			return server.GetServerCertificate().GetSubjectNameText();
		}

		public void SetKeyUsage(string value)
		{
			try
			{
				server.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetOwner()
		{
			return server.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetAuthority()
		{
			return server.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetContainer()
		{
			return server.GetServerCertificate().GetSubjectText();
		}

		public string GetRealm()
		{
			return server.GetServerCertificate().GetIssuerHash();
		}

		public string GetScope()
		{
			return server.GetServerCertificate().GetKeyUsageName();
		}

		public void SetScope(string value)
		{
			try
			{
				server.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetLimit()
		{
			return server.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetLimit(int value)
		{
			try
			{
				server.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetHost()
		{
			return server.GetServerCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// IsReadOnly and SetReadOnly read and write the server's connection-mode flag through
		/// IsConnectionModeSet and SetConnectionModeEnabled.
		/// </summary>
		public bool IsReadOnly()
		{
			return server.IsConnectionModeSet();
		}

		public void SetReadOnly(bool value)
		{
			try
			{
				server.SetConnectionModeEnabled(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The value is read through server.GetSyncLock, while SetVersion writes it through
		/// server.SetVersion.
		/// </summary>
		public int GetVersion()
		{
			return server.GetSyncLock();
		}

		/// <summary>
		/// Only 1 and 2 have names, VERSION_1 and VERSION_2. Any other value becomes a
		/// CryptoException whose inner message contains the number.
		/// </summary>
		public string GetVersionName()
		{
			try
			{
				int version = GetVersion();
				switch (version)
				{
				case 1:
					return "VERSION_1";
				case 2:
					return "VERSION_2";
				default:
					throw new PgpException("The Enum value '" + version + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetVersion(int version)
		{
			try
			{
				server.SetVersion(version);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive reverse of GetVersionName, so "version_2" calls SetVersion(2). A null
		/// or unmatched name becomes a CryptoException.
		/// </summary>
		public void SetVersionName(string versionName)
		{
			try
			{
				if (versionName == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (versionName.ToUpper())
				{
				case "VERSION_1":
					SetVersion(1);
					break;
				case "VERSION_2":
					SetVersion(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + versionName + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the server's result for setting, and rethrows a PgpException as a
		/// CryptoException like the setters do.
		/// </summary>
		public string GetValueFor(string setting)
		{
			try
			{
				return server.ApplyConfig(setting);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetRecord(string value)
		{
			try
			{
				server.SetSyncLock(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Commit()
		{
			try
			{
				server.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetSection(string value)
		{
			try
			{
				server.CloseClient(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Flush and Reset each call a server method and discard its result. A PgpException from
		/// that call is the only visible effect, and it surfaces as a CryptoException.
		/// </summary>
		public void Flush()
		{
			try
			{
				server.IsWindowsPlatform();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFilter(string value)
		{
			try
			{
				server.SendTo(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Reset()
		{
			try
			{
				((ConnectionServer)server).GetSyncLock();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each audit and notify member reads callback at call time, so a listener set through
		/// SetListener takes effect on the next call. With no listener the call returns without
		/// effect.
		/// </summary>
		public virtual void WriteAuditFlag(string name, bool value)
		{
			if (callback != null)
			{
				callback.NotifyBool(name, value);
			}
		}

		public virtual void WriteAuditFlagList(string name, bool[] values)
		{
			if (callback != null)
			{
				callback.NotifyBoolArray(name, values);
			}
		}

		public virtual void WriteAuditEntry(string name, int code, string text)
		{
			if (callback != null)
			{
				callback.NotifyIntString(name, code, text);
			}
		}

		public virtual void WriteAuditFlags(string name, int code, bool[] values)
		{
			if (callback != null)
			{
				callback.NotifyIntBoolArray(name, code, values);
			}
		}

		public virtual void WriteAuditText(string name, int index, string text)
		{
			if (callback != null)
			{
				callback.NotifyIndexedString(name, index, text);
			}
		}

		public virtual void WriteAuditName(string name)
		{
			if (callback != null)
			{
				callback.NotifyName(name);
			}
		}

		public virtual void WriteAuditLabel(string name, int index, string text)
		{
			if (callback != null)
			{
				callback.NotifyIndexedText(name, index, text);
			}
		}

		public virtual void WriteAuditDetail(string name, int code, string first, string second)
		{
			if (callback != null)
			{
				callback.NotifyQuad(name, code, first, second);
			}
		}

		/// <summary>
		/// Unlike the setters above, these forwarders pass arrays to the listener without cloning,
		/// so the listener gets the caller's own array objects.
		/// </summary>
		public virtual void NotifyBlob(string name, byte[] data, string first, string second, string third, bool[] flags)
		{
			if (callback != null)
			{
				callback.NotifyBytesFlags(name, data, first, second, third, flags);
			}
		}

		/// <summary>
		/// All seven arguments, including the four arrays, reach NotifyFullRecord in the same
		/// order.
		/// </summary>
		public virtual void NotifyStrings(string name, string first, string second, int[] codes, string[] firstValues, string[] secondValues, string[] thirdValues)
		{
			if (callback != null)
			{
				callback.NotifyFullRecord(name, first, second, codes, firstValues, secondValues, thirdValues);
			}
		}

		public virtual void NotifyPair(string name, string value)
		{
			if (callback != null)
			{
				callback.NotifyTwoStrings(name, value);
			}
		}

		public virtual void WriteAuditTag(string name)
		{
			if (callback != null)
			{
				callback.NotifyDeleted(name);
			}
		}

		/// <summary>
		/// The position and data are passed on unchanged, and data is not copied.
		/// </summary>
		public virtual void WriteAuditBuffer(string name, long position, byte[] data)
		{
			if (callback != null)
			{
				callback.NotifyLongBytes(name, position, data);
			}
		}
	}
}
