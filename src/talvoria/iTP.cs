namespace talvoria {
    using System;

    internal sealed class iTP : iTN {
        public isV G;

        public isV s;

        public isV e;

        public isV Q;

        public isV f;

        public iTP() {
            this.u = 2;
        }

        /// <summary>
        /// Needs all three domain values s, e and Q, plus a public value f or a private value G.
        /// </summary>
        public void h(string password) {
            if ((this.s == null) || (this.e == null) || (this.Q == null)) {
                string message = "DSA key data is missing one or more parameters.";
                throw new RBi(280, message);
            }
            if ((this.f == null) && (this.G == null)) {
                string message = "DSA key data contained no public or private values.";
                throw new RBi(280, message);
            }
            if (this.f == null) {
                // A missing public value is derived from the private one, modPow with Q as base, G
                // as exponent and s as modulus, so f is non-null from here on.
                this.f = this.Q.R(this.G, this.s);
            }
            try {
                iis factory = iTN.q("DSA", password);
                if (this.f != null) {
                    this.P = factory.Qb(new iiO(this.f, this.s, this.e, this.Q));
                }
                if (this.G != null) {
                    this.D = factory.QH(new iie(this.G, this.s, this.e, this.Q));
                }
            }
            catch (Exception) {
                string message = "Could not validate DSA key data.";
                throw new RBi(280, message);
            }
        }

        public override int tV() {
            if (this.s == null) {
                return 0;
            }
            return this.s.AW();
        }
    }
}
