using System;
using System.IO;

namespace Ixvazo;

/// <summary>
/// Utility class wrapping FileStream
/// </summary>
internal sealed class FileAccessor
{
    private Stream stream;
    private void Open(string path, string mode)
    {
        try
        {
            // Mode strings are "r", "w" and "rw"; anything else throws IOException.
            if (mode.Equals("r"))
            {
                // Read mode lets other writers keep the file open.
                stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            else if (mode.Equals("w"))
            {
                // Write mode opens or creates the file but does not truncate it, so old bytes past
                // the written end remain.
                stream = File.OpenWrite(path);
            }
            else if (mode.Equals("rw"))
            {
                stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }
            else
            {
                throw new IOException("Invalid argument to RandomAccessFile constructor.");
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access errors are rethrown as IOException so callers only handle one kind of
            // exception.
            throw new IOException(ex.Message);
        }
    }
    internal FileAccessor()
    {
    }
    internal FileAccessor(FilePath file, string mode)
    {
        this.Open(file.GetAbsolutePath(), mode);
    }
    internal FileAccessor(string path, string mode)
    {
        this.Open(path, mode);
    }
    internal FileAccessor(FileStream fileStream)
    {
        stream = fileStream;
    }
    /// <summary>
    /// The open file as a stream, sharing this accessor's position.
    /// </summary>
    internal Stream GetStream()
    {
        return stream;
    }
    public void Close()
    {
        stream.Close();
    }
    public long GetPosition()
    {
        return stream.Position;
    }
    internal long Length => stream.Length;
    public int ReadSingleByte()
    {
        return stream.ReadByte();
    }
    public int Read(byte[] buffer)
    {
        return ReadInto(buffer, 0, buffer.Length);
    }
    /// <summary>
    /// Reads up to <paramref name="count"/> bytes into the buffer.
    /// </summary>
    /// <param name="buffer">the byte[] to hold the data.</param>
    /// <param name="offset">is the offset in buffer to dump the read data.</param>
    /// <param name="count">is the max amount of data to put in buffer.</param>
    /// <returns>the number of bytes read, 0 if count is 0, or -1 at end of stream</returns>
    public int ReadInto(byte[] buffer, int offset, int count)
    {
        if (count == 0)
        {
            return 0;
        }
        // A stream read of 0 bytes for a nonzero request means end of stream and is reported as
        // -1.
        int read = stream.Read(buffer, offset, count);
        if (read != 0)
        {
            return read;
        }
        return -1;
    }
    /// <summary>
    /// A line ends at LF, CR or CRLF and excludes the terminator; at end of stream the bytes read
    /// so far are returned, possibly empty.
    /// </summary>
    public string ReadLine()
    {
        ByteBuffer2 line = new ByteBuffer2();
        int current = -1;
        while ((current = stream.ReadByte()) != -1)
        {
            if (current == 13)
            {
                int next = stream.ReadByte();
                current = next;
                if (next == 10 || current == -1)
                {
                    break;
                }
                // A lone CR has consumed one byte of the next line, so step back to leave it
                // unread.
                stream.Position--;
                break;
            }
            if (current == 10)
            {
                break;
            }
            line.Append((byte)current);
        }
        return StringHelper.GetString(line.ToByteArray());
    }
    public byte ReadRequiredByte()
    {
        int value = stream.ReadByte();
        if (value == -1)
        {
            throw new IOException("EOF");
        }
        return (byte)value;
    }
    public void SeekTo(long position)
    {
        stream.Seek(position, SeekOrigin.Begin);
    }
    /// <summary>
    /// Sets the file length to <code>newLength</code>.  If the present length
    /// of the file is greater than <code>newLength</code> then the file will
    /// be truncated; if it is smaller, the file will be extended and the
    /// contents of the extended portion of the file are not defined.
    /// </summary>
    /// <param name="newLength">the desired file length</param>
    public void SetLength(long newLength)
    {
        try
        {
            stream.SetLength(newLength);
        }
        catch (Exception ex)
        {
            // A failure is ignored when the length already equals the requested value.
            if (stream.Length == newLength)
            {
                return;
            }
            throw ex;
        }
    }
    public void WriteSingleByte(int value)
    {
        // Only the low eight bits of the value are written.
        stream.WriteByte((byte)value);
    }
    public void Write(byte[] buffer)
    {
        WriteRange(buffer, 0, buffer.Length);
    }
    public void WriteRange(byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
    }
    /// <summary>
    /// Attempts to skip over <code>n</code> bytes of input discarding the
    /// skipped bytes. This method may skip over some smaller number of bytes,
    /// possibly zero.
    /// </summary>
    /// <exception cref="IOException">if an I/O error occurs.</exception>
    /// <param name="n">the number of bytes to be skipped.</param>
    /// <returns>the actual number of bytes skipped.</returns>
    public int SkipBytes(int n)
    {
        if (n < 1)
        {
            return 0;
        }
        long start;
        // On seekable streams the skip is a seek, which can move past the end of the file.
        if (stream.CanSeek)
        {
            start = stream.Position;
            return (int)(stream.Seek(n, SeekOrigin.Current) - start);
        }
        byte[] buffer = new byte[n];
        int read = this.ReadInto(buffer, 0, n);
        // End of stream counts as zero skipped bytes.
        if (read <= 0)
        {
            return 0;
        }
        return read;
    }
}
