/*
 * Parses a PKCS7 blob whose content must be an iUP, collects its u entries into E, passes E to
 * iTi.cQ and keeps the blob in cmc; cmd wraps the first entry, or stays null when E.T() is zero.
 */
namespace talvoria {
    internal sealed class iTk {
        internal byte[] cmc = RHH.kzw;

        public RCi E = new RCi();

        public iTV cmd;

        public void T(byte[] blob) {
            iel pkcs7 = new iel();
            pkcs7.T(blob);
            if (!(pkcs7.r.M is iUP)) {
                throw new RBi(271, "Blob is not a correct PKCS7 structure.");
            }
            iUP content = (iUP)pkcs7.r.M;
            for (int k = 0; k < content.u.c(); k++) {
                this.E.Add(content.u.J(k));
            }
            iTi.cQ(this.E);
            this.cmc = blob;
            this.cmd = (this.E.T() == 0 ? null : new iTV(((iUm)this.E.s(0))));
        }
    }
}
