/*
 * Tag 6 element whose decoded content becomes the dotted string L. DecodeArcs reads base-128
 * subidentifiers and splits the first one into two arcs, and Format joins the arcs with dots.
 */
namespace talvoria {
    internal class iGk : iGs {
        internal string L;
        public iGk() {
            cgg = 6;
        }
        public override void kF(iGe encoder) {
            encoder.c(L, cgg);
        }
        protected internal override void tt() {
            L = Format(DecodeArcs());
        }
        private int[] DecodeArcs() {
            int arc;
            // Slot 0 is left free so the first subidentifier can later be split into two arcs.
            int count = 1;
            int[] buffer = new int[255];
            if (cgi == 0) {
                throw new RBi(446, "Error decoding.");
            }
            int position = 0;
            int remaining = cgi;
            int[] arcs;
            while (remaining > 0) {
                arc = 0;
                int octet;
                do {
                    octet = this.i[position++] & 255;
                    // The mask covers the top seven bits of arc; if any of them is set, shifting
                    // left by seven more would lose bits, so the value is rejected.
                    if ((arc & 4261412864L) != 0L) {
                        throw new RBi(446, "Error decoding: subidentifier too loong.");
                    }
                    arc = (arc << 7) + (octet & -129);
                    remaining--;
                } while ((octet & 128) != 0);
                if (count == 255) {
                    throw new RBi(446, "Error decoding: MaxObjID value (" + 255.ToString() + ") has been reached.");
                }
                buffer[count++] = arc;
            }
            arcs = new int[count];
            RBH.Y(buffer, 0, arcs, 0, count);
            // Worked example: content 2A 86 48 gives 42 and 840 (6*128+72); 42 splits into 1 and
            // 2, which gives 1.2.840.
            arc = arcs[1];
            arcs[0] = arc / 40;
            arcs[1] = arc % 40;
            return arcs;
        }
        private static string Format(int[] arcs) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int length = arcs.Length, index = 0; index < length; index++) {
                // Masking with the long value prints each arc as an unsigned 32-bit number.
                builder.Append(4294967295L & arcs[index]);
                if (index < length - 1) {
                    builder.Append('.');
                }
            }
            return builder.ToString();
        }
    }
}
