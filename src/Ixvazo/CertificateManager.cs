/*
 * Holds the settings and the current certificate used to create, issue, import, export, list and
 * sign certificates and requests, and exposes them as named configuration properties.
 * ApplyConfigProperty reads a property when it carries no value and writes it otherwise. With no
 * current certificate, extension writes go to a custom extension list that later feeds certificate
 * creation. The integer storeType picks the target: 0 and 1 are the user and machine system
 * stores, 2 and 3 a file path or in-memory bytes held in storeData, and listing also reaches
 * PKCS#7, PKCS#12, private-key and token stores. Progress goes through LogMessage and, when the
 * owner is an IBlockSink, is raised as events; listings also collect into a text buffer returned
 * to the caller.
 */
#pragma warning disable 219
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections;
namespace Ixvazo {
    /// <summary>
    /// Extends SecurityProvider, whose ApplyConfigProperty receives every property name this class
    /// does not match and which supplies LastError, PlatformUnavailableError and the platform API
    /// switch checked by CanUseSystemApi.
    /// </summary>
    internal sealed class CertificateManager : SecurityProvider {
        
        
        public const string InfoCategory = "Info";
        
        public const int ChunkSize = 2048;
        
        /// <summary>
        /// Passed to session.ImportPrivateKey when a signed request is imported; CertKeyType reads
        /// and writes it.
        /// </summary>
        private int keyType;
        
        private int storeFlags;
        
        private int storeType;
        
        /// <summary>
        /// Passed with validityTime to certificate creation, issuing and request signing; only the
        /// CertValidityOffset property sets it, and ResetFields leaves it as it is.
        /// </summary>
        private int validityOffset;
        
        private bool replaceKey;
        
        private bool encodeExportedCert;
        
        /// <summary>
        /// Rebuilt at the start of ListCertificates and DescribeCertificateChain; WriteStoreEntry,
        /// WriteExtendedEntry, WriteEntry and WriteLogLine write into it, so they need one of those
        /// two calls to have created it first.
        /// </summary>
        private StringWriter listOutput;
        
        /// <summary>
        /// Set only when the owner passed to the constructor implements IBlockSink; every Write and
        /// Report method checks it for null, so without it events are skipped and only the text
        /// buffer and return values carry results.
        /// </summary>
        private IBlockSink sink;
        
        private int requestUsageFlags;
        
        /// <summary>
        /// When true, CanUseSystemApi reports false even if the platform API is enabled;
        /// CreateCertificate forces it on for some key algorithms and restores it afterwards.
        /// </summary>
        public bool useInternalSecurityApi;
        
        private bool jwkExportX5c;
        
        private static Hashtable storeCache = new Hashtable();
        
        /// <summary>
        /// True only when the platform switch is on and the internal API has not been forced;
        /// ImportIntoSystemStore uses its own store object only when this is false.
        /// </summary>
        internal bool CanUseSystemApi() {
            return SecurityProvider.PlatformSecurityApiEnabled && (!useInternalSecurityApi);
        }
        
        private void InitializeSystemApi() {
        }
        
        /// <summary>
        /// The current certificate; null after ResetFields, and most export and store operations
        /// throw error 272 while it is null.
        /// </summary>
        private CertificateManager2 certificate = new CertificateManager2();
        
        /// <summary>
        /// Extensions loaded from the current certificate by SetCertificate; setting a null
        /// certificate leaves the previous list in place, and CreateCsr and certificate creation
        /// both read it.
        /// </summary>
        private ObjectList certificateExtensions = new ObjectList();
        
        /// <summary>
        /// Extensions set through properties while no certificate is set; when it has any entries,
        /// certificate creation uses it instead of the certificate's own extensions.
        /// </summary>
        private ObjectList customExtensions = new ObjectList();
        
        /// <summary>
        /// Key length used for key generation, certificate creation and request keys; read through
        /// IsReady and written through SetState and CertKeyLength.
        /// </summary>
        private int keyLength = 2048;
        
        /// <summary>
        /// Only turned into a label by DescribeImportAction for logging; 3 selects the
        /// replace-existing label.
        /// </summary>
        private int importCertAction = 3;
        
        /// <summary>
        /// 99 means no check; any other value makes ImportCertificate compare it with the detected
        /// format of the input through ValidateStoreType.
        /// </summary>
        private int importCertStoreType = 99;
        
        private int validityTime = 365;
        
        private string certComment = "";
        
        private string issuerName = "";
        
        /// <summary>
        /// Written by GetLength, which ResetFields calls with the current tick count, so each reset
        /// gives a new seed.
        /// </summary>
        private string serialSeed = "";
        
        private string signatureAlgorithm = "SHA256";
        
        private string publicKeyAlgorithm = "";
        
        private string password = "";
        
        /// <summary>
        /// When this text contains "DSS", key generation uses DSA whatever publicKeyAlgorithm says.
        /// </summary>
        private string csp = "Microsoft Base Cryptographic Provider v1.0";
        
        /// <summary>
        /// Its meaning depends on storeType: a store name such as the default "MY", a file path
        /// decoded as UTF-8 for type 2, or raw store bytes that CreateCertificate fills in for type
        /// 3.
        /// </summary>
        private byte[] storeData = StringHelper.GetBytes("MY");
        
        /// <summary>
        /// Result of the last SaveCertificate or export call, possibly Base64 or PEM encoded;
        /// ExportedCert and SavedCert read it back as text.
        /// </summary>
        private byte[] exportedCert = SecurityProvider.EmptyBytes;
        
        /// <summary>
        /// Semicolon separated list of file paths, read and written through CACertFilePaths.
        /// </summary>
        private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
        
        private string requestSubjectAltNames = "";
        
        private string requestExtendedKeyUsage = "";
        
        private string exportFormat = "PFX";
        
        private string certificateOutputFormat = "PEM";
        
        private bool exportPrivateKey = true;
        
        /// <summary>
        /// Holds keys made by GenerateKey and the key stored under the CSRKey alias; CreateCsr
        /// looks keys up here by alias.
        /// </summary>
        private CertificateStore2 keyStore = new CertificateStore2();
        
        /// <summary>
        /// Messages above this level are dropped by LogMessage; certificate content is logged only
        /// from level 3 upward.
        /// </summary>
        private int logLevel = 1;
        
        internal CertificateManager(object owner, object context) : 
                this(owner, context, false) {
        }
        
        /// <summary>
        /// Wires the sink, records whether the internal API is forced, and ends with ResetFields so
        /// a new instance starts with no certificate, store type 0 and the "MY" store name.
        /// </summary>
        internal CertificateManager(object owner, object context, bool internalApi) : 
                base(context) {
            if ((owner is IBlockSink)) {
                this.sink = ((IBlockSink)(owner));
            }
            this.useInternalSecurityApi = internalApi;
            if ((!internalApi)) {
                this.InitializeSystemApi();
            }
            this.ResetFields();
        }
        
        private string DecodeText(byte[] data) {
            return StringHelper.GetString(StringHelper.Encode(8, data));
        }
        
        internal ObjectList GetCertificateChain() {
            return this.certificateExtensions;
        }
        
        internal CertificateManager2 GetCertificate() {
            return this.certificate;
        }
        
        /// <summary>
        /// A null value clears the certificate but keeps certificateExtensions from the earlier
        /// one; a non-null value replaces the list with the extensions it loads.
        /// </summary>
        internal void SetCertificate(CertificateManager2 value) {
            this.certificate = value;
            if ((value != null)) {
                this.certificateExtensions = value.LoadExtensions();
            }
        }
        
        internal void SetStoreType(int value) {
            this.storeType = value;
        }
        
        internal int GetStoreType() {
            return this.storeType;
        }
        
        internal void LoadCertificateData(byte[] data) {
            this.SetCertificateData(data, 0, data.Length);
        }
        
        /// <summary>
        /// Keeps a copy of the given range, so later changes to the caller's array do not reach
        /// storeData.
        /// </summary>
        internal void SetCertificateData(byte[] data, int offset, int length) {
            this.storeData = StringHelper.CopyRange(data, offset, length);
        }
        
        internal byte[] GetCertificateBytes() {
            return this.storeData;
        }
        
        internal void SetPassword(string value) {
            this.password = value;
        }
        
        internal string GetPassword() {
            return this.password;
        }
        
        internal int GetValidityTime() {
            return this.validityTime;
        }
        
        internal void SetValidityTime(int value) {
            this.validityTime = value;
        }
        
        /// <summary>
        /// Returns the key length; SetState below writes the same field.
        /// </summary>
        internal int IsReady() {
            return this.keyLength;
        }
        
        internal void SetState(int value) {
            this.keyLength = value;
        }
        
        internal int GetKeyType() {
            return this.keyType;
        }
        
        internal void SetKeyType(int value) {
            this.keyType = value;
        }
        
        internal string GetCsp() {
            return this.csp;
        }
        
        internal void SetCsp(string value) {
            this.csp = value;
        }
        
        internal int GetCharsetModeValue() {
            return this.storeFlags;
        }
        
        internal void SetStoreFlags(int value) {
            this.storeFlags = value;
        }
        
        internal void SetIssuerName(string value) {
            this.issuerName = ((value != null) ? value : "");
        }
        
        /// <summary>
        /// A null value is treated as empty before StringHelper.EncodeTextByCode encodes it into
        /// serialSeed.
        /// </summary>
        internal void GetLength(string value) {
            if ((value == null)) {
                value = "";
            }
            this.serialSeed = StringHelper.EncodeTextByCode(8, value);
        }
        
        internal void ParseLong(string value) {
            this.signatureAlgorithm = ((value != null) ? value : "");
        }
        
        internal string GetSyncLock() {
            return this.signatureAlgorithm;
        }
        
        internal void SetPublicKeyAlgorithm(string value) {
            this.publicKeyAlgorithm = ((value != null) ? value : "");
        }
        
        internal string GetPublicKeyAlgorithm() {
            return this.publicKeyAlgorithm;
        }
        
        internal string GetCaCertFilePaths() {
            return this.caCertFilePaths;
        }
        
        internal void SetCaCertFilePaths(string value) {
            this.caCertFilePaths = value;
        }
        
        internal string GetExportFormat() {
            return this.exportFormat;
        }
        
        internal void PassThrough(string value) {
            this.exportFormat = value;
        }
        
        internal bool GetExportPrivateKey() {
            return this.exportPrivateKey;
        }
        
        internal void SetExportPrivateKey(bool value) {
            this.exportPrivateKey = value;
        }
        
        internal byte[] GetExportedBytes() {
            return this.exportedCert;
        }
        
        /// <summary>
        /// "OpenSSHPublicKey" is reported as "OpenSSH", so SaveCertificate exports with the shorter
        /// name while the CertificateOutputFormat property still returns the stored text.
        /// </summary>
        internal string GetCertificateOutputFormat() {
            if (StringHelper.EqualsIgnoreCase(this.certificateOutputFormat, "OpenSSHPublicKey")) {
                return "OpenSSH";
            }
            return this.certificateOutputFormat;
        }
        
        /// <summary>
        /// Reads when the property has no value, returning the current setting as text, and writes
        /// otherwise; after a write the method falls through to return an empty string. Branches
        /// whose condition also requires IsValueless are read-only: a value given to them fails the
        /// test and the property goes on to the base class instead. Names not matched here are
        /// handled by the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            if (property.IsNamed("CertValidityTime")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.GetValidityTime());
                }
                this.SetValidityTime(property.GetIntValue());
            }
            else if (property.IsNamed("CertValidityOffset")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.validityOffset);
                }
                this.validityOffset = property.GetIntValue();
            }
            else if (property.IsNamed("CertKeyLength")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.IsReady());
                }
                this.SetState(property.GetIntValue());
            }
            else if (property.IsNamed("CSP")) {
                if (property.IsValueless()) {
                    return this.GetCsp();
                }
                this.SetCsp(property.GetRawValue());
            }
            else if (property.IsNamed("CertKeyType")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.GetKeyType());
                }
                this.SetKeyType(property.GetIntValue());
            }
            else if (property.IsNamed("CertFriendlyName")) {
                // With a value, or without a certificate, nothing is stored and the empty string
                // at the end is returned.
                if ((property.IsValueless() && (this.certificate != null))) {
                    return this.certificate.GetIssuerName();
                }
            }
            else if (property.IsNamed("CertificateOutputFormat")) {
                if (property.IsValueless()) {
                    return this.certificateOutputFormat;
                }
                this.certificateOutputFormat = property.GetRawValue();
            }
            else if (property.IsNamed("ExportFormat")) {
                if (property.IsValueless()) {
                    return this.exportFormat;
                }
                this.exportFormat = property.GetRawValue();
                // Setting an export format always turns private key export back on, so
                // SetExportPrivateKey(false) must come after this property.
                this.exportPrivateKey = true;
            }
            else if (property.IsNamed("CertComment")) {
                if (property.IsValueless()) {
                    return this.certComment;
                }
                this.certComment = property.GetRawValue();
            }
            else if (property.IsNamed("ImportCertAction")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.importCertAction);
                }
                this.importCertAction = property.GetIntValue();
            }
            else if (property.IsNamed("CertSignatureAlgorithm")) {
                if (property.IsValueless()) {
                    return this.GetSyncLock();
                }
                this.ParseLong(property.GetRawValue());
            }
            else if (property.IsNamed("CertPublicKeyAlgorithm")) {
                if (property.IsValueless()) {
                    return this.GetPublicKeyAlgorithm();
                }
                this.SetPublicKeyAlgorithm(property.GetRawValue());
            }
            else if (property.IsNamed("ReplaceKey")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.replaceKey);
                }
                this.replaceKey = property.GetBooleanValue();
            }
            else if (property.IsNamed("KeyFormat")) {
                if (property.IsValueless()) {
                    return Convert.ToString(CertificateEncoding.ConversionCount);
                }
                // ConversionCount is a static member of CertificateEncoding, so this setting
                // changes it for every instance, not just this one.
                CertificateEncoding.ConversionCount = property.GetIntValue();
            }
            else if (property.IsNamed("RequestSubjectAltNames")) {
                if (property.IsValueless()) {
                    return this.requestSubjectAltNames;
                }
                this.requestSubjectAltNames = property.GetRawValue();
            }
            else if (property.IsNamed("RequestUsageFlags")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.requestUsageFlags);
                }
                this.requestUsageFlags = property.GetIntValue();
            }
            else if (property.IsNamed("RequestExtendedKeyUsage")) {
                if (property.IsValueless()) {
                    return this.requestExtendedKeyUsage;
                }
                this.requestExtendedKeyUsage = property.GetRawValue();
            }
            else if (property.IsNamed("CertUsageFlags")) {
                if (property.IsValueless()) {
                    // Reads the key usage extension from the certificate when one is set,
                    // otherwise from the custom extension list, and turns it into an integer
                    // through CertificateEncoding.KeyHashCode.
                    return Convert.ToString(CertificateEncoding.KeyHashCode(((this.certificate != null) ? this.certificate.GetExtension("2.5.29.15") : this.GetCustomExtension("2.5.29.15"))));
                }
                // The certificate is made writable just for the change and its earlier writable
                // state is restored in finally, even when the setter throws.
                if ((this.certificate != null)) {
                    bool writable = this.certificate.IsWritable();
                    try {
                        this.certificate.SetWritable(true);
                        this.certificate.SetKeyUsageFlags(property.GetIntValue());
                    }
                    finally {
                        this.certificate.SetWritable(writable);
                    }
                }
                else {
                    byte[] usage = null;
                    // A value of 0 leaves usage null, which makes SetCustomExtension remove an
                    // existing key usage entry; a non-zero value is written as two bytes into a
                    // bit string and stored encoded.
                    if ((property.GetIntValue() != 0)) {
                        usage = new Asn1BitString() {
                            content = StringHelper.ToBigEndian(property.GetIntValue(), 2)}.GetEncoded();
                    }
                    this.SetCustomExtension("2.5.29.15", usage);
                }
            }
            else if (property.IsNamed("CertUsage")) {
                if (property.IsValueless()) {
                    return CertificateEncoding.FormatPurposes(CertificateEncoding.KeyHashCode(((this.certificate != null) ? this.certificate.GetExtension("2.5.29.15") : this.GetCustomExtension("2.5.29.15"))));
                }
                // With a certificate the raw text goes to SetKeyUsageName; without one the value
                // is read as an integer and stored the same way as CertUsageFlags.
                if ((this.certificate != null)) {
                    bool writable = this.certificate.IsWritable();
                    try {
                        this.certificate.SetWritable(true);
                        this.certificate.SetKeyUsageName(property.GetRawValue());
                    }
                    finally {
                        this.certificate.SetWritable(writable);
                    }
                }
                else {
                    byte[] usage = null;
                    if ((property.GetIntValue() != 0)) {
                        usage = new Asn1BitString() {
                            content = StringHelper.ToBigEndian(property.GetIntValue(), 2)}.GetEncoded();
                    }
                    this.SetCustomExtension("2.5.29.15", usage);
                }
            }
            else if ((property.IsNamed("SubjectAltNames") || property.IsNamed("CertSubjectAltNames"))) {
                if (property.IsValueless()) {
                    // Subject alternative names come from the certificate or the custom list; when
                    // neither has the extension, the read returns an empty string.
                    byte[] altNames = ((this.certificate != null) ? this.certificate.GetExtension("2.5.29.17") : this.GetCustomExtension("2.5.29.17"));
                    if ((altNames != null)) {
                        return CertificateEncoding.FormatSubjectAltNames(altNames);
                    }
                    return "";
                }
                if ((this.certificate != null)) {
                    bool writable = this.certificate.IsWritable();
                    try {
                        this.certificate.SetWritable(true);
                        this.certificate.SetSubjectAltNames(property.GetRawValue());
                    }
                    finally {
                        this.certificate.SetWritable(writable);
                    }
                }
                else {
                    // An empty value removes the custom entry through a null value; otherwise the
                    // text is parsed and its encoded form stored.
                    byte[] altNames = (StringHelper.IsEmpty(property.GetRawValue()) ? null : CertificateEncoding.ParseSubjectAltNames(property.GetRawValue()).GetEncoded());
                    this.SetCustomExtension("2.5.29.17", altNames);
                }
            }
            else if (property.IsNamed("CertExtendedKeyUsage")) {
                if (property.IsValueless()) {
                    return CertificateEncoding.FormatKeyUsage(((this.certificate != null) ? this.certificate.GetExtension("2.5.29.37") : this.GetCustomExtension("2.5.29.37")));
                }
                if ((this.certificate != null)) {
                    bool writable = this.certificate.IsWritable();
                    try {
                        this.certificate.SetWritable(true);
                        this.certificate.SetExtKeyUsage(property.GetRawValue());
                    }
                    finally {
                        this.certificate.SetWritable(writable);
                    }
                }
                else {
                    // An empty value again removes the custom extended key usage entry; otherwise
                    // the text is parsed by CertificateEncoding.ParseKeyUsage.
                    byte[] keyUsage = (StringHelper.IsEmpty(property.GetRawValue()) ? null : CertificateEncoding.ParseKeyUsage(property.GetRawValue()));
                    this.SetCustomExtension("2.5.29.37", keyUsage);
                }
            }
            else if ((property.IsNamed("CertIsGenerated") && property.IsValueless())) {
                // Read-only: reports True only when a certificate is set and it reports itself
                // self-signed.
                return Convert.ToString(((this.certificate != null) && this.certificate.IsSelfSigned()));
            }
            else if (property.IsNamed("ExportedCert")) {
                // The exported bytes are converted first when StringHelper.IsBinary reports them,
                // so the result is readable text whether or not the export was encoded.
                return StringHelper.ToText(((StringHelper.IsBinaryEncoding(this.exportedCert) ? StringHelper.Encode(8, this.exportedCert) : this.exportedCert)));
            }
            else if ((property.IsNamed("SavedCert") && property.IsValueless())) {
                // Same conversion as ExportedCert, but read-only.
                return StringHelper.ToText(((StringHelper.IsBinaryEncoding(this.exportedCert) ? StringHelper.Encode(8, this.exportedCert) : this.exportedCert)));
            }
            else if (property.IsNamed("JWKAlgorithm")) {
                if (property.IsValueless()) {
                    if ((this.certificate != null)) {
                        // JWK settings live in the certificate's attribute table under keys whose
                        // first six characters are a prefix; the export path strips that prefix
                        // when logging.
                        return ((string)(DictionaryHelper.Get(this.certificate.GetAttributes(), ((object)("JWK_2_alg")))));
                    }
                    return "";
                }
                // Writing any JWK setting needs a certificate, because the value is stored in its
                // attributes; without one error 202 is thrown.
                if ((this.certificate == null)) {
                    throw new PgpException(202, "Cert must be set before attempting to set this configuration setting.");
                }
                DictionaryHelper.SetValue(this.certificate.GetAttributes(), ((object)("JWK_2_alg")), ((object)(property.GetRawValue())));
            }
            else if (property.IsNamed("JWKKeyId")) {
                if (property.IsValueless()) {
                    if ((this.certificate != null)) {
                        return ((string)(DictionaryHelper.Get(this.certificate.GetAttributes(), ((object)("JWK_2_kid")))));
                    }
                    return "";
                }
                if ((this.certificate == null)) {
                    throw new PgpException(202, "Cert must be set before attempting to set this configuration setting.");
                }
                DictionaryHelper.SetValue(this.certificate.GetAttributes(), ((object)("JWK_2_kid")), ((object)(property.GetRawValue())));
            }
            else if (property.IsNamed("JWKKeyOps")) {
                if (property.IsValueless()) {
                    if ((this.certificate != null)) {
                        return ((string)(DictionaryHelper.Get(this.certificate.GetAttributes(), ((object)("JWK_1_key_ops")))));
                    }
                    return "";
                }
                if ((this.certificate == null)) {
                    throw new PgpException(202, "Cert must be set before attempting to set this configuration setting.");
                }
                DictionaryHelper.SetValue(this.certificate.GetAttributes(), ((object)("JWK_1_key_ops")), ((object)(property.GetRawValue())));
            }
            else if (property.IsNamed("JWKUse")) {
                if (property.IsValueless()) {
                    if ((this.certificate != null)) {
                        return ((string)(DictionaryHelper.Get(this.certificate.GetAttributes(), ((object)("JWK_2_use")))));
                    }
                    return "";
                }
                if ((this.certificate == null)) {
                    throw new PgpException(202, "Cert must be set before attempting to set this configuration setting.");
                }
                DictionaryHelper.SetValue(this.certificate.GetAttributes(), ((object)("JWK_2_use")), ((object)(property.GetRawValue())));
            }
            else if (property.IsNamed("JWKExportX5C")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.jwkExportX5c);
                }
                this.jwkExportX5c = property.GetBooleanValue();
            }
            else if (property.IsNamed("CACertFilePaths")) {
                if (property.IsValueless()) {
                    return this.caCertFilePaths;
                }
                this.caCertFilePaths = property.GetRawValue();
            }
            else if ((property.IsNamed("ImportCertFormat") && property.IsValueless())) {
                // Read-only and always empty here.
                return "";
            }
            else if (property.IsNamed("CSRKey")) {
                if (property.IsValueless()) {
                    // The CSRKey entry is exported as PKCS#8 text when present, otherwise an empty
                    // string is returned.
                    KeyContainer existing = this.keyStore.GetKeyByAlias("CSRKey");
                    if ((existing != null)) {
                        return CertificateEncoding.ExportPkcs8(existing);
                    }
                    return "";
                }
                // The value is PEM key text; any parse failure becomes error 202 with the parser's
                // message.
                KeyContainer key = new KeyContainer();
                try {
                    CertificateEncoding.LoadPemKey(key, property.GetRawValue());
                }
                catch (Exception ex) {
                    throw new PgpException(202, ("Invalid key: " + PgpException.GetMessage(ex)));
                }
                // Only a key with its private part is accepted, since CreateCsr signs with it.
                if ((!key.IsComplete())) {
                    throw new PgpException(202, "Invalid key. Private key is required.");
                }
                // Removing the old alias first keeps a single CSRKey entry in the key store.
                this.keyStore.RemoveByAlias("CSRKey");
                key.SetKeyName("CSRKey");
                this.keyStore.AddKeyEntry(key);
            }
            else if ((property.IsNamed("CreatedKey") && property.IsValueless())) {
                // Read-only; returns an empty string when the key store holds no secret key.
                if ((!this.keyStore.HasSecretKey())) {
                    return "";
                }
                // Gives two forms of the active key joined by CRLF: the encrypted PKCS#8 export
                // with an empty password, then the unencrypted one.
                return (CertificateEncoding.ExportPkcs8Encrypted(this.keyStore.GetActiveKey(), "") + ("\r\n" + CertificateEncoding.ExportPkcs8Unencrypted(this.keyStore.GetActiveKey())));
            }
            else if (property.IsNamed("LogLevel")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.logLevel);
                }
                this.logLevel = property.GetIntValue();
            }
            else if (property.IsNamed("EncodeExportedCert")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.encodeExportedCert);
                }
                this.encodeExportedCert = property.GetBooleanValue();
            }
            else if (property.IsNamed("ImportCertStoreType")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.importCertStoreType);
                }
                this.importCertStoreType = property.GetIntValue();
            }
            else if (property.IsNamed("CertCustomExtensionCount")) {
                if (property.IsValueless()) {
                    return Convert.ToString(this.customExtensions.GetCount());
                }
                // Setting the count discards every existing custom extension and adds that many
                // empty entries; a count of 0 or less leaves the list empty.
                this.customExtensions.Clear();
                for (int i = 0; (i < property.GetIntValue()); i++) {
                    this.customExtensions.Add(new RecordedData());
                }
            }
            else if (property.IsNamed("CertCustomExtensionCritical")) {
                if ((property.GetIndex() > this.customExtensions.GetCount())) {
                    throw new PgpException(202, "Index out of Extensions boundary");
                }
                // Each indexed custom extension property works on the entry at
                // property.GetIndex(), which CertCustomExtensionCount must have created.
                RecordedData extension = ((RecordedData)(this.customExtensions.Get(property.GetIndex())));
                if (property.IsValueless()) {
                    return Convert.ToString(extension.GetEnabled());
                }
                extension.SetEnabled(property.GetBooleanValue());
            }
            else if (property.IsNamed("CertCustomExtensionOID")) {
                if ((property.GetIndex() > this.customExtensions.GetCount())) {
                    throw new PgpException(202, "Index out of Extensions boundary");
                }
                RecordedData extension = ((RecordedData)(this.customExtensions.Get(property.GetIndex())));
                if (property.IsValueless()) {
                    return extension.GetText();
                }
                extension.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("CertCustomExtensionValue")) {
                if ((property.GetIndex() > this.customExtensions.GetCount())) {
                    throw new PgpException(202, "Index out of Extensions boundary");
                }
                RecordedData extension = ((RecordedData)(this.customExtensions.Get(property.GetIndex())));
                if (property.IsValueless()) {
                    return StringHelper.ToHex(extension.GetData());
                }
                // The value is given as text and turned into bytes by StringHelper.DecodeHex; reads
                // use the matching StringHelper.ToLowerHex.
                extension.SetData(StringHelper.HexToBytes(property.GetRawValue()));
            }
            else if ((property.IsNamed("X509Algorithm") && property.IsValueless())) {
                // Read-only; without a certificate the read falls through to the empty string
                // below.
                if ((this.certificate != null)) {
                    return this.certificate.GetSubjectOrganization();
                }
            }
            else if ((property.IsNamed("X509SignatureAlgorithm") && property.IsValueless())) {
                if ((this.certificate != null)) {
                    return this.certificate.GetIssuerOrganization();
                }
            }
            else {
                return base.ApplyConfigProperty(property);
            }
            // Reached after any write and after read-only branches that had nothing to return.
            return "";
        }
        
        internal void LoadCertificateByName(string name) {
            this.SetCertificate(new CertificateManager2(name));
        }
        
        /// <summary>
        /// Exports the current certificate in the output format, keeps the result in exportedCert
        /// and writes it to fileName when one is given. The private key is never included, since
        /// the export passes false and an empty password.
        /// </summary>
        internal void SaveCertificate(string fileName) {
            if ((this.certificate == null)) {
                string message = "A certificate must be specified prior to this operation.";
                throw new PgpException(272, message);
            }
            string format = this.GetCertificateOutputFormat();
            Hashtable options = new Hashtable();
            // For JWK the certificate's attribute table is passed, so JWK settings made through
            // properties end up in the output.
            if (StringHelper.EqualsIgnoreCase("JWK", format)) {
                DictionaryHelper.SetValue(options, ((object)("CertAttrs")), ((object)(this.certificate.GetAttributes())));
            }
            if ((this.certComment.Length > 0)) {
                DictionaryHelper.SetValue(options, ((object)("Comment")), ((object)(this.certComment)));
            }
            try {
                // P7B takes the certificate's chain blob as it is; every other format goes through
                // CertificateEncoding.ExportKey.
                if (StringHelper.EqualsIgnoreCase("P7B", format)) {
                    this.exportedCert = this.certificate.GetChainBlob();
                }
                else {
                    this.exportedCert = CertificateEncoding.ExportKey(this.certificate.ExportPfxBuilder(), format, false, "", options);
                }
            }
            catch (PgpException ex) {
                // Error 292 from the exporter becomes error 202 naming the stored format text; for
                // example a stored "OpenSSHPublicKey" is named that way even though "OpenSSH" was
                // used.
                if ((ex.GetErrorCode() == 292)) {
                    string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", this.certificateOutputFormat);
                    throw new PgpException(202, message);
                }
                throw ex;
            }
            // With no file name only exportedCert is updated.
            if (StringHelper.IsEmpty(fileName)) {
                return;
            }
            FileOutputStream stream = null;
            try {
                stream = new FileOutputStream(fileName);
                stream.kG(this.exportedCert);
                return;
            }
            catch (PgpException) {
                if ((stream == null)) {
                    throw new PgpException(303, "Cannot open certificate file.");
                }
                throw new PgpException(305, "Cannot read from certificate file.");
            }
            finally {
                if ((stream != null)) {
                    stream.ou();
                }
            }
        }
        
        /// <summary>
        /// Creates a self-signed certificate for subject and serialNumber, stores it according to
        /// storeType and makes it the current certificate. Only store types 0 to 3 are handled;
        /// others throw PlatformUnavailableError.
        /// </summary>
        internal void CreateCertificate(string subject, int serialNumber) {
            bool previousInternalApi = this.useInternalSecurityApi;
            string keyAlgorithm = this.publicKeyAlgorithm.ToUpper();
            // Ed25519, Ed448 and any algorithm starting with "ECDSA_" force the internal API for
            // this call, after upper-casing; for example "ecdsa_p256" becomes "ECDSA_P256" and
            // matches.
            if (((keyAlgorithm.Equals("ED25519") || keyAlgorithm.Equals("ED448")) || keyAlgorithm.StartsWith("ECDSA_", System.StringComparison.Ordinal))) {
                this.useInternalSecurityApi = true;
            }
            try {
                this.LogInfo("Creating certificate:\n\tSubject: " + subject
                                + "\n\tSerial Number: " + Convert.ToString(serialNumber)
                                + "\n\tValidity Offset: " + Convert.ToString(this.validityOffset)
                                + "\n\tValidity Time: " + Convert.ToString(this.validityTime)
                                + "\n\tIssuer: null"
                                + "\n\tCSP: " + this.csp
                                + "\n\tKey Length: " + Convert.ToString(this.keyLength)
                                + "\n\tSignature Algorithm: " + this.signatureAlgorithm
                                + "\n\tPublic Key Algorithm: " + this.publicKeyAlgorithm);
                // Store types 0 and 1 import into the system store, 2 writes the bytes to the file
                // path held in storeData, 3 keeps them in storeData.
                if ((((this.storeType == 0) 
                            || (this.storeType == 1)) 
                            || ((this.storeType == 2) 
                            || (this.storeType == 3)))) {
                    this.LogInfo("Creating PFX certificate and setting it to the Certificate property.");
                    // The current certificate, if any, is passed along; custom extensions win over
                    // the current certificate's extensions whenever the custom list has entries.
                    byte[] created = CertificateEncoding.CreateKeyBytes(subject, serialNumber, this.password, this.validityOffset, this.validityTime, null, this.certificate == null ? null : this.certificate.GetCertificate(), (this.customExtensions.GetCount() > 0) ? customExtensions : this.GetCertificateChain(), this.keyLength, this.signatureAlgorithm, this.publicKeyAlgorithm);
                    if ((this.storeType == 1 || this.storeType == 0)) {
                        this.LogInfo(("Adding newly created certificate into Windows " + ((this.storeType == 1) ? "machine" : "user") + " store."));
                        CertificateStore2 source = new CertificateStore2();
                        source.LoadWithPassword(created, this.password);
                        this.ImportIntoSystemStore(source, this.password, subject);
                    }
                    else {
                        if ((this.storeType == 2)) {
                            FileOutputStream stream = new FileOutputStream(StringHelper.DecodeUtf8(this.storeData));
                            stream.kG(created);
                            stream.ou();
                        }
                        else {
                            // For type 3 the created bytes replace storeData, so the new
                            // certificate is then loaded from memory.
                            this.storeData = StringHelper.Copy(created);
                        }
                    }
                }
                else {
                    throw new PgpException(PlatformUnavailableError, "Functionality not available");
                }
                this.LogInfo("Successfully created certificate, setting it to the Certificate property.");
                this.LogCertificateData(this.storeData, "Created certificate content");
                // Built before the finally block restores the flag, so it records the forced
                // value; bool.ToString gives "True" or "False".
                string options = ("UseInternalSecurityAPI=" + this.useInternalSecurityApi.ToString());
                this.SetCertificate(new CertificateManager2(this.storeType, this.storeData, this.password, subject, options));
            }
            finally {
                // Restores the caller's setting whether creation succeeded or threw.
                this.useInternalSecurityApi = previousInternalApi;
            }
        }
        
        /// <summary>
        /// Creates a certificate signed by the current certificate, which must be set before the
        /// call, and imports it into the system store. Only store types 0 and 1 are accepted;
        /// others throw PlatformUnavailableError.
        /// </summary>
        internal void IssueCertificate(string subject, int serialNumber) {
            this.LogInfo("Issuing a certificate:\n\tSubject: " + subject
                            + "\n\tSerial Number: " + Convert.ToString(serialNumber)
                            + "\n\tValidity Offset: " + Convert.ToString(this.validityOffset)
                            + "\n\tValidity Time: " + Convert.ToString(this.validityTime)
                            + "\n\tIssuer Subject: " + this.certificate.GetSubjectNameText()
                            + "\n\tCSP: " + this.csp
                            + "\n\tKey Length: " + Convert.ToString(this.keyLength)
                            + "\n\tSignature Algorithm: " + this.signatureAlgorithm);
            if (((this.storeType == 0) 
                        || (this.storeType == 1))) {
                this.LogInfo("Issuing certificate and setting it to the Certificate property.");
                // Unlike CreateCertificate, the current certificate is passed as the issuer
                // argument as well as through GetCertificate.
                byte[] issued = CertificateEncoding.CreateKeyBytes(subject, serialNumber, this.password, this.validityOffset, this.validityTime, this.certificate, this.certificate.GetCertificate(), (this.customExtensions.GetCount() > 0) ? customExtensions : this.GetCertificateChain(), this.keyLength, this.signatureAlgorithm, this.publicKeyAlgorithm);
                this.LogInfo(("Adding newly issued certificate into Windows " + ((this.storeType == 1) ? "machine" : "user") + " store."));
                CertificateStore2 source = new CertificateStore2();
                source.LoadWithPassword(issued, this.password);
                this.ImportIntoSystemStore(source, this.password, subject);
            }
            else {
                throw new PgpException(PlatformUnavailableError, "Functionality not available");
            }
            this.LogInfo("Issued the certificate successfully, setting it to the Certificate property.");
            // The new current certificate is looked up in the store by subject; its extensions are
            // loaded by SetCertificate.
            this.SetCertificate(new CertificateManager2(this.storeType, this.storeData, this.password, subject));
        }
        
        /// <summary>
        /// Saves the current certificate through SaveToStore and then clears it;
        /// certificateExtensions keep the old values because SetCertificate(null) does not reload
        /// them.
        /// </summary>
        internal void ResetCertificate() {
            if ((this.certificate == null)) {
                string message = "A certificate must be specified prior to this operation.";
                throw new PgpException(272, message);
            }
            this.certificate.SaveToStore();
            this.SetCertificate(null);
        }
        
        /// <summary>
        /// Parses data with certPassword, narrows it to subject, optionally checks its format and
        /// imports it into the system store. The password is masked in the log.
        /// </summary>
        internal void ImportCertificate(string data, string certPassword, string subject) {
            this.LogInfo("Parsing the input certificate. (data: " + data + ", password: " + MaskSecret(certPassword) + ", subject: " + subject + ")");
            this.LogCertificateData(StringHelper.ToByteArray(data), "Input certificate");
            CertificateStore2 source = new CertificateStore2();
            // The source description is logged in finally, so it appears even when loading or
            // selection throws.
            try {
                source.LoadWithPassword(StringHelper.ToByteArray(data), certPassword);
                source.SelectBySubject(subject);
            }
            finally {
                this.LogInfo(source.GetDescription());
            }
            // 99 skips the format check; any other value must agree with the detected format.
            if ((this.importCertStoreType != 99)) {
                this.ValidateStoreType(this.importCertStoreType, source.GetDetectedFormat());
            }
            this.ImportIntoSystemStore(source, certPassword, subject);
        }
        
        /// <summary>
        /// Throws error 271 when the detected format does not fit the expected one. Expected 0 and
        /// 1 accept anything, as do 4 and 5; values not listed in the switch also pass.
        /// </summary>
        private void ValidateStoreType(int expected, int actual) {
            if (((expected == 0) 
                        || (expected == 1))) {
                return;
            }
            // Built ahead of the switch so every failing case throws the same message naming both
            // formats.
            PgpException mismatch = new PgpException(271, "Cannot open certificate store: invalid CertStoreType(expected: " + CertificateEncoding.GetFormatName(expected) + ", actual: " 
                            + CertificateEncoding.GetFormatName(actual) + ")");
            switch (expected) {
                case 19:
                    if ((actual == 19)) {
                        break;
                    }
                    throw mismatch;
                case 18:
                    if ((actual == 18)) {
                        break;
                    }
                    throw mismatch;
                case 17:
                    if ((actual == 17)) {
                        break;
                    }
                    throw mismatch;
                case 16:
                    if ((actual == 16)) {
                        break;
                    }
                    throw mismatch;
                case 15:
                    if ((actual == 15)) {
                        break;
                    }
                    throw mismatch;
                case 14:
                    if ((actual == 14)) {
                        break;
                    }
                    throw mismatch;
                case 13:
                // 6, 8 and 13 accept one another; for example expected 13 with actual 8 passes,
                // while actual 11 throws.
                case 8:
                case 6:
                    if (((actual == 8) 
                                || ((actual == 6) 
                                || (actual == 13)))) {
                        break;
                    }
                    throw mismatch;
                case 12:
                    if ((actual == 12)) {
                        break;
                    }
                    throw mismatch;
                case 11:
                    if ((actual == 11)) {
                        break;
                    }
                    throw mismatch;
                case 10:
                // 7, 9 and 10 form a second group that accept one another in the same way.
                case 9:
                case 7:
                    if (((actual == 9) 
                                || ((actual == 7) 
                                || (actual == 10)))) {
                        break;
                    }
                    throw mismatch;
                case 3:
                    if ((actual == 3)) {
                        break;
                    }
                    throw mismatch;
                case 2:
                    if ((actual == 2)) {
                        break;
                    }
                    throw mismatch;
                case 4:
                case 5:
                    break;
            }
        }
        
        /// <summary>
        /// Imports the source into the system store picked by storeType; any other store type
        /// raises error 282 before anything is opened.
        /// </summary>
        private void ImportIntoSystemStore(CertificateStore2 source, string certPassword, string subject) {
            if (((this.storeType != 1) 
                        && (this.storeType != 0))) {
                string message = ("Cannot import certificates into a " + CertificateEncoding.GetFormatName(this.storeType)) + " store.";
                throw new PgpException(282, message);
            }
            this.LogInfo((("Importing the certificate into Windows " + ((this.storeType == 1) ? "machine" : "user")) + " store."));
            this.LogInfo((("Import Certificate Action: " + Convert.ToString(this.importCertAction)) + (" (" + (this.DescribeImportAction(this.importCertAction) + ")"))));
            // Only the internal store object is used here; when the system API is usable the
            // method throws 282 instead.
            if (!CanUseSystemApi()) {
                CertificateStore store = new CertificateStore();
                // The target store opens with this instance's password, while certPassword is
                // passed with the certificate bytes being imported.
                store.OpenStore(this.storeType, this.storeData, this.password);
                try {
                    // A PKCS#12 entry is imported with all of its data; a chain or trusted entry
                    // imports just the certificate bytes; any other detected format throws 271.
                    if (source.HasPkcs12Entry()) {
                        store.ImportCertificate(source.GetData(), certPassword, subject);
                    }
                    else {
                        if ((source.HasCertificateChainEntry() || source.HasTrustedEntry())) {
                            store.ImportCertificate(source.GetCertificateBytes(), certPassword, subject);
                        }
                        else {
                            throw new PgpException(271, ("Cannot import certificate of type (" + CertificateEncoding.GetFormatName(source.GetDetectedFormat())) + ") to the Windows certificate store.");
                        }
                    }
                }
                finally {
                    // The store is closed even when the import throws.
                    store.CloseStore();
                }
            }
            else {
                throw new PgpException(282, "Cannot import certificate to System Certificate Store: IPWSSL_UNMANAGED is not defined.");
            }
        }
        
        /// <summary>
        /// Exports the current certificate in exportFormat to exportedCert and, when fileName is
        /// given, to that file. PFX or PKCS12 with a private key, when the source has a PKCS#12
        /// entry, goes through ExportPfx; everything else goes through
        /// CertificateEncoding.ExportKey with options built below.
        /// </summary>
        internal void CompareIgnoreCase(string fileName, string exportPassword) {
            if ((this.certificate == null)) {
                string message = "A certificate must be specified prior to this operation.";
                throw new PgpException(272, message);
            }
            string format = this.exportFormat;
            bool includeKey = this.exportPrivateKey;
            CertificateStore2 source = this.certificate.ExportPfxBuilder();
            this.LogInfo("Exporting certificate: \n\tExport Format: " + format
                            + "\n\tExport Private Key: " + includeKey.ToString()
                            + "\n\tPFXFile: " + fileName
                            + "\n\tPassword: " + MaskSecret(exportPassword)
                            + "\n\tCurrent Certificate Type: " + CertificateEncoding.GetFormatName(source.GetDetectedFormat()));
            if ((source.HasPkcs12Entry() && includeKey) 
                        && (StringHelper.EqualsIgnoreCase("PFX", format) || StringHelper.EqualsIgnoreCase("PKCS12", format))) {
                this.exportedCert = this.ExportPfx(exportPassword);
            }
            else {
                Hashtable options = new Hashtable();
                if (StringHelper.EqualsIgnoreCase("JWK", format)) {
                    // The chain becomes a JSON-style array of Base64 certificates; for two
                    // certificates A and B the value is ["A", "B"], with a comma and space between
                    // entries. An empty or null chain leaves any earlier x5c attribute in place.
                    if (this.jwkExportX5c) {
                        CertificateManager2[] chain = this.certificate.GetChainFromStore();
                        if ((((chain != null) && (chain.Length != 0)))) {
                            string x5c = "[";
                            for (int i = 0; (i < chain.Length); i = (i + 1)) {
                                if ((i > 0)) {
                                    x5c = (x5c + ", ");
                                }
                                string encoded = StringHelper.ToText(StringHelper.EncodeBase64(chain[i].GetRawCertBytes(), false));
                                x5c = (x5c + ("\"" + (encoded + "\"")));
                            }
                            x5c = (x5c + "]");
                            DictionaryHelper.SetValue(this.certificate.GetAttributes(), ((object)("JWK_6_x5c")), ((object)(x5c)));
                        }
                    }
                    string attributeLog = "";
                    System.Collections.IEnumerator keys = DictionaryHelper.GetKeys(this.certificate.GetAttributes());
                    while (keys.MoveNext()) {
                        // Substring(6) drops the six-character key prefix for the log, so
                        // "JWK_2_alg" logs as "alg" and "JWK_1_key_ops" as "key_ops".
                        string attributeName = ((string)(keys.Current)).Substring(6);
                        attributeLog = (attributeLog + ("\n\t" + (attributeName + (": " + DictionaryHelper.Get(this.certificate.GetAttributes(), keys.Current)))));
                    }
                    if ((attributeLog.Length > 0)) {
                        this.LogInfo(attributeLog);
                    }
                    DictionaryHelper.SetValue(options, ((object)("CertAttrs")), ((object)(this.certificate.GetAttributes())));
                }
                if ((this.certComment.Length > 0)) {
                    this.LogInfo(("\n\tComment: " + this.certComment));
                    DictionaryHelper.SetValue(options, ((object)("Comment")), ((object)(this.certComment)));
                }
                // PFX and PKCS12 exports through ExportKey also receive the certificate's subject
                // text in the options.
                if ((StringHelper.EqualsIgnoreCase("PFX", format) || StringHelper.EqualsIgnoreCase("PKCS12", format))) {
                    DictionaryHelper.SetValue(options, ((object)("FakeCertSubject")), ((object)(this.certificate.GetSubjectNameText())));
                }
                this.exportedCert = CertificateEncoding.ExportKey(source, format, includeKey, exportPassword, options);
            }
            this.LogInfo("Successfully exported certificate.");
            this.LogCertificateData(this.exportedCert, "Exported certificate content");
            // Encoding happens before the file write, so the file receives the encoded form;
            // formats other than P7B, PFX and PKCS12 are left as they are.
            if (this.encodeExportedCert) {
                if (((StringHelper.EqualsIgnoreCase(format, "P7B") 
                            || (StringHelper.EqualsIgnoreCase(format, "PKCS12") 
                            || StringHelper.EqualsIgnoreCase(format, "PFX"))))) {
                    this.LogInfo("Encoding the exported certificate data in Base64 format.");
                }
                // P7B becomes PEM text with a PKCS7 label, PFX and PKCS12 become Base64.
                if (StringHelper.EqualsIgnoreCase(format, "P7B")) {
                    this.exportedCert = StringHelper.PemEncode(this.exportedCert, "PKCS7");
                }
                else {
                    if ((StringHelper.EqualsIgnoreCase(format, "PFX") || StringHelper.EqualsIgnoreCase(format, "PKCS12"))) {
                        this.exportedCert = StringHelper.EncodeBase64(this.exportedCert);
                    }
                }
            }
            // Any write failure is reported as error 288 with the underlying message.
            try {
                if ((!StringHelper.IsEmpty(fileName))) {
                    this.LogInfo(("Writing exported certificate data to file: " + (fileName + ".")));
                    File.WriteAllBytes(fileName, this.exportedCert);
                }
            }
            catch (Exception ex) {
                string message = ("Cannot export certificate: " + PgpException.GetMessage(ex));
                throw new PgpException(288, message);
            }
        }
        
        /// <summary>
        /// Resets the key store, then creates a key named keyName with the configured algorithm and
        /// length and adds it. Any failure becomes error 202 with the cause's message.
        /// </summary>
        internal void GenerateKey(string keyName) {
            this.keyStore.Reset();
            try {
                string algorithm = StringHelper.IsEmpty(this.publicKeyAlgorithm) ? "RSA" : this.publicKeyAlgorithm;
                // An empty algorithm means RSA, and a CSP text containing "DSS" means DSA
                // regardless of the algorithm.
                KeyContainer key = CertificateEncoding.CreateKeyFromAlgorithm((this.csp.Contains("DSS") ? "DSA" : algorithm), this.keyLength);
                key.SetKeyName(keyName);
                this.keyStore.AddKeyEntry(key);
            }
            catch (Exception ex) {
                throw new PgpException(202, ("Key creation failed: " + PgpException.GetMessage(ex)));
            }
        }
        
        /// <summary>
        /// Always throws PlatformUnavailableError naming the framework; value is not used.
        /// </summary>
        internal void ThrowUnsupportedImport(string value) {
            throw new PgpException(PlatformUnavailableError, ("Functionality not available on " + (PlatformInfo.GetFrameworkName() + ".")));
        }
        
        internal string GetPlaceholderValue(KeyContainer key, string first, string second) {
            return "";
        }
        
        /// <summary>
        /// Builds a PEM certificate request for subject, carrying requested extensions as a PKCS#9
        /// extension request attribute. Any failure is rethrown as error 285 with the original
        /// exception kept.
        /// </summary>
        internal string CreateCsr(string subject, string keyName) {
            try {
                ObjectList attributes = new ObjectList();
                BerCodec extensions = null;
                KeyContainer key = null;
                // Extensions of the current certificate come first, each as a sequence of OID and
                // octet string; the subject alternative names, key usage and extended key usage
                // settings follow in that order.
                for (int i = 0; (i < this.certificateExtensions.GetCount()); i = (i + 1)) {
                    RecordedData extension = ((RecordedData)(this.certificateExtensions[i]));
                    BerCodec entry = new BerCodec();
                    entry.SetSequenceTag();
                    entry.WriteObjectId(extension.GetText());
                    entry.WriteOctetString(extension.GetData());
                    // The outer sequence is created on the first entry only, so a request with no
                    // extensions gets no extension attribute at all.
                    if ((extensions == null)) {
                        extensions = new BerCodec();
                        extensions.SetSequenceTag();
                    }
                    extensions.WriteBuffer(entry);
                }
                if ((!StringHelper.IsEmpty(this.requestSubjectAltNames))) {
                    GeneralNameList altNames = CertificateEncoding.ParseSubjectAltNames(this.requestSubjectAltNames);
                    BerCodec entry = new BerCodec();
                    entry.SetSequenceTag();
                    entry.WriteObjectId("2.5.29.17");
                    entry.WriteOctetString(altNames.GetEncoded());
                    if ((extensions == null)) {
                        extensions = new BerCodec();
                        extensions.SetSequenceTag();
                    }
                    extensions.WriteBuffer(entry);
                }
                // Key usage is added only for flags above zero, encoded as a two-byte bit string
                // as in CertUsageFlags.
                if ((this.requestUsageFlags > 0)) {
                    Asn1BitString usage = new Asn1BitString();
                    usage.content = StringHelper.ToBigEndian(this.requestUsageFlags, 2);
                    BerCodec entry = new BerCodec();
                    entry.SetSequenceTag();
                    entry.WriteObjectId("2.5.29.15");
                    entry.WriteOctetString(usage.GetEncoded());
                    if ((extensions == null)) {
                        extensions = new BerCodec();
                        extensions.SetSequenceTag();
                    }
                    extensions.WriteBuffer(entry);
                }
                if ((!StringHelper.IsEmpty(this.requestExtendedKeyUsage))) {
                    BerCodec entry = new BerCodec();
                    entry.SetSequenceTag();
                    entry.WriteObjectId("2.5.29.37");
                    entry.WriteOctetString(CertificateEncoding.ParseKeyUsage(this.requestExtendedKeyUsage));
                    if ((extensions == null)) {
                        extensions = new BerCodec();
                        extensions.SetSequenceTag();
                    }
                    extensions.WriteBuffer(entry);
                }
                // The collected sequence is decoded back into an element so it can sit as the
                // single value of the extension request attribute.
                if ((extensions != null)) {
                    Attribute attribute = new Attribute();
                    IndefiniteElement element = new IndefiniteElement();
                    element.DecodeComplete(extensions.GetEncodedBytes());
                    attribute.AttributeType.Value = "1.2.840.113549.1.9.14";
                    attribute.Values.AddChild(element);
                    attributes.Add(attribute);
                }
                // Key choice order: the CSRKey alias first, then the stored key named keyName,
                // then a newly made key.
                key = this.keyStore.GetKeyByAlias("CSRKey");
                if ((key != null)) {
                    this.LogInfo("Using private key specified by the CSRKey setting.");
                }
                if (((key == null) && (!StringHelper.IsEmpty(keyName)))) {
                    key = this.keyStore.GetKeyByAlias(keyName);
                }
                // With no CSRKey and no stored key named keyName, a new key is made here and never
                // kept, so the private key for the request cannot be got back through this class.
                if ((key == null)) {
                    string algorithm = StringHelper.IsEmpty(this.publicKeyAlgorithm) ? "RSA" : this.publicKeyAlgorithm;
                    key = CertificateEncoding.CreateKeyFromAlgorithm((this.csp.Contains("DSS") ? "DSA" : algorithm), this.keyLength);
                }
                // The request is signed with the chosen key and signatureAlgorithm, then PEM
                // encoded with the CERTIFICATE REQUEST label and returned as text.
                return StringHelper.ToText(StringHelper.PemEncode(CertificateEncoding.CreateCertificateRequest(key, subject, this.signatureAlgorithm, attributes).GetEncoded(), "CERTIFICATE REQUEST"));
            }
            catch (Exception ex) {
                throw new PgpException(ex, 285, ex.Message);
            }
        }
        
        /// <summary>
        /// Signs csr with the current certificate, which must be set. The certificate's store
        /// session is tried first; an empty result or an exception there falls back to
        /// CertificateEncoding.SignCertificateRequest, and only a failure of the fallback is
        /// raised, as error 202.
        /// </summary>
        internal string SignCsr(byte[] csr, int serialNumber) {
            string signed = "";
            IMessageSession session = this.certificate.GetStore();
            try {
                signed = session.CreateSignedCertificate(csr, serialNumber, this.validityOffset, this.validityTime, this.signatureAlgorithm);
                if ((!StringHelper.IsEmpty(signed))) {
                    return signed;
                }
            }
            catch (Exception ex) {
                // The first failure is only logged so the fallback still runs.
                this.LogInfo(("CSR signing via Windows API failed: " + PgpException.GetMessage(ex)));
            }
            try {
                signed = CertificateEncoding.SignCertificateRequest(csr, serialNumber, this.validityOffset, this.validityTime, this.certificate, this.signatureAlgorithm);
            }
            catch (Exception ex) {
                throw new PgpException(202, ("CSR signing failed: " + PgpException.GetMessage(ex)));
            }
            return signed;
        }
        
        /// <summary>
        /// Parses csr into the current certificate and returns the subject through the one-element
        /// array. The field is set directly, so certificateExtensions are not reloaded from it.
        /// </summary>
        internal string LoadPfxCertificate(string csr) {
            string[] subject = new string[1];
            this.certificate = CertificateEncoding.ParseCsr(csr, subject);
            return subject[0];
        }
        
        /// <summary>
        /// Imports a signed request into the store opened from the current settings, using keyName,
        /// csp and keyType. The session is closed in finally even when the import throws.
        /// </summary>
        internal void ImportSignedCsr(byte[] data, string keyName) {
            IMessageSession session = this.OpenCertificateStore();
            // When data starts with the bytes StringHelper.FromHexString gives for the PKCS7
            // header text, it is opened as store type 12 and replaced by that store's root
            // certificate before import.
            if (ByteBuffer2.StartsWith(data, StringHelper.FromHexString("-----BEGIN PKCS7-----"))) {
                this.LogInfo("Decoding signed CSR from PKCS#7 format.");
                Pkcs7CertificateStore pkcs7 = new Pkcs7CertificateStore();
                pkcs7.OpenStore(12, data, "");
                data = pkcs7.GetRootCertificate();
            }
            try {
                this.LogInfo("Importing signed CSR into current certificate store.");
                session.ImportPrivateKey(data, keyName, this.csp, this.keyType);
            }
            finally {
                session.CloseStore();
            }
            this.LogInfo("Successfully imported signed CSR into current certificate store.");
        }
        
        internal string ThrowUnsupportedExport() {
            throw new PgpException(PlatformUnavailableError, ("Functionality not available on " + PlatformInfo.GetFrameworkName()) 
                            + ".");
        }
        
        /// <summary>
        /// Reads UTF-8 text up to the first zero byte found by ByteBuffer2.IndexOf.
        /// </summary>
        private string ReadNullTerminated(byte[] data) {
            int length = ByteBuffer2.IndexOf(data, new byte[1]);
            return StringHelper.GetUtf8String(data, 0, length);
        }
        
        internal void Reset() {
            this.ResetFields();
        }
        
        /// <summary>
        /// Clears only the certificate and store settings and draws a new serial seed; key length,
        /// formats, extensions, keys and log level keep their values across Reset.
        /// </summary>
        private void ResetFields() {
            this.SetCertificate(null);
            this.storeType = 0;
            this.storeData = StringHelper.GetBytes("MY");
            this.password = "";
            this.issuerName = "";
            this.GetLength(Convert.ToString(System.DateTime.Now.Ticks));
        }
        
        internal string ThrowUnsupportedList() {
            throw new PgpException(PlatformUnavailableError, ("Functionality not available on " + PlatformInfo.GetFrameworkName()) 
                            + ".");
        }
        
        internal string ThrowUnsupportedDelete() {
            throw new PgpException(PlatformUnavailableError, ("Functionality not available on " + PlatformInfo.GetFrameworkName()) 
                            + ".");
        }
        
        /// <summary>
        /// Splits value on commas through StringHelper.Split and joins the parts back with commas.
        /// </summary>
        private string NormalizeList(string value) {
            return StringHelper.Join(StringHelper.Split(value, ",", true, false), ",");
        }
        
        /// <summary>
        /// Lists certificates of the configured store into a fresh text buffer and returns it; each
        /// entry is also raised on the sink when there is one.
        /// </summary>
        internal string ListCertificates() {
            this.listOutput = new StringWriter();
            IMessageSession session = null;
            // Store type 20 scans token slots with storeData as text and password; each key found
            // is written with its subject, common name, serial and private-key flag.
            if ((this.storeType == 20)) {
                Pkcs11TokenManager tokens = new Pkcs11TokenManager(null, new object());
                try {
                    tokens.ScanAllSlots(StringHelper.DecodeUtf8(this.storeData), this.password);
                    ObjectList keys = tokens.GetKeyList();
                    for (int i = 0; (i < keys.GetCount()); i = (i + 1)) {
                        CertificateManager2 entry = ((CertificateManager2)(keys.Get(i)));
                        this.WriteExtendedEntry(entry.GetCertData(), entry.GetSubjectNameText(), entry.GetCommonName(), entry.GetSerialNumber(), entry.HasPrivateKey());
                    }
                }
                finally {
                    tokens.IsLegacyPlatformSecurity();
                }
                return this.listOutput.ToString();
            }
            else {
                // Other types open a store session and hand it this manager to read entries into;
                // the session is closed in finally.
                session = this.OpenCertificateStore();
                try {
                    session.ReadCertificates(this);
                }
                finally {
                    session.CloseStore();
                }
                return this.listOutput.ToString();
            }
        }
        
        /// <summary>
        /// Opens a store session matching storeType with storeData and password, logging the type,
        /// a masked password and, at log level 3, the store content.
        /// </summary>
        private IMessageSession OpenCertificateStore() {
            this.LogInfo((("Opening certificate store: \nStore Type: " + CertificateEncoding.GetFormatName(this.storeType)) 
                            + ("\nPassword: " + MaskSecret(this.password))));
            this.LogCertificateData(this.storeData, "Store content");
            IMessageSession session = null;
            // The checks run in this order: 11 and 12 to PKCS#7, 0 and 1 to the system store, any
            // other value of 6 or more to the private key store, 2 and 3 to PKCS#12. Types 4 and 5
            // and negative values throw error 271.
            if ((this.storeType == 11 || this.storeType == 12)) {
                session = new Pkcs7CertificateStore();
            }
            else {
                if ((this.storeType == 0 || this.storeType == 1)) {
                    session = new CertificateStore();
                }
                else {
                    if ((this.storeType >= 6)) {
                        session = new PrivateKeyStore();
                    }
                    else {
                        if ((this.storeType == 3 || this.storeType == 2)) {
                            session = new Pkcs12Store();
                        }
                        else {
                            throw new PgpException(271, "Store type not supported.");
                        }
                    }
                }
            }
            session.OpenStore(this.storeType, this.storeData, this.password);
            this.LogInfo("Successfully opened certificate store.");
            return session;
        }
        
        /// <summary>
        /// Writes each certificate of the current certificate's chain to a fresh buffer and returns
        /// it; throws 272 when no certificate is set.
        /// </summary>
        internal string DescribeCertificateChain() {
            if ((this.certificate == null)) {
                string message = "A certificate must be specified prior to this operation.";
                throw new PgpException(272, message);
            }
            this.listOutput = new StringWriter();
            // Flags and usage stay 0, so every line ends with two zero columns.
            int flags = 0;
            int usage = 0;
            foreach (CertificateManager2 entry in this.certificate.GetChainFromStore()) {
                this.WriteStoreEntry(entry.GetKeyBytes(), entry.GetSubjectNameText(), entry.GetCommonName(), entry.GetSerialNumber(), flags, usage);
            }
            return this.listOutput.ToString();
        }
        
        /// <summary>
        /// Only a session that is a CertificateStore can export PFX; any other session gives error
        /// 288.
        /// </summary>
        private byte[] ExportPfx(string exportPassword) {
            IMessageSession session = this.certificate.GetStore();
            if ((session is CertificateStore)) {
                return session.ExportPfx(exportPassword);
            }
            throw new PgpException(288, "Cannot export certificate to PFX.");
        }
        
        /// <summary>
        /// Store enumeration callback: writes the store name read as UTF-16 from unmanaged memory,
        /// and returns true to continue only while the base class has no LastError.
        /// </summary>
        private bool OnStoreEnumerated(IntPtr name, uint flags, IntPtr info, IntPtr reserved, IntPtr argument) {
            this.WriteLogLine(System.Runtime.InteropServices.Marshal.PtrToStringUni(name));
            return (base.LastError == null);
        }
        
        /// <summary>
        /// One tab-separated line per entry, with flags and usage in lower-case hex; flags 255 and
        /// usage 16 give "ff" and "10".
        /// </summary>
        internal void WriteStoreEntry(byte[] data, string subject, string name, string serial, int flags, int usage) {
            if ((this.sink != null)) {
                this.sink.RaiseBlockReceived(data, subject, name, serial, flags, usage);
            }
            this.listOutput.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", subject, name, serial, flags, usage);
        }
        
        /// <summary>
        /// Like WriteStoreEntry, but the last column is the private-key flag written as True or
        /// False.
        /// </summary>
        internal void WriteExtendedEntry(byte[] data, string subject, string name, string serial, bool hasPrivateKey) {
            if ((this.sink != null)) {
                this.sink.RaiseDataFlagged(data, subject, name, serial, hasPrivateKey);
            }
            this.listOutput.WriteLine("{0}\t{1}\t{2}\t{3}", subject, name, serial, hasPrivateKey);
        }
        
        internal void WriteEntry(string name, int code, string value, int flags) {
            if ((this.sink != null)) {
                this.sink.RaiseRecordAdded(name, code, value, flags);
            }
            this.listOutput.WriteLine("{0}\t{1}\t{2}\t{3}", name, code, value, flags);
        }
        
        /// <summary>
        /// Status codes go only to the sink; nothing is written to the list buffer.
        /// </summary>
        public override void WriteTokenCode(int code, string text) {
            if ((this.sink != null)) {
                this.sink.RaiseStatusText(code, text);
            }
        }
        
        /// <summary>
        /// The line is both raised on the sink and appended to the list buffer.
        /// </summary>
        internal void WriteLogLine(string line) {
            if ((this.sink != null)) {
                this.sink.RaiseMessage(line);
            }
            this.listOutput.WriteLine(line);
        }
        
        internal void ReportEvent(int level, string message, string category) {
            if ((this.sink != null)) {
                this.sink.RaiseItemAdded(level, message, category);
            }
        }
        
        /// <summary>
        /// Logs certificate content at level 3 only. When data decodes to the path of an existing
        /// file, that file's bytes are logged instead, and binary data is encoded first so the log
        /// gets text.
        /// </summary>
        public void LogCertificateData(byte[] data, string label) {
            if ((this.logLevel < 3)) {
                return;
            }
            if (File.Exists(StringHelper.DecodeUtf8(data))) {
                data = CertificateEncoding.ReadFileBytes2(StringHelper.DecodeUtf8(data));
            }
            if (StringHelper.IsBinaryEncoding(data)) {
                data = StringHelper.Encode(1, data);
            }
            this.LogMessage(3, (label + (": \n" + StringHelper.ToText(data))), "Certificate Store");
        }
        
        public void LogInfo(string message) {
            this.LogMessage(1, message, "Info");
        }
        
        /// <summary>
        /// Drops messages above logLevel and removes one trailing CRLF; with logLevel 1, LogInfo
        /// messages pass and level 3 content is dropped.
        /// </summary>
        public void LogMessage(int level, string message, string category) {
            if ((level > this.logLevel)) {
                return;
            }
            if ((message.EndsWith("\r\n", System.StringComparison.Ordinal) == true)) {
                message = message.Substring(0, (message.Length - 2));
            }
            this.ReportEvent(level, message, category);
        }
        
        /// <summary>
        /// Any non-empty secret logs as eight asterisks, so the log never shows its length; null or
        /// empty logs as nothing.
        /// </summary>
        private static string MaskSecret(string secret) {
            return string.IsNullOrEmpty(secret) ? "" : "********";
        }
        
        /// <summary>
        /// Maps import action values 1 to 7 to their Windows store constant names for the log;
        /// other values get a fixed message.
        /// </summary>
        private string DescribeImportAction(int action) {
            if ((action == 1)) {
                return "CERT_STORE_ADD_NEW";
            }
            if ((action == 2)) {
                return "CERT_STORE_ADD_USE_EXISTING ";
            }
            if ((action == 3)) {
                return "CERT_STORE_ADD_REPLACE_EXISTING";
            }
            if ((action == 4)) {
                return "CERT_STORE_ADD_ALWAYS";
            }
            if ((action == 5)) {
                return "CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES";
            }
            if ((action == 6)) {
                return "CERT_STORE_ADD_NEWER";
            }
            if ((action == 7)) {
                return "CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES";
            }
            return "Unknown import certificate action value.";
        }
        
        /// <summary>
        /// Updates the first custom extension with this OID: a null or empty value removes it, any
        /// other value replaces its data. With no matching entry a new one is appended with false
        /// as its last constructor argument.
        /// </summary>
        private void SetCustomExtension(string oid, byte[] value) {
            for (int i = 0; (i < this.customExtensions.GetCount()); i = (i + 1)) {
                RecordedData extension = ((RecordedData)(this.customExtensions.Get(i)));
                if (oid.Equals(extension.GetText())) {
                    if (((value == null) 
                                || (value.Length == 0))) {
                        this.customExtensions.RemoveIndex(i);
                        return;
                    }
                    ((RecordedData)(this.customExtensions.Get(i))).SetData(value);
                    return;
                }
            }
            this.customExtensions.Add(new RecordedData(oid, value, false));
        }
        
        /// <summary>
        /// Returns the data of the first custom extension with this OID, or null when none matches.
        /// </summary>
        private byte[] GetCustomExtension(string oid) {
            for (int i = 0; (i < this.customExtensions.GetCount()); i = (i + 1)) {
                RecordedData extension = ((RecordedData)(this.customExtensions.Get(i)));
                if (oid.Equals(extension.GetText())) {
                    return extension.GetData();
                }
            }
            return null;
        }
        
        private sealed class StoreHandleState {
            
            public PrivateKeyStore Store;
            
            public long Handle;
        }
    }
}
