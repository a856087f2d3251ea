namespace talvoria {
    internal sealed class iTQ : iiA, isC, isH, iiD {
        protected internal isV L;
        protected internal isV B;
        protected internal isV F;

        private iij parameters;

        private string curveName;

        /// <summary>
        /// x and y may be null when only the scalar is known; Fy calls Ah on them without a null
        /// check.
        /// </summary>
        public iTQ(isV d, isV x, isV y, iij parameters, string curveName) : base() {
            this.L = d;
            this.B = x;
            this.F = y;
            this.parameters = parameters;
            this.curveName = curveName;
        }

        public isV FZ() {
            return this.L;
        }

        public string Y() {
            return "IdEcPublicKey";
        }

        public string h() {
            return "";
        }

        /// <summary>
        /// The scalar and both coordinates are padded to the field size of the named curve.
        /// </summary>
        public byte[] Fy() {
            iDw privateKeyInfo = new iDw();
            privateKeyInfo.M = new YY();
            privateKeyInfo.M.f(this.curveName);
            privateKeyInfo.M.bnw = YY.I(this.L.Ah(), privateKeyInfo.M.D());
            privateKeyInfo.M.bnx = YY.I(this.B.Ah(), privateKeyInfo.M.D());
            privateKeyInfo.M.bny = YY.I(this.F.Ah(), privateKeyInfo.M.D());
            return privateKeyInfo.v();
        }

        public iij FH() {
            return this.parameters;
        }
    }
}
