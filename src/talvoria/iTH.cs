namespace talvoria {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal sealed class iTH {
        public int h;

        public RSAParameters cmo;

        public DSAParameters W;

        public YY t = new YY();

        public YY cmp = new YY();

        public Hashtable n = new Hashtable();

        public iTH() {
            this.sQ();
        }

        /// <summary>
        /// Reports whether private material is present for the current type h: 1 is RSA, 2 is DSA,
        /// 3 is EC and 4 is EdDSA.
        /// </summary>
        public bool s() {
            switch (this.h) {
                case 1:
                    // RSA counts as private with either D or the full set P, Q, DP and DQ;
                    // InverseQ is not required.
                    return (cmo.Modulus != null) && (cmo.Modulus.Length != 0) && (((cmo.D != null) && (cmo.D.Length != 0)) || ((cmo.P != null) && (cmo.P.Length != 0) && (cmo.Q != null) && (cmo.Q.Length != 0) && (cmo.DP != null) && (cmo.DP.Length != 0) && (cmo.DQ != null) && (cmo.DQ.Length != 0)));
                case 2:
                    // DSA needs the domain values P, Q and G plus the private value X; Y can be
                    // derived.
                    return (W.P != null) && (W.P.Length != 0) && (W.Q != null) && (W.Q.Length != 0) && (W.G != null) && (W.G.Length != 0) && (W.X != null) && (W.X.Length != 0);
                case 3:
                    return (this.t.bnw != null) && (this.t.bnw.Length != 0);
                case 4:
                    return (this.cmp.bnz != null) && (this.cmp.bnz.Length != 0);
                default:
                    return false;
            }
        }

        public bool e() {
            return this.h == 1;
        }

        public bool f() {
            return this.h == 2;
        }

        public bool w() {
            return this.h == 3;
        }

        public bool I() {
            return this.h == 4;
        }

        /// <summary>
        /// Public RSA export copies only exponent and modulus.
        /// </summary>
        public RSAParameters p() {
            if (this.h == 1) {
                RSAParameters result = default(RSAParameters);
                result.Exponent = this.cmo.Exponent;
                result.Modulus = this.cmo.Modulus;
                return result;
            }
            throw new RBi(288, "Cannot export RSA parameters from a non-RSA key store.");
        }

        public RSAParameters K() {
            if (this.h == 1) {
                if (this.s()) {
                    RSAParameters result = default(RSAParameters);
                    result.Exponent = this.cmo.Exponent;
                    result.Modulus = this.cmo.Modulus;
                    result.P = this.cmo.P;
                    result.Q = this.cmo.Q;
                    result.DP = this.cmo.DP;
                    result.DQ = this.cmo.DQ;
                    result.InverseQ = this.cmo.InverseQ;
                    result.D = this.cmo.D;
                    // Fills in any missing DP, DQ or InverseQ, but only when D, exponent, P and Q
                    // are all present.
                    result = this.CompleteRsaParameters(result);
                    return result;
                }
                throw new RBi(288, "Cannot export RSA private parameters.");
            }
            throw new RBi(288, "Cannot export RSA parameters from a non-RSA key store.");
        }

        /// <summary>
        /// Public DSA export may derive Y from X and store it back in W, so this getter can change
        /// state.
        /// </summary>
        public DSAParameters Y() {
            if (this.h == 2) {
                DSAParameters result = default(DSAParameters);
                result.P = this.W.P;
                result.Q = this.W.Q;
                result.G = this.W.G;
                if (this.W.Y == null) {
                    if (this.W.X != null) {
                        this.W = this.CompleteDsaParameters(this.W);
                    } else {
                        throw new RBi(280, "DSA key data contained no public or private values.");
                    }
                }
                result.Y = this.W.Y;
                return result;
            }
            throw new RBi(288, "Cannot export DSA parameters from a non-DSA key store.");
        }

        public DSAParameters o() {
            if (this.h == 2) {
                if (this.s()) {
                    DSAParameters result = default(DSAParameters);
                    // Y is derived and stored if missing before the copy.
                    this.W = this.CompleteDsaParameters(this.W);
                    result.P = this.W.P;
                    result.Q = this.W.Q;
                    result.G = this.W.G;
                    result.Y = this.W.Y;
                    result.X = this.W.X;
                    return result;
                }
                throw new RBi(288, "Cannot export DSA private parameters.");
            }
            throw new RBi(288, "Cannot export DSA parameters from a non-DSA key store.");
        }

        public YY J() {
            if (this.h == 3) {
                YY result = new YY();
                result.vt = this.t.vt;
                result.l = this.t.l;
                result.bnx = this.t.bnx;
                result.bny = this.t.bny;
                return result;
            }
            throw new RBi(288, "Cannot export ECDSA parameters from a non-ECDSA key store.");
        }

        public YY z() {
            if (this.h == 3) {
                if (this.s()) {
                    YY result = new YY();
                    result.vt = this.t.vt;
                    result.l = this.t.l;
                    result.bnx = this.t.bnx;
                    result.bny = this.t.bny;
                    result.bnw = this.t.bnw;
                    return result;
                }
                throw new RBi(288, "Cannot export ECDSA private parameters.");
            }
            throw new RBi(288, "Cannot export ECDSA parameters from a non-ECDSA key store.");
        }

        /// <summary>
        /// EdDSA export uses the YY's own checks p and e rather than s.
        /// </summary>
        public YY sG() {
            if (this.h == 4) {
                if (this.cmp.p()) {
                    YY result = new YY();
                    result.vt = this.cmp.vt;
                    result.l = this.cmp.l;
                    result.H = this.cmp.H;
                    return result;
                }
                throw new RBi(288, "Cannot export EdDSA public parameters.");
            }
            throw new RBi(288, "Cannot export EdDSA parameters from a non-EdDSA key store.");
        }

        public YY ss() {
            if (this.h == 4) {
                if (this.cmp.e()) {
                    YY result = new YY();
                    result.vt = this.cmp.vt;
                    result.l = this.cmp.l;
                    result.H = this.cmp.H;
                    result.bnz = this.cmp.bnz;
                    return result;
                }
                throw new RBi(288, "Cannot export EdDSA private parameters.");
            }
            throw new RBi(288, "Cannot export EdDSA parameters from a non-EdDSA key store.");
        }

        /// <summary>
        /// RSA and DSA sizes round the byte length to a multiple of 8, for example a 257-byte
        /// modulus gives (257+4)/8*8 = 256, so a leading sign byte is absorbed.
        /// </summary>
        public int se() {
            if (this.e()) {
                return ((((this.cmo.Modulus.Length + 4)) / 8) * 8);
            }
            if (this.f()) {
                return ((((this.W.P.Length + 4)) / 8) * 8);
            }
            if (this.w()) {
                return this.t.D();
            }
            if (this.I()) {
                return this.cmp.D();
            }
            return 0;
        }

        /// <summary>
        /// Clears all key material and the shared name table; the constructor relies on this to
        /// start empty.
        /// </summary>
        public void sQ() {
            this.h = 0;
            this.cmo = default(RSAParameters);
            this.W = default(DSAParameters);
            this.t = new YY();
            this.cmp = new YY();
            // The table is cleared in place, so other holders of this same Hashtable are cleared
            // too.
            this.n.Clear();
        }

        private RSAParameters CompleteRsaParameters(RSAParameters keyParameters) {
            if (keyParameters.Modulus == null) {
                string message = "RSA key data contained no modulus.";
                throw new RBi(280, message);
            }
            if ((keyParameters.Exponent == null) && (keyParameters.D == null)) {
                string message = "RSA key data contained no public or private values.";
                throw new RBi(280, message);
            }
            try {
                // Derivation needs D, exponent, P and Q; otherwise the values are returned
                // unchanged.
                if ((keyParameters.D != null) && ((keyParameters.Exponent != null) && ((keyParameters.P != null) && (keyParameters.Q != null)))) {
                    isV d = new isV(1, keyParameters.D);
                    isV p = new isV(1, keyParameters.P);
                    isV q = new isV(1, keyParameters.Q);
                    if (keyParameters.DP == null) {
                        keyParameters.DP = d.D(p.K(isV.byo)).Ah();
                    }
                    if (keyParameters.DQ == null) {
                        keyParameters.DQ = d.D(q.K(isV.byo)).Ah();
                    }
                    if (keyParameters.InverseQ == null) {
                        // InverseQ is q^-1 mod p, as RSAParameters expects.
                        keyParameters.InverseQ = q.L(p).Ah();
                    }
                }
                return keyParameters;
            }
            catch (Exception) {
                string message = "Could not validate RSA key data.";
                throw new RBi(280, message);
            }
        }

        /// <summary>
        /// The domain checks read this.W and not the argument; callers always pass this.W.
        /// </summary>
        private DSAParameters CompleteDsaParameters(DSAParameters keyParameters) {
            if (this.W.P == null || this.W.Q == null || keyParameters.G == null) {
                string message = "DSA key data is missing one or more parameters.";
                throw new RBi(280, message);
            }
            if ((keyParameters.Y == null) && (keyParameters.X == null)) {
                string message = "DSA key data contained no public or private values.";
                throw new RBi(280, message);
            }
            if (keyParameters.Y == null) {
                isV g = new isV(1, keyParameters.G);
                isV p = new isV(1, keyParameters.P);
                isV x = new isV(1, keyParameters.X);
                // Y = G^X mod P.
                keyParameters.Y = g.R(x, p).Ah();
            }
            return keyParameters;
        }

        /// <summary>
        /// Returns an empty string when no key name has been set.
        /// </summary>
        public string sf() {
            if (!(this.n.ContainsKey("__KEY_NAME__"))) {
                return "";
            }
            return (string)RBR.K(this.n, "__KEY_NAME__");
        }

        public void v(string keyName) {
            RBR.D(this.n, "__KEY_NAME__", keyName);
        }
    }
}
