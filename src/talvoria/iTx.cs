/*
 * Parses a DER-encoded certificate revocation list in U: the first root element holds the signed
 * fields, which are read in order, with optional fields detected by their tag, and the third root
 * element supplies cmh. Revoked serial numbers go into v and their revocation times into u, at
 * matching indexes.
 */
namespace talvoria {
    internal sealed class iTx {
        public RCi v = new RCi();

        public RCi u = new RCi();

        public int cme;

        public string cmf;

        public string m;

        public string T;

        public string l;

        public byte[] cmg;

        public byte[] cmh;

        public void U(byte[] sequenceBytes) {
            iGe root = new iGe(sequenceBytes);
            root.JE();
            iGe ks = root.Si(0);
            this.cmg = ks.X();
            int pos = 0;
            // Tag 2 is INTEGER: the optional version is read only when present; otherwise the
            // signature algorithm sits at index 0.
            if (ks.Si(pos).T() == 2) {
                this.cme = ks.Si(pos++).L(0);
            }
            iUs signatureAlgorithm = new iUs();
            signatureAlgorithm.Gl(ks.Si(pos++).X(), 0);
            this.cmf = signatureAlgorithm.X.L;
            iOB algBytes = new iOB();
            algBytes.T(ks.Si(pos++).X());
            this.m = iTi.IA(iTi.c(algBytes));
            iGx thisUpdate = new iGx();
            thisUpdate.T(ks.Si(pos++).X());
            this.T = thisUpdate.e();
            // Tag 23 (UTCTime) or 24 (GeneralizedTime) after thisUpdate means the optional
            // nextUpdate is present.
            if (ks.Si(pos).T() == 23 || ks.Si(pos).T() == 24) {
                iGx nextUpdate = new iGx();
                nextUpdate.T(ks.Si(pos++).X());
                this.l = nextUpdate.e();
            }
            // Tag 48 (SEQUENCE) marks the revoked list; each entry is a serial number, a
            // revocation time and optional extensions.
            if (ks.Si(pos).T() == 48) {
                iGe certs = ks.Si(pos++);
                for (int i = 0; i < certs.Ja(); ++i) {
                    iGe entry = certs.Si(i);
                    byte[] serialNumber = entry.Si(0).R(0);
                    this.v.Add(serialNumber);
                    iGx revocationTime = new iGx(RHz.HB(((byte[])entry.Si(1).R(0))));
                    string oid = revocationTime.e();
                    this.u.Add(((string)oid));
                    if (entry.Ja() > 2) {
                        entry.Si(2).R(0);
                    }
                }
            }
            // Tag 160 is the context-specific [0] extensions field, which is stepped over when
            // present.
            if (ks.Si(pos).T() == 160) {
                ks.Si(pos++).R(0);
            }
            root.Si(1).R(0);
            this.cmh = root.Si(2).Jh();
        }
    }
}
