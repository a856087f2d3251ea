using System;
using System.IO;
using System.Security.Cryptography;

namespace talvoria
{
    /// <summary>
    /// WinZip AES encryption. The
    /// encryption is done using the standard .NET framework cryptography.
    /// </summary>
    internal sealed class RHw : RHl
    {
        /// <summary>
        /// Encrypted output goes to this stream; B() returns it after writing the trailing
        /// authentication code.
        /// </summary>
        internal RHl U;
        internal byte[] I;
        internal byte[] b;
        internal byte[] F;
        internal byte[] g;
        internal RUz u;
        internal KeyedHashAlgorithm h;

        internal int y;
        internal bool L;

        internal int kym = 0;
        public const int G = 16;
        internal byte[] kyl = new byte[G];

        /// <summary>
        /// Copies the derived keys out of the generator before building the cipher and HMAC, so any
        /// failure in either surfaces as an IOException.
        /// </summary>
        private void InitKeys(int strength, byte[] password, RUC keyGenerator)
        {
            RUB keyStrength = new RUB(strength);
            keyGenerator.K(password, keyStrength);

            F = keyGenerator.T();
            I = keyGenerator.q();
            b = keyGenerator.v();
            g = keyGenerator.g();

            try
            {
                u = new RUz(I);

                h = Yx.jg("hmacsha1");
                Yx.ii(h, b);
                h.Initialize();
            }
            catch (Exception error)
            {
                throw new IOException(RBi.U(error));
            }
        }

        /// <summary>
        /// Constructs WinZipAES that uses a given stream for output.
        /// </summary>
        /// <param name="outStream">the stream used for output.</param>
        /// <param name="aesStrengthBits">the security strength.</param>
        /// <param name="key">the key.</param>
        /// <param name="kea">the key generator used to create
        /// the encryption key and message authentication key.</param>
        public RHw(
            RHl outStream,
            int aesStrengthBits,
            byte[] key,
            RUC kea)
        {
            this.U = outStream;
            try
            {
                InitKeys(aesStrengthBits, key, kea);
            }
            catch (Exception error)
            {
                throw new IOException(RBi.U(error));
            }

            // The salt and password verification value go ahead of the encrypted data, and y
            // counts them so o() reports the full size on disk.
            U.Qi(F, 0, F.Length);
            U.Qi(g, 0, g.Length);
            y += F.Length + g.Length;
        }

        /// <summary>
        /// Returns the number of bytes output.
        /// </summary>
        public int o()
        {
            return this.y;
        }

        public void bA(bool value)
        {
        }

        /// <summary>
        /// Executes an internal 'write()' operation with
        /// an array of bytes. The results are encrypted,
        /// hashed and written to the output.
        /// </summary>
        /// <param name="buffer">the data that will be transformed
        /// then written.</param>
        /// <param name="offset">the starting offset in the data.</param>
        /// <param name="count">the number of bytes to be transformed
        /// then written.</param>
        public void Qi(byte[] buffer, int offset, int count)
        {
            if (L)
            {
                throw new IOException("Zip AES output was already finished.");
            }

            try
            {
                // A partial block held from an earlier call is topped up first, so the cipher only
                // sees whole 16-byte blocks until Finish.
                if (this.kym > 0)
                {
                    int fill = 0;
                    // Example: with 5 bytes buffered, fill is 11; if the caller passes only 3,
                    // fill drops to 3 and the block stays partial.
                    fill = G - this.kym;
                    if (count < fill)
                    {
                        fill = count;
                    }
                    RBH.Y(buffer, offset, this.kyl, this.kym, fill);
                    this.kym += fill;
                    if (kym == G)
                    {
                        // The block is encrypted before it is hashed, so the HMAC covers the
                        // ciphertext; swapping these two calls would change the authentication
                        // code.
                        u.s(this.kyl);
                        byte[] bytesOut = new byte[this.kyl.Length];
                        h.TransformBlock(this.kyl, 0, this.kyl.Length, bytesOut, 0);
                        U.Qi(this.kyl, 0, G);
                        this.kym = 0;
                    }
                    offset += fill;
                    count -= fill;
                }

                if (count > 0)
                {
                    // Only whole blocks are encrypted here. Example: count 37 gives blockLength 32
                    // and leaves 5 bytes buffered in kyl.
                    int blockLength = count - (count % G);
                    if (blockLength > 0)
                    {
                        byte[] block = RHz.D(buffer, offset, blockLength);
                        u.s(block);
                        h.TransformBlock(block, 0, block.Length, block, 0);
                        U.Qi(block, 0, block.Length);
                    }

                    // Any remainder overwrites kyl from index 0; this is sound because the buffer
                    // is either empty or was just flushed above.
                    RBH.Y(buffer, offset + blockLength, kyl,  0, (count % G));
                    this.kym = (count % G);
                }
            }
            catch (Exception error)
            {
                throw new IOException(RBi.U(error));
            }
        }

        /// <summary>
        /// Writes a single byte.
        /// </summary>
        /// <param name="value">an integer as a byte.</param>
        public void bN(int value)
        {
            byte[] single = new byte[1];

            single[0] = (byte)value;
            this.Qi(single, 0, 1);
        }

        /// <summary>
        /// Gets the stream to which this stream outputs.
        /// </summary>
        public RHl B()
        {
            if (!this.L)
            {
                this.Finish();
            }
            return U;
        }

        /// <summary>
        /// Writes the final partial block, then the first 10 bytes of the HMAC. L is set only on
        /// success, so a failed finish can be tried again.
        /// </summary>
        private void Finish()
        {
            try
            {
                if (kym > 0)
                {
                    // All 16 bytes are run through the cipher, but only the first kym go to the
                    // HMAC and the output.
                    u.s(kyl);
                    h.TransformBlock(
                        kyl,
                        0,
                        kym,
                        kyl,
                        0);

                    U.Qi(kyl, 0, kym);
                }
                h.TransformFinalBlock(RHH.kzw, 0, 0);
                byte[] mac = Yx.jk(h);
                U.Qi(mac, 0, 10);
                // y counts the salt, verifier and trailer only; RHP adds the data bytes, which it
                // counts itself, to the entry size.
                y += 10;
                this.L = true;
            }
            catch (Exception error)
            {
                throw new IOException(RBi.U(error));
            }
        }

        /// <summary>
        /// Finishing twice is an error here, whereas B() finishes only when needed and never throws
        /// on a second call.
        /// </summary>
        public void PO()
        {
            if (!this.L)
            {
                Finish();
            }
            else
            {
                throw new IOException("Zip AES output was already finished.");
            }
        }

        // Pass through Flush as though underlying stream
        public void PE()
        {
            this.U.PE();
        }

        /// <summary>
        /// Restore points are not possible through the encryption layer; callers have to mark
        /// positions on the stream underneath.
        /// </summary>
        public void by(string name)
        {
            throw new IOException("Not supported.");
        }

        public bool br(string name)
        {
            throw new IOException("Not supported.");
        }

        public void PQ()
        {
            throw new IOException("Not supported.");
        }

        /// <summary>
        /// Always false: this stream never asks for a trailing data descriptor on its own account.
        /// </summary>
        public bool Pk()
        {
            return false;
        }
    }
}
