namespace talvoria {
    using System.Security.Cryptography;

    internal sealed class iTV {
        public iUm Q;
        public iTH h;

        /// <summary>
        /// Wraps an already parsed certificate and fills h from its key data, so h is ready as soon
        /// as construction finishes.
        /// </summary>
        public iTV(iUm content) {
            this.Q = content;
            this.h = new iTH();
            iTi.Is(this.h, this.Q.v.f.E);
        }

        /// <summary>
        /// Parses the encoded bytes first; a malformed input throws here before h is filled.
        /// </summary>
        public iTV(byte[] content) {
            this.Q = new iUm();
            this.h = new iTH();
            this.Q.T(content);
            iTi.Is(this.h, this.Q.v.f.E);
        }

        /// <summary>
        /// Returns an empty array instead of null when no certificate is held.
        /// </summary>
        public byte[] I() {
            if (this.Q != null) {
                return this.Q.h();
            }
            return RHH.kzw;
        }
    }
}
