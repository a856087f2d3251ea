/*
 * Runs the exchange for one accepted socket: StartTimeoutClock frames and sends a payload, and
 * ProcessIncomingData parses incoming bytes with a four-state machine, reading every framing byte,
 * the version and the timeout from the owning MllpServer. The two paths meet in ackReceived and
 * nakReceived, which the receive path sets when a commit frame arrives and the version 2 send
 * waits on. Events and logs go to the server tagged with the id from base.GetLocalPath. The
 * server's timeout sweep reads this connection's deadline and calls GetCharsetModeValue to abandon
 * a stalled message.
 */
namespace Ixvazo
{
    internal sealed class MllpServerConnection : SocketConnection
    {
        /// <summary>
        /// Takes received payload in place of the output file and outputData when set.
        /// </summary>
        private ByteStream2 outputStream;
        private MllpServer server;
        /// <summary>
        /// Opened when a data message starts and an output path is set; closed after the last
        /// chunk, on write failure, on timeout reset or on disconnect mid-message.
        /// </summary>
        private ByteStream2 outputFileStream;
        /// <summary>
        /// 0 waits for a start block, 1 tells a commit frame from data, 2 copies payload, 3 expects
        /// the EOL; the value is kept across calls.
        /// </summary>
        private int receiveState;
        private ByteStream2 inputStream;
        private bool ackReceived;
        private bool nakReceived;
        private string outputFile = "";
        private ByteBuffer3 outputData = new ByteBuffer3();
        /// <summary>
        /// Unix-millisecond deadline read by the server's sweep through GetLocalPath; -1 means none
        /// is armed.
        /// </summary>
        private long receiveDeadline = -1L;
        /// <summary>
        /// Payload bytes of the current message so far; 0 after a start block, -1 before the first
        /// one and after a timeout reset.
        /// </summary>
        private long receivedCount = -1L;
        private string inputFile = "";
        private byte[] inputData = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Keeps bytes seen in state 1 until four are available for the commit frame comparison.
        /// </summary>
        private ByteBuffer3 pendingFrame = new ByteBuffer3();
        internal MllpServerConnection(MllpServer server, System.Net.Sockets.Socket socket, object syncRoot, string connectionId) : base(server, socket, syncRoot, connectionId)
        {
            this.server = server;
        }
        /// <summary>
        /// Sends one framed message to this client and, under version 2, blocks until an ACK or
        /// NAK, throwing 670 on NAK, 1120 when the connection drops and 1117 when not connected.
        /// </summary>
        public void StartTimeoutClock()
        {
            if (!IsConnected()) {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            MllpServerConnection connection = this;
            bool lockTaken;
            // Both flags are cleared before the send so the wait ends only on an answer that
            // arrives after it starts.
            nakReceived = lockTaken = false;
            connection.ackReceived = lockTaken;
            object syncRoot = SyncLock;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                pendingFrame.Clear();
                server.LogInfo(base.GetLocalPath(), "Beginning outgoing data transfer.");
                // Payload source order is input stream, then input file when its path is
                // non-empty, then inputData.
                SendBytesChecked(new byte[] { server.GetCharsetModeValue() });
                if (GetInputStream() != null) {
                    server.LogVerbose(base.GetLocalPath(), "Sending data from the input stream.");
                    ConnectFromStream(GetInputStream());
                } else if (GetDelay().Length > 0) {
                    server.LogVerbose(base.GetLocalPath(), "Sending data from the input file \"" + GetDelay() + "\".");
                    ConnectFromFile(GetDelay());
                } else {
                    server.LogVerbose(base.GetLocalPath(), "Sending data from InputData (" + inputData.Length.ToString() + " bytes).");
                    SendBytesChecked(GetRecordFile());
                }
                // End block and EOL follow the payload in one send, 1C 0D with defaults.
                SendBytesChecked(new byte[] { server.GetSharePort(), server.IsReady() });
                if (server.GetConfiguration()) {
                    server.LogInfo(base.GetLocalPath(), "MLLP version 2 protocol in use; must wait for a commit acknowledgement.");
                    // Only ProcessIncomingData sets these flags; each pass checks the connection,
                    // then calls GetSyncLock through ExpectSession.
                    while (!ackReceived && !nakReceived) {
                        if (!IsConnected()) {
                            throw new PgpException(1120, "Connection dropped by remote host.");
                        }
                        ((ExpectSession)this).GetSyncLock();
                    }
                    server.LogInfo(base.GetLocalPath(), ackReceived ? "Received a positive commit acknowledgement (ACK)." : "Received a negative commit acknowledgement (NAK).");
                    if (nakReceived) {
                        throw new PgpException(670, "Negative commit acknowledgement (NAK) received from client.");
                    }
                }
                server.LogInfo(base.GetLocalPath(), "Sent data successfully.");
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }
        /// <summary>
        /// Runs under SyncLock: base handling first, then the deadline is rearmed from the server's
        /// timeout so it counts time since the last chunk; parser errors are stored with
        /// SetLastException and not rethrown.
        /// </summary>
        public override void OnDataReceived(byte[] data, bool isLast)
        {
            lock (SyncLock) {
                base.OnDataReceived(data, isLast);
                try {
                    if (server.Address() > 0) {
                        this.SetReceiveTimeout((long)server.Address());
                    }
                    ProcessIncomingData(data);
                    return;
                } catch (System.Exception ex) {
                    SetLastException(ex);
                    return;
                }
            }
        }
        /// <summary>
        /// Example of a split frame with defaults: chunk 0B 06 moves from state 0 to state 1 and,
        /// being only two bytes, is saved in pendingFrame; the next chunk 1C 0D joins it into 0B 06
        /// 1C 0D, which matches the ACK frame, sets ackReceived and returns to state 0.
        /// </summary>
        private void ProcessIncomingData(byte[] data)
        {
            MllpServer owner = server;
            // base.GetLocalPath gives the connection id string used in every server call, while
            // this class's own GetLocalPath returns the deadline.
            string connectionId = base.GetLocalPath();
            string prefix = "Receiving ";
            int offset;
            int current = data.Length;
            owner.LogVerbose(connectionId, prefix + current.ToString() + " bytes of data.");
            offset = 0;
            while (offset < data.Length) {
                current = receiveState;
                switch (current) {
                case 0:
                    // Bytes ahead of the start block are reported as code 671 and dropped; with no
                    // start block left in the chunk the rest is ignored.
                    int start = IndexOfByte(data, server.GetCharsetModeValue(), offset);
                    if (start != offset) {
                        byte[] skipped = start < 0 ? StringHelper.CopyRange(data, offset, data.Length - offset) : StringHelper.CopyRange(data, offset, start - offset);
                        server.NotifyError(base.GetLocalPath(), 671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringHelper.ToHex(skipped) + ").");
                        server.LogInfo(base.GetLocalPath(), "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringHelper.ToHex(skipped) + ").");
                        if (start < 0) {
                            return;
                        }
                    }
                    server.LogVerbose(base.GetLocalPath(), "Received a start block character.");
                    receivedCount = 0L;
                    outputData.Clear();
                    // offset stays on the start byte because the frame comparison in state 1
                    // begins with it.
                    offset = start;
                    receiveState = 1;
                    break;
                case 1:
                    // With fewer than four bytes available they wait in pendingFrame; the next
                    // call joins them with its data and restarts offset at 0 on the joined array.
                    if (pendingFrame.GetLength() + data.Length - offset < 4) {
                        pendingFrame.AddBytes(StringHelper.CopyRange(data, offset, data.Length - offset));
                        offset = data.Length;
                    } else {
                        if (pendingFrame.GetLength() > 0) {
                            pendingFrame.AddBytes(StringHelper.CopyRange(data, offset, data.Length - offset));
                            data = pendingFrame.GetBytes();
                            pendingFrame.Clear();
                            offset = 0;
                        }
                        byte[] frame = StringHelper.CopyRange(data, offset, 4);
                        // A commit frame sets the flag StartTimeoutClock waits on, reports it to
                        // the server and consumes four bytes.
                        if (StringHelper.BytesEqual(frame, GetAckFrame())) {
                            ackReceived = true;
                            receiveState = 0;
                            server.NotifyCommitResult(base.GetLocalPath(), true);
                            offset += 4;
                        } else if (StringHelper.BytesEqual(frame, GetNakFrame())) {
                            nakReceived = true;
                            receiveState = 0;
                            server.NotifyCommitResult(base.GetLocalPath(), false);
                            offset += 4;
                        } else {
                            // Any other frame starts a data message: the server's NotifyMessageEnd
                            // hook is raised, the output file is opened when a path is set, and
                            // only the start byte is skipped so state 2 reads the first payload
                            // byte.
                            server.NotifyMessageEnd(base.GetLocalPath());
                            if (IsWindowsPlatform().Length > 0) {
                                outputFileStream = new FileOutputStream(IsWindowsPlatform());
                            }
                            offset++;
                            receiveState = 2;
                        }
                    }
                    break;
                case 2:
                    {
                        // Payload runs to the end block byte or the chunk's end; receivedCount
                        // carries the running total, e.g. chunks of 4 and 6 bytes report 4 then
                        // 10.
                        int end = IndexOfByte(data, server.GetSharePort(), offset);
                        int length = end < 0 ? data.Length - offset : end - offset;
                        byte[] chunk = StringHelper.CopyRange(data, offset, length);
                        receivedCount += length;
                        server.LogVerbose(base.GetLocalPath(), "Received " + length.ToString() + " bytes of data.");
                        server.NotifyDataChunk(base.GetLocalPath(), receivedCount, chunk);
                        // isLast marks the chunk closed by the end block, which lets
                        // WriteReceivedData close the file.
                        WriteReceivedData(chunk, (end >= 0));
                        if (end >= 0) {
                            server.LogVerbose(base.GetLocalPath(), "Received an end block character.");
                            receiveState = 3;
                        }
                        // The end block byte is consumed; state 3 may begin on the next call.
                        offset = end >= 0 ? end + 1 : data.Length;
                        break;
                    }
                case 3:
                    {
                        bool[] accepted = new bool[] { true };
                        // A missing EOL leaves accepted false and the byte unconsumed, so state 0
                        // examines it next.
                        if (data[offset] != server.IsReady()) {
                            server.NotifyError(base.GetLocalPath(), 671, "An EOL character was not received immediately after the end block character.");
                            server.LogInfo(base.GetLocalPath(), "An EOL character was not received immediately after the end block character.");
                            accepted = new bool[1];
                        } else {
                            server.LogVerbose(base.GetLocalPath(), "Received an EOL character.");
                            offset++;
                        }
                        server.NotifyMessageStart(base.GetLocalPath());
                        if (server.GetConfiguration()) {
                            // accepted[0] is read after the server's sink has the array, so a
                            // value it stores there chooses between the ACK and NAK reply.
                            server.NotifyCommitAck(base.GetLocalPath(), accepted);
                            if (accepted[0]) {
                                server.LogInfo(base.GetLocalPath(), "MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
                                SendBytes(GetAckFrame());
                            } else {
                                server.LogInfo(base.GetLocalPath(), "MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
                                SendBytes(GetNakFrame());
                            }
                        }
                        server.LogInfo(base.GetLocalPath(), "Received data successfully.");
                        receiveState = 0;
                        break;
                    }
                }
            }
            // The deadline is cleared only when the chunk ends between messages.
            if (receiveState == 0) {
                receiveDeadline = -1L;
            }
        }
        /// <summary>
        /// Writes payload to the output stream if set, else the open file, else outputData; a
        /// failed file write closes and drops the file before rethrowing, and after the last chunk
        /// the finally block closes it.
        /// </summary>
        private void WriteReceivedData(byte[] chunk, bool isLast)
        {
            if (AttachCurrentThread() != null) {
                server.LogInfo(base.GetLocalPath(), "Writing received data to the output stream.");
                AttachCurrentThread().kG(chunk);
                return;
            }
            if (outputFileStream != null) {
                try {
                    server.LogInfo(base.GetLocalPath(), "Writing received data to the output file \"" + IsWindowsPlatform() + "\").");
                    outputFileStream.kG(chunk);
                    return;
                } catch (System.Exception ex) {
                    try {
                        try {
                            outputFileStream.ou();
                        } catch (System.Exception) { }
                    } finally {
                        outputFileStream = null;
                    }
                    throw ex;
                } finally {
                    if (isLast && outputFileStream != null) {
                        try {
                            outputFileStream.ou();
                        } catch (System.Exception) {
                        } finally {
                            outputFileStream = null;
                        }
                    }
                }
            }
            server.LogInfo(base.GetLocalPath(), "Writing received data to OutputData.");
            outputData.AddBytes(chunk);
        }
        /// <summary>
        /// Abandons any message in progress: closes the output file ignoring errors, disarms the
        /// deadline and returns the parser to state 0; called by the server's timeout sweep.
        /// </summary>
        public void GetCharsetModeValue()
        {
            if (outputFileStream != null) {
                try {
                    outputFileStream.ou();
                } catch (System.Exception) {
                } finally {
                    outputFileStream = null;
                }
            }
            receiveDeadline = -1L;
            receivedCount = -1L;
            receiveState = 0;
        }
        /// <summary>
        /// Only a disconnect mid-message with an open file reports code 672 and closes that file.
        /// </summary>
        public override void OnDisconnectionComplete(int code, string description)
        {
            base.OnDisconnectionComplete(code, description);
            if (receiveState != 0 && outputFileStream != null) {
                server.NotifyError(base.GetLocalPath(), 672, "A network interruption forced the closure of the file stream.");
                try {
                    outputFileStream.ou();
                } catch (System.Exception) {
                } finally {
                    outputFileStream = null;
                }
            }
        }
        public string IsWindowsPlatform()
        {
            return outputFile;
        }
        public void SetOutputFilePath(string path)
        {
            outputFile = path;
        }
        public ByteStream2 AttachCurrentThread()
        {
            return outputStream;
        }
        public void SetOutputStream(ByteStream2 stream)
        {
            outputStream = stream;
        }
        public byte[] CleanSession()
        {
            return outputData.GetBytes();
        }
        public void SetOutputData(byte[] data)
        {
            outputData.SetData(data);
        }
        public string GetDelay()
        {
            return inputFile;
        }
        public void ParseIntLenient(string path)
        {
            inputFile = path;
        }
        public ByteStream2 GetInputStream()
        {
            return inputStream;
        }
        public void SetInputStream(ByteStream2 stream)
        {
            inputStream = stream;
        }
        public byte[] GetRecordFile()
        {
            return inputData;
        }
        /// <summary>
        /// Stores the length bytes of data starting at offset as the payload for the next send.
        /// </summary>
        public void SetInputDataRange(byte[] data, int offset, int length)
        {
            inputData = StringHelper.CopyRange(data, offset, length);
        }
        public void SetInputData(byte[] data)
        {
            inputData = data;
        }
        public long GetLocalPath()
        {
            return receiveDeadline;
        }
        /// <summary>
        /// Sets the deadline to now plus seconds * 1000 in Unix milliseconds, e.g. 10 gives now +
        /// 10000.
        /// </summary>
        public void SetReceiveTimeout(long seconds)
        {
            receiveDeadline = SystemUtils.GetUnixTimeMillis() + seconds * 1000L;
        }
        /// <summary>
        /// Linear search from startIndex; -1 when the byte is absent, data is null or empty, or
        /// startIndex is at or past the end.
        /// </summary>
        private int IndexOfByte(byte[] data, byte value, int startIndex)
        {
            if (data == null || data.Length == 0 || startIndex >= data.Length) {
                return -1;
            }
            for (int index = startIndex; index < data.Length; index++) {
                if (data[index] == value) {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// Built from the server's current settings on each call, e.g. 0B 06 1C 0D for ACK and 0B
        /// 15 1C 0D for NAK with defaults.
        /// </summary>
        private byte[] GetAckFrame()
        {
            return new byte[] { server.GetCharsetModeValue(), server.IsLegacyPlatformSecurity(), server.GetSharePort(), server.IsReady() };
        }
        private byte[] GetNakFrame()
        {
            return new byte[] { server.GetCharsetModeValue(), server.GetAllowedClients(), server.GetSharePort(), server.IsReady() };
        }
    }
}
