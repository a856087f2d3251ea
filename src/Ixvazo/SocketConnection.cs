namespace Ixvazo {
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// One accepted client connection of a ConnectionServer. Every callback is passed on to the
    /// server tagged with the connection id, so the server can tell its connections apart.
    /// </summary>
    internal class SocketConnection : SecureTcpClient, ICloneable, IPayloadEncoder {
        private ConnectionServer server;
        private int skipCounter;

        protected internal bool active;

        protected internal string connectionId;

        private byte[] data = SecurityProvider.EmptyBytes;

        internal SocketConnection(ConnectionServer server, Socket socket, object syncLock, string connectionId) : base(((object)null), socket, syncLock) {
            this.server = server;
            this.connectionId = connectionId;
        }

        public void SetName(string name) {
            if (this.Transport.GetFilter() != null) {
                this.Transport.GetFilter().SetPeerHostPattern(name);
            }
        }

        /// <summary>
        /// Returns "*" when no TLS filter is attached.
        /// </summary>
        public new string IsPlatformSecurityEnabled() {
            if (this.Transport.GetFilter() != null) {
                return ((TlsConnection)(object)(this.Transport.GetFilter())).GetPeerHostPattern();
            }
            return "*";
        }

        public override void SetActive(bool value) {
            this.active = value;
        }

        public override bool IsActive() {
            return this.active;
        }

        public virtual void SetStream(ByteStream2 value) {
            this.ConnectFromStream(value);
        }

        /// <summary>
        /// The connection id.
        /// </summary>
        public new string GetLocalPath() {
            return this.connectionId;
        }

        public byte[] GetData() {
            return this.data;
        }

        public void SetData(byte[] value) {
            this.data = value;
        }

        /// <summary>
        /// Stores a copy of the given range instead of the caller's array.
        /// </summary>
        public void SetData(byte[] value, int offset, int length) {
            this.SetData(StringHelper.CopyRange(value, offset, length));
        }

        public string GetLocalAddress() {
            return this.GetLocalHost();
        }

        /// <summary>
        /// With a connection mode set, the next incoming message may be skipped once; otherwise
        /// nothing is skipped.
        /// </summary>
        public override void SwitchPort() {
            this.skipCounter = this.IsConnectionModeSet() ? 16 : 0;
        }

        public override void OnConnectionStateChanged(int code, string description) {
            this.server.RemovtorleLixion(this.connectionId, code, description);
        }

        public override void OnRequestComplete() {
            this.server.NotifyClientClosed(this.connectionId);
        }

        public override void OnDataReceived(byte[] buffer, bool endOfLine) {
            // Drops a single message starting with bytes 20, 0, 0, 12 only while the skip is
            // armed; any message clears the skip, so at most one is ever dropped. At least 4 bytes
            // are needed in the buffer.
            if ((this.skipCounter > 0) && (buffer[0] == 20) && (buffer[1] == 0) && (buffer[2] == 0) && (buffer[3] == 12)) {
                this.skipCounter = 0;
                return;
            }
            this.skipCounter = 0;
            this.server.RaiseDataReceived(this.connectionId, buffer, endOfLine);
        }

        public override void OnDisconnectionComplete(int code, string description) {
            this.server.RemoveClosedConnection(this.connectionId, code, description);
        }

        public override void WriteTokenCode(int code, string description) {
            this.server.RaiseLog(this.connectionId, code, description);
        }

        public override void ForwardBlob(byte[] certificate, string subject, string issuer, string status, bool[] accept) {
            this.server.NotifyFileOperation(this.connectionId, certificate, subject, issuer, status, accept);
        }

        public override void ForwardMessage(string message) {
            this.server.NotifyMessage(this.connectionId, message);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void NotifyBlob(string hostname, byte[] certificate, string subject, string issuer, string status, bool[] accept) {
            this.server.NotifyFileOperation(this.connectionId, certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void NotifyPair(string hostname, string message) {
            this.server.NotifyMessage(this.connectionId, message);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void NotifyStrings(string hostname, string cipher, string compression, int[] keyExchange, string[] hostnameMatches, string[] extensions, string[] moreInfo) {
            this.server.NotifyDirectoryListing(this.connectionId, cipher, compression, keyExchange, hostnameMatches, extensions, moreInfo);
        }

        /// <summary>
        /// Cloning a connection always throws error 702.
        /// </summary>
        public virtual object Clone() {
            throw new PgpException(702, "Clone is not supported by Connection.");
        }
    }
}
