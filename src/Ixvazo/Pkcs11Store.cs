namespace Ixvazo {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal sealed class Pkcs11Store {
        public const string KeyDllPath = "PKCS11_DLL_PATH";

        public const string KeySlotId = "PKCS11_SLOT_ID";

        public const string KeySlotDescription = "PKCS11_SLOT_DESC";

        public const string KeyManufacturerId = "PKCS11_MANUFACTURER_ID";

        public const string KeyHardwareVersion = "PKCS11_HARDWARE_VERSION";

        public const string KeyFirmwareVersion = "PKCS11_FIRMWARE_VERSION";

        public const string KeyTokenLabel = "PKCS11_TOKEN_LABEL";

        public const string KeyTokenManufacturerId = "PKCS11_TOKEN_MANUFACTURER_ID";

        public const string KeyTokenModel = "PKCS11_TOKEN_MODEL";

        public const string KeySerialNumber = "PKCS11_SERIAL_NUMBER";

        public const string KeyPublicKeyPem = "PKCS11_PUBLIC_KEY_PEM";

        public const string KeyKeyId = "PKCS11_KEY_ID";

        public const string KeyCertName = "PKCS11_CERT_NAME";

        public const string KeyPrivateKeyHandle = "PKCS11_PRIVATE_KEY_HANDLE";

        public const string KeyPublicKeyHandle = "PKCS11_PUBLIC_KEY_HANDLE";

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
                string libPath = StringHelper.Substring(uri, 0, lineEnd);
                BerCodec root = new BerCodec(CertificateEncoding.ReadPemPayload(StringHelper.Substring(uri, lineEnd + 1, uri.Length), "SECURITY KEY"));
                root.ParseChildren();
                // The field order below is fixed, and Serialize writes it back in the same order, so both
                // methods must change together.
                if (root.GetChildCount() != 14) {
                    throw new PgpException(202, "Invalid PKCS#11 certificate store");
                }
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyDllPath, ((object)libPath));
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeySlotId, ((object)root.GetChild(0).ReadInteger()));
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeySlotDescription, root.GetChild(1).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyManufacturerId, root.GetChild(2).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyHardwareVersion, root.GetChild(3).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyFirmwareVersion, root.GetChild(4).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyTokenLabel, root.GetChild(5).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyTokenManufacturerId, root.GetChild(6).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyTokenModel, root.GetChild(7).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeySerialNumber, root.GetChild(8).ReadRawValue());
                string pubKeyPem = StringHelper.ToText(root.GetChild(9).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyPublicKeyPem, ((object)pubKeyPem));
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyKeyId, root.GetChild(10).ReadRawValue());
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyCertName, ((object)StringHelper.DecodeUtf8(root.GetChild(11).ReadRawValue())));
                // Handles are stored as decimal text and come back as ulong; Serialize writes them out
                // again through ToString.
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyPrivateKeyHandle, ((ulong)StringHelper.ParseLong(StringHelper.ToText(root.GetChild(12).ReadRawValue()))));
                DictionaryHelper.SetValue(this.Attributes, Pkcs11Store.KeyPublicKeyHandle, ((ulong)StringHelper.ParseLong(StringHelper.ToText(root.GetChild(13).ReadRawValue()))));
                // A certificate PEM gives both the certificate and its key, while any other PEM is
                // loaded as a bare public key.
                if (pubKeyPem.StartsWith("-----BEGIN CERTIFICATE-----", System.StringComparison.Ordinal)) {
                    this.Certificate = new CertificateWrapper(StringHelper.DecodePem(StringHelper.FromHexString(pubKeyPem), "CERTIFICATE"));
                    this.Store = this.Certificate.KeyStore;
                } else {
                    this.Store = new KeyContainer();
                    CertificateEncoding.LoadPemKey(this.Store, pubKeyPem);
                }
                // The key store shares this Hashtable by reference, so later changes to Attributes are seen
                // there too.
                this.Store.Properties = this.Attributes;
            } catch (Exception ex) {
                throw new PgpException(202, "Failed to parse PKCS11 certificate: " + PgpException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Writes the descriptor back in the format that Parse reads. Each field must still hold the
        /// type Parse stored, or the casts throw.
        /// </summary>
        public string Serialize(string pwd) {
            string libPath = (string)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyDllPath);
            BerCodec root = new BerCodec();
            root.BeginSequence();
            root.WriteInteger(((int)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeySlotId)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeySlotDescription)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyManufacturerId)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyHardwareVersion)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyFirmwareVersion)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyTokenLabel)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyTokenManufacturerId)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyTokenModel)));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeySerialNumber)));
            root.WriteOctetString(StringHelper.ToByteArray(((string)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyPublicKeyPem))));
            root.WriteOctetString(((byte[])DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyKeyId)));
            root.WriteOctetString(StringHelper.ToByteArray(((string)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyCertName))));
            root.WriteOctetString(StringHelper.ToByteArray(((ulong)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyPrivateKeyHandle)).ToString()));
            root.WriteOctetString(StringHelper.ToByteArray(((ulong)DictionaryHelper.Get(this.Attributes, Pkcs11Store.KeyPublicKeyHandle)).ToString()));
            root.EndSequence();
            return libPath + "\n-----BEGIN SECURITY KEY-----\n" +
                StringHelper.ToBase64(root.GetEncodedBytes()) +
                "\n-----END SECURITY KEY-----";
        }
    }
}
