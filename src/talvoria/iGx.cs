/*
 * Time element whose text L uses tag 23 for the 13-character form or tag 24 for the 15-character
 * form. Tag checking is off so either tag can be decoded, and tt keeps the tag actually read.
 */
using System;

namespace talvoria {
    internal sealed class iGx : iGs {
        internal string L = "";
        public iGx() {
            cgg = 23;
            this.s(false);
        }
        public iGx(string time) {
            cgg = 23;
            L = time;
            this.s(false);
        }
        public void o() {
            // A 13-character result from CurrentTime, which is a two-digit year plus Z, selects
            // tag 23; the four-digit-year form gets tag 24.
            L = CurrentTime();
            if (L.Length == 13) {
                cgg = 23;
                return;
            }
            cgg = 24;
        }
        private static string CurrentTime() {
            string shortForm = System.DateTime.UtcNow.ToString("yyMMddHHmmss", (System.IFormatProvider)System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
            string longForm = System.DateTime.UtcNow.ToString("yyyyMMddHHmmss", (System.IFormatProvider)System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
            if (System.DateTime.UtcNow.Year < 2050) {
                return shortForm;
            }
            return longForm;
        }
        public string e() {
            string full = "";
            if (cgg == 23 && L.Length == 13) {
                // Two-digit years 00 to 49 get the prefix 20, and 50 to 99 get 19.
                if (int.Parse(RHz.Nv(L, 0, 2)) < 50) {
                    full = "20" + L;
                } else {
                    full = "19" + L;
                }
            } else if (cgg == 24 && L.Length == 15) {
                full = L;
            } else {
                // Any other pairing of tag and length, such as tag 24 with 13 characters, cannot
                // be widened and throws.
                throw new RBi("Could not parse the ASN.1 Date.");
            }
            if (!full.EndsWith("Z", System.StringComparison.Ordinal)) {
                return full;
            }
            return RHz.Ic(full, new char[]{'Z'});
        }
        public override void kF(iGe encoder) {
            encoder.z(RHz.Hf(L), cgg);
        }
        protected internal override void tt() {
            L = RHz.HB(this.i);
            cgg = c;
        }
    }
}
