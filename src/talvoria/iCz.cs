/*
 * Sends and receives MLLP-framed messages over a connection run by the base class, and reports
 * events and log lines to an optional RRi owner. Outgoing data goes through o(). It wraps the
 * payload, taken from the input stream, the input file or InputData, between the start-block byte
 * and the end-block and EOL bytes. Under version 2 it then waits until incoming traffic sets the
 * ACK or NAK flag. Incoming bytes arrive in GW and drive a four-state parser that keeps its place
 * across calls in state and headerBuffer, picks out ACK/NAK frames, and routes message bodies to
 * the output stream, an output file or OutputData. Framing bytes, timeout and log level are read
 * and written as named properties through QZ, and w() puts the settings back to their defaults.
 */
using System;

namespace talvoria
{
    internal sealed class iCz : iVw
    {
        /// <summary>
        /// Values accepted by the version setter I(int). Version 2 adds commit acknowledgements in
        /// both directions; version 1 sends and receives frames without them.
        /// </summary>
        private const int VersionMllp1 = 1;
        private const int VersionMllp2 = 2;
        /// <summary>
        /// Default framing bytes: 11 is 0x0B, 28 is 0x1C, 6 is 0x06 and 21 is 0x15, matching the
        /// hex strings below; the EOL default 13 (0x0D) is declared further down.
        /// </summary>
        private const int DefaultStartBlockChar = 11;
        private const int DefaultEndBlockChar = 28;
        private const int DefaultAckChar = 6;
        private const int DefaultNakChar = 21;
        /// <summary>
        /// Receive parser states. Idle looks for a start block, ReadingHeader checks the first four
        /// bytes for an ACK/NAK frame, ReadingMessage copies body bytes up to the end block, and
        /// ReadingEol checks the byte after it.
        /// </summary>
        private const int StateIdle = 0;
        private const int StateReadingHeader = 1;
        private const int StateReadingMessage = 2;
        private const int StateReadingEol = 3;
        /// <summary>
        /// Log() drops any message whose level exceeds logLevel, so the default of 1 keeps INFO
        /// messages and 2 also keeps VERBOSE ones.
        /// </summary>
        private const int LogLevelInfo = 1;
        private const int LogLevelVerbose = 2;
        private const int DefaultLogLevel = 1;
        /// <summary>
        /// Error codes used both in thrown RBi exceptions and in FG error reports.
        /// </summary>
        private const int ErrorBadArgument = 202;
        private const int ErrorNotConnected = 1117;
        private const int ErrorConnectionDropped = 1120;
        private const int ErrorNakReceived = 670;
        private const int ErrorProtocol = 671;
        private const int ErrorTransferInterrupted = 672;
        /// <summary>
        /// Hex text returned by QZ for the framing properties; reads return the text stored from
        /// property.e() rather than one rebuilt from the byte.
        /// </summary>
        private const string DefaultStartBlockCharHex = "0x0B";
        private const string DefaultEndBlockCharHex = "0x1C";
        private const string DefaultEolCharHex = "0x0D";
        private const string DefaultAckCharHex = "0x06";
        private const string DefaultNakCharHex = "0x15";

        /// <summary>
        /// Set only when the constructor's first argument is an RRi; while it is null, every owner
        /// call in this class is skipped.
        /// </summary>
        private RRi owner;
        private string outputFile = "";
        /// <summary>
        /// Collects received message bodies when neither an output stream nor an output file is
        /// set; cleared at each new start block.
        /// </summary>
        private RBf outputData = new RBf();
        private RCD outputStream;
        /// <summary>
        /// Opened per incoming message from the output file name, and closed after the message's
        /// last chunk, on a write error, on receive timeout or on a disconnect mid-transfer.
        /// </summary>
        private RCD outputFileStream;
        private string inputFile = "";
        private RCD inputStream;
        private byte[] inputData = RHH.kzw;
        private int version = VersionMllp2;
        private byte startBlockChar = DefaultStartBlockChar;
        private byte endBlockChar = DefaultEndBlockChar;
        private const int DefaultEolChar = 13;
        private byte eolChar = DefaultEolChar;
        private byte ackChar = DefaultAckChar;
        private byte nakChar = DefaultNakChar;
        /// <summary>
        /// Set by the receive parser when an ACK or NAK frame arrives; o() clears both before
        /// sending and, under version 2, loops until one is set.
        /// </summary>
        private bool ackReceived = false;
        private bool nakReceived = false;
        private int state = StateIdle;
        /// <summary>
        /// Holds the bytes from the start block onward while fewer than four have arrived, so the
        /// ACK/NAK check can span several reads.
        /// </summary>
        private RBf headerBuffer = new RBf();
        /// <summary>
        /// Running count of body bytes in the current incoming message, passed to J; -1 until the
        /// first start block, and reset to 0 at each one.
        /// </summary>
        private int bytesReceived = -1;
        /// <summary>
        /// In seconds; when above zero, each arrival of data moves receiveDeadline that far ahead.
        /// </summary>
        private int receiveTimeout = 0;
        /// <summary>
        /// -1 means no deadline. kk checks it only while it is positive, and the parser resets it
        /// to -1 whenever a call ends in the idle state.
        /// </summary>
        private long receiveDeadline = -1;
        private int logLevel = DefaultLogLevel;
        private string startBlockCharHex = DefaultStartBlockCharHex;
        private string endBlockCharHex = DefaultEndBlockCharHex;
        private string eolCharHex = DefaultEolCharHex;
        private string ackCharHex = DefaultAckCharHex;
        private string nakCharHex = DefaultNakCharHex;

        public iCz(object aa, object ab)
            : base(aa, ab)
        {
            if (aa is RRi)
            {
                owner = (RRi)aa;
            }
        }

        public string L()
        {
            return outputFile;
        }

        public void D(string value)
        {
            outputFile = value;
        }

        public RCD M()
        {
            return outputStream;
        }

        public void B(RCD value)
        {
            outputStream = value;
        }

        /// <summary>
        /// Reads back outputData, where WriteReceivedData appends message bodies when no output
        /// stream or file is set.
        /// </summary>
        public byte[] I()
        {
            return outputData.h();
        }

        public void o(byte[] value)
        {
            outputData.o(value);
        }

        public string g()
        {
            return inputFile;
        }

        public void R(string value)
        {
            inputFile = value;
        }

        public RCD R()
        {
            return inputStream;
        }

        public void h(RCD value)
        {
            inputStream = value;
        }

        public byte[] B()
        {
            return inputData;
        }

        public void v(byte[] value)
        {
            inputData = value;
        }

        public int J()
        {
            return version;
        }

        /// <summary>
        /// Only 1 and 2 are allowed; any other value throws RBi with code 202 and leaves version
        /// unchanged.
        /// </summary>
        public void I(int value)
        {
            if (value != VersionMllp1 && value != VersionMllp2)
            {
                throw new RBi(ErrorBadArgument, "Invalid value for Version; must be 1 (Version 1) or 2 (Version 2).");
            }
            version = value;
        }

        public long D()
        {
            return receiveDeadline;
        }

        /// <summary>
        /// Stores an absolute deadline rather than a duration: the seconds are scaled by 1000 and
        /// added to RBH.B(). For example, 30 gives RBH.B() + 30000.
        /// </summary>
        public void L(long seconds)
        {
            receiveDeadline = RBH.B() + seconds * 1000L;
        }

        /// <summary>
        /// For each framing character, the stored hex text is returned when property.T() is true.
        /// Otherwise the low byte of property.D() becomes the character and property.e() becomes
        /// its text. ReceiveTimeout and LogLevel store D() whole and are returned as decimal text.
        /// Writes return an empty string.
        /// </summary>
        protected internal override string QZ(RHB property)
        {
            if (property.w("StartBlockChar"))
            {
                if (property.T())
                {
                    return startBlockCharHex;
                }
                else
                {
                    // Masking with 0xFF keeps only the low byte, so 0x10B would be stored as 0x0B.
                    startBlockChar = (byte)(property.D() & 0xFF);
                    startBlockCharHex = property.e();
                }
            }
            else
            if (property.w("EndBlockChar"))
            {
                if (property.T())
                {
                    return endBlockCharHex;
                }
                else
                {
                    endBlockChar = (byte)(property.D() & 0xFF);
                    endBlockCharHex = property.e();
                }
            }
            else
            if (property.w("EOLChar"))
            {
                if (property.T())
                {
                    return eolCharHex;
                }
                else
                {
                    eolChar = (byte)(property.D() & 0xFF);
                    eolCharHex = property.e();
                }
            }
            else
            if (property.w("ACKChar"))
            {
                if (property.T())
                {
                    return ackCharHex;
                }
                else
                {
                    ackChar = (byte)(property.D() & 0xFF);
                    ackCharHex = property.e();
                }
            }
            else
            if (property.w("NAKChar"))
            {
                if (property.T())
                {
                    return nakCharHex;
                }
                else
                {
                    nakChar = (byte)(property.D() & 0xFF);
                    nakCharHex = property.e();
                }
            }
            else
            if (property.w("ReceiveTimeout"))
            {
                if (property.T())
                {
                    return Convert.ToString(receiveTimeout) != null ? Convert.ToString(receiveTimeout) : "";
                }
                else
                {
                    receiveTimeout = property.D();
                }
            }
            else
            if (property.w("LogLevel"))
            {
                if (property.T())
                {
                    return Convert.ToString(logLevel) != null ? Convert.ToString(logLevel) : "";
                }
                else
                {
                    logLevel = property.D();
                }
            }
            else
            {
                // Unknown names go to the base class and return its value; setters return an
                // empty string.
                return base.QZ(property);
            }
            return "";
        }

        /// <summary>
        /// Calls base.tC() first, then restores the input, output, framing, acknowledgement,
        /// parser, timeout and log settings. InputData becomes null rather than the empty array,
        /// and o() covers that case with its fallback.
        /// </summary>
        public void w()
        {
            base.tC();

            inputStream = null;
            inputFile = "";
            inputData = null;
            version = VersionMllp2;
            startBlockChar = DefaultStartBlockChar;
            endBlockChar = DefaultEndBlockChar;
            eolChar = DefaultEolChar;
            ackChar = DefaultAckChar;
            nakChar = DefaultNakChar;
            ackReceived = false;
            nakReceived = false;
            startBlockCharHex = DefaultStartBlockCharHex;
            endBlockCharHex = DefaultEndBlockCharHex;
            eolCharHex = DefaultEolCharHex;
            ackCharHex = DefaultAckCharHex;
            nakCharHex = DefaultNakCharHex;

            outputStream = null;
            outputFile = "";
            outputData.a();
            state = StateIdle;
            bytesReceived = -1;
            receiveTimeout = 0;
            receiveDeadline = -1;
            logLevel = DefaultLogLevel;
        }

        /// <summary>
        /// X and z are aliases for the input-stream and output-stream setters h and B.
        /// </summary>
        public void X(RCD value)
        {
            h(value);
        }

        public void z(RCD value)
        {
            B(value);
        }

        /// <summary>
        /// Sends one framed message and, under version 2, blocks until the peer's ACK or NAK
        /// arrives. It throws 1117 when Ay() is false, 1120 if the connection drops while waiting,
        /// and 670 on a NAK.
        /// </summary>
        public void o()
        {
            if (!Ay())
            {
                throw new RBi(ErrorNotConnected,
                    "Action impossible while not connected.");
            }

            // Cleared before taking the lock, so an acknowledgement left over from an earlier send
            // cannot end this call's wait.
            nakReceived = ackReceived = false;

            // Sending happens under the lock on RHH.r, so two calls to o() on this object cannot
            // interleave their frames.
            lock (((RHH)this).r)
            {
                ((iGH)this).e();

                // Discards partly buffered header bytes before the new exchange starts.
                headerBuffer.a();

                LogInfo("Beginning outgoing data transfer.");
                hf(new byte[] { startBlockChar });

                // Payload source priority: the input stream, then the input file if its name is
                // non-empty, then InputData, with null sent as an empty array.
                if (R() != null)
                {
                    LogVerbose("Sending data from the input stream.");
                    hd(R());
                }
                else
                if (g().Length > 0)
                {
                    LogVerbose("Sending data from the input file \"" + g() + "\".");
                    dN(g());
                }
                else
                {
                    LogVerbose("Sending data from InputData (" + (inputData == null ? 0 : inputData.Length) + " bytes).");
                    hf(B() ?? RHH.kzw);
                }

                // Frame trailer; with the defaults the full frame is 0x0B, the payload, 0x1C,
                // 0x0D.
                hf(new byte[] { endBlockChar, eolChar });

                if (version == VersionMllp2)
                {
                    LogInfo("MLLP version 2 protocol in use; must wait for a commit acknowledgement.");

                    // ProcessIncomingData sets the flags when a 4-byte ACK or NAK frame arrives,
                    // and base.p() is called on each pass. Ay() is checked first, so a lost
                    // connection ends the loop with error 1120.
                    while (!ackReceived && !nakReceived)
                    {
                        if (!Ay())
                        {
                            throw new RBi(ErrorConnectionDropped,
                                "Connection dropped by remote host.");
                        }
                        else
                        {
                            base.p();
                        }
                    }

                    LogInfo(ackReceived ? "Received a positive commit acknowledgement (ACK)." :
                        "Received a negative commit acknowledgement (NAK).");

                    if (nakReceived)
                    {
                        throw new RBi(ErrorNakReceived,
                            "Negative commit acknowledgement (NAK) received from server.");
                    }
                }

                LogInfo("Sent data successfully.");
            }
        }

        /// <summary>
        /// After the base work, drops the current incoming transfer once a deadline is set and
        /// RBH.B() has passed it. It reports error 671, returns the parser to idle and closes any
        /// open output file, ignoring close errors.
        /// </summary>
        internal override void kk(int aa)
        {
            base.kk(aa);

            if (D() > 0L && RBH.B() > D())
            {
                FG(ErrorProtocol,
                    "Receive Timeout. Server failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
                state = StateIdle;
                if (outputFileStream != null)
                {
                    try
                    {
                        outputFileStream.tG();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        outputFileStream = null;
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for received bytes. A positive ReceiveTimeout pushes the deadline forward on
        /// every arrival, so the timeout limits the gap between reads rather than the whole
        /// message. Any exception from parsing or writing goes to kZ instead of leaving this
        /// method.
        /// </summary>
        public override void GW(byte[] data, bool complete)
        {
            try
            {
                if (receiveTimeout > 0)
                {
                    L(receiveTimeout);
                }

                ProcessIncomingData(data);
            }
            catch (Exception ex)
            {
                kZ(ex);
            }
        }

        /// <summary>
        /// Walks data with index, letting each state consume bytes and advance index; state is kept
        /// between calls so a frame may span reads. Example with defaults under version 2, data 0B
        /// 41 42 1C 0D: idle finds the start block at 0. The header check sees 0B 41 42 1C, which
        /// is no ACK, so index moves to 1. The message state finds the end block at 3 and delivers
        /// 41 42 with bytesReceived 2. The EOL state then accepts 0D and sends back 0B 06 1C 0D.
        /// </summary>
        private void ProcessIncomingData(byte[] data)
        {
            int index;
            byte[] chunk;
            int found;

            LogVerbose("Receiving " + data.Length + " bytes of data.");

            for (index = 0; index < data.Length; ) switch (state)
                {
                    case StateIdle:
                        {
                            found = IndexOf(data, startBlockChar, index);

                            // Bytes before the start block are reported with error 671 and
                            // dropped; if the rest of data holds no start block, the call ends
                            // here.
                            if (found != index)
                            {
                                chunk = (found < 0 ? RHz.D(data, index, data.Length - index) : RHz.D(data, index, found - index));
                                FG(ErrorProtocol,
                                    "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + RHz.Hg(chunk) + ").");

                                LogInfo("Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + RHz.Hg(chunk) + ").");

                                if (found < 0)
                                {
                                    return;
                                }
                            }

                            LogVerbose("Received a start block character.");

                            bytesReceived = 0;
                            outputData.a();
                            // index points at the start block itself, which the header check
                            // counts as the first of its four bytes.
                            index = found;
                            state = StateReadingHeader;
                        }
                        break;

                    case StateReadingHeader:
                        // Fewer than four bytes in total since the start block: buffer them and
                        // wait for the next read. For example, a read of 0B 06 is held, and a
                        // following read of 1C 0D completes the 4-byte check.
                        if (headerBuffer.w() + data.Length - index < 4)
                        {
                            // Save this data for later.
                            headerBuffer.g(RHz.D(data, index, data.Length - index));
                            index = data.Length;
                        }
                        else
                        {
                            // Joins the buffered bytes with the rest of this read and restarts
                            // index at 0 within the joined array, whose first byte is the start
                            // block.
                            if (headerBuffer.w() > 0)
                            {
                                headerBuffer.g(RHz.D(data, index, data.Length - index));
                                data = headerBuffer.h();
                                headerBuffer.a();
                                index = 0;
                            }

                            chunk = RHz.D(data, index, 4);

                            // The four bytes are compared with the whole ACK frame, start block
                            // included. A match sets the flag that o() waits on and reports it
                            // through NB.
                            if (RHz.Iw(chunk, AckFrame()))
                            {
                                ackReceived = true;
                                state = StateIdle;
                                NB(true);
                                index += 4;
                            }
                            else
                            if (RHz.Iw(chunk, NakFrame()))
                            {
                                nakReceived = true;
                                state = StateIdle;
                                NB(false);
                                index += 4;
                            }
                            else
                            {
                                // This is a data message: f() announces it, and an output file is
                                // opened only when no output stream is set and a file name is
                                // given. index moves past the start block only, since the other
                                // three bytes checked belong to the body.
                                f();

                                if (M() == null && L().Length > 0)
                                {
                                    outputFileStream = new RCB(L());
                                }

                                ++index;
                                state = StateReadingMessage;
                            }
                        }
                        break;

                    case StateReadingMessage:
                        {
                            found = IndexOf(data, endBlockChar, index);
                            // Without an end block in this read, everything left is body, and
                            // state stays ReadingMessage for the next read.
                            int length = (found < 0 ? data.Length - index : found - index);

                            chunk = RHz.D(data, index, length);
                            bytesReceived += length;

                            LogVerbose("Received " + length + " bytes of data.");

                            J(bytesReceived, chunk);
                            // found >= 0 marks the last chunk, which lets WriteReceivedData close
                            // the output file.
                            WriteReceivedData(chunk, found >= 0);

                            if (found >= 0)
                            {
                                LogVerbose("Received an end block character.");
                                state = StateReadingEol;
                            }

                            index = (found >= 0 ? found + 1 : data.Length);
                        }
                        break;

                    case StateReadingEol:
                        {
                            // A one-element array, so the value is read back after No returns and
                            // a change made through it decides between ACK and NAK.
                            bool[] accepted = new bool[] { true };

                            // On a mismatch index is not advanced, so that byte is re-examined by
                            // the idle state as a possible start block or stray data.
                            if (data[index] != eolChar)
                            {
                                FG(ErrorProtocol,
                                    "An EOL character was not received immediately after the end block character.");

                                LogInfo("An EOL character was not received immediately after the end block character.");

                                accepted = new bool[1];
                            }
                            else
                            {
                                LogVerbose("Received an EOL character.");
                                ++index;
                            }

                            // p() reports the finished message before any version-2 reply is sent;
                            // under version 1 no reply is sent at all.
                            p();

                            if (version == VersionMllp2)
                            {
                                No(accepted);

                                if (accepted[0])
                                {
                                    LogInfo(
                                        "MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
                                    PF(new byte[]
                                    {
                                        startBlockChar,
                                        ackChar,
                                        endBlockChar,
                                        eolChar
                                    });
                                }
                                else
                                {
                                    LogInfo(
                                        "MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
                                    PF(new byte[]
                                    {
                                        startBlockChar,
                                        nakChar,
                                        endBlockChar,
                                        eolChar
                                    });
                                }
                            }

                            LogInfo("Received data successfully.");

                            state = StateIdle;
                        }
                        break;
                }

            // The deadline stays set only while a call ends mid-frame; ending idle clears it, so
            // kk stops checking.
            if (state == StateIdle)
            {
                receiveDeadline = -1;
            }
        }

        /// <summary>
        /// Routes one body chunk to the output stream if it is set, else to the open output file,
        /// else appends it to outputData.
        /// </summary>
        private void WriteReceivedData(byte[] data, bool lastChunk)
        {
            if (M() != null)
            {
                LogInfo("Writing received data to the output stream.");
                M().PC(data);
            }
            else
            if (outputFileStream != null)
            {
                try
                {
                    LogInfo("Writing received data to the output file \"" + L() + "\".");
                    outputFileStream.PC(data);
                }
                catch (Exception ex)
                {
                    // On a failed write the file is closed, ignoring close errors, and dropped
                    // before the exception is rethrown; the finally then finds it null and does
                    // nothing more.
                    try
                    {
                        try
                        {
                            outputFileStream.tG();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        outputFileStream = null;
                    }
                    throw ex;
                }
                finally
                {
                    // After a message's last chunk the file is closed and dropped, so the next
                    // message opens it again from the header state.
                    if (lastChunk && outputFileStream != null)
                    {
                        try
                        {
                            outputFileStream.tG();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            outputFileStream = null;
                        }
                    }
                }
            }
            else
            {
                LogInfo("Writing received data to OutputData.");
                outputData.g(data);
            }
        }

        /// <summary>
        /// Logs the connection and forwards the code and description to owner.yQ.
        /// </summary>
        public override void mj(int code, string description)
        {
            LogInfo("Remote host connected.");

            if (owner != null)
            {
                owner.yQ(code, description);
            }
        }

        public override void yH(string eventName, int code, string description, string extra)
        {
            if (owner != null)
            {
                owner.Wt(eventName, code, description);
            }
        }

        /// <summary>
        /// Error reports from this class, such as 671 protocol errors, reach the owner through yP;
        /// nothing is thrown.
        /// </summary>
        public override void FG(int code, string description)
        {
            if (owner != null)
            {
                owner.yP(code, description);
            }
        }

        /// <summary>
        /// A disconnect while a message is being received with an open output file reports 672 and
        /// closes the file. owner.yk is told in every case when an owner is set.
        /// </summary>
        public override void mZ(int code, string description)
        {
            base.mZ(code, description);

            LogInfo("Remote host disconnected.");

            if (state != StateIdle && outputFileStream != null)
            {
                FG(ErrorTransferInterrupted,
                    "A network interruption forced the closure of the file stream.");
                try
                {
                    outputFileStream.tG();
                }
                catch (Exception)
                {
                }
                finally
                {
                    outputFileStream = null;
                }
            }

            if (owner != null)
            {
                owner.yk(code, description);
            }
        }

        /// <summary>
        /// Passes an already filtered log line to the owner; Log() applies the level check before
        /// calling this.
        /// </summary>
        public void D(int level, string message, string logType)
        {
            if (owner != null)
            {
                owner.WW(level, message, logType);
            }
        }

        /// <summary>
        /// Called with true for an incoming ACK frame and false for a NAK frame.
        /// </summary>
        public void NB(bool positive)
        {
            if (owner != null)
            {
                owner.Wy(positive);
            }
        }

        /// <summary>
        /// The owner receives the same array the parser reads back afterwards, so setting accept[0]
        /// chooses the reply.
        /// </summary>
        public void No(bool[] accept)
        {
            if (owner != null)
            {
                owner.Wr(accept);
            }
        }

        /// <summary>
        /// Called when a new incoming data message begins, before any output file is opened.
        /// </summary>
        public void f()
        {
            if (owner != null)
            {
                owner.x();
            }
        }

        /// <summary>
        /// Receives the running byte total for the message and the chunk just read.
        /// </summary>
        public void J(long count, byte[] data)
        {
            if (owner != null)
            {
                owner.yd(count, data);
            }
        }

        /// <summary>
        /// Called once per message after its EOL byte is checked, whether or not it matched.
        /// </summary>
        public void p()
        {
            if (owner != null)
            {
                owner.u();
            }
        }

        /// <summary>
        /// Linear scan from start. Returns -1 for null or empty data or a start at or past the end;
        /// for example, searching 0B 41 1C for 0x1C from 1 gives 2.
        /// </summary>
        private int IndexOf(byte[] data, byte value, int start)
        {
            if (data == null || data.Length == 0 || start >= data.Length)
            {
                return -1;
            }
            for (int position = start; position < data.Length; ++position)
            {
                if (data[position] == value)
                {
                    return position;
                }
            }
            return -1;
        }

        /// <summary>
        /// Built fresh from the current settings, so framing characters changed through QZ apply to
        /// ACK/NAK detection at once.
        /// </summary>
        private byte[] AckFrame()
        {
            return new byte[] { startBlockChar, ackChar, endBlockChar, eolChar };
        }

        private byte[] NakFrame()
        {
            return new byte[] { startBlockChar, nakChar, endBlockChar, eolChar };
        }

        private void LogInfo(string message)
        {
            Log(LogLevelInfo, message, "INFO");
        }

        private void LogVerbose(string message)
        {
            Log(LogLevelVerbose, message, "VERBOSE");
        }

        /// <summary>
        /// Level 1 messages pass at the default logLevel of 1, level 2 messages need logLevel 2 or
        /// higher, and a logLevel of 0 silences both.
        /// </summary>
        private void Log(int level, string message, string logType)
        {
            if (level > logLevel)
            {
                return;
            }

            D(level, message, logType);
        }
    }
}
