/*
 * Buffers the bytes passed between two coders, either in an in-memory RBV or, when a temp
 * directory is given, in a temp file opened with mode "rw". Writes append to the backing store and
 * add to a running byte count and CRC. Reads replay the data from a separate read position; RYx
 * runs the producing coder to completion before the consuming coder reads. In file mode the first
 * read seeks the file back to offset 0, and Close releases the file or buffer and resets the read
 * position.
 */
namespace talvoria
{
    using System;
    
    
    internal sealed partial class RYG : RYC, RYz
    {
        
        /// <summary>
        /// Count of bytes written through Write and h; reads never change it, so it gives the
        /// produced length, not what is left to read.
        /// </summary>
        private long size;
        
        /// <summary>
        /// Read cursor, advanced only by successful reads; in file mode a value of 0 or less makes
        /// the next read seek the file to its start first.
        /// </summary>
        private long position;
        
        /// <summary>
        /// Backing store in memory mode; stays null in file mode, which is why T returns null
        /// there.
        /// </summary>
        private RBV memoryBuffer;
        
        /// <summary>
        /// Created on first use by L, so a stream that is never written or read makes no file.
        /// </summary>
        private RBQ tempFile;
        
        private RBz tempFilePath;
        
        /// <summary>
        /// Size announced through ib; PF prefers it over size while it is above 0, and RYs.B
        /// compares it with size after a coder runs.
        /// </summary>
        private long expectedSize;
        
        private RBz tempDirectory;
        
        /// <summary>
        /// Fixed in the constructor: a non-empty path selects file mode, and null or "" selects
        /// memory mode.
        /// </summary>
        private bool useTempFile;
        
        /// <summary>
        /// Running checksum over every written byte, read back by PC.
        /// </summary>
        private lz crc = new lz();
        
        public RYG(string tempPath)
        {
            if (((tempPath != null) 
                        && (tempPath.Length > 0)))
            {
                tempDirectory = new RBz(tempPath);
                useTempFile = true;
            }
            else
            {
                memoryBuffer = new RBV();
                useTempFile = false;
            }
        }
        
        /// <summary>
        /// Opens the temp file on first call; in memory mode it returns null because tempFile is
        /// never set.
        /// </summary>
        public RBQ L()
        {
            if ((useTempFile 
                        && (this.tempFile == null)))
            {
                this.tempFile = CreateTempFile(tempDirectory);
            }
            return this.tempFile;
        }
        
        /// <summary>
        /// The file is named from a fixed prefix and suffix inside the given directory; I/O
        /// failures surface as RBi.
        /// </summary>
        private RBQ CreateTempFile(RBz directory)
        {
            try
            {
                tempFilePath = RBz.s("sevenzTemp", "tmpfile", directory);
                return new RBQ(tempFilePath, "rw");
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex);
            }
        }
        
        /// <summary>
        /// Copies up to count bytes from the read position into buffer at offset and returns how
        /// many came back, 0 at the end.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            long read = -1;
            if (useTempFile)
            {
                try
                {
                    // A cursor at 0 means nothing has been read yet, so the file, whose pointer
                    // sits after the last write, is moved back to its start.
                    if ((position <= 0))
                    {
                        L().e(0);
                    }
                    read = L().v(buffer, offset, count);
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            else
            {
                // Example: 10 bytes buffered, position 7 and count 5 give available 3, so bytes 7
                // to 9 are copied and position becomes 10; the next call finds available 0, leaves
                // read at -1 and returns 0.
                long available = (memoryBuffer.T() - position);
                if ((available > 0))
                {
                    read = System.Math.Min(available, count);
                    if ((read > 0))
                    {
                        byte[] data = memoryBuffer.f(((int)(position)), ((int)((position + read))));
                        for (int i = 0; (i < read); i++)
                        {
                            buffer[(offset + i)] = data[i];
                        }
                    }
                }
            }
            if ((read > 0))
            {
                position += read;
            }
            // A negative result, whether from the file or from an empty memory range, is reported
            // as 0, the end signal the copy loops in this document stop on.
            if ((read < 0))
            {
                return 0;
            }
            return ((int)(read));
        }
        
        /// <summary>
        /// Appends count bytes starting at offset; both modes then feed size and crc, so Pl and PC
        /// cover exactly what was written.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (useTempFile)
            {
                try
                {
                    L().e(buffer, offset, count);
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            else
            {
                try
                {
                    memoryBuffer.X(buffer, offset, (offset + count));
                }
                catch (System.Exception)
                {
                    // Any failure of the memory buffer is reported as error 153 with a hint to set
                    // a temp path, which makes RYG streams created later use file mode.
                    throw new RBi(153, "Out of memory, please set TempPath config.");
                }
            }
            size += count;
            crc.T(buffer, ((uint)(offset)), ((uint)(count)));
        }
        
        /// <summary>
        /// Reads one byte as 0 to 255, or -1 at the end; like Read, it rewinds the file on the
        /// first read.
        /// </summary>
        internal int s()
        {
            int value = -1;
            if (useTempFile)
            {
                try
                {
                    if ((position <= 0))
                    {
                        L().e(0);
                    }
                    value = L().c();
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            else
            {
                if (((position >= 0) 
                            && (position < memoryBuffer.T())))
                {
                    // Masking with 255 turns the stored byte into a non-negative int, so 0xFF
                    // comes back as 255 and never as -1.
                    value = (memoryBuffer.fB(((int)(position))) & 255);
                }
                else
                {
                    value = -1;
                }
            }
            if ((value > -1))
            {
                position++;
            }
            if ((value < 0))
            {
                return -1;
            }
            return value;
        }
        
        /// <summary>
        /// Writes the low 8 bits of value; 256 is stored as 0 but still counts as one byte.
        /// </summary>
        internal void h(int value)
        {
            if (useTempFile)
            {
                try
                {
                    L().c(value);
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            else
            {
                memoryBuffer.p(((byte)(value)));
            }
            size++;
            crc.q(((byte)(value)));
        }
        
        public long Pl()
        {
            return size;
        }
        
        public int PC()
        {
            return ((int)(crc.w()));
        }
        
        /// <summary>
        /// Releases the temp file (v on the file, then q on its path) and the memory buffer, and
        /// rewinds the read cursor; size, crc and expectedSize keep their values.
        /// </summary>
        public void Close()
        {
            if ((this.tempFile != null))
            {
                try
                {
                    this.tempFile.v();
                    this.tempFile = null;
                    tempFilePath.q();
                    tempFilePath = null;
                }
                catch (System.IO.IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            if ((memoryBuffer != null))
            {
                memoryBuffer.B();
            }
            position = 0;
        }
        
        /// <summary>
        /// Example: after ib(500) this returns 500 even if only 480 bytes were written; after ib(0)
        /// it falls back to the written count.
        /// </summary>
        public long PF()
        {
            if ((expectedSize > 0))
            {
                return expectedSize;
            }
            return size;
        }
        
        public void ib(long value)
        {
            this.expectedSize = value;
        }
        
        /// <summary>
        /// Exposes the memory buffer through h; file mode refuses with RBi because no in-memory
        /// copy exists.
        /// </summary>
        public byte[] B()
        {
            if (useTempFile)
            {
                throw new RBi("Not to support get buffer when it uses temp file.");
            }
            return memoryBuffer.h();
        }
        
        public byte[] T()
        {
            if ((memoryBuffer != null))
            {
                return memoryBuffer.X();
            }
            return null;
        }
        
        /// <summary>
        /// Builds the RYT wrapper around this stream once and keeps it in M, so repeated calls
        /// share one wrapper; PW does the same with RYm and W.
        /// </summary>
        public RCD Pt()
        {
            if ((M == null))
            {
                M = new RYT(this);
            }
            return M;
        }
        
        public RCD PW()
        {
            if ((W == null))
            {
                W = new RYm(this);
            }
            return W;
        }
        
        /// <summary>
        /// Current read position, not the written size.
        /// </summary>
        public long n()
        {
            return position;
        }
        
        public void Flush()
        {
        }
    }
}
