/*
 * Runs an SSH server: SshServerSession holds the algorithm lists, authentication and logging
 * settings, host certificates and one table of open channels keyed by channel name. When a socket
 * is accepted, CreattorleLixion builds an SshServerConnection and copies those settings into it.
 * Settings arrive through typed setters or as named properties in ApplyConfigProperty, where a
 * property with no value reads the setting back as text. Connection events go to an IFieldWriter
 * owner when one exists, and the channel table is updated as channels open and close.
 * ShellChannel2 is a shell channel that opens a session, can request a pseudo terminal, starts a
 * shell and watches standard output for prompts, either to answer them or to end a blocking wait.
 */
using System;
using System.Collections;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixvazo;
namespace Ixvazo
{
    /// <summary>
    /// Server-side session built on ConnectionServer. Its fields are the template each new
    /// connection is configured from: CreattorleLixion passes their current values to every
    /// SshServerConnection it creates.
    /// </summary>
    internal class SshServerSession : ConnectionServer
    {
        #region Public Methods

        /// <summary>
        /// The owner becomes the event sink only if it implements IFieldWriter. Without such an
        /// owner the Notify methods forward nothing, and only the channel-table updates in
        /// NotifyChannelOpened and NotifyChannelClosed still take effect.
        /// </summary>
        public SshServerSession(object owner, object context) : base(owner, context)
        {
            if (owner is IFieldWriter) eventSink = (IFieldWriter) owner;
            this.Initialize();
        }

        /// <summary>
        /// Restores most defaults. versionPattern, the keep-alive values, maxPacketSize,
        /// pubKeyAuthSigAlgorithms, sendExtInfoCReply, altCertificates and logDebug are not
        /// assigned here, so after Reset they keep their current values. The constructor and Reset
        /// both run this after the base class has been set up.
        /// </summary>
        private void Initialize()
        {
            channels = new System.Collections.Hashtable();
            keyExchangeAlgorithms = KeyExchangeAlgorithms.DefaultKexAlgorithms; 
            publicKeyAlgorithms = KeyExchangeAlgorithms.DefaultHostKeyAlgorithms; 
            encryptionAlgorithms = KeyExchangeAlgorithms.DefaultEncryptionAlgorithms; 
            macAlgorithms = KeyExchangeAlgorithms.DefaultMacAlgorithms; 
            this.compressionAlgorithms = KeyExchangeAlgorithms.DefaultCompressionAlgorithms; 
            serverCertificate = null; 
            sshVersion = ""; 
            authMethods = "password,publickey"; 
            shutdownOnEof = false; 
            // 1073741824 is 2^30. It is passed unchanged to each connection through
            // SetKeyRenegotiationThreshold.
            keyRenegotiationThreshold = (long) 1073741824; 
            authOptions = new ObjectList(); 
            userAuthBanner = ""; 
            gssapiMechanisms = 0; 
            kerberosSpn = ""; 
            maxAuthAttempts = 3;
            utf8Auth = true;
            logLevel = 1;
            ((SecureTcpClient)this).SetLocalPort(22);
            // Goes through this class's SetKeepAliveLevel override, so the negative-value check
            // applies even to the default.
            this.SetKeepAliveLevel(60);
            // This call validates against versionPattern. Field initializers have already set
            // versionPattern to its default, which accepts this string because it contains
            // "SSH-2.0-". If SSHVersionPattern was changed to a pattern this string fails, a later
            // Reset throws PgpException 1002 here.
            this.SetRemoteSshVersion("SSH-2.0-IPWorks SSH Daemon 2020");
        }

        public override int GetLogLevel()
        {
            return logLevel;
        }

        public override void SetLogLevel(int level)
        {
            logLevel = level;
        }

        /// <summary>
        /// Returns utf8Auth. This is the value reported for the "Utf8Auth" property.
        /// </summary>
        public bool IsLegacyPlatformSecurity()
        {
            return utf8Auth;
        }

        public void SetUtf8Auth(bool value)
        {
            utf8Auth = value;
        }

        /// <summary>
        /// Returns the primary host certificate, the same value as GetHostCertificate.
        /// </summary>
        public CertificateManager2 IsWindowsPlatform()
        {
            return serverCertificate;
        }

        public CertificateManager2 GetHostCertificate() { return serverCertificate; }

        /// <summary>
        /// Returns the live alternate-certificate list, not a copy. The same list object is handed
        /// to each connection in CreattorleLixion.
        /// </summary>
        public ObjectList IsReady()
        {
            return altCertificates;
        }

        /// <summary>
        /// GetConfiguration, GetSyncLock, GetCharsetModeValue and GetLastError return the stored
        /// compression, encryption, key-exchange and MAC arrays by reference. CreattorleLixion
        /// reads them when it builds each connection.
        /// </summary>
        public string[] GetConfiguration()
        {
            return this.compressionAlgorithms;
        }

        public string[] GetSyncLock()
        {
            return encryptionAlgorithms;
        }

        public string[] GetCharsetModeValue()
        {
            return keyExchangeAlgorithms;
        }

        public string[] GetLastError()
        {
            return macAlgorithms;
        }

        /// <summary>
        /// Builds the host-key algorithm list offered to clients. It collects the names each
        /// certificate supports, the primary certificate first and then each alternate, removes
        /// duplicates and keeps first-seen order, then filters the configured publicKeyAlgorithms
        /// against them. Example: a self-signed RSA primary plus an ECDSA P-256 alternate yields
        /// rsa-sha2-256, rsa-sha2-512, ssh-rsa and ecdsa-sha2-nistp256 as the offered set.
        /// </summary>
        public string[] ThrowPendingErrors()
        {
            ObjectList algorithms = new ObjectList();
            // The bound is count + 1 because index 0 stands for serverCertificate and index i
            // stands for alternate i - 1. A null certificate or an unrecognised key yields null
            // from GetCertificateAlgorithms and adds nothing.
            for (int index = 0; index < this.altCertificates.GetCount() + 1; index++)
            {
                string[] names = this.GetCertificateAlgorithms(index == 0 ? this.serverCertificate : (CertificateManager2)this.altCertificates.Get(index - 1));
                if (names != null)
                {
                    for (int position = 0; position < names.Length; position++)
                    {
                        // Stops names repeating when two certificates share algorithms. For
                        // example, two RSA certificates both produce ssh-rsa, but it is added only
                        // once.
                        if (!algorithms.Contains(names[position]))
                        {
                            algorithms.Add((object)names[position]);
                        }
                    }
                }
            }
            // With no certificates, or none of a recognised type, the configured list is returned
            // unfiltered. CreattorleLixion therefore does not reject such a setup with error 1005.
            if (algorithms.GetCount() == 0)
            {
                return publicKeyAlgorithms;
            }
            try
            {
                // The configured list and the set the certificates offer both go to
                // KeyExchangeAlgorithms.FilterSupported. The "public key" text is the label passed
                // along with them.
                return KeyExchangeAlgorithms.FilterSupported(publicKeyAlgorithms, "public key", (string[]) algorithms.ToArray(typeof(string)));
            }
            catch (PgpException)
            {
                // A failure here turns into an empty array, which makes CreattorleLixion refuse
                // the connection with error 1005.
                return new string[0];
            }
        }

        /// <summary>
        /// These five getters join their arrays with commas to produce the read-back value of the
        /// SSH*Algorithms properties. GetPublicKeyList reports the certificate-filtered list from
        /// ThrowPendingErrors rather than the raw configured one.
        /// </summary>
        public string GetAllowedClients()
        {
            return StringHelper.Join(",", this.GetConfiguration());
        }

        public string GetSynchronizeEvents()
        {
            return StringHelper.Join(",", this.GetSyncLock());
        }

        public string GetKeyExchangeList()
        {
            return StringHelper.Join(",", this.GetCharsetModeValue());
        }

        public string OpenRecordFile()
        {
            return StringHelper.Join(",", this.GetLastError());
        }

        public string GetPublicKeyList()
        {
            return StringHelper.Join(",", this.ThrowPendingErrors());
        }

        /// <summary>
        /// Returns the raw comma-separated text. It is not tokenised or filtered, and
        /// CreattorleLixion passes it to each connection as is.
        /// </summary>
        public string GetPubKeyAuthSigAlgorithms()
        {
            return this.pubKeyAuthSigAlgorithms;
        }

        public bool GetSendExtInfoCReply()
        {
            return this.sendExtInfoCReply;
        }

        public int GetKeepAliveInterval2()
        {
            return keepAliveInterval;
        }

        public int GetKeepAliveCountMax()
        {
            return keepAliveCountMax;
        }

        public int GetMaxPacketSize()
        {
            return maxPacketSize;
        }

        public string GetUserAuthBanner()
        {
            return userAuthBanner;
        }

        /// <summary>
        /// A null banner is stored as "", so GetUserAuthBanner never returns null after this call.
        /// </summary>
        public void SetUserAuthBanner(string banner)
        {
            userAuthBanner = banner != null ? banner : "";
        }

        public ObjectList GetAuthOptions()
        {
            return authOptions;
        }

        public int GetGssapiMechanisms()
        {
            return gssapiMechanisms;
        }

        public void SetGssapiMechanisms(int mechanisms)
        {
            gssapiMechanisms = mechanisms;
        }

        public override string GetKerberosSpn()
        {
            return kerberosSpn;
        }

        public void SetKerberosSpn(string spn)
        {
            kerberosSpn = spn;
        }

        public bool IsLogDebug()
        {
            return logDebug;
        }

        /// <summary>
        /// No range check is made. The value is read once for each new connection in
        /// CreattorleLixion.
        /// </summary>
        public void SetKeyRenegotiationThreshold(long threshold)
        {
            keyRenegotiationThreshold = threshold;
        }

        public long GetKeyRenegotiationThreshold()
        {
            return keyRenegotiationThreshold;
        }

        /// <summary>
        /// The base class is reset first and then this class's defaults are restored, so base state
        /// is in place before SetLocalPort and SetKeepAliveLevel run inside Initialize.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Initialize();
        }

        /// <summary>
        /// Handles one named setting. If the property carries no value, the branch returns the
        /// current setting as text; otherwise it stores the new value and the method returns "".
        /// Booleans read back through bool.ToString as "True" or "False". Names not matched here go
        /// to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // Both spellings map to the same setting. Writing goes through SetRemoteSshVersion, so
            // a string that fails versionPattern throws PgpException 1002 and the old value stays.
            if (property.IsNamed("ServerSSHVersion") || property.IsNamed("ServerSSHVersionString"))
            {
                if (property.IsValueless())
                {
                    return this.GetRemoteSshVersion();
                }
                this.SetRemoteSshVersion(property.GetRawValue());
            }
            else if ((property.IsNamed("ClientSSHVersion") || property.IsNamed("ClientSSHVersionString")) && property.IsValueless())
            {
                string connectionId = property.GetIndexText();
                object found = this.GetConnection(connectionId);
                SshServerConnection connection = (SshServerConnection) found;
                if (connection != null)
                {
                    return connection.GetServerVersion();
                }
            }
            else if (property.IsNamed("ShutdownChannelOutputOnEOF") || property.IsNamed("ShutdownChannelOnEOF"))
            {
                if (property.IsValueless())
                {
                    return shutdownOnEof.ToString() ?? "";
                }
                shutdownOnEof = property.GetBooleanValue();
            }
            else if (property.IsNamed("SSHEncryptionAlgorithms"))
            {
                if (property.IsValueless()) return GetSynchronizeEvents();
                this.SetEncryptionAlgorithms(property.GetRawValue());
            }
            else if (property.IsNamed("SSHMacAlgorithms"))
            {
                if (property.IsValueless()) return OpenRecordFile();
                this.SetMacAlgorithms(property.GetRawValue());
            }
            else if (property.IsNamed("SSHCompressionAlgorithms"))
            {
                if (property.IsValueless()) return GetAllowedClients();
                this.SetCompressionAlgorithms(property.GetRawValue());
            }
            else if (property.IsNamed("SSHKeyExchangeAlgorithms"))
            {
                if (property.IsValueless()) return GetKeyExchangeList();
                this.SetKeyExchangeAlgorithms(property.GetRawValue());
            }
            else if (property.IsNamed("SSHPublicKeyAlgorithms"))
            {
                if (property.IsValueless()) return GetPublicKeyList();
                this.SetPublicKeyAlgorithms(property.GetRawValue());
            }
            else if (property.IsNamed("GSSAPIMechanisms"))
            {
                if (property.IsValueless()) return GetGssapiMechanisms().ToString() ?? "";
                this.SetGssapiMechanisms(property.GetIntValue());
            }
            else if (property.IsNamed("KerberosSPN"))
            {
                if (property.IsValueless()) return GetKerberosSpn();
                this.SetKerberosSpn(property.GetRawValue());
            }
            else if (property.IsNamed("LogDebug"))
            {
                if (property.IsValueless()) return logDebug.ToString() ?? "";
                logDebug = property.GetBooleanValue();
            }
            else if (property.IsNamed("LogSSHPackets"))
            {
                if (property.IsValueless()) return (logLevel > 1).ToString() ?? "";
                if (property.GetBooleanValue()) logLevel = 3;
                else logLevel = logLevel < 1 ? logLevel : 1;
            }
            else if (property.IsNamed("LogSSHPacketsBytes"))
            {
                if (property.IsValueless()) return (logLevel > 2).ToString() ?? "";
                if (property.GetBooleanValue()) logLevel = 3;
                else logLevel = logLevel < 2 ? logLevel : 2;
            }
            else if (property.IsNamed("KeyRenegotiationThreshold"))
            {
                if (property.IsValueless()) return GetKeyRenegotiationThreshold().ToString() ?? "";
                this.SetKeyRenegotiationThreshold(property.GetLongValue());
            }
            else if (property.IsNamed("MaxAuthAttempts"))
            {
                if (property.IsValueless()) return maxAuthAttempts.ToString() ?? "";
                maxAuthAttempts = property.GetIntValue();
            }
            else if (property.IsNamed("UserAuthBanner"))
            {
                string bannerConnectionId = property.GetIndexText();
                SshServerConnection bannerConnection = (SshServerConnection) this.GetConnection(bannerConnectionId);
                if (bannerConnection != null)
                {
                    if (property.IsValueless()) return bannerConnection.GetPendingMessage();
                    bannerConnection.ParseIntLenient(property.GetRawValue());
                }
            }
            else if (property.IsNamed("KeyboardInteractivePrompts"))
            {
                string promptConnectionId = property.GetIndexText();
                SshServerConnection promptConnection = (SshServerConnection) this.GetConnection(promptConnectionId);
                if (promptConnection != null)
                {
                    if (property.IsValueless()) return promptConnection.SerializeSessionOptions();
                    promptConnection.SetEncoding(property.GetRawValue());
                }
            }
            else if (property.IsNamed("AcceptData") && !StringHelper.IsEmpty(property.GetIndexText()))
            {
                if (property.IsValueless()) return GetChannel(property.GetIndexText()).IsFlowEnabled().ToString() ?? "";
                GetChannel(property.GetIndexText()).SetFlowEnabled(property.GetBooleanValue());
            }
            else if (property.IsNamed("Utf8Auth"))
            {
                if (property.IsValueless()) return IsLegacyPlatformSecurity().ToString() ?? "";
                SetUtf8Auth(property.GetBooleanValue());
            }
            else if (property.IsNamed("SSHKeepAliveInterval"))
            {
                if (property.IsValueless()) return keepAliveInterval.ToString() ?? "";
                keepAliveInterval = property.GetIntValue();
            }
            else if (property.IsNamed("SSHKeepAliveCountMax"))
            {
                if (property.IsValueless()) return keepAliveCountMax.ToString() ?? "";
                keepAliveCountMax = property.GetIntValue();
            }
            else if (property.IsNamed("LogLevel"))
            {
                if (property.IsValueless()) return GetLogLevel().ToString() ?? "";
                SetLogLevel(property.GetIntValue());
            }
            else if (property.IsNamed("SSHVersionPattern"))
            {
                if (property.IsValueless()) return this.versionPattern;
                this.versionPattern = property.GetRawValue();
            }
            else if (property.IsNamed("UseFIPSCompliantAPI"))
            {
                if (property.IsValueless()) return SecurityProvider.FipsCompliantEnabled.ToString() ?? "";
                base.ApplyConfigProperty(property);
                if (SecurityProvider.FipsCompliantEnabled)
                {
                    this.keyExchangeAlgorithms = KeyExchangeAlgorithms.FilterFipsKexAlgorithms(keyExchangeAlgorithms);
                    this.publicKeyAlgorithms = KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(publicKeyAlgorithms);
                    this.encryptionAlgorithms = KeyExchangeAlgorithms.FilterCiphers(encryptionAlgorithms);
                    this.macAlgorithms = KeyExchangeAlgorithms.FilterMacAlgorithms(macAlgorithms);
                }
            }
            else if (property.IsNamed("SSHPubKeyAuthSigAlgorithms"))
            {
                if (property.IsValueless()) return this.pubKeyAuthSigAlgorithms ?? "";
                this.pubKeyAuthSigAlgorithms = property.GetRawValue();
            }
            else if (property.IsNamed("SendExtInfoCReply"))
            {
                if (property.IsValueless()) return sendExtInfoCReply.ToString() ?? "";
                sendExtInfoCReply = property.GetBooleanValue();
            }
            else if (property.IsNamed("AltSSHCertCount"))
            {
                if (property.IsValueless()) return altCertificates.GetCount().ToString() ?? "";
                int count = property.GetIntValue();
                while (count > 0 && altCertificates.GetCount() < count)
                {
                    altCertificates.Add((object)new CertificateManager2());
                }
            }
            else if (property.IsNamed("AltSSHCertStoreType"))
            {
                int storeTypeIndex = property.GetIndex();
                if (storeTypeIndex >= altCertificates.GetCount()) return "";
                if (property.IsValueless()) return ((CertificateManager2)altCertificates.Get(storeTypeIndex)).GetStoreType().ToString() ?? "";
                ((CertificateManager2)altCertificates.Get(storeTypeIndex)).SetStoreType(property.GetIntValue());
            }
            else if (property.IsNamed("AltSSHCertStore"))
            {
                int storeIndex = property.GetIndex();
                if (storeIndex >= altCertificates.GetCount()) return "";
                // Reads convert the stored certificate data with StringHelper.ToText. Writes
                // expect a hex string, which StringHelper.FromHexString turns into bytes.
                if (property.IsValueless()) return StringHelper.ToText(((CertificateManager2)altCertificates.Get(storeIndex)).GetCertData());
                ((CertificateManager2)altCertificates.Get(storeIndex)).SetCertData(StringHelper.FromHexString(property.GetRawValue()));
            }
            else if (property.IsNamed("AltSSHCertStorePassword"))
            {
                int passwordIndex = property.GetIndex();
                if (passwordIndex >= altCertificates.GetCount()) return "";
                if (property.IsValueless()) return ((CertificateManager2)altCertificates.Get(passwordIndex)).GetStorePassword();
                ((CertificateManager2)altCertificates.Get(passwordIndex)).SetStorePassword(property.GetRawValue());
            }
            else if (property.IsNamed("AltSSHCertSubject"))
            {
                int subjectIndex = property.GetIndex();
                if (subjectIndex >= altCertificates.GetCount()) return "";
                // Reads come from GetSubjectNameText, while writes go to SetKeyAlias.
                if (property.IsValueless()) return ((CertificateManager2)altCertificates.Get(subjectIndex)).GetSubjectNameText();
                ((CertificateManager2)altCertificates.Get(subjectIndex)).SetKeyAlias(property.GetRawValue());
            }
            else if (property.IsNamed("MaxPacketSize"))
            {
                // The default is 16384. The value is passed unchanged to each new connection.
                if (property.IsValueless()) return this.maxPacketSize.ToString() ?? "";
                this.maxPacketSize = property.GetIntValue();
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        public string GetRemoteSshVersion()
        {
            return sshVersion;
        }

        /// <summary>
        /// Validates the string against versionPattern, a comma-separated list of wildcard
        /// patterns. On failure it throws PgpException 1002 and leaves sshVersion unchanged. The
        /// stored value is what CreattorleLixion passes to each connection through SetLocalVersion.
        /// </summary>
        public void SetRemoteSshVersion(string version)
        {
            if (!SshSessionBase.MatchesVersionPattern(version, this.versionPattern))
            {
                string message = "Unrecognized remote SSH version string format: " + version;
                throw new PgpException(1002, message);
            }
            sshVersion = version;
        }

        public string GetAuthMethods()
        {
            return authMethods;
        }

        /// <summary>
        /// Stored as given, comma-separated with no checks. Each new connection receives it through
        /// ParseLong.
        /// </summary>
        public void SetAuthMethods(string methods)
        {
            authMethods = methods;
        }

        /// <summary>
        /// Only negative values are rejected, with error 202. Zero is passed through to the base
        /// class.
        /// </summary>
        public override void SetKeepAliveLevel(int value)
        {
            if (value < 0)
            {
                throw new PgpException(202, "DefaultTimeout must be a positive value.");
            }
            base.SetKeepAliveLevel(value);
        }

        /// <summary>
        /// Listening cannot start until this holds a certificate with a private key (see
        /// SetListening).
        /// </summary>
        public void SetServerCertificate2(CertificateManager2 certificate)
        {
            serverCertificate = certificate;
        }

        /// <summary>
        /// The five string setters split the text at commas through StringHelper.Tokenize and then
        /// go through the matching Store method, so the filtering rules live in one place.
        /// </summary>
        public void SetCompressionAlgorithms(string algorithms)
        {
            this.StoreCompressionAlgorithms(StringHelper.Tokenize(algorithms, ",", true));
        }

        public void SetEncryptionAlgorithms(string algorithms)
        {
            this.StoreEncryptionAlgorithms(StringHelper.Tokenize(algorithms, ",", true));
        }

        public void SetKeyExchangeAlgorithms(string algorithms)
        {
            this.StoreKeyExchangeAlgorithms(StringHelper.Tokenize(algorithms, ",", true));
        }

        public void SetMacAlgorithms(string algorithms)
        {
            this.StoreMacAlgorithms(StringHelper.Tokenize(algorithms, ",", true));
        }

        public void SetPublicKeyAlgorithms(string algorithms)
        {
            this.StorePublicKeyAlgorithms(StringHelper.Tokenize(algorithms, ",", true));
        }

        /// <summary>
        /// The Store methods replace the array with whatever the KeyExchangeAlgorithms filter
        /// returns. Connections already created keep the array they were given.
        /// </summary>
        public void StoreCompressionAlgorithms(string[] algorithms)
        {
            this.compressionAlgorithms = KeyExchangeAlgorithms.FilterCompressionAlgorithms(algorithms);
        }

        public void StoreEncryptionAlgorithms(string[] algorithms)
        {
            encryptionAlgorithms = KeyExchangeAlgorithms.FilterCiphers(algorithms);
        }

        public void StoreKeyExchangeAlgorithms(string[] algorithms)
        {
            keyExchangeAlgorithms = KeyExchangeAlgorithms.FilterKexAlgorithms(algorithms);
        }

        public void StoreMacAlgorithms(string[] algorithms)
        {
            macAlgorithms = KeyExchangeAlgorithms.FilterMacAlgorithms(algorithms);
        }

        public void StorePublicKeyAlgorithms(string[] algorithms)
        {
            publicKeyAlgorithms = KeyExchangeAlgorithms.FilterPublicKeyAlgorithms(algorithms);
        }

        /// <summary>
        /// Returns the live table shared by all connections. Entries are keyed by channel name and
        /// hold SshChannel objects.
        /// </summary>
        public Hashtable GetChannels()
        {
            return channels;
        }

        /// <summary>
        /// Returns early if the requested state already equals GetDataStream(). Starting requires a
        /// server certificate with a private key, otherwise PgpException 1301 is thrown; stopping
        /// has no precondition.
        /// </summary>
        public override void SetListening(bool listening)
        {
            if (listening == this.GetDataStream())
            {
                return;
            }
            if (listening)
            {
                if (serverCertificate == null || !serverCertificate.HasPrivateKey())
                {
                    throw new PgpException(1301, "No server certificate specified or no private key found.");
                }
            }
            base.SetListening(listening);
        }

        /// <summary>
        /// Never returns null for a missing id. An id absent from the table throws PgpException
        /// 1021, and callers such as SendChannelBytes rely on that.
        /// </summary>
        public SshChannel GetChannel(string channelId)
        {
            if (!channels.ContainsKey((object)channelId))
            {
                throw new PgpException(1021, "Invalid channel id.");
            }
            object channel = channels[channelId];
            return (SshChannel)channel;
        }

        /// <summary>
        /// Sends EOF and then close, in that order. An unknown id throws before anything is sent.
        /// The table entry is not removed here; NotifyChannelClosed does that.
        /// </summary>
        public void CloseChannel(string channelId)
        {
            SshChannel channel = GetChannel(channelId);
            channel.SendEof();
            channel.SendClose();
        }

        /// <summary>
        /// Opens a "forwarded-tcpip" channel on the given connection, sends the open request with
        /// the target and origin addresses, and registers the channel under its name right away,
        /// before any reply from the client. An unknown connection id throws PgpException 1021.
        /// </summary>
        public string OpenForwardedChannel(string connectionId, string host, int port, string originHost, int originPort)
        {
            SshServerConnection connection = (SshServerConnection)this.GetConnection(connectionId);
            if (connection != null)
            {
                SshChannel channel = connection.OpenChannel("forwarded-tcpip");
                connection.OpenChannelWithArgs(channel, host, port, originHost, originPort);
                DictionaryHelper.SetValue((System.Collections.IDictionary) channels, (object) channel.GetChannelName(), (object) channel);
                return channel.GetChannelName();
            }
            throw new PgpException(1021, "Invalid connection id.");
        }

        /// <summary>
        /// Gets the connection id from a channel name: it is the text before the first dot.
        /// Example: "7.2" gives "7". The id must be registered and must contain a dot, otherwise
        /// PgpException 1021 is thrown.
        /// </summary>
        public string GetChannelConnectionId(string channelId)
        {
            int dot = channelId.IndexOf('.');
            if (!channels.ContainsKey((object)channelId) || dot == -1)
            {
                throw new PgpException(1021, "Invalid channel id.");
            }
            return channelId.Substring(0, dot - 0);
        }

        /// <summary>
        /// These three methods pass straight through to CryptoHelper. The session adds no state and
        /// no checks.
        /// </summary>
        public byte[] EncryptData(byte[] data, string key)
        {
            return CryptoHelper.ReadFieldBytes(data, key);
        }

        public string DecryptData(byte[] data, string key)
        {
            return CryptoHelper.ReadFieldText(data, key);
        }

        public byte[] SignData(byte[] data, string key, string algorithm)
        {
            return CryptoHelper.AppendField(data, key, algorithm);
        }

        public void SendChannelBytes(string channelId, byte[] data)
        {
            GetChannel(channelId).Send(data);
        }

        /// <summary>
        /// An id without a dot is treated as a connection id, and the payload follows the type byte
        /// directly. A dotted id is a channel: the remote channel id is written as a 32-bit integer
        /// before the payload. The last write argument is true only when GetTimeoutSeconds() is 0.
        /// Example: "5" goes to connection 5, "5.1" to that channel.
        /// </summary>
        public void SendPacket(string id, int type, byte[] payload)
        {
            ByteBuffer4 packet = SshSessionBase.NewPacket((byte)type);
            if (id.IndexOf('.') == -1)
            {
                SshServerConnection sshSocket = (SshServerConnection)this.GetConnection(id);
                packet.AppendBytes(payload);
                sshSocket.WritePacket(packet, false, this.GetTimeoutSeconds() == 0);
            }
            else
            {
                SshChannel sshChannel = this.GetChannel(id);
                packet.AppendInt32(sshChannel.GetRemoteChannelId());
                packet.AppendBytes(payload);
                sshChannel.SendPacket(packet, false, this.GetTimeoutSeconds() == 0);
            }
        }

        /// <summary>
        /// Starts a key exchange on the connection. An id that matches no connection is ignored.
        /// </summary>
        public void FlushConnection(string connectionId)
        {
            SshServerConnection connection = (SshServerConnection) GetConnection(connectionId);
            if (connection != null)
            {
                connection.StartKeyExchange();
            }
        }

        /// <summary>
        /// Like OpenForwardedChannel but with a caller-chosen channel type and no extra open
        /// arguments. The channel is registered before the client answers.
        /// </summary>
        public string OpenSessionChannel(string connectionId, string channelType)
        {
            SshServerConnection connection = (SshServerConnection) this.GetConnection(connectionId);
            if (connection != null)
            {
                SshChannel channel = connection.OpenChannel(channelType);
                connection.SendChannelOpen(channel, null);
                DictionaryHelper.SetValue((System.Collections.IDictionary) this.channels, (object) channel.GetChannelName(), (object) channel);
                return channel.GetChannelName();
            }
            throw new PgpException(1021, "Invalid connection id.");
        }
        #endregion
        #region Fields

        /// <summary>
        /// The five algorithm arrays start at the KeyExchangeAlgorithms defaults, and Initialize
        /// assigns the same defaults again on Reset.
        /// </summary>
        private string[] keyExchangeAlgorithms = KeyExchangeAlgorithms.DefaultKexAlgorithms;

        private string[] publicKeyAlgorithms = KeyExchangeAlgorithms.DefaultHostKeyAlgorithms;

        private string[] encryptionAlgorithms = KeyExchangeAlgorithms.DefaultEncryptionAlgorithms;

        private string[] macAlgorithms = KeyExchangeAlgorithms.DefaultMacAlgorithms;

        private string[] compressionAlgorithms = KeyExchangeAlgorithms.DefaultCompressionAlgorithms;

        /// <summary>
        /// One table for channels across all connections. Names carry their connection id before
        /// the first dot, which lets RaistorleLixionRemoved and GetChannelConnectionId relate
        /// channels back to connections.
        /// </summary>
        private System.Collections.Hashtable channels = new System.Collections.Hashtable();

        private string sshVersion = "";

        private string authMethods = "password,publickey";

        private bool shutdownOnEof = false;

        /// <summary>
        /// Comma-separated wildcard patterns. The default accepts version strings containing
        /// "SSH-1.99-" or "SSH-2.0-".
        /// </summary>
        private string versionPattern = "*SSH-1.99-*,*SSH-2.0-*";

        private long keyRenegotiationThreshold = (long)1073741824;


        private ObjectList authOptions = new ObjectList();

        private string userAuthBanner = "";

        private int gssapiMechanisms = 0;

        private string kerberosSpn = "";

        private int maxAuthAttempts = 3;

        private int maxPacketSize = 16384;

        private bool utf8Auth = true;

        private int keepAliveCountMax = 5;

        /// <summary>
        /// Defaults to 0, which turns off the per-connection pass in WaitForTimeout until
        /// SSHKeepAliveInterval is set.
        /// </summary>
        private int keepAliveInterval;

        /// <summary>
        /// Threshold for WriteLog: a message is forwarded only if its level is at or below this
        /// value. The Level constants below give 0 to 3.
        /// </summary>
        private int logLevel = 1;

        private string pubKeyAuthSigAlgorithms = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,x509v3-sign-rsa,ssh-dss,x509v3-sign-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
        private bool sendExtInfoCReply = true;
        /// <summary>
        /// Grows only through AltSSHCertCount. Each entry is a CertificateManager2 filled in
        /// through the AltSSHCert* properties.
        /// </summary>
        private ObjectList altCertificates = new ObjectList();
        CertificateManager2 serverCertificate = null;

        private bool logDebug = false;
        /// <summary>
        /// 1301 is the code SetListening throws when no usable server certificate is set.
        /// </summary>
        public const int ErrorStartFailed = 1300;
        public const int ErrorNoCertificate = 1301;
        public const int LevelNone = 0;
        public const int LevelInfo = 1;
        public const int LevelVerbose = 2;
        public const int LevelDebug = 3;
        /// <summary>
        /// LevelBasic and LevelInfo are both 1.
        /// </summary>
        public const int LevelBasic = 1;
        public const string DefaultLogCategory = "Info";

        #endregion

        #region Event Handlers

        /// <summary>
        /// Null unless the owner implements IFieldWriter. Every Notify method checks it before
        /// forwarding.
        /// </summary>
        private IFieldWriter eventSink = null;

        /// <summary>
        /// With shutdownOnEof set, the channel is closed first. If the channel id is not in the
        /// table, CloseChannel throws PgpException 1021 and the sink is not notified.
        /// </summary>
        public virtual void NotifyDataReceived(string connectionId, string channelId)
        {
            if (shutdownOnEof) this.CloseChannel(channelId);
            if (eventSink != null) eventSink.WriteFieldTitle(connectionId, channelId);
        }

        /// <summary>
        /// The array arguments are references, so whatever the sink writes into accept,
        /// partialSuccess or availableMethods is visible to the caller once this returns.
        /// </summary>
        public virtual void NotifyAuthRequest(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm)
        {
            if (eventSink != null) eventSink.WriteFieldGroup(connectionId, user, service, authMethod, authParam, accept, partialSuccess, availableMethods, keyAlgorithm);
        }

        public virtual void NotifyKeyReceived(string connectionId, string first, string second, byte[] data, bool[] accept)
        {
            if (eventSink != null) eventSink.WriteFieldBlock(connectionId, first, second, data, accept);
        }

        public virtual void NotifyTerminalData(string connectionId, string channelId, byte[] data)
        {
            if (eventSink != null) eventSink.WriteFieldBytes(connectionId, channelId, data);
        }

        public virtual void NotifyCertificateRequest(string connectionId, string first, string second, byte[] data, bool[] accept)
        {
            if (eventSink != null) eventSink.WriteFieldSegment(connectionId, first, second, data, accept);
        }

        public virtual void NotifyMessageSent(string connectionId, string first, string second, byte[] data)
        {
            if (eventSink != null) eventSink.WriteFieldData(connectionId, first, second, data);
        }

        public virtual void NotifyKeyboardPrompt(string connectionId, string response, bool[] accept)
        {
            if (eventSink != null) eventSink.WriteFieldList(connectionId, response, accept);
        }

        public virtual void NotifyUserAuth(string connectionId, string user)
        {
            if (eventSink != null) eventSink.WriteFieldName(connectionId, user);
        }

        public virtual void NotifyUserMessage(string connectionId, string message)
        {
            if (eventSink != null) eventSink.WriteFieldTag(connectionId, message);
        }

        public virtual void NotifyLogEvent(string connectionId, int level, string message, string logType)
        {
            if (eventSink != null) eventSink.WriteFieldRecord(connectionId, level, message, logType);
        }

        /// <summary>
        /// The channel is removed from the table before the sink is told, so a handler that looks
        /// up this channel name gets PgpException 1021 from GetChannel.
        /// </summary>
        public virtual void NotifyChannelClosed(string connectionId, SshChannel channel)
        {
            DictionaryHelper.Remove(channels, channel.GetChannelName());
            if (eventSink != null) eventSink.WriteFieldPair(connectionId, channel.GetChannelName());
        }

        /// <summary>
        /// The channel is registered before the sink is told, so a handler can already find it
        /// through GetChannel.
        /// </summary>
        public virtual void NotifyChannelOpened(string connectionId, SshChannel channel)
        {
            DictionaryHelper.SetValue((System.Collections.IDictionary) channels, (object) channel.GetChannelName(), (object) channel);
            if (eventSink != null) eventSink.WriteFieldKey(connectionId, channel.GetChannelName());
        }

        /// <summary>
        /// Empty hooks: nothing is forwarded to the sink unless a subclass overrides them.
        /// </summary>
        public virtual void OnRequestReceived(string connectionId, string request, int[] values, bool[] accept)
        {
        }

        public virtual void OnExtendedRequest(string connectionId, string request, int value)
        {
        }

        protected internal override void RaistorleLixionClosed(string connectionId, int code, string description)
        {
            if (eventSink != null) eventSink.WriteFieldText(connectionId, code, description);
        }

        /// <summary>
        /// Removes every channel belonging to the departing connection from the shared table before
        /// the sink is told. Null values in the connection's own channel map are skipped.
        /// </summary>
        protected internal override void RaistorleLixionRemoved(string connectionId, int code, string description)
        {
            System.Collections.IEnumerator enumerator = ((SshServerConnection)GetConnection(connectionId)).GetChannels().Values.GetEnumerator();
            while(enumerator.MoveNext())
            {
                SshChannel channel = (SshChannel) enumerator.Current;
                if (channel != null)
                {
                    channels.Remove(channel.GetChannelName());
                }
            }
            if (eventSink != null) eventSink.WriteFieldValue(connectionId, code, description);
        }

        /// <summary>
        /// Logs at level 1 under the "Info" category, so it is dropped only when logLevel is 0.
        /// </summary>
        public void CompareOrdinal(string connectionId, string message)
        {
            this.WriteLog(connectionId, 1, message, DefaultLogCategory);
        }

        public void LogDebugMessage(string connectionId, string message, string logType)
        {
            this.WriteLog(connectionId, 3, message, logType);
        }

        public void LogVerboseMessage(string connectionId, string message, string logType)
        {
            this.WriteLog(connectionId, 2, message, logType);
        }

        /// <summary>
        /// Example: with logLevel 1, level-1 messages go through and levels 2 and 3 are dropped;
        /// with logLevel 0 all of them are dropped.
        /// </summary>
        public void WriteLog(string connectionId, int level, string message, string logType)
        {
            if (level > logLevel) return;
            this.NotifyLogEvent(connectionId, level, message, logType);
        }

        /// <summary>
        /// Forwards the incoming address and port. The sink can write its decision into accept.
        /// </summary>
        protected internal override void RaistorleLixing(string address, int port, bool[] accept)
        {
            if (eventSink != null) eventSink.WriteFieldFlags(address, port, accept);
        }

        /// <summary>
        /// Builds each accepted connection from the session's current settings. If the certificates
        /// support none of the configured public-key algorithms, it throws PgpException 1005 before
        /// the connection is returned.
        /// </summary>
        protected internal override SecureTcpClient CreattorleLixion(System.Net.Sockets.Socket socket, string connectionId)
        {
            SshServerConnection connection = new SshServerConnection(this, socket, connectionId);
            connection.SetClientCertificate(this.serverCertificate);
            connection.SetAdditionalCertificates(this.altCertificates);
            connection.SetCompressionList(GetConfiguration());
            connection.SetEncryptionList(GetSyncLock());
            connection.SetKexList(GetCharsetModeValue());
            connection.SetMacList(GetLastError());
            // Computed for each connection, so certificate or list changes take effect for the
            // next client.
            string[] hostKeyAlgorithms = ThrowPendingErrors();
            if (hostKeyAlgorithms.Length == 0)
            {
                throw new PgpException(1005, "The specified certificate does not support any configured SSHPublicKeyAlgorithms.");
            }
            connection.SetPublicKeyList(hostKeyAlgorithms);
            connection.SetPublicKeyAlgorithmsText(this.GetPubKeyAuthSigAlgorithms());
            connection.SetSniffCompatible(this.GetSendExtInfoCReply());
            connection.SetLocalVersion(sshVersion);
            // The GSSAPI mechanisms value is passed through SetTimeout, and the Kerberos SPN
            // through SetExtraInfo.
            connection.SetTimeout(this.GetGssapiMechanisms());
            connection.SetExtraInfo(GetKerberosSpn());
            connection.ApplyConfig("LogDebug=" + this.IsLogDebug().ToString());
            connection.SetLogLevel(this.GetLogLevel());
            connection.ParseLong(this.GetAuthMethods());
            connection.SetKeyRenegotiationThreshold(this.GetKeyRenegotiationThreshold());
            connection.SetMaxAuthAttempts(maxAuthAttempts);
            connection.SetMaxPacketSize(this.GetMaxPacketSize());
            connection.SetKeepAliveInterval(this.GetKeepAliveInterval2());
            connection.SetKeepAliveCountMax(this.GetKeepAliveCountMax());
            // Each connection gets its own record file name with the connection id as a suffix.
            // Example: "trace" with connection "3" becomes "trace_3".
            if (((ExpectSession)this).GetRecordFile().Length > 0)
            {
                connection.SetRecordFile(((ExpectSession)this).GetRecordFile() + "_" + connectionId);
            }
            return connection;
        }

        /// <summary>
        /// After the base timeout handling, and only when keepAliveInterval is positive, each
        /// connection whose own keep-alive interval is positive gets a WaitForTimeout call.
        /// </summary>
        internal override void WaitForTimeout(int timeout)
        {
            base.WaitForTimeout(timeout);
            if (this.keepAliveInterval > 0)
            {
                // Enumerates a shallow copy, because connections added or removed during the pass
                // would make enumerating the live Hashtable throw.
                Hashtable snapshot = (Hashtable)Connections.Clone();
                System.Collections.IEnumerator enumerator = snapshot.GetEnumerator();
                {
                    while (enumerator.MoveNext())
                    {
                        object entry = enumerator.Current;
                        var value = ((DictionaryEntry) entry).Value;
                        SshServerConnection connection = (SshServerConnection)value;
                        // Only connections whose GetSshKeepAliveInterval value is positive take part in the
                        // keep-alive pass.
                        if (connection != null && connection.GetSshKeepAliveInterval() > 0)
                        {
                            connection.WaitForTimeout(timeout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls ResetForRekey on the connection object it is given.
        /// </summary>
        protected internal override void DisconnectClient(object connection)
        {
            ((SshServerConnection)connection).ResetForRekey();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Maps a certificate's key type to the SSH host-key names it can sign with. Id 1 is RSA, 3
        /// is ECDSA by curve, 4 is an Edwards curve, and every other id is treated as DSA. It
        /// returns null for a null certificate or an unmatched curve, and that certificate then
        /// contributes nothing.
        /// </summary>
        private string[] GetCertificateAlgorithms(CertificateManager2 certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            if (certificate.GetKeyAlgorithmId() == 1) //RSA
            {
                // A self-signed RSA certificate is offered only as a plain key. The
                // x509v3-sign-rsa name is added just for certificates that are not self-signed.
                if (certificate.IsSelfSigned()) return new string[] { "rsa-sha2-256", "rsa-sha2-512", "ssh-rsa" };

                return new string[] { "rsa-sha2-256", "rsa-sha2-512", "ssh-rsa", "x509v3-sign-rsa" };
            }
            if (certificate.GetKeyAlgorithmId() == 3)
            {
                // The key parameters are read from the certificate to find which curve it uses.
                CertificateKey ecdsaKey = (CertificateKey)SshSessionBase.GetKeyParameters(certificate, false);
                // The curveId value picks the curve: 0 gives P-256, 1 gives P-384 and 2 gives
                // P-521. Any other value falls through to null.
                if (ecdsaKey.curveId == 0)
                {
                    return new string[] { "ecdsa-sha2-nistp256" };
                }
                else if (ecdsaKey.curveId == 1)
                {
                    return new string[] { "ecdsa-sha2-nistp384" };
                }
                else if (ecdsaKey.curveId == CertificateKey.CurveP521)
                {
                    return new string[] { "ecdsa-sha2-nistp521" };
                }
            }
            else if (certificate.GetKeyAlgorithmId() == 4)
            {
                CertificateKey edwardsKey = (CertificateKey)SshSessionBase.GetKeyParameters(certificate, false);
                // For algorithm id 4, a curveId value of 3 means Ed25519 and 4 means Ed448.
                if (edwardsKey.curveId == 3)
                {
                    return new string[] { "ssh-ed25519" };
                }
                else if (edwardsKey.curveId == 4)
                {
                    return new string[] { "ssh-ed448" };
                }
            }
            else 
            {
                // Every key id other than 1, 3 and 4 lands here. The x509v3-sign-dss name is again
                // reserved for certificates that are not self-signed.
                if (certificate.IsSelfSigned()) return new string[] { "ssh-dss" };

                return new string[] { "ssh-dss", "x509v3-sign-dss" };
            }

            // Reached only for ids 3 or 4 whose curve matched none of the branches.
            return null; 
        }

        #endregion
    }


    /// <summary>
    /// Shell channel built on CommandChannel2. On connect it opens a "session" channel, can request
    /// a pseudo terminal, starts a shell and, if a prompt is configured, blocks until that prompt
    /// appears in standard output.
    /// </summary>
    internal sealed class ShellChannel2 : CommandChannel2
    {
        #region Public Methods

        /// <summary>
        /// The owner becomes the typed sink only if it implements IBaseReaderB. Initialize runs
        /// after the base constructor.
        /// </summary>
        public ShellChannel2(object owner, object context) : base(owner, context)
        {
            if (owner is IBaseReaderB) sink = (IBaseReaderB)owner;
            this.Initialize();
        }

        /// <summary>
        /// Resets prompts, credentials and terminal defaults and replaces outputBuffer, so no
        /// earlier output can match a prompt after Reset.
        /// </summary>
        private void Initialize()
        {
            shellPrompt = SecurityProvider.EmptyBytes; 
            useTerminal = true; 
            terminalType = "vt100"; 
            extraUserPrompt = SecurityProvider.EmptyBytes; 
            extraUser = SecurityProvider.EmptyBytes; 
            extraPasswordPrompt = SecurityProvider.EmptyBytes; 
            extraPassword = SecurityProvider.EmptyBytes; 
            shellPromptExpression = ""; 
            outputBuffer = new ByteBuffer2();
        }

        /// <summary>
        /// The typed sink is replaced only when the target implements IBaseReaderB, but the base
        /// class receives the target either way.
        /// </summary>
        public override void AttachSink(object target)
        {
            if (target is IBaseReaderB)
            {
                sink = (IBaseReaderB) target;
            }
            base.AttachSink(target);
        }

        public override void DetachSinks()
        {
            sink = null;
            base.DetachSinks();
        }

        public override void Reset()
        {
            base.Reset();
            this.Initialize();
        }

        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // Prompt properties are stored as bytes through StringHelper.GetBytes and compared
            // byte by byte against the end of the output in MatchesPrompt.
            if (property.IsNamed("ShellPrompt"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(shellPrompt);
                }
                shellPrompt = StringHelper.GetBytes(property.GetRawValue());
            }
            else if (property.IsNamed("ShellPromptExpression"))
            {
                if (property.IsValueless())
                {
                    return shellPromptExpression;
                }
                shellPromptExpression = property.GetRawValue();
            }
            else if (property.IsNamed("UseTerminal"))
            {
                if (property.IsValueless())
                {
                    return useTerminal.ToString() ?? "";
                }
                useTerminal = property.GetBooleanValue();
            }
            else if (property.IsNamed("TerminalType"))
            {
                // Reads and writes go through GetSynchronizeEvents and ApplyConfig, which only get
                // and set terminalType. The value is used when ResetForRekey requests the pseudo
                // terminal.
                if (property.IsValueless())
                {
                    return this.GetSynchronizeEvents();
                }
                this.ApplyConfig(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraUserPrompt"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(extraUserPrompt);
                }
                extraUserPrompt = StringHelper.GetBytes(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraUser"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(extraUser);
                }
                extraUser = StringHelper.GetBytes(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraPasswordPrompt"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(extraPasswordPrompt);
                }
                extraPasswordPrompt = StringHelper.GetBytes(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraPassword"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(extraPassword);
                }
                extraPassword = StringHelper.GetBytes(property.GetRawValue());
            }
            else if (property.IsNamed("UpdateTerminalSize") && property.IsValueless())
            {
                if (useTerminal) this.SendWindowChange(Channel, TerminalWidth, TerminalHeight, UsePixelSize);
            }
            else if (property.IsNamed("StripANSI"))
            {
                // Reads report AttachCurrentThread as the literal "True" or "False"; writes go to
                // SetPlatformSecurityApi.
                if (property.IsValueless())
                {
                    if (!AttachCurrentThread())
                    {
                        return "False";
                    }
                    return "True";
                }
                this.SetPlatformSecurityApi(property.GetBooleanValue());
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        public string GetSynchronizeEvents()
        {
            return terminalType;
        }

        public void ApplyConfig(string type)
        {
            terminalType = type;
        }

        /// <summary>
        /// Runs under SyncLock. It opens the session channel, requests a pty only if useTerminal is
        /// set, then asks for a shell. With no shell prompt and no expression it returns right
        /// away; otherwise it keeps calling ExpectSession.GetSyncLock until WriteStdOut sets
        /// IsClosed on a prompt match.
        /// </summary>
        protected internal override void ResetForRekey()
        {
            lock (SyncLock)
            {
                try
                {
                    base.ResetForRekey();
                    Channel = OpenChannelDefault("session");
                    if (useTerminal) this.RequestPseudoTerminal(Channel, this.GetSynchronizeEvents(), TerminalWidth, TerminalHeight, UsePixelSize, StringHelper.GetString(this.EncodedTerminalModes));
                    RequestService(Channel, "shell", (string) null);
                    if (shellPrompt.Length == 0 && (shellPromptExpression == null || shellPromptExpression.Length <= 0)) return;
                    while (!IsClosed)
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                }
                finally
                {
                    // Runs on every exit, including the early return and any exception.
                    this.RestorePreviousThread();
                }
            }
        }

        /// <summary>
        /// Null or empty text sends nothing. Otherwise it connects if needed, clears outputBuffer
        /// so older output cannot satisfy the prompt, appends the GetActiveThread line ending if it
        /// is missing, sends the text and, when a prompt is configured, waits as ResetForRekey
        /// does. Example: if that ending were "\n", "ls" would go out as "ls\n".
        /// </summary>
        public override void WriteText(string text)
        {
            lock (SyncLock)
            {
                try
                {
                    if (text != null && text.Length > 0)
                    {
                        if (!IsConnected()) ConnectTo(((SshSessionBase)this).GetHost(), ((SshSessionBase)this).GetPort());
                        outputBuffer.Clear();
                        GetDelay();
                        if (!text.EndsWith(GetActiveThread(), System.StringComparison.Ordinal))
                        {
                            text += GetActiveThread();
                        }
                        // Records exactly what was sent, including the line ending added above.
                        OutputText = text;
                        Channel.Send(StringHelper.GetBytes(OutputText));
                        if (shellPrompt.Length == 0 && (shellPromptExpression == null || shellPromptExpression.Length <= 0)) return;
                        while (!IsClosed)
                        {
                            ((ExpectSession)this).GetSyncLock();
                        }
                    }
                }
                finally
                {
                    this.RestorePreviousThread();
                }
            }
        }

        /// <summary>
        /// These four methods forward to the IBaseReaderB sink when one is attached and do nothing
        /// otherwise.
        /// </summary>
        public override void OnConnectionStateChanged(int code, string description)
        {
            if (sink != null) sink.ReadBaseCodeB(code, description);
        }

        public override void OnDisconnectionComplete(int code, string description)
        {
            if (sink != null) sink.ReadBaseValueB(code, description);
        }

        public override void WriteTokenCode(int code, string description)
        {
            if (sink != null) sink.ReadBaseLabelB(code, description);
        }

        public override void WriteStdErr(byte[] data)
        {
            if (sink != null) sink.ReadBaseBufferB(data);
        }

        /// <summary>
        /// The sink always receives the raw data first. Prompt handling runs only when a shell
        /// prompt or expression is set. The user prompt is checked first, then the password prompt,
        /// then the shell prompt or expression, and only that last check changes IsClosed.
        /// </summary>
        public override void WriteStdOut(byte[] data)
        {
            if (sink != null) sink.ReadBaseDataB(data);
            if (shellPrompt.Length != 0 || (shellPromptExpression != null && shellPromptExpression.Length > 0))
            {
                outputBuffer.Append(data);
                if (this.MatchesPrompt(outputBuffer.ToByteArray(), extraUserPrompt))
                {
                    // The reply gets a line ending from AppendEol. Answering a credential prompt
                    // does not end the wait in ResetForRekey or WriteText.
                    this.SendBytes(AppendEol(extraUser));
                }
                else if (this.MatchesPrompt(outputBuffer.ToByteArray(), extraPasswordPrompt))
                {
                    this.SendBytes(AppendEol(extraPassword));
                }
                else
                {
                    // Assigned on every chunk that matches neither credential prompt, so a later
                    // chunk without the prompt sets IsClosed back to false.
                    IsClosed = this.MatchesPrompt(outputBuffer.ToByteArray(), shellPrompt) || this.MatchesExpression(outputBuffer.ToByteArray(), shellPromptExpression);
                }
                // Only this chunk is kept for the next match, so a prompt split across two
                // packets still matches.
                outputBuffer.Load(data);
            }
        }

        #endregion
        #region Fields

        private IBaseReaderB sink;
        /// <summary>
        /// An empty shellPrompt together with an empty shellPromptExpression means commands are
        /// sent without waiting. Empty credential prompts never match, because MatchesPrompt
        /// rejects an empty prompt.
        /// </summary>
        private byte[] shellPrompt = SecurityProvider.EmptyBytes; private bool useTerminal = true; private string terminalType = "vt100"; private byte[] extraUserPrompt = SecurityProvider.EmptyBytes; private byte[] extraUser = SecurityProvider.EmptyBytes; private byte[] extraPasswordPrompt = SecurityProvider.EmptyBytes; private byte[] extraPassword = SecurityProvider.EmptyBytes; private string shellPromptExpression = ""; private ByteBuffer2 outputBuffer = new ByteBuffer2();
        #endregion

        #region Private Methods
        /// <summary>
        /// Applies the same line-ending rule as WriteText: the GetActiveThread ending is appended
        /// only when the text does not already end with it.
        /// </summary>
        private byte[] AppendEol(byte[] data)
        {
            string text = StringHelper.GetString(data);
            if (!text.EndsWith(this.GetActiveThread(), System.StringComparison.Ordinal))
            {
                text += this.GetActiveThread();
            }
            return StringHelper.GetBytes(text);
        }

        /// <summary>
        /// An empty prompt never matches. The prompt is first compared with the end of the output;
        /// if that fails, trailing spaces (byte 32) are stripped and the comparison is repeated.
        /// Example: output "host$ " fails against prompt "$" at first, then matches once trimmed to
        /// "host$".
        /// </summary>
        private bool MatchesPrompt(byte[] output, byte[] prompt)
        {
            if (prompt.Length == 0)
            {
                return false;
            }
            bool matched = ByteBuffer2.RegionMatches(output, output.Length - prompt.Length, prompt, 0, prompt.Length);
            if (!matched)
            {
                int length = output.Length;
                while (length > 0 && output[length - 1] == 32)
                {
                    length--;
                }

                // The second comparison is skipped when nothing was trimmed or when the output was
                // all spaces, since there is then nothing new to compare.
                if (length > 0 && length < output.Length)
                {
                    byte[] trimmed = new byte[length];
                    SystemUtils.CopyElements(output, 0, trimmed, 0, length);
                    matched = ByteBuffer2.RegionMatches(trimmed, trimmed.Length - prompt.Length, prompt, 0, prompt.Length);
                }
            }

            return matched;
        }

        /// <summary>
        /// A null or empty expression never matches. Otherwise the whole buffer is decoded to a
        /// string and tested with a PatternMatcher built from the expression with mode 2.
        /// </summary>
        private bool MatchesExpression(byte[] output, string expression)
        {
            if (expression != null && expression.Length > 0)
            {
                PatternMatcher matcher = new PatternMatcher(expression, 2);

                return matcher.IsMatch(StringHelper.GetString(output));
            }
            return false;
        }
        #endregion
    }

}
