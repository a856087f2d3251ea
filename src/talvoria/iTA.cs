namespace talvoria {
    using System;

    internal sealed class iTA : iil, isB, isH, iiD {
        private iiQ point;
        private iij parameters;
        private string curveName;

        /// <summary>
        /// The parameter order is (x, y), while iTl.a passes its fields as (y, x).
        /// </summary>
        public iTA(isV x, isV y, iij parameters, string curveName) : base() {
            this.point = new iiQ(x, y);
            this.parameters = parameters;
            this.curveName = curveName;
        }

        public iiQ Fj() {
            return this.point;
        }

        public string s() {
            return "IdEcPublicKey";
        }

        public string R() {
            return "";
        }

        /// <summary>
        /// Encodes the point uncompressed, with each coordinate padded to the curve's field size
        /// through YY.I.
        /// </summary>
        public byte[] Fy() {
            YY y = new YY();
            y.f(this.curveName);
            y.bnx = YY.I(this.point.K().Ah(), y.D());
            y.bny = YY.I(this.point.s().Ah(), y.D());
            byte[] publicKeyValue = y.g(false);
            iej publicKeyInfo = new iej();
            publicKeyInfo.l = this.curveName;
            publicKeyInfo.K = publicKeyValue;
            return publicKeyInfo.v();
        }

        public iij FH() {
            return this.parameters;
        }

        /// <summary>
        /// Two keys are equal when both coordinates and the curve name match; the parameters object
        /// is not compared.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is iTA)) {
                return false;
            }
            iTA xkey = (iTA)obj;
            if (!this.point.K().Equals(xkey.point.K()) || !this.point.s().Equals(xkey.point.s())) {
                return false;
            }
            return this.curveName.Equals(xkey.curveName);
        }

        /// <summary>
        /// The hash stays reference-based, so equal keys may hash differently.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
