/*
 * Holds the framing bytes, version, receive timeout and log level shared by every accepted
 * connection, creates an MllpServerConnection for each socket, and relays connection events to the
 * owner when it implements IAuditWriter. Connections read these settings through the getters here
 * each time they frame, parse or build a reply, so a change reaches every connection on its next
 * use. WaitForTimeout sweeps the connection table for expired receive deadlines, and SendTo starts
 * an outgoing transfer on one connection by id.
 */
namespace Ixvazo
{
    internal sealed class MllpServer : ConnectionServer
    {
        /// <summary>
        /// Defaults for endBlockChar and eolChar, used by the field initializers and by
        /// IsWindowsPlatform.
        /// </summary>
        private const int DefaultEndBlockChar = 28;
        private const int DefaultEolChar = 13;
        /// <summary>
        /// Seconds applied by each connection to every incoming chunk; 0 or less leaves deadlines
        /// unarmed and skips the sweep in WaitForTimeout.
        /// </summary>
        private int receiveTimeout;
        /// <summary>
        /// Set only when the owner implements IAuditWriter; every Notify and Raise method here does
        /// nothing without it.
        /// </summary>
        private IAuditWriter eventSink;
        private int version = 2;
        private byte startBlockChar = 11;
        private byte endBlockChar = DefaultEndBlockChar;
        private byte eolChar = DefaultEolChar;
        private byte ackChar = 6;
        private byte nakChar = 21;
        private int logLevel = 1;
        private string startBlockCharText = "0x0B";
        private string endBlockCharText = "0x1C";
        private string eolCharText = "0x0D";
        private string ackCharText = "0x06";
        private string nakCharText = "0x15";
        public MllpServer(object owner, object context) : base(owner, context)
        {
            if (owner is IAuditWriter) {
                eventSink = (IAuditWriter)owner;
            }
        }
        /// <summary>
        /// Returns the version, 1 or 2; GetDelay and GetConfiguration below test the same field.
        /// </summary>
        public int GetSyncLock()
        {
            return version;
        }
        public void SetVersion(int value)
        {
            if (value != 1 && value != 2) {
                throw new PgpException(202, "Invalid value for Version; must be 1 (Version 1) or 2 (Version 2).");
            }
            version = value;
        }
        /// <summary>
        /// True for version 1, where no commit acknowledgements are exchanged.
        /// </summary>
        public bool GetDelay()
        {
            return version == 1;
        }
        /// <summary>
        /// True for version 2; connections then wait for an ACK or NAK after sending and answer
        /// each received message with one.
        /// </summary>
        public bool GetConfiguration()
        {
            return version == 2;
        }
        public int Address()
        {
            return receiveTimeout;
        }
        /// <summary>
        /// This and the next four getters return the start block, end block, EOL, ACK and NAK bytes
        /// that connections use for framing, parsing and building ACK/NAK frames.
        /// </summary>
        public byte GetCharsetModeValue()
        {
            return startBlockChar;
        }
        public byte GetSharePort()
        {
            return endBlockChar;
        }
        public byte IsReady()
        {
            return eolChar;
        }
        public byte IsLegacyPlatformSecurity()
        {
            return ackChar;
        }
        public byte GetAllowedClients()
        {
            return nakChar;
        }
        /// <summary>
        /// Same handling as the client side, except that for unknown names the base class is called
        /// but its result is not returned; the method returns an empty string instead.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("StartBlockChar")) {
                if (property.IsValueless()) {
                    return startBlockCharText;
                }
                // The & 255 mask keeps the low byte, e.g. 0x10D becomes 0x0D.
                startBlockChar = (byte)(property.GetIntValue() & 255);
                startBlockCharText = property.GetRawValue();
            } else if (property.IsNamed("EndBlockChar")) {
                if (property.IsValueless()) {
                    return endBlockCharText;
                }
                endBlockChar = (byte)(property.GetIntValue() & 255);
                endBlockCharText = property.GetRawValue();
            } else if (property.IsNamed("EOLChar")) {
                if (property.IsValueless()) {
                    return eolCharText;
                }
                eolChar = (byte)(property.GetIntValue() & 255);
                eolCharText = property.GetRawValue();
            } else if (property.IsNamed("ACKChar")) {
                if (property.IsValueless()) {
                    return ackCharText;
                }
                ackChar = (byte)(property.GetIntValue() & 255);
                ackCharText = property.GetRawValue();
            } else if (property.IsNamed("NAKChar")) {
                if (property.IsValueless()) {
                    return nakCharText;
                }
                nakChar = (byte)(property.GetIntValue() & 255);
                nakCharText = property.GetRawValue();
            } else if (property.IsNamed("ReceiveTimeout")) {
                if (property.IsValueless()) {
                    return receiveTimeout.ToString() ?? "";
                }
                receiveTimeout = property.GetIntValue();
            } else if (property.IsNamed("LogLevel")) {
                if (property.IsValueless()) {
                    return logLevel.ToString() ?? "";
                }
                logLevel = property.GetIntValue();
            } else {
                base.ApplyConfigProperty(property);
            }
            return "";
        }
        /// <summary>
        /// Resets the base and every protocol setting to the field defaults; per-connection receive
        /// state is not touched here.
        /// </summary>
        public void IsWindowsPlatform()
        {
            base.Reset();
            version = 2;
            startBlockChar = 11;
            endBlockChar = DefaultEndBlockChar;
            eolChar = DefaultEolChar;
            ackChar = 6;
            nakChar = 21;
            receiveTimeout = 0;
            startBlockCharText = "0x0B";
            endBlockCharText = "0x1C";
            eolCharText = "0x0D";
            ackCharText = "0x06";
            nakCharText = "0x15";
            logLevel = 1;
        }
        /// <summary>
        /// Looks up a connection by id and runs its outgoing transfer, which sends that
        /// connection's inputs and, under version 2, blocks for the answer; an id that yields no
        /// connection throws code 126.
        /// </summary>
        public void SendTo(string connectionId)
        {
            MllpServerConnection connection = (MllpServerConnection)(object)GetConnection(connectionId);
            if (connection == null) {
                throw new PgpException(126, "Invalid connection Id.");
            }
            connection.StartTimeoutClock();
        }
        protected internal override SecureTcpClient CreattorleLixion(System.Net.Sockets.Socket socket, string connectionId)
        {
            // Each connection receives the server's SyncLock as its sync root.
            return new MllpServerConnection(this, socket, SyncLock, connectionId);
        }
        /// <summary>
        /// With a receive timeout configured, checks every connection after the base handling; one
        /// whose armed deadline has passed gets code 671 reported and its transfer abandoned
        /// through GetCharsetModeValue, which closes its file and resets its parser.
        /// </summary>
        internal override void WaitForTimeout(int timeout)
        {
            base.WaitForTimeout(timeout);
            if (Address() > 0) {
                System.Collections.IEnumerator keys = DictionaryHelper.GetKeys((System.Collections.IDictionary)this.OpenRecordFile());
                while (keys.MoveNext()) {
                    string connectionId = (string)keys.Current;
                    MllpServerConnection connection = (MllpServerConnection)DictionaryHelper.Get((System.Collections.IDictionary)this.OpenRecordFile(), (object)connectionId);
                    // GetLocalPath on the connection itself returns its receive deadline, while
                    // the cast to SocketConnection selects the base member that supplies the
                    // connection id string.
                    if (connection.GetLocalPath() > 0L && SystemUtils.GetUnixTimeMillis() > connection.GetLocalPath()) {
                        NotifyError(((SocketConnection)connection).GetLocalPath(), 671, "Receive Timeout. Client failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
                        connection.GetCharsetModeValue();
                    }
                }
            }
        }
        /// <summary>
        /// Logs at INFO and forwards the code and description with the connection id to the sink's
        /// WriteAuditEntry.
        /// </summary>
        protected internal override void RaistorleLixionClosed(string connectionId, int code, string description)
        {
            LogInfo(connectionId, "Remote host connected.");
            if (eventSink != null) {
                eventSink.WriteAuditEntry(connectionId, code, description);
            }
        }
        protected internal override void RaistorleLixing(string connectionId, int code, bool[] accept)
        {
            if (eventSink != null) {
                eventSink.WriteAuditFlags(connectionId, code, accept);
            }
        }
        protected internal override void RaistorleLixionRemoved(string connectionId, int code, string description)
        {
            LogInfo(connectionId, "Remote host disconnected.");
            if (eventSink != null) {
                eventSink.WriteAuditText(connectionId, code, description);
            }
        }
        public void NotifyMessageStart(string connectionId)
        {
            if (eventSink != null) {
                eventSink.WriteAuditName(connectionId);
            }
        }
        public void NotifyMessageEnd(string connectionId)
        {
            if (eventSink != null) {
                eventSink.WriteAuditTag(connectionId);
            }
        }
        public void NotifyDataChunk(string connectionId, long count, byte[] chunk)
        {
            if (eventSink != null) {
                eventSink.WriteAuditBuffer(connectionId, count, chunk);
            }
        }
        public void NotifyNotice(string connectionId, int level, string message, string levelName)
        {
            if (eventSink != null) {
                eventSink.WriteAuditDetail(connectionId, level, message, levelName);
            }
        }
        public void NotifyError(string connectionId, int code, string description)
        {
            if (eventSink != null) {
                eventSink.WriteAuditLabel(connectionId, code, description);
            }
        }
        public void NotifyCommitResult(string connectionId, bool accepted)
        {
            if (eventSink != null) {
                eventSink.WriteAuditFlag(connectionId, accepted);
            }
        }
        public void NotifyCommitAck(string connectionId, bool[] accepted)
        {
            if (eventSink != null) {
                eventSink.WriteAuditFlagList(connectionId, accepted);
            }
        }
        /// <summary>
        /// Levels are 1 INFO, 2 VERBOSE and 3 DEBUG.
        /// </summary>
        public void LogInfo(string connectionId, string message)
        {
            Log(connectionId, 1, message, "INFO");
        }
        public void LogVerbose(string connectionId, string message)
        {
            Log(connectionId, 2, message, "VERBOSE");
        }
        public void CompareOrdinal(string connectionId, string message)
        {
            Log(connectionId, 3, message, "DEBUG");
        }
        /// <summary>
        /// Any message above logLevel is dropped, so the default 1 passes INFO only and DEBUG needs
        /// logLevel 3.
        /// </summary>
        public void Log(string connectionId, int level, string message, string levelName)
        {
            if (level > logLevel) {
                return;
            }
            this.NotifyNotice(connectionId, level, message, levelName);
        }
    }
}
