namespace talvoria {
    using System;
    using System.Net.Sockets;

    internal class iTC : iVw, ICloneable, iPD {
        private iVV engine;
        private int skipCounter;

        protected internal bool cmr;

        protected internal string k;

        private byte[] data = RHH.kzw;

        /// <summary>
        /// Every engine callback is tagged with connectionId so the engine can tell connections
        /// apart.
        /// </summary>
        internal iTC(iVV tlsEngine, Socket z, object userData, string connectionId) : base(((object)null), z, userData) {
            this.engine = tlsEngine;
            this.k = connectionId;
        }

        public void a(string name) {
            if (this.ded.yZ() != null) {
                this.ded.yZ().SW(name);
            }
        }

        public string I() {
            if (this.ded.yZ() != null) {
                return ((ifz)(object)(this.ded.yZ())).lI();
            }
            // Returns "*" when no host object is available.
            return "*";
        }

        public override void kd(bool value) {
            this.cmr = value;
        }

        public override bool tu() {
            return this.cmr;
        }

        public virtual void kS(RCD value) {
            this.hd(value);
        }

        public string o() {
            return this.k;
        }

        public byte[] v() {
            return this.data;
        }

        public void I(byte[] value) {
            this.data = value;
        }

        /// <summary>
        /// Stores a copy of the given range instead of the caller's array.
        /// </summary>
        public void X(byte[] value, int offset, int length) {
            this.I(RHz.D(value, offset, length));
        }

        public string L() {
            return this.AA();
        }

        /// <summary>
        /// With the condition from sK set, the next incoming message may be skipped once; otherwise
        /// nothing is skipped.
        /// </summary>
        public override void tx() {
            this.skipCounter = this.sK() ? 16 : 0;
        }

        public override void mj(int reason, string description) {
            this.engine.T(this.k, reason, description);
        }

        public override void ti() {
            this.engine.II(this.k);
        }

        public override void GW(byte[] buffer, bool ok) {
            // Drops a single message starting with bytes 20, 0, 0, 12 only while the skip is
            // armed; any message clears the skip, so at most one is ever dropped. At least 4 bytes
            // are needed in the buffer.
            if ((this.skipCounter > 0) && (buffer[0] == 20) && (buffer[1] == 0) && (buffer[2] == 0) && (buffer[3] == 12)) {
                this.skipCounter = 0;
                return;
            }
            this.skipCounter = 0;
            this.engine.h(this.k, buffer, ok);
        }

        public override void mZ(int alert, string description) {
            this.engine.g(this.k, alert, description);
        }

        public override void FG(int alert, string description) {
            this.engine.K(this.k, alert, description);
        }

        public override void t(byte[] identity, string algorithm, string random1, string random2, bool[] empty) {
            this.engine.M(this.k, identity, algorithm, random1, random2, empty);
        }

        public override void t(string sessionId) {
            this.engine.Y(this.k, sessionId);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void i(string hostname, byte[] identity, string algorithm, string random1, string random2, bool[] empty) {
            this.engine.M(this.k, identity, algorithm, random1, random2, empty);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void Wy(string hostname, string sessionId) {
            this.engine.Y(this.k, sessionId);
        }

        /// <summary>
        /// The hostname is not forwarded; events are keyed by connection id only.
        /// </summary>
        public void P(string hostname, string cipher, string compression, int[] keyExchange, string[] hostnameMatches, string[] extensions, string[] moreInfo) {
            this.engine.c(this.k, cipher, compression, keyExchange, hostnameMatches, extensions, moreInfo);
        }

        /// <summary>
        /// Cloning a connection always throws error 702.
        /// </summary>
        public virtual object Clone() {
            throw new RBi(702, "Clone is not supported by Connection.");
        }
    }
}
