namespace talvoria {
    using System;

    internal sealed class iTl : iTN {
        public isV y;

        public isV x;

        public isV P;

        public int S = -1;

        public iTl() {
            this.u = 3;
        }

        /// <summary>
        /// S must be set to a curve code and the key needs both coordinates or the private scalar;
        /// every later failure becomes error 280.
        /// </summary>
        public void a(string password) {
            if (this.S == -1) {
                string message = "EC key data contained no EC parameter.";
                throw new RBi(280, message);
            }
            if ((this.y == null) || (this.x == null)) {
                if (this.P == null) {
                    string message = "EC key data contained no public or private values.";
                    throw new RBi(280, message);
                }
            }
            try {
                string curveName = YY.n(this.S);
                iij curve = iTl.I(this.S);
                if ((this.y != null) && (this.x != null)) {
                    // A public key is created only when both coordinates are present; a key with
                    // only one coordinate gets just the private half.
                    base.P = new iTA(this.y, this.x, curve, curveName);
                }
                if (this.P != null) {
                    // The private key also carries y and x, which may be null when only the scalar
                    // is known.
                    base.D = new iTQ(this.P, this.y, this.x, curve, curveName);
                }
            }
            catch (Exception) {
                string message = "Could not validate EC key data.";
                throw new RBi(280, message);
            }
        }

        /// <summary>
        /// Size comes from the private scalar when present, otherwise from the first coordinate,
        /// and is 0 with neither.
        /// </summary>
        public override int tV() {
            if (this.P != null) {
                return this.P.AW();
            }
            if (this.y != null) {
                return this.y.AW();
            }
            return 0;
        }

        /// <summary>
        /// Same as g, but an unsupported curve is rethrown as error 280.
        /// </summary>
        public static iij I(int curve) {
            try {
                return iTl.g(curve);
            }
            catch (YV ex) {
                throw new RBi(280, ex.Message);
            }
        }

        /// <summary>
        /// Maps this class's curve codes to domain table ids: 0, 1, 2 and 7 stay the same, 8
        /// becomes 10, 9 becomes 12, and 10 becomes 14. D applies the reverse mapping.
        /// </summary>
        public static iij g(int curve) {
            int curveId;
            if (curve == 0) {
                curveId = 0;
            }
            else if (curve == 1) {
                curveId = 1;
            }
            else if (curve == 2) {
                curveId = 2;
            }
            else if (curve == 10) {
                curveId = 14;
            }
            else if (curve == 9) {
                curveId = 12;
            }
            else if (curve == 8) {
                curveId = 10;
            }
            else if (curve == 7) {
                curveId = 7;
            }
            else {
                // Unknown codes map to -1, which is expected to give no domain and therefore the
                // unsupported curve error.
                curveId = -1;
            }
            HU domain = HU.J(curveId);
            if (domain == null) {
                throw new YV("Error decoding key: Unsupported EC curve.");
            }
            iij parameters = new iij(new iiB(new iiz(new isV(1, domain.i)), new isV(1, domain.bqh), new isV(1, domain.G), null), new iiQ(new isV(1, domain.bqi), new isV(1, domain.m)), new isV(1, domain.k), domain.W);
            return parameters;
        }

        /// <summary>
        /// Only the three NIST names map to codes; every other name, including the secp*k1 curves,
        /// returns -1.
        /// </summary>
        public static int s(string name) {
            if (name == null) {
                return -1;
            }
            if (RHz.It(name, "nistp256")) {
                return 0;
            }
            if (RHz.It(name, "nistp384")) {
                return 1;
            }
            if (RHz.It(name, "nistp521")) {
                return 2;
            }
            return -1;
        }

        /// <summary>
        /// Returns null for -1 and for any code not listed.
        /// </summary>
        public static string X(int algorithm) {
            string result = null;
            if (algorithm == -1) {
                return result;
            }
            if (algorithm == 0) {
                return "nistp256";
            }
            else if (algorithm == 1) {
                return "nistp384";
            }
            else if (algorithm == 2) {
                return "nistp521";
            }
            else if (algorithm == 7) {
                return "secp160k1";
            }
            else if (algorithm == 8) {
                return "secp192k1";
            }
            else if (algorithm == 9) {
                return "secp224k1";
            }
            else if (algorithm == 10) {
                return "secp256k1";
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the domain from the curve parameters and looks its table id up, so it depends
        /// on the values and not on a name.
        /// </summary>
        public static int D(iij curve) {
            if (curve == null) {
                return -1;
            }
            HU ecc = new HU(iTl.T(((iiz)(object)curve.I().T()).p()), iTl.T(curve.I().h()), iTl.T(curve.I().n()), iTl.T(curve.g().K()), iTl.T(curve.g().s()), iTl.T(curve.p()), curve.I().g());
            int curveId = ecc.s();
            switch (curveId) {
                case 0: {
                    return 0;
                }
                case 1: {
                    return 1;
                }
                case 2: {
                    return 2;
                }
                case 14: {
                    return 10;
                }
                case 12: {
                    return 9;
                }
                case 10: {
                    return 8;
                }
                case 7: {
                    return 7;
                }
                default: {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Null-tolerant conversion to bytes; a null value gives null.
        /// </summary>
        protected internal static byte[] T(isV value) {
            if (value == null) {
                return null;
            }
            return value.Ah();
        }
    }
}
