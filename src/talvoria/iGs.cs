/*
 * Base ASN.1 element that holds a tag cgg, raw content i and the state of an incremental BER
 * decode. Gl runs the decode: GF parses the identifier and length header, T can check the tag, GC
 * reads the content and GW finishes the element. Once k marks the element complete, tt lets a
 * subclass convert the content. When data runs out the decode stops, and a later Gl call with more
 * data resumes it, because d and k keep the progress. g encodes by handing a new iGe to kF.
 */
using System;

namespace talvoria {
    internal class iGs {
        public const int r = 222;
        /// <summary>
        /// Header size in bytes: the identifier, the first length byte and any extra length bytes.
        /// </summary>
        internal int cgh;
        /// <summary>
        /// Identifier byte as read by GF.
        /// </summary>
        internal int c;
        /// <summary>
        /// Content length in bytes; it is not set when the length is indefinite.
        /// </summary>
        internal int cgi;
        /// <summary>
        /// True for indefinite length, where the content ends at a 00 00 pair.
        /// </summary>
        internal bool a;
        /// <summary>
        /// Set once a complete header has been parsed.
        /// </summary>
        internal bool d;
        /// <summary>
        /// Set once the element is fully decoded; after that Gl returns at once.
        /// </summary>
        internal bool k;
        internal static int[] S;
        /// <summary>
        /// Tag used for encoding and for the check in T(); subclasses set their own, otherwise it
        /// is 5.
        /// </summary>
        internal int cgg = 5;
        internal byte[] i = new byte[0];
        /// <summary>
        /// When true, Gl compares the read identifier with cgg before it reads content.
        /// </summary>
        internal bool P = true;
        internal bool t = true;
        public void L(int tag) {
            cgg = tag;
        }
        public void s(bool check) {
            this.P = check;
        }
        public void B(bool value) {
            t = value;
        }
        public bool q() {
            return t;
        }
        public virtual void kF(iGe encoder) {
            encoder.z(this.i, cgg);
        }
        public void T(byte[] data) {
            // The whole element must be in this one buffer; a partial decode throws 447.
            this.Gl(data, 0);
            if (!this.k) {
                throw new RBi(447, "No more data.");
            }
        }
        public virtual int Gl(byte[] data, int offset) {
            if (this.k) {
                return offset;
            }
            if (!d) {
                offset = GF(data, offset);
                if (!d) {
                    return offset;
                }
                // A definite length of zero finishes the element with no content and without
                // calling tt.
                if (!a && cgi == 0) {
                    this.k = true;
                    return offset;
                }
                if (this.P) {
                    T();
                }
            }
            offset = this.GC(data, offset);
            if (this.k) {
                tt();
            }
            return offset;
        }
        protected internal virtual int GC(byte[] data, int offset) {
            if (a) {
                throw new RBi(702, "Not implemented.");
            }
            // When fewer than cgi bytes remain, offset comes back unchanged so the same content
            // can be read again once more data arrives.
            if (d && offset + cgi <= data.Length) {
                this.i = RHz.D(data, offset, cgi);
                offset += cgi;
                this.k = true;
            } else {
                return offset;
            }
            offset = GW(data, offset);
            return offset;
        }
        protected internal virtual void tt() {
        }
        public int GF(byte[] data, int offset) {
            if (data.Length - offset < 2) {
                return offset;
            }
            c = Gt(data, offset++);
            int headerLength = 1;
            // All five low bits set marks the multi-byte tag form, which is rejected with 305.
            if ((c & 31) == 31) {
                throw new RBi(305, "Unsupported version.");
            }
            int lengthByte = Gt(data, offset++);
            headerLength++;
            // An identifier and a length byte that are zero apart from bit 32 count as an end
            // marker and complete the element without setting d.
            this.k = (c & -33) == 0 && (lengthByte & -33) == 0;
            if (this.k) {
                return offset;
            }
            if ((lengthByte & 128) > 0) {
                lengthByte = (byte)(lengthByte & -129);
                a = lengthByte == 0;
                if (a) {
                    d = true;
                    return offset;
                }
                // More than four length bytes would not fit the int cgi.
                if (lengthByte > 4) {
                    throw new RBi(446, "Error decoding.");
                }
                cgi = 0;
                if (offset + lengthByte > data.Length) {
                    // Steps back over the identifier and the first length byte so the whole header
                    // is parsed again when more data is present.
                    return offset - 2;
                }
                // The length is big-endian: 82 01 F4 gives 500 and a 4-byte header.
                for (int index = 0; index < lengthByte; index++) {
                    cgi = cgi << 8 | Gt(data, offset++);
                    headerLength++;
                }
            } else {
                cgi = lengthByte;
            }
            d = true;
            cgh = headerLength;
            return offset;
        }
        protected internal int Gt(byte[] data, int offset) {
            return data[offset] & 255;
        }
        public byte[] v() {
            return g().u;
        }
        public iGU g() {
            iGe encoder = new iGe();
            kF(encoder);
            return encoder.Jo();
        }
        protected internal void T() {
            // Bit 32 is masked on both sides so primitive and constructed forms of a tag match,
            // e.g. tag 49 matches identifier 17.
            if ((c & -33) != (cgg & -33)) {
                throw new RBi(r, "ASN type mismatch. Expected: " + cgg.ToString() + " Found: " + c.ToString());
            }
        }
        public void e() {
            // Copies the read identifier into cgg so that encoding again uses the tag that was
            // decoded.
            cgg = c;
        }
        public int GW(byte[] data, int offset) {
            if (a) {
                // With fewer than two bytes left the end pair is not yet available, so k stays
                // false and decoding can resume later.
                if (offset + 1 >= data.Length) {
                    return offset;
                }
                if (Gt(data, offset) == 0 && Gt(data, offset + 1) == 0) {
                    offset += 2;
                } else {
                    throw new RBi(446, "Error decoding.");
                }
            }
            this.k = true;
            return offset;
        }
    }
}
