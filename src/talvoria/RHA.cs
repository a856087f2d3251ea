/*
 * Reads zlib-wrapped deflate data. It parses and checks the two-byte header, then lets the base
 * class RAU inflate through an RAf with a 4096-byte buffer. Every decompressed byte runs through
 * an RUH Adler-32 accumulator, and km compares that sum with the four trailing bytes. The header
 * is read either in the constructor or lazily on the first EF call.
 */
using System.IO;
using System.IO.Compression;

namespace talvoria
{
    internal sealed class RHA : RAU
    {
        // These fields allow us to verify input.
        private bool headerRead;
        /// <summary>
        /// Accumulates Adler-32 over the decompressed output only; EF feeds it and km reads it.
        /// </summary>
        private RUH adler;
        private static int checksumLength = 4;

        public RHA(RCD baseInputStream)
            : this(baseInputStream, true)
        {
        }

        /// <summary>
        /// When readHeader is false, the header is parsed on the first EF call instead, unless
        /// f(true) has already marked it as consumed.
        /// </summary>
        public RHA(RCD baseInputStream, bool readHeader)
            : base(baseInputStream, new RAf(), 4096)
        {
            adler = new RUH();

            if (readHeader)
            {
                Y();
            }
        }

        public void Y()
        {
            int first = kta.tm();
            if (first == -1)
            {
                throw new IOException("The ZLIB header is invalid.");
            }

            int second = kta.tm();
            if (second == -1)
            {
                throw new IOException("The ZLIB header is invalid.");
            }

            if ((first & 0x0F) != 8)
            {
                throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
            }

            if (first > 0x7F)
            {
                throw new IOException("Unsupported LZ77 window size.");
            }

            if ((second & 0x20) == 0x20)
            {
                throw new IOException("Dictionaries are not supported.");
            }

            // Example: 0x78 0x9C gives 0x789C = 30876 = 31 × 996, so this check passes.
            if ((((first << 8) + second) % 31) != 0)
            {
                throw new IOException("FCHECK value is incorrect.");
            }

            // Counts the two consumed header bytes in the base class's u field.
            u += 2;

            headerRead = true;
        }

        public void f(bool headerRead)
        {
            this.headerRead = headerRead;
        }

        public override int EF(byte[] buffer, int offset, int count)
        {
            if (!headerRead)
            {
                Y();
            }
           
            int read = base.EF(buffer, offset, count);
            
            if (read > 0)
            {
                adler.EP(buffer, offset, read);
            }
            return read;
        }

        protected internal override void km()
        {
            // Compares byte by byte; the first mismatch throws RBi with code 127.
            byte[] expected = v(checksumLength);
            byte[] actual = adler.Ai();
            for (int index = 0; index < expected.Length; ++index)
            {
                if (expected[index] != actual[index])
                {
                    throw new RBi(127, "The Adler-32 checksum is incorrect.");
                }
            }
        }
    }
}
