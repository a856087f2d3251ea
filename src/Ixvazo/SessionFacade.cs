/*
 * Wraps one MllpClient behind a flat set of get and set methods covering endpoints, timeout, proxy
 * settings, input data and three certificate slots (the SSL certificate, the server certificate
 * and the remote certificate), each slot exposed through the same family of accessors. Methods
 * that change the client or act on it forward one call and rethrow any PgpException as a
 * CryptoException built from it, while plain getters let exceptions pass unwrapped. Integer codes
 * for proxy type, certificate store type and version are translated to and from fixed upper-case
 * labels by switch tables, and unknown codes or labels end as CryptoException. The client is built
 * in the constructor with this facade as its first argument, and the virtual methods at the end
 * relay calls to an optional IEnvelopeSender that SetListener can replace at any time. After
 * Dispose the client field is null, so every later call except Dispose, SetListener and the
 * forwarding methods fails with NullReferenceException.
 */
namespace Ixvazo {
    using System;
    using System.IO;

    /// <summary>
    /// Holds only two fields, the client and the listener; all connection, proxy and certificate
    /// state lives in the client, and each facade builds its own client in its constructor.
    /// </summary>
    internal class SessionFacade : IQueueWriter, IBaseWriter2, IDisposable {
        /// <summary>
        /// These two constants equal the two codes that GetVersionLabel and SetVersionLabel
        /// translate: 1 is VERSION_1 and 2 is VERSION_2.
        /// </summary>
        public const int ModeOne = 1;
        public const int ModeTwo = 2;

        /// <summary>
        /// Created in the constructor and set to null by Dispose. Accessors dereference it without
        /// a null check, so any use after Dispose throws NullReferenceException.
        /// </summary>
        private MllpClient client;
        /// <summary>
        /// Receiver for the forwarding methods at the end of the class; may be null, in which case
        /// each forwarded call is dropped without error.
        /// </summary>
        private IEnvelopeSender listener;

        /// <summary>
        /// Chains to the one-argument constructor with a null sender, so forwarded calls are
        /// dropped until SetListener supplies a receiver.
        /// </summary>
        public SessionFacade() : this((IEnvelopeSender)null) {
        }

        /// <summary>
        /// Chains with a null owner, which the full constructor replaces with the facade itself
        /// when building the client.
        /// </summary>
        public SessionFacade(IEnvelopeSender sender) : this(sender, null) {
        }

        public SessionFacade(IEnvelopeSender sender, object owner)
        {
            # region Constructor code

            // The listener is stored before the client is created, so it is already set if the
            // client calls into this facade while being built.
            listener = sender;
            // A PgpException anywhere in this block is caught and discarded, so construction
            // completes. If the MllpClient constructor threw, client stays null and later
            // accessors throw NullReferenceException; if one of the setters threw, the defaults
            // after it are not applied.
            try
            {
                // The client receives this facade as its first argument and, as its second, the
                // given owner or, when owner is null, the facade itself.
                client = new MllpClient(this, (owner == null) ? this : owner);
                // Starting values: keep-alive off, so HasPendingData reports false; local and
                // remote ports 0, so GetRetryCount and GetMaxPacketSize report 0; and a 60-second
                // timeout, so GetConnectionState reports 60 until SetTimeout changes it.
                client.SetTcpKeepAlive(false);
                client.SetLocalPort(0);
                client.SetRemoteHost("");
                client.SetRemotePort(0);
                client.SetTimeoutSeconds(60);
            }
            catch (PgpException)
            {
            }

            # endregion
        }

        /// <summary>
        /// A second call does nothing, because the null check skips it once the field has been
        /// cleared. The listener is not cleared here, so forwarding methods keep working after
        /// disposal.
        /// </summary>
        public void Dispose() {
            # region Dispose code

            if (client != null)
            {
                // The client is disposed before the reference is dropped; setting the field to
                // null afterwards is what makes the next Dispose a no-op.
                client.Dispose();
                client = null;
            }

            # endregion
        }

        /// <summary>
        /// Replaces the receiver used by every forwarding method; passing null makes them drop each
        /// call. No client access happens here, so this works even after Dispose.
        /// </summary>
        public void SetListener(IEnvelopeSender value) {
            # region Method code

            listener = value;

            # endregion
        }

        /// <summary>
        /// Returns the client's connection flag directly; like the other plain getters, any
        /// exception from the client propagates without being wrapped.
        /// </summary>
        public bool IsOpen() {
            # region Method code

            return client.IsConnected();

            # endregion
        }

        /// <summary>
        /// Passes the flag to the client's ConnectInternal. A PgpException comes back as a
        /// CryptoException built from it, the same pattern every wrapped method below follows.
        /// </summary>
        public void SetCompression(bool value) {
            # region Method code

            try
            {
                client.ConnectInternal(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Passes null as the client's proxy settings. SetDefaultClientCertificate installs a
        /// freshly built FirewallSettings instead, and every proxy accessor below works on whatever
        /// object GetProxySettings returns at the time of the call.
        /// </summary>
        public void ClearClientCertificate() {
            # region Method code

            try
            {
                client.SetProxySettings(null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public void SetDefaultClientCertificate() {
            # region Method code

            try
            {
                // A new FirewallSettings is created on each call, so any host, port, type or
                // credentials set earlier through the proxy accessors belong to the object it
                // replaces.
                client.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Reads the auto-detect flag of the current proxy settings; SetProxyEnabled writes the
        /// same flag.
        /// </summary>
        public bool IsProxyEnabled() {
            # region Method code

            return client.GetProxySettings().IsAutoDetect();

            # endregion
        }

        /// <summary>
        /// Writes the auto-detect flag on the current proxy settings object; a PgpException from it
        /// is wrapped as CryptoException.
        /// </summary>
        public void SetProxyEnabled(bool value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the raw firewall type code of the current proxy settings; GetProxyTypeName turns
        /// it into a label.
        /// </summary>
        public int GetProxyType() {
            # region Method code

            return client.GetProxySettings().GetFirewallType();

            # endregion
        }

        /// <summary>
        /// Maps code to label: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A. Any other code,
        /// for example 4, throws a PgpException naming the value inside the try, which the catch
        /// turns into a CryptoException.
        /// </summary>
        public string GetProxyTypeName() {
            # region Method code

            try
            {
                // The code is read inside the try, so a PgpException raised by the proxy settings
                // while reading it also reaches the caller as CryptoException.
                int type = GetProxyType();
                switch (type)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    case 10:
                        return "SOCKS4A";
                    default:
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Stores the code as given; this method does not compare it with the five codes the label
        /// table knows.
        /// </summary>
        public void SetProxyType(int value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Inverse of GetProxyTypeName. The name is upper-cased before matching, so "socks4a"
        /// becomes "SOCKS4A" and sets code 10. Null and unlisted names throw PgpException, which
        /// reaches the caller as CryptoException.
        /// </summary>
        public void SetProxyTypeName(string value) {
            # region Method code

            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // ToUpper applies the current culture's casing rules to the input before it is
                // compared with the upper-case labels.
                switch (value.ToUpper())
                {
                    case "NONE":
                        // SetProxyType wraps its own PgpException, so a failure from the settings
                        // object leaves that call already as CryptoException.
                        this.SetProxyType(0);
                        break;
                    case "TUNNEL":
                        this.SetProxyType(1);
                        break;
                    case "SOCKS4":
                        this.SetProxyType(2);
                        break;
                    case "SOCKS5":
                        this.SetProxyType(3);
                        break;
                    case "SOCKS4A":
                        this.SetProxyType(10);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the host stored on the current proxy settings object.
        /// </summary>
        public string GetProxyHost() {
            # region Method code

            return client.GetProxySettings().GetHost();

            # endregion
        }

        /// <summary>
        /// Writes the host on the current proxy settings object; the port is set separately by
        /// SetProxyPort.
        /// </summary>
        public void SetProxyHost(string value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the proxy settings' password field, and SetProxyUser writes that same field;
        /// GetProxyPassword and SetProxyPassword below work on the user field.
        /// </summary>
        public string GetProxyUser() {
            # region Method code

            return client.GetProxySettings().GetPassword();

            # endregion
        }

        public void SetProxyUser(string value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetPassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the port stored on the current proxy settings object.
        /// </summary>
        public int GetProxyPort() {
            # region Method code

            return client.GetProxySettings().GetPort();

            # endregion
        }

        /// <summary>
        /// Writes the port on the current proxy settings object; no range check happens in this
        /// method.
        /// </summary>
        public void SetProxyPort(int value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetPort(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the proxy settings' user field, the one SetProxyPassword writes.
        /// </summary>
        public string GetProxyPassword() {
            # region Method code

            return client.GetProxySettings().GetUser();

            # endregion
        }

        /// <summary>
        /// Writes the proxy settings' user field; GetProxyPassword reads it back.
        /// </summary>
        public void SetProxyPassword(string value) {
            # region Method code

            try
            {
                client.GetProxySettings().SetUser(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's input data; this method adds no copy of its own.
        /// </summary>
        public byte[] GetBuffer() {
            # region Method code

            return client.GetInputData();

            # endregion
        }

        /// <summary>
        /// Hands the caller's array to the client without cloning it here, unlike the certificate
        /// byte setters further down, which clone before passing data on.
        /// </summary>
        public void WriteBuffer(byte[] data) {
            # region Method code

            try
            {
                client.SetInputData(data);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Builds a sub-array with StringHelper.CopyRange and passes that as the client's input
        /// data; this method performs no bounds check of its own on offset or length.
        /// </summary>
        public void WriteBufferRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.SetInputData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Encodes the text using the encoding name the client reports at the moment of the call,
        /// so changing the client's encoding beforehand changes the bytes produced for the same
        /// text.
        /// </summary>
        public void WriteText(string text) {
            # region Method code

            try
            {
                client.SetInputData(TextEncoder.GetBytes(text, client.GetEncodingName()));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's GetDataStream value as a string; not wrapped.
        /// </summary>
        public string ReadLine() {
            # region Method code

            return client.GetDataStream();

            # endregion
        }

        /// <summary>
        /// Passes the value to the client as its input file path.
        /// </summary>
        public void SetTerminator(string value) {
            # region Method code

            try
            {
                client.SetInputFilePath(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Reports the client's TCP keep-alive flag, the same flag SetBlocking writes; it is false
        /// right after construction.
        /// </summary>
        public bool HasPendingData() {
            # region Method code

            return client.IsTcpKeepAlive();

            # endregion
        }

        /// <summary>
        /// Writes the client's TCP keep-alive flag; HasPendingData reads it back.
        /// </summary>
        public void SetBlocking(bool value) {
            # region Method code

            try
            {
                client.SetTcpKeepAlive(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's local host value, the one SetHeader writes.
        /// </summary>
        public string GetLastMessage() {
            # region Method code

            return client.GetLocalHost();

            # endregion
        }

        /// <summary>
        /// Writes the client's local host value; GetLastMessage reads it back.
        /// </summary>
        public void SetHeader(string value) {
            # region Method code

            try
            {
                client.SetLocalHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's local port, which the constructor sets to 0.
        /// </summary>
        public int GetRetryCount() {
            # region Method code

            return client.GetLocalPort();

            # endregion
        }

        /// <summary>
        /// Writes the client's local port; GetRetryCount reads it back.
        /// </summary>
        public void SetRetryCount(int value) {
            # region Method code

            try
            {
                client.SetLocalPort(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's record file bytes; not wrapped.
        /// </summary>
        public byte[] ReadBytes() {
            # region Method code

            return client.GetRecordFile();

            # endregion
        }

        /// <summary>
        /// Returns the client's configuration string; SetSessionId feeds values to the client's
        /// ApplyConfig.
        /// </summary>
        public string GetSessionId() {
            # region Method code

            return client.GetConfiguration();

            # endregion
        }

        /// <summary>
        /// Calls the client's ApplyConfig with the value and discards any result; GetPropertyValue
        /// reaches ApplyConfig through a SecurityProvider cast and returns its result instead.
        /// </summary>
        public void SetSessionId(string value) {
            # region Method code

            try
            {
                client.ApplyConfig(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's remote host, the value SetUserAgent writes.
        /// </summary>
        public string GetServerInfo() {
            # region Method code

            return client.GetRemoteHost();

            # endregion
        }

        /// <summary>
        /// Writes the client's remote host; SetOption takes its own host argument rather than
        /// reading this value.
        /// </summary>
        public void SetUserAgent(string value) {
            # region Method code

            try
            {
                client.SetRemoteHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the client's remote port, which the constructor sets to 0.
        /// </summary>
        public int GetMaxPacketSize() {
            # region Method code

            return client.GetRemotePort();

            # endregion
        }

        /// <summary>
        /// Writes the client's remote port; GetMaxPacketSize reads it back.
        /// </summary>
        public void SetMaxPacketSize(int value) {
            # region Method code

            try
            {
                client.SetRemotePort(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// SSL certificate slot: ClearPrivateKey passes null, SetEmptyPrivateKey installs an empty
        /// CertificateManager2, and the Load methods below each pass a newly built
        /// CertificateManager2, so values set earlier through the key-pair setters belong to the
        /// object being replaced.
        /// </summary>
        public void ClearPrivateKey() {
            # region Method code

            try
            {
                client.SetSslCertificate(null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// A new empty CertificateManager2 is created on every call, giving the key-pair setters
        /// below an object to work on.
        /// </summary>
        public void SetEmptyPrivateKey() {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Builds the certificate object from a path; reading and parsing happen inside
        /// CertificateManager2, and a PgpException from there is wrapped as CryptoException.
        /// </summary>
        public void LoadPrivateKeyFromFile(string path) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(path));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// The bytes are cloned before construction, so later changes to the caller's array do not
        /// reach the certificate object; a null array passes through as null instead of throwing at
        /// Clone.
        /// </summary>
        public void LoadPrivateKeyFromBytes(byte[] data) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2((data == null) ? null : (byte[])data.Clone()));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Store given by type code (see GetKeyPairTypeLabel for the labels), store name or path as
        /// a string, password and subject; strings are passed as they are.
        /// </summary>
        public void LoadKeyByType(int storeType, string store, string password, string subject) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Same as LoadKeyByType with an extra alias passed through to CertificateManager2.
        /// </summary>
        public void LoadKeyByTypeWithAlias(int storeType, string store, string password, string subject, string alias) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, store, password, subject, alias));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Store given as a string and certificate as encoded bytes; only the byte array is cloned,
        /// and null stays null.
        /// </summary>
        public void LoadKeyFromBytesWithType(int storeType, string store, string password, byte[] encoded) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, store, password, (encoded == null) ? null : (byte[])encoded.Clone()));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Store supplied as bytes, cloned before use so the caller may reuse the array, together
        /// with a subject.
        /// </summary>
        public void LoadKeyFromBytesAndPassword(int storeType, byte[] store, string password, string subject) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Same as LoadKeyFromBytesAndPassword with an extra alias passed through.
        /// </summary>
        public void LoadKeyFromBytesAndAlias(int storeType, byte[] store, string password, string subject, string alias) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, alias));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Store bytes and encoded bytes are cloned independently, and either one may be null
        /// without the other being affected.
        /// </summary>
        public void LoadKeyFromBytesPair(int storeType, byte[] store, string password, byte[] encoded) {
            # region Method code

            try
            {
                client.SetSslCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (encoded == null) ? null : (byte[])encoded.Clone()));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetNotAfter value. Each getter below returns one field of
        /// the object GetSslCertificate returns, and none of them wraps exceptions.
        /// </summary>
        public string GetKeyPairText() {
            # region Method code

            return client.GetSslCertificate().GetNotAfter();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's public bytes; this method adds no copy.
        /// </summary>
        public byte[] GetKeyPairBytes() {
            # region Method code

            return client.GetSslCertificate().GetPublicBytes();

            # endregion
        }

        /// <summary>
        /// The array is cloned before it reaches SetKeyData, so later writes to the caller's array
        /// leave the stored key data unchanged; null passes through.
        /// </summary>
        public void SetKeyPairBytes(byte[] data) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Selects the range with StringHelper.CopyRange and stores the result as key data; no
        /// bounds check of its own.
        /// </summary>
        public void SetKeyPairBytesRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text to bytes with StringHelper.ToBytes and stores the result as key data,
        /// the same field SetKeyPairBytes writes.
        /// </summary>
        public void SetKeyPairFromText(string text) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetNotBefore value.
        /// </summary>
        public string GetKeyPairName() {
            # region Method code

            return client.GetSslCertificate().GetNotBefore();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's extended key usage text; SetKeyPairAlias writes the same
        /// field.
        /// </summary>
        public string GetKeyPairAlias() {
            # region Method code

            return client.GetSslCertificate().GetExtKeyUsage();

            # endregion
        }

        /// <summary>
        /// Writes the SSL certificate's extended key usage text.
        /// </summary>
        public void SetKeyPairAlias(string value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetMd5Fingerprint value.
        /// </summary>
        public string GetKeyPairPassword() {
            # region Method code

            return client.GetSslCertificate().GetMd5Fingerprint();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's common name.
        /// </summary>
        public string GetKeyPairSubject() {
            # region Method code

            return client.GetSslCertificate().GetCommonName();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetPrivateKeyExport value.
        /// </summary>
        public string GetKeyPairIssuer() {
            # region Method code

            return client.GetSslCertificate().GetPrivateKeyExport();

            # endregion
        }

        /// <summary>
        /// Reports whether the SSL certificate object holds a private key.
        /// </summary>
        public bool HasKeyPairPrivateKey() {
            # region Method code

            return client.GetSslCertificate().HasPrivateKey();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetPrivateKeyInfo value.
        /// </summary>
        public string GetKeyPairThumbprint() {
            # region Method code

            return client.GetSslCertificate().GetPrivateKeyInfo();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetPrivateKeyExportXml value.
        /// </summary>
        public string GetKeyPairSerial() {
            # region Method code

            return client.GetSslCertificate().GetPrivateKeyExportXml();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's key algorithm name.
        /// </summary>
        public string GetKeyPairFingerprint() {
            # region Method code

            return client.GetSslCertificate().GetKeyAlgorithmName();

            # endregion
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen, while SetKeyPairFormat further down uses the
        /// unconditional SetStorePassword; the condition is applied inside the certificate class.
        /// </summary>
        public void SetKeyPairPassword(string value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's GetVersion value.
        /// </summary>
        public int GetKeyPairLength() {
            # region Method code

            return client.GetSslCertificate().GetVersion();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's serial number.
        /// </summary>
        public string GetKeyPairLocation() {
            # region Method code

            return client.GetSslCertificate().GetSerialNumber();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's signature value.
        /// </summary>
        public string GetKeyPairSource() {
            # region Method code

            return client.GetSslCertificate().GetSignature();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's certificate data, the field the three SetKeyPairContent
        /// methods write.
        /// </summary>
        public byte[] GetKeyPairContent() {
            # region Method code

            return client.GetSslCertificate().GetCertData();

            # endregion
        }

        /// <summary>
        /// Clones the array before SetCertData, so the caller's later changes do not alter the
        /// stored certificate data; null passes through.
        /// </summary>
        public void SetKeyPairContent(byte[] data) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetCertData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Selects the range with StringHelper.CopyRange and stores the result as certificate data.
        /// </summary>
        public void SetKeyPairContentRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores the result as certificate data.
        /// </summary>
        public void SetKeyPairContentFromText(string text) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's store password, the field SetKeyPairFormat writes.
        /// </summary>
        public string GetKeyPairComment() {
            # region Method code

            return client.GetSslCertificate().GetStorePassword();

            # endregion
        }

        /// <summary>
        /// Writes the store password without the open check that SetKeyPairPassword applies.
        /// </summary>
        public void SetKeyPairFormat(string value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's raw store type code; GetKeyPairTypeLabel maps it to a
        /// label.
        /// </summary>
        public int GetKeyPairType() {
            # region Method code

            return client.GetSslCertificate().GetStoreType();

            # endregion
        }

        /// <summary>
        /// Codes 0 to 22 map one-to-one to the labels below and 99 maps to AUTO; codes 23 to 98,
        /// negatives and anything above 99 throw PgpException, returned as CryptoException.
        /// Example: 3 gives PFXBLOB. The same table appears for the server and remote slots, so a
        /// new code must be added to all six switches.
        /// </summary>
        public string GetKeyPairTypeLabel() {
            # region Method code

            try
            {
                int type = GetKeyPairType();
                switch (type)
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
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Writes the store type code as given; the label table is not consulted here.
        /// </summary>
        public void SetKeyPairType(int value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetStoreType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Inverse table: the label is upper-cased first, so "pfxblob" sets code 3 and "auto" sets
        /// 99. Null and unlisted labels throw PgpException, which reaches the caller as
        /// CryptoException.
        /// </summary>
        public void SetKeyPairTypeLabel(string value) {
            # region Method code

            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (value.ToUpper())
                {
                    case "USER":
                        // SetKeyPairType wraps its own PgpException, so a failure from the
                        // certificate object leaves that call already as CryptoException.
                        SetKeyPairType(0);
                        break;
                    case "MACHINE":
                        SetKeyPairType(1);
                        break;
                    case "PFXFILE":
                        SetKeyPairType(2);
                        break;
                    case "PFXBLOB":
                        SetKeyPairType(3);
                        break;
                    case "JKSFILE":
                        SetKeyPairType(4);
                        break;
                    case "JKSBLOB":
                        SetKeyPairType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetKeyPairType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetKeyPairType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetKeyPairType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetKeyPairType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetKeyPairType(10);
                        break;
                    case "P7BFILE":
                        SetKeyPairType(11);
                        break;
                    case "P7BBLOB":
                        SetKeyPairType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetKeyPairType(13);
                        break;
                    case "PPKFILE":
                        SetKeyPairType(14);
                        break;
                    case "PPKBLOB":
                        SetKeyPairType(15);
                        break;
                    case "XMLFILE":
                        SetKeyPairType(16);
                        break;
                    case "XMLBLOB":
                        SetKeyPairType(17);
                        break;
                    case "JWKFILE":
                        SetKeyPairType(18);
                        break;
                    case "JWKBLOB":
                        SetKeyPairType(19);
                        break;
                    case "SECURITY_KEY":
                        SetKeyPairType(20);
                        break;
                    case "BCFKSFILE":
                        SetKeyPairType(21);
                        break;
                    case "BCFKSBLOB":
                        SetKeyPairType(22);
                        break;
                    case "AUTO":
                        SetKeyPairType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the subject name text, while SetKeyPairTypeName writes the key alias, so a value
        /// set there is not what this getter reads.
        /// </summary>
        public string GetKeyPairTypeName() {
            # region Method code

            return client.GetSslCertificate().GetSubjectNameText();

            # endregion
        }

        /// <summary>
        /// Writes the SSL certificate's key alias.
        /// </summary>
        public void SetKeyPairTypeName(string value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's subject alternative names.
        /// </summary>
        public string GetKeyPairDescription() {
            # region Method code

            return client.GetSslCertificate().GetSubjectAltNames();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's subject key hash.
        /// </summary>
        public string GetKeyPairUsage() {
            # region Method code

            return client.GetSslCertificate().GetSubjectKeyHash();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's subject text.
        /// </summary>
        public string GetKeyPairAlgorithm() {
            # region Method code

            return client.GetSslCertificate().GetSubjectText();

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's issuer hash.
        /// </summary>
        public string GetKeyPairCurve() {
            # region Method code

            return client.GetSslCertificate().GetIssuerHash();

            # endregion
        }

        /// <summary>
        /// Returns the key usage name, the field SetKeyPairComment writes.
        /// </summary>
        public string GetKeyPairHash() {
            # region Method code

            return client.GetSslCertificate().GetKeyUsageName();

            # endregion
        }

        public void SetKeyPairComment(string value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the key usage flags as an int; SetKeyPairKeySize writes the same field.
        /// </summary>
        public int GetKeyPairKeySize() {
            # region Method code

            return client.GetSslCertificate().GetKeyUsageFlags();

            # endregion
        }

        /// <summary>
        /// Writes the key usage flags as given; no mask or range check happens here.
        /// </summary>
        public void SetKeyPairKeySize(int value) {
            # region Method code

            try
            {
                client.GetSslCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the SSL certificate's signature algorithm.
        /// </summary>
        public string GetKeyPairHashName() {
            # region Method code

            return client.GetSslCertificate().GetSignatureAlgorithm();

            # endregion
        }

        /// <summary>
        /// Server certificate slot, built the same way as the SSL slot above: null clears it, and
        /// an empty CertificateManager2 or one loaded from a path, bytes or store description
        /// replaces it. The LocalKey accessors further down act on this object.
        /// </summary>
        public void ClearTrustedKey() {
            # region Method code

            try
            {
                client.SetServerCertificate(null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// A new empty CertificateManager2 is created on every call, giving the LocalKey setters an
        /// object to work on.
        /// </summary>
        public void SetEmptyTrustedKey() {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Builds the server certificate object from a path; a PgpException from
        /// CertificateManager2 is wrapped as CryptoException.
        /// </summary>
        public void LoadTrustedKeyFromFile(string path) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(path));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// The bytes are cloned before construction so the caller's array stays independent; null
        /// passes through.
        /// </summary>
        public void LoadTrustedKeyFromBytes(byte[] data) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2((data == null) ? null : (byte[])data.Clone()));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Store given by type code, name or path, password and subject, matching the SSL slot's
        /// LoadKeyByType.
        /// </summary>
        public void LoadTrustedKeyByType(int storeType, string store, string password, string subject) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Same as LoadTrustedKeyByType with an extra alias.
        /// </summary>
        public void LoadTrustedKeyByTypeWithAlias(int storeType, string store, string password, string subject, string alias) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, alias));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Only the encoded byte array is cloned; the store string is passed as it is.
        /// </summary>
        public void LoadTrustedKeyFromBytesWithType(int storeType, string store, string password, byte[] encoded) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, (encoded == null) ? null : (byte[])encoded.Clone()));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Store bytes are cloned before use; the subject selects within the store.
        /// </summary>
        public void LoadTrustedKeyFromBytesAndPassword(int storeType, byte[] store, string password, string subject) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Same as LoadTrustedKeyFromBytesAndPassword with an extra alias.
        /// </summary>
        public void LoadTrustedKeyFromBytesAndAlias(int storeType, byte[] store, string password, string subject, string alias) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, alias));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// Both arrays are cloned independently, and either may be null.
        /// </summary>
        public void LoadTrustedKeyFromBytesPair(int storeType, byte[] store, string password, byte[] encoded) {
            # region Method code

            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (encoded == null) ? null : (byte[])encoded.Clone()));
            }
            catch (PgpException e1)
            {
                throw new CryptoException(e1);
            }

            # endregion
        }

        /// <summary>
        /// LocalKey accessors repeat the KeyPair field mapping one for one but act on
        /// GetServerCertificate; this one returns its GetNotAfter value.
        /// </summary>
        public string GetLocalKeyText() {
            # region Method code

            return client.GetServerCertificate().GetNotAfter();

            # endregion
        }

        public byte[] GetLocalKeyBytes() {
            # region Method code

            return client.GetServerCertificate().GetPublicBytes();

            # endregion
        }

        /// <summary>
        /// Clones the array before SetKeyData so later changes to the caller's array do not reach
        /// the stored key data; null passes through.
        /// </summary>
        public void SetLocalKeyBytes(byte[] data) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Selects the range with StringHelper.CopyRange and stores it as the server certificate's
        /// key data.
        /// </summary>
        public void SetLocalKeyBytesRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores it as the server certificate's
        /// key data.
        /// </summary>
        public void SetLocalKeyFromText(string text) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public string GetLocalKeyName() {
            # region Method code

            return client.GetServerCertificate().GetNotBefore();

            # endregion
        }

        public string GetLocalKeyAlias() {
            # region Method code

            return client.GetServerCertificate().GetExtKeyUsage();

            # endregion
        }

        public void SetLocalKeyAlias(string value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the server certificate's GetMd5Fingerprint value.
        /// </summary>
        public string GetLocalKeyPassword() {
            # region Method code

            return client.GetServerCertificate().GetMd5Fingerprint();

            # endregion
        }

        public string GetLocalKeySubject() {
            # region Method code

            return client.GetServerCertificate().GetCommonName();

            # endregion
        }

        public string GetLocalKeyIssuer() {
            # region Method code

            return client.GetServerCertificate().GetPrivateKeyExport();

            # endregion
        }

        public bool HasLocalKeyPrivateKey() {
            # region Method code

            return client.GetServerCertificate().HasPrivateKey();

            # endregion
        }

        public string GetLocalKeyThumbprint() {
            # region Method code

            return client.GetServerCertificate().GetPrivateKeyInfo();

            # endregion
        }

        public string GetLocalKeySerial() {
            # region Method code

            return client.GetServerCertificate().GetPrivateKeyExportXml();

            # endregion
        }

        public string GetLocalKeyFingerprint() {
            # region Method code

            return client.GetServerCertificate().GetKeyAlgorithmName();

            # endregion
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen; SetLocalKeyFormat writes the store password without
        /// that condition.
        /// </summary>
        public void SetLocalKeyPassword(string value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public int GetLocalKeyLength() {
            # region Method code

            return client.GetServerCertificate().GetVersion();

            # endregion
        }

        public string GetLocalKeyLocation() {
            # region Method code

            return client.GetServerCertificate().GetSerialNumber();

            # endregion
        }

        public string GetLocalKeySource() {
            # region Method code

            return client.GetServerCertificate().GetSignature();

            # endregion
        }

        public byte[] GetLocalKeyContent() {
            # region Method code

            return client.GetServerCertificate().GetCertData();

            # endregion
        }

        /// <summary>
        /// Clones the array before SetCertData; null passes through.
        /// </summary>
        public void SetLocalKeyContent(byte[] data) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetCertData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Stores a CopyRange sub-array as the server certificate's data.
        /// </summary>
        public void SetLocalKeyContentRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores it as the server certificate's
        /// data.
        /// </summary>
        public void SetLocalKeyContentFromText(string text) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the server certificate's store password, the field SetLocalKeyFormat writes.
        /// </summary>
        public string GetLocalKeyComment() {
            # region Method code

            return client.GetServerCertificate().GetStorePassword();

            # endregion
        }

        public void SetLocalKeyFormat(string value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the server certificate's raw store type code.
        /// </summary>
        public int GetLocalKeyType() {
            # region Method code

            return client.GetServerCertificate().GetStoreType();

            # endregion
        }

        /// <summary>
        /// Same code table as GetKeyPairTypeLabel: 0 to 22 and 99 have labels; anything else, for
        /// example 50, ends as CryptoException.
        /// </summary>
        public string GetLocalKeyTypeLabel() {
            # region Method code

            try
            {
                int type = GetLocalKeyType();
                switch (type)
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
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Writes the server certificate's store type code as given.
        /// </summary>
        public void SetLocalKeyType(int value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Inverse table for the server slot; input is upper-cased, so "jwkfile" sets 18. Null and
        /// unlisted labels end as CryptoException.
        /// </summary>
        public void SetLocalKeyTypeLabel(string value) {
            # region Method code

            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (value.ToUpper())
                {
                    case "USER":
                        SetLocalKeyType(0);
                        break;
                    case "MACHINE":
                        SetLocalKeyType(1);
                        break;
                    case "PFXFILE":
                        SetLocalKeyType(2);
                        break;
                    case "PFXBLOB":
                        SetLocalKeyType(3);
                        break;
                    case "JKSFILE":
                        SetLocalKeyType(4);
                        break;
                    case "JKSBLOB":
                        SetLocalKeyType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetLocalKeyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetLocalKeyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetLocalKeyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetLocalKeyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetLocalKeyType(10);
                        break;
                    case "P7BFILE":
                        SetLocalKeyType(11);
                        break;
                    case "P7BBLOB":
                        SetLocalKeyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetLocalKeyType(13);
                        break;
                    case "PPKFILE":
                        SetLocalKeyType(14);
                        break;
                    case "PPKBLOB":
                        SetLocalKeyType(15);
                        break;
                    case "XMLFILE":
                        SetLocalKeyType(16);
                        break;
                    case "XMLBLOB":
                        SetLocalKeyType(17);
                        break;
                    case "JWKFILE":
                        SetLocalKeyType(18);
                        break;
                    case "JWKBLOB":
                        SetLocalKeyType(19);
                        break;
                    case "SECURITY_KEY":
                        SetLocalKeyType(20);
                        break;
                    case "BCFKSFILE":
                        SetLocalKeyType(21);
                        break;
                    case "BCFKSBLOB":
                        SetLocalKeyType(22);
                        break;
                    case "AUTO":
                        SetLocalKeyType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns subject name text, while SetLocalKeyTypeName writes the key alias.
        /// </summary>
        public string GetLocalKeyTypeName() {
            # region Method code

            return client.GetServerCertificate().GetSubjectNameText();

            # endregion
        }

        public void SetLocalKeyTypeName(string value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the server certificate's subject alternative names.
        /// </summary>
        public string GetLocalKeyCommentText() {
            # region Method code

            return client.GetServerCertificate().GetSubjectAltNames();

            # endregion
        }

        public string GetLocalKeyDescription() {
            # region Method code

            return client.GetServerCertificate().GetSubjectKeyHash();

            # endregion
        }

        public string GetLocalKeyUsage() {
            # region Method code

            return client.GetServerCertificate().GetSubjectText();

            # endregion
        }

        public string GetLocalKeyAlgorithm() {
            # region Method code

            return client.GetServerCertificate().GetIssuerHash();

            # endregion
        }

        /// <summary>
        /// Returns the key usage name, the field SetLocalKeyComment writes.
        /// </summary>
        public string GetLocalKeyCurve() {
            # region Method code

            return client.GetServerCertificate().GetKeyUsageName();

            # endregion
        }

        public void SetLocalKeyComment(string value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the server certificate's key usage flags; SetLocalKeyKeySize writes them as
        /// given.
        /// </summary>
        public int GetLocalKeyKeySize() {
            # region Method code

            return client.GetServerCertificate().GetKeyUsageFlags();

            # endregion
        }

        public void SetLocalKeyKeySize(int value) {
            # region Method code

            try
            {
                client.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public string GetLocalKeyHash() {
            # region Method code

            return client.GetServerCertificate().GetSignatureAlgorithm();

            # endregion
        }

        /// <summary>
        /// Reports the client's connection-mode flag, the one SetPreserveSession writes.
        /// </summary>
        public bool IsSecureChannel() {
            # region Method code

            return client.IsConnectionModeSet();

            # endregion
        }

        /// <summary>
        /// Writes the client's connection-mode flag; IsSecureChannel reads it back.
        /// </summary>
        public void SetPreserveSession(bool value) {
            # region Method code

            try
            {
                client.SetConnectionModeEnabled(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// RemoteKey accessors repeat the same field mapping on GetRemoteCertificate. This class
        /// never replaces the remote slot; it only reads and edits the object the client returns.
        /// </summary>
        public string GetRemoteKeyText() {
            # region Method code

            return client.GetRemoteCertificate().GetNotAfter();

            # endregion
        }

        public byte[] GetRemoteKeyBytes() {
            # region Method code

            return client.GetRemoteCertificate().GetPublicBytes();

            # endregion
        }

        /// <summary>
        /// Clones the array before SetKeyData on the remote certificate; null passes through.
        /// </summary>
        public void SetRemoteKeyBytes(byte[] data) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Stores a CopyRange sub-array as the remote certificate's key data.
        /// </summary>
        public void SetRemoteKeyBytesRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores it as the remote certificate's
        /// key data.
        /// </summary>
        public void SetRemoteKeyFromText(string text) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public string GetRemoteKeyName() {
            # region Method code

            return client.GetRemoteCertificate().GetNotBefore();

            # endregion
        }

        public string GetRemoteKeyAlias() {
            # region Method code

            return client.GetRemoteCertificate().GetExtKeyUsage();

            # endregion
        }

        public void SetRemoteKeyAlias(string value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the remote certificate's GetMd5Fingerprint value.
        /// </summary>
        public string GetRemoteKeyPassword() {
            # region Method code

            return client.GetRemoteCertificate().GetMd5Fingerprint();

            # endregion
        }

        public string GetRemoteKeySubject() {
            # region Method code

            return client.GetRemoteCertificate().GetCommonName();

            # endregion
        }

        public string GetRemoteKeyIssuer() {
            # region Method code

            return client.GetRemoteCertificate().GetPrivateKeyExport();

            # endregion
        }

        public bool HasRemoteKeyPrivateKey() {
            # region Method code

            return client.GetRemoteCertificate().HasPrivateKey();

            # endregion
        }

        public string GetRemoteKeyThumbprint() {
            # region Method code

            return client.GetRemoteCertificate().GetPrivateKeyInfo();

            # endregion
        }

        public string GetRemoteKeySerial() {
            # region Method code

            return client.GetRemoteCertificate().GetPrivateKeyExportXml();

            # endregion
        }

        public string GetRemoteKeyFingerprint() {
            # region Method code

            return client.GetRemoteCertificate().GetKeyAlgorithmName();

            # endregion
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen; SetRemoteKeyFormat writes the store password
        /// without that condition.
        /// </summary>
        public void SetRemoteKeyPassword(string value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public int GetRemoteKeyLength() {
            # region Method code

            return client.GetRemoteCertificate().GetVersion();

            # endregion
        }

        public string GetRemoteKeyLocation() {
            # region Method code

            return client.GetRemoteCertificate().GetSerialNumber();

            # endregion
        }

        public string GetRemoteKeySource() {
            # region Method code

            return client.GetRemoteCertificate().GetSignature();

            # endregion
        }

        public byte[] GetRemoteKeyContent() {
            # region Method code

            return client.GetRemoteCertificate().GetCertData();

            # endregion
        }

        /// <summary>
        /// Clones the array before SetCertData on the remote certificate; null passes through.
        /// </summary>
        public void SetRemoteKeyContent(byte[] data) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetCertData((data == null) ? null : (byte[])data.Clone());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Stores a CopyRange sub-array as the remote certificate's data.
        /// </summary>
        public void SetRemoteKeyContentRange(byte[] data, int offset, int length) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }

            # endregion
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores it as the remote certificate's
        /// data.
        /// </summary>
        public void SetRemoteKeyContentFromText(string text) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the remote certificate's store password, the field SetRemoteKeyFormat writes.
        /// </summary>
        public string GetRemoteKeyFormat() {
            # region Method code

            return client.GetRemoteCertificate().GetStorePassword();

            # endregion
        }

        public void SetRemoteKeyFormat(string value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public int GetRemoteKeyType() {
            # region Method code

            return client.GetRemoteCertificate().GetStoreType();

            # endregion
        }

        /// <summary>
        /// Same code table as the two other slots; for example 99 gives AUTO and 23 ends as
        /// CryptoException.
        /// </summary>
        public string GetRemoteKeyTypeLabel() {
            # region Method code

            try
            {
                int type = GetRemoteKeyType();
                switch (type)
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
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public void SetRemoteKeyType(int value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Inverse table for the remote slot; input is upper-cased, so "machine" sets 1. Null and
        /// unlisted labels end as CryptoException.
        /// </summary>
        public void SetRemoteKeyTypeLabel(string value) {
            # region Method code

            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (value.ToUpper())
                {
                    case "USER":
                        SetRemoteKeyType(0);
                        break;
                    case "MACHINE":
                        SetRemoteKeyType(1);
                        break;
                    case "PFXFILE":
                        SetRemoteKeyType(2);
                        break;
                    case "PFXBLOB":
                        SetRemoteKeyType(3);
                        break;
                    case "JKSFILE":
                        SetRemoteKeyType(4);
                        break;
                    case "JKSBLOB":
                        SetRemoteKeyType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetRemoteKeyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetRemoteKeyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetRemoteKeyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetRemoteKeyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetRemoteKeyType(10);
                        break;
                    case "P7BFILE":
                        SetRemoteKeyType(11);
                        break;
                    case "P7BBLOB":
                        SetRemoteKeyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetRemoteKeyType(13);
                        break;
                    case "PPKFILE":
                        SetRemoteKeyType(14);
                        break;
                    case "PPKBLOB":
                        SetRemoteKeyType(15);
                        break;
                    case "XMLFILE":
                        SetRemoteKeyType(16);
                        break;
                    case "XMLBLOB":
                        SetRemoteKeyType(17);
                        break;
                    case "JWKFILE":
                        SetRemoteKeyType(18);
                        break;
                    case "JWKBLOB":
                        SetRemoteKeyType(19);
                        break;
                    case "SECURITY_KEY":
                        SetRemoteKeyType(20);
                        break;
                    case "BCFKSFILE":
                        SetRemoteKeyType(21);
                        break;
                    case "BCFKSBLOB":
                        SetRemoteKeyType(22);
                        break;
                    case "AUTO":
                        SetRemoteKeyType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns subject name text, while SetRemoteKeyTypeName writes the key alias.
        /// </summary>
        public string GetRemoteKeyTypeName() {
            # region Method code

            return client.GetRemoteCertificate().GetSubjectNameText();

            # endregion
        }

        public void SetRemoteKeyTypeName(string value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public string GetRemoteKeyComment() {
            # region Method code

            return client.GetRemoteCertificate().GetSubjectAltNames();

            # endregion
        }

        public string GetRemoteKeyDescription() {
            # region Method code

            return client.GetRemoteCertificate().GetSubjectKeyHash();

            # endregion
        }

        public string GetRemoteKeyUsage() {
            # region Method code

            return client.GetRemoteCertificate().GetSubjectText();

            # endregion
        }

        public string GetRemoteKeyAlgorithm() {
            # region Method code

            return client.GetRemoteCertificate().GetIssuerHash();

            # endregion
        }

        public string GetRemoteKeyCurve() {
            # region Method code

            return client.GetRemoteCertificate().GetKeyUsageName();

            # endregion
        }

        public void SetRemoteKeyComment(string value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Returns the remote certificate's key usage flags; SetRemoteKeyKeySize writes them as
        /// given.
        /// </summary>
        public int GetRemoteKeyKeySize() {
            # region Method code

            return client.GetRemoteCertificate().GetKeyUsageFlags();

            # endregion
        }

        public void SetRemoteKeyKeySize(int value) {
            # region Method code

            try
            {
                client.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public string GetRemoteKeyHash() {
            # region Method code

            return client.GetRemoteCertificate().GetSignatureAlgorithm();

            # endregion
        }

        /// <summary>
        /// Returns the client's timeout in seconds, 60 after construction unless SetTimeout changed
        /// it.
        /// </summary>
        public int GetConnectionState() {
            # region Method code

            return client.GetTimeoutSeconds();

            # endregion
        }

        /// <summary>
        /// Writes the client's timeout in seconds; no range check happens in this method.
        /// </summary>
        public void SetTimeout(int value) {
            # region Method code

            try
            {
                client.SetTimeoutSeconds(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Reads the client's IsWindowsPlatform value as the version code, while SetVersion writes
        /// through the client's SetVersion.
        /// </summary>
        public int GetVersion() {
            # region Method code

            return client.IsWindowsPlatform();

            # endregion
        }

        /// <summary>
        /// Only 1 and 2 have labels, VERSION_1 and VERSION_2; any other code, 0 included, throws
        /// PgpException inside the try and reaches the caller as CryptoException.
        /// </summary>
        public string GetVersionLabel() {
            # region Method code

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
                        throw new PgpException("The Enum value '" + version.ToString() + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        public void SetVersion(int value) {
            # region Method code

            try
            {
                client.SetVersion(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Upper-cases the input, so "version_2" sets 2; null and unlisted labels end as
        /// CryptoException.
        /// </summary>
        public void SetVersionLabel(string value) {
            # region Method code

            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (value.ToUpper())
                {
                    case "VERSION_1":
                        SetVersion(1);
                        break;
                    case "VERSION_2":
                        SetVersion(2);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Resolves ApplyConfig against the SecurityProvider type and returns its string result.
        /// Only PgpException is wrapped; a failed cast throws InvalidCastException, which passes
        /// through unchanged.
        /// </summary>
        public string GetPropertyValue(string config) {
            # region Method code

            try
            {
                return ((SecurityProvider)client).ApplyConfig(config);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Host and port are passed straight to client.Connect rather than read from the values set
        /// by SetUserAgent and SetMaxPacketSize.
        /// </summary>
        public void SetOption(string host, int port) {
            # region Method code

            try
            {
                client.Connect(host, port);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Calls the client's Disconnect; a PgpException comes back as CryptoException.
        /// </summary>
        public void ResetSession() {
            # region Method code

            try
            {
                client.Disconnect();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Calls the client's PauseBriefly; a PgpException comes back as CryptoException.
        /// </summary>
        public void Disconnect() {
            # region Method code

            try
            {
                client.PauseBriefly();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Calls the client's Interrupt; a PgpException comes back as CryptoException.
        /// </summary>
        public void Flush() {
            # region Method code

            try
            {
                client.Interrupt();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Calls the client's CleanSession; a PgpException comes back as CryptoException.
        /// </summary>
        public void Close() {
            # region Method code

            try
            {
                client.CleanSession();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Calls the client's IsLegacyPlatformSecurity and discards its result, so only a
        /// PgpException from it, wrapped as CryptoException, reaches the caller.
        /// </summary>
        public void Connect() {
            # region Method code

            try
            {
                client.IsLegacyPlatformSecurity();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Casts the stream to ByteStream2 before handing it to the client as input. A stream of
        /// any other type throws InvalidCastException, which the PgpException catch does not wrap;
        /// a null stream passes the cast as null.
        /// </summary>
        public void SendStream(Stream stream) {
            # region Method code

            try
            {
                client.AssignInputStream((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        /// <summary>
        /// Same cast rules as SendStream, with the stream assigned as the client's output.
        /// </summary>
        public void ReceiveStream(Stream stream) {
            # region Method code

            try
            {
                client.AssignOutputStream((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }

            # endregion
        }

        # region Event forwarding

        /// <summary>
        /// Each forwarding method reads the current listener and passes its arguments on unchanged,
        /// or does nothing when none is set. They are virtual, so a subclass can intercept a call
        /// before or instead of forwarding it.
        /// </summary>
        public virtual void WriteQueueFlag(bool value) {
            # region Method code

            if (listener != null)
            {
                listener.OnBoolValue(value);
            }

            # endregion
        }

        /// <summary>
        /// The array is forwarded as the same instance, so the listener and the caller share it.
        /// </summary>
        public virtual void WriteQueueFlags(bool[] values) {
            # region Method code

            if (listener != null)
            {
                listener.OnBoolArray(values);
            }

            # endregion
        }

        /// <summary>
        /// WriteQueueCode, WriteQueueText and WriteQueueLabel share the (int, string) shape but go
        /// to OnIndexedString, OnIndexedValue and OnIndexedLabel respectively; keep that pairing
        /// when editing.
        /// </summary>
        public virtual void WriteQueueCode(int code, string text) {
            # region Method code

            if (listener != null)
            {
                listener.OnIndexedString(code, text);
            }

            # endregion
        }

        /// <summary>
        /// Forwards name, index and value in the same order to OnNamedIndexedString.
        /// </summary>
        public virtual void WriteQueueEntry(string name, int index, string value) {
            # region Method code

            if (listener != null)
            {
                listener.OnNamedIndexedString(name, index, value);
            }

            # endregion
        }

        /// <summary>
        /// Goes to OnIndexedValue, not OnIndexedString, despite the matching parameter list.
        /// </summary>
        public virtual void WriteQueueText(int code, string text) {
            # region Method code

            if (listener != null)
            {
                listener.OnIndexedValue(code, text);
            }

            # endregion
        }

        /// <summary>
        /// Forwards a reset with no arguments to OnReset.
        /// </summary>
        public virtual void ResetQueue() {
            # region Method code

            if (listener != null)
            {
                listener.OnReset();
            }

            # endregion
        }

        /// <summary>
        /// Goes to OnIndexedLabel with code and text unchanged.
        /// </summary>
        public virtual void WriteQueueLabel(int code, string text) {
            # region Method code

            if (listener != null)
            {
                listener.OnIndexedLabel(code, text);
            }

            # endregion
        }

        /// <summary>
        /// Forwards the code and both strings in order to OnIndexedPair.
        /// </summary>
        public virtual void WriteQueuePair(int code, string first, string second) {
            # region Method code

            if (listener != null)
            {
                listener.OnIndexedPair(code, first, second);
            }

            # endregion
        }

        /// <summary>
        /// All five arguments go to OnBlobWithFlags in order; the byte and bool arrays are passed
        /// as the caller's instances, not copies.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags) {
            # region Method code

            if (listener != null)
            {
                listener.OnBlobWithFlags(data, first, second, third, flags);
            }

            # endregion
        }

        /// <summary>
        /// Forwards the message text to OnText.
        /// </summary>
        public virtual void ForwardMessage(string message) {
            # region Method code

            if (listener != null)
            {
                listener.OnText(message);
            }

            # endregion
        }

        /// <summary>
        /// Signals completion to the listener through OnComplete, with no arguments.
        /// </summary>
        public virtual void FlushQueue() {
            # region Method code

            if (listener != null)
            {
                listener.OnComplete();
            }

            # endregion
        }

        /// <summary>
        /// Forwards a 64-bit position and the data array to OnLongBlob; the array is the caller's
        /// instance.
        /// </summary>
        public virtual void WriteQueueBuffer(long position, byte[] data) {
            # region Method code

            if (listener != null)
            {
                listener.OnLongBlob(position, data);
            }

            # endregion
        }

        # endregion
    }
}
