/*
 * Compresses byte arrays into a zlib stream piece by piece. Each L call returns the output so far,
 * prefixed on the first call by the fixed two-byte header, while Adler-32 is kept over all
 * uncompressed input. B flushes pending compressed data without ending the stream. q ends it,
 * appending the final deflate output and the four checksum bytes. The results of successive calls,
 * joined in order, form one stream.
 */
using System.IO;

namespace talvoria
{
    internal sealed class RHQ
    {
        /// <summary>
        /// Scratch space for draining; each Drain call copies at most 4096 bytes.
        /// </summary>
        private byte[] buffer;
        
        // Compressor to use
        private RlA deflater;

        private bool headerWritten;

        // Adler the data.
        private RUH adler = new RUH(); 

        private static byte[] zlibHeader = { (byte)0x78, (byte)0x9C };

        public RHQ()
        {
            this.buffer = new byte[4096];
            this.deflater = new RQs();
        }

        /// <summary>
        /// Sets the level only when the compressor is an RQs, which is what the constructor
        /// creates.
        /// </summary>
        public void J(int level)
        {
            if (this.deflater is RQs)
            {
                ((RQs)this.deflater).c(level);
            }
        }

        private void WriteHeader(RBV output)
        {
            output.X(zlibHeader, 0, 2);
        }

        private int Drain(RBV outputStream)
        {
            int length = deflater.Qm(buffer, 0, buffer.Length);
            if (length > 0)
            {
                outputStream.X(buffer, 0, length);
            }
            return length;
        }

        private void WriteChecksum(RBV outputStream)
        {
            byte[] checksum = adler.Ai();
            outputStream.X(checksum, 0, checksum.Length);
        }

        /// <summary>
        /// Compress the complete inputBuffer.
        /// </summary>
        public byte[] e(byte[] buffer)
        {
            return L(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Compress partial inputBuffer.
        /// </summary>
        public byte[] L(byte[] buffer, int offset, int count)
        {
            RBV output = new RBV();

            if (!headerWritten)
            {
                this.WriteHeader(output);
                headerWritten = true;
            }

            // The checksum covers the raw input before compression.
            adler.EP(buffer, offset, count);

            // Make sure to pass in at most some small number of bytes at a time.
            while (count > 0)
            {
                // Example: 2500 bytes go in as 1000, 1000 and 500.
                int chunk = (count < 1000 ? count : 1000);
                deflater.I(buffer, offset, chunk);
                
                while(!deflater.B())
                {
                    // A drain that yields nothing while the compressor still wants output means no
                    // progress, so this throws instead of looping forever.
                    if (this.Drain(output) <= 0 && !deflater.B())
                    {
                        throw new IOException("Failed to deflate input.");
                    }
                }
                offset += chunk;
                count -= chunk;
            }

            return output.h();
        }

        public byte[] q()
        {
            RBV output = new RBV();
            
            // Make sure we wrote the leader out.
            if(!headerWritten)
            {
                this.WriteHeader(output);
            }

            // Flushes pending output first, then finishes the compressor and drains until it
            // reports done, before the checksum is appended.
            output.U(B());
           
            deflater.T();
            while (!deflater.p())
            {
                this.Drain(output);
            }
            this.WriteChecksum(output);
            
            return output.h();
        }

        public byte[] B()
        {
            RBV output = new RBV();

            deflater.h(); // Make sure that we are flushed.
            while (!deflater.q())
            {
                if (this.Drain(output) <= 0 && !deflater.q())
                {
                    throw new RBi(199, "Unable to deflate all input.");
                }
            }

            int length = deflater.M(buffer, 0, buffer.Length);
            output.X(buffer, 0, length);
            return output.h();
        }
    }
}
