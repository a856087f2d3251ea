namespace talvoria {
    using System;

    internal sealed class iTw : iTN {
        public isV f;

        public isV A;

        public isV G;

        public isV X;

        public isV c;

        public isV o;

        public isV I;

        public isV cmk;

        public iTw() {
            this.u = 1;
        }

        /// <summary>
        /// Needs the modulus f and at least one of public exponent A or private exponent G; every
        /// later failure becomes error 280.
        /// </summary>
        public void U(string password) {
            if (this.f == null) {
                string message = "RSA key data contained no modulus.";
                throw new RBi(280, message);
            }
            if ((this.A == null) && (this.G == null)) {
                string message = "RSA key data contained no public or private values.";
                throw new RBi(280, message);
            }
            try {
                iis factory = iTN.q("RSA", password);
                if (this.A != null) {
                    this.P = factory.Qb(new iim(this.f, this.A));
                }
                if (this.G != null) {
                    // The CRT form is built only when e, p and q are all present. Missing dP, dQ
                    // and qInv are derived: d mod (p-1), d mod (q-1), and q^-1 mod p.
                    if (((this.A != null) && (this.X != null)) && (this.c != null)) {
                        if (this.o == null) {
                            this.o = this.G.D(this.X.K(isV.byo));
                        }
                        if (this.I == null) {
                            this.I = this.G.D(this.c.K(isV.byo));
                        }
                        if (this.cmk == null) {
                            this.cmk = this.c.L(this.X);
                        }
                        this.D = factory.QH(new iiV(this.f, this.A, this.G, this.X, this.c, this.o, this.I, this.cmk));
                    } else {
                        // Without the primes, the private key is built from modulus and exponent
                        // only.
                        this.D = factory.QH(new iik(this.f, this.G));
                    }
                }
            }
            catch (Exception) {
                string message = "Could not validate RSA key data.";
                throw new RBi(280, message);
            }
        }

        /// <summary>
        /// The size is taken from the modulus and is 0 when no modulus is set.
        /// </summary>
        public override int tV() {
            if (this.f == null) {
                return 0;
            }
            return this.f.AW();
        }
    }
}
