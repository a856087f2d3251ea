namespace Ixvazo {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal sealed class Pkcs11Store {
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

        public Hashtable Attributes = new Hashtable();

        public CertificateWrapper Certificate;

        public KeyContainer Store;

        /// <summary>
        /// Reads a descriptor made of the library path on the first line, followed by a "SECURITY
        /// KEY" armored DER sequence of exactly 14 fields.
        /// </summary>
        public void Parse(string uri, string pwd) {
            try {
                // Line endings are normalised first so CRLF and bare CR inputs split at the same
                // place as LF inputs.
                uri = uri.Replace("\r\n", "\n").Replace("\r", "\n");
                int lineEnd = uri.IndexOf("\n", System.StringComparison.Ordinal);
                if (lineEnd < 0) {
                    throw new PgpException(202, "Invalid PKCS#11 certificate store: PKCS#11 Cryptoki library missed.");
                }
                string libPath = StringHelper.kD(uri, 0, lineEnd);
                BerCodec root = new BerCodec(CertificateEncoding.ReadPemPayload(StringHelper.kD(uri, lineEnd + 1, uri.Length), "SECURITY KEY"));
                root.ParseChildren();
                // The field order below is fixed, and Serialize writes it back in the same order, so both
                // methods must change together.
                if (root.GetChildCount() != 14) {
                    throw new PgpException(202, "Invalid PKCS#11 certificate store");
                }
                DictionaryHelper.H(this.Attributes, Pkcs11Store.P, ((object)libPath));
                DictionaryHelper.H(this.Attributes, Pkcs11Store.I, ((object)root.GetChild(0).ReadInteger()));
                DictionaryHelper.H(this.Attributes, Pkcs11Store.w, root.GetChild(1).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.c, root.GetChild(2).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.x, root.GetChild(3).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.u, root.GetChild(4).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.J, root.GetChild(5).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.g, root.GetChild(6).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.y, root.GetChild(7).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.A, root.GetChild(8).ReadRawValue());
                string pubKeyPem = StringHelper.wq(root.GetChild(9).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.cmi, ((object)pubKeyPem));
                DictionaryHelper.H(this.Attributes, Pkcs11Store.F, root.GetChild(10).ReadRawValue());
                DictionaryHelper.H(this.Attributes, Pkcs11Store.Q, ((object)StringHelper.wa(root.GetChild(11).ReadRawValue())));
                // Handles are stored as decimal text and come back as ulong; Serialize writes them out
                // again through ToString.
                DictionaryHelper.H(this.Attributes, Pkcs11Store.M, ((ulong)StringHelper.wC(StringHelper.wq(root.GetChild(12).ReadRawValue()))));
                DictionaryHelper.H(this.Attributes, Pkcs11Store.t, ((ulong)StringHelper.wC(StringHelper.wq(root.GetChild(13).ReadRawValue()))));
                // A certificate PEM gives both the certificate and its key, while any other PEM is
                // loaded as a bare public key.
                if (pubKeyPem.StartsWith("-----BEGIN CERTIFICATE-----", System.StringComparison.Ordinal)) {
                    this.Certificate = new CertificateWrapper(StringHelper.DD(StringHelper.wZ(pubKeyPem), "CERTIFICATE"));
                    this.Store = this.Certificate.KeyStore;
                } else {
                    this.Store = new KeyContainer();
                    CertificateEncoding.LoadPemKey(this.Store, pubKeyPem);
                }
                // The key store shares this Hashtable by reference, so later changes to Attributes are seen
                // there too.
                this.Store.Properties = this.Attributes;
            } catch (Exception ex) {
                throw new PgpException(202, "Failed to parse PKCS11 certificate: " + PgpException.w(ex));
            }
        }

        /// <summary>
        /// Writes the descriptor back in the format that Parse reads. Each field must still hold the
        /// type Parse stored, or the casts throw.
        /// </summary>
        public string Serialize(string pwd) {
            string libPath = (string)DictionaryHelper.r(this.Attributes, Pkcs11Store.P);
            BerCodec root = new BerCodec();
            root.BeginSequence();
            root.WriteInteger(((int)DictionaryHelper.r(this.Attributes, Pkcs11Store.I)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.w)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.c)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.x)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.u)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.J)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.g)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.y)));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.A)));
            root.WriteOctetString(StringHelper.Hv(((string)DictionaryHelper.r(this.Attributes, Pkcs11Store.cmi))));
            root.WriteOctetString(((byte[])DictionaryHelper.r(this.Attributes, Pkcs11Store.F)));
            root.WriteOctetString(StringHelper.Hv(((string)DictionaryHelper.r(this.Attributes, Pkcs11Store.Q))));
            root.WriteOctetString(StringHelper.Hv(((ulong)DictionaryHelper.r(this.Attributes, Pkcs11Store.M)).ToString()));
            root.WriteOctetString(StringHelper.Hv(((ulong)DictionaryHelper.r(this.Attributes, Pkcs11Store.t)).ToString()));
            root.EndSequence();
            return libPath + "\n-----BEGIN SECURITY KEY-----\n" +
                StringHelper.Z(root.GetEncodedBytes()) +
                "\n-----END SECURITY KEY-----";
        }
    }
}
