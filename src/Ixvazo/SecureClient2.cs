/*
 * Wraps one MqttClient behind a flat set of get, set and action methods, and passes the client's
 * events on to a replaceable IBlockWriter3 handler. Each setter and action that calls the client
 * does so inside a try block that catches PgpException and rethrows it wrapped in CryptoException,
 * while most getters call straight through with no wrapping. Integer codes for proxy type, key
 * store type and protocol version are turned into upper-case names and back by paired switch
 * methods. The Key, ServerKey and ClientKey groups reach certificate objects through
 * GetTrustedCertificate, GetServerCertificate and GetRemoteCertificate, and only the first two
 * groups have loaders that replace that object. The client is created in the constructor and
 * released and set to null by Dispose.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Because the event relays near the end are public virtual, a subclass can override one to
    /// intercept an event before or instead of the handler. Every other member forwards to the
    /// single client field and keeps no state of its own beyond the handler.
    /// </summary>
    internal class SecureClient2 : INetworkSender, IBaseWriter2, IDisposable
    {
        public const int ModeOff = 0;
        public const int ModeOn = 1;
        /// <summary>
        /// Owned by this instance: created in the constructor, disposed and set to null in Dispose.
        /// Every member other than Dispose, SetEventHandler and the event relays dereferences it
        /// with no null check of its own.
        /// </summary>
        private MqttClient client;
        /// <summary>
        /// May be null. Each event relay tests it before calling, so while it is null, events
        /// reaching the relays are dropped without any error.
        /// </summary>
        private IBlockWriter3 handler;
        /// <summary>
        /// Chains to the one-argument constructor with a null handler, which in turn passes a null
        /// owner, so the client receives this instance as its owner.
        /// </summary>
        public SecureClient2()
            : this(null)
        {
        }
        /// <summary>
        /// Takes a handler but no owner. The null owner is replaced by this instance in the
        /// three-argument constructor.
        /// </summary>
        public SecureClient2(IBlockWriter3 handler)
            : this(handler, null)
        {
        }
        /// <summary>
        /// The only constructor that does work; the other two reach it through chaining.
        /// </summary>
        public SecureClient2(IBlockWriter3 handler, object owner)
        {
            // The handler is stored before the client is built, so it is already in place if
            // anything calls the relays during client setup.
            this.handler = handler;
            // The client is assigned before the three setup calls. A PgpException from any step is
            // caught and discarded, so construction always completes. If MqttClient's own
            // constructor throws, client stays null; if a setup call throws, client is kept and
            // the remaining setup calls are skipped.
            try
            {
                // The client receives this instance as its first argument. Its second argument is
                // owner when one was given and otherwise this instance again.
                this.client = new MqttClient(this, owner ?? this);
                // Starts the local port at 0. GetTimeout reads this same value back, so a fresh
                // instance reports 0 there until SetTimeout changes it.
                this.client.SetLocalPort(0);
                // GetLastError reads this server URI value back until SetLastError replaces it.
                this.client.SetServerUri("");
                // The value 60 written here is what GetMaxPacketSize returns on a fresh instance,
                // since that getter reads GetTimeoutSeconds.
                this.client.SetTimeoutSeconds(60);
            }
            catch (PgpException)
            {
            }
        }
        public void Dispose()
        {
            // The null check makes Dispose repeatable: a second call finds client already null and
            // does nothing, with no exception.
            if (this.client != null)
            {
                this.client.Dispose();
                // Clearing the field after disposal stops a later Dispose from disposing the same
                // client twice.
                this.client = null;
            }
        }
        public void SetEventHandler(IBlockWriter3 value)
        {
            // No null check: passing null detaches the handler, after which every relay silently
            // drops its event.
            this.handler = value;
        }
        /// <summary>
        /// This returns the client's CleanSession value, and SetAutoRtorlelix writes that same
        /// flag. The two members therefore always read and write one setting.
        /// </summary>
        public bool IsConnected()
        {
            return this.client.CleanSession();
        }
        public void SetAutoRtorlelix(bool value)
        {
            try
            {
                // The flag written here is the one IsConnected reads back. A PgpException from the
                // client becomes a CryptoException built from the caught exception.
                this.client.SetCleanSession(value);
            }
            catch (PgpException ex)
            {
                // Only PgpException is caught; any other exception type from the client passes
                // through this method unchanged. The same holds for every try block in this class.
                throw new CryptoException(ex);
            }
        }
        public string GetHostName()
        {
            // Returns the client id, the same value SetHostName writes. Like most getters here it
            // has no try block, so a PgpException from the client reaches the caller unwrapped.
            return this.client.GetClientId();
        }
        public void SetHostName(string value)
        {
            try
            {
                // Writes the client id; GetHostName reads it back.
                this.client.SetClientId(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsSecureMode()
        {
            // Reads the client's IsConnected state. The matching setter writes through
            // SetConnectionOpen, so the pair forms one read/write setting.
            return this.client.IsConnected();
        }
        public void SetSecureMode(bool value)
        {
            try
            {
                // Passing true or false goes straight to SetConnectionOpen; this class keeps no
                // copy of the flag.
                this.client.SetConnectionOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ClearProxy()
        {
            try
            {
                // Removes the proxy settings object from the client. Every proxy getter and setter
                // below calls a member on whatever GetProxySettings then returns, with no null
                // check here.
                this.client.SetProxySettings(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void UseDefaultProxy()
        {
            try
            {
                // Installs a fresh FirewallSettings, replacing the whole settings object. Host,
                // user, password, port, type and auto-detect values set on the previous object no
                // longer reach the client; set them again after this call.
                this.client.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsProxyEnabled()
        {
            // Returns the auto-detect flag of the current proxy settings object; SetProxyEnabled
            // writes the same flag.
            return this.client.GetProxySettings().IsAutoDetect();
        }
        public void SetProxyEnabled(bool value)
        {
            try
            {
                // The settings object is fetched again on each call, so this always changes the
                // object installed most recently by UseDefaultProxy.
                this.client.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetProxyType()
        {
            // Returns the raw firewall type code. GetProxyTypeName maps it to a name and rejects
            // codes it does not know.
            return this.client.GetProxySettings().GetFirewallType();
        }
        public string GetProxyTypeName()
        {
            try
            {
                // Reads through GetProxyType rather than the client directly, so both getters
                // always agree on the code.
                int type = this.GetProxyType();
                // Known codes: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A. Codes 4 to 9, and
                // any other code, fall to the default case.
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
                        // Thrown inside the try block, so the caller sees it as a CryptoException.
                        // For example, a stored code of 4 gives a CryptoException whose inner
                        // PgpException message names '4'.
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetProxyType(int value)
        {
            try
            {
                // No range check happens here: any integer reaches SetFirewallType. A code outside
                // the five mapped ones can be stored, and GetProxyTypeName will then throw when it
                // reads it.
                this.client.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetProxyTypeName(string value)
        {
            try
            {
                // The null test comes before ToUpper because ToUpper on null throws
                // NullReferenceException, which the catch below would not turn into a
                // CryptoException.
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Matching is case-insensitive through ToUpper: "socks4a" becomes "SOCKS4A" and
                // stores code 10, the same code GetProxyTypeName turns back into "SOCKS4A".
                switch (value.ToUpper())
                {
                    case "NONE":
                        // Each case goes through SetProxyType, so the name-based and code-based
                        // setters store through the same client call.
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
                        // The message carries the caller's string as given, not the upper-cased
                        // form used for matching.
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetProxyUser()
        {
            // Returns the proxy settings' host value; SetProxyUser writes that same host field, so
            // the pair round-trips one value.
            return this.client.GetProxySettings().GetHost();
        }
        public void SetProxyUser(string value)
        {
            try
            {
                // Writes the settings' host field, the field GetProxyUser reads.
                this.client.GetProxySettings().SetHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetProxyPassword()
        {
            // Returns the proxy settings' password; SetProxyPassword writes the same field.
            return this.client.GetProxySettings().GetPassword();
        }
        public void SetProxyPassword(string value)
        {
            try
            {
                this.client.GetProxySettings().SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetProxyPort()
        {
            // Returns the settings' port as stored; SetProxyPort passes any integer through with
            // no range check here.
            return this.client.GetProxySettings().GetPort();
        }
        public void SetProxyPort(int value)
        {
            try
            {
                this.client.GetProxySettings().SetPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetProxyHost()
        {
            // Returns the settings' user value; SetProxyHost writes that user field, so this
            // getter and that setter pair with each other.
            return this.client.GetProxySettings().GetUser();
        }
        public void SetProxyHost(string value)
        {
            try
            {
                // Writes the settings' user field, which GetProxyHost reads back.
                this.client.GetProxySettings().SetUser(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The Certificate* accessors read the client's IncomingMessages list, and the Chain*
        /// accessors read GetOutgoingMessages. Each call fetches the list again, so a count taken
        /// earlier may no longer match if the list changes between calls.
        /// </summary>
        public int GetCertificateCount()
        {
            // Valid indexes for the Certificate* getters run from 0 to this count minus 1; with a
            // count of 3, indexes 0, 1 and 2 are usable. A count of 0 leaves no valid index.
            return this.client.IncomingMessages().Count;
        }
        public string GetCertificateSubject(int index)
        {
            // Each indexed Certificate* getter fetches the incoming list, indexes it, casts the
            // element to PublishPacket and calls one member. This one returns the packet's content
            // type.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetContentType();
        }
        public string GetCertificateIssuer(int index)
        {
            // Returns the packet's correlation data as a string.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetCorrelationData();
        }
        public bool IsCertificateTrusted(int index)
        {
            // Returns the packet's duplicate flag as reported by HasDuplicateFlag.
            return ((PublishPacket)this.client.IncomingMessages()[index]).HasDuplicateFlag();
        }
        public byte[] GetCertificateData(int index)
        {
            // Returns ExtractPayload's array with no Clone here, unlike the key loaders, which
            // copy the arrays they receive.
            return ((PublishPacket)this.client.IncomingMessages()[index]).ExtractPayload();
        }
        /// <summary>
        /// The payload bytes are decoded using the client's current encoding name, the base
        /// transport's text encoding (SetHostName stores the client id, not the encoding).
        /// </summary>
        public string GetCertificateText(int index)
        {
            try
            {
                // Same payload as GetCertificateData, turned into text. This is one of the few
                // indexed getters wrapped in a try block, so a PgpException from decoding arrives
                // as a CryptoException.
                return TextEncoder.GetString(((PublishPacket)this.client.IncomingMessages()[index]).ExtractPayload(), this.client.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetCertificateVersion(int index)
        {
            // Returns the integer that SeekPastHeader gives for this packet.
            return ((PublishPacket)this.client.IncomingMessages()[index]).SeekPastHeader();
        }
        public int GetCertificateKeySize(int index)
        {
            // The cast to MqttPacket makes the call bind to the base type's GetPacketId. If
            // PublishPacket hides that method with its own, this and GetCertificateKeyType can
            // return different numbers; if it overrides a virtual one, both return the same
            // number.
            return ((MqttPacket)(PublishPacket)this.client.IncomingMessages()[index]).GetPacketId();
        }
        public int GetCertificateKeyType(int index)
        {
            // Calls GetPacketId through the PublishPacket type, the counterpart of the base-typed
            // call in GetCertificateKeySize.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetPacketId();
        }
        public int GetCertificateHashAlgorithm(int index)
        {
            // The base cast is needed here: the MqttPacket member returns an int, while
            // PublishPacket's GetQualityOfService returns a string, as GetCertificateFingerprint
            // shows, so PublishPacket's version hides the base one.
            return ((MqttPacket)(PublishPacket)this.client.IncomingMessages()[index]).GetQualityOfService();
        }
        public string GetCertificateAlgorithm(int index)
        {
            // PublishPacket's IsDuplicate returns a string, and that string is passed on as it is.
            return ((PublishPacket)this.client.IncomingMessages()[index]).IsDuplicate();
        }
        public bool IsCertificateSelfSigned(int index)
        {
            // Returns the packet's retain flag.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetRetain();
        }
        public int GetCertificateStatus(int index)
        {
            // Returns the packet's state code as an integer.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetStateCode();
        }
        public string GetCertificateSerialNumber(int index)
        {
            // Returns the packet's subscription ids as one string.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetSubscriptionIds();
        }
        public string GetCertificateFingerprint(int index)
        {
            // Calls the string-returning GetQualityOfService declared on PublishPacket, not the
            // int version that GetCertificateHashAlgorithm reaches through MqttPacket.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetQualityOfService();
        }
        public int GetCertificateExtensionCount(int index)
        {
            // PublishPacket's GetPacketTypeName returns an int here, and it is passed back
            // unchanged.
            return ((PublishPacket)this.client.IncomingMessages()[index]).GetPacketTypeName();
        }
        public int GetBufferSize()
        {
            // Returns the client's keep-alive interval; SetBufferSize writes the same value.
            return this.client.GetKeepAliveInterval();
        }
        public void SetBufferSize(int value)
        {
            try
            {
                // Any integer is forwarded; range rules, if any, belong to the client, and a
                // PgpException from it is wrapped.
                this.client.SetKeepAliveInterval(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetDefaultDirectory()
        {
            // Returns the client's Address value, which SetDefaultDirectory writes.
            return this.client.Address();
        }
        public void SetDefaultDirectory(string value)
        {
            try
            {
                this.client.SetAddress(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetTimeout()
        {
            // Returns the client's local port, 0 on a fresh instance because the constructor sets
            // it.
            return this.client.GetLocalPort();
        }
        public void SetTimeout(int value)
        {
            try
            {
                // Overwrites the local port that the constructor set to 0.
                this.client.SetLocalPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetChainCount()
        {
            // Counts GetOutgoingMessages, a different list from the one behind
            // GetCertificateCount, so Chain* indexes run from 0 to this count minus 1 and never
            // refer to incoming packets.
            return this.client.GetOutgoingMessages().Count;
        }
        public string GetChainSubject(int index)
        {
            // The Chain* getters repeat the Certificate* getters member for member, but on the
            // outgoing list. This one returns the packet's content type.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetContentType();
        }
        public string GetChainIssuer(int index)
        {
            // Returns the outgoing packet's correlation data.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetCorrelationData();
        }
        public bool IsChainTrusted(int index)
        {
            // Returns the outgoing packet's duplicate flag.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).HasDuplicateFlag();
        }
        public byte[] GetChainData(int index)
        {
            // Returns the outgoing payload array without a Clone.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).ExtractPayload();
        }
        public string GetChainText(int index)
        {
            try
            {
                // Decodes the outgoing payload with the client's current encoding name; a
                // PgpException from decoding becomes a CryptoException.
                return TextEncoder.GetString(((PublishPacket)this.client.GetOutgoingMessages()[index]).ExtractPayload(), this.client.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetChainVersion(int index)
        {
            // Returns SeekPastHeader's integer for the outgoing packet.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).SeekPastHeader();
        }
        /// <summary>
        /// Same base-versus-derived distinction as GetCertificateKeySize, applied here to the
        /// GetOutgoingMessages list.
        /// </summary>
        public int GetChainKeySize(int index)
        {
            return ((MqttPacket)(PublishPacket)this.client.GetOutgoingMessages()[index]).GetPacketId();
        }
        public int GetChainKeyType(int index)
        {
            // Reaches GetPacketId through PublishPacket, the counterpart to the base-typed call in
            // GetChainKeySize.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetPacketId();
        }
        public int GetChainHashAlgorithm(int index)
        {
            // Reaches the int GetQualityOfService on MqttPacket; GetChainFingerprint reaches
            // PublishPacket's string version instead.
            return ((MqttPacket)(PublishPacket)this.client.GetOutgoingMessages()[index]).GetQualityOfService();
        }
        public string GetChainAlgorithm(int index)
        {
            // Passes on the string returned by PublishPacket's IsDuplicate.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).IsDuplicate();
        }
        public bool IsChainSelfSigned(int index)
        {
            // Returns the outgoing packet's retain flag.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetRetain();
        }
        public int GetChainStatus(int index)
        {
            // Returns the outgoing packet's state code.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetStateCode();
        }
        public string GetChainSerialNumber(int index)
        {
            // Returns the outgoing packet's subscription ids string.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetSubscriptionIds();
        }
        public string GetChainFingerprint(int index)
        {
            // Returns PublishPacket's string quality-of-service value for the outgoing packet.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetQualityOfService();
        }
        public int GetChainExtensionCount(int index)
        {
            // Returns the int from PublishPacket's GetPacketTypeName for the outgoing packet.
            return ((PublishPacket)this.client.GetOutgoingMessages()[index]).GetPacketTypeName();
        }
        public string GetLocalName()
        {
            // Returns the client's password value, the same one SetLocalName writes.
            return this.client.GetPassword();
        }
        public void SetLocalName(string value)
        {
            try
            {
                // Stores the given string as the client password; null goes to the client as it
                // is.
                this.client.SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public bool IsLocalBound()
        {
            // Read-only: reports IsSecurelyConnected, and nothing in this class sets it.
            return this.client.IsSecurelyConnected();
        }
        public string GetLastError()
        {
            // Returns the client's server URI, the value the constructor set and SetLastError
            // replaces.
            return this.client.GetServerUri();
        }
        public void SetLastError(string value)
        {
            try
            {
                // Replaces the server URI set during construction.
                this.client.SetServerUri(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetErrorCode()
        {
            // Returns the client's remote port; SetErrorCode writes it.
            return this.client.GetRemotePort();
        }
        public void SetErrorCode(int value)
        {
            try
            {
                // Any integer is forwarded as the remote port with no check here.
                this.client.SetRemotePort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Every key store loader replaces the whole store object through SetTrustedCertificate.
        /// Null removes it, and a parameterless CertificateManager2 installs an empty store. The
        /// Key* accessors below then act on whatever GetTrustedCertificate() returns.
        /// </summary>
        public void ClearKeyStore()
        {
            try
            {
                // After this call, the Key* members call methods on whatever GetTrustedCertificate
                // returns, with no null check in this class.
                this.client.SetTrustedCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void UseEmptyKeyStore()
        {
            try
            {
                // A new store built with no arguments replaces the previous one, so fields set on
                // the old store through the Key* setters are not carried over.
                this.client.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreFromFile(string value)
        {
            try
            {
                // In every loader the new CertificateManager2 is built before
                // SetTrustedCertificate runs. If building it throws PgpException, the previous
                // store stays installed and the caller receives a CryptoException.
                this.client.SetTrustedCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreFromBytes(byte[] value)
        {
            try
            {
                // Cloning means later changes the caller makes to its own array do not reach the
                // new store; a null array is passed on as null and not cloned.
                this.client.SetTrustedCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreEntry(int storeType, string store, string password, string subject)
        {
            try
            {
                // storeType takes the codes listed in GetKeyStoreTypeName, for example 2 for
                // PFXFILE or 99 for AUTO; this method does not check the code itself.
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreEntryWithKey(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                // Same as LoadKeyStoreEntry with one more string argument passed through to the
                // CertificateManager2 constructor.
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreEntryFromBytes(int storeType, string store, string password, byte[] data)
        {
            try
            {
                // Only the trailing byte array is cloned; the store argument here is a string and
                // is passed as given.
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreBytesWithPassword(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // The store bytes are cloned before the constructor sees them; password and
                // subject are passed as given.
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreBytesWithKey(int storeType, byte[] store, string password, string subject, string extra)
        {
            try
            {
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadKeyStoreBytesBoth(int storeType, byte[] store, string password, byte[] data)
        {
            try
            {
                // Both byte arrays are copied, each only when it is non-null, so either one may be
                // null.
                this.client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Key* getters and setters go through GetTrustedCertificate() each time, so they always
        /// reach the store installed most recently by a loader.
        /// </summary>
        public string GetKeyText()
        {
            // Returns the store's NotAfter text.
            return this.client.GetTrustedCertificate().GetNotAfter();
        }
        public byte[] GetKeyData()
        {
            // Returns GetPublicBytes' array with no copy made here.
            return this.client.GetTrustedCertificate().GetPublicBytes();
        }
        public void SetKeyData(byte[] value)
        {
            try
            {
                // The array is cloned before storing, so the caller may reuse its buffer
                // afterwards.
                this.client.GetTrustedCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyBytesRange(byte[] data, int offset, int length)
        {
            try
            {
                // Hands data, offset and length to StringHelper.CopyRange and stores the array it
                // returns; offset and length are not checked in this method.
                this.client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// The string form converts text to bytes with StringHelper.GetLatin1Bytes before storing,
        /// so the stored bytes depend on that conversion, not on this class's encoding setting.
        /// </summary>
        public void SetKeyFromString(string value)
        {
            try
            {
                // StringHelper.GetBytes(value) produces the bytes passed to SetKeyData; null and
                // character handling depend on that helper.
                this.client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetKeyFormat()
        {
            // Returns the store's NotBefore text.
            return this.client.GetTrustedCertificate().GetNotBefore();
        }
        public string GetKeyAlgorithm()
        {
            // Returns the store's extended key usage text, which SetKeyPassword writes.
            return this.client.GetTrustedCertificate().GetExtKeyUsage();
        }
        public void SetKeyPassword(string value)
        {
            try
            {
                // Writes the extended key usage field that GetKeyAlgorithm reads back.
                this.client.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetKeyComment()
        {
            // Returns the store's MD5 fingerprint text.
            return this.client.GetTrustedCertificate().GetMd5Fingerprint();
        }
        public string GetKeyFingerprint()
        {
            // Returns the store's common name.
            return this.client.GetTrustedCertificate().GetCommonName();
        }
        public string GetKeySubject()
        {
            // Returns the store's private key export text.
            return this.client.GetTrustedCertificate().GetPrivateKeyExport();
        }
        public bool IsKeyPrivate()
        {
            // True when the store reports holding a private key.
            return this.client.GetTrustedCertificate().HasPrivateKey();
        }
        public string GetKeyUsage()
        {
            // Returns the store's private key information text.
            return this.client.GetTrustedCertificate().GetPrivateKeyInfo();
        }
        public string GetKeyIdentifier()
        {
            // Returns the store's private key export in its XML form.
            return this.client.GetTrustedCertificate().GetPrivateKeyExportXml();
        }
        public string GetKeyPath()
        {
            // Returns the store's key algorithm name.
            return this.client.GetTrustedCertificate().GetKeyAlgorithmName();
        }
        public void SetKeyAlias(string value)
        {
            try
            {
                // Writes through SetStorePasswordIfOpen, the conditional form of the setter behind
                // SetKeyName; GetKeyName reads the store password back.
                this.client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetKeyLength()
        {
            // Returns the store's version number.
            return this.client.GetTrustedCertificate().GetVersion();
        }
        public string GetKeyEncoding()
        {
            // Returns the store's serial number text.
            return this.client.GetTrustedCertificate().GetSerialNumber();
        }
        public string GetKeyHint()
        {
            // Returns the store's signature text.
            return this.client.GetTrustedCertificate().GetSignature();
        }
        public byte[] GetKeyBlob()
        {
            // Returns the certificate data array without copying it; the three SetKeyBlob variants
            // write this field.
            return this.client.GetTrustedCertificate().GetCertData();
        }
        public void SetKeyBlob(byte[] value)
        {
            try
            {
                // The clone keeps the stored certificate data apart from the caller's array.
                this.client.GetTrustedCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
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
                // Stores the slice produced by StringHelper.CopyRange as certificate data; offset
                // and length go unchecked here.
                this.client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyBlobFromString(string value)
        {
            try
            {
                // Converts the string with StringHelper.GetBytes and stores the result as
                // certificate data, as SetKeyFromString does for key data.
                this.client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetKeyName()
        {
            // Returns the store password, which SetKeyName writes directly and SetKeyAlias writes
            // through the conditional setter.
            return this.client.GetTrustedCertificate().GetStorePassword();
        }
        public void SetKeyName(string value)
        {
            try
            {
                // Unconditional counterpart of SetKeyAlias.
                this.client.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetKeyStoreType()
        {
            // Returns the raw store type code; GetKeyStoreTypeName turns it into a name.
            return this.client.GetTrustedCertificate().GetStoreType();
        }
        public string GetKeyStoreTypeName()
        {
            try
            {
                int type = this.GetKeyStoreType();
                // Codes 0 to 22 each map to one name, and 99 maps to AUTO. Any other code, for
                // example 23 or 50, reaches the default case and surfaces as a CryptoException.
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
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyStoreType(int value)
        {
            try
            {
                // Stores any integer; a code outside 0 to 22 and 99 is accepted here and only
                // rejected later by GetKeyStoreTypeName.
                this.client.GetTrustedCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetKeyStoreTypeName(string value)
        {
            try
            {
                // Checked before ToUpper so that null yields a wrapped PgpException and not a
                // NullReferenceException.
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive: "pfxblob" upper-cases to "PFXBLOB" and stores code 3, which
                // GetKeyStoreTypeName maps back to "PFXBLOB".
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetKeyStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetKeyStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetKeyStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetKeyStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetKeyStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetKeyStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetKeyStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetKeyStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetKeyStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetKeyStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetKeyStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetKeyStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetKeyStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetKeyStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetKeyStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetKeyStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetKeyStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetKeyStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetKeyStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetKeyStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetKeyStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetKeyStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetKeyStoreType(22);
                        break;
                    case "AUTO":
                        this.SetKeyStoreType(99);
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
        public string GetKeyStoreFileName()
        {
            // Returns the store's subject name text; SetKeyStoreFileName writes a different field,
            // the key alias.
            return this.client.GetTrustedCertificate().GetSubjectNameText();
        }
        public void SetKeyStoreFileName(string value)
        {
            try
            {
                // Writes the key alias; no getter in this class reads the alias back.
                this.client.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetKeyStorePath()
        {
            // Returns the store's subject alternative names.
            return this.client.GetTrustedCertificate().GetSubjectAltNames();
        }
        public string GetKeyStoreOwner()
        {
            // Returns the store's subject key hash.
            return this.client.GetTrustedCertificate().GetSubjectKeyHash();
        }
        public string GetKeyStoreCommonName()
        {
            // Returns the store's subject text.
            return this.client.GetTrustedCertificate().GetSubjectText();
        }
        public string GetKeyStoreIssuer()
        {
            // Returns the store's issuer hash.
            return this.client.GetTrustedCertificate().GetIssuerHash();
        }
        public string GetKeyStoreSubject()
        {
            // Returns the key usage name, which SetKeyStoreSubject writes.
            return this.client.GetTrustedCertificate().GetKeyUsageName();
        }
        public void SetKeyStoreSubject(string value)
        {
            try
            {
                this.client.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetKeyStoreKeyLength()
        {
            // Returns the key usage flags integer, which SetKeyStoreKeyLength writes.
            return this.client.GetTrustedCertificate().GetKeyUsageFlags();
        }
        public void SetKeyStoreKeyLength(int value)
        {
            try
            {
                // Any integer is stored as the flags value; its bits are not checked here.
                this.client.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetKeyStoreHash()
        {
            // Returns the store's signature algorithm text.
            return this.client.GetTrustedCertificate().GetSignatureAlgorithm();
        }
        /// <summary>
        /// The server key store is kept separately from the key store set through
        /// SetTrustedCertificate. The loaders here mirror that group, writing through
        /// SetServerCertificate, and the ServerKey* accessors act on GetServerCertificate().
        /// </summary>
        public void ClearServerKey()
        {
            try
            {
                // The ServerKey* members below call methods on GetServerCertificate's result
                // without a null check, so after this call they depend on what the client returns.
                this.client.SetServerCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetEmptyServerKey()
        {
            try
            {
                // A new empty store replaces the previous server store; earlier ServerKey*
                // settings are not carried over.
                this.client.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyFromFile(string value)
        {
            try
            {
                // The new store is built first; if that throws PgpException, the server store in
                // place before the call stays installed.
                this.client.SetServerCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyFromBytes(byte[] value)
        {
            try
            {
                // Clones the bytes when non-null; null passes through as null.
                this.client.SetServerCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyEntry(int storeType, string store, string password, string subject)
        {
            try
            {
                // storeType uses the same codes as GetServerKeyStoreTypeName; no check happens
                // here.
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyEntryWithKey(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                // Five-argument form, forwarding the extra string to the store constructor.
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyEntryFromBytes(int storeType, string store, string password, byte[] data)
        {
            try
            {
                // Clones only the trailing byte array; the store argument is a string.
                this.client.SetServerCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyBytesWithPassword(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                // Clones the store bytes; password and subject go as given.
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyBytesWithKey(int storeType, byte[] store, string password, string subject, string extra)
        {
            try
            {
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void LoadServerKeyBytesBoth(int storeType, byte[] store, string password, byte[] data)
        {
            try
            {
                // Clones both arrays, each only when non-null.
                this.client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyText()
        {
            // Reads the server store's NotAfter text; each ServerKey accessor calls the same
            // CertificateManager2 member as its Key* counterpart.
            return this.client.GetServerCertificate().GetNotAfter();
        }
        public byte[] GetServerKeyData()
        {
            return this.client.GetServerCertificate().GetPublicBytes();
        }
        public void SetServerKeyData(byte[] value)
        {
            try
            {
                // Cloned before storing, as in SetKeyData.
                this.client.GetServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyDataRange(byte[] data, int offset, int length)
        {
            try
            {
                // Stores StringHelper.CopyRange's result; the range is not checked here.
                this.client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyFromString(string value)
        {
            try
            {
                // Converts with StringHelper.GetBytes before storing as key data.
                this.client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyFormat()
        {
            return this.client.GetServerCertificate().GetNotBefore();
        }
        public string GetServerKeyAlgorithm()
        {
            return this.client.GetServerCertificate().GetExtKeyUsage();
        }
        public void SetServerKeyPassword(string value)
        {
            try
            {
                // Writes the extended key usage field that GetServerKeyAlgorithm reads.
                this.client.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyComment()
        {
            return this.client.GetServerCertificate().GetMd5Fingerprint();
        }
        public string GetServerKeyFingerprint()
        {
            return this.client.GetServerCertificate().GetCommonName();
        }
        public string GetServerKeySubject()
        {
            return this.client.GetServerCertificate().GetPrivateKeyExport();
        }
        public bool IsServerKeyPrivate()
        {
            return this.client.GetServerCertificate().HasPrivateKey();
        }
        public string GetServerKeyUsage()
        {
            return this.client.GetServerCertificate().GetPrivateKeyInfo();
        }
        public string GetServerKeyIdentifier()
        {
            return this.client.GetServerCertificate().GetPrivateKeyExportXml();
        }
        public string GetServerKeyPath()
        {
            return this.client.GetServerCertificate().GetKeyAlgorithmName();
        }
        public void SetServerKeyAlias(string value)
        {
            try
            {
                // Conditional store password setter; SetServerKeyName is the unconditional form.
                this.client.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetServerKeyLength()
        {
            return this.client.GetServerCertificate().GetVersion();
        }
        public string GetServerKeyEncoding()
        {
            return this.client.GetServerCertificate().GetSerialNumber();
        }
        public string GetServerKeyHint()
        {
            return this.client.GetServerCertificate().GetSignature();
        }
        public byte[] GetServerKeyBlob()
        {
            return this.client.GetServerCertificate().GetCertData();
        }
        public void SetServerKeyBlob(byte[] value)
        {
            try
            {
                // Cloned before storing as certificate data.
                this.client.GetServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyBlobRange(byte[] data, int offset, int length)
        {
            try
            {
                // Stores the CopyRange slice as certificate data.
                this.client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyBlobFromString(string value)
        {
            try
            {
                // Stores StringHelper.GetBytes output as certificate data.
                this.client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyName()
        {
            return this.client.GetServerCertificate().GetStorePassword();
        }
        public void SetServerKeyName(string value)
        {
            try
            {
                // Writes the server store password that GetServerKeyName reads.
                this.client.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetServerKeyStoreType()
        {
            return this.client.GetServerCertificate().GetStoreType();
        }
        public string GetServerKeyStoreTypeName()
        {
            try
            {
                int type = this.GetServerKeyStoreType();
                // Same table as GetKeyStoreTypeName: 0 to 22 and 99 map to names, and any other
                // code becomes a CryptoException.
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
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyStoreType(int value)
        {
            try
            {
                // No range check; any integer reaches the server store.
                this.client.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetServerKeyStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive match, for example "jwkfile" stores 18 and "auto" stores 99.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetServerKeyStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetServerKeyStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetServerKeyStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetServerKeyStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetServerKeyStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetServerKeyStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetServerKeyStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetServerKeyStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetServerKeyStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetServerKeyStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetServerKeyStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetServerKeyStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetServerKeyStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetServerKeyStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetServerKeyStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetServerKeyStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetServerKeyStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetServerKeyStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetServerKeyStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetServerKeyStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetServerKeyStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetServerKeyStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetServerKeyStoreType(22);
                        break;
                    case "AUTO":
                        this.SetServerKeyStoreType(99);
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
        public string GetServerKeyStoreFileName()
        {
            return this.client.GetServerCertificate().GetSubjectNameText();
        }
        public void SetServerKeyStoreFileName(string value)
        {
            try
            {
                // Writes the server store's key alias; GetServerKeyStoreFileName reads the subject
                // name text instead.
                this.client.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyStorePath()
        {
            return this.client.GetServerCertificate().GetSubjectAltNames();
        }
        public string GetServerKeyStoreOwner()
        {
            return this.client.GetServerCertificate().GetSubjectKeyHash();
        }
        public string GetServerKeyStoreCommonName()
        {
            return this.client.GetServerCertificate().GetSubjectText();
        }
        public string GetServerKeyStoreIssuer()
        {
            return this.client.GetServerCertificate().GetIssuerHash();
        }
        public string GetServerKeyStoreSubject()
        {
            return this.client.GetServerCertificate().GetKeyUsageName();
        }
        public void SetServerKeyStoreSubject(string value)
        {
            try
            {
                this.client.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetServerKeyStoreKeyLength()
        {
            return this.client.GetServerCertificate().GetKeyUsageFlags();
        }
        public void SetServerKeyStoreKeyLength(int value)
        {
            try
            {
                // Stores any integer as the server store's key usage flags.
                this.client.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerKeyStoreHash()
        {
            return this.client.GetServerCertificate().GetSignatureAlgorithm();
        }
        /// <summary>
        /// This reads IsConnectionModeSet, while the setter writes through
        /// SetConnectionModeEnabled. They are treated as one setting here.
        /// </summary>
        public bool IsServerKeyStoreEnabled()
        {
            // No try block, so a PgpException from the client comes back unwrapped.
            return this.client.IsConnectionModeSet();
        }
        public void SetServerKeyStoreEnabled(bool value)
        {
            try
            {
                // Writes the connection mode flag, wrapping any PgpException.
                this.client.SetConnectionModeEnabled(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// ClientKey* accessors act on the store returned by GetPeerCertificate(). No loader in
        /// this class replaces it; only its fields are set.
        /// </summary>
        public string GetClientKeyText()
        {
            // Each ClientKey member fetches GetRemoteCertificate again, so it acts on whatever
            // object the client returns at that moment.
            return this.client.GetRemoteCertificate().GetNotAfter();
        }
        public byte[] GetClientKeyData()
        {
            return this.client.GetRemoteCertificate().GetPublicBytes();
        }
        public void SetClientKeyData(byte[] value)
        {
            try
            {
                // The array is cloned before it reaches the remote certificate object.
                this.client.GetRemoteCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyDataRange(byte[] data, int offset, int length)
        {
            try
            {
                // Stores the CopyRange slice as key data, with no range check here.
                this.client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyFromString(string value)
        {
            try
            {
                // Converts with StringHelper.GetBytes and stores the result as key data.
                this.client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientKeyFormat()
        {
            return this.client.GetRemoteCertificate().GetNotBefore();
        }
        public string GetClientKeyAlgorithm()
        {
            return this.client.GetRemoteCertificate().GetExtKeyUsage();
        }
        public void SetClientKeyPassword(string value)
        {
            try
            {
                // Writes the extended key usage that GetClientKeyAlgorithm reads.
                this.client.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientKeyComment()
        {
            return this.client.GetRemoteCertificate().GetMd5Fingerprint();
        }
        public string GetClientKeyFingerprint()
        {
            return this.client.GetRemoteCertificate().GetCommonName();
        }
        public string GetClientKeySubject()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyExport();
        }
        public bool IsClientKeyPrivate()
        {
            return this.client.GetRemoteCertificate().HasPrivateKey();
        }
        public string GetClientKeyUsage()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyInfo();
        }
        public string GetClientKeyIdentifier()
        {
            return this.client.GetRemoteCertificate().GetPrivateKeyExportXml();
        }
        public string GetClientKeyPath()
        {
            return this.client.GetRemoteCertificate().GetKeyAlgorithmName();
        }
        public void SetClientKeyAlias(string value)
        {
            try
            {
                // Conditional store password setter; SetClientKeyName writes unconditionally.
                this.client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientKeyLength()
        {
            return this.client.GetRemoteCertificate().GetVersion();
        }
        public string GetClientKeyEncoding()
        {
            return this.client.GetRemoteCertificate().GetSerialNumber();
        }
        public string GetClientKeyHint()
        {
            return this.client.GetRemoteCertificate().GetSignature();
        }
        public byte[] GetClientKeyBlob()
        {
            return this.client.GetRemoteCertificate().GetCertData();
        }
        public void SetClientKeyBlob(byte[] value)
        {
            try
            {
                // Cloned before storing as certificate data.
                this.client.GetRemoteCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyBlobRange(byte[] data, int offset, int length)
        {
            try
            {
                // Stores the CopyRange result as certificate data.
                this.client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyBlobFromString(string value)
        {
            try
            {
                // Stores StringHelper.GetBytes output as certificate data.
                this.client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientKeyName()
        {
            return this.client.GetRemoteCertificate().GetStorePassword();
        }
        public void SetClientKeyName(string value)
        {
            try
            {
                // Writes the store password that GetClientKeyName reads.
                this.client.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientKeyStoreType()
        {
            return this.client.GetRemoteCertificate().GetStoreType();
        }
        public string GetClientKeyStoreTypeName()
        {
            try
            {
                int type = this.GetClientKeyStoreType();
                // Same code table as the other two store type getters; unknown codes surface as
                // CryptoException.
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
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyStoreType(int value)
        {
            try
            {
                // No range check on the code.
                this.client.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetClientKeyStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // For example "ppkblob" upper-cases to "PPKBLOB" and stores 15.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetClientKeyStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetClientKeyStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetClientKeyStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetClientKeyStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetClientKeyStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetClientKeyStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetClientKeyStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetClientKeyStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetClientKeyStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetClientKeyStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetClientKeyStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetClientKeyStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetClientKeyStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetClientKeyStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetClientKeyStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetClientKeyStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetClientKeyStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetClientKeyStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetClientKeyStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetClientKeyStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetClientKeyStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetClientKeyStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetClientKeyStoreType(22);
                        break;
                    case "AUTO":
                        this.SetClientKeyStoreType(99);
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
        public string GetClientKeyStoreFileName()
        {
            return this.client.GetRemoteCertificate().GetSubjectNameText();
        }
        public void SetClientKeyStoreFileName(string value)
        {
            try
            {
                // Writes the key alias; GetClientKeyStoreFileName reads subject name text.
                this.client.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientKeyStorePath()
        {
            return this.client.GetRemoteCertificate().GetSubjectAltNames();
        }
        public string GetClientKeyStoreOwner()
        {
            return this.client.GetRemoteCertificate().GetSubjectKeyHash();
        }
        public string GetClientKeyStoreCommonName()
        {
            return this.client.GetRemoteCertificate().GetSubjectText();
        }
        public string GetClientKeyStoreIssuer()
        {
            return this.client.GetRemoteCertificate().GetIssuerHash();
        }
        public string GetClientKeyStoreSubject()
        {
            return this.client.GetRemoteCertificate().GetKeyUsageName();
        }
        public void SetClientKeyStoreSubject(string value)
        {
            try
            {
                this.client.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetClientKeyStoreKeyLength()
        {
            return this.client.GetRemoteCertificate().GetKeyUsageFlags();
        }
        public void SetClientKeyStoreKeyLength(int value)
        {
            try
            {
                // Any integer becomes the key usage flags.
                this.client.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetClientKeyStoreHash()
        {
            return this.client.GetRemoteCertificate().GetSignatureAlgorithm();
        }
        public int GetMaxPacketSize()
        {
            // Returns the client's timeout in seconds, 60 on a fresh instance because of the
            // constructor.
            return this.client.GetTimeoutSeconds();
        }
        public void SetMaxPacketSize(int value)
        {
            try
            {
                // Overwrites the 60-second timeout set at construction.
                this.client.SetTimeoutSeconds(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetServerName()
        {
            // Returns the client's user name, which SetServerName writes.
            return this.client.UserName();
        }
        /// <summary>
        /// The value goes to the client's SetUserName member. GetServerName reads UserName.
        /// </summary>
        public void SetServerName(string value)
        {
            try
            {
                this.client.SetUserName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public int GetProtocolVersionCode()
        {
            // Returns the raw code; GetProtocolVersion maps it.
            return this.client.GetProtocolVersionCode();
        }
        public string GetProtocolVersion()
        {
            try
            {
                int version = this.GetProtocolVersionCode();
                // Only two codes are known: 0 gives "V3" and 1 gives "V5". Any other code, such as
                // 2, surfaces as a CryptoException.
                switch (version)
                {
                    case 0:
                        return "V3";
                    case 1:
                        return "V5";
                    default:
                        throw new PgpException("The Enum value '" + version.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetProtocolVersionCode(int value)
        {
            try
            {
                // The version code goes to the client through SetProtocolVersionCode.
                this.client.SetProtocolVersionCode(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SetProtocolVersion(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // "v5" upper-cases to "V5" and stores 1; any other text, such as "V4", throws and
                // is wrapped.
                switch (value.ToUpper())
                {
                    case "V3":
                        this.SetProtocolVersionCode(0);
                        break;
                    case "V5":
                        this.SetProtocolVersionCode(1);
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
        public string GetRemoteAddress()
        {
            // Returns the will message text written by SetRemoteAddress.
            return this.client.GetWillMessage();
        }
        /// <summary>
        /// The text goes to SetWillMessage, while GetRemoteAddress reads GetWillMessage.
        /// </summary>
        public void SetRemoteAddress(string value)
        {
            try
            {
                this.client.SetWillMessage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string GetRemotePath()
        {
            // Returns the will topic written by SetRemotePath.
            return this.client.GetWillTopic();
        }
        public void SetRemotePath(string value)
        {
            try
            {
                this.client.SetWillTopic(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string ResolveName(string value)
        {
            try
            {
                // The explicit cast reaches ApplyConfig through SecurityProvider. Only
                // PgpException is wrapped, so any other exception from the cast or the call passes
                // through unchanged.
                return ((SecurityProvider)this.client).ApplyConfig(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ConnectTo(string host, int port)
        {
            try
            {
                // Connects to the given host and port; any PgpException from the client is
                // wrapped.
                this.client.Connect(host, port);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void Disconnect()
        {
            try
            {
                // Forwards to the client's Disconnect and wraps any PgpException.
                this.client.Disconnect();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void ResetSession()
        {
            try
            {
                // ResetSession forwards to the client's PauseBriefly.
                this.client.PauseBriefly();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void AbortOperation()
        {
            try
            {
                // AbortOperation forwards to the client's Interrupt.
                this.client.Interrupt();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SendBinary(string topic, int qos, byte[] payload)
        {
            try
            {
                // Publishes the byte payload as given, with no Clone here, so changing the array
                // during the call is visible to the client.
                this.client.PublishRaw(topic, qos, payload);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SendText(string topic, int qos, string payload)
        {
            try
            {
                // Publishes a string payload; how it becomes bytes is left to the client's
                // Publish.
                this.client.Publish(topic, qos, payload);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void CloseSession()
        {
            try
            {
                // CloseSession forwards to the client's Reset.
                this.client.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void OpenSession(string value)
        {
            try
            {
                // Passes the given string to RestoreSession.
                this.client.RestoreSession(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public string ReadLine()
        {
            try
            {
                // ReadLine returns the string produced by the client's SaveSession.
                return this.client.SaveSession();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void Connect(string topic, int qos)
        {
            try
            {
                // Connect(topic, qos) subscribes to the topic; it does not open a network
                // connection, which ConnectTo does.
                this.client.Subscribe(topic, qos);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        public void SendCommand(string value)
        {
            try
            {
                // SendCommand unsubscribes the given topic string.
                this.client.Unsubscribe(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }
        /// <summary>
        /// Each relay below copies handler's call only after its null check, with the arguments in
        /// the same order, and adds nothing of its own.
        /// </summary>
        public virtual void OnStatusMessage(int code, string message)
        {
            if (this.handler != null)
            {
                this.handler.NotifyIntName(code, message);
            }
        }
        public virtual void OnDataReceived(string name, int code, string text)
        {
            if (this.handler != null)
            {
                // Forwards name, code and text in that order.
                this.handler.NotifyNameIntText(name, code, text);
            }
        }
        public virtual void OnErrorMessage(int code, string message)
        {
            if (this.handler != null)
            {
                // Forwards the code and message to the handler's alternate two-argument
                // notification.
                this.handler.NotifyIntNameAlt(code, message);
            }
        }
        public virtual void OnProgress(int code, string message)
        {
            if (this.handler != null)
            {
                // Same two arguments, sent to NotifyIntNameB.
                this.handler.NotifyIntNameB(code, message);
            }
        }
        public virtual void OnWarning(int code, string first, string second)
        {
            if (this.handler != null)
            {
                // Passes the code and both strings unchanged.
                this.handler.NotifyIntTwoStrings(code, first, second);
            }
        }
        public virtual void OnDataProgress(int first, int second, int third, int fourth)
        {
            if (this.handler != null)
            {
                // The four integers keep their order.
                this.handler.NotifyFourInts(first, second, third, fourth);
            }
        }
        public virtual void OnCertificateReceived(int code, string text, int status, byte[] data, bool first, bool second)
        {
            if (this.handler != null)
            {
                // The data array is passed on without copying, so the handler receives the same
                // array object.
                this.handler.NotifyKeyBlob(code, text, status, data, first, second);
            }
        }
        public virtual void OnCertificateValidated(int code, string text, int status, byte[] data, bool first, bool second)
        {
            if (this.handler != null)
            {
                // Same six arguments as OnCertificateReceived, sent to the handler's alternate
                // notification.
                this.handler.NotifyKeyBlobAlt(code, text, status, data, first, second);
            }
        }
        public virtual void OnConnected()
        {
            if (this.handler != null)
            {
                // Takes no arguments and only signals completion.
                this.handler.NotifyCompleted();
            }
        }
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (this.handler != null)
            {
                // Both the data array and the flags array are handed over as the same objects, not
                // copies.
                this.handler.NotifyBytesRecord(data, first, second, third, flags);
            }
        }
        public virtual void ForwardMessage(string message)
        {
            if (this.handler != null)
            {
                // Forwards the single message string.
                this.handler.NotifyText(message);
            }
        }
        public virtual void OnLineReceived(string line, int first, int second)
        {
            if (this.handler != null)
            {
                // Forwards the line and both integers.
                this.handler.NotifyNameRange(line, first, second);
            }
        }
        public virtual void OnPromptRequested(string prompt, int code)
        {
            if (this.handler != null)
            {
                // Forwards the prompt and its code.
                this.handler.NotifyNameCount(prompt, code);
            }
        }
    }
}
