using System;
using System.IO;
namespace Ixvazo
{
    /// <summary>
    /// Facade over an OftpServer. It also implements the callback interfaces itself, so the server
    /// reports events to this object and each event is forwarded to the registered listener.
    /// </summary>
    class KeyStoreWrapper3 : IMailboxReader, IPayloadEncoder, IDisposable
    {
        private OftpServer server;
        private IBatchSender listener;
        public KeyStoreWrapper3()
          : this(null)
        {
        }
        public KeyStoreWrapper3(IBatchSender listener)
          : this(listener, null)
        {
        }
        public KeyStoreWrapper3(IBatchSender listener, object owner)
        {
            // The listener may be null. Every event forwarder checks for null, so events are then
            // dropped silently.
            this.listener = listener;
            // A PgpException during setup is swallowed. The object is still created, but some
            // defaults may be unapplied. If the OftpServer constructor itself threw, server stays
            // null and every later member throws NullReferenceException.
            try
            {
                // The server receives this object as its event sink, and receives owner, falling
                // back to this object when owner is null.
                server = new OftpServer(this, owner == null ? this : owner);
                // Initial keep-alive level of 60. SetHashSize writes the same setting later.
                server.SetKeepAliveLevel(60);
                ((SecureTcpClient)server).SetLocalPort(3305);
                // The four string and flag settings start cleared, so a new instance never
                // inherits values from an earlier configuration.
                server.ParseLong("");
                server.SetTerminalModes("");
                server.SetServerSsid("");
                // The server starts inactive. Nothing listens until SetStoreReadOnly(true) is
                // called.
                server.SetActive(false);
            }
            catch (PgpException)
            {
            }
        }
        /// <summary>
        /// Safe to call more than once, because server is nulled after the first disposal. Any
        /// other member called after Dispose throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (server != null)
                server.Dispose();
            server = null;
        }
        public void SetListener(IBatchSender listener)
        {
            this.listener = listener;
        }
        /// <summary>
        /// Passing null removes the signing certificate. This is different from SetEmptyKeyData,
        /// which installs an empty CertificateManager2 instead.
        /// </summary>
        public void ClearKeyData()
        {
            try
            {
                server.SetActiveFile(null);
            }
            catch (PgpException ex)
            {
                // Library errors are rethrown as CryptoException with the original as the inner
                // exception. Every setter in this class follows the same pattern.
                throw new CryptoException(ex);
            }
        }
        public void SetEmptyKeyData()
        {
            try
            {
                server.SetActiveFile(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyDataString(string encoded)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(encoded));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyDataBytes(byte[] encoded)
        {
            try
            {
                // The caller's array is cloned, so later changes to it cannot alter the stored
                // certificate. Null passes through as null.
                server.SetActiveFile(new CertificateManager2(encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, string store, string storePassword, string subject, string options)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(storeType, store, storePassword, subject, options));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                // Both byte arrays are cloned independently, and a null array stays null.
                server.SetActiveFile(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, byte[] store, string storePassword, string subject, string options)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, options));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyData(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                server.SetActiveFile(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Despite its name, this returns the signing certificate's NotAfter value.
        /// </summary>
        public string GetPassword()
        {
            // Each getter below reads from the object GetConfiguration returns. Getters are not
            // wrapped in try/catch, so any PgpException they raise reaches the caller unwrapped.
            return server.GetConfiguration().GetNotAfter();
        }
        public byte[] GetKeyBytes()
        {
            return server.GetConfiguration().GetPublicBytes();
        }
        public void SetCertKeyData(byte[] data)
        {
            try
            {
                server.GetConfiguration().SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetCertKeyData(byte[] data, int offset, int length)
        {
            try
            {
                // CopyRange takes data[offset .. offset+length). For example, offset 4 and length
                // 10 copy bytes 4 through 13.
                server.GetConfiguration().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetCertKeyData(string data)
        {
            try
            {
                // The string is turned into bytes by StringHelper.GetBytes before it is stored.
                server.GetConfiguration().SetKeyData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetCertNotBefore()
        {
            return server.GetConfiguration().GetNotBefore();
        }
        public string GetCertExtKeyUsage()
        {
            return server.GetConfiguration().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsage(string value)
        {
            try
            {
                server.GetConfiguration().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetCertMd5Fingerprint()
        {
            return server.GetConfiguration().GetMd5Fingerprint();
        }
        public string GetCertCommonName()
        {
            return server.GetConfiguration().GetCommonName();
        }
        public string GetCertPrivateKeyExport()
        {
            return server.GetConfiguration().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKey()
        {
            return server.GetConfiguration().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfo()
        {
            return server.GetConfiguration().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXml()
        {
            return server.GetConfiguration().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmName()
        {
            return server.GetConfiguration().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpen(string value)
        {
            try
            {
                server.GetConfiguration().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Despite its name, this returns the certificate Version.
        /// </summary>
        public int GetKeyFormatCount()
        {
            return server.GetConfiguration().GetVersion();
        }
        public string GetCertSerialNumber()
        {
            return server.GetConfiguration().GetSerialNumber();
        }
        public string GetCertSignature()
        {
            return server.GetConfiguration().GetSignature();
        }
        public byte[] GetCertData()
        {
            return server.GetConfiguration().GetCertData();
        }
        public void SetCertData(byte[] data)
        {
            try
            {
                server.GetConfiguration().SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetCertData(byte[] data, int offset, int length)
        {
            try
            {
                server.GetConfiguration().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetCertData(string data)
        {
            try
            {
                server.GetConfiguration().SetCertData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetCertStorePassword()
        {
            return server.GetConfiguration().GetStorePassword();
        }
        public void SetCertStorePassword(string value)
        {
            try
            {
                server.GetConfiguration().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetKeyStorageType()
        {
            return server.GetConfiguration().GetStoreType();
        }
        /// <summary>
        /// Maps store-type codes 0 through 22 and 99 ("AUTO") to names. Any other code throws, and
        /// the error is wrapped as CryptoException. This table must stay in step with
        /// SetKeyStorageTypeByName and the server-certificate copy of the same table.
        /// </summary>
        public string GetKeyStorageTypeName()
        {
            try
            {
                int value = GetKeyStorageType();
                switch (value)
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
                        // Thrown inside the try block, so the caller receives it as
                        // CryptoException.
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyStorageType(int value)
        {
            try
            {
                server.GetConfiguration().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Name matching ignores case because the input goes through ToUpper, which uses the
        /// current culture. For example, "pfxfile" sets 2. A null name is rejected explicitly
        /// before ToUpper would throw NullReferenceException.
        /// </summary>
        public void SetKeyStorageTypeByName(string value)
        {
            try
            {
                if (value == null)
                {
                    // Raised as PgpException so that the catch below turns it into
                    // CryptoException, the same way as an unknown name.
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetKeyStorageType(0);
                        break;
                    case "MACHINE":
                        this.SetKeyStorageType(1);
                        break;
                    case "PFXFILE":
                        this.SetKeyStorageType(2);
                        break;
                    case "PFXBLOB":
                        this.SetKeyStorageType(3);
                        break;
                    case "JKSFILE":
                        this.SetKeyStorageType(4);
                        break;
                    case "JKSBLOB":
                        this.SetKeyStorageType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetKeyStorageType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetKeyStorageType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetKeyStorageType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetKeyStorageType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetKeyStorageType(10);
                        break;
                    case "P7BFILE":
                        this.SetKeyStorageType(11);
                        break;
                    case "P7BBLOB":
                        this.SetKeyStorageType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetKeyStorageType(13);
                        break;
                    case "PPKFILE":
                        this.SetKeyStorageType(14);
                        break;
                    case "PPKBLOB":
                        this.SetKeyStorageType(15);
                        break;
                    case "XMLFILE":
                        this.SetKeyStorageType(16);
                        break;
                    case "XMLBLOB":
                        this.SetKeyStorageType(17);
                        break;
                    case "JWKFILE":
                        this.SetKeyStorageType(18);
                        break;
                    case "JWKBLOB":
                        this.SetKeyStorageType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetKeyStorageType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetKeyStorageType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetKeyStorageType(22);
                        break;
                    case "AUTO":
                        this.SetKeyStorageType(99);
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
        public string GetCertSubjectNameText()
        {
            return server.GetConfiguration().GetSubjectNameText();
        }
        public void SetCertKeyAlias(string value)
        {
            try
            {
                server.GetConfiguration().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetCertSubjectAltNames()
        {
            return server.GetConfiguration().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHash()
        {
            return server.GetConfiguration().GetSubjectKeyHash();
        }
        public string GetCertSubjectText()
        {
            return server.GetConfiguration().GetSubjectText();
        }
        public string GetCertIssuerHash()
        {
            return server.GetConfiguration().GetIssuerHash();
        }
        public string GetCertKeyUsageName()
        {
            return server.GetConfiguration().GetKeyUsageName();
        }
        public void SetCertKeyUsageName(string value)
        {
            try
            {
                server.GetConfiguration().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetCertKeyUsageFlags()
        {
            return server.GetConfiguration().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlags(int value)
        {
            try
            {
                server.GetConfiguration().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetCertSignatureAlgorithm()
        {
            return server.GetConfiguration().GetSignatureAlgorithm();
        }
        /// <summary>
        /// Despite its name, this returns the ListenerBase Address value. SetFlags writes the
        /// backlog instead, so the getter and setter do not refer to the same setting.
        /// </summary>
        public int GetFlags()
        {
            return ((ListenerBase)server).Address();
        }
        public void SetFlags(int value)
        {
            try
            {
                server.SetBacklog(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Returns a snapshot of the connection-table keys. Later changes to the table are not
        /// reflected in the returned array.
        /// </summary>
        public object[] GetPropertyNames()
        {
            // OpenRecordFile is called twice, here and on the next line. If a connection is added
            // or removed between the two calls, CopyTo can fail or the array can hold stale keys.
            object[] names = new object[server.OpenRecordFile().Keys.Count];
            server.OpenRecordFile().Keys.CopyTo(names, 0);
            return names;
        }
        public bool HasProperty(string key)
        {
            return server.OpenRecordFile().ContainsKey(key);
        }
        /// <summary>
        /// The per-connection accessors below look up the session by key. A key that is not present
        /// makes the indexer fail, and a value that is not an OftpSession makes the cast throw
        /// InvalidCastException. Neither case is wrapped as CryptoException.
        /// </summary>
        public bool GetPropertyBool(object key)
        {
            // The getter reads IsCompressEnabled, the setting SetPropertyBool writes through
            // SetCompressEnabled.
            return ((OftpSession)server.OpenRecordFile()[key]).IsCompressEnabled();
        }
        public void SetPropertyBool(object key, bool value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCompressEnabled(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsPropertyEnabled(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).IsConnected();
        }
        public void SetPropertyEnabled(object key, bool value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).ConnectInternal(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// GetPropertyText returns the local path, but SetPropertyText writes the receive
        /// directory. GetPropertyValue is the matching getter for SetPropertyText.
        /// </summary>
        public string GetPropertyText(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetLocalPath();
        }
        public string GetPropertyValue(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetReceiveDirectory();
        }
        public void SetPropertyText(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetReceiveDirectory(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The stream must actually be a ByteStream2. A plain Stream throws InvalidCastException
        /// here, outside the PgpException wrap.
        /// </summary>
        public void SetPropertyStream(object key, Stream value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetSourceStream((ByteStream2)value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The getter reads GetEncryptionAlgorithm, the value SetPropertyInt writes through
        /// SetEncryptionAlgorithm.
        /// </summary>
        public int GetPropertyInt(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetEncryptionAlgorithm();
        }
        public void SetPropertyInt(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetEncryptionAlgorithm(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetPropertyLabel(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetLocalAddress();
        }
        /// <summary>
        /// The getter returns the delay, while SetPropertyLength writes the maximum record size.
        /// The two are not a pair.
        /// </summary>
        public int GetPropertyLength(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetMaxRecordSize();
        }
        public void SetPropertyLength(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetMaxRecordSize(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsPropertyFlagged(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).IsReadyToReceive();
        }
        public byte[] GetPropertyBytes(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetCertificateBytes();
        }
        /// <summary>
        /// The hash bytes are cloned, and null is passed through unchanged.
        /// </summary>
        public void SetPropertyBytes(object key, byte[] value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificateBytes(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetPropertyBytes(object key, byte[] value, int offset, int length)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificateBytes(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetPropertyBytes(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificateBytes(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Returns the file owner, which SetPropertyFormat writes.
        /// </summary>
        public string GetPropertyHex(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetCertificatePassword();
        }
        public void SetPropertyFormat(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificatePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetPropertyCode(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetCertificateStoreType();
        }
        public void SetPropertyCode(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificateStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetPropertyDescription(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetCertificateSubject();
        }
        public void SetPropertyDescription(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetCertificateSubject(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetPropertyAlias(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetRemoteHost();
        }
        public int GetPropertyKind(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetRemotePort();
        }
        public string GetPropertyTag(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetOriginalFileName();
        }
        public void SetPropertyTag(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetOriginalFileName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsPropertyRequired(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).IsSignedReceiptRequested();
        }
        public void SetPropertyRequired(object key, bool value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetSignedReceiptRequested(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetPropertyOwner(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetRemoteSsid();
        }
        public void SetPropertyOwner(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetRemoteSsid(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetPropertyCount(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetTimeoutSeconds();
        }
        public void SetPropertyCount(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetTimeoutSeconds(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Starts sending the given stream on that connection. The same ByteStream2 cast
        /// requirement as SetPropertyStream applies.
        /// </summary>
        public void SendPropertyStream(object key, Stream value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetStream((ByteStream2)value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetPropertyIndex(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetProtocolVersion();
        }
        /// <summary>
        /// Returns the formatted date-time, while SetPropertyName writes the format string, so
        /// reading back returns the formatted value rather than the format.
        /// </summary>
        public string GetPropertyName(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetFormattedFileDateTime();
        }
        public void SetPropertyName(object key, string value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetFileDateTime(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetPropertySize(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetRecordFormat();
        }
        public void SetPropertySize(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetRecordFormat(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetPropertyOrder(object key)
        {
            return ((OftpSession)server.OpenRecordFile()[key]).GetSecurityLevel();
        }
        public void SetPropertyOrder(object key, int value)
        {
            try
            {
                ((OftpSession)server.OpenRecordFile()[key]).SetSecurityLevel(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Reads the ConnectionServer IsWindowsPlatform value, not a count.
        /// </summary>
        public int GetIndexedCount()
        {
            return ((ConnectionServer)server).IsWindowsPlatform();
        }
        /// <summary>
        /// Writes the same keep-alive level that the constructor set to 60.
        /// </summary>
        public void SetHashSize(int value)
        {
            try
            {
                server.SetKeepAliveLevel(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The getter reads GetDataStream on the ListenerBase, while SetStoreFlag writes the
        /// listening state.
        /// </summary>
        public bool IsStoreOpen()
        {
            return ((ListenerBase)server).GetDataStream();
        }
        public void SetStoreFlag(bool value)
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
        public string GetStoreName()
        {
            return server.GetLocalHost();
        }
        public void SetStoreName(string value)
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
        /// <summary>
        /// Returns the local port. SetStoreSize writes it, and the constructor sets it to 3305.
        /// </summary>
        public int GetStoreVersion()
        {
            return server.GetLocalPort();
        }
        public void SetStoreSize(int value)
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
        /// <summary>
        /// GetDataStream, UpdateDelayClock and GetRecordFile return the values written by
        /// ParseLong, SetTerminalModes and SetServerSsid. All three are cleared in the constructor.
        /// </summary>
        public string GetStoreOwner()
        {
            return server.GetDataStream();
        }
        public void SetStoreOwner(string value)
        {
            try
            {
                server.ParseLong(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetStoreLocation()
        {
            return server.UpdateDelayClock();
        }
        public void SetStoreLocation(string value)
        {
            try
            {
                server.SetTerminalModes(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetStoreUrl()
        {
            return server.GetRecordFile();
        }
        public void SetStoreUrl(string value)
        {
            try
            {
                server.SetServerSsid(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The active flag. Setting it to true starts the server, and the constructor leaves it
        /// false.
        /// </summary>
        public bool IsStoreReadOnly()
        {
            return server.IsActive();
        }
        public void SetStoreReadOnly(bool value)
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
        /// Passing null removes the server TLS certificate. ResetStoreDataEmpty installs an empty
        /// one instead.
        /// </summary>
        public void ResetStoreData()
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreDataEmpty()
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
        public void ResetStoreDataFromString(string encoded)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(encoded));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreDataFromBytes(byte[] encoded)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, string store, string storePassword, string subject)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, string store, string storePassword, string subject, string options)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, string store, string storePassword, byte[] encoded)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, byte[] store, string storePassword, string subject)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, byte[] store, string storePassword, string subject, string options)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, options));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetStoreData(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            try
            {
                ((SecureTcpClient)server).SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The server-certificate accessors mirror the signing-certificate ones, but read through
        /// GetServerCertificate instead of GetConfiguration.
        /// </summary>
        public string GetServerCertNotAfter()
        {
            return server.GetServerCertificate().GetNotAfter();
        }
        public byte[] GetServerCertPublicBytes()
        {
            return server.GetServerCertificate().GetPublicBytes();
        }
        public void SetServerCertKeyData(byte[] data)
        {
            try
            {
                server.GetServerCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerCertKeyData(byte[] data, int offset, int length)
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
        public void SetServerCertKeyData(string data)
        {
            try
            {
                server.GetServerCertificate().SetKeyData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerCertNotBefore()
        {
            return server.GetServerCertificate().GetNotBefore();
        }
        public string GetServerCertExtKeyUsage()
        {
            return server.GetServerCertificate().GetExtKeyUsage();
        }
        public void SetServerCertExtKeyUsage(string value)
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
        public string GetServerCertMd5Fingerprint()
        {
            return server.GetServerCertificate().GetMd5Fingerprint();
        }
        public string GetServerCertCommonName()
        {
            return server.GetServerCertificate().GetCommonName();
        }
        public string GetServerCertPrivateKeyExport()
        {
            return server.GetServerCertificate().GetPrivateKeyExport();
        }
        public bool ServerCertHasPrivateKey()
        {
            return server.GetServerCertificate().HasPrivateKey();
        }
        public string GetServerCertPrivateKeyInfo()
        {
            return server.GetServerCertificate().GetPrivateKeyInfo();
        }
        public string GetServerCertPrivateKeyExportXml()
        {
            return server.GetServerCertificate().GetPrivateKeyExportXml();
        }
        public string GetServerCertKeyAlgorithmName()
        {
            return server.GetServerCertificate().GetKeyAlgorithmName();
        }
        public void SetServerCertStorePasswordIfOpen(string value)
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
        public int GetServerCertVersion()
        {
            return server.GetServerCertificate().GetVersion();
        }
        public string GetServerCertSerialNumber()
        {
            return server.GetServerCertificate().GetSerialNumber();
        }
        public string GetServerCertSignature()
        {
            return server.GetServerCertificate().GetSignature();
        }
        public byte[] GetServerCertData()
        {
            return server.GetServerCertificate().GetCertData();
        }
        public void SetServerCertData(byte[] data)
        {
            try
            {
                server.GetServerCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerCertData(byte[] data, int offset, int length)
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
        public void SetServerCertData(string data)
        {
            try
            {
                server.GetServerCertificate().SetCertData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerCertStorePassword()
        {
            return server.GetServerCertificate().GetStorePassword();
        }
        public void SetServerCertStorePassword(string value)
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
        public int GetServerCertStoreType()
        {
            return server.GetServerCertificate().GetStoreType();
        }
        /// <summary>
        /// A copy of the store-type table in GetKeyStorageTypeName. Keep the two in step.
        /// </summary>
        public string GetServerCertStoreTypeName()
        {
            try
            {
                int value = GetServerCertStoreType();
                switch (value)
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
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerCertStoreType(int value)
        {
            try
            {
                server.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Same case-insensitive name mapping as SetKeyStorageTypeByName, with null rejected
        /// explicitly.
        /// </summary>
        public void SetServerCertStoreTypeByName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "USER":
                        SetServerCertStoreType(0);
                        break;
                    case "MACHINE":
                        SetServerCertStoreType(1);
                        break;
                    case "PFXFILE":
                        SetServerCertStoreType(2);
                        break;
                    case "PFXBLOB":
                        SetServerCertStoreType(3);
                        break;
                    case "JKSFILE":
                        SetServerCertStoreType(4);
                        break;
                    case "JKSBLOB":
                        SetServerCertStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetServerCertStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetServerCertStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetServerCertStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetServerCertStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetServerCertStoreType(10);
                        break;
                    case "P7BFILE":
                        SetServerCertStoreType(11);
                        break;
                    case "P7BBLOB":
                        SetServerCertStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetServerCertStoreType(13);
                        break;
                    case "PPKFILE":
                        SetServerCertStoreType(14);
                        break;
                    case "PPKBLOB":
                        SetServerCertStoreType(15);
                        break;
                    case "XMLFILE":
                        SetServerCertStoreType(16);
                        break;
                    case "XMLBLOB":
                        SetServerCertStoreType(17);
                        break;
                    case "JWKFILE":
                        SetServerCertStoreType(18);
                        break;
                    case "JWKBLOB":
                        SetServerCertStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        SetServerCertStoreType(20);
                        break;
                    case "BCFKSFILE":
                        SetServerCertStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        SetServerCertStoreType(22);
                        break;
                    case "AUTO":
                        SetServerCertStoreType(99);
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
        public string GetServerCertSubjectNameText()
        {
            return server.GetServerCertificate().GetSubjectNameText();
        }
        public void SetServerCertKeyAlias(string value)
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
        public string GetServerCertSubjectAltNames()
        {
            return server.GetServerCertificate().GetSubjectAltNames();
        }
        public string GetServerCertSubjectKeyHash()
        {
            return server.GetServerCertificate().GetSubjectKeyHash();
        }
        public string GetServerCertSubjectText()
        {
            return server.GetServerCertificate().GetSubjectText();
        }
        public string GetServerCertIssuerHash()
        {
            return server.GetServerCertificate().GetIssuerHash();
        }
        public string GetServerCertKeyUsageName()
        {
            return server.GetServerCertificate().GetKeyUsageName();
        }
        public void SetServerCertKeyUsageName(string value)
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
        public int GetServerCertKeyUsageFlags()
        {
            return server.GetServerCertificate().GetKeyUsageFlags();
        }
        public void SetServerCertKeyUsageFlags(int value)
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
        public string GetServerCertSignatureAlgorithm()
        {
            return server.GetServerCertificate().GetSignatureAlgorithm();
        }
        /// <summary>
        /// The allowed-client list is used directly. An index out of range throws an exception that
        /// is not wrapped as CryptoException, and the Add and Remove calls are not wrapped either.
        /// </summary>
        public void RemoveClientCert(int index)
        {
            server.GetAllowedClients().RemoveAt(index);
        }
        public void ClearClientCerts()
        {
            server.GetAllowedClients().Clear();
        }
        /// <summary>
        /// Adds an empty certificate entry, which the indexed setters below can then fill in.
        /// </summary>
        public void AddClientCert()
        {
            server.GetAllowedClients().Add(new CertificateManager2());
        }
        public void AddClientCert(string encoded)
        {
            server.GetAllowedClients().Add(new CertificateManager2(encoded));
        }
        public void AddClientCert(byte[] encoded)
        {
            server.GetAllowedClients().Add(new CertificateManager2(encoded != null ? (byte[])encoded.Clone() : null));
        }
        public void AddClientCert(int storeType, string store, string storePassword, string subject)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store, storePassword, subject));
        }
        public void AddClientCert(int storeType, string store, string storePassword, string subject, string options)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store, storePassword, subject, options));
        }
        public void AddClientCert(int storeType, string store, string storePassword, byte[] encoded)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        public void AddClientCert(int storeType, byte[] store, string storePassword, string subject)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
        }
        public void AddClientCert(int storeType, byte[] store, string storePassword, string subject, string options)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, options));
        }
        public void AddClientCert(int storeType, byte[] store, string storePassword, byte[] encoded)
        {
            server.GetAllowedClients().Add(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
        }
        public int GetClientCertCount()
        {
            return server.GetAllowedClients().Count;
        }
        /// <summary>
        /// Each indexed accessor casts its list entry to CertificateManager2. Any other object in
        /// the list throws InvalidCastException.
        /// </summary>
        public string GetClientCertNotAfter(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetNotAfter();
        }
        public byte[] GetClientCertPublicBytes(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetPublicBytes();
        }
        /// <summary>
        /// Decodes the public key bytes as text, using the server's encoding name.
        /// </summary>
        public string GetClientCertPublicBytesText(int index)
        {
            try
            {
                return TextEncoder.GetString(((CertificateManager2)server.GetAllowedClients()[index]).GetPublicBytes(), server.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertKeyData(int index, byte[] data)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertKeyData(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertKeyData(int index, string data)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertNotBefore(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetNotBefore();
        }
        public string GetClientCertExtKeyUsage(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetExtKeyUsage();
        }
        public void SetClientCertExtKeyUsage(int index, string value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertMd5Fingerprint(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetMd5Fingerprint();
        }
        public string GetClientCertCommonName(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetCommonName();
        }
        public string GetClientCertPrivateKeyExport(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetPrivateKeyExport();
        }
        public bool ClientCertHasPrivateKey(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).HasPrivateKey();
        }
        public string GetClientCertPrivateKeyInfo(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetPrivateKeyInfo();
        }
        public string GetClientCertPrivateKeyExportXml(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetPrivateKeyExportXml();
        }
        public string GetClientCertKeyAlgorithmName(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetKeyAlgorithmName();
        }
        public void SetClientCertStorePasswordIfOpen(int index, string value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientCertVersion(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetVersion();
        }
        public string GetClientCertSerialNumber(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSerialNumber();
        }
        public string GetClientCertSignature(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSignature();
        }
        public byte[] GetClientCertData(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetCertData();
        }
        /// <summary>
        /// Decodes the certificate bytes as text, using the server's encoding name. A decoding
        /// failure is wrapped as CryptoException.
        /// </summary>
        public string GetClientCertDataText(int index)
        {
            try
            {
                return TextEncoder.GetString(((CertificateManager2)server.GetAllowedClients()[index]).GetCertData(), server.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertData(int index, byte[] data)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetCertData(data != null ? (byte[])data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertData(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientCertData(int index, string data)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetCertData(StringHelper.GetBytes(data));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertStorePassword(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetStorePassword();
        }
        public void SetClientCertStorePassword(int index, string value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientCertStoreType(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetStoreType();
        }
        public void SetClientCertStoreType(int index, int value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertSubjectNameText(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSubjectNameText();
        }
        public void SetClientCertKeyAlias(int index, string value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertSubjectAltNames(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSubjectAltNames();
        }
        public string GetClientCertSubjectKeyHash(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSubjectKeyHash();
        }
        public string GetClientCertSubjectText(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSubjectText();
        }
        public string GetClientCertIssuerHash(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetIssuerHash();
        }
        public string GetClientCertKeyUsageName(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetKeyUsageName();
        }
        public void SetClientCertKeyUsageName(int index, string value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientCertKeyUsageFlags(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetKeyUsageFlags();
        }
        public void SetClientCertKeyUsageFlags(int index, int value)
        {
            try
            {
                ((CertificateManager2)server.GetAllowedClients()[index]).SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientCertSignatureAlgorithm(int index)
        {
            return ((CertificateManager2)server.GetAllowedClients()[index]).GetSignatureAlgorithm();
        }
        public bool IsEngineReady()
        {
            return server.IsPlatformSecurityEnabled();
        }
        public void SetEngineReady(bool value)
        {
            try
            {
                server.SetCleanSession(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetEngineName(string value)
        {
            try
            {
                server.ChangeSessionDirection(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetEngineValue(string value)
        {
            try
            {
                return server.ApplyConfig(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetEngineValue(string value)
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
        public void ResetEngine()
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
        /// <summary>
        /// Starts a send on the connection identified by connectionId.
        /// </summary>
        public void AddEngineEntry(string connectionId, string path, string name, int code)
        {
            try
            {
                server.SendEncryptedFile(connectionId, path, name, code);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void CommitEngine()
        {
            try
            {
                server.LoadTrustedCertificates();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void RemoveEngineEntry(string connectionId)
        {
            try
            {
                server.CloseClient(connectionId);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SelectEngineEntry(string connectionId)
        {
            try
            {
                server.StartSession(connectionId);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void FlushEngine()
        {
            try
            {
                server.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Sends a file description. The arguments are passed to SendFileInfo in exactly this
        /// order.
        /// </summary>
        public void CreateEngineEntry(string connectionId, string path, string name, string description, string owner, string format, int code, string text, string detail, string extra)
        {
            try
            {
                server.SendFileInfo(connectionId, path, name, description, owner, format, code, text, detail, extra);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ImportEngineEntry(string connectionId, string path, string name, string text)
        {
            try
            {
                server.ConfigureSession(connectionId, path, name, text);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void CloseEngine()
        {
            try
            {
                server.GetSyncLock();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The event forwarders from here on are virtual, so a subclass can handle events itself.
        /// Each one does nothing when no listener is set.
        /// </summary>
        public virtual void ReadMailboxEntry(string connectionId, string name, string detail, int code, int[] numbers, bool[] flags, int[] values, string[] items)
        {
            if (listener != null)
                listener.OnFormFields(connectionId, name, detail, code, numbers, flags, values, items);
        }
        public virtual void ReadMailboxGroup(string connectionId, string name, string detail, string path, string description, bool[] flags, string[] names, bool[] options, int[] codes, string[] messages)
        {
            if (listener != null)
                listener.OnFormRecord(connectionId, name, detail, path, description, flags, names, options, codes, messages);
        }
        public virtual void ReadMailboxNumber(string connectionId, string text, int code)
        {
            if (listener != null)
                listener.OnNameCount(connectionId, text, code);
        }
        public virtual void ReadMailboxCode(string connectionId, int code, string text)
        {
            if (listener != null)
                listener.OnIndexedText(connectionId, code, text);
        }
        public virtual void ReadMailboxFlags(string connectionId, int code, bool[] flags)
        {
            if (listener != null)
                listener.OnIndexedFlags(connectionId, code, flags);
        }
        public virtual void ReadMailboxText(string connectionId, int code, string text)
        {
            if (listener != null)
                listener.OnIndexedValue(connectionId, code, text);
        }
        public virtual void ReadMailboxFull(string connectionId, string name, string detail, string path, string description, string owner, int code, string text, string[] items, string message, int status)
        {
            if (listener != null)
                listener.OnEnvelope(connectionId, name, detail, path, description, owner, code, text, items, message, status);
        }
        public virtual void ReadMailboxRecord(string connectionId, int code, string name, string detail, string path, string description, string owner, int status, string text, long size, string message, bool[] flags)
        {
            if (listener != null)
                listener.OnRecord(connectionId, code, name, detail, path, description, owner, status, text, size, message, flags);
        }
        public virtual void ReadMailboxLabel(string connectionId, int code, string text)
        {
            if (listener != null)
                listener.OnIndexedLabel(connectionId, code, text);
        }
        /// <summary>
        /// length is passed through unchanged. Consumers should read only that many bytes of data,
        /// which may be a larger buffer.
        /// </summary>
        public virtual void ReadMailboxBlock(string connectionId, int code, byte[] data, int length, string text)
        {
            if (listener != null)
                listener.OnChunk(connectionId, code, data, length, text);
        }
        public virtual void ReadMailboxName(string connectionId)
        {
            if (listener != null)
                listener.OnText(connectionId);
        }
        public virtual void NotifyBlob(string connectionId, byte[] data, string name, string detail, string text, bool[] flags)
        {
            if (listener != null)
                listener.OnBlob(connectionId, data, name, detail, text, flags);
        }
        public virtual void NotifyStrings(string connectionId, string name, string detail, int[] codes, string[] items, string[] values, string[] messages)
        {
            if (listener != null)
                listener.OnFullRecord(connectionId, name, detail, codes, items, values, messages);
        }
        public virtual void NotifyPair(string connectionId, string text)
        {
            if (listener != null)
                listener.OnPair(connectionId, text);
        }
        public virtual void ReadMailboxList(string connectionId, int code, string[] items, string name, string detail, string path, string text)
        {
            if (listener != null)
                listener.OnBatch(connectionId, code, items, name, detail, path, text);
        }
        public virtual void ReadMailboxData(string connectionId, int code, string name, string detail, string path, string description, string text, long size, byte[] data)
        {
            if (listener != null)
                listener.OnSummary(connectionId, code, name, detail, path, description, text, size, data);
        }
    }
}
