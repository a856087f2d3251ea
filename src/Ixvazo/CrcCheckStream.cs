/*
 * Passes bytes from an inner stream through unchanged while optionally feeding them into a CRC-32,
 * and compares the result with an expected value when the stream is closed. The verify flag given
 * to the constructor decides whether Checksum exists, and Read, Skip and Close each branch on that
 * null test.
 */
using System.IO;

namespace Ixvazo
{
    internal sealed class CrcCheckStream : ByteStream2
    {
        //==========================================================================================
        // Fields
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Variables
        //------------------------------------------------------------------------------------------
        internal ByteStream2 Inner;
        /// <summary>
        /// Null when verification is off; in that case no checksum work happens anywhere in the
        /// class.
        /// </summary>
        internal Crc32Checksum Checksum;
        /// <summary>
        /// Stored signed, so a CRC of 0xFFFFFFFF arrives as -1; Close reinterprets it as unsigned
        /// before comparing.
        /// </summary>
        internal int ExpectedCrc;

        //==============================================================================================
        // Constructor
        //==============================================================================================
        public CrcCheckStream(ByteStream2 inner, int expectedCrc, bool verify)
        {
            Inner = inner;
            if (verify)
            {
                Checksum = new Crc32Checksum();
                ExpectedCrc = expectedCrc;
            }
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public override int Available()
        {
            throw new IOException("Method not supported");
        }

        public override int ReadByte()
        {
            throw new IOException("Method not supported");
        }

        /// <summary>
        /// Without a checksum the skip is delegated. With one, the skipped bytes still go through
        /// Read so the CRC covers the whole entry: skipping 10000 bytes reads 4096, 4096 and 1808,
        /// and stops early if the inner stream runs out.
        /// </summary>
        public override long Skip(long count)
        {
            if (Checksum == null)
            {
                return Inner.Skip(count);
            }
            byte[] buffer = new byte[4096];
            long skipped = 0;
            while (skipped < count)
            {
                int read = Read(buffer, 0, (int)System.Math.Min(buffer.Length, count - skipped));
                if (read <= 0)
                {
                    break;
                }
                skipped += read;
            }
            return skipped;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = Inner.Read(buffer, offset, count);
            if (Checksum != null)
            {
                // Only the bytes actually returned are hashed, so a short read of 100 out of 4096
                // adds exactly those 100.
                Checksum.UpdateRange(buffer, offset, read);
            }
            return read;
        }

        public override void Close()
        {
            // The inner stream is closed before the comparison, so a mismatch still releases it;
            // error 127 is raised only when verification was on.
            Inner.Close();
            if ((Checksum != null) && (unchecked((uint)ExpectedCrc) != Checksum.GetCrcValue()))
            {
                throw new PgpException(127, "The CRC checksum is incorrect.");
            }
        }
    }
}
