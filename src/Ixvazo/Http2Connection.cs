/*
 * Implements the client side of an HTTP/2 connection, together with helpers that decompress
 * response bodies and hand bytes between threads. Http2Connection holds the connection-wide
 * settings, the two HPACK header tables and the single current stream, and forwards all I/O and
 * logging to its HttpRequestClient. Each frame class builds its type-specific payload, then calls
 * Http2Frame.Serialize to add the 9-byte frame header; Deserialize runs in the opposite direction.
 * HeadersFrame, PushPromiseFrame and ContinuationFrame encode and decode header blocks against the
 * connection's local and remote tables. Several frame subclasses declare methods with base-class
 * names (SetFlags, GetFrameType, GetPayloadLength and others) that read or write a different
 * field, so which method runs depends on the static type of the reference.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Holds state shared by every stream on one connection: negotiated limits, the local and
    /// remote HPACK tables, the flow-control windows and the inactivity deadline. Only one stream
    /// is tracked at a time, and OpenStream replaces it.
    /// </summary>
    internal sealed class Http2Connection
    {
        public const int NoValue = -1;
        public const int DefaultMaxFrameSize = 4096;
        /// <summary>
        /// Client connection preface that SendPreface writes before any frame.
        /// </summary>
        private const string ClientPreface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";

        /// <summary>
        /// Field initializers have already created both header tables, so the Reset calls inside
        /// ResetState never see null.
        /// </summary>
        internal Http2Connection(HttpRequestClient owner)
        {
            client = owner;
            ResetState();
        }

        /// <summary>
        /// Once client is null, every method that uses it (SendPreface, FlushTransport,
        /// WriteRawFrame, the logging and event methods, GetHostCount) throws
        /// NullReferenceException.
        /// </summary>
        public void Detach()
        {
            client = null;
        }

        /// <summary>
        /// Restores the protocol defaults and clears both header tables. Values set through
        /// SetInitialWindowSize, SetMaxPayloadSize, SetTimeoutSeconds and SetOrigin survive a
        /// reset, and so do receiveWindow and the timeout deadline.
        /// </summary>
        public void ResetState()
        {
            currentStream = null;
            localHeaderTable.Reset();
            remoteHeaderTable.Reset();
            // This field also acts as the size limit of the remote dynamic table: DecodeHeaders
            // evicts down to it and overwrites it when a table size update arrives.
            maxFrameSize = 4096;
            lastStreamId = 0;
            maxConcurrentStreams = 100;
            windowSize = 65535;
            headerListLimit = 32768;
            prefaceSent = false;
            // Client-initiated stream ids are odd, so numbering starts at 1 and OpenStream
            // advances it by 2.
            nextStreamId = 1;
            connectionWindow = 65535;
        }

        /// <summary>
        /// Sends, in this order, the preface text, a SETTINGS frame and a connection-level
        /// WINDOW_UPDATE. The server expects the preface before any frame, so this must run before
        /// OpenStream.
        /// </summary>
        public void SendPreface()
        {
            client.SendLine2(ClientPreface);
            SettingsFrame settings = new SettingsFrame();
            settings.SetMaxConcurrentStreams(maxConcurrentStreams);
            settings.SetInitialWindowSize(initialWindowSize);
            this.SendBytes(settings.Serialize());
            // The cast is needed because SettingsFrame declares its own void GetFrameType. The
            // base method returns the type code that Serialize stored, which is 4 here.
            LogFrameSent("Send HTTP/2 Frame type is SettingsFrame(" + ((Http2Frame)settings).GetFrameType().ToString() + ").", "HTTP2");
            WindowUpdateFrame windowUpdate = new WindowUpdateFrame();
            // On WindowUpdateFrame, SetFlags stores the window increment. The stream id stays 0,
            // so the update applies to the whole connection.
            windowUpdate.SetFlags(initialWindowSize);
            this.SendBytes(windowUpdate.Serialize());
            LogFrameSent("Send HTTP/2 Frame type is WindowUpdateFrame(" + ((Http2Frame)windowUpdate).GetFrameType().ToString() + ").", "HTTP2");
            // With the defaults this is 65535 + 2097152 = 2162687.
            connectionWindow += initialWindowSize;
            prefaceSent = true;
        }

        /// <summary>
        /// Sends HEADERS on the current nextStreamId and only then advances the id, so the streams
        /// use 1, 3, 5 and so on. The previous currentStream is simply dropped.
        /// </summary>
        public void OpenStream(ObjectList headers, bool endStream)
        {
            currentStream = new Http2Stream(this);
            currentStream.SetStreamId(nextStreamId);
            currentStream.SendHeaders(headers, endStream);
            nextStreamId += 2;
        }

        /// <summary>
        /// OpenStream must have been called first, because a null currentStream throws here. The
        /// send is skipped when the stream reports no connection.
        /// </summary>
        public void SendStreamData(byte[] data, int offset, int length, bool endStream)
        {
            if (currentStream.GetConnection() != null)
            {
                currentStream.SendData(data, offset, length, endStream);
            }
        }

        /// <summary>
        /// A timeoutSeconds of zero or less disables the check. Every send and receive pushes the
        /// deadline forward, so this fires only after timeoutSeconds with no traffic. With 30
        /// seconds and a last send at time T, it fires once the clock passes T + 30000 ms.
        /// </summary>
        public void CheckTimeout()
        {
            if (timeoutSeconds <= 0)
            {
                return;
            }
            if (currentStream != null && SystemUtils.GetUnixTimeMillis() > timeoutDeadline)
            {
                currentStream.HandleTimeout();
            }
        }

        /// <summary>
        /// Same precondition as SendStreamData: currentStream must be non-null.
        /// </summary>
        public void CloseStream()
        {
            if (currentStream.GetConnection() != null)
            {
                currentStream.Close();
            }
        }

        public void Reset()
        {
            ResetState();
        }

        /// <summary>
        /// Does nothing on the connection itself; it only calls UpdateDelayClock on the client.
        /// </summary>
        public void FlushTransport()
        {
            client.UpdateDelayClock();
        }

        /// <summary>
        /// Passes incoming bytes to the current stream's ReceiveData and refreshes the deadline.
        /// The bytes are dropped when there is no stream or the stream has no connection.
        /// </summary>
        public void SendToStream(byte[] data, int length, bool endStream)
        {
            if (timeoutSeconds > 0)
            {
                timeoutDeadline = SystemUtils.GetUnixTimeMillis() + (timeoutSeconds * 1000);
            }
            if (currentStream != null && currentStream.GetConnection() != null)
            {
                currentStream.ReceiveData(data, length, endStream);
            }
        }

        /// <summary>
        /// Writes one fully serialized frame with flag value 1. WriteRawFrame refreshes the same
        /// deadline again.
        /// </summary>
        public void SendBytes(byte[] data)
        {
            if (timeoutSeconds > 0)
            {
                timeoutDeadline = SystemUtils.GetUnixTimeMillis() + (timeoutSeconds * 1000);
            }
            WriteRawFrame(data, 0, data.Length, 1);
        }

        /// <summary>
        /// client must be a SecureTcpClient at runtime; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void WriteRawFrame(byte[] data, int offset, int length, int flags)
        {
            if (timeoutSeconds > 0)
            {
                timeoutDeadline = SystemUtils.GetUnixTimeMillis() + (timeoutSeconds * 1000);
            }
            ((SecureTcpClient)client).SendRaw(data, offset, length, flags);
        }

        public void SendHostMessage(int code, object data)
        {
            client.OnProtocolEvent(code, data);
        }

        public void LogInfo(string message, string category)
        {
            client.LogMessage(message, category);
        }

        /// <summary>
        /// Routes to the client's LogRequestInfo, not to LogMessage as LogInfo does.
        /// </summary>
        public void LogFrameSent(string message, string category)
        {
            client.LogRequestInfo(message, category);
        }

        public Http2Stream GetCurrentStream()
        {
            return currentStream;
        }

        public HeaderTable GetLocalHeaderTable()
        {
            return localHeaderTable;
        }

        public HeaderTable GetRemoteHeaderTable()
        {
            return remoteHeaderTable;
        }

        /// <summary>
        /// Returns the client's log level.
        /// </summary>
        public int GetHostCount()
        {
            return client.GetLogLevel();
        }

        public int GetMaxFrameSize()
        {
            return maxFrameSize;
        }

        public int GetLastStreamId()
        {
            return lastStreamId;
        }

        public int GetMaxConcurrentStreams()
        {
            return maxConcurrentStreams;
        }

        public int GetInitialWindowSize()
        {
            return initialWindowSize;
        }

        public int GetWindowSize()
        {
            return windowSize;
        }

        public int GetMaxPayloadSize()
        {
            return maxPayloadSize;
        }

        public int GetHeaderListLimit()
        {
            return headerListLimit;
        }

        public string GetOrigin()
        {
            return origin;
        }

        public int GetTimeoutSeconds()
        {
            return timeoutSeconds;
        }

        public void SetMaxFrameSize(int value)
        {
            maxFrameSize = value;
        }

        public void SetLastStreamId(int value)
        {
            lastStreamId = value;
        }

        public void SetMaxConcurrentStreams(int value)
        {
            maxConcurrentStreams = value;
        }

        public void SetInitialWindowSize(int value)
        {
            initialWindowSize = value;
        }

        public void SetWindowSize(int value)
        {
            windowSize = value;
        }

        public void SetMaxPayloadSize(int value)
        {
            maxPayloadSize = value;
        }

        public void SetHeaderListLimit(int value)
        {
            headerListLimit = value;
        }

        public void SetOrigin(string value)
        {
            origin = value;
        }

        public void SetTimeoutSeconds(int value)
        {
            timeoutSeconds = value;
        }

        public bool IsPrefaceSent()
        {
            return prefaceSent;
        }

        /// <summary>
        /// Becomes null after Detach.
        /// </summary>
        private HttpRequestClient client;
        /// <summary>
        /// Outgoing table: EncodeHeaders looks up and adds entries here when HEADERS frames are
        /// serialized.
        /// </summary>
        private HeaderTable localHeaderTable = new HeaderTable();
        /// <summary>
        /// Incoming table: DecodeHeaders resolves indexes and adds literal entries here.
        /// </summary>
        private HeaderTable remoteHeaderTable = new HeaderTable();
        private Http2Stream currentStream;
        private int nextStreamId = 1;
        private int maxFrameSize = 4096;
        private bool prefaceSent;
        private int lastStreamId;
        private int maxConcurrentStreams = 100;
        /// <summary>
        /// 2097152 bytes (2 MiB). It is advertised in SETTINGS and also used as the connection
        /// WINDOW_UPDATE increment.
        /// </summary>
        private int initialWindowSize = 2097152;
        private int windowSize = 65535;
        private int maxPayloadSize = 16384;
        private int headerListLimit = 32768;
        /// <summary>
        /// Zero means no inactivity timeout.
        /// </summary>
        private int timeoutSeconds;
        /// <summary>
        /// Absolute deadline in Unix milliseconds. It is recomputed as now + timeoutSeconds * 1000
        /// on each send or receive.
        /// </summary>
        private long timeoutDeadline;
        /// <summary>
        /// Public and updated directly; SendPreface adds the initial window increment to it.
        /// </summary>
        public int connectionWindow = 65535;
        public int receiveWindow = 65535;
        private string origin = "";
    }

    /// <summary>
    /// Decompresses a gzip or deflate body piece by piece. Call SetEncoding first, then Decode for
    /// each chunk. Read the output before the next Decode, because each call clears outputBuffer.
    /// </summary>
    internal sealed class ContentDecoder2
    {
        public ContentDecoder2()
        {
        }

        /// <summary>
        /// Drops the decoders and header buffers but keeps readBuffer, useDeflateStream and
        /// finished. Decode needs SetEncoding again afterwards, or it dereferences a null decoder.
        /// </summary>
        public void Reset()
        {
            inflater = null;
            deflateDecoder = null;
            gzipBuffer = null;
            if (outputBuffer != null)
            {
                outputBuffer.Clear();
            }
            encoding = null;
            encodedStream = null;
            zlibBuffer = null;
        }

        public bool UsesDeflateStream()
        {
            return useDeflateStream;
        }

        /// <summary>
        /// Must be set before SetEncoding, because SetEncoding decides there whether a
        /// DeflateDecoder or an Inflater is created.
        /// </summary>
        public void SetUseDeflateStream(bool value)
        {
            useDeflateStream = value;
        }

        public string GetEncoding()
        {
            return encoding;
        }

        /// <summary>
        /// The match is case-sensitive. Values other than exactly "gzip" or "deflate" leave all
        /// state unchanged, and null throws. Exactly one of gzipBuffer and zlibBuffer ends up
        /// non-null; it collects bytes until that format's header is consumed.
        /// </summary>
        public void SetEncoding(string value)
        {
            if (value.Equals("gzip") || value.Equals("deflate"))
            {
                gzipBuffer = value.Equals("gzip") ? new ByteBuffer2() : null;
                zlibBuffer = value.Equals("deflate") ? new ByteBuffer2() : null;
                if (readBuffer == null)
                {
                    // Allocated once, 64 KiB, and reused as scratch space for every read from the
                    // decompressor.
                    readBuffer = new byte[65536];
                }
                if (outputBuffer == null)
                {
                    outputBuffer = new ByteBuffer2(65536);
                }
                else
                {
                    outputBuffer.Clear();
                }
                if (useDeflateStream)
                {
                    deflateDecoder = new DeflateDecoder();
                }
                else
                {
                    inflater = new Inflater();
                }
                encoding = value;
            }
        }

        /// <summary>
        /// Returns false while the gzip header is still incomplete; the bytes stay buffered and
        /// nothing is decompressed. Returns true after decompressing, and the output is then
        /// available. Until the header is complete, each call re-parses the whole accumulated
        /// buffer from its start.
        /// </summary>
        public bool Decode(byte[] data, int offset, int length)
        {
            int count;
            if (gzipBuffer != null)
            {
                gzipBuffer.Append(data, offset, length);
                int pos = 0;
                // header holds every byte received so far, not just this chunk.
                byte[] header = gzipBuffer.ToArray();
                if (pos + 3 > header.Length)
                {
                    return false;
                }
                // Gzip magic bytes 1f 8b followed by compression method 8, which is deflate.
                // Anything else fails at once rather than waiting for more data.
                if (header[pos++] != (byte)0x1f ||
                    header[pos++] != (byte)0x8b ||
                    header[pos++] != (byte)8)
                {
                    throw new PgpException(102, "The GZIP header is invalid.");
                }
                // The fixed header is 10 bytes: the 3 checked above, the flag byte, a 4-byte time,
                // one extra-flags byte and an OS byte.
                if (pos + 7 > header.Length)
                {
                    return false;
                }
                int flags = header[pos++];
                // The top three flag bits are reserved and must be zero.
                if ((flags & 0xe0) != 0)
                {
                    throw new PgpException(102, "The GZIP header is invalid.");
                }
                // Skips the 4-byte time, the extra-flags byte and the OS byte.
                pos += 4;
                pos++;
                pos++;
                // FEXTRA flag: a 2-byte little-endian length followed by that many bytes, all
                // skipped.
                if ((flags & 0x04) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        return false;
                    }
                    byte lowByte = header[pos++];
                    byte lowValue = (byte)(lowByte & 0xff);
                    byte highByte = header[pos++];
                    int highValue = (byte)(highByte & 0xff);
                    // For example, bytes 05 00 give 5 + (0 << 8) = 5 bytes to skip.
                    int extraLength = lowValue + (highValue << 8);
                    if (pos + extraLength > header.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < extraLength; i++)
                    {
                        pos++;
                    }
                }
                // FNAME flag: skips a zero-terminated name. The method returns false to wait for
                // more data when the scan reaches the end of the buffered bytes.
                if ((flags & 0x08) != 0)
                {
                    byte[] nameBytes;
                    int namePos;
                    do
                    {
                        if (pos >= header.Length)
                        {
                            break;
                        }
                        nameBytes = header;
                        namePos = pos;
                        pos = namePos + 1;
                    }
                    while (nameBytes[namePos] != 0);
                    if (pos >= header.Length)
                    {
                        return false;
                    }
                }
                // FCOMMENT flag: same zero-terminated scan as the name.
                if ((flags & 0x10) != 0)
                {
                    byte[] commentBytes;
                    int commentPos;
                    do
                    {
                        if (pos >= header.Length)
                        {
                            break;
                        }
                        commentBytes = header;
                        commentPos = pos;
                        pos = commentPos + 1;
                    }
                    while (commentBytes[commentPos] != 0);
                    if (pos >= header.Length)
                    {
                        return false;
                    }
                }
                // FHCRC flag: skips a 2-byte header checksum without checking it.
                if ((flags & 0x02) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        return false;
                    }
                    pos++;
                    pos++;
                }
                // Everything after the header becomes the compressed input. Nulling both buffers
                // makes later calls pass their data straight to the decompressor.
                data = StringHelper.CopyRange(header, pos, header.Length - pos);
                length = data.Length;
                offset = 0;
                gzipBuffer = null;
                zlibBuffer = null;
            }
            // For "deflate" the first two bytes decide whether a zlib wrapper is present, so
            // decoding waits until at least 2 bytes have arrived.
            if (zlibBuffer != null)
            {
                zlibBuffer.Append(data, offset, length);
                if (zlibBuffer.GetLength() < 2)
                {
                    return false;
                }
                int cmf = zlibBuffer.ByteAt(0) & 0xff;
                int flg = zlibBuffer.ByteAt(1) & 0xff;
                // CMF 0x78 with one of the usual FLG bytes marks a zlib header, which is stripped.
                // For example, 78 9c drops those 2 bytes. Any other start is treated as raw
                // deflate and passed whole.
                if (cmf == 0x78 &&
                    (flg == 0x01 ||
                    flg == 0x5e ||
                    flg == 0x9c ||
                    flg == 0xda))
                {
                    data = zlibBuffer.GetTail(2);
                }
                else
                {
                    data = zlibBuffer.ToArray();
                }
                length = data.Length;
                offset = 0;
                zlibBuffer = null;
            }
            count = 0;
            // Output covers only the bytes decoded by this call.
            outputBuffer.Clear();
            if (useDeflateStream)
            {
                // Feeds the input, then reads into readBuffer and appends to the output until the
                // decoder reports nothing left.
                deflateDecoder.WriteInput(data, offset, length);
                do
                {
                    count = deflateDecoder.ReadOutput(readBuffer, 0, readBuffer.Length);
                    outputBuffer.Append(readBuffer, 0, count);
                }
                while (deflateDecoder.GetAvailableBytes() > 0);
            }
            else
            {
                inflater.AddInput(data, offset, length);
                do
                {
                    // Same drain pattern as above, using the Inflater's own availability check.
                    count = inflater.Inflate(readBuffer, 0, readBuffer.Length);
                    outputBuffer.Append(readBuffer, 0, count);
                }
                while (inflater.AvailableOutput() > 0);
            }
            return true;
        }

        /// <summary>
        /// Read together with GetOutputLength, which gives the number of valid bytes.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            return outputBuffer.GetBuffer();
        }

        public int GetOutputLength()
        {
            return outputBuffer.GetLength();
        }

        public byte[] CopyOutput()
        {
            return outputBuffer.ToArray();
        }

        public bool IsFinished()
        {
            return finished;
        }

        public void SetFinished(bool value)
        {
            finished = value;
        }

        public ByteStream2 GetEncodedStream()
        {
            return encodedStream;
        }

        /// <summary>
        /// Gzips the in-memory bytes first and then the whole of source, read in 4096-byte chunks.
        /// The result is stored in encodedStream and also returned.
        /// </summary>
        public ByteStream2 GzipCompress(byte[] data, ByteStream2 source)
        {
            encodedStream = null;
            MemoryOutputStream buffer = new MemoryOutputStream();
            System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream((System.IO.Stream)(ByteStream2)buffer, System.IO.Compression.CompressionMode.Compress);
            if (data != null && data.Length != 0)
            {
                gzip.Write(data, 0, data.Length);
            }
            if (source != null)
            {
                int read = 0;
                byte[] chunk = new byte[4096];
                while ((read = source.Read(chunk, 0, chunk.Length)) > 0)
                {
                    gzip.Write(chunk, 0, read);
                }
            }
            // Closing the GZipStream writes the gzip trailer, so the buffer is complete before it
            // is copied out.
            gzip.Close();
            encodedStream = new ByteArrayDataSource(buffer.ToArray());
            return encodedStream;
        }

        private Inflater inflater;
        private DeflateDecoder deflateDecoder;
        private ByteBuffer2 gzipBuffer;
        private ByteBuffer2 outputBuffer;
        private ByteBuffer2 zlibBuffer;
        private byte[] readBuffer = null;
        private string encoding;
        private bool useDeflateStream = true;
        private ByteStream2 encodedStream = null;
        private bool finished = false;
    }

    /// <summary>
    /// Wraps a DeflateStream whose input is a MemoryStream that grows as compressed bytes arrive.
    /// </summary>
    internal sealed class DeflateDecoder
    {
        public DeflateDecoder()
        {
            deflateStream = new System.IO.Compression.DeflateStream(input,
                System.IO.Compression.CompressionMode.Decompress);
        }

        public void WriteInput(byte[] data, int offset, int length)
        {
            input.Write(data, offset, length);
            // Writing moves the position to the end. Seeking back by length leaves it at the start
            // of the new bytes, where the decompressor reads next.
            input.Seek(-length, System.IO.SeekOrigin.Current);
            lastCount = length;
        }

        public int ReadOutput(byte[] buffer, int offset, int count)
        {
            lastCount = deflateStream.Read(buffer, offset, count);
            return lastCount;
        }

        /// <summary>
        /// Not a count of remaining bytes. It returns 0 once a read has produced nothing, or right
        /// after a zero-length write, and otherwise the total input length. The drain loop in
        /// ContentDecoder2.Decode therefore stops at the first read that returns 0.
        /// </summary>
        public int GetAvailableBytes()
        {
            if (lastCount == 0)
            {
                return 0;
            }
            return (int)input.Length;
        }

        private System.IO.Compression.DeflateStream deflateStream;
        private int lastCount;
        private System.IO.MemoryStream input = new System.IO.MemoryStream();
    }

    internal sealed class FlagHolder
    {
        public bool IsSet;

        public FlagHolder()
        {
        }
    }

    /// <summary>
    /// Sends written bytes as HTTP/1.1 chunked transfer coding from a background thread. Writers
    /// queue copies under syncLock, and SendLoop drains the queue.
    /// </summary>
    internal sealed class ChunkedWriteStream : ByteStream2
    {
        public ChunkedWriteStream(object lockObject, IPropertyBag target)
        {
            syncLock = lockObject;
            sender = target;
        }

        /// <summary>
        /// Peeks at the first byte of the oldest queued chunk without removing it. Returns -1 when
        /// the queue is empty.
        /// </summary>
        public override int ReadByte()
        {
            if (chunks.Size() <= 0)
            {
                return -1;
            }
            return ((byte[])chunks.Get(0))[0];
        }

        /// <summary>
        /// Counts bytes queued but not yet sent.
        /// </summary>
        public long GetTotalBytes()
        {
            return totalBytes;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (syncLock)
            {
                // Copies the caller's bytes, so the caller may reuse its buffer after Write
                // returns.
                chunks.Add(StringHelper.CopyRange(buffer, offset, count));
                totalBytes += count;
                DictionaryHelper.Notify(syncLock);
            }
            // started is checked outside the lock. The sender thread is started on the first
            // Write.
            if (!started)
            {
                started = true;
                new Thread(SendLoop).Start();
            }
        }

        /// <summary>
        /// SendLoop keeps sending until the queue is empty and then exits.
        /// </summary>
        public override void Close()
        {
            lock (syncLock)
            {
                closed = true;
                DictionaryHelper.Notify(syncLock);
            }
        }

        /// <summary>
        /// Runs until Close has been called and the queue is drained. It takes one chunk per pass
        /// while holding the lock.
        /// </summary>
        private void SendLoop()
        {
            while (!closed || chunks.Size() > 0)
            {
                lock (syncLock)
                {
                    if (chunks.Size() > 0)
                    {
                        byte[] chunk = (byte[])chunks.Get(0);
                        chunks.RemoveAt(0);
                        totalBytes -= chunk.Length;
                        // The size is sent as hex text, so a 300-byte chunk is preceded by the hex
                        // for 0x12C followed by CRLF. The chunk bytes and a closing CRLF follow.
                        byte[] chunkHeader = StringHelper.StringToBytes(StringHelper.ToHexString(chunk.Length) + "\r\n");
                        sender.SendWithFlags(chunkHeader, 0, chunkHeader.Length, 1);
                        sender.SendWithFlags(chunk, 0, chunk.Length, 2);
                        sender.SendWithFlags(SecurityProvider.CrLfBytes, 0, 2, 1);
                        // Leaving the lock block between chunks lets Write add more data while the
                        // queue is being drained.
                        continue;
                    }
                    // Nothing is queued: waits on syncLock for up to 20 ms, then rechecks.
                    DictionaryHelper.Wait(syncLock, 20);
                }
            }
        }

        private ObjectList chunks = new ObjectList();
        private long totalBytes = 0;
        private object syncLock = null;
        private bool closed = false;
        private IPropertyBag sender;
        private bool started = false;
    }

    /// <summary>
    /// A producer/consumer buffer. Write queues chunks from one side, and Read blocks until it can
    /// fill the caller's buffer or the stream is closed and drained. source.Flush is called to pull
    /// more data in.
    /// </summary>
    internal sealed class BufferedReadStream3 : ByteStream2
    {
        /// <summary>
        /// 8388608 bytes is 8 × 1024 × 1024. Write and FlushLoop use the same literal as their
        /// limit.
        /// </summary>
        private const int MaxBufferedBytes = 8388608;

        public BufferedReadStream3(object lockObject, IPropertyBag source)
        {
            syncLock = lockObject;
            this.source = source;
        }

        public override void WriteByte(int value)
        {
            Write(new byte[] { (byte)(value & 0xff) }, 0, 1);
        }

        /// <summary>
        /// Queues a copy, wakes any reader, then waits in 20 ms steps while more than 8 MiB is
        /// buffered, which slows the writer down.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (syncLock)
            {
                chunks.Add(StringHelper.CopyRange(buffer, offset, count));
                bufferedBytes += count;
                DictionaryHelper.Notify(syncLock);
                while (bufferedBytes > 8388608)
                {
                    DictionaryHelper.Wait(syncLock, 20);
                }
            }
        }

        public long GetBufferedBytes()
        {
            return bufferedBytes;
        }

        /// <summary>
        /// Blocks until count bytes have been copied. It returns fewer only when the stream is
        /// closed and empty, and returns 0 at the end of the stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            if (!started)
            {
                started = true;
                // The flushing thread is started by the first Read.
                new Thread(FlushLoop).Start();
            }
            lock (syncLock)
            {
                while (total < count && (!closed || chunks.Size() > 0))
                {
                    if (chunks.Size() > 0)
                    {
                        byte[] chunk = (byte[])chunks.Get(0);
                        int remaining = count - total;
                        // A chunk that fits is removed and copied whole.
                        if (chunk.Length <= remaining)
                        {
                            chunks.RemoveAt(0);
                            SystemUtils.CopyElements(chunk, 0, buffer, offset, chunk.Length);
                            total += chunk.Length;
                            offset += chunk.Length;
                        }
                        else
                        {
                            SystemUtils.CopyElements(chunk, 0, buffer, offset, remaining);
                            total += remaining;
                            offset += remaining;
                            // A chunk that does not fit is split and the remainder goes back to
                            // the front. For example, with 10 bytes wanted and a 16-byte chunk, 10
                            // bytes are copied and a 6-byte chunk is reinserted.
                            chunks.InsertAt(StringHelper.CopyRange(chunk, remaining, chunk.Length - remaining), 0);
                        }
                    }
                    else
                    {
                        // Queue is empty: waits up to 20 ms, then asks source to flush so more
                        // data can arrive.
                        DictionaryHelper.Wait(syncLock, 20);
                        source.Flush();
                    }
                }
                // The buffered count is reduced once per call, by the total bytes copied.
                bufferedBytes -= total;
            }
            return total;
        }

        public override void Close()
        {
            lock (syncLock)
            {
                closed = true;
                DictionaryHelper.Notify(syncLock);
            }
        }

        /// <summary>
        /// Until Close, calls source.Flush every 20 ms while the buffer is below the 8 MiB cap.
        /// </summary>
        private void FlushLoop()
        {
            while (!closed)
            {
                lock (syncLock)
                {
                    if (bufferedBytes < 8388608)
                    {
                        source.Flush();
                    }
                    DictionaryHelper.Wait(syncLock, 20);
                }
            }
        }

        private ObjectList chunks = new ObjectList();
        private long bufferedBytes;
        private object syncLock = null;
        private bool closed;
        private IPropertyBag source;
        private bool started;
    }

    /// <summary>
    /// Base for all frame types. The wire form is a 24-bit payload length, a type byte, a flags
    /// byte and a 32-bit stream id, followed by the payload.
    /// </summary>
    internal class Http2Frame
    {
        /// <summary>
        /// HTTP/2 frame type codes; Serialize in each subclass sets one of these.
        /// </summary>
        public const int FrameTypeData = 0;
        public const int FrameTypeHeaders = 1;
        public const int FrameTypePriority = 2;
        public const int FrameTypeRstStream = 3;
        public const int FrameTypeSettings = 4;
        public const int FrameTypePushPromise = 5;
        public const int FrameTypePing = 6;
        public const int FrameTypeGoAway = 7;
        public const int FrameTypeWindowUpdate = 8;
        public const int FrameTypeContinuation = 9;
        public const int MaxFrameType = 9;
        public const int PaddedFlag = 8;
        public const int EndHeadersFlag = 4;
        /// <summary>
        /// HTTP/2 error codes. DecodeInteger throws CompressionError (9).
        /// </summary>
        public const int NoError = 0;
        public const int ProtocolError = 1;
        public const int InternalError = 2;
        public const int FlowControlError = 3;
        public const int SettingsTimeout = 4;
        public const int StreamClosed = 5;
        public const int FrameSizeError = 6;
        public const int RefusedStream = 7;
        public const int Cancel = 8;
        public const int CompressionError = 9;
        public const int ConnectError = 10;
        public const int EnhanceYourCalm = 11;
        public const int InadequateSecurity = 12;
        public const int Http11Required = 13;
        public const string ClientPrefaceText = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";

        public int GetPayloadLength()
        {
            return payloadLength;
        }

        public int GetFrameType()
        {
            return frameType;
        }

        public int GetFlags()
        {
            return flags;
        }

        public int GetStreamId()
        {
            return streamId;
        }

        public byte[] GetPayload()
        {
            return payload;
        }

        public void SetFrameType(int value)
        {
            frameType = value;
        }

        public void SetFlags(int value)
        {
            flags = value;
        }

        public void SetStreamId(int value)
        {
            streamId = value;
        }

        public void SetPayload(byte[] value)
        {
            payload = value;
        }

        /// <summary>
        /// Writes a zero length as a placeholder, appends the rest, then patches the length in
        /// place. A null payload yields a 9-byte frame with length 0.
        /// </summary>
        public virtual byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendInt24(0);
            output.AppendByte((byte)frameType);
            output.AppendByte((byte)flags);
            output.AppendInt32(streamId);
            if (payload != null)
            {
                output.AppendBytes(payload);
            }
            // For example, a 4-byte payload writes 00 00 04 here, and the frame totals 13 bytes.
            output.WriteInt24At(0, payload == null ?
                0 : payload.Length);
            return output.ToArray();
        }

        /// <summary>
        /// Expects the 9-byte header at the start of the array. It reads exactly payloadLength
        /// payload bytes.
        /// </summary>
        public virtual void Deserialize(byte[] frame)
        {
            ByteBuffer4 reader = new ByteBuffer4(frame);
            payloadLength = reader.ReadInt24();
            frameType = reader.ReadByte() & 0xff;
            flags = reader.ReadByte() & 0xff;
            streamId = reader.ReadInt32();
            payload = reader.ReadBytes(payloadLength);
        }

        /// <summary>
        /// Set only by Deserialize; Serialize does not update it.
        /// </summary>
        private int payloadLength;
        private int frameType;
        private int flags;
        private int streamId;
        private byte[] payload;
    }

    /// <summary>
    /// DATA frame. Its own GetFrameType returns padLength and its own GetPayloadLength returns the
    /// data bytes, both hiding the base methods.
    /// </summary>
    internal sealed class DataFrame : Http2Frame
    {
        public const int EndStreamFlag = 1;
        public const int PaddedFlagValue = 8;

        public void SetPadLength(int value)
        {
            padLength = value;
        }

        public void SetData(byte[] value)
        {
            data = value;
        }

        /// <summary>
        /// Copies length bytes from source, so later changes to source do not affect the frame.
        /// </summary>
        public void LoadData(byte[] source, int offset, int length)
        {
            data = new byte[length];
            if (length > 0)
            {
                SystemUtils.CopyElements(source, offset, data, 0, length);
            }
        }

        public int GetFrameType()
        {
            return padLength;
        }

        public byte[] GetPayloadLength()
        {
            return data;
        }

        public bool IsEndStream()
        {
            return (GetFlags() & 1) == 1;
        }

        public void SetEndStream()
        {
            SetFlags(GetFlags() | 0x01);
        }

        /// <summary>
        /// Payload layout: optional pad-length byte, the data, then that many zero bytes. For
        /// example, 5 data bytes with padLength 3 give a 9-byte payload.
        /// </summary>
        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            if (padLength > 0)
            {
                output.AppendByte((byte)padLength);
                // The PADDED flag stays set on the object after serializing.
                SetFlags(GetFlags() | 0x08);
            }
            output.AppendBytes(data);
            if (padLength > 0)
            {
                output.AppendBytes(new byte[padLength]);
            }
            SetFrameType(0);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        /// <summary>
        /// Reads the pad length only when flag 0x08 is set, and excludes it and its byte from the
        /// data length.
        /// </summary>
        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            int dataLength = base.GetPayloadLength();
            if ((GetFlags() & 0x08) == 0x08)
            {
                padLength = reader.ReadByte() & 0xff;
                dataLength = dataLength - 1 - padLength;
                // Inside this class, GetFrameType() returns padLength, and it is compared with the
                // frame's payload length. For example, a 9-byte payload with pad 3 passes and
                // yields 9 - 1 - 3 = 5 data bytes.
                if (GetFrameType() >= base.GetPayloadLength())
                {
                    throw new PgpException(1, "PROTOCOL_ERROR: Receive Data Frame with PadLength " + GetFrameType().ToString() + " more than dataLen " + dataLength.ToString() + ".");
                }
            }
            data = reader.ReadBytes(dataLength);
        }

        private int padLength;
        private byte[] data;
    }

    /// <summary>
    /// HEADERS frame. It encodes the owning stream's headers with the connection's local table and
    /// decodes received blocks with the remote table. GetPayloadLength here returns
    /// streamDependency, and GetPayload() sets the END_HEADERS flag.
    /// </summary>
    internal sealed class HeadersFrame : Http2Frame
    {
        public const int EndStreamFlag = 1;
        public const int EndHeadersMask = 4;
        public const int PaddedMask = 8;
        public const int PriorityFlag = 32;
        public const int IndexedHeaderFlag = 128;
        public const int HuffmanFlag = 128;
        public const int LiteralIncrementalFlag = 64;
        public const int DynamicSizeUpdateFlag = 32;
        public const int NeverIndexedFlag = 16;
        public const int LowNibbleMask = 15;
        public const int NoFlags = 0;

        public HeadersFrame(Http2Stream owner)
        {
            stream = owner;
        }

        public void SetEndStream(bool value)
        {
            endStream = value;
        }

        public void SetPadLength(int value)
        {
            padLength = value;
        }

        public void SetPriorityWeight(int value)
        {
            priorityWeight = value;
        }

        public void SetStreamDependency(int value)
        {
            streamDependency = value;
        }

        public bool GetEndStream()
        {
            return endStream;
        }

        public int GetPadLength()
        {
            return padLength;
        }

        public int GetPriorityWeight()
        {
            return priorityWeight;
        }

        /// <summary>
        /// Returns streamDependency, hiding the base payload length.
        /// </summary>
        public int GetPayloadLength()
        {
            return streamDependency;
        }

        public ObjectList GetHeaders()
        {
            return headers;
        }

        public bool HasEndStreamFlag()
        {
            return (GetFlags() & 0x01) == 0x01;
        }

        public bool HasEndHeadersFlag()
        {
            return (GetFlags() & 0x04) == 0x04;
        }

        /// <summary>
        /// Tests flag 0x20, whose value equals both PriorityFlag and DynamicSizeUpdateFlag.
        /// </summary>
        public bool HasPriorityFlag()
        {
            return (GetFlags() & DynamicSizeUpdateFlag) == DynamicSizeUpdateFlag;
        }

        public void SetEndStreamFlag()
        {
            this.SetFlags(GetFlags() | 0x01);
        }

        /// <summary>
        /// Sets flag 0x04 and returns nothing. Code that needs the payload bytes must call
        /// base.GetPayload.
        /// </summary>
        public void GetPayload()
        {
            this.SetFlags(GetFlags() | 0x04);
        }

        public void SetPriorityFlag()
        {
            this.SetFlags(GetFlags() | DynamicSizeUpdateFlag);
        }

        /// <summary>
        /// True for any name in connectionHeaders, compared case-insensitively. Also true for "te"
        /// unless its value is "trailers". For example, ("TE","trailers") gives false,
        /// ("te","gzip") gives true and ("Connection", anything) gives true.
        /// </summary>
        public static bool IsConnectionHeader(string name, string value)
        {
            for (int i = 0; i < connectionHeaders.Length; i++)
            {
                if (StringHelper.EqualsIgnoreCase(name, connectionHeaders[i]) ||
                    StringHelper.EqualsIgnoreCase(name, "te") && !StringHelper.EqualsIgnoreCase(value, "trailers"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Payload layout: optional pad-length byte, then the 4-byte dependency and 1-byte weight
        /// when flag 0x20 is set, then the header block, then zero padding.
        /// </summary>
        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            if (padLength > 0)
            {
                output.AppendByteInt(padLength);
                this.SetFlags(GetFlags() | 0x08);
            }
            if (HasPriorityFlag())
            {
                output.AppendInt32(streamDependency);
                output.AppendByteInt(priorityWeight);
            }
            // The endStream field is passed as EncodeHeaders' useHuffman argument. The connection
            // origin string is passed as its comma-separated list of never-indexed names.
            output.AppendBytes(EncodeHeaders(endStream, stream.Headers, stream.GetConnection().GetLocalHeaderTable(), stream.GetConnection().GetOrigin()));
            if (padLength > 0)
            {
                output.AppendBytes(new byte[padLength]);
            }
            SetFrameType(1);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            // base.GetPayload is required because this class's GetPayload is void.
            ByteBuffer4 reader = new ByteBuffer4(base.GetPayload());
            if ((GetFlags() & 0x08) == 0x08)
            {
                padLength = reader.ReadByte() & 0xff;
                // base.GetPayloadLength is the frame length from the header; this class's own
                // method would return streamDependency.
                if (padLength >= base.GetPayloadLength())
                {
                    throw new PgpException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
                }
            }
            // When flag 0x20 is set, the block is preceded by 5 bytes: the 4-byte dependency and
            // the 1-byte weight.
            if (HasPriorityFlag())
            {
                streamDependency = reader.ReadInt32();
                priorityWeight = reader.ReadByte() & 0xff;
            }
            byte[] block = reader.ReadRemaining();
            // The trailing pad bytes are excluded from decoding. For example, a 20-byte payload
            // with pad 4 leaves 19 bytes after the pad byte, and only the first 15 are decoded.
            headers = DecodeHeaders(block, 0, block.Length - padLength, stream);
        }

        /// <summary>
        /// HPACK integer with an N-bit prefix; the caller ORs its type bits into byte 0 afterwards.
        /// With prefix 5, the value 10 is the single byte 0a. The value 1337 gives 1f, then 1306 %
        /// 128 + 128 = 9a, then 1306 / 128 = 0a.
        /// </summary>
        public static byte[] EncodeInteger(int value, int prefixBits)
        {
            ByteBuffer2 output = new ByteBuffer2();
            int maxPrefix = (1 << prefixBits) - 1;
            if (value < maxPrefix)
            {
                output.AppendByte((byte)(value & 0xff));
            }
            else
            {
                output.AppendByte((byte)(maxPrefix & 0xff));
                value -= maxPrefix;
                while (value >= 128)
                {
                    output.AppendByte((byte)(((value % 128) + 128) & 0xff));
                    value /= 128;
                }
                output.AppendByte((byte)(value & 0xff));
            }
            return output.ToArray();
        }

        /// <summary>
        /// Reverses EncodeInteger. Masking with maxPrefix strips the type bits of the first byte.
        /// Decoding 1f 9a 0a with prefix 5 gives 31, then 31 + 26 = 57, then 57 + (10 &lt;&lt; 7) =
        /// 1337, and stops because 0a has a clear top bit.
        /// </summary>
        public static int DecodeInteger(ByteBuffer4 reader, int prefixBits)
        {
            int maxPrefix = (1 << prefixBits) - 1;
            int value = reader.ReadByte() & 0xff & maxPrefix;
            if (value < maxPrefix)
            {
                return value;
            }
            else
            {
                int shift = 0;
                int next;
                do
                {
                    next = reader.ReadByte() & 0xff;
                    // Rejects more than five continuation bytes, and any step whose 7-bit group
                    // shifted left would push value past int.MaxValue.
                    if (shift > 28 || (next & 127) > ((int.MaxValue - value) >> shift))
                    {
                        throw new PgpException(CompressionError, "COMPRESSION_ERROR: Header block integer exceeds the supported range.");
                    }
                    value += (next & 127) << shift;
                    shift += 7;
                }
                while ((next & 128) == 128);
                return value;
            }
        }

        /// <summary>
        /// Writes one representation per header. If the table already holds the exact name and
        /// value, it writes an index. If it holds only the name, it writes the name index and a
        /// literal value. Otherwise it writes a literal name and value. Headers whose names appear
        /// in neverIndexed are never added to the table.
        /// </summary>
        public static byte[] EncodeHeaders(bool useHuffman, ObjectList headerList, HeaderTable table, string neverIndexed)
        {
            // An empty string means no name is treated as sensitive.
            string[] neverIndexedNames = (neverIndexed.Length > 0)
                ? StringHelper.Split(neverIndexed, ",", true) : new string[0];
            ByteBuffer4 output = new ByteBuffer4();
            for (int i = 0; i < headerList.Size(); i++)
            {
                bool sensitive = false;
                // Names are lowercased with the invariant culture before lookup and encoding.
                string name = ((HeaderField)headerList.Get(i)).Name()
                .ToLower(System.Globalization.CultureInfo.InvariantCulture);
                string value = ((HeaderField)headerList.Get(i)).Value();
                for (int j = 0; j < neverIndexedNames.Length; j++)
                {
                    if (StringHelper.EqualsIgnoreCase(name, neverIndexedNames[j]))
                    {
                        sensitive = true;
                        break;
                    }
                }
                int index = table.FindExactIndex(new HeaderField(name, value));
                if (index != -1)
                {
                    byte[] indexed = EncodeInteger(index, 7);
                    // Indexed representation: a 7-bit index with the top bit set. For example,
                    // index 2 becomes the byte 82.
                    indexed[0] |= 0x80;
                    output.AppendBytes(indexed);
                }
                else
                {
                    index = table.FindNameIndex(name);
                    if (index != -1)
                    {
                        byte[] nameRef = null;
                        if (sensitive)
                        {
                            // Sensitive header with a known name: a 4-bit index prefix with the
                            // high nibble cleared, and no table insertion.
                            nameRef = EncodeInteger(index, 4);
                            nameRef[0] &= 0x0f;
                        }
                        else
                        {
                            // Literal with incremental indexing: a 6-bit index with 0x40 set. For
                            // example, index 5 becomes 45.
                            nameRef = EncodeInteger(index, 6);
                            nameRef[0] |= 0x40;
                        }
                        output.AppendBytes(nameRef);
                    }
                    else
                    {
                        // Unknown name: a zero index byte, 00 or 40, followed by the name as a
                        // string literal.
                        if (sensitive)
                        {
                            output.AppendByte(0x00);
                        }
                        else
                        {
                            output.AppendByte(0x40);
                        }
                        if (useHuffman)
                        {
                            byte[] encodedName = HuffmanCodes.Encode(name);
                            int encodedNameLength = encodedName.Length;
                            byte[] nameLength = EncodeInteger(encodedNameLength, 7);
                            // The top bit of a string's length prefix marks Huffman-coded bytes;
                            // the length counts encoded bytes, not characters.
                            nameLength[0] |= 0x80;
                            output.AppendBytes(nameLength);
                            output.AppendSegment(encodedName, 0, encodedNameLength);
                        }
                        else
                        {
                            byte[] nameLength = EncodeInteger(name.Length, 7);
                            output.AppendBytes(nameLength);
                            output.AppendBytes(StringHelper.GetBytes(name));
                        }
                    }
                    if (useHuffman)
                    {
                        byte[] encodedValue = HuffmanCodes.Encode(value);
                        int encodedValueLength = encodedValue.Length;
                        byte[] valueLength = EncodeInteger(encodedValueLength, 7);
                        valueLength[0] |= 0x80;
                        output.AppendBytes(valueLength);
                        output.AppendSegment(encodedValue, 0, encodedValueLength);
                    }
                    else
                    {
                        byte[] valueLength = EncodeInteger(value.Length, 7);
                        output.AppendBytes(valueLength);
                        output.AppendBytes(StringHelper.GetBytes(value));
                    }
                    // Mirrors the decoder's table: only entries sent with incremental indexing are
                    // added, and the table is then trimmed to 4096.
                    if (!sensitive)
                    {
                        table.Add(name, value);
                        table.EvictTo(4096);
                    }
                }
            }
            return output.ToArray();
        }

        private static string ReadString(ByteBuffer4 reader)
        {
            // The Huffman bit is peeked before DecodeInteger consumes the byte; the 7-bit prefix
            // then masks it out of the length.
            bool huffman = (((reader.GetByteAt(reader.GetPosition()) & 128) == 128) ? true : false);
            int length = DecodeInteger(reader, 7);
            // A declared length larger than the bytes left fails instead of reading past the
            // block.
            if (length > reader.GetRemaining())
            {
                throw new PgpException(CompressionError, "COMPRESSION_ERROR: Header string length " + length.ToString() + " exceeds the remaining header block.");
            }
            if (huffman)
            {
                return HuffmanCodes.Decode(reader.ReadBytes(length));
            }
            return StringHelper.BytesToString(reader.ReadBytes(length));
        }

        /// <summary>
        /// Decodes representations until the position reaches length. Each one is classified by the
        /// high bits of its first byte, and every byte value falls into exactly one branch. Only
        /// literals with incremental indexing modify the remote table.
        /// </summary>
        public static ObjectList DecodeHeaders(byte[] block, int offset, int length, Http2Stream owner)
        {
            HeaderTable table = owner.GetConnection().GetRemoteHeaderTable();
            ObjectList result = new ObjectList();
            ByteBuffer4 reader = new ByteBuffer4(block);
            // Callers pass offset 0, so this bounds the read position by length.
            while (reader.GetPosition() + offset < length)
            {
                int index = 0;
                string name = "";
                string value = "";
                int first = reader.GetByteAt(reader.GetPosition());
                // Indexed field: both name and value come from the table entry.
                if ((first & 128) == 128)
                {
                    index = DecodeInteger(reader, 7);
                    name = table.GetEntry(index).Name();
                    value = table.GetEntry(index).Value();
                }
                else if ((first & 64) == 64)
                {
                    // 01xxxxxx with a nonzero index reuses a table name. Exactly 0x40 means a
                    // literal name follows, so that byte is consumed first.
                    if (first != 64)
                    {
                        index = DecodeInteger(reader, 6);
                        name = table.GetEntry(index).Name();
                    }
                    else
                    {
                        reader.ReadByte();
                        name = ReadString(reader);
                    }
                    value = ReadString(reader);
                    table.Add(name, value);
                    // Evicts to the connection's maxFrameSize, which the table size update branch
                    // below overwrites.
                    table.EvictTo(owner.GetConnection().GetMaxFrameSize());
                }
                else if ((first & 0xf0) == NeverIndexedFlag)
                {
                    // 0001xxxx never-indexed literal; it is not added to the table.
                    if (first != NeverIndexedFlag)
                    {
                        index = DecodeInteger(reader, 4);
                        name = table.GetEntry(index).Name();
                    }
                    else
                    {
                        reader.ReadByte();
                        name = ReadString(reader);
                    }
                    value = ReadString(reader);
                }
                else if ((first & 15) == first)
                {
                    // 0000xxxx literal without indexing; it is not added to the table.
                    if (first != 0)
                    {
                        index = DecodeInteger(reader, 4);
                        name = table.GetEntry(index).Name();
                    }
                    else
                    {
                        reader.ReadByte();
                        name = ReadString(reader);
                    }
                    value = ReadString(reader);
                }
                else if ((first & DynamicSizeUpdateFlag) == DynamicSizeUpdateFlag)
                {
                    // 001xxxxx dynamic table size update. It stores the new size in the
                    // connection, trims the table and produces no header, hence the continue.
                    int tableSize = DecodeInteger(reader, 5);
                    owner.GetConnection().SetMaxFrameSize(tableSize);
                    table.EvictTo(tableSize);
                    owner.GetConnection().LogInfo("HTTP/2 Headers frame received. SETTINGS_HEADER_TABLE_SIZE : " + tableSize.ToString() + ".", "Info");
                    continue;
                }
                result.Add(new HeaderField(name, value));
            }
            return result;
        }

        private bool endStream = true;
        private int padLength;
        private int priorityWeight;
        private int streamDependency;
        private ObjectList headers = new ObjectList();
        private Http2Stream stream;

        /// <summary>
        /// Names that IsConnectionHeader always reports as connection-specific.
        /// </summary>
        private static string[] connectionHeaders = new string[]{
            "connection",
            "keep-alive",
            "proxy-connection",
            "transfer-encoding",
            "upgrade"
        };
    }

    /// <summary>
    /// PRIORITY frame; its payload is a 4-byte stream dependency followed by a 1-byte weight.
    /// </summary>
    internal sealed class PriorityFrame : Http2Frame
    {
        public void SetStreamDependency(int value)
        {
            streamDependency = value;
        }

        public void SetPriorityWeight(int value)
        {
            priorityWeight = value;
        }

        public int GetStreamDependency()
        {
            return streamDependency;
        }

        public int GetPriorityWeight()
        {
            return priorityWeight;
        }

        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendInt32(streamDependency);
            output.AppendByte((byte)priorityWeight);
            SetFrameType(2);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            streamDependency = reader.ReadInt32();
            priorityWeight = reader.ReadByte() & 0xff;
        }

        private int streamDependency;
        private int priorityWeight;
    }

    internal sealed class RstStreamFrame : Http2Frame
    {
        public void SetErrorCode(int value)
        {
            errorCode = value;
        }

        /// <summary>
        /// Returns the error code, hiding the base payload length.
        /// </summary>
        public int GetPayloadLength()
        {
            return errorCode;
        }

        /// <summary>
        /// The payload is just the 4-byte error code.
        /// </summary>
        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendInt32(errorCode);
            SetFrameType(3);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            errorCode = reader.ReadInt32();
        }

        private int errorCode;
    }

    /// <summary>
    /// SETTINGS frame. Each field holds -1 until set or received. Here SetFlags writes
    /// headerTableSize, SetFrameType writes enablePush, and GetFrameType sets the ACK flag.
    /// </summary>
    internal sealed class SettingsFrame : Http2Frame
    {
        public const int AckFlag = 0x01;
        public const int HeaderTableSizeId = 0x01;
        public const int EnablePushId = 0x02;
        public const int MaxConcurrentStreamsId = 0x03;
        public const int InitialWindowSizeId = 0x04;
        public const int MaxFrameSizeId = 0x05;
        public const int MaxHeaderListSizeId = 0x06;
        public const int UnsetValue = -1;

        public int GetHeaderTableSize()
        {
            return headerTableSize;
        }

        public int GetEnablePush()
        {
            return enablePush;
        }

        public int GetMaxConcurrentStreams()
        {
            return maxConcurrentStreams;
        }

        public int GetInitialWindowSize()
        {
            return initialWindowSize;
        }

        public int GetMaxFrameSize()
        {
            return maxFrameSize;
        }

        public int GetMaxHeaderListSize()
        {
            return maxHeaderListSize;
        }

        /// <summary>
        /// Sets headerTableSize, not the frame flags.
        /// </summary>
        public void SetFlags(int value)
        {
            headerTableSize = value;
        }

        /// <summary>
        /// Sets enablePush, not the frame type.
        /// </summary>
        public void SetFrameType(int value)
        {
            enablePush = value;
        }

        public void SetMaxConcurrentStreams(int value)
        {
            maxConcurrentStreams = value;
        }

        public void SetInitialWindowSize(int value)
        {
            initialWindowSize = value;
        }

        public void SetMaxFrameSize(int value)
        {
            maxFrameSize = value;
        }

        public void SetMaxHeaderListSize(int value)
        {
            maxHeaderListSize = value;
        }

        public bool IsAck()
        {
            return (GetFlags() & 0x01) == 0x01;
        }

        /// <summary>
        /// Sets the ACK flag through base.SetFlags and returns nothing.
        /// </summary>
        public void GetFrameType()
        {
            base.SetFlags(GetFlags() | 0x01);
        }

        /// <summary>
        /// Emits a 2-byte id and a 4-byte value for each setting that is not -1. SendPreface sets
        /// two settings, giving a 12-byte payload and a 21-byte frame.
        /// </summary>
        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            if (headerTableSize != UnsetValue)
            {
                output.AppendUInt16(0x01);
                output.AppendInt32(headerTableSize);
            }
            if (enablePush != UnsetValue)
            {
                output.AppendUInt16(0x02);
                output.AppendInt32(enablePush);
            }
            if (maxConcurrentStreams != -1)
            {
                output.AppendUInt16(0x03);
                output.AppendInt32(maxConcurrentStreams);
            }
            if (initialWindowSize != UnsetValue)
            {
                output.AppendUInt16(0x04);
                output.AppendInt32(initialWindowSize);
            }
            if (maxFrameSize != -1)
            {
                output.AppendUInt16(0x05);
                output.AppendInt32(maxFrameSize);
            }
            if (maxHeaderListSize != -1)
            {
                output.AppendUInt16(0x06);
                output.AppendInt32(maxHeaderListSize);
            }
            // base.SetFrameType is required because this class's SetFrameType writes enablePush.
            base.SetFrameType(4);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            // Reads 6-byte id/value pairs until the payload is used up.
            while (reader.GetRemaining() > 0)
            {
                int settingId = reader.ReadInt16();
                switch (settingId)
                {
                    case 0x01:
                        headerTableSize = reader.ReadInt32();
                        break;
                    case 0x02:
                        enablePush = reader.ReadInt32();
                        break;
                    case 0x03:
                        maxConcurrentStreams = reader.ReadInt32();
                        break;
                    case 0x04:
                        initialWindowSize = reader.ReadInt32();
                        break;
                    case 0x05:
                        maxFrameSize = reader.ReadInt32();
                        break;
                    case 0x06:
                        maxHeaderListSize = reader.ReadInt32();
                        break;
                    // Unknown ids are skipped by consuming their 4-byte value.
                    default:
                        reader.ReadInt32();
                        break;
                }
            }
        }

        private int headerTableSize = -1;
        private int enablePush = -1;
        private int maxConcurrentStreams = -1;
        private int initialWindowSize = -1;
        private int maxFrameSize = -1;
        private int maxHeaderListSize = -1;
    }

    /// <summary>
    /// PUSH_PROMISE frame. Its header block is decoded against the owning stream's connection
    /// remote table.
    /// </summary>
    internal sealed class PushPromiseFrame : Http2Frame
    {
        public const int EndHeadersBit = 4;
        public const int PaddedBit = 8;

        public PushPromiseFrame(Http2Stream owner)
        {
            stream = owner;
        }

        /// <summary>
        /// Sets padLength, not the stream id.
        /// </summary>
        public void SetStreamId(int value)
        {
            padLength = value;
        }

        public void SetPromisedStreamId(int value)
        {
            promisedStreamId = value;
        }

        public void SetHeaderBlock(byte[] value)
        {
            headerBlock = value;
        }

        public ObjectList GetHeaders()
        {
            return headers;
        }

        public bool HasEndHeaders()
        {
            return (GetFlags() & EndHeadersBit) == EndHeadersBit;
        }

        /// <summary>
        /// Payload layout: optional pad-length byte, the 4-byte promised stream id, the header
        /// block, then zero padding.
        /// </summary>
        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            if (padLength > 0)
            {
                output.AppendByteInt(padLength);
                SetFlags(GetFlags() | PaddedBit);
            }
            output.AppendInt32(promisedStreamId);
            output.AppendBytes(headerBlock);
            if (padLength > 0)
            {
                output.AppendBytes(new byte[padLength]);
            }
            SetFrameType(5);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            // Calls the base payload length from the frame header, since this class does not hide
            // it.
            int length = GetPayloadLength();
            if ((GetFlags() & 8) == 8)
            {
                padLength = reader.ReadByte() & 255;
                length = length - 1 - padLength;
            }
            promisedStreamId = reader.ReadInt32();
            // The header block is what remains after padding and the 4-byte id. For example, a
            // 30-byte payload with pad 5 gives 30 - 1 - 5 = 24, so the block is 20 bytes.
            headerBlock = reader.ReadBytes(length - 4);
            headers = HeadersFrame.DecodeHeaders(headerBlock, 0, headerBlock.Length, stream);
        }

        private int padLength;
        private int promisedStreamId;
        private byte[] headerBlock;
        private Http2Stream stream;
        private ObjectList headers = new ObjectList();
    }

    /// <summary>
    /// PING frame; its payload is the opaque bytes exactly as set or received.
    /// </summary>
    internal sealed class PingFrame : Http2Frame
    {
        public const int NoAckFlag = 0x00;
        public const int AckFlag = 0x01;

        public void SetOpaqueData(byte[] value)
        {
            opaqueData = value;
        }

        public byte[] GetOpaqueData()
        {
            return opaqueData;
        }

        public bool IsAck()
        {
            return (GetFlags() & 0x01) == 0x01;
        }

        public void SetAck()
        {
            SetFlags(GetFlags() | 0x01);
        }

        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendBytes(opaqueData);
            SetFrameType(6);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            opaqueData = reader.ReadRemaining();
        }

        private byte[] opaqueData;
    }

    /// <summary>
    /// GOAWAY frame. SetFlags here sets lastStreamId and SetFrameType sets errorCode.
    /// </summary>
    internal sealed class GoAwayFrame : Http2Frame
    {
        public void SetFlags(int value)
        {
            lastStreamId = value;
        }

        public void SetFrameType(int value)
        {
            errorCode = value;
        }

        public void SetDebugData(byte[] value)
        {
            debugData = value;
        }

        public int GetLastStreamId()
        {
            return lastStreamId;
        }

        public int GetErrorCode()
        {
            return errorCode;
        }

        public byte[] GetDebugData()
        {
            return debugData;
        }

        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendInt32(lastStreamId);
            output.AppendInt32(errorCode);
            if (debugData != null)
            {
                output.AppendBytes(debugData);
            }
            // base.SetFrameType is required because this class's SetFrameType writes errorCode.
            base.SetFrameType(7);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            lastStreamId = reader.ReadInt32();
            errorCode = reader.ReadInt32();
            // debugData stays null when the payload holds only the two 4-byte fields.
            if (reader.GetRemaining() > 0)
            {
                debugData = reader.ReadRemaining();
            }
        }

        private int lastStreamId;
        private int errorCode;
        private byte[] debugData;
    }

    /// <summary>
    /// WINDOW_UPDATE frame. SetFlags stores the increment and GetFrameType returns it, so callers
    /// need a base-typed reference to reach the real flags and type.
    /// </summary>
    internal sealed class WindowUpdateFrame : Http2Frame
    {
        private int increment;

        public void SetFlags(int value)
        {
            increment = value;
        }

        public int GetFrameType()
        {
            return increment;
        }

        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            // The payload is the 4-byte increment. The stream id is left at its default 0 unless
            // it is set through the base method.
            output.AppendInt32(increment);
            SetFrameType(8);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            increment = reader.ReadInt32();
        }
    }

    /// <summary>
    /// CONTINUATION frame; it decodes its own header block fragment against the remote table.
    /// </summary>
    internal sealed class ContinuationFrame : Http2Frame
    {
        public const int EndHeadersValue = 0x04;
        public ContinuationFrame(Http2Stream owner)
        {
            stream = owner;
        }

        public void SetHeaderBlock(byte[] value)
        {
            headerBlock = value;
        }

        /// <summary>
        /// Returns the header block bytes, hiding the base payload length.
        /// </summary>
        public byte[] GetPayloadLength()
        {
            return headerBlock;
        }

        public ObjectList GetHeaders()
        {
            return headers;
        }

        public bool HasEndHeaders()
        {
            return (GetFlags() & 0x04) == 0x04;
        }

        public override byte[] Serialize()
        {
            ByteBuffer4 output = new ByteBuffer4();
            output.AppendBytes(headerBlock);
            SetFrameType(9);
            SetPayload(output.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] frame)
        {
            base.Deserialize(frame);
            ByteBuffer4 reader = new ByteBuffer4(GetPayload());
            headerBlock = reader.ReadRemaining();
            // The base payload length equals the block's length here, because the whole payload is
            // the block.
            headers = HeadersFrame.DecodeHeaders(headerBlock, 0, base.GetPayloadLength(), stream);
        }

        private byte[] headerBlock;
        private Http2Stream stream;
        private ObjectList headers = new ObjectList();
    }
}
