/*
 * Stores one block of compressed bytes together with an algorithm code (default 1) and a level
 * (default 4), and converts between plain and compressed form. For whole buffers, e compresses
 * into compressedData and p decompresses it into a caller's RBx, with the stream type chosen by
 * f(). For streaming, QF and Qt each build a reader or writer once and reuse it. They pass data
 * through the base buffer jha and the count N, using Rfj to pull raw bytes from the packet with
 * owner.a and RfQ to push them back with owner.I, both in 131072-byte chunks. QW must follow the
 * last Qt to flush the writer.
 */
namespace talvoria
{
using System;

    internal sealed class RfA : RNm
    {
        private byte compressionAlgorithm;

        private int compressionLevel;

        /// <summary>
        /// Decompressing reader over an Rfj, built by the first QF and reused by later calls;
        /// algorithm 0 stores the bare Rfj here.
        /// </summary>
        internal RCD I;

        /// <summary>
        /// Compressing writer over an RfQ, built by the first Qt with the level current at that
        /// moment; later T calls do not change it.
        /// </summary>
        internal RCD b;

        private RBx compressedData = new RBx();

        #region Constructors and Destructors

        public RfA()
        {
            // Passes 8 to the base before the field defaults are set.
            base.U(8);
            compressionAlgorithm = 1;
            compressionLevel = 4;
            I = null;
            b = null;
        }

        #endregion Constructors and Destructors

        #region Public Methods and Operators

        public byte f()
        {
            // Calls the base D() first, so the returned code reflects whatever D() does before the
            // field is read; X and c also follow this order.
            D();
            return compressionAlgorithm;
        }

        public void U(byte algorithm)
        {
            // n() runs only on a real change, so setting the current code again has no side
            // effect.
            if (compressionAlgorithm != algorithm)
            {
                compressionAlgorithm = algorithm;
                n();
            }
        }

        public byte[] X()
        {
            D();
            return compressedData.X();
        }

        public int c()
        {
            D();
            return compressedData.n();
        }

        public void v(byte[] data, int length)
        {
            // Replaces the stored bytes with the first length bytes of data, then calls n(); e
            // uses this for both compressed and raw results.
            compressedData.K(data, length);
            n();
        }

        public int o()
        {
            return compressionLevel;
        }

        public void T(int level)
        {
            // Unlike U and v, this does not call n(); the level is only read when a compressor is
            // created in e or Qt.
            compressionLevel = level;
        }

        #endregion Public Methods and Operators

        #region Methods

        public override int QC()
        {
            return 1;
        }

        public void p(RBx output)
        {
            // The reader starts as an RCj over the stored bytes; a code outside 1 to 3 leaves it
            // unwrapped, so the bytes reach output unchanged.
            RCD input = new RCj(X());
            try
            {
                switch (f())
                {
                    case 1:
                        input = new RAU(input);
                        break;

                    case 2:
                        input = new RHA(input);
                        break;

                    case 3:
                        // Algorithm 3 gets an RAD with a fresh RAw and the fixed arguments 4096, 0
                        // and false, matching the reader QF builds.
                        input = new RAD(input, new RAw(), 4096, 0, false);
                        break;
                }
                int count = 0;
                byte[] buffer = new byte[65536];
                // EF returns 0 or -1 at the end, and either stops the loop because of the > 0
                // test; each chunk of up to 65536 bytes goes to output.J with its real count.
                while ((count = input.EF(buffer, 0, buffer.Length)) > 0)
                {
                    output.J(buffer, count);
                }
            }
            catch (System.IO.IOException ex)
            {
                // IO failures are wrapped in RBi with code 132 and the original exception kept as
                // the cause.
                throw new RBi(ex, 132, "Decompress data failed.");
            }
        }

        public void e(byte[] data, int length)
        {
            if (data == null || length <= 0)
            {
                // Null or empty input returns without touching compressedData or calling n().
                return;
            }
            // The compressor writes into this RCQ sink; its bytes are only collected after tG() at
            // the end.
            RCQ sink = new RCQ();
            RCD compressor = null;
            try
            {
                switch (f())
                {
                    case 1:
                        compressor = new RlH(sink);
                        ((RlH) compressor).D(compressionLevel);
                        break;

                    case 2:
                        compressor = new RHj(sink);
                        ((RHj) compressor).D(compressionLevel);
                        break;

                    case 3:
                        compressor = new RDR(sink, compressionLevel, null);
                        break;

                    default:
                        // Any other code, such as 0, stores the input as it is: for algorithm 0
                        // and length 10, v(data, 10) keeps those 10 bytes uncompressed.
                        v(data, length);
                        return;
                }
                compressor.EN(data, 0, length);
                // tG() must run before sink.X() so output still held by the compressor is included
                // in the result.
                compressor.tG();
                byte[] result = sink.X();
                v(result, result.Length);
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex, 133, "Decompress data failed.");
            }
        }

        protected internal override void QF()
        {
            try
            {
                int count;
                if (I == null)
                {
                    Rfj reader = new Rfj(this);
                    switch (f())
                    {
                        case 1:
                            I = new RAU(reader);
                            break;

                        case 2:
                            I = new RHA(reader);
                            break;

                        case 3:
                            I = new RAD(reader, new RAw(), 4096, 0, false);
                            break;

                        case 0:
                            I = reader;
                            break;

                        default:
                            // Only codes 0 to 3 are accepted for streaming, unlike p and e, which
                            // pass other codes through without change.
                            throw new RBi(132, "Unsupported compression algorithm.");
                    }
                }
                // The read position jhb and the count N are reset before every refill, so an
                // earlier chunk never remains visible.
                jhb = 0;
                this.N = 0;
                // Reads at most 131072 bytes into jha; Rfj returns -1 at the end, which leaves N
                // at 0 so callers see an empty chunk.
                count = I.EF(jha, 0, 131072);
                if (count > 0)
                {
                    this.N = count;
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex, 132, "Decompress data failed.");
            }
        }

        protected internal override void Qt()
        {
            try
            {
                if (b == null)
                {
                    RfQ writer = new RfQ(this);
                    switch (f())
                    {
                        case 1:
                            b = new RlH(writer);
                            ((RlH) b).D(compressionLevel);
                            break;

                        case 2:
                            b = new RHj(writer);
                            ((RHj) b).D(compressionLevel);
                            break;

                        case 3:
                            b = new RDR(writer, compressionLevel, null);
                            break;

                        case 0:
                            b = writer;
                            break;

                        default:
                            throw new RBi(133, "Unsupported compression algorithm.");
                    }
                }
                // Sends exactly the N bytes buffered in jha through the writer, then clears N so
                // the same bytes are not written twice.
                b.EN(jha, 0, this.N);
                this.N = 0;
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex, 133, "Decompress data failed.");
            }
        }

        protected internal override void QW()
        {
            try
            {
                // Relies on b having been built by an earlier Qt; tG() pushes the compressor's
                // remaining output through RfQ to the packet.
                b.tG();
            }
            catch (System.IO.IOException ex)
            {
                throw new RBi(ex, 133, "Decompress data failed.");
            }
        }

        protected internal override void xA(RBx output)
        {
            // The algorithm code is written first as a single byte, and QA reads it back in the
            // same order.
            RNT.f(output, compressionAlgorithm, 1);
            if (!U())
            {
                // When U() is false, the stored bytes are written directly, and an empty buffer is
                // rejected with code 131 instead of writing only the code byte.
                if (compressedData.n() <= 0)
                {
                    throw new RBi(131, RwY.It(131));
                }
                output.J(compressedData.X(), compressedData.n());
            }
        }

        protected internal override void QA()
        {
            // Reads one byte as the algorithm code, then clears compressedData so that D fills it
            // from scratch with -1 as its second argument.
            compressionAlgorithm = (byte) p(1);
            compressedData.w();
            D(compressedData, -1);
        }

        public override String ToString()
        {
            // The base call runs first, so the text below is appended to jgs after the base class
            // output.
            base.ToString();
            jgs.f("\r\n\tCompression Algorithm: ");
            jgs.f(RwY.wy(f()));
            jgs.f("\r\n\tCompressed Data: ");
            // If s() or U() holds, only a placeholder is shown, plus K() as a length when s() is
            // true; otherwise the stored bytes are formatted with RwY.NX.
            if (s() || U())
            {
                jgs.f("[Dynamic Data]");
                if (s())
                {
                    jgs.f(", len = ");
                    jgs.o(K());
                }
            }
            else
            {
                RwY.NX(X(), c(), jgs);
            }
            return jgs.f();
        }

        #endregion Methods
    }

    /// <summary>
    /// Output end given to the compressing writer in Qt: it collects single bytes in u and hands
    /// full or flushed chunks to the owning packet.
    /// </summary>
    internal sealed class RfQ : RCD
    {
        private RfA owner;

        /// <summary>
        /// Number of bytes currently waiting in u, from 0 to 131072.
        /// </summary>
        protected internal int jey;

        protected internal byte[] u = new byte[131072];

        internal RfQ(RfA packet)
        {
            this.owner = packet;
        }

        #region Public Methods and Operators

        public override void PC(int value)
        {
            // The flush happens before storing, so a full buffer is emptied and the new byte
            // becomes the first of the next chunk.
            if (jey >= 131072)
            {
                QN();
            }
            // Only the low 8 bits are kept: the value 300 is stored as 44.
            u[jey++] = (byte) (value & 255);
        }

        public override void PC(byte[] buffer)
        {
            EN(buffer, 0, buffer.Length);
        }

        public override void EN(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new System.NullReferenceException();
            }
            // Rejects a negative offset or count and any range that goes past the end of buffer;
            // offset + count < 0 catches int overflow.
            if ((offset < 0) || (offset > buffer.Length) || (count < 0) || (offset + count > buffer.Length) || (offset + count < 0))
            {
                throw new System.Exception();
            }
            if (count == 0)
            {
                return;
            }
            // Each byte goes through PC(int), so chunk boundaries fall every 131072 bytes no
            // matter how the calls are split.
            for (int index = 0; index < count; index++)
            {
                PC(buffer[offset + index]);
            }
        }

        public override void PC(String text)
        {
            PC(RHz.Hf(text));
        }

        public override void PC(long value)
        {
            // The long and char overloads narrow to int, and PC(int) then keeps only the low byte.
            PC((int) value);
        }

        public override void PC(char value)
        {
            PC((int) value);
        }

        /// <summary>
        /// AV and tG both push the partial chunk immediately, even when it is empty.
        /// </summary>
        public override void AV()
        {
            QN();
        }

        public override void tG()
        {
            QN();
        }

        #endregion Public Methods and Operators

        #region Methods

        protected internal void QN()
        {
            if (this.owner == null)
            {
                // Without an owner the bytes cannot be delivered, so RBi is thrown with code
                // RfY.D.
                throw new RBi(talvoria.RfY.D, RwY.It(talvoria.RfY.D));
            }
            // After the owner receives the jey bytes, the count is reset and u is reused for the
            // next chunk.
            this.owner.I(u, jey);
            jey = 0;
        }

        #endregion Methods
    }

    /// <summary>
    /// Input end given to the decompressing reader in QF: it refills its 131072-byte buffer L from
    /// the owning packet and serves bytes one at a time.
    /// </summary>
    internal sealed class Rfj : RCD
    {
        private RfA owner;

        /// <summary>
        /// t is the next read position in L and v is the number of valid bytes; t &gt;= v means the
        /// buffer is empty.
        /// </summary>
        protected internal int t;

        protected internal int v;

        protected internal byte[] L = new byte[131072];

        internal Rfj(RfA packet)
        {
            owner = packet;
        }

        #region Public Methods and Operators

        public override int tm()
        {
            int value = -1;
            if (t >= v)
            {
                B();
                // A refill that returns nothing leaves v at 0, and -1 is returned to signal the
                // end.
                if (v == 0)
                {
                    return value;
                }
            }
            // Masking with 255 returns bytes as 0 to 255, so a stored byte can never be confused
            // with the -1 end value.
            value = L[t++] & 255;
            return value;
        }

        public override int kP(byte[] buffer)
        {
            return EF(buffer, 0, buffer.Length);
        }

        public override int EF(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new System.NullReferenceException();
            }
            if ((offset < 0) || (count < 0) || (count > buffer.Length - offset))
            {
                throw new System.Exception();
            }
            if (count == 0)
            {
                return 0;
            }
            int value = tm();
            // The end is reported as -1 only when not even the first byte is available, so callers
            // loop while the result is > 0.
            if (value == -1)
            {
                return -1;
            }
            buffer[offset] = (byte) value;
            int read = 1;
            try
            {
                for (; read < count; read++)
                {
                    value = tm();
                    if (value == -1)
                    {
                        break;
                    }
                    buffer[offset + read] = (byte) value;
                }
            }
            catch (System.IO.IOException)
            {
            }
            return read;
        }

        #endregion Public Methods and Operators

        #region Methods

        protected internal void B()
        {
            if (owner == null)
            {
                throw new RBi(talvoria.RfY.u, RwY.It(talvoria.RfY.u));
            }
            t = 0;
            v = 0;
            // Asks the owner for up to 131072 bytes; a result of 0 or less keeps v at 0, which tm
            // treats as the end.
            int read = owner.a(L, 131072);
            if (read > 0)
            {
                v = read;
            }
        }

        #endregion Methods
    }
}
