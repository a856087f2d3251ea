/*
 * Drives one client connection that sends line commands, waits for one reply line at a time, and
 * moves file or stream data. Outgoing bytes go through WriteData, either to a given stream or to
 * the base socket write. Incoming bytes arrive in OnDataReceived, collect in ReceiveBuffer, and
 * become ResponseText when the terminator from GetRawSocketData is found. Send methods end in
 * WaitForResponse, which repeats ExpectSession.GetSyncLock until a reply is set or the connection
 * drops. Uploads read from DataStream or LocalPath; downloads write to LocalStream or FileName
 * through OpenFileForWrite, WriteChunk and CloseLocalFile.
 */
namespace Ixvazo;

using System;
using System.Net.Sockets;
using System.IO;

internal class FileTransfer : SecureTcpClient
{
    /// <summary>
    /// OpenFileForWrite throws on failure in mode 0 and reports the error through ReportError in
    /// mode 1.
    /// </summary>
    protected internal const int ErrorModeThrow = 0;

    protected internal const int ErrorModeNotify = 1;

    /// <summary>
    /// Holds the last complete reply line; null means a reply is still awaited, which the loop in
    /// WaitForResponse depends on.
    /// </summary>
    protected internal string ResponseText;

    /// <summary>
    /// Upload source; SetLocalPath with a non-empty path clears it, so the local file is used
    /// instead.
    /// </summary>
    protected internal ByteStream2 DataStream;

    protected internal int ErrorMode;

    /// <summary>
    /// Download target; SetFileName with a non-empty name clears it, so the named file is written
    /// instead.
    /// </summary>
    protected internal ByteStream2 LocalStream;

    /// <summary>
    /// Holds received bytes that do not yet form a full terminated line.
    /// </summary>
    protected internal ByteBuffer2 ReceiveBuffer = new ByteBuffer2();

    protected internal string LocalPath = "";

    protected internal string FileName = "";

    protected internal ProgressTracker[] ProgressTrackers = new ProgressTracker[2]
    {
        new ProgressTracker(), new ProgressTracker()
    };

    private FileAccessor localFile;

    protected internal int State3;

    protected internal static byte[] SpaceBytes = StringHelper.ToAsciiBytes(" ");

    protected internal static byte[] DashBytes = StringHelper.ToAsciiBytes("-");

    /// <summary>
    /// Running total of bytes reported through OnBytesWritten, which passes it to OnDataBlock as
    /// progress.
    /// </summary>
    internal long BytesWritten;

    /// <summary>
    /// ApplyTimeout compares this value with the remote port when no connection mode is set.
    /// </summary>
    internal int Mode;

    internal FileTransfer(object owner, object context) : this(owner, (Socket)null, context)
    {
    }

    internal FileTransfer(object owner, Socket socket, object context) : base(owner, socket, context)
    {
        this.SetTimeoutSeconds(60);
        this.SetSynchronizeEvents(true);
    }

    internal static string JoinPath(string first, string second)
    {
        return StringHelper.JoinPath(first, second);
    }

    /// <summary>
    /// With connection mode 0, picks 2 when the remote port equals Mode and 1 otherwise; for
    /// example Mode 990 and remote port 990 give 2.
    /// </summary>
    internal override void ApplyTimeout()
    {
        activtorleLixionMode = this.GetConnectionMode();
        if (activtorleLixionMode == 0)
        {
            activtorleLixionMode = this.GetRemotePort() == Mode ? 2 : 1;
        }
    }

    public int GetState()
    {
        return State3;
    }

    public virtual void SetState2(int value)
    {
        State3 = value;
    }

    public string GetRecordFile()
    {
        if (ResponseText == null)
        {
            return "";
        }

        return ResponseText;
    }

    public virtual string GetFileName()
    {
        return FileName;
    }

    public virtual void SetFileName(string value)
    {
        FileName = StringHelper.NullToEmpty(value);
        if (FileName.Length != 0)
        {
            LocalStream = null;
        }
    }

    public ByteStream2 AttachCurrentThread()
    {
        return LocalStream;
    }

    public void SetLocalStream(ByteStream2 stream)
    {
        LocalStream = stream;
    }

    public string GetLocalPath()
    {
        return this.LocalPath;
    }

    public void SetLocalPath(string value)
    {
        LocalPath = StringHelper.NullToEmpty(value);
        if (LocalPath.Length != 0)
        {
            DataStream = null;
        }
    }

    public ByteStream2 GetDataStream()
    {
        return DataStream;
    }

    public virtual void SetDataStream(ByteStream2 stream)
    {
        DataStream = stream;
    }

    internal override void ResetSession()
    {
        base.ResetSession();
        sslState = 1;
    }

    internal void SendAndWait(byte[] data)
    {
        this.SendData(data, 1);
        this.WaitForResponse();
    }

    internal void SendCommand(string command, string suffix)
    {
        this.SendFormatted(command, null, suffix);
    }

    /// <summary>
    /// A non-empty argument is joined after one space, so ("CMD", "x", "\r\n") sends "CMD x\r\n"; a
    /// null command sends nothing and only waits for the next reply.
    /// </summary>
    internal void SendFormatted(string command, string argument, string suffix)
    {
        if (command != null)
        {
            if (argument != null && argument.Length > 0)
            {
                command = command + " " + argument;
            }

            this.SendLine2(command + suffix);
        }

        this.WaitForResponse();
    }

    internal void SendEncoded(string text, int kind)
    {
        this.SendData(ByteEncoding.GetBytes(text), kind);
    }

    internal void SendLine2(string text)
    {
        this.SendTextToStream(text, null);
    }

    internal void SendTextToStream(string text, ByteStream2 target)
    {
        this.SendBytesToStream(ByteEncoding.GetBytes(text), 1, target);
    }

    internal void SendRaw(byte[] data)
    {
        this.SendData(data, 1);
    }

    internal override void SendData(byte[] data, int kind)
    {
        this.WriteData(data, 0, data.Length, kind, null);
    }

    internal void SendBytesToStream(byte[] data, int kind, ByteStream2 target)
    {
        this.WriteData(data, 0, data.Length, kind, target);
    }

    /// <summary>
    /// With a target stream, writes the block there, reports progress for any kind other than 1,
    /// and turns an IOException into PgpException 304; without a target, the block goes to the base
    /// socket write.
    /// </summary>
    internal void WriteData(byte[] data, int offset, int count, int kind, ByteStream2 target)
    {
        if (target != null)
        {
            try
            {
                target.WriteBlock(data, offset, count);
                if (kind != 1)
                {
                    this.OnBytesWritten(count, data);
                }
            }
            catch (IOException ex)
            {
                throw new PgpException(304, ex.Message);
            }
        }
        else
        {
            base.WriteBytes(data, offset, count, kind);
        }
    }

    /// <summary>
    /// Returns at once if already connected; otherwise disables sending and drops buffered bytes
    /// before connecting, so no stale reply is read afterwards.
    /// </summary>
    internal virtual void EndReceive()
    {
        lock (SyncLock)
        {
            if (this.IsConnected())
            {
                return;
            }

            this.SetSendEnabled(false);
            ReceiveBuffer.Clear();
            SetConnected(true, true);
        }
    }

    /// <summary>
    /// Holds SyncLock and repeats ExpectSession.GetSyncLock until the connection reports it is no
    /// longer connected.
    /// </summary>
    internal void StartTimeoutClock()
    {
        lock (SyncLock)
        {
            this.SetSendEnabled(true);
            do
            {
                ((ExpectSession)this).GetSyncLock();
            }
            while (this.IsConnected());
        }
    }

    /// <summary>
    /// Returns the text up to and including the line before the first blank line.
    /// "A\r\nB\r\n\r\nbody" gives "A\r\nB\r\n", and "A" is padded to "A\r\n\r\n" and gives "A\r\n".
    /// A trailing "\r" receives "\n\r\n" so that it completes a CRLF.
    /// </summary>
    protected internal static string ExtractHeader(string text)
    {
        if (text == null || text.Length == 0)
        {
            return "";
        }

        string padded = text.EndsWith("\r", StringComparison.Ordinal) ? (text + "\n\r\n") : (text + "\r\n\r\n");
        int index = padded.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        return StringHelper.SubstringRange(padded, 0, index + 2);
    }

    /// <summary>
    /// Decodes the challenge, takes its HMAC-MD5 keyed with the UTF-8 password, and encodes "user
    /// hexdigest" with the same encoder. Each byte becomes two lowercase hex digits, so 0x0A
    /// becomes "0a". A CryptoException2 is rethrown as PgpException.
    /// </summary>
    internal byte[] ComputeHmac(byte[] challenge, string user, string password)
    {
        AuthEncodingStream encoder = new AuthEncodingStream(null, SyncLock);
        encoder.SetMode(1);
        encoder.SetLineWrapping(false);
        encoder.LoadEncoded(challenge);
        encoder.DecodeAll();
        try
        {
            System.Security.Cryptography.KeyedHashAlgorithm hmac = CryptoUtilities.CreateKeyedHashAlgorithm("hmacmd5");
            CryptoUtilities.SetHmacKey(hmac, StringHelper.ToUtf8Bytes(password));
            byte[] digest = hmac.ComputeHash(encoder.GetDecoded());
            string hex = "";
            for (int i = 0; i < digest.Length; i++)
            {
                string part = StringHelper.ToHex(digest[i] & 255).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                hex += part.Length == 1 ? "0" + part : part;
            }

            encoder.LoadPlain(StringHelper.ToUtf8Bytes(user + " " + hex));
            encoder.EncodeAll();
        }
        catch (CryptoException2 ex)
        {
            throw new PgpException(ex.Message);
        }

        return encoder.GetEncoded();
    }

    protected internal bool CleanSession()
    {
        // True when a download target exists, either a stream or a file name.
        return LocalStream != null || FileName.Length != 0;
    }

    /// <summary>
    /// Returns the bytes still to upload. A DataStream with length 1000 at position 200 gives 800.
    /// An empty MemoryStream that still reports available bytes uses that count, an IOException
    /// falls back to GetAvailable, and any other error gives 0. Without a stream, the local file's
    /// length is used, a missing file throws 303, and no path gives 0.
    /// </summary>
    protected internal long Address()
    {
        if (DataStream != null)
        {
            try
            {
                try
                {
                    Stream stream = DataStream.InnerStream;
                    if (stream.Length == 0 && stream.Position == 0 && stream is MemoryStream && DataStream.GetAvailable() > 0)
                    {
                        return DataStream.GetAvailable();
                    }

                    return stream.Length - stream.Position;
                }
                catch (IOException)
                {
                }

                return DataStream.GetAvailable();
            }
            catch (Exception)
            {
                return 0;
            }
        }
        else
        {
            if (LocalPath != null && LocalPath.Length > 0)
            {
                FilePath file = new FilePath(LocalPath);
                if (!file.Exists())
                {
                    throw new PgpException(303, "Specified file does not exist.");
                }

                return file.Length;
            }

            return 0;
        }
    }

    protected internal virtual void OpenFileForWrite(long offset)
    {
        try
        {
            // Offset 0 deletes any existing file so the download starts fresh; a larger offset
            // keeps the file, seeks to the offset and sets the length to it, so a file of 10000
            // bytes resumed at 4096 continues after 4096 bytes.
            if (offset == 0)
            {
                FilePath file = new FilePath(FileName);
                if (file.Exists())
                {
                    file.Delete();
                }
            }

            localFile = new FileAccessor(FileName, "w");
            localFile.SeekTo(offset);
            if (offset > 0)
            {
                localFile.SetLength(offset);
            }
        }
        catch (IOException)
        {
            PgpException error = new PgpException(304, "Cannot open/write file \"" + FileName + "\".");
            switch (ErrorMode)
            {
                case 0:
                    throw error;

                case 1:
                    this.ReportError(error);
                    break;
            }
        }
    }

    protected internal void WriteChunk(byte[] data, byte[] terminator)
    {
        this.WriteChunk(data, 0, data.Length, terminator);
    }

    /// <summary>
    /// LocalStream takes precedence over the opened file; a non-empty terminator is written after
    /// the data; when neither target exists nothing is written. Write failures close the target and
    /// throw 304.
    /// </summary>
    protected internal void WriteChunk(byte[] data, int offset, int count, byte[] terminator)
    {
        if (LocalStream != null)
        {
            try
            {
                LocalStream.WriteBlock(data, offset, count);
                if (terminator.Length != 0)
                {
                    LocalStream.WriteAllBytes(terminator);
                }
            }
            catch (IOException)
            {
                this.CloseLocalFile();
                throw new PgpException(304, "Cannot write to local stream.");
            }
        }
        else if (localFile != null)
        {
            try
            {
                localFile.WriteRange(data, offset, count);
                if (terminator.Length != 0)
                {
                    localFile.Write(terminator);
                }
            }
            catch (IOException)
            {
                this.CloseLocalFile();
                throw new PgpException(304, "Cannot write file \"" + FileName + "\".");
            }
        }
    }

    /// <summary>
    /// LocalStream is flushed and released only when IsWriterOpen() is true, otherwise its
    /// reference is kept; the file is always closed and released, and errors during either step are
    /// ignored.
    /// </summary>
    protected internal void CloseLocalFile()
    {
        if (LocalStream != null)
        {
            if (this.IsWriterOpen())
            {
                try
                {
                    LocalStream.Flush();
                }
                catch (IOException)
                {
                }
                finally
                {
                    LocalStream = null;
                }
            }
        }

        if (localFile != null)
        {
            try
            {
                localFile.Close();
            }
            catch (IOException)
            {
            }
            finally
            {
                localFile = null;
            }
        }
    }

    protected internal void TransferFile(string path, int kind, int encoding, bool append)
    {
        TransferFileTo(path, kind, encoding, append, null);
    }

    /// <summary>
    /// DataStream, when set, is the source and the path is ignored; otherwise the file at the path
    /// is opened.
    /// </summary>
    protected internal void TransferFileTo(string path, int kind, int encoding, bool append, ByteStream2 target)
    {
        if (DataStream == null)
        {
            OpenFileAndTransfer(path, kind, encoding, append, target);
        }
        else
        {
            TransferStreamTo(DataStream, kind, encoding, append, target);
        }
    }

    protected internal void TransferNewFile(string path, int kind, int encoding, bool append)
    {
        OpenFileAndTransfer(path, kind, encoding, append, null);
    }

    protected internal void OpenFileAndTransfer(string path, int kind, int encoding, bool append, ByteStream2 target)
    {
        ByteStream2 source = null;
        try
        {
            // The file is read through a DecodingStream, and encoding 1 adds a DotUnstuffStream
            // layer in front of it.
            source = (ByteStream2)(Stream)new DecodingStream(new FileInputStream(path));
            if (encoding == 1)
            {
                source = new DotUnstuffStream(source);
            }

            TransferStreamTo(source, kind, encoding, append, target);
        }
        catch (IOException)
        {
            throw new PgpException(303, "Cannot open file \"" + FileName + "\".");
        }
        finally
        {
            try
            {
                source.Flush();
            }
            catch (Exception)
            {
            }
        }
    }

    protected internal void TransferStream(ByteStream2 source, int kind, int encoding, bool append)
    {
        TransferStreamTo(source, kind, encoding, append, null);
    }

    protected internal void TransferStreamTo(ByteStream2 source, int kind, int encoding, bool append, ByteStream2 target)
    {
        try
        {
            CopyStream(source, kind, target);
        }
        finally
        {
            // The source is flushed after copying unless a DataStream is set and IsWriterOpen() is
            // false; flush errors are ignored.
            if (DataStream == null || this.IsWriterOpen())
            {
                try
                {
                    source.Flush();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private void CopyStream(ByteStream2 source, int kind, ByteStream2 target)
    {
        // Uses GetOutBufferSize for the buffer, or FlagWide when that is 0; the loop ends when
        // Read returns -1, and a read IOException becomes PgpException 305.
        byte[] buffer = new byte[GetOutBufferSize() == 0 ? FlagWide : GetOutBufferSize()];
        while (true)
        {
            int read;
            try
            {
                read = source.Read(buffer, 0, buffer.Length);
            }
            catch (IOException ex)
            {
                throw new PgpException(305, ex.Message);
            }

            if (read == -1)
            {
                break;
            }

            WriteData(buffer, 0, read, kind, target);
        }
    }

    internal bool GetDelay()
    {
        return TryReadLineOrStore(true);
    }

    /// <summary>
    /// With an empty terminator no line is ever found. When consume is true, the text before the
    /// terminator becomes ResponseText and the line and terminator are removed. For example, "220
    /// ok\r\nabc" with CRLF finds index 6, sets "220 ok" and leaves "abc".
    /// </summary>
    internal bool TryReadLineOrStore(bool consume)
    {
        int index = -1;
        int terminatorLength = 0;
        byte[] terminator = GetRawSocketData();
        if (terminator.Length != 0)
        {
            index = ReceiveBuffer.IndexOf(terminator);
            terminatorLength = terminator.Length;
        }

        if ((index != -1) && consume)
        {
            byte[] buffer = ReceiveBuffer.GetBuffer();
            ResponseText = DecodeText(buffer, 0, index);
            ReceiveBuffer.Remove(0, index + terminatorLength);
        }

        return (index != -1);
    }

    /// <summary>
    /// First throws any pending error and tries a line already buffered. Otherwise it enables
    /// sending and repeats ExpectSession.GetSyncLock until OnDataReceived sets ResponseText. If the
    /// connection drops first, it throws LastError, or code 32000 when no LastError is set.
    /// </summary>
    internal virtual void WaitForResponse()
    {
        ThrowPendingErrors();
        ResponseText = null;
        if (ReceiveBuffer.GetLength() > 0)
        {
            if (this.GetDelay())
            {
                return;
            }
        }

        this.SetSendEnabled(true);
        this.WaitForTimeout(0);
        while (ResponseText == null)
        {
            if (!this.IsConnected())
            {
                throw ((SecurityProvider)this).LastError == null ? new PgpException(32000, "Connection closed.") : ((SecurityProvider)this).LastError;
            }

            ((ExpectSession)this).GetSyncLock();
        }
    }

    /// <summary>
    /// Same start as WaitForResponse, but it makes a single GetSyncLock call under SyncLock and
    /// then disables sending, so it can return with ResponseText still null.
    /// </summary>
    internal virtual void GetAbsoluteTimeout()
    {
        lock (SyncLock)
        {
            this.ThrowPendingErrors();
            ResponseText = null;
            if (ReceiveBuffer.GetLength() > 0)
            {
                if (this.GetDelay())
                {
                    return;
                }
            }

            this.SetSendEnabled(true);
            ((ExpectSession)this).GetSyncLock();
            this.SetSendEnabled(false);
        }
    }

    protected internal virtual string DecodeText(byte[] data, int offset, int count)
    {
        return StringHelper.DecodeRange(data, offset, count);
    }

    public override void OnDataReceived(byte[] data, bool endOfLine)
    {
        // An end-of-line chunk arriving on an empty buffer is taken directly as the reply;
        // otherwise bytes accumulate, the terminator is restored for end-of-line chunks, and
        // sending is disabled only once a full line has been extracted.
        if (ReceiveBuffer.GetLength() == 0 & endOfLine)
        {
            ResponseText = DecodeText(data, 0, data.Length);
        }
        else
        {
            ReceiveBuffer.AppendBytes(data);
            if (endOfLine)
            {
                ReceiveBuffer.AppendTerminator(StringHelper.CopyBytes(GetRawSocketData()));
            }

            if (!this.GetDelay())
            {
                return;
            }
        }

        this.SetSendEnabled(false);
    }

    public override void OnBytesWritten(int count, byte[] data)
    {
        // Progress stops accumulating once LastError is set.
        if (((SecurityProvider)this).LastError == null)
        {
            BytesWritten += count;
            OnDataBlock(0, BytesWritten, data);
        }
    }

    /// <summary>
    /// For example 250 of 1000 gives 25, and done greater than total gives -1; with total 0 and
    /// done 0 the long division throws DivideByZeroException.
    /// </summary>
    internal static int ComputePercent(long done, long total)
    {
        if (done > total)
        {
            return -1;
        }

        return (int)(done * 100 / total);
    }

    /// <summary>
    /// No-op hooks; a subclass overrides them to receive log lines, reply text, counts and transfer
    /// progress.
    /// </summary>
    public override void WriteTokenCode(int level, string message)
    {
    }

    public virtual void OnReplyText(int code, string text)
    {
    }

    public virtual void ForwardLimit(int value)
    {
    }

    public virtual void OnDataChunk(int direction, long total, byte[] data, int offset, int count)
    {
        // Copies the range first, so the handler gets an array of exactly count bytes.
        OnDataBlock(direction, total, StringHelper.CopyRange(data, offset, count));
    }

    public virtual void OnDataBlock(int direction, long total, byte[] data)
    {
    }

    public virtual void ForwardCount(int value)
    {
    }
}
