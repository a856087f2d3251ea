/*
 * Frames messages over a secure TCP client and parses incoming bytes with a four-state machine in
 * ProcessIncomingData that may span many OnDataReceived calls. Outgoing payloads are wrapped
 * between a configurable start block byte and a trailing end block plus EOL pair. The send path,
 * IsLegacyPlatformSecurity, and the receive path share the ackReceived and nakReceived flags.
 * Under version 2 the sender loops until the receive path sees a four-byte ACK or NAK frame, and
 * the receive path answers each complete data message with such a frame. Received payload goes to
 * the output stream, else the output file, else outputData, and events reach the owner only when
 * it implements IQueueWriter.
 */
namespace Ixvazo
{
    internal sealed class MllpClient : SecureTcpClient
    {
        /// <summary>
        /// Defaults used by CleanSession when restoring endBlockChar and eolChar; they equal the
        /// 0x1C and 0x0D kept in the matching text fields.
        /// </summary>
        private const int DefaultEndBlockChar = 28;
        private const int DefaultEolChar = 13;
        /// <summary>
        /// Takes received payload ahead of the output file and outputData; exposed through
        /// UpdateDelayClock.
        /// </summary>
        private ByteStream2 outputStream;
        /// <summary>
        /// File for the message being received, opened when a data message starts; it is closed and
        /// nulled after its last chunk, on a write failure, on receive timeout or on a disconnect
        /// mid-message.
        /// </summary>
        private ByteStream2 outputFileStream;
        /// <summary>
        /// Source for outgoing payload, preferred over inputFile and inputData whenever it is set.
        /// </summary>
        private ByteStream2 inputStream;
        /// <summary>
        /// Set by ProcessIncomingData when an ACK or NAK frame arrives and polled by the version 2
        /// wait loop in IsLegacyPlatformSecurity, which clears both before each send.
        /// </summary>
        private bool ackReceived;
        private bool nakReceived;
        /// <summary>
        /// 0 waits for a start block byte, 1 tells a four-byte ACK/NAK frame from a data message, 2
        /// copies payload up to the end block byte, 3 expects the EOL byte and answers; the value
        /// persists across calls, so a message may be split anywhere.
        /// </summary>
        private int receiveState;
        /// <summary>
        /// Receive timeout in seconds; 0 or less leaves the per-chunk deadline unarmed.
        /// </summary>
        private int receiveTimeout;
        private IQueueWriter eventSink;
        private string outputFile = "";
        /// <summary>
        /// Collects the current message's payload when neither an output stream nor a file takes
        /// it; cleared at each start block byte.
        /// </summary>
        private ByteBuffer3 outputData = new ByteBuffer3();
        /// <summary>
        /// Holds bytes seen in state 1 while fewer than four are available, so a frame split across
        /// calls can still be compared.
        /// </summary>
        private ByteBuffer3 pendingFrame = new ByteBuffer3();
        private string inputFile = "";
        private byte[] inputData = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Only version 2 waits for and sends commit acknowledgements; SetVersion accepts 1 or 2.
        /// </summary>
        private int version = 2;
        /// <summary>
        /// Each framing byte holds its configured value after the &amp; 255 mask, while the
        /// matching Text field below keeps the raw text for read-back.
        /// </summary>
        private byte startBlockChar = 11;
        private byte endBlockChar = 28;
        private byte eolChar = 13;
        private byte ackChar = 6;
        private byte nakChar = 21;
        /// <summary>
        /// Running payload byte count of the current message; -1 until the first start block, reset
        /// to 0 at each one.
        /// </summary>
        private int receivedCount = -1;
        /// <summary>
        /// Absolute deadline in Unix milliseconds; -1 means no deadline is armed.
        /// </summary>
        private long receiveDeadline = -1L;
        /// <summary>
        /// Messages with a level above this are dropped: 1 passes INFO only, 2 adds VERBOSE, and 0
        /// or less passes nothing.
        /// </summary>
        private int logLevel = 1;
        /// <summary>
        /// Returned when the matching property is read without a value; overwritten by the raw text
        /// on each write so a read echoes what was configured.
        /// </summary>
        private string startBlockCharText = "0x0B";
        private string endBlockCharText = "0x1C";
        private string eolCharText = "0x0D";
        private string ackCharText = "0x06";
        private string nakCharText = "0x15";
        /// <summary>
        /// Events are raised only when the owner implements IQueueWriter; otherwise every notify
        /// method below does nothing.
        /// </summary>
        public MllpClient(object owner, object context) : base(owner, context)
        {
            if (owner is IQueueWriter) {
                eventSink = (IQueueWriter)owner;
            }
        }
        /// <summary>
        /// Returns the output file path; an empty path means no file is opened for incoming
        /// messages.
        /// </summary>
        public string GetConfiguration()
        {
            return outputFile;
        }
        public void ApplyConfig(string path)
        {
            outputFile = path;
        }
        /// <summary>
        /// Returns the output stream, which takes precedence over the output file and outputData
        /// when receiving.
        /// </summary>
        public ByteStream2 UpdateDelayClock()
        {
            return outputStream;
        }
        public void SetOutputStream(ByteStream2 stream)
        {
            outputStream = stream;
        }
        /// <summary>
        /// Returns the payload collected in outputData for the most recent message that used it.
        /// </summary>
        public byte[] GetRecordFile()
        {
            return outputData.GetBytes();
        }
        public void SetOutputData(byte[] data)
        {
            outputData.SetData(data);
        }
        public string GetDataStream()
        {
            return inputFile;
        }
        public void SetInputFilePath(string path)
        {
            inputFile = path;
        }
        public ByteStream2 IsPlatformSecurityEnabled()
        {
            return inputStream;
        }
        public void SetInputStream(ByteStream2 stream)
        {
            inputStream = stream;
        }
        public byte[] GetInputData()
        {
            return inputData;
        }
        public void SetInputData(byte[] data)
        {
            inputData = data;
        }
        public int IsWindowsPlatform()
        {
            return version;
        }
        public void SetVersion(int value)
        {
            // Any value other than 1 or 2 throws code 202 and leaves version unchanged.
            if (value != 1 && value != 2) {
                throw new PgpException(202, "Invalid value for Version; must be 1 (Version 1) or 2 (Version 2).");
            }
            version = value;
        }
        /// <summary>
        /// Returns receiveDeadline in Unix milliseconds, or -1 when none is armed.
        /// </summary>
        public long GetCharsetModeValue()
        {
            return receiveDeadline;
        }
        public void SetReceiveTimeout(long seconds)
        {
            // Arms the deadline relative to now, e.g. 30 seconds gives now + 30000 ms; rearmed on
            // each incoming chunk and cleared once a chunk leaves the parser in state 0.
            receiveDeadline = SystemUtils.GetUnixTimeMillis() + seconds * 1000L;
        }
        /// <summary>
        /// A read without a value returns the stored text, a write stores the value and returns an
        /// empty string, and unknown names fall through to the base class, whose result is
        /// returned.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("StartBlockChar")) {
                if (property.IsValueless()) {
                    return startBlockCharText;
                }
                // Only the low eight bits are kept, so 0x10B becomes 0x0B and 300 becomes 44.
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
                    // receiveTimeout and logLevel are read back as decimal text rather than from a
                    // stored raw string.
                    return receiveTimeout.ToString() ?? "";
                }
                receiveTimeout = property.GetIntValue();
            } else if (property.IsNamed("LogLevel")) {
                if (property.IsValueless()) {
                    return logLevel.ToString() ?? "";
                }
                logLevel = property.GetIntValue();
            } else {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }
        /// <summary>
        /// Restores every protocol setting to its field default, drops the input and output sources
        /// and clears the ack/nak flags and receive state, so the next byte is examined as a
        /// possible start block.
        /// </summary>
        public void CleanSession()
        {
            base.Reset();
            inputStream = null;
            inputFile = "";
            inputData = SecurityProvider.EmptyBytes;
            version = 2;
            startBlockChar = 11;
            endBlockChar = DefaultEndBlockChar;
            eolChar = DefaultEolChar;
            ackChar = 6;
            nakChar = 21;
            ackReceived = false;
            nakReceived = false;
            startBlockCharText = "0x0B";
            endBlockCharText = "0x1C";
            eolCharText = "0x0D";
            ackCharText = "0x06";
            nakCharText = "0x15";
            outputStream = null;
            outputFile = "";
            outputData.Clear();
            receiveState = 0;
            receivedCount = -1;
            receiveTimeout = 0;
            receiveDeadline = -1L;
            logLevel = 1;
        }
        public void AssignInputStream(ByteStream2 stream)
        {
            SetInputStream(stream);
        }
        public void AssignOutputStream(ByteStream2 stream)
        {
            SetOutputStream(stream);
        }
        /// <summary>
        /// Sends one framed message and, under version 2, blocks until the peer answers; a NAK
        /// throws code 670, a dropped connection 1120, and calling while not connected 1117.
        /// </summary>
        public void IsLegacyPlatformSecurity()
        {
            if (!IsConnected()) {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            MllpClient client = this;
            bool lockTaken;
            // Both flags are cleared before the send so an acknowledgement left from an earlier
            // send cannot end this wait at once.
            nakReceived = lockTaken = false;
            client.ackReceived = lockTaken;
            // lockTaken makes the finally block call Monitor.Exit only when Enter actually took
            // the lock.
            object syncRoot = SyncLock;
            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                ((ExpectSession)this).StartTimeoutClock();
                // Discards any partial frame buffered by the receive path so the reply to this
                // send is parsed from its first byte.
                pendingFrame.Clear();
                LogInfo("Beginning outgoing data transfer.");
                // Payload source order is input stream, then input file when its path is
                // non-empty, then inputData, which may be empty so only framing bytes go out.
                SendBytesChecked(new byte[] { startBlockChar });
                if (IsPlatformSecurityEnabled() != null) {
                    LogVerbose("Sending data from the input stream.");
                    ConnectFromStream(IsPlatformSecurityEnabled());
                } else if (GetDataStream().Length > 0) {
                    LogVerbose("Sending data from the input file \"" + GetDataStream() + "\".");
                    ConnectFromFile(GetDataStream());
                } else {
                    LogVerbose("Sending data from InputData (" + inputData.Length.ToString() + " bytes).");
                    SendBytesChecked(GetInputData());
                }
                // With defaults, a three-byte payload travels as 0B, the three bytes, then 1C 0D.
                SendBytesChecked(new byte[] { endBlockChar, eolChar });
                if (IsWindowsPlatform() == 2) {
                    LogInfo("MLLP version 2 protocol in use; must wait for a commit acknowledgement.");
                    // Only ProcessIncomingData sets these flags, so the loop ends once incoming
                    // data is parsed; each pass checks the connection and then calls GetSyncLock
                    // through ExpectSession.
                    while (!ackReceived && !nakReceived) {
                        if (!IsConnected()) {
                            throw new PgpException(1120, "Connection dropped by remote host.");
                        }
                        ((ExpectSession)this).GetSyncLock();
                    }
                    LogInfo(ackReceived ? "Received a positive commit acknowledgement (ACK)." : "Received a negative commit acknowledgement (NAK).");
                    if (nakReceived) {
                        throw new PgpException(670, "Negative commit acknowledgement (NAK) received from server.");
                    }
                }
                LogInfo("Sent data successfully.");
            } finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }
        /// <summary>
        /// After the base handling, abandons a message whose deadline has passed: reports code 671,
        /// returns the parser to state 0, disarms the deadline and closes any open output file,
        /// ignoring close errors.
        /// </summary>
        internal override void WaitForTimeout(int timeout)
        {
            base.WaitForTimeout(timeout);
            if (GetCharsetModeValue() > 0L && SystemUtils.GetUnixTimeMillis() > GetCharsetModeValue()) {
                WriteTokenCode(671, "Receive Timeout. Server failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
                receiveState = 0;
                receiveDeadline = -1L;
                if (outputFileStream != null) {
                    try {
                        outputFileStream.ou();
                    } catch (System.Exception) {
                    } finally {
                        outputFileStream = null;
                    }
                }
            }
        }
        /// <summary>
        /// Rearming the deadline per chunk makes the timeout measure time without data rather than
        /// total transfer time; parser errors are stored with SetLastException instead of
        /// propagating.
        /// </summary>
        public override void OnDataReceived(byte[] data, bool isLast)
        {
            try {
                if (receiveTimeout > 0) {
                    SetReceiveTimeout((long)receiveTimeout);
                }
                ProcessIncomingData(data);
            } catch (System.Exception ex) {
                SetLastException(ex);
            }
        }
        /// <summary>
        /// Example with defaults, chunk 0B 41 42 43 1C 0D: state 0 finds the start at 0; state 1
        /// sees 0B 41 42 43, which is no ACK/NAK frame, and skips the start byte; state 2 finds the
        /// end block at 4 and passes 41 42 43 as the last chunk with receivedCount 3; state 3
        /// matches 0D and version 2 sends the ACK frame.
        /// </summary>
        private void ProcessIncomingData(byte[] data)
        {
            string prefix = "Receiving ";
            int offset;
            int current = data.Length;
            LogVerbose(prefix + current.ToString() + " bytes of data.");
            offset = 0;
            while (offset < data.Length) {
                current = receiveState;
                switch (current) {
                case 0:
                    // Bytes before the start block are reported with code 671 and dropped; when
                    // the rest of the chunk has no start block the method returns at once.
                    int start = IndexOfByte(data, startBlockChar, offset);
                    if (start != offset) {
                        byte[] skipped = start < 0 ? StringHelper.CopyRange(data, offset, data.Length - offset) : StringHelper.CopyRange(data, offset, start - offset);
                        WriteTokenCode(671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringHelper.ToHex(skipped) + ").");
                        LogInfo("Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringHelper.ToHex(skipped) + ").");
                        if (start < 0) {
                            return;
                        }
                    }
                    LogVerbose("Received a start block character.");
                    // outputData is cleared for every start block, including one that begins an
                    // ACK or NAK frame.
                    receivedCount = 0;
                    outputData.Clear();
                    // offset stays on the start byte because state 1 compares the four-byte frame
                    // that begins with it.
                    offset = start;
                    receiveState = 1;
                    break;
                case 1:
                    // With fewer than four bytes in pendingFrame plus this chunk, they are saved
                    // and the chunk ends; the next call, still in state 1, joins them with its
                    // data so the check sees contiguous bytes.
                    if (pendingFrame.GetLength() + data.Length - offset < 4) {
                        pendingFrame.AddBytes(StringHelper.CopyRange(data, offset, data.Length - offset));
                        offset = data.Length;
                    } else {
                        if (pendingFrame.GetLength() > 0) {
                            pendingFrame.AddBytes(StringHelper.CopyRange(data, offset, data.Length - offset));
                            // data is replaced by the joined array and offset restarts at 0, so
                            // the later states of this call work on the joined bytes.
                            data = pendingFrame.GetBytes();
                            pendingFrame.Clear();
                            offset = 0;
                        }
                        // A match sets the flag the sender waits on, raises OnCommitResult and
                        // consumes all four bytes, leaving the parser in state 0.
                        byte[] frame = StringHelper.CopyRange(data, offset, 4);
                        if (StringHelper.BytesEqual(frame, GetAckFrame())) {
                            ackReceived = true;
                            receiveState = 0;
                            OnCommitResult(true);
                            offset += 4;
                        } else if (StringHelper.BytesEqual(frame, GetNakFrame())) {
                            nakReceived = true;
                            receiveState = 0;
                            OnCommitResult(false);
                            offset += 4;
                        } else {
                            // A data message is starting. The output file is opened here, once per
                            // message, unless an output stream takes the data, and only the start
                            // byte is skipped, so the first payload byte is read in state 2.
                            IsReady();
                            if (UpdateDelayClock() == null && GetConfiguration().Length > 0) {
                                outputFileStream = new FileOutputStream(GetConfiguration());
                            }
                            offset++;
                            receiveState = 2;
                        }
                    }
                    break;
                case 2:
                    {
                        // Payload runs to the end block byte or to the chunk's end when it is
                        // absent; an end block right at offset yields an empty chunk.
                        int end = IndexOfByte(data, endBlockChar, offset);
                        int length = end < 0 ? data.Length - offset : end - offset;
                        byte[] chunk = StringHelper.CopyRange(data, offset, length);
                        // receivedCount is the running total passed to OnDataChunk, e.g. chunks of
                        // 3 and 5 bytes report 3 then 8.
                        receivedCount += length;
                        LogVerbose("Received " + length.ToString() + " bytes of data.");
                        OnDataChunk(receivedCount, chunk);
                        // isLast is true only for the chunk closed by the end block, which lets
                        // WriteReceivedData close the output file.
                        WriteReceivedData(chunk, (end >= 0));
                        if (end >= 0) {
                            LogVerbose("Received an end block character.");
                            receiveState = 3;
                        }
                        // The end block byte itself is consumed; if it was the chunk's last byte,
                        // state 3 starts on the next call.
                        offset = end >= 0 ? end + 1 : data.Length;
                        break;
                    }
                case 3:
                    {
                        bool[] accepted = new bool[] { true };
                        // A missing EOL marks the message as not accepted and leaves the byte
                        // unconsumed, so state 0 examines it as a possible start block.
                        if (data[offset] != eolChar) {
                            WriteTokenCode(671, "An EOL character was not received immediately after the end block character.");
                            LogInfo("An EOL character was not received immediately after the end block character.");
                            accepted = new bool[1];
                        } else {
                            LogVerbose("Received an EOL character.");
                            offset++;
                        }
                        OnMessageEnd();
                        if (IsWindowsPlatform() == 2) {
                            // accepted[0] is read after the sink has the array, so a value it
                            // stores there decides between the ACK and NAK frame.
                            OnCommitAckSent(accepted);
                            if (accepted[0]) {
                                LogInfo("MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
                                SendBytes(new byte[] { startBlockChar, ackChar, endBlockChar, eolChar });
                            } else {
                                LogInfo("MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
                                SendBytes(new byte[] { startBlockChar, nakChar, endBlockChar, eolChar });
                            }
                        }
                        LogInfo("Received data successfully.");
                        receiveState = 0;
                        break;
                    }
                }
            }
            // The deadline is disarmed only when the chunk ends between messages; a message still
            // in progress keeps it armed.
            if (receiveState == 0) {
                receiveDeadline = -1L;
            }
        }
        /// <summary>
        /// Each chunk goes to exactly one target: the output stream if set, else the open output
        /// file, else outputData. A failed file write closes and drops the file and rethrows, and
        /// the finally block closes the file after the message's last chunk.
        /// </summary>
        private void WriteReceivedData(byte[] chunk, bool isLast)
        {
            if (UpdateDelayClock() != null) {
                LogInfo("Writing received data to the output stream.");
                UpdateDelayClock().kG(chunk);
                return;
            }
            if (outputFileStream != null) {
                try {
                    LogInfo("Writing received data to the output file \"" + GetConfiguration() + "\".");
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
                    // After a failed write outputFileStream is already null, so the file is not
                    // closed a second time.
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
            LogInfo("Writing received data to OutputData.");
            outputData.AddBytes(chunk);
        }
        public override void OnConnectionStateChanged(int code, string description)
        {
            LogInfo("Remote host connected.");
            if (eventSink != null) {
                eventSink.WriteQueueCode(code, description);
            }
        }
        public override void OnConnectionMessage(string name, int code, string text, string extra)
        {
            if (eventSink != null) {
                eventSink.WriteQueueEntry(name, code, text);
            }
        }
        public override void WriteTokenCode(int code, string description)
        {
            if (eventSink != null) {
                eventSink.WriteQueueLabel(code, description);
            }
        }
        public override void OnDisconnectionComplete(int code, string description)
        {
            base.OnDisconnectionComplete(code, description);
            LogInfo("Remote host disconnected.");
            // Only a disconnect mid-message with an open file reports code 672 and closes the
            // file; receiveState is left as it is.
            if (receiveState != 0 && outputFileStream != null) {
                WriteTokenCode(672, "A network interruption forced the closure of the file stream.");
                try {
                    outputFileStream.ou();
                } catch (System.Exception) {
                } finally {
                    outputFileStream = null;
                }
            }
            if (eventSink != null) {
                eventSink.WriteQueueText(code, description);
            }
        }
        public void RaiseLogEvent(int level, string message, string levelName)
        {
            if (eventSink != null) {
                eventSink.WriteQueuePair(level, message, levelName);
            }
        }
        public void OnCommitResult(bool accepted)
        {
            if (eventSink != null) {
                eventSink.WriteQueueFlag(accepted);
            }
        }
        public void OnCommitAckSent(bool[] accepted)
        {
            if (eventSink != null) {
                eventSink.WriteQueueFlags(accepted);
            }
        }
        public void IsReady()
        {
            if (eventSink != null) {
                eventSink.FlushQueue();
            }
        }
        public void OnDataChunk(long count, byte[] chunk)
        {
            if (eventSink != null) {
                eventSink.WriteQueueBuffer(count, chunk);
            }
        }
        public void OnMessageEnd()
        {
            if (eventSink != null) {
                eventSink.ResetQueue();
            }
        }
        /// <summary>
        /// Linear search from startIndex; returns -1 for null or empty data, a start at or past the
        /// end, or no match.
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
        /// Built from the current settings on each call, e.g. 0B 06 1C 0D with defaults; the same
        /// frames are sent and matched, so both peers need the same characters.
        /// </summary>
        private byte[] GetAckFrame()
        {
            return new byte[] { startBlockChar, ackChar, endBlockChar, eolChar };
        }
        private byte[] GetNakFrame()
        {
            return new byte[] { startBlockChar, nakChar, endBlockChar, eolChar };
        }
        private void LogInfo(string message)
        {
            LogMessage(1, message, "INFO");
        }
        private void LogVerbose(string message)
        {
            LogMessage(2, message, "VERBOSE");
        }
        /// <summary>
        /// Drops messages above logLevel before they reach the sink.
        /// </summary>
        private void LogMessage(int level, string message, string levelName)
        {
            if (level > logLevel) {
                return;
            }
            this.RaiseLogEvent(level, message, levelName);
        }
    }
}
