/*
 * Accepts incoming sockets, wraps each one in a SecureTcpClient set up from this server's
 * settings, and tracks it in Connections under a string id made from the socket's hash code.
 * Per-connection calls such as sending, closing, starting or stopping SSL and indexed config
 * properties look the client up through GetConnection. Connections report back through
 * RemovtorleLixion, RemoveClosedConnection, ReceiveData and the other notify methods, which
 * forward to the owner when it implements IRecordNotifier or IPayloadEncoder. Entries are added to
 * and removed from Connections under SyncLock. GetSynchronizeEvents stops listening, closes every
 * connection and waits until the table is empty.
 */
namespace Ixvazo;

using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading.Tasks;

internal class ConnectionServer : ListenerBase
{
    /// <summary>
    /// Equals the literal code that GetConnection throws when an id is not in Connections.
    /// </summary>
    public const int InvalidConnectionErrorCode = 126;

    public const int ErrorCodeOne = 105;

    public const int ErrorCodeTwo = 108;

    /// <summary>
    /// Set while GetSynchronizeEvents runs, so a second call made during shutdown returns at once;
    /// its finally block clears it.
    /// </summary>
    private bool isShuttingDown;

    /// <summary>
    /// Backs SetActive and IsActive and is copied into every accepted client through
    /// client.SetActive.
    /// </summary>
    protected internal bool Enabled2;

    /// <summary>
    /// Set only when the owner implements IPayloadEncoder; while it is null, NotifyMessage,
    /// NotifyFileOperation and NotifyDirectoryListing do nothing.
    /// </summary>
    protected internal IPayloadEncoder Listener;

    private bool secondaryEnabled;

    /// <summary>
    /// Read back through IsWindowsPlatform and passed to each accepted client's SetTimeoutSeconds;
    /// SetKeepAliveLevel also turns transport keep-alive on for any value above zero.
    /// </summary>
    private int keepAliveLevel;

    /// <summary>
    /// Read through CleanSession, set by SetConnectionTimeout or the DefaultConnectionTimeout
    /// property, and copied into each new client.
    /// </summary>
    private int connectionTimeout;

    /// <summary>
    /// Read through GetAbsoluteTimeout and written by SetLocalPort; HandleAccepted passes it to
    /// client.SetDelay.
    /// </summary>
    private int idleTimeout;

    /// <summary>
    /// Taken from the owner when it implements IRecordNotifier; every Raise method checks it for
    /// null before calling it.
    /// </summary>
    private IRecordNotifier notifier;

    /// <summary>
    /// HasFreeSlot compares Connections.Count with this value; SetMaxConnections and GetDelay
    /// access it under SyncLock.
    /// </summary>
    protected internal int MaxConnections = 100000;

    /// <summary>
    /// CreattorleLixion hands this instance to each new SocketConnection, so connections share it;
    /// ResetDefaults swaps in a new one that only later connections receive.
    /// </summary>
    protected internal CertificateCache Settings = new CertificateCache();

    /// <summary>
    /// Set through the PreferredDHGroupBits property and copied into each accepted client's
    /// DhKeySize.
    /// </summary>
    private int dhGroupBits = 1024;

    /// <summary>
    /// Maps the connection id string to its SecureTcpClient; GetConnection, the removal methods and
    /// shutdown all work from this table.
    /// </summary>
    public Hashtable Connections = new Hashtable();

    /// <summary>
    /// Holds ids of connections that closed with code 0 and are still in Connections until
    /// RemoveClosedConnection drops them.
    /// </summary>
    public ObjectList PendingRemovals = new ObjectList();

    /// <summary>
    /// Returned by GetRecordFile and passed to every accepted client through SetRawSocketData.
    /// </summary>
    private byte[] payload = SecurityProvider.EmptyBytes;

    private int maxLineLength = 2048;

    /// <summary>
    /// Comma-separated list checked by IsAllowedClient; "*", null or a blank string lets every
    /// address in.
    /// </summary>
    private string allowedClients = "*";

    /// <summary>
    /// Takes the notifier and the payload listener from the owner when it implements those
    /// interfaces, then applies the defaults.
    /// </summary>
    public ConnectionServer(object owner, object context) : base(owner, context)
    {
        if (owner is IRecordNotifier recordNotifier)
        {
            notifier = recordNotifier;
        }

        ResetDefaults();
        if (owner is IPayloadEncoder encoder)
        {
            Listener = encoder;
            // SetConnectionMode(3) may throw PgpException; the exception is swallowed so the
            // constructor still finishes with the mode already in effect.
            SetSslClientMode(false);
            try
            {
                SetConnectionMode(3);
            }
            catch (PgpException)
            {
            }
        }

        return;
    }

    public override void Reset()
    {
        ResetDefaults();
    }

    /// <summary>
    /// Restores every tunable to its default and replaces Connections and PendingRemovals with new
    /// empty tables instead of clearing the old ones.
    /// </summary>
    private void ResetDefaults()
    {
        MaxConnections = 100000;
        isShuttingDown = false;
        Enabled2 = false;
        Settings = new CertificateCache();
        dhGroupBits = 1024;
        Connections = new Hashtable();
        PendingRemovals = new ObjectList();
        payload = SecurityProvider.EmptyBytes;
        secondaryEnabled = false;
        keepAliveLevel = 0;
        connectionTimeout = 0;
        maxLineLength = 2048;
        this.SetTimeoutSeconds(0);
        // The two buffer defaults are applied only when PlatformInfo.GetVersion() reports 6 or
        // more; otherwise the base values stay in place.
        if (PlatformInfo.GetVersion() >= 6)
        {
            SetTimeoutValue(FlagWide);
            this.SetRetryValue(SecurityProvider.FlagSmallest);
        }

        useLocalAddress = false;
        allowAnyAddress = true;
    }

    /// <summary>
    /// On the first managed dispose, shuts down all connections through GetSynchronizeEvents before
    /// the base class releases its own resources.
    /// </summary>
    public override void DisposeManaged(bool disposing)
    {
        if (disposing && (!IsDisposed))
        {
            this.GetSynchronizeEvents();
        }

        base.DisposeManaged(disposing);
    }

    public void SetIdentifier(object connectionId, string fileName)
    {
        this.GetConnection(connectionId).ConnectFromFile(fileName);
    }

    public void SendStream(object connectionId, ByteStream2 stream)
    {
        this.GetConnection(connectionId).SetMessageSink(stream);
    }

    public void SendBytes(object connectionId, byte[] data)
    {
        this.GetConnection(connectionId).SendBytesChecked(data);
    }

    public void SendFile(object connectionId, ByteStream2 stream)
    {
        this.GetConnection(connectionId).ConnectFromStream(stream);
    }

    public void SendLine(object connectionId, string text)
    {
        // Appends CRLF to the text before encoding, so "QUIT" goes out as the bytes of "QUIT\r\n".
        this.GetConnection(connectionId).SendBytesChecked(ByteEncoding.GetBytes(text + "\r\n"));
    }

    public void SetSyncLock(object connectionId)
    {
        this.GetConnection(connectionId).ConnectInternal(false);
    }

    public void CloseClient(string connectionId)
    {
        this.GetConnection(connectionId).RaiseInterrupt();
    }

    public void GetSyncLock()
    {
        this.GetSynchronizeEvents();
    }

    /// <summary>
    /// Shutdown runs in three steps: stop listening under the lock, tell each connection to
    /// disconnect, then wait until every connection has removed itself from Connections.
    /// </summary>
    public virtual void GetSynchronizeEvents()
    {
        lock (SyncLock)
        {
            if (isShuttingDown)
            {
                return;
            }

            isShuttingDown = true;
            try
            {
                // A PgpException while stopping the listener is ignored so that open connections
                // are still closed.
                SetListening(false);
            }
            catch (PgpException)
            {
            }
        }

        try
        {
            // Gives connections already closing one chance to queue for removal before forcing the
            // rest closed.
            if (PendingRemovals.Size() < DictionaryHelper.GetCount(Connections))
            {
                ((ExpectSession)this).GetSyncLock();
            }

            // Enumerates a clone so that removals made by closing connections do not break the
            // loop; each entry is read again under SyncLock and skipped if it is already gone.
            IEnumerator keys = DictionaryHelper.GetKeys((IDictionary)((Hashtable)Connections.Clone()));
            while (keys.MoveNext())
            {
                object key = keys.Current;
                object entry = null;
                lock (SyncLock)
                {
                    entry = DictionaryHelper.Get((IDictionary)Connections, key);
                }

                if (entry != null && entry is SecureTcpClient connection)
                {
                    connection.SetConnected(false, false);
                }
            }

            // Repeats ExpectSession.GetSyncLock while any entry remains; the loop ends only once
            // the connections' close paths (RemovtorleLixion with a nonzero code, or
            // RemoveClosedConnection) have removed every id.
            while (DictionaryHelper.GetCount(Connections) > 0)
            {
                ((ExpectSession)this).GetSyncLock();
            }

            PendingRemovals.Clear();
        }
        finally
        {
            // Clearing the flag in finally lets a later call shut down again even after an
            // exception.
            isShuttingDown = false;
        }
    }

    public void RestartTransfer(object connectionId)
    {
        SecureTcpClient connection = this.GetConnection(connectionId);
        // Restarts SSL on that connection using the connection's own timeout rather than the
        // server's.
        connection.StartSsl(connection.GetTimeoutSeconds());
    }

    public void ClearBuffer(object connectionId)
    {
        this.GetConnection(connectionId).DetachSsl();
    }

    public override void SetActive(bool value)
    {
        Enabled2 = value;
    }

    public override bool IsActive()
    {
        return Enabled2;
    }

    /// <summary>
    /// Dispatches on the property name: a valueless property is a query and returns the current
    /// value as text, while a property with a value sets it and returns "". Indexed properties
    /// treat the index text as a connection id, so an unknown id throws through GetConnection.
    /// Unrecognised names go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(ConfigProperty property)
    {
        if (property.IsNamed("MaxConnections"))
        {
            if (property.IsValueless())
            {
                // MaxConnections is read through GetDelay, which takes SyncLock.
                return "" + this.GetDelay();
            }

            this.SetMaxConnections(property.GetIntValue());
        }
        else if (property.IsNamed("MaxLineLength") || property.IsNamed("DefaultMaxLineLength"))
        {
            if (property.IsValueless())
            {
                return "" + this.GetConfiguration();
            }

            this.SetLineLength(property.GetIntValue());
        }
        else if (property.IsNamed("PreferredDHGroupBits"))
        {
            if (property.IsValueless())
            {
                return "" + dhGroupBits;
            }

            dhGroupBits = property.GetIntValue();
        }
        else if (property.IsNamed("SSLProvider"))
        {
            if (property.IsValueless())
            {
                return "" + this.GetSslProvider();
            }

            base.SetSslProvider(property.GetRawValue());
        }
        else if (property.IsNamed("SSLCipherStrength"))
        {
            if (property.IsValueless())
            {
                return "" + GetSslCipherStrength();
            }

            base.SetSslCipherStrength(property.GetIntValue());
        }
        else if (property.IsNamed("SSLEnabledProtocols"))
        {
            if (property.IsValueless())
            {
                return "" + this.GetSslEnabledProtocols();
            }

            base.SetSslEnabledProtocols(property.GetIntValue());
        }
        else if (property.IsNamed("SSLEnabledCipherSuites") || property.IsNamed("DefaultSSLEnabledCipherSuites"))
        {
            // Index text selects a single connection, and the cast assumes it is a
            // SocketConnection like those CreattorleLixion builds; without an index the
            // server-wide cipher list is read or written.
            if (!StringHelper.IsNullOrEmpty(property.GetIndexText()))
            {
                SocketConnection connection = (SocketConnection)this.GetConnection(property.GetIndexText());
                if (property.IsValueless())
                {
                    return connection.IsPlatformSecurityEnabled();
                }

                connection.SetName(property.GetRawValue());
            }
            else
            {
                if (property.IsValueless())
                {
                    return this.GetSslAlgorithmList();
                }

                this.SetSslAlgorithmList(property.GetRawValue());
            }
        }
        else if (property.IsNamed("SSLSecurityFlags"))
        {
            if (property.IsValueless())
            {
                return "" + GetSslSecurityFlags();
            }

            this.SetSslSecurityFlags(property.GetIntValue());
        }
        else if (property.IsNamed("SSLClientMode"))
        {
            if (property.IsValueless())
            {
                return "" + GetSslClientMode();
            }

            this.SetSslClientMode(property.GetBooleanValue());
        }
        else if (property.IsNamed("KeepAlive"))
        {
            if (property.IsValueless())
            {
                return "" + IsTcpKeepAlive();
            }

            SetTcpKeepAlive(property.GetBooleanValue());
        }
        else if (property.IsNamed("Linger"))
        {
            if (property.IsValueless())
            {
                return "" + GetLinger();
            }

            this.SetLinger(property.GetBooleanValue());
        }
        else if (property.IsNamed("DefaultConnectionTimeout"))
        {
            if (property.IsValueless())
            {
                return "" + CleanSession();
            }

            this.SetConnectionTimeout(property.GetIntValue());
        }
        else if (property.IsNamed("AllowedClients"))
        {
            if (property.IsValueless())
            {
                return GetAllowedClients();
            }

            this.SetAllowedClients(property.GetRawValue());
        }
        else if (property.IsNamed("DefaultIdleTimeout"))
        {
            if (property.IsValueless())
            {
                // DefaultIdleTimeout reads through GetAbsoluteTimeout and writes through
                // SetLocalPort; both use the idleTimeout field.
                return "" + GetAbsoluteTimeout();
            }

            this.SetLocalPort(property.GetIntValue());
        }
        else if (property.IsNamed("IdleTimeout"))
        {
            // Without index text, IdleTimeout is neither read nor written, and the method returns
            // "".
            if (!StringHelper.IsNullOrEmpty(property.GetIndexText()))
            {
                SecureTcpClient connection = this.GetConnection(property.GetIndexText());
                if (property.IsValueless())
                {
                    return "" + connection.GetDelay();
                }

                connection.SetDelay(property.GetIntValue());
            }
        }
        else if (property.IsNamed("SSLNegotiatedVersion") || property.IsNamed("SSLNegotiatedCipher") || property.IsNamed("SSLNegotiatedCipherSuite") || property.IsNamed("SSLNegotiatedKeySize") || property.IsNamed("SSLNegotiatedKeyExchange") || property.IsNamed("SSLNegotiatedKeyExchangeSize"))
        {
            // These negotiated values come only from a single connection; a query without index
            // text returns "", and a set is passed to the base class.
            if (property.IsValueless())
            {
                if (!StringHelper.IsNullOrEmpty(property.GetIndexText()))
                {
                    return this.GetConnection(property.GetIndexText()).ApplyConfig(property.GetName());
                }
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }
        }
        else
        {
            return base.ApplyConfigProperty(property);
        }

        return "";
    }

    public byte[] GetRecordFile()
    {
        return payload;
    }

    public void SetPayload(byte[] value)
    {
        payload = value;
    }

    public bool IsPlatformSecurityEnabled()
    {
        return secondaryEnabled;
    }

    public void SetSecondaryEnabled(bool value)
    {
        secondaryEnabled = value;
    }

    public string GetAllowedClients()
    {
        return allowedClients;
    }

    public void SetAllowedClients(string value)
    {
        allowedClients = value;
    }

    public int IsWindowsPlatform()
    {
        return keepAliveLevel;
    }

    public virtual void SetKeepAliveLevel(int value)
    {
        keepAliveLevel = value;
        Transport.SetKeepAlive(value > 0);
    }

    public int CleanSession()
    {
        return connectionTimeout;
    }

    public void SetConnectionTimeout(int value)
    {
        connectionTimeout = value;
    }

    public virtual int GetAbsoluteTimeout()
    {
        return idleTimeout;
    }

    public virtual void SetLocalPort(int value)
    {
        idleTimeout = value;
    }

    public int GetConfiguration()
    {
        return maxLineLength;
    }

    public void SetLineLength(int value)
    {
        maxLineLength = value;
    }

    protected internal override bool HasFreeSlot()
    {
        // True while the table holds fewer than MaxConnections entries; for example 99999 entries
        // against the default 100000 leaves one slot.
        return Connections.Count < MaxConnections;
    }

    public override void SetListening(bool listening)
    {
        // Turning listening on with a connection mode set requires a server certificate (error
        // 282) and a valid cipher-suite list before the base starts listening; turning it off
        // skips both checks.
        if (listening && IsConnectionModeSet())
        {
            if (GetServerCertificate() == null)
            {
                string message = "A valid certificate is required before the server can be activated.";
                throw new PgpException(282, message);
            }

            SecureTcpClient.ValidateCipherSuites(((SecurityProvider)this).IsReady(), GetSslAlgorithmList());
        }

        base.SetListening(listening);
    }

    protected internal override bool HandleAccepted(Socket socket)
    {
        bool[] accept = new bool[]
        {
            Connections.Count < MaxConnections
        };
        accept[0] = this.IsAllowedClient(DictionaryHelper.GetRemoteAddress(socket));
        // The one-element array is shared with the notifier's handler, which sees the allow-list
        // result and can reverse it by changing accept[0].
        this.RaistorleLixing(DictionaryHelper.GetRemoteAddress(socket), DictionaryHelper.GetRemotePort(socket), accept);
        if (accept[0])
        {
            // The decimal hash code of the socket becomes the id that every later per-connection
            // call and notification uses.
            string connectionId = "" + socket.GetHashCode();
            SecureTcpClient client = CreattorleLixion(socket, connectionId);
            // Each server setting is read at accept time and copied onto the new client before it
            // is registered and started.
            client.OnCommitResult(false);
            client.SetTimeoutSeconds(this.IsWindowsPlatform());
            client.SetConnectionTimeout(this.CleanSession());
            client.SetRawSocketData(this.GetRecordFile());
            client.SetSingleLineMode(this.IsPlatformSecurityEnabled());
            client.SetMaxLineLength(this.GetConfiguration());
            client.SetLinger(this.GetLinger());
            client.SetLingerTime(this.GetLingerTime());
            client.SetKeepAliveInterval(GetKeepAliveInterval());
            client.SetKeepAliveTime(GetKeepAliveTime());
            client.SetTcpKeepAlive(this.IsTcpKeepAlive());
            client.SetRetryValue(this.GetOutBufferSize());
            client.SetTimeoutValue(this.GetInBufferSize());
            client.SetCloseStreamAfterTransfer(this.IsWriterOpen());
            client.SetMaxTransferRate(this.GetMaxTransferRate());
            client.SetCharsetMode(((SecurityProvider)this).GetCharsetModeValue());
            client.SetEncoding(GetEncodingName());
            ((ExpectSession)client).SetThreadCulture(((ExpectSession)this).IsReady());
            ((ExpectSession)client).ParseIntLenient(base.IsWindowsPlatform());
            client.CloseListener(base.CleanSession());
            client.SetState(((SecurityProvider)this).State);
            client.SetSslProviderName(GetSslProviderName());
            client.SetSslCipherStrength(GetSslCipherStrength());
            client.SetSslAlgorithmList(GetSslAlgorithmList());
            client.SetSslEnabledProtocols(GetSslEnabledProtocols());
            client.ParseIntLenient(base.GetAbsoluteTimeout());
            client.SetTls13SupportedGroups(base.OpenRecordFile());
            client.SetTerminalModes(((SecureTcpClient)this).GetSyncLock());
            client.SetServerCaKey(GetCharsetModeValue());
            client.SetSslSecurityFlags(GetSslSecurityFlags());
            client.SetReuseSslSession(GetReuseSslSession());
            client.SetConnectionMode(GetConnectionMode());
            client.SetSslProviderName(GetSslProviderName());
            client.SetSslClientMode(false);
            client.SetServerCertificate(GetServerCertificate());
            client.SetServerCaCerts(this.GetServerCaCerts());
            client.SetActive(IsActive());
            client.CopyCertChainSettings(this);
            client.SetSslEnableRenegotiation(GetSslEnableRenegotiation());
            // The preferred DH group size, 1024 by default, becomes the client's DH key size.
            client.DhKeySize = dhGroupBits;
            client.SetDelay(GetAbsoluteTimeout());
            client.SetAllowPlatformAes(GetAllowPlatformAes());
            client.SetCleanSession(GetLocalPath());
            client.SetAllowWeakDhKeys(GetAllowWeakDhKeys());
            // The client is registered before its task starts, so its first callbacks can already
            // find it by id.
            lock (SyncLock)
            {
                DictionaryHelper.Put((IDictionary)Connections, connectionId, client);
            }
            // Brings the connection up on a thread-pool task, so HandleAccepted returns without
            // waiting on it.
            Task.Run(() => DisconnectClient(client));
        }

        return accept[0];
    }

    /// <summary>
    /// Calls SetConnected(true, false) while holding the connection's own lock; HandleAccepted runs
    /// it on a separate task for each accepted client.
    /// </summary>
    protected internal virtual void DisconnectClient(object client)
    {
        SocketConnection connection = (SocketConnection)client;
        lock (((SecurityProvider)connection).GetSyncLock())
        {
            connection.SetConnected(true, false);
        }
    }

    /// <summary>
    /// Builds a SocketConnection that shares this server's SyncLock and certificate cache; because
    /// the method is virtual, a subclass can return another SecureTcpClient.
    /// </summary>
    protected internal virtual SecureTcpClient CreattorleLixion(Socket socket, string connectionId)
    {
        SocketConnection connection = new SocketConnection(this, socket, SyncLock, connectionId);
        connection.SetCertificateCache(this.Settings);
        return connection;
    }

    public void SetMaxConnections(int value)
    {
        lock (SyncLock)
        {
            MaxConnections = value;
        }
    }

    public int GetDelay()
    {
        lock (SyncLock)
        {
            return MaxConnections;
        }
    }

    public Hashtable OpenRecordFile()
    {
        // Returns the live table, not a copy, so callers see later additions and removals.
        return Connections;
    }

    /// <summary>
    /// Looks the id up under SyncLock and throws PgpException 126 when it is missing; all
    /// per-connection methods depend on this check.
    /// </summary>
    protected internal SecureTcpClient GetConnection(object connectionId)
    {
        object entry = null;
        lock (SyncLock)
        {
            entry = DictionaryHelper.Get((IDictionary)Connections, connectionId);
        }

        if (entry == null)
        {
            throw new PgpException(126, "Invalid connectionID.");
        }

        return (SecureTcpClient)entry;
    }

    public bool IsValidHostname(string host)
    {
        if (host.Contains(":"))
        {
            return false;
        }

        for (int i = 0; i < host.Length; i++)
        {
            if (host[i] >= 'a' && host[i] <= 'z' || host[i] >= 'A' && host[i] <= 'Z' || host[i] == '-')
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each trimmed comma-separated entry is first matched as a wildcard pattern against the
    /// address. If that fails and the entry passes IsValidHostname, the entry is resolved and each
    /// resolved address is compared with the address as an exact string.
    /// </summary>
    public bool IsAllowedClient(string address)
    {
        if (allowedClients == null || allowedClients.Equals("*") || allowedClients.Trim().Equals(""))
        {
            return true;
        }

        string[] entries = StringHelper.Split(allowedClients, ",");
        foreach (string item in entries)
        {
            string pattern = item.Trim();
            if (WildcardMatcher.Matches(address, pattern))
            {
                return true;
            }
            else if (this.IsValidHostname(pattern))
            {
                foreach (string resolved in DictionaryHelper.ResolveAddresses(pattern))
                {
                    if (resolved.ToString().Equals(address))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lets the notifier inspect the remote address and port and decide through accept[0] whether
    /// the socket is kept.
    /// </summary>
    protected internal virtual void RaistorleLixing(string address, int port, bool[] accept)
    {
        if (notifier != null)
        {
            notifier.NotifyBoolArray(address, port, accept);
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Code 0 queues the id in PendingRemovals and leaves it in
    /// Connections for RemoveClosedConnection; any other code removes it here. The notifier runs
    /// before the removal, so the id can still be looked up inside the handler.
    /// </summary>
    public void RemovtorleLixion(object connectionId, int code, string description)
    {
        if (Connections.ContainsKey(connectionId))
        {
            if (code == 0)
            {
                lock (SyncLock)
                {
                    PendingRemovals.Add(connectionId);
                }
            }

            this.RaistorleLixionClosed((string)connectionId, code, description);
            if (code != 0 && Connections.ContainsKey(connectionId))
            {
                lock (SyncLock)
                {
                    Connections.Remove(connectionId);
                }
            }
        }
    }

    protected internal virtual void RaistorleLixionClosed(string connectionId, int code, string description)
    {
        if (notifier != null)
        {
            notifier.NotifyTextInt(connectionId, code, description);
        }
    }

    public void ReceiveData(object connectionId, byte[] data, bool endOfLine)
    {
        this.RaiseDataReceived((string)connectionId, data, endOfLine);
    }

    protected internal virtual void RaiseDataReceived(string connectionId, byte[] data, bool endOfLine)
    {
        if (notifier != null)
        {
            notifier.NotifyBytesBool(connectionId, data, endOfLine);
        }
    }

    /// <summary>
    /// Notifies first, then drops the id from both PendingRemovals and Connections in one locked
    /// step, so shutdown sees the two counts change together.
    /// </summary>
    public void RemoveClosedConnection(object connectionId, int code, string description)
    {
        if (Connections.ContainsKey(connectionId))
        {
            this.RaistorleLixionRemoved((string)connectionId, code, description);
            lock (SyncLock)
            {
                if (PendingRemovals.Contains(connectionId))
                {
                    PendingRemovals.RemoveItem(connectionId);
                }

                Connections.Remove(connectionId);
            }
        }
    }

    protected internal virtual void RaistorleLixionRemoved(string connectionId, int code, string description)
    {
        if (notifier != null)
        {
            notifier.NotifyIntText(connectionId, code, description);
        }
    }

    public void HandleClientClosed(object connectionId)
    {
        this.NotifyClientClosed((string)connectionId);
    }

    public virtual void NotifyClientClosed(string connectionId)
    {
        if (notifier != null)
        {
            notifier.NotifyString(connectionId);
        }
    }

    public void Log(object connectionId, int level, string message)
    {
        this.RaiseLog((string)connectionId, level, message);
    }

    protected internal virtual void RaiseLog(string connectionId, int level, string message)
    {
        if (notifier != null)
        {
            // Prefixes the message with the id, so connection "42" logging "ready" yields "42:
            // ready".
            notifier.NotifyIntTextAlt(connectionId, level, connectionId + ": " + message);
        }
    }

    public override void WriteTokenCode(int level, string message)
    {
        // Server-level messages use connection id "0", so they appear as "0: message".
        this.RaiseLog("0", level, message);
    }

    public virtual void NotifyMessage(object connectionId, string message)
    {
        if (Listener != null)
        {
            Listener.NotifyPair((string)connectionId, message);
        }
    }

    public virtual void NotifyFileOperation(object connectionId, byte[] data, string first, string second, string third, bool[] flags)
    {
        if (Listener != null)
        {
            Listener.NotifyBlob((string)connectionId, data, first, second, third, flags);
        }
    }

    public virtual void NotifyDirectoryListing(object connectionId, string first, string second, int[] sizes, string[] names, string[] dates, string[] attributes)
    {
        if (Listener != null)
        {
            Listener.NotifyStrings((string)connectionId, first, second, sizes, names, dates, attributes);
        }
    }

    /// <summary>
    /// After the base step, passes the timeout on to each connection whose ExpectSession.GetDelay
    /// is above zero, working over a clone because connections may be removed during the loop.
    /// </summary>
    internal override void WaitForTimeout(int timeout)
    {
        base.WaitForTimeout(timeout);
        Hashtable snapshot = (Hashtable)Connections.Clone();
        IEnumerator keys = DictionaryHelper.GetKeys((IDictionary)snapshot);
        while (keys.MoveNext())
        {
            object key = keys.Current;
            SecureTcpClient connection = (SecureTcpClient)DictionaryHelper.Get((IDictionary)snapshot, key);
            if (connection != null && ((ExpectSession)connection).GetDelay() > 0)
            {
                connection.WaitForTimeout(timeout);
            }
        }
    }
}
