/*
 * Holds the state of one SSH channel: its ids, local and remote flow-control windows, packet
 * sizes, buffered application data and EOF/close flags. Incoming bytes pass through ProcessInput,
 * which cuts them into frames of frameSize and hands each frame to the owning session's
 * OnChannelData. Outgoing data and control packets go through the session, and most send methods
 * do nothing once the session reference is null, which SendClose sets up. Until SetRemoteLimits
 * runs, the remote window and packet size are zero, so GetSendableSize returns 0.
 */
namespace Ixvazo
{
    using System;

    internal class SshChannel : AtomBase
    {
        private SshSessionBase session = null;
        private string channelType;
        private string channelName = "";
        /// <summary>
        /// State values used by callers; nothing in this class reads or sets them.
        /// </summary>
        public const int StateIdle = 0;
        private int maxPacketSize;
        private int windowAvailable;
        private int initialWindow;
        public const int StateOpening = 1;
        public const int StateOpen = 2;
        public const int StateClosing = 4;
        private int remoteChannelId;
        private long remoteWindow;
        private int remotePacketSize;
        private bool eofSent = false;
        private bool closeSent = false;
        private byte[] data = SecurityProvider.EmptyBytes;
        private bool flowEnabled = true;
        /// <summary>
        /// Zero means all buffered input is delivered as one frame, while a positive value means
        /// fixed-size frames.
        /// </summary>
        private int frameSize;
        private ByteBuffer2 inputBuffer = new ByteBuffer2();
        /// <summary>
        /// Set while ProcessInput runs, so that SetFrameSize does not start a nested ProcessInput.
        /// </summary>
        private bool processing = false;
        private int extendedDataMode = 0;
        private long localWindow = 0L;
        private int pendingCount;
        private int bufferLimit;
        public bool IsActive = false;

        internal SshChannel(SshSessionBase c, string d, string i)
        {
            this.session = c;
            this.channelType = d;
            this.channelName = i;
        }

        public long GetLocalWindow()
        {
            return this.localWindow;
        }

        public void SetLocalWindow(long c)
        {
            this.localWindow = c;
        }

        public int GetExtendedDataMode()
        {
            return this.extendedDataMode;
        }

        public void SetExtendedDataMode(int c)
        {
            this.extendedDataMode = c;
        }

        /// <summary>
        /// Null or empty input only rescans what is already buffered. With frameSize 4 and 10
        /// buffered bytes, two 4-byte frames are delivered and 2 bytes stay until more data
        /// arrives. With frameSize 0, all 10 bytes go out as one frame.
        /// </summary>
        public void ProcessInput(byte[] c)
        {
            this.processing = true;
            try
            {
                if (c != null && c.Length != 0)
                {
                    this.inputBuffer.Append(c);
                }
                // One buffer object is reused for every frame, so each pass replaces what the
                // session saw on the previous pass.
                ByteBuffer4 packet = new ByteBuffer4();
                // frameSize is read again on each test, so a handler that changes it during
                // OnChannelData affects the frames that follow.
                while (this.inputBuffer.GetLength() >= this.frameSize && this.inputBuffer.GetLength() > 0)
                {
                    if (this.frameSize > 0)
                    {
                        c = this.inputBuffer.Slice(0, this.frameSize);
                        this.inputBuffer = this.inputBuffer.Remove(0, this.frameSize);
                    }
                    else
                    {
                        c = this.inputBuffer.ToByteArray();
                        this.inputBuffer.Clear();
                    }
                    // The buffer is cleared and its position rewound, so the session reads this
                    // frame from its start.
                    packet.Reset();
                    packet.AppendPrefixed(c);
                    packet.ResetPosition();
                    if (this.session != null)
                    {
                        this.session.OnChannelData(this, packet);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception from the session handler does not block
                // later SetFrameSize rescans.
                this.processing = false;
            }
        }

        public void SetWindowLimits(int c, int d, int i)
        {
            this.maxPacketSize = c;
            this.initialWindow = i;
            this.windowAvailable = d;
        }

        public void SetRemoteLimits(int c, long d, int i)
        {
            this.remoteChannelId = c;
            this.remotePacketSize = i;
            this.remoteWindow = d;
        }

        public int GetFrameSize()
        {
            return this.frameSize;
        }

        /// <summary>
        /// Buffered input is reframed at once with the new size, except during a ProcessInput call,
        /// where the running loop picks up the new value.
        /// </summary>
        public void SetFrameSize(int c)
        {
            this.frameSize = c;
            if (!this.processing)
            {
                this.ProcessInput(null);
            }
        }

        public byte[] GetData()
        {
            return this.data;
        }

        /// <summary>
        /// Returns the buffered data and leaves an empty array behind, so HasData is false
        /// afterward.
        /// </summary>
        public byte[] TakeData()
        {
            byte[] taken = this.data;
            this.data = SecurityProvider.EmptyBytes;
            return taken;
        }

        public bool HasData()
        {
            return this.data.Length != 0;
        }

        public void SetData(byte[] c, int d, int i)
        {
            this.data = StringHelper.CopyRange(c, d, i);
        }

        /// <summary>
        /// Copies i bytes from offset d onto the end of the existing data; when nothing is buffered
        /// it behaves like SetData.
        /// </summary>
        public void AppendData(byte[] c, int d, int i)
        {
            if (this.data.Length != 0)
            {
                byte[] combined = new byte[this.data.Length + i];
                SystemUtils.CopyElements(this.data, 0, combined, 0, this.data.Length);
                SystemUtils.CopyElements(c, d, combined, this.data.Length, i);
                this.data = combined;
            }
            else
            {
                this.data = StringHelper.CopyRange(c, d, i);
            }
        }

        public string GetChannelType()
        {
            return this.channelType;
        }

        public string GetChannelName()
        {
            return this.channelName;
        }

        public int GetMaxPacketSize()
        {
            return this.maxPacketSize;
        }

        public int GetWindowAvailable()
        {
            return this.windowAvailable;
        }

        public int GetInitialWindow()
        {
            return this.initialWindow;
        }

        public int GetBufferLimit()
        {
            return this.bufferLimit;
        }

        public int GetRemoteChannelId()
        {
            return this.remoteChannelId;
        }

        public long GetRemoteWindow()
        {
            return this.remoteWindow;
        }

        public int GetRemotePacketSize()
        {
            return this.remotePacketSize;
        }

        /// <summary>
        /// Largest amount the peer will accept in one send. With a remote packet size of 32768 and
        /// a remote window of 20000, the result is 20000.
        /// </summary>
        public long GetSendableSize()
        {
            return Math.Min((long)this.remotePacketSize, this.remoteWindow);
        }

        public void ConsumeWindow(int c)
        {
            this.windowAvailable -= c;
        }

        public void ConsumeRemoteWindow(int c)
        {
            this.remoteWindow -= (long)c;
        }

        public void RestoreWindow(int c)
        {
            this.windowAvailable += c;
        }

        public void RestoreRemoteWindow(int c)
        {
            this.remoteWindow += (long)c;
        }

        public void NotifySessionReady()
        {
            this.session.SendWindowAdjust(this);
        }

        /// <summary>
        /// A request that matches the current state is ignored, as is any change made before key
        /// exchange finishes or with no session. Turning flow on while windowAvailable is at or
        /// below zero also sends a window adjust.
        /// </summary>
        public void SetFlowEnabled(bool c)
        {
            if (this.flowEnabled == c)
            {
                return;
            }
            if (this.session != null)
            {
                if (this.session.IsKeyExchangeDone())
                {
                    this.flowEnabled = c;
                    if (this.flowEnabled && this.GetWindowAvailable() <= 0)
                    {
                        this.NotifySessionReady();
                    }
                }
            }
        }

        public bool IsFlowEnabled()
        {
            return this.flowEnabled;
        }

        public void Send(byte[] c)
        {
            this.SendBuffered(c, 0, c.Length);
        }

        public void SendBuffered(byte[] c, int d, int i)
        {
            if (this.session != null)
            {
                // The session mode decides the path: a positive GetTimeoutSeconds() sends through
                // WriteChannelData, otherwise through WriteChannelDataRange.
                if (this.session.GetTimeoutSeconds() > 0)
                {
                    this.session.WriteChannelData(this, c, d, i);
                }
                else
                {
                    this.session.WriteChannelDataRange(this, c, d, i);
                }
            }
        }

        public void SendExtended(byte[] c, int d, int i)
        {
            if (this.session != null)
            {
                this.session.WriteChannelData(this, c, d, i);
            }
        }

        public void SendNormal(byte[] c, int d, int i)
        {
            if (this.session != null)
            {
                this.session.WriteChannelDataRange(this, c, d, i);
            }
        }

        public bool HasNoPending()
        {
            return this.pendingCount == 0;
        }

        public void SetBufferLimit(int c)
        {
            this.bufferLimit = c;
        }

        public int GetPendingCount()
        {
            return this.pendingCount;
        }

        public void SetPendingCount(int c)
        {
            this.pendingCount = c;
        }

        public string GetSessionName()
        {
            if (this.session != null)
            {
                return this.session.GetServerVersion();
            }
            return "";
        }

        public bool IsCloseSent()
        {
            return this.closeSent;
        }

        public void SetCloseSent(bool c)
        {
            this.closeSent = c;
        }

        /// <summary>
        /// The session is detached before sending, so later sends, EOF and close calls do nothing.
        /// closeSent is set even when the connection is down and no packet goes out.
        /// </summary>
        public void SendClose()
        {
            if (!this.closeSent && this.session != null)
            {
                SshSessionBase fiL = this.session;
                this.session = null;
                this.closeSent = true;
                // The packet carries the peer's channel id, not a local one.
                ByteBuffer4 xmt = CryptoHelper.CreatePacket(97);
                xmt.AppendInt32(this.remoteChannelId);
                if (fiL.IsConnected())
                {
                    fiL.SendPacket(xmt);
                }
            }
        }

        public void SetEofSent(bool c)
        {
            this.eofSent = c;
        }

        public bool IsEofSent()
        {
            return this.eofSent;
        }

        /// <summary>
        /// eofSent ends up true in every case, even with no session or a closed connection, so EOF
        /// is never tried again.
        /// </summary>
        public void SendEof()
        {
            if (!this.eofSent && this.session != null)
            {
                ByteBuffer4 xmt = CryptoHelper.CreatePacket(96);
                xmt.AppendInt32(this.remoteChannelId);
                if (this.session.IsConnected())
                {
                    this.session.SendPacket(xmt);
                }
            }
            this.eofSent = true;
        }

        /// <summary>
        /// Calls the session's SendPacket, while this class's SendPacket calls the session's
        /// WritePacket. Neither checks the session for null.
        /// </summary>
        public void WritePacket(ByteBuffer4 c)
        {
            this.session.SendPacket(c);
        }

        public void SendPacket(ByteBuffer4 c, bool d, bool i)
        {
            this.session.WritePacket(c, d, i);
        }

        public override object Clone()
        {
            throw new PgpException(702, "Clone is not supported by SSHChannel.");
        }

        /// <summary>
        /// Returns the same value as GetChannelType.
        /// </summary>
        public string GetChannelKind()
        {
            return this.channelType;
        }

        /// <summary>
        /// c is the requested size and d the fallback packet size. With remote packet size 32768
        /// and c 100000, i is 32720 and the result is 32720, further capped by the remote window.
        /// If the remote packet size is under 48, d minus 48 is used instead.
        /// </summary>
        public int ComputeReadCount(int c, int d)
        {
            long readCount = 0L;
            int i = this.GetRemotePacketSize() - 48;
            if (i < 0)
            {
                i = d - 48;
            }
            readCount = (long)((c < i) ? c : i);
            readCount = ((readCount < this.GetRemoteWindow()) ? readCount : this.GetRemoteWindow());
            return (int)readCount;
        }

        public void SetSession(SshSessionBase c)
        {
            this.session = c;
        }

        public SshSessionBase GetSession()
        {
            return this.session;
        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        protected internal virtual void ProcessPacket(ByteBuffer4 c)
        {
        }
    }
}
