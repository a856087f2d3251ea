/*
 * Element with tag 5 and no content: encoding passes only the tag to encoder.SV, and decoding
 * throws 446 for any nonzero content length.
 */
using System;

namespace talvoria {
    internal sealed class iGG : iGs {
        public iGG() {
            cgg = 5;
        }
        public override void kF(iGe encoder) {
            encoder.SV(cgg);
        }
        protected internal override int GC(byte[] data, int offset) {
            if (cgi != 0) {
                throw new RBi(446, "Error decoding: malformed NULL.");
            }
            return offset;
        }
    }
}
