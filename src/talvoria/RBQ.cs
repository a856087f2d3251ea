/*
 * Wraps a Stream to give random-access file work: byte and block reads, line reads, seeking,
 * length changes, writes and skipping. The stream is opened from a path or file object with a mode
 * string, or taken over from an existing FileStream. The parameterless constructor leaves the
 * stream unset, so the other members need one of the other constructors first. Block reads signal
 * end of stream with -1 rather than 0.
 */
using System;
using System.IO;

namespace talvoria
{
    sealed class RBQ
    {

        Stream stream;

        /// <summary>
        /// Mode "r" opens read-only while letting others read and write, "w" opens or creates for
        /// writing without truncating, and "rw" opens or creates for both. Any other string throws.
        /// Access denial is rethrown as IOException with the same message, so callers handle one
        /// exception type.
        /// </summary>
        void Open(string path, string mode)
        {
            try
            {
                if (mode.Equals("r"))
                    stream=File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                else if (mode.Equals("w"))
                    stream=File.OpenWrite(path);
                else if (mode.Equals("rw"))
                    stream=File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                else
                {
                    throw new IOException("Invalid argument to RandomAccessFile constructor.");
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new IOException(e.Message);
            }
        }

        internal RBQ()
        {
        }

        internal RBQ(RBz file, string mode)
        {
            Open(file.bb(), mode);
        }

        internal RBQ(string path, string mode)
        {
            Open(path, mode);
        }

        internal RBQ(FileStream fileStream)
        {
            stream=fileStream;
        }

        public void v()
        {
            stream.Close();
        }

        public long e()
        {
            return stream.Position;
        }

        internal long L
        {
            get {
                return stream.Length;
            }
        }

        public int c()
        {
            return stream.ReadByte();
        }

        public int v(byte[] buffer)
        {
            return v(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns -1 at end of stream rather than 0, so 0 comes back only when count is 0.
        /// </summary>
        public int v(byte[] buffer, int offset, int count)
        {
            if (count==0)
            {
                return 0;
            }
            int read = stream.Read(buffer, offset, count);
            if (read != 0)
            {
                return read;
            }
            return -1;
        }

        /// <summary>
        /// Reads bytes up to a line end of LF, CR or CRLF and leaves the stream just past it. The
        /// end bytes are not included, and an empty line and end of stream both give the conversion
        /// of no bytes.
        /// </summary>
        public string D()
        {
            RBV line=new RBV();
            int current;
            while ((current=stream.ReadByte())!=-1)
            {
                if (current==13)
                {
                    int next=stream.ReadByte();
                    current=next;
                    if (next==10||current==-1)
                    {
                        break;
                    }
                    // A lone CR followed by another byte: step back so that byte starts the next
                    // line. This needs a seekable stream.
                    stream.Position--;
                    break;
                }
                else if (current==10)
                {
                    break;
                }
                line.p((byte)current);
            }

            return RHz.HB(line.h());
        }

        /// <summary>
        /// Unlike c, this throws IOException at end of stream instead of returning -1.
        /// </summary>
        public byte R()
        {
            int value=stream.ReadByte();
            if (value==-1)
            {
                throw new IOException("EOF");
            }
            return (byte)value;
        }

        public void e(long offset)
        {
            stream.Seek(offset, SeekOrigin.Begin);
        }

        /// <summary>
        /// If SetLength fails but the stream already has the requested length, the failure is
        /// ignored; otherwise it is rethrown.
        /// </summary>
        public void w(long length)
        {
            try
            {
                stream.SetLength(length);
            }
            catch(Exception e) 
            {
                if (stream.Length==length)
                {
                    return;
                }
                throw e;
            }
        }
        public void c(int value)
        {
            stream.WriteByte((byte)value);
        }

        public void D(byte[] buffer)
        {
            e(buffer, 0, buffer.Length);
        }

        public void e(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Skips up to count bytes and returns how many were skipped, or 0 for count below 1.
        /// Seekable streams move by Seek and report the distance moved. Other streams read once
        /// into a scratch buffer, which may cover fewer than count bytes.
        /// </summary>
        public int R(int count)
        {
            if (count<1)
            {
                return 0;
            }
            long start;
            if (stream.CanSeek)
            {
                start=stream.Position;
                return (int)(stream.Seek(count, SeekOrigin.Current)-start);
            }

            byte[] buffer=new byte[count];
            int read=v(buffer, 0, count);
            if (read<=0)
            {
                return 0;
            }

            return read;
        }
    }
}
