/*
 * Reads and writes an element with cgg 4 whose bytes either collect in base.i or, when a Sink was
 * given, are passed to Sink.Ex as they are read. GC takes one of three paths chosen by base.a and
 * base.d. The base.a path loops over chunks. The second path reads cgi bytes once all are present,
 * with its own chunk loop when bit 0x20 of base.c is set. The last path passes whatever bytes are
 * present to Sink and counts them in streamedLength until cgi is reached.
 */
namespace talvoria
{
    using aktb;
    using System;

    internal sealed class EncryptedContent : iGf
    {
        internal iwD Sink;
        /// <summary>
        /// Bytes already handed to Sink on the partial path, compared with cgi across calls; it
        /// starts at 0 and only that path adds to it.
        /// </summary>
        internal int streamedLength;

        public EncryptedContent()
        {
            base.cgg = 4;
        }

        public EncryptedContent(iwD sink)
        {
            base.cgg = 4;
            this.Sink = sink;
            this.streamedLength = 0;
        }

        public override void kF(iGe writer)
        {
            // With an empty base.i, Sn(false) is written into a fresh content and wrapped with cgg
            // | 0x20, which is 0x24 when cgg is 4; otherwise base.kF does the write.
            if (base.i.Length == 0)
            {
                iGe content = new iGe();
                content.Sn(false);
                content.Sd(base.cgg | 0x20);
                writer.Sp(content.Jo());
            }
            else
            {
                base.kF(writer);
            }
        }

        protected internal override int GC(byte[] data, int offset)
        {
            if (base.a)
            {
                // Each pass clears base.d, calls GF at offset, then sets base.a back to true
                // before testing the result.
                while (!base.k)
                {
                    base.d = false;
                    int chunkOffset = base.GF(data, offset);
                    base.a = true;
                    if (base.k)
                    {
                        break;
                    }
                    // If GF leaves base.d false, base.d is set back to true and the offset from
                    // before this chunk is returned, so that chunk starts again from the same
                    // place on a later call.
                    if (!base.d)
                    {
                        base.d = true;
                        return offset;
                    }
                    // A chunk is taken only when base.c is above 0 and chunkOffset + cgi is
                    // strictly below data.Length; otherwise the pre-chunk offset is returned.
                    // Example: chunkOffset 10, cgi 5 and 15 bytes gives 15 < 15, which fails, so
                    // the chunk waits.
                    if ((base.c > 0) && ((chunkOffset + base.cgi) < data.Length))
                    {
                        if (this.Sink != null)
                        {
                            this.Sink.Ex(data, chunkOffset, base.cgi);
                        }
                        else
                        {
                            // Without a Sink, base.i is rebuilt at old length + cgi: buffer (from
                            // RHz.B(base.i)) is copied first, then the chunk's cgi bytes after it.
                            byte[] buffer = RHz.B(base.i);
                            base.i = new byte[buffer.Length + base.cgi];
                            RBH.Y(buffer, 0, base.i, 0, buffer.Length);
                            RBH.Y(data, chunkOffset, base.i, buffer.Length, base.cgi);
                        }
                        // The next pass starts right after this chunk's cgi bytes.
                        offset = chunkOffset + base.cgi;
                    }
                    else
                    {
                        return offset;
                    }
                }
            }
            else if (base.d && ((offset + base.cgi) <= data.Length))
            {
                // This path needs all cgi bytes present, so offset + cgi <= data.Length. With bit
                // 0x20 of base.c set, the content is walked as chunks up to end; otherwise the
                // whole cgi bytes go to Sink or into base.i at once.
                if ((base.c & 0x20) == 0x20)
                {
                    // end is fixed from cgi before the loop, while each pass uses cgi as it stands
                    // after its own GF call as that chunk's length.
                    int end = offset + base.cgi;
                    while (!base.k && (offset < end))
                    {
                        base.d = false;
                        int chunkOffset = base.GF(data, offset);
                        // The loop stops on base.k, on a chunk starting past end, on GF leaving
                        // base.d false, on base.c <= 0, or on a chunk running past data.
                        if (base.k || (chunkOffset > end))
                        {
                            break;
                        }
                        if (!base.d)
                        {
                            base.d = true;
                            break;
                        }
                        if ((base.c <= 0) || ((chunkOffset + base.cgi) > data.Length))
                        {
                            break;
                        }
                        if (this.Sink != null)
                        {
                            this.Sink.Ex(data, chunkOffset, base.cgi);
                        }
                        else
                        {
                            byte[] buffer = RHz.B(base.i);
                            base.i = new byte[buffer.Length + base.cgi];
                            RBH.Y(buffer, 0, base.i, 0, buffer.Length);
                            RBH.Y(data, chunkOffset, base.i, buffer.Length, base.cgi);
                        }
                        offset = chunkOffset + base.cgi;
                    }
                    // However the loop ended, base.k is set and end is returned, skipping base.GW.
                    base.k = true;
                    return end;
                }
                else if (this.Sink != null)
                {
                    this.Sink.Ex(data, offset, base.cgi);
                }
                else
                {
                    // Without a Sink, base.i takes the cgi bytes at offset from RHz.D.
                    base.i = RHz.D(data, offset, base.cgi);
                }
                offset += base.cgi;
            }
            else if (!base.d || (this.Sink == null))
            {
                // Reached when the bytes are not all present: it returns unchanged if base.d is
                // false, or if there is no Sink to stream into.
                return offset;
            }
            else
            {
                // Sends the smaller of the bytes still owed (cgi - streamedLength) and the bytes
                // left. Example: cgi 100, streamedLength 60 and 25 bytes left sends 25, sets
                // streamedLength to 85, and returns before base.GW.
                int length = Math.Min(base.cgi - this.streamedLength, data.Length - offset);
                this.Sink.Ex(data, offset, length);
                offset += length;
                this.streamedLength += length;
                // base.GW runs only once streamedLength reaches cgi.
                if (this.streamedLength < base.cgi)
                {
                    return offset;
                }
            }
            offset = base.GW(data, offset);
            return offset;
        }
    }
}
