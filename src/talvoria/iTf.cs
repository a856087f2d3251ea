namespace talvoria {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal sealed class iTf {
        public const string P = "PKCS11_DLL_PATH";

        public const string I = "PKCS11_SLOT_ID";

        public const string w = "PKCS11_SLOT_DESC";

        public const string c = "PKCS11_MANUFACTURER_ID";

        public const string x = "PKCS11_HARDWARE_VERSION";

        public const string u = "PKCS11_FIRMWARE_VERSION";

        public const string J = "PKCS11_TOKEN_LABEL";

        public const string g = "PKCS11_TOKEN_MANUFACTURER_ID";

        public const string y = "PKCS11_TOKEN_MODEL";

        public const string A = "PKCS11_SERIAL_NUMBER";

        public const string cmi = "PKCS11_PUBLIC_KEY_PEM";

        public const string F = "PKCS11_KEY_ID";

        public const string Q = "PKCS11_CERT_NAME";

        public const string M = "PKCS11_PRIVATE_KEY_HANDLE";

        public const string t = "PKCS11_PUBLIC_KEY_HANDLE";

        public Hashtable E = new Hashtable();

        public iTV N;

        public iTH cmj;

        /// <summary>
        /// Reads a descriptor made of the library path on the first line, followed by a "SECURITY
        /// KEY" armored DER sequence of exactly 14 fields.
        /// </summary>
        public void v(string uri, string pwd) {
            try {
                // Line endings are normalised first so CRLF and bare CR inputs split at the same
                // place as LF inputs.
                uri = uri.Replace("\r\n", "\n").Replace("\r", "\n");
                int lineEnd = uri.IndexOf("\n", System.StringComparison.Ordinal);
                if (lineEnd < 0) {
                    throw new RBi(202, "Invalid PKCS#11 certificate store: PKCS#11 Cryptoki library missed.");
                }
                string libPath = RHz.Nv(uri, 0, lineEnd);
                iGe root = new iGe(iTi.wA(RHz.Nv(uri, lineEnd + 1, uri.Length), "SECURITY KEY"));
                root.JE();
                // The field order below is fixed, and s writes it back in the same order, so both
                // methods must change together.
                if (root.Ja() != 14) {
                    throw new RBi(202, "Invalid PKCS#11 certificate store");
                }
                RBR.D(this.E, iTf.P, ((object)libPath));
                RBR.D(this.E, iTf.I, ((object)root.Si(0).R()));
                RBR.D(this.E, iTf.w, root.Si(1).JJ());
                RBR.D(this.E, iTf.c, root.Si(2).JJ());
                RBR.D(this.E, iTf.x, root.Si(3).JJ());
                RBR.D(this.E, iTf.u, root.Si(4).JJ());
                RBR.D(this.E, iTf.J, root.Si(5).JJ());
                RBR.D(this.E, iTf.g, root.Si(6).JJ());
                RBR.D(this.E, iTf.y, root.Si(7).JJ());
                RBR.D(this.E, iTf.A, root.Si(8).JJ());
                string pubKeyPem = RHz.HD(root.Si(9).JJ());
                RBR.D(this.E, iTf.cmi, ((object)pubKeyPem));
                RBR.D(this.E, iTf.F, root.Si(10).JJ());
                RBR.D(this.E, iTf.Q, ((object)RHz.HN(root.Si(11).JJ())));
                // Handles are stored as decimal text and come back as ulong; s writes them out
                // again through ToString.
                RBR.D(this.E, iTf.M, ((ulong)RHz.Hw(RHz.HD(root.Si(12).JJ()))));
                RBR.D(this.E, iTf.t, ((ulong)RHz.Hw(RHz.HD(root.Si(13).JJ()))));
                // A certificate PEM gives both the certificate and its key, while any other PEM is
                // loaded as a bare public key.
                if (pubKeyPem.StartsWith("-----BEGIN CERTIFICATE-----", System.StringComparison.Ordinal)) {
                    this.N = new iTV(RHz.IP(RHz.Ho(pubKeyPem), "CERTIFICATE"));
                    this.cmj = this.N.h;
                } else {
                    this.cmj = new iTH();
                    iTi.IR(this.cmj, pubKeyPem);
                }
                // The key store shares this Hashtable by reference, so later changes to E are seen
                // there too.
                this.cmj.n = this.E;
            } catch (Exception ex) {
                throw new RBi(202, "Failed to parse PKCS11 certificate: " + RBi.U(ex));
            }
        }

        /// <summary>
        /// Writes the descriptor back in the format that v reads. Each field must still hold the
        /// type v stored, or the casts throw.
        /// </summary>
        public string s(string pwd) {
            string libPath = (string)RBR.K(this.E, iTf.P);
            iGe root = new iGe();
            root.JG();
            root.SL(((int)RBR.K(this.E, iTf.I)));
            root.SJ(((byte[])RBR.K(this.E, iTf.w)));
            root.SJ(((byte[])RBR.K(this.E, iTf.c)));
            root.SJ(((byte[])RBR.K(this.E, iTf.x)));
            root.SJ(((byte[])RBR.K(this.E, iTf.u)));
            root.SJ(((byte[])RBR.K(this.E, iTf.J)));
            root.SJ(((byte[])RBR.K(this.E, iTf.g)));
            root.SJ(((byte[])RBR.K(this.E, iTf.y)));
            root.SJ(((byte[])RBR.K(this.E, iTf.A)));
            root.SJ(RHz.Hr(((string)RBR.K(this.E, iTf.cmi))));
            root.SJ(((byte[])RBR.K(this.E, iTf.F)));
            root.SJ(RHz.Hr(((string)RBR.K(this.E, iTf.Q))));
            root.SJ(RHz.Hr(((ulong)RBR.K(this.E, iTf.M)).ToString()));
            root.SJ(RHz.Hr(((ulong)RBR.K(this.E, iTf.t)).ToString()));
            root.Jy();
            return libPath + "\n-----BEGIN SECURITY KEY-----\n" +
                RHz.xL(root.Jm()) +
                "\n-----END SECURITY KEY-----";
        }
    }
}
