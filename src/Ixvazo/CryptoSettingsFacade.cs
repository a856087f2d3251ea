/*
 * Wraps one As4ClientSession, created in the constructor with fixed defaults, and exposes its
 * settings, several CertificateManager2 slots and several index-addressed lists as flat get and
 * set methods. Most setters and the code-to-name converters catch PgpException and rethrow it
 * wrapped in CryptoException. Single-call getters and the list add, remove and clear methods let
 * exceptions pass unchanged. Integer codes and their upper-case names are translated by switch
 * tables in both directions, and an unknown code or name ends as CryptoException. Byte arrays
 * handed to setters are cloned before they reach the session. The WriteFileState and Forward
 * methods relay calls to the IFileSender given at construction or through SetCallbacks, and do
 * nothing while that sender is null.
 */
using System;
using System.IO;

namespace Ixvazo {
    /// <summary>
    /// Implements IFileStateWriter and IBaseWriter2 and hands itself to the session as the first
    /// constructor argument. IDisposable is met by Dispose, which disposes that session and leaves
    /// the facade unusable for anything but the relays.
    /// </summary>
    class CryptoSettingsFacade : IFileStateWriter, IBaseWriter2, System.IDisposable {
        /// <summary>
        /// Public int constants. As C# const values they are copied into calling assemblies at
        /// compile time, so changing one means rebuilding callers. Several share a value:
        /// ModeDefault, FlagOff, OptionZero and StateOff are all 0; ModeAlternate, FlagOn,
        /// OptionOne and StateOn are all 1; LevelThree and OptionTwo are both 2. A received int
        /// cannot tell which of these names it came from.
        /// </summary>
        public const int ModeDefault = 0;
        public const int ModeAlternate = 1;
        public const int FlagOff = 0;
        public const int FlagOn = 1;
        public const int LevelThree = 2;
        public const int OptionZero = 0;
        public const int OptionOne = 1;
        public const int OptionTwo = 2;
        public const int StateOff = 0;
        public const int StateOn = 1;
        
        /// <summary>
        /// The one session every accessor delegates to. It is assigned once in the constructor,
        /// stays null if constructing it throws PgpException, and is set back to null by Dispose.
        /// No accessor checks it for null before use, so any call after Dispose throws
        /// NullReferenceException.
        /// </summary>
        As4ClientSession session;
        /// <summary>
        /// Optional target for the relay methods at the end of the class. Null is allowed and turns
        /// every relay into a no-op. Only the constructor and SetCallbacks assign it; Dispose
        /// leaves it as it is.
        /// </summary>
        IFileSender sender;
        
        /// <summary>
        /// Chains to the two-argument constructor with a null sender and a null lock object, so the
        /// relays are silent until SetCallbacks supplies a sender, and this instance becomes the
        /// session's syncRoot argument.
        /// </summary>
        public CryptoSettingsFacade() : this(null) {
        }
        
        /// <summary>
        /// Chains on with a null syncRoot; the three-argument constructor then substitutes this
        /// instance.
        /// </summary>
        public CryptoSettingsFacade(IFileSender callbacks) : this(callbacks, null) {
        }
        
        /// <summary>
        /// Stores the sender first, so the field already holds its value if the session calls back
        /// into this object while it is being built or configured below. callbacks may be null.
        /// </summary>
        public CryptoSettingsFacade(IFileSender callbacks, System.Object syncRoot) {
            this.sender = callbacks;
            try {
                // A null syncRoot is replaced by this facade, so the session's second argument is
                // never null; the facade is also the first argument. If the As4ClientSession
                // constructor throws PgpException, the catch below swallows it and the session
                // field keeps its default of null.
                this.session = new As4ClientSession(this, syncRoot == null ? ((object) (this)) : syncRoot);
                // The default calls run in sequence inside one try. A PgpException from any of
                // them is discarded by the empty catch, so construction still succeeds but that
                // setting and every later one in this list keep whatever value the session had
                // before. Each value set here can later be changed through a facade setter;
                // SetPrivateKeyPath writes this agreement reference.
                this.session.SetAgreementRef("");
                // Same slot SetFilePath writes later.
                this.session.SetAsyncReceiptInfoDir("");
                // Compression code 0 is the value SetCompressionKindName maps from NONE, so a new
                // facade starts uncompressed by that table's naming.
                this.session.SetCompressionType(0);
                // Same slot SetLocalName writes.
                this.session.SetConversationId("");
                // Default encryption algorithm name; SetStoreCode overwrites it, while
                // GetStoreCode reads session.GetHost() instead.
                this.session.SetEncryptionAlgorithm("AES128GCM");
                // Same slot SetLogPath writes and GetLogPath reads.
                this.session.SetTempDir("");
                this.session.SetLogDirectory("");
                // Same slot SetCacheDirectory writes.
                this.session.SetMpc("");
                // Profile 0 is what SetCacheModeName maps from STANDARD.
                this.session.SetProfile(0);
                // Message type 0 is what SetModeName maps from SYNC.
                this.session.SetPackageMessageType(0);
                // Same slot SetUdAddress writes.
                this.session.SetRefToMessageId("");
                // Default service and action URIs; SetUsAddress and SetUiAddress replace them, and
                // SetUjAddress replaces the service type cleared just below.
                this.session.SetService("http://docs.oasis-open.org/ebxml-msg/as4/200902/service");
                this.session.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action");
                this.session.SetServiceType("");
                // Default hash name; GetUgAddress and SetUgAddress read and write this same
                // setting through the SignatureHashAlgorithm members.
                this.session.SetSignatureHashAlgorithm("sha-256");
                // Timeout of 60; SetDigestKind writes this value through SetTimeoutSeconds and
                // GetDigestKind reads it back through GetTimeoutSeconds.
                this.session.SetTimeoutSeconds(60);
                this.session.SetPassword("");
                // Password type 0 is what SetSignatureKindName maps from DIGEST.
                this.session.SetPasswordType(0);
                this.session.SetUser("");
                // Empty URL; SetSignatureTag writes it, while GetSignatureTag reads a URL through
                // the HttpRequestClient view of the session.
                this.session.SetUrl("");
            }
            catch (PgpException) {}
        }
        
        /// <summary>
        /// Disposes the session at most once: the null check makes a second call a no-op, and the
        /// null assignment afterwards is what makes later calls fail with NullReferenceException
        /// rather than reach a disposed session. The relays keep working after Dispose because they
        /// use only the sender field.
        /// </summary>
        public void Dispose() {
            if (this.session != null) {
                this.session.Dispose();
                this.session = null;
            }
        }
        
        /// <summary>
        /// Replaces or clears the relay target at any time; passing null silences every relay. The
        /// session is not touched, so this can be called before or after any other setter.
        /// </summary>
        public void SetCallbacks(IFileSender callbacks) {
            this.sender = callbacks;
        }
        
        /// <summary>
        /// Returns session.GetResponseHeaders() as is. Like the other plain getters it has no try,
        /// so any exception from the session, including PgpException, reaches the caller unwrapped.
        /// </summary>
        public System.String GetKeyStoreName() {
            return this.session.GetResponseHeaders();
        }
        
        /// <summary>
        /// Writes through SetAgreementRef, the slot the constructor set to an empty string. The try
        /// converts PgpException to CryptoException, which is the pattern every wrapped setter in
        /// this class follows. No getter in this class reads this slot back.
        /// </summary>
        public void SetPrivateKeyPath(System.String value) {
            try {
                this.session.SetAgreementRef(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes null as the from-party object. The signing-key accessors below read through
        /// session.GetFrom() and dereference its result directly, so they throw
        /// NullReferenceException whenever GetFrom() returns null.
        /// </summary>
        public void ClearPrivateKey() {
            try {
                this.session.SetFromParty(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a NamespacedPairs built with no arguments, giving the signing-key accessors an
        /// object to work on before any values are supplied.
        /// </summary>
        public void SetEmptyPrivateKey() {
            try {
                this.session.SetFromParty(new NamespacedPairs());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Builds a new NamespacedPairs from key and value and passes it to SetFromParty; each call
        /// hands over a fresh object rather than editing the existing one, so values set earlier
        /// through the alias, password or certificate setters are not carried over into it.
        /// </summary>
        public void SetPrivateKeyFile(System.String key, System.String value) {
            try {
                this.session.SetFromParty(new NamespacedPairs(key, value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Three-argument form of the same replacement: namespaceUri becomes the third constructor
        /// argument, the one GetSigningKeyCertificate later reads through GetNamespaceUri.
        /// </summary>
        public void SetPrivateKeyFileAndAlias(System.String key, System.String value, System.String namespaceUri) {
            try {
                this.session.SetFromParty(new NamespacedPairs(key, value, namespaceUri));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The signing-key trio maps onto session.GetFrom(): alias is GetFirstKey, password is
        /// GetFirstValue and certificate is GetNamespaceUri. Getters are unwrapped; setters convert
        /// PgpException to CryptoException.
        /// </summary>
        public System.String GetSigningKeyAlias() {
            return this.session.GetFrom().GetFirstKey();
        }
        
        /// <summary>
        /// Edits the first key of whatever GetFrom() returns instead of replacing the object, so
        /// the other two values stay as they are.
        /// </summary>
        public void SetSigningKeyAlias(System.String value) {
            try {
                this.session.GetFrom().SetFirstKey(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSigningKeyPassword() {
            return this.session.GetFrom().GetFirstValue();
        }
        
        /// <summary>
        /// Edits the first value in place; GetSigningKeyPassword reads the same member back.
        /// </summary>
        public void SetSigningKeyPassword(System.String value) {
            try {
                this.session.GetFrom().SetFirstValue(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSigningKeyCertificate() {
            return this.session.GetFrom().GetNamespaceUri();
        }
        
        /// <summary>
        /// Edits the namespace URI in place; SetPrivateKeyFileAndAlias sets the same member at
        /// construction.
        /// </summary>
        public void SetSigningKeyCertificate(System.String value) {
            try {
                this.session.GetFrom().SetNamespaceUri(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes null through SetToParty. The encryption-key accessors below read
        /// session.GetUserAgent() rather than a to-party getter, and throw NullReferenceException
        /// if that returns null.
        /// </summary>
        public void ClearEncryptionKey() {
            try {
                this.session.SetToParty(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs an empty NamespacedPairs through SetToParty.
        /// </summary>
        public void SetEmptyEncryptionKey() {
            try {
                this.session.SetToParty(new NamespacedPairs());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Replaces the to-party object with new NamespacedPairs(key, value);
        /// SetEncryptionKeyFileAndAlias adds namespaceUri as a third argument.
        /// </summary>
        public void SetEncryptionKeyFile(System.String key, System.String value) {
            try {
                this.session.SetToParty(new NamespacedPairs(key, value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetEncryptionKeyFileAndAlias(System.String key, System.String value, System.String namespaceUri) {
            try {
                this.session.SetToParty(new NamespacedPairs(key, value, namespaceUri));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Alias, password and certificate map onto GetUserAgent()'s first key, first value and
        /// namespace URI, mirroring the signing-key trio on GetFrom(). Getters do not wrap
        /// exceptions.
        /// </summary>
        public System.String GetEncryptionKeyAlias() {
            return this.session.GetUserAgent().GetFirstKey();
        }
        
        /// <summary>
        /// Edits the first key on the object GetUserAgent() returns; the other two members keep
        /// their values.
        /// </summary>
        public void SetEncryptionKeyAlias(System.String value) {
            try {
                this.session.GetUserAgent().SetFirstKey(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetEncryptionKeyPassword() {
            return this.session.GetUserAgent().GetFirstValue();
        }
        
        /// <summary>
        /// Edits the first value in place; GetEncryptionKeyPassword reads it back through
        /// GetFirstValue.
        /// </summary>
        public void SetEncryptionKeyPassword(System.String value) {
            try {
                this.session.GetUserAgent().SetFirstValue(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetEncryptionKeyCertificate() {
            return this.session.GetUserAgent().GetNamespaceUri();
        }
        
        /// <summary>
        /// Edits the namespace URI in place; GetEncryptionKeyCertificate reads it back.
        /// </summary>
        public void SetEncryptionKeyCertificate(System.String value) {
            try {
                this.session.GetUserAgent().SetNamespaceUri(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads through session.ResetRequestKind(), while SetFilePath writes through
        /// SetAsyncReceiptInfoDir; the two go through different session member names.
        /// </summary>
        public System.String GetFilePath() {
            return this.session.ResetRequestKind();
        }
        
        /// <summary>
        /// Writes the slot the constructor set to an empty string.
        /// </summary>
        public void SetFilePath(System.String value) {
            try {
                this.session.SetAsyncReceiptInfoDir(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Every payload setter builds a fresh CertificateManager2 and passes it to SetSigningCert,
        /// so one call replaces the whole object rather than editing it; this one passes null.
        /// </summary>
        public void ClearPayload() {
            try {
                this.session.SetSigningCert(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a CertificateManager2 built with no arguments, so the payload accessors have an
        /// object to edit field by field.
        /// </summary>
        public void SetEmptyPayload() {
            try {
                this.session.SetSigningCert(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Text form: the string goes to the single-string CertificateManager2 constructor
        /// unchanged.
        /// </summary>
        public void SetPayloadText(System.String value) {
            try {
                this.session.SetSigningCert(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Clones the array before construction so later changes to the caller's array do not reach
        /// the session; a null array is passed as null rather than cloned, since calling Clone on
        /// null would throw.
        /// </summary>
        public void SetPayloadBytes(byte[] value) {
            try {
                this.session.SetSigningCert(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// storeType, store, storePassword and subject go to the four-argument CertificateManager2
        /// constructor unchanged; storeType is not checked against the kind-name table here.
        /// </summary>
        public void SetPayloadWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Five-argument form: configuration is added after subject.
        /// </summary>
        public void SetPayloadWithFullMetadata(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Store given as a string and the certificate as bytes; only certBlob is cloned, null kept
        /// as null.
        /// </summary>
        public void SetPayloadBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Store itself given as bytes; storeBlob is cloned, the strings are passed as given.
        /// </summary>
        public void SetPayloadBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Store bytes plus subject and configuration; only storeBlob is cloned.
        /// </summary>
        public void SetPayloadBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Both arrays are cloned independently, each keeping null as null; for example a null
        /// storeBlob with a non-null certBlob passes null and a fresh copy of certBlob.
        /// </summary>
        public void SetPayloadBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetSigningCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Each payload accessor from here to SetKeyStoreSerialNumber works on whatever object
        /// GetIfModifiedSince returns, which is the object installed by SetSigningCert. They throw
        /// NullReferenceException if none is installed.
        /// </summary>
        public System.String GetPayloadText() {
            // Reads GetNotAfter() with no try, so nothing is rewrapped.
            return this.session.GetIfModifiedSince().GetNotAfter();
        }
        
        /// <summary>
        /// Returns the array from GetPublicBytes() without calling Clone here, unlike the byte
        /// setters, which clone on the way in.
        /// </summary>
        public byte[] GetPayloadBytes() {
            return this.session.GetIfModifiedSince().GetPublicBytes();
        }
        
        /// <summary>
        /// SetEncodedBytes, SetEncodedSegment and SetEncodedText all call SetKeyData on the same
        /// object. GetPayloadBytes reads through GetPublicBytes, a different member name, so these
        /// setters have no getter of the same member in this class.
        /// </summary>
        public void SetEncodedBytes(byte[] value) {
            try {
                this.session.GetIfModifiedSince().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes value, offset and length to StringHelper.CopyRange and stores its result through
        /// SetKeyData; no Clone is made here, and offset and length are not checked in this method.
        /// </summary>
        public void SetEncodedSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetIfModifiedSince().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Converts the string with StringHelper.ToBytes, then stores it through the same
        /// SetKeyData as the byte forms.
        /// </summary>
        public void SetEncodedText(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only: returns GetNotBefore(); no setter in this class writes that member.
        /// </summary>
        public System.String GetEncodedString() {
            return this.session.GetIfModifiedSince().GetNotBefore();
        }
        
        /// <summary>
        /// GetDecodedText and SetDecodedText form a read and write pair over the same ExtKeyUsage
        /// member.
        /// </summary>
        public System.String GetDecodedText() {
            return this.session.GetIfModifiedSince().GetExtKeyUsage();
        }
        
        /// <summary>
        /// Writes SetExtKeyUsage; PgpException becomes CryptoException.
        /// </summary>
        public void SetDecodedText(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The getters from here to GetEncoding are read-only, each returning one member of the
        /// current object: GetMd5Fingerprint, GetCommonName, GetPrivateKeyExport, HasPrivateKey,
        /// GetPrivateKeyInfo and GetPrivateKeyExportXml.
        /// </summary>
        public System.String GetEncodingName() {
            return this.session.GetIfModifiedSince().GetMd5Fingerprint();
        }
        
        public System.String GetContentType() {
            return this.session.GetIfModifiedSince().GetCommonName();
        }
        
        public System.String GetMimeType() {
            return this.session.GetIfModifiedSince().GetPrivateKeyExport();
        }
        
        /// <summary>
        /// Returns HasPrivateKey() of the current object as a Boolean.
        /// </summary>
        public System.Boolean IsCompressed() {
            return this.session.GetIfModifiedSince().HasPrivateKey();
        }
        
        public System.String GetCharset() {
            return this.session.GetIfModifiedSince().GetPrivateKeyInfo();
        }
        
        public System.String GetEncoding() {
            return this.session.GetIfModifiedSince().GetPrivateKeyExportXml();
        }
        
        /// <summary>
        /// Reads GetKeyAlgorithmName(), while SetHashName writes through SetStorePasswordIfOpen, a
        /// different member.
        /// </summary>
        public System.String GetHashName() {
            return this.session.GetIfModifiedSince().GetKeyAlgorithmName();
        }
        
        /// <summary>
        /// Writes through SetStorePasswordIfOpen; GetKeyFormat reads the store password through
        /// GetStorePassword.
        /// </summary>
        public void SetHashName(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Returns GetVersion() as an int.
        /// </summary>
        public int GetIterationCount() {
            return this.session.GetIfModifiedSince().GetVersion();
        }
        
        /// <summary>
        /// Read-only: returns GetSerialNumber().
        /// </summary>
        public System.String GetSaltText() {
            return this.session.GetIfModifiedSince().GetSerialNumber();
        }
        
        /// <summary>
        /// Read-only: returns GetSignature().
        /// </summary>
        public System.String GetSaltFormat() {
            return this.session.GetIfModifiedSince().GetSignature();
        }
        
        /// <summary>
        /// Returns GetCertData() without cloning; SetRawKey, SetRawKeySegment and SetRawKeyText all
        /// write that member through SetCertData.
        /// </summary>
        public byte[] GetRawKey() {
            return this.session.GetIfModifiedSince().GetCertData();
        }
        
        /// <summary>
        /// Clones the input like the other byte setters; null stays null.
        /// </summary>
        public void SetRawKey(byte[] value) {
            try {
                this.session.GetIfModifiedSince().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Range form: StringHelper.CopyRange builds the stored array from value, offset and
        /// length.
        /// </summary>
        public void SetRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetIfModifiedSince().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// String form: StringHelper.ToBytes converts value before SetCertData.
        /// </summary>
        public void SetRawKeyText(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetKeyFormat and SetKeyFormat form a pair over GetStorePassword and SetStorePassword.
        /// </summary>
        public System.String GetKeyFormat() {
            return this.session.GetIfModifiedSince().GetStorePassword();
        }
        
        /// <summary>
        /// Writes SetStorePassword, the member SetHashName reaches only through
        /// SetStorePasswordIfOpen.
        /// </summary>
        public void SetKeyFormat(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Raw integer store type with no range check; GetKeyStoreKindName translates it and
        /// SetKeyStoreKind writes it back.
        /// </summary>
        public int GetKeyStoreKind() {
            return this.session.GetIfModifiedSince().GetStoreType();
        }
        
        /// <summary>
        /// Maps the code to its name: 0 USER through 22 BCFKSBLOB, plus 99 AUTO, 24 entries in all.
        /// Any other value, for example 23 or -1, raises PgpException inside the try, which the
        /// catch rewraps as CryptoException whose message names the value.
        /// </summary>
        public System.String GetKeyStoreKindName() {
            try {
                // The read happens inside the try, but GetKeyStoreKind itself has no wrapper, and
                // only PgpException is caught here; a NullReferenceException from a missing object
                // passes through unchanged.
                int kind = this.GetKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    // Codes 23 to 98 fall here as well, since only 0 to 22 and 99 have cases.
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes the code straight to SetStoreType without checking it against the name table, so
        /// a value GetKeyStoreKindName rejects can still be stored.
        /// </summary>
        public void SetKeyStoreKind(int value) {
            try {
                this.session.GetIfModifiedSince().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Inverse of GetKeyStoreKindName, ending in SetKeyStoreKind with the matching code.
        /// </summary>
        public void SetKeyStoreKindName(System.String value) {
            try {
                // The explicit null check turns a null name into CryptoException, rather than the
                // NullReferenceException value.ToUpper() would throw.
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                // ToUpper with no arguments uses the current culture, making the match
                // case-insensitive: "pfxfile" becomes PFXFILE and stores 2, "auto" stores 99.
                switch (value.ToUpper()) {
                case "USER":
                    this.SetKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetKeyStoreKind(99);
                    break;
                
                default:
                    // The message quotes the original spelling, not the upper-cased one; the catch
                    // below converts it to CryptoException like the null case.
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetSubjectNameText(), whereas SetKeyStoreFormat writes through SetKeyAlias; the
        /// two go through different member names.
        /// </summary>
        public System.String GetKeyStoreFormat() {
            return this.session.GetIfModifiedSince().GetSubjectNameText();
        }
        
        public void SetKeyStoreFormat(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The next four getters are read-only views of the current object: GetSubjectAltNames,
        /// GetSubjectKeyHash, GetSubjectText and GetIssuerHash.
        /// </summary>
        public System.String GetKeyStorePath() {
            return this.session.GetIfModifiedSince().GetSubjectAltNames();
        }
        
        public System.String GetKeyStoreId() {
            return this.session.GetIfModifiedSince().GetSubjectKeyHash();
        }
        
        public System.String GetKeyStoreAlias() {
            return this.session.GetIfModifiedSince().GetSubjectText();
        }
        
        public System.String GetKeyStoreSubject() {
            return this.session.GetIfModifiedSince().GetIssuerHash();
        }
        
        /// <summary>
        /// Issuer getter and setter both go through the KeyUsageName members.
        /// </summary>
        public System.String GetKeyStoreIssuer() {
            return this.session.GetIfModifiedSince().GetKeyUsageName();
        }
        
        public void SetKeyStoreIssuer(System.String value) {
            try {
                this.session.GetIfModifiedSince().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Serial-number pair is an int read and written through GetKeyUsageFlags and
        /// SetKeyUsageFlags.
        /// </summary>
        public int GetKeyStoreSerialNumber() {
            return this.session.GetIfModifiedSince().GetKeyUsageFlags();
        }
        
        public void SetKeyStoreSerialNumber(int value) {
            try {
                this.session.GetIfModifiedSince().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only: returns GetSignatureAlgorithm() of the current object.
        /// </summary>
        public System.String GetKeyStoreThumbprint() {
            return this.session.GetIfModifiedSince().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// Reads the int from session.GetRequestUrl(), while SetCompressionKind writes
        /// SetCompressionType; only codes 0 and 1 have names.
        /// </summary>
        public int GetCompressionKind() {
            return this.session.GetRequestUrl();
        }
        
        /// <summary>
        /// 0 gives NONE and 1 gives GZIP. Any other code raises PgpException inside the try, for
        /// example 2 gives "The Enum value '2' is invalid.", and leaves as CryptoException.
        /// </summary>
        public System.String GetCompressionKindName() {
            try {
                int kind = this.GetCompressionKind();
                switch (kind) {
                case 0:
                    return "NONE";
                
                case 1:
                    return "GZIP";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// No range check: any int goes to SetCompressionType, including codes the name getter
        /// rejects.
        /// </summary>
        public void SetCompressionKind(int value) {
            try {
                this.session.SetCompressionType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Case-insensitive through ToUpper: "gzip" stores 1 and "none" stores 0; null and unknown
        /// names become CryptoException through the catch.
        /// </summary>
        public void SetCompressionKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "NONE":
                    this.SetCompressionKind(0);
                    break;
                
                case "GZIP":
                    this.SetCompressionKind(1);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads session.GetReferer(); SetLocalName writes SetConversationId, the slot the
        /// constructor cleared to an empty string.
        /// </summary>
        public System.String GetLocalName() {
            return this.session.GetReferer();
        }
        
        /// <summary>
        /// PgpException from SetConversationId becomes CryptoException.
        /// </summary>
        public void SetLocalName(System.String value) {
            try {
                this.session.SetConversationId(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The tag methods cast the session to HttpRequestClient, so GetCookies binds to that
        /// type's member and its items are cast to Cookie. The entry methods further down call
        /// GetCookies on the session directly and cast items to NamedProperty. This method does no
        /// range check and no wrapping, so whatever the list throws for a bad index reaches the
        /// caller unchanged.
        /// </summary>
        public void RemoveTagAt(int index) {
            ((HttpRequestClient) this.session).GetCookies().RemoveAt(index);
        }
        
        /// <summary>
        /// Clears every tag; like the other add and remove calls it has no try.
        /// </summary>
        public void ClearTags() {
            ((HttpRequestClient) this.session).GetCookies().Clear();
        }
        
        /// <summary>
        /// Appends a Cookie built with no arguments, to be filled in with SetTagName and
        /// SetTagValue.
        /// </summary>
        public void AddEmptyTag() {
            ((HttpRequestClient) this.session).GetCookies().Add(new Cookie());
        }
        
        /// <summary>
        /// Appends new Cookie(name, value); after the call, the new tag's index is the count before
        /// it.
        /// </summary>
        public void AddTag(System.String name, System.String value) {
            ((HttpRequestClient) this.session).GetCookies().Add(new Cookie(name, value));
        }
        
        /// <summary>
        /// Current tag count; valid indexes for the per-tag methods are 0 to this value minus 1.
        /// </summary>
        public int GetTagCount() {
            return ((HttpRequestClient) this.session).GetCookies().Count;
        }
        
        /// <summary>
        /// GetTagName reads Domain(), while SetTagName writes SetName; the value SetTagName writes
        /// is read back by GetTagKind through Name().
        /// </summary>
        public System.String GetTagName(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Domain();
        }
        
        /// <summary>
        /// Reads Expires(); the value SetTagValue writes is read back by GetTagText through
        /// Value().
        /// </summary>
        public System.String GetTagValue(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Expires();
        }
        
        /// <summary>
        /// Returns Name(), the member SetTagName writes.
        /// </summary>
        public System.String GetTagKind(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Name();
        }
        
        /// <summary>
        /// The try converts only PgpException; the cast to Cookie throws InvalidCastException,
        /// unwrapped, if the item at index is another type.
        /// </summary>
        public void SetTagName(int index, System.String value) {
            try {
                ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).SetName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only Path() of the tag.
        /// </summary>
        public System.String GetTagOwner(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Path();
        }
        
        /// <summary>
        /// Read-only Secure() flag of the tag.
        /// </summary>
        public bool IsTagFlagged(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Secure();
        }
        
        /// <summary>
        /// Returns Value(), the member SetTagValue writes.
        /// </summary>
        public System.String GetTagText(int index) {
            return ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).Value();
        }
        
        /// <summary>
        /// Writes SetValue on the tag at index; PgpException becomes CryptoException.
        /// </summary>
        public void SetTagValue(int index, System.String value) {
            try {
                ((Cookie) ((HttpRequestClient) this.session).GetCookies()[index]).SetValue(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Attachments are EdiMessage items in the list returned by
        /// session.GetUsePlatformHttpClient(). Removal, clearing and adding run without a try, so
        /// exceptions from the list pass through unwrapped.
        /// </summary>
        public void RemoveAttachmentAt(int index) {
            this.session.GetUsePlatformHttpClient().RemoveAt(index);
        }
        
        /// <summary>
        /// Empties the attachment list in one call.
        /// </summary>
        public void ClearAttachments() {
            this.session.GetUsePlatformHttpClient().Clear();
        }
        
        /// <summary>
        /// Appends an EdiMessage built with no arguments.
        /// </summary>
        public void AddEmptyAttachment() {
            this.session.GetUsePlatformHttpClient().Add(new EdiMessage());
        }
        
        /// <summary>
        /// Clones data before constructing the EdiMessage, keeping null as null; name is the second
        /// constructor argument.
        /// </summary>
        public void AddAttachmentBytes(byte[] data, System.String name) {
            this.session.GetUsePlatformHttpClient().Add(new EdiMessage(data != null ? (byte[]) data.Clone() : null, name));
        }
        
        /// <summary>
        /// Passes the text straight to the EdiMessage string constructor; no byte conversion
        /// happens in this method.
        /// </summary>
        public void AddAttachmentText(System.String text, System.String name) {
            this.session.GetUsePlatformHttpClient().Add(new EdiMessage(text, name));
        }
        
        /// <summary>
        /// Number of attachments; valid indexes run from 0 to this value minus 1.
        /// </summary>
        public int GetAttachmentCount() {
            return this.session.GetUsePlatformHttpClient().Count;
        }
        
        /// <summary>
        /// Returns GetData() of the item without cloning; GetAttachmentDecoded turns the same bytes
        /// into text.
        /// </summary>
        public byte[] GetAttachmentBytes(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetData();
        }
        
        /// <summary>
        /// Decodes the item's GetData() bytes with TextEncoder.GetString, using the encoding name
        /// the session reports through GetEncodingName(); the same name is used for every index.
        /// PgpException from the lookup or decoding is rewrapped as CryptoException.
        /// </summary>
        public System.String GetAttachmentDecoded(int index) {
            try {
                return TextEncoder.GetString(((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetData(), this.session.GetEncodingName());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// SetAttachmentBytes, SetAttachmentSegment and SetAttachmentEncoded all call SetData on
        /// the item, so each replaces what the previous call passed.
        /// </summary>
        public void SetAttachmentBytes(int index, byte[] value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Takes a range of value through StringHelper.CopyRange; offset and length are not checked
        /// in this method.
        /// </summary>
        public void SetAttachmentSegment(int index, byte[] value, int offset, int length) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Converts the string with StringHelper.ToBytes; unlike GetAttachmentDecoded, no session
        /// encoding name is passed.
        /// </summary>
        public void SetAttachmentEncoded(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetAttachmentName and SetAttachmentName pair over ContentType.
        /// </summary>
        public System.String GetAttachmentName(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetContentType();
        }
        
        public void SetAttachmentName(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetContentType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetAttachmentType and SetAttachmentType pair over ContentName.
        /// </summary>
        public System.String GetAttachmentType(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetContentName();
        }
        
        public void SetAttachmentType(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetContentName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Casts the item's GetContentStream() result to Stream; a null result stays null through
        /// the cast.
        /// </summary>
        public Stream GetAttachmentStream(int index) {
            return (Stream) ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetContentStream();
        }
        
        /// <summary>
        /// The explicit cast requires the stream to be a ByteStream2 or null; any other Stream
        /// throws InvalidCastException before SetContentStream runs, and since only PgpException is
        /// caught, that exception reaches the caller unwrapped.
        /// </summary>
        public void SetAttachmentStream(int index, Stream stream) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetContentStream((ByteStream2) stream);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetAttachmentId and SetAttachmentId pair over FileName.
        /// </summary>
        public System.String GetAttachmentId(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetFileName();
        }
        
        public void SetAttachmentId(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetFileName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same as GetAttachmentStream but through GetSecondaryStream().
        /// </summary>
        public Stream GetAttachmentOutStream(int index) {
            return (Stream) ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetSecondaryStream();
        }
        
        /// <summary>
        /// Same ByteStream2 cast requirement as SetAttachmentStream, applied to the secondary
        /// stream.
        /// </summary>
        public void SetAttachmentOutStream(int index, Stream stream) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetSecondaryStream((ByteStream2) stream);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Int pair over GetPartCount and SetPartCount, with no range check.
        /// </summary>
        public int GetAttachmentFlags(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetPartCount();
        }
        
        public void SetAttachmentFlags(int index, int value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetPartCount(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Int pair over GetCurrentIndex and SetCurrentIndex.
        /// </summary>
        public int GetAttachmentLength(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetCurrentIndex();
        }
        
        public void SetAttachmentLength(int index, int value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetCurrentIndex(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Mime pair goes through CurrentPartName, Charset pair through CurrentPartValue.
        /// </summary>
        public System.String GetAttachmentMime(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetCurrentPartName();
        }
        
        public void SetAttachmentMime(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetCurrentPartName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetAttachmentCharset(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetCurrentPartValue();
        }
        
        public void SetAttachmentCharset(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetCurrentPartValue(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Encoding pair goes through Subject.
        /// </summary>
        public System.String GetAttachmentEncoding(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetSubject();
        }
        
        public void SetAttachmentEncoding(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetSubject(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Hash pair goes through TransferEncoding.
        /// </summary>
        public System.String GetAttachmentHash(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetTransferEncoding();
        }
        
        public void SetAttachmentHash(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetTransferEncoding(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Signature pair goes through ContentDisposition.
        /// </summary>
        public System.String GetAttachmentSignature(int index) {
            return ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).GetContentDisposition();
        }
        
        public void SetAttachmentSignature(int index, System.String value) {
            try {
                ((EdiMessage) this.session.GetUsePlatformHttpClient()[index]).SetContentDisposition(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads session.GetHost(); SetStoreCode writes SetEncryptionAlgorithm, whose constructor
        /// default is AES128GCM.
        /// </summary>
        public System.String GetStoreCode() {
            return this.session.GetHost();
        }
        
        /// <summary>
        /// Any string is passed on; no check against known algorithm names happens here.
        /// </summary>
        public void SetStoreCode(System.String value) {
            try {
                this.session.SetEncryptionAlgorithm(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Recipients are ErrorDetail items in the list from session.GetHttpVersion(); add, remove
        /// and clear pass exceptions through unwrapped, like the other lists.
        /// </summary>
        public void RemoveRecipientAt(int index) {
            this.session.GetHttpVersion().RemoveAt(index);
        }
        
        public void ClearRecipients() {
            this.session.GetHttpVersion().Clear();
        }
        
        /// <summary>
        /// Appends an ErrorDetail built with no arguments.
        /// </summary>
        public void AddEmptyRecipient() {
            this.session.GetHttpVersion().Add(new ErrorDetail());
        }
        
        /// <summary>
        /// Two-field form: category and integer severity; AddRecipientFull adds errorCode and
        /// description as third and fourth arguments.
        /// </summary>
        public void AddRecipient(System.String category, int severity) {
            this.session.GetHttpVersion().Add(new ErrorDetail(category, severity));
        }
        
        public void AddRecipientFull(System.String category, int severity, System.String errorCode, System.String description) {
            this.session.GetHttpVersion().Add(new ErrorDetail(category, severity, errorCode, description));
        }
        
        /// <summary>
        /// Recipient count; valid indexes run from 0 to this value minus 1.
        /// </summary>
        public int GetRecipientCount() {
            return this.session.GetHttpVersion().Count;
        }
        
        /// <summary>
        /// Field mapping for recipients: Name is Category, Address is ErrorCode, Role is
        /// Description, Code is Location, Status is Protocol, Kind is Reference, Priority is the
        /// int Severity and Region is ShortDescription. Each getter and setter of a pair uses the
        /// same member, and only the setters convert PgpException.
        /// </summary>
        public System.String GetRecipientName(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetCategory();
        }
        
        public void SetRecipientName(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetCategory(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientAddress(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetErrorCode();
        }
        
        public void SetRecipientAddress(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetErrorCode(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientRole(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetDescription();
        }
        
        public void SetRecipientRole(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetDescription(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientCode(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetLocation();
        }
        
        public void SetRecipientCode(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetLocation(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientStatus(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetProtocol();
        }
        
        public void SetRecipientStatus(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetProtocol(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientKind(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetReference();
        }
        
        public void SetRecipientKind(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetReference(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Returns the int Severity; AddRecipient and AddRecipientFull set it at construction.
        /// </summary>
        public int GetRecipientPriority(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetSeverity();
        }
        
        public void SetRecipientPriority(int index, int value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetSeverity(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRecipientRegion(int index) {
            return ((ErrorDetail) this.session.GetHttpVersion()[index]).GetShortDescription();
        }
        
        public void SetRecipientRegion(int index, System.String value) {
            try {
                ((ErrorDetail) this.session.GetHttpVersion()[index]).SetShortDescription(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The cast to FirewallSettings fixes which SetProxySettings overload receives null;
        /// ClearTimeout casts to ProxySettings to reach the other overload.
        /// </summary>
        public void ClearKeyPolicy() {
            try {
                this.session.SetProxySettings((FirewallSettings) null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a default FirewallSettings; the proxy accessors below read through
        /// session.GetProxySettings() and throw NullReferenceException if it returns null.
        /// </summary>
        public void SetEmptyKeyPolicy() {
            try {
                this.session.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// IsProxyEnabled and SetProxyEnabled pair over the AutoDetect flag.
        /// </summary>
        public bool IsProxyEnabled() {
            return this.session.GetProxySettings().IsAutoDetect();
        }
        
        public void SetProxyEnabled(bool value) {
            try {
                this.session.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Raw FirewallType code; GetProxyKindName translates it.
        /// </summary>
        public int GetProxyKind() {
            return this.session.GetProxySettings().GetFirewallType();
        }
        
        /// <summary>
        /// Codes 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and 10 maps to SOCKS4A. Codes 4 to
        /// 9 and all others are invalid; for example 4 raises CryptoException.
        /// </summary>
        public System.String GetProxyKindName() {
            try {
                int kind = this.GetProxyKind();
                switch (kind) {
                case 0:
                    return "NONE";
                
                case 1:
                    return "TUNNEL";
                
                case 2:
                    return "SOCKS4";
                
                case 3:
                    return "SOCKS5";
                
                case 10:
                    return "SOCKS4A";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Any int is passed through, including codes without a name.
        /// </summary>
        public void SetProxyKind(int value) {
            try {
                this.session.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Case-insensitive: "socks4a" stores 10, not 4; null and unknown names become
        /// CryptoException.
        /// </summary>
        public void SetProxyKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "NONE":
                    this.SetProxyKind(0);
                    break;
                
                case "TUNNEL":
                    this.SetProxyKind(1);
                    break;
                
                case "SOCKS4":
                    this.SetProxyKind(2);
                    break;
                
                case "SOCKS5":
                    this.SetProxyKind(3);
                    break;
                
                case "SOCKS4A":
                    this.SetProxyKind(10);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Host pair over the settings object's Host members.
        /// </summary>
        public System.String GetProxyHost() {
            return this.session.GetProxySettings().GetHost();
        }
        
        public void SetProxyHost(System.String value) {
            try {
                this.session.GetProxySettings().SetHost(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetProxyUser and SetProxyUser go through the settings' Password members, and
        /// GetProxyPassword and SetProxyPassword go through its User members.
        /// </summary>
        public System.String GetProxyUser() {
            return this.session.GetProxySettings().GetPassword();
        }
        
        public void SetProxyUser(System.String value) {
            try {
                this.session.GetProxySettings().SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Int port passed through without a range check.
        /// </summary>
        public int GetProxyPort() {
            return this.session.GetProxySettings().GetPort();
        }
        
        public void SetProxyPort(int value) {
            try {
                this.session.GetProxySettings().SetPort(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetProxyPassword() {
            return this.session.GetProxySettings().GetUser();
        }
        
        public void SetProxyPassword(System.String value) {
            try {
                this.session.GetProxySettings().SetUser(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads and writes the session's TempDir, which the constructor set to an empty string.
        /// </summary>
        public System.String GetLogPath() {
            return this.session.GetTempDir();
        }
        
        public void SetLogPath(System.String value) {
            try {
                this.session.SetTempDir(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Pair over GetLocalHost and SetLocalHost.
        /// </summary>
        public System.String GetLogName() {
            return this.session.GetLocalHost();
        }
        
        public void SetLogName(System.String value) {
            try {
                this.session.SetLocalHost(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Direct pass-through to the session's LogDirectory members.
        /// </summary>
        public System.String GetLogDirectory() {
            return this.session.GetLogDirectory();
        }
        
        public void SetLogDirectory(System.String value) {
            try {
                this.session.SetLogDirectory(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only: returns session.GetLogPath(); SetLogPath writes TempDir, not this member.
        /// </summary>
        public System.String GetLogTag() {
            return this.session.GetLogPath();
        }
        
        /// <summary>
        /// Reads GetFollowRedirects(), while SetLogFormat writes SetMessageId.
        /// </summary>
        public System.String GetLogFormat() {
            return this.session.GetFollowRedirects();
        }
        
        public void SetLogFormat(System.String value) {
            try {
                this.session.SetMessageId(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Entries are NamedProperty items from session.GetCookies() called without a cast, unlike
        /// the tag methods. Add, remove and clear pass exceptions through unwrapped.
        /// </summary>
        public void RemoveEntryAt(int index) {
            this.session.GetCookies().RemoveAt(index);
        }
        
        public void ClearEntries() {
            this.session.GetCookies().Clear();
        }
        
        /// <summary>
        /// Appends a NamedProperty built with no arguments.
        /// </summary>
        public void AddEmptyEntry() {
            this.session.GetCookies().Add(new NamedProperty());
        }
        
        /// <summary>
        /// Appends new NamedProperty(name, value); AddEntryFull passes a third string.
        /// </summary>
        public void AddEntry(System.String name, System.String value) {
            this.session.GetCookies().Add(new NamedProperty(name, value));
        }
        
        public void AddEntryFull(System.String name, System.String value, System.String kind) {
            this.session.GetCookies().Add(new NamedProperty(name, value, kind));
        }
        
        /// <summary>
        /// Entry count; valid indexes run from 0 to this value minus 1.
        /// </summary>
        public int GetEntryCount() {
            return this.session.GetCookies().Count;
        }
        
        /// <summary>
        /// Entry Name pairs over Name, entry Value over Prefix, and entry Kind over Value.
        /// </summary>
        public System.String GetEntryName(int index) {
            return ((NamedProperty) this.session.GetCookies()[index]).GetName();
        }
        
        public void SetEntryName(int index, System.String value) {
            try {
                ((NamedProperty) this.session.GetCookies()[index]).SetName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetEntryValue(int index) {
            return ((NamedProperty) this.session.GetCookies()[index]).GetPrefix();
        }
        
        public void SetEntryValue(int index, System.String value) {
            try {
                ((NamedProperty) this.session.GetCookies()[index]).SetPrefix(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetEntryKind(int index) {
            return ((NamedProperty) this.session.GetCookies()[index]).GetValue();
        }
        
        public void SetEntryKind(int index, System.String value) {
            try {
                ((NamedProperty) this.session.GetCookies()[index]).SetValue(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Returns the string from session.IsIdle(); SetCacheDirectory writes SetMpc, cleared to an
        /// empty string in the constructor.
        /// </summary>
        public System.String GetCacheDirectory() {
            return this.session.IsIdle();
        }
        
        public void SetCacheDirectory(System.String value) {
            try {
                this.session.SetMpc(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetEncodeUrl(); SetCacheName writes SetMessageXml.
        /// </summary>
        public System.String GetCacheName() {
            return this.session.GetEncodeUrl();
        }
        
        public void SetCacheName(System.String value) {
            try {
                this.session.SetMessageXml(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetAuthScheme(); SetCacheKey writes SetOriginalMessageId.
        /// </summary>
        public System.String GetCacheKey() {
            return this.session.GetAuthScheme();
        }
        
        public void SetCacheKey(System.String value) {
            try {
                this.session.SetOriginalMessageId(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Int code from GetStatusLine(); SetCacheMode writes SetProfile, which the constructor set
        /// to 0.
        /// </summary>
        public int GetCacheMode() {
            return this.session.GetStatusLine();
        }
        
        /// <summary>
        /// 0 STANDARD, 1 ENTSOG, 2 ESENS; anything else, for example 3, becomes CryptoException.
        /// </summary>
        public System.String GetCacheModeName() {
            try {
                int mode = this.GetCacheMode();
                switch (mode) {
                case 0:
                    return "STANDARD";
                
                case 1:
                    return "ENTSOG";
                
                case 2:
                    return "ESENS";
                
                default:
                    throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// No range check before SetProfile.
        /// </summary>
        public void SetCacheMode(int value) {
            try {
                this.session.SetProfile(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Case-insensitive inverse of GetCacheModeName: "esens" stores 2 through SetCacheMode;
        /// null and unknown names become CryptoException.
        /// </summary>
        public void SetCacheModeName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "STANDARD":
                    this.SetCacheMode(0);
                    break;
                
                case "ENTSOG":
                    this.SetCacheMode(1);
                    break;
                
                case "ESENS":
                    this.SetCacheMode(2);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes null through the ProxySettings overload of SetProxySettings; the accessors that
        /// follow read session.GetProxySettings2() and dereference it without a null check.
        /// </summary>
        public void ClearTimeout() {
            try {
                this.session.SetProxySettings((ProxySettings) null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a ProxySettings built with no arguments.
        /// </summary>
        public void SetEmptyTimeout() {
            try {
                this.session.SetProxySettings(new ProxySettings());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Replaces the object with new ProxySettings(host, port); SetTimeoutFull adds user and
        /// password.
        /// </summary>
        public void SetTimeout(System.String host, int port) {
            try {
                this.session.SetProxySettings(new ProxySettings(host, port));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetTimeoutFull(System.String host, int port, System.String user, System.String password) {
            try {
                this.session.SetProxySettings(new ProxySettings(host, port, user, password));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Raw SchemeIndex; GetAuthKindName names codes 0 to 5.
        /// </summary>
        public int GetAuthKind() {
            return this.session.GetProxySettings2().GetSchemeIndex();
        }
        
        /// <summary>
        /// 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM, 5 NEGOTIATE; for example 6 becomes
        /// CryptoException. NONE here is 3, not the 0 it is in the compression and proxy-kind
        /// tables.
        /// </summary>
        public System.String GetAuthKindName() {
            try {
                int kind = this.GetAuthKind();
                switch (kind) {
                case 0:
                    return "BASIC";
                
                case 1:
                    return "DIGEST";
                
                case 2:
                    return "PROPRIETARY";
                
                case 3:
                    return "NONE";
                
                case 4:
                    return "NTLM";
                
                case 5:
                    return "NEGOTIATE";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Any int reaches SetSchemeIndex unchecked.
        /// </summary>
        public void SetAuthKind(int value) {
            try {
                this.session.GetProxySettings2().SetSchemeIndex(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Inverse of GetAuthKindName: "none" stores 3 and "ntlm" stores 4.
        /// </summary>
        public void SetAuthKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "BASIC":
                    this.SetAuthKind(0);
                    break;
                
                case "DIGEST":
                    this.SetAuthKind(1);
                    break;
                
                case "PROPRIETARY":
                    this.SetAuthKind(2);
                    break;
                
                case "NONE":
                    this.SetAuthKind(3);
                    break;
                
                case "NTLM":
                    this.SetAuthKind(4);
                    break;
                
                case "NEGOTIATE":
                    this.SetAuthKind(5);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Pair over AutoDetect on the object from GetProxySettings2(), not the one IsProxyEnabled
        /// reads through GetProxySettings().
        /// </summary>
        public bool IsAuthEnabled() {
            return this.session.GetProxySettings2().IsAutoDetect();
        }
        
        public void SetAuthEnabled(bool value) {
            try {
                this.session.GetProxySettings2().SetAutoDetect(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetAuthUser and SetAuthUser go through Password, GetAuthLevel and SetAuthLevel through
        /// the int Port, GetAuthPassword and SetAuthPassword through Host, and GetAuthRealm and
        /// SetAuthRealm through UserName, all on GetProxySettings2().
        /// </summary>
        public System.String GetAuthUser() {
            return this.session.GetProxySettings2().GetPassword();
        }
        
        public void SetAuthUser(System.String value) {
            try {
                this.session.GetProxySettings2().SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetAuthLevel() {
            return this.session.GetProxySettings2().GetPort();
        }
        
        public void SetAuthLevel(int value) {
            try {
                this.session.GetProxySettings2().SetPort(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetAuthPassword() {
            return this.session.GetProxySettings2().GetHost();
        }
        
        public void SetAuthPassword(System.String value) {
            try {
                this.session.GetProxySettings2().SetHost(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Raw AuthType; GetAuthSchemeName names codes 0 to 3.
        /// </summary>
        public int GetAuthScheme() {
            return this.session.GetProxySettings2().GetAuthType();
        }
        
        /// <summary>
        /// 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL; others become CryptoException.
        /// </summary>
        public System.String GetAuthSchemeName() {
            try {
                int scheme = this.GetAuthScheme();
                switch (scheme) {
                case 0:
                    return "AUTOMATIC";
                
                case 1:
                    return "ALWAYS";
                
                case 2:
                    return "NEVER";
                
                case 3:
                    return "TUNNEL";
                
                default:
                    throw new PgpException("The Enum value '" + scheme.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetAuthScheme(int value) {
            try {
                this.session.GetProxySettings2().SetAuthType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Inverse mapping: TUNNEL stores 3 here, while the proxy-kind table gives TUNNEL the code
        /// 1.
        /// </summary>
        public void SetAuthSchemeName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "AUTOMATIC":
                    this.SetAuthScheme(0);
                    break;
                
                case "ALWAYS":
                    this.SetAuthScheme(1);
                    break;
                
                case "NEVER":
                    this.SetAuthScheme(2);
                    break;
                
                case "TUNNEL":
                    this.SetAuthScheme(3);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetAuthRealm() {
            return this.session.GetProxySettings2().GetUserName();
        }
        
        public void SetAuthRealm(System.String value) {
            try {
                this.session.GetProxySettings2().SetUserName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Credentials are a KeyValue2 passed to SetReceipt; each of the three setters replaces the
        /// whole object, this one with null.
        /// </summary>
        public void ClearCredentials() {
            try {
                this.session.SetReceipt(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a KeyValue2 built with no arguments.
        /// </summary>
        public void SetEmptyCredentials() {
            try {
                this.session.SetReceipt(new KeyValue2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs new KeyValue2(key, value) with the arguments in the order given.
        /// </summary>
        public void SetCredentials(System.String key, System.String value) {
            try {
                this.session.SetReceipt(new KeyValue2(key, value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads through session.GetRequestHeaders(): this getter returns its GetValue() and
        /// GetCredentialPassword its GetKey(). Neither wraps exceptions, and both throw
        /// NullReferenceException if GetRequestHeaders() returns null.
        /// </summary>
        public System.String GetCredentialUser() {
            return this.session.GetRequestHeaders().GetValue();
        }
        
        public System.String GetCredentialPassword() {
            return this.session.GetRequestHeaders().GetKey();
        }
        
        /// <summary>
        /// Reads session.GetAccept(); SetMode writes SetPackageMessageType, which the constructor
        /// set to 0.
        /// </summary>
        public int GetMode() {
            return this.session.GetAccept();
        }
        
        /// <summary>
        /// 0 SYNC, 1 ASYNC, 2 NONE; others become CryptoException.
        /// </summary>
        public System.String GetModeName() {
            try {
                int mode = this.GetMode();
                switch (mode) {
                case 0:
                    return "SYNC";
                
                case 1:
                    return "ASYNC";
                
                case 2:
                    return "NONE";
                
                default:
                    throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetMode(int value) {
            try {
                this.session.SetPackageMessageType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Case-insensitive inverse: "async" stores 1 through SetMode.
        /// </summary>
        public void SetModeName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "SYNC":
                    this.SetMode(0);
                    break;
                
                case "ASYNC":
                    this.SetMode(1);
                    break;
                
                case "NONE":
                    this.SetMode(2);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Blobs are CertificateManager2 items in the list from session.GetRequestRecordingText().
        /// The add overloads mirror the nine payload setters' constructor arguments and cloning,
        /// but run without a try, so a PgpException from a constructor is not converted to
        /// CryptoException.
        /// </summary>
        public void RemoveBlobAt(int index) {
            this.session.GetRequestRecordingText().RemoveAt(index);
        }
        
        public void ClearBlobs() {
            this.session.GetRequestRecordingText().Clear();
        }
        
        /// <summary>
        /// Appends a CertificateManager2 built with no arguments.
        /// </summary>
        public void AddEmptyBlob() {
            this.session.GetRequestRecordingText().Add(new CertificateManager2());
        }
        
        public void AddBlobText(System.String value) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(value));
        }
        
        /// <summary>
        /// Clones the array, keeping null as null, before constructing the item.
        /// </summary>
        public void AddBlobBytes(byte[] value) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
        }
        
        /// <summary>
        /// The metadata overloads from here pass their arguments to the same constructors as the
        /// payload group, cloning only the byte arrays.
        /// </summary>
        public void AddBlobWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, store, storePassword, subject));
        }
        
        public void AddBlobWithFullMetadata(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, store, storePassword, subject, configuration));
        }
        
        public void AddBlobBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
        }
        
        public void AddBlobBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
        }
        
        public void AddBlobBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
        }
        
        /// <summary>
        /// Both arrays are cloned separately, each null kept as null.
        /// </summary>
        public void AddBlobBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            this.session.GetRequestRecordingText().Add(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
        }
        
        /// <summary>
        /// Blob count; valid indexes run from 0 to this value minus 1.
        /// </summary>
        public int GetBlobCount() {
            return this.session.GetRequestRecordingText().Count;
        }
        
        /// <summary>
        /// Per-index accessors follow the payload mapping: Text is NotAfter, Bytes is PublicBytes,
        /// Id is NotBefore, Name is ExtKeyUsage, Kind is Md5Fingerprint, Label is CommonName, Tag
        /// is PrivateKeyExport, Flagged is HasPrivateKey, Type is PrivateKeyInfo, Format is
        /// PrivateKeyExportXml, Value is KeyAlgorithmName, Size is Version, Owner is SerialNumber,
        /// Scope is Signature and Raw is CertData.
        /// </summary>
        public System.String GetBlobText(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetNotAfter();
        }
        
        public byte[] GetBlobBytes(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetPublicBytes();
        }
        
        /// <summary>
        /// Decodes GetPublicBytes() with the session-wide encoding name, so the result depends on
        /// session settings as well as on the item.
        /// </summary>
        public System.String GetBlobDecoded(int index) {
            try {
                return TextEncoder.GetString(((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetPublicBytes(), this.session.GetEncodingName());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// SetBlobBytes, SetBlobSegment and SetBlobText all write SetKeyData; GetBlobBytes reads
        /// GetPublicBytes instead.
        /// </summary>
        public void SetBlobBytes(int index, byte[] value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetBlobSegment(int index, byte[] value, int offset, int length) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetBlobText(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetBlobId(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetNotBefore();
        }
        
        public System.String GetBlobName(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetExtKeyUsage();
        }
        
        /// <summary>
        /// SetBlobId writes SetExtKeyUsage, the member GetBlobName reads; GetBlobId reads
        /// GetNotBefore instead.
        /// </summary>
        public void SetBlobId(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetBlobKind(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetMd5Fingerprint();
        }
        
        public System.String GetBlobLabel(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetCommonName();
        }
        
        public System.String GetBlobTag(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetPrivateKeyExport();
        }
        
        public System.Boolean IsBlobFlagged(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).HasPrivateKey();
        }
        
        public System.String GetBlobType(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetPrivateKeyInfo();
        }
        
        public System.String GetBlobFormat(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetPrivateKeyExportXml();
        }
        
        public System.String GetBlobValue(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetKeyAlgorithmName();
        }
        
        /// <summary>
        /// Writes SetStorePasswordIfOpen, while GetBlobValue reads GetKeyAlgorithmName.
        /// </summary>
        public void SetBlobValue(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetBlobSize(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetVersion();
        }
        
        public System.String GetBlobOwner(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSerialNumber();
        }
        
        public System.String GetBlobScope(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSignature();
        }
        
        public byte[] GetBlobRaw(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetCertData();
        }
        
        /// <summary>
        /// Decodes GetCertData() with the session encoding name; GetBlobDecoded does the same for
        /// GetPublicBytes().
        /// </summary>
        public System.String GetBlobRawText(int index) {
            try {
                return TextEncoder.GetString(((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetCertData(), this.session.GetEncodingName());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// SetBlobRaw, SetBlobRawSegment and SetBlobRawText all write SetCertData, which GetBlobRaw
        /// reads without cloning.
        /// </summary>
        public void SetBlobRaw(int index, byte[] value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetBlobRawSegment(int index, byte[] value, int offset, int length) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetBlobRawText(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Alias pair over StorePassword.
        /// </summary>
        public System.String GetBlobAlias(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetStorePassword();
        }
        
        public void SetBlobAlias(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The parameter picks the list item; the returned int is that item's GetStoreType() code,
        /// not a position, for example 2 for an item the kind-name tables call PFXFILE.
        /// </summary>
        public int GetBlobIndex(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetStoreType();
        }
        
        /// <summary>
        /// Stores any int through SetStoreType; no name-based setter exists for list items.
        /// </summary>
        public void SetBlobIndex(int index, int value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// GetBlobHash reads GetSubjectNameText while SetBlobHash writes SetKeyAlias.
        /// </summary>
        public System.String GetBlobHash(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSubjectNameText();
        }
        
        public void SetBlobHash(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only per-item values: Nonce is SubjectAltNames, Salt is SubjectKeyHash, Digest is
        /// SubjectText and Revision is IssuerHash.
        /// </summary>
        public System.String GetBlobNonce(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSubjectAltNames();
        }
        
        public System.String GetBlobSalt(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSubjectKeyHash();
        }
        
        public System.String GetBlobDigest(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSubjectText();
        }
        
        public System.String GetBlobRevision(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetIssuerHash();
        }
        
        /// <summary>
        /// Signature pair over KeyUsageName; the Length pair below goes over the int KeyUsageFlags.
        /// </summary>
        public System.String GetBlobSignature(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetKeyUsageName();
        }
        
        public void SetBlobSignature(int index, System.String value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetBlobLength(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetKeyUsageFlags();
        }
        
        public void SetBlobLength(int index, int value) {
            try {
                ((CertificateManager2) this.session.GetRequestRecordingText()[index]).SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Read-only SignatureAlgorithm of the item.
        /// </summary>
        public System.String GetBlobChecksum(int index) {
            return ((CertificateManager2) this.session.GetRequestRecordingText()[index]).GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// Reads GetTransferLimit(); SetUdAddress writes SetRefToMessageId.
        /// </summary>
        public System.String GetUdAddress() {
            return this.session.GetTransferLimit();
        }
        
        public void SetUdAddress(System.String value) {
            try {
                this.session.SetRefToMessageId(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetRequestHeaderCount() as a string; SetUsAddress writes SetService, whose default
        /// is the service URI set in the constructor.
        /// </summary>
        public System.String GetUsAddress() {
            return this.session.GetRequestHeaderCount();
        }
        
        public void SetUsAddress(System.String value) {
            try {
                this.session.SetService(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetResponseBytes() as a string; SetUiAddress writes SetAction, defaulted to the
        /// action URI in the constructor.
        /// </summary>
        public System.String GetUiAddress() {
            return this.session.GetResponseBytes();
        }
        
        public void SetUiAddress(System.String value) {
            try {
                this.session.SetAction(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetMethodOverride(); SetUjAddress writes SetServiceType.
        /// </summary>
        public System.String GetUjAddress() {
            return this.session.GetMethodOverride();
        }
        
        public void SetUjAddress(System.String value) {
            try {
                this.session.SetServiceType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Both directions use the SignatureHashAlgorithm members, starting from sha-256.
        /// </summary>
        public System.String GetUgAddress() {
            return this.session.GetSignatureHashAlgorithm();
        }
        
        public void SetUgAddress(System.String value) {
            try {
                this.session.SetSignatureHashAlgorithm(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Null removes the feature-key object. After that, the GetEncryptionCert-based accessors below
        /// throw NullReferenceException.
        /// </summary>
        public void ClearFeatureKey() {
            try {
                this.session.SetEncryptionCert(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a CertificateManager2 built with no arguments through SetEncryptionCert.
        /// </summary>
        public void SetEmptyFeatureKey() {
            try {
                this.session.SetEncryptionCert(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// String form, passed unchanged to the single-string constructor.
        /// </summary>
        public void SetFeatureKeyText(System.String value) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same clone-then-construct steps as SetPayloadBytes, targeting SetEncryptionCert.
        /// </summary>
        public void SetFeatureKeyBytes(byte[] value) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The six metadata overloads from here pass arguments to the same CertificateManager2
        /// constructors as the payload group, cloning each byte array and keeping null as null.
        /// </summary>
        public void SetFeatureKeyWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureKeyFull(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureKeyBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureKeyBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureKeyBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureKeyBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetEncryptionCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The feature-key accessors from here to GetFeatureKeyStoreThumbprint follow the same
        /// field mapping as the payload accessors, applied to GetEncryptionCert().
        /// </summary>
        public System.String GetFeatureText() {
            return this.session.GetEncryptionCert().GetNotAfter();
        }
        
        /// <summary>
        /// Returns GetPublicBytes() of the feature-key object without cloning.
        /// </summary>
        public byte[] GetFeatureBytes() {
            return this.session.GetEncryptionCert().GetPublicBytes();
        }
        
        /// <summary>
        /// The bytes, segment and encoded-string setters here all call SetKeyData on the same
        /// object.
        /// </summary>
        public void SetFeatureBytes(byte[] value) {
            try {
                this.session.GetEncryptionCert().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetEncryptionCert().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureEncoded(System.String value) {
            try {
                this.session.GetEncryptionCert().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetFeatureString() {
            return this.session.GetEncryptionCert().GetNotBefore();
        }
        
        public System.String GetFeatureDecoded() {
            return this.session.GetEncryptionCert().GetExtKeyUsage();
        }
        
        public void SetFeatureDecoded(System.String value) {
            try {
                this.session.GetEncryptionCert().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetFeatureEncodingName() {
            return this.session.GetEncryptionCert().GetMd5Fingerprint();
        }
        
        public System.String GetFeatureContentType() {
            return this.session.GetEncryptionCert().GetCommonName();
        }
        
        public System.String GetFeatureMimeType() {
            return this.session.GetEncryptionCert().GetPrivateKeyExport();
        }
        
        public System.Boolean IsFeatureCompressed() {
            return this.session.GetEncryptionCert().HasPrivateKey();
        }
        
        public System.String GetFeatureCharset() {
            return this.session.GetEncryptionCert().GetPrivateKeyInfo();
        }
        
        public System.String GetFeatureEncoding() {
            return this.session.GetEncryptionCert().GetPrivateKeyExportXml();
        }
        
        public System.String GetFeatureHashName() {
            return this.session.GetEncryptionCert().GetKeyAlgorithmName();
        }
        
        /// <summary>
        /// Writes SetStorePasswordIfOpen while GetFeatureHashName reads GetKeyAlgorithmName.
        /// </summary>
        public void SetFeatureHashName(System.String value) {
            try {
                this.session.GetEncryptionCert().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetFeatureIterationCount() {
            return this.session.GetEncryptionCert().GetVersion();
        }
        
        public System.String GetFeatureSaltText() {
            return this.session.GetEncryptionCert().GetSerialNumber();
        }
        
        public System.String GetFeatureSaltFormat() {
            return this.session.GetEncryptionCert().GetSignature();
        }
        
        public byte[] GetFeatureRawKey() {
            return this.session.GetEncryptionCert().GetCertData();
        }
        
        /// <summary>
        /// The raw key setters write SetCertData, which GetFeatureRawKey reads back.
        /// </summary>
        public void SetFeatureRawKey(byte[] value) {
            try {
                this.session.GetEncryptionCert().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetEncryptionCert().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetFeatureRawKeyText(System.String value) {
            try {
                this.session.GetEncryptionCert().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Key-format pair over StorePassword on the feature-key object.
        /// </summary>
        public System.String GetFeatureKeyFormat() {
            return this.session.GetEncryptionCert().GetStorePassword();
        }
        
        public void SetFeatureKeyFormatText(System.String value) {
            try {
                this.session.GetEncryptionCert().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetFeatureKeyStoreKind() {
            return this.session.GetEncryptionCert().GetStoreType();
        }
        
        /// <summary>
        /// Same 24-entry table as GetKeyStoreKindName, read from the feature-key object; unknown
        /// codes become CryptoException.
        /// </summary>
        public System.String GetFeatureKeyStoreKindName() {
            try {
                int kind = this.GetFeatureKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Unchecked pass-through to SetStoreType; codes outside the table can be stored.
        /// </summary>
        public void SetFeatureKeyStoreKind(int value) {
            try {
                this.session.GetEncryptionCert().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same name table as SetKeyStoreKindName, case-insensitive; the catch converts null and
        /// unknown names to CryptoException.
        /// </summary>
        public void SetFeatureKeyStoreKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "USER":
                    this.SetFeatureKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetFeatureKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetFeatureKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetFeatureKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetFeatureKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetFeatureKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetFeatureKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetFeatureKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetFeatureKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetFeatureKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetFeatureKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetFeatureKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetFeatureKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetFeatureKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetFeatureKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetFeatureKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetFeatureKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetFeatureKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetFeatureKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetFeatureKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetFeatureKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetFeatureKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetFeatureKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetFeatureKeyStoreKind(99);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetFeatureKeyStoreFormat() {
            return this.session.GetEncryptionCert().GetSubjectNameText();
        }
        
        /// <summary>
        /// Writes SetKeyAlias; GetFeatureKeyStoreFormat reads GetSubjectNameText instead.
        /// </summary>
        public void SetFeatureKeyStoreFormat(System.String value) {
            try {
                this.session.GetEncryptionCert().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetFeatureKeyStorePath() {
            return this.session.GetEncryptionCert().GetSubjectAltNames();
        }
        
        public System.String GetFeatureKeyStoreId() {
            return this.session.GetEncryptionCert().GetSubjectKeyHash();
        }
        
        public System.String GetFeatureKeyStoreAlias() {
            return this.session.GetEncryptionCert().GetSubjectText();
        }
        
        public System.String GetFeatureKeyStoreSubject() {
            return this.session.GetEncryptionCert().GetIssuerHash();
        }
        
        public System.String GetFeatureKeyStoreIssuer() {
            return this.session.GetEncryptionCert().GetKeyUsageName();
        }
        
        /// <summary>
        /// Issuer pair over KeyUsageName; the serial pair below goes over KeyUsageFlags.
        /// </summary>
        public void SetFeatureKeyStoreIssuer(System.String value) {
            try {
                this.session.GetEncryptionCert().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetFeatureKeyStoreSerial() {
            return this.session.GetEncryptionCert().GetKeyUsageFlags();
        }
        
        public void SetFeatureKeyStoreSerial(int value) {
            try {
                this.session.GetEncryptionCert().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetFeatureKeyStoreThumbprint() {
            return this.session.GetEncryptionCert().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// The secret-key setters install objects through session.SetRecipientCert, while every
        /// secret-key accessor reads through session.GetAllowCompression() and dereferences its
        /// result without a null check.
        /// </summary>
        public void ClearSecretKey() {
            try {
                this.session.SetRecipientCert(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Installs a CertificateManager2 built with no arguments.
        /// </summary>
        public void SetEmptySecretKey() {
            try {
                this.session.SetRecipientCert(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyText(System.String value) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Clones value, keeping null as null, before constructing.
        /// </summary>
        public void SetSecretKeyBytes(byte[] value) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The metadata overloads mirror the payload ones, each byte array cloned and null kept as
        /// null.
        /// </summary>
        public void SetSecretKeyWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyFull(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretKeyBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetRecipientCert(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Secret accessors use the shared CertificateManager2 mapping: Text is NotAfter, Bytes is
        /// PublicBytes, String is NotBefore and Decoded is ExtKeyUsage.
        /// </summary>
        public System.String GetSecretText() {
            return this.session.GetAllowCompression().GetNotAfter();
        }
        
        public byte[] GetSecretBytes() {
            return this.session.GetAllowCompression().GetPublicBytes();
        }
        
        /// <summary>
        /// The bytes, segment and encoded setters all call SetKeyData on the same object.
        /// </summary>
        public void SetSecretBytes(byte[] value) {
            try {
                this.session.GetAllowCompression().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetAllowCompression().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretEncoded(System.String value) {
            try {
                this.session.GetAllowCompression().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSecretString() {
            return this.session.GetAllowCompression().GetNotBefore();
        }
        
        public System.String GetSecretDecoded() {
            return this.session.GetAllowCompression().GetExtKeyUsage();
        }
        
        public void SetSecretDecoded(System.String value) {
            try {
                this.session.GetAllowCompression().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSecretEncodingName() {
            return this.session.GetAllowCompression().GetMd5Fingerprint();
        }
        
        public System.String GetSecretContentType() {
            return this.session.GetAllowCompression().GetCommonName();
        }
        
        public System.String GetSecretMimeType() {
            return this.session.GetAllowCompression().GetPrivateKeyExport();
        }
        
        public System.Boolean IsSecretCompressed() {
            return this.session.GetAllowCompression().HasPrivateKey();
        }
        
        public System.String GetSecretCharset() {
            return this.session.GetAllowCompression().GetPrivateKeyInfo();
        }
        
        public System.String GetSecretEncoding() {
            return this.session.GetAllowCompression().GetPrivateKeyExportXml();
        }
        
        public System.String GetSecretHashName() {
            return this.session.GetAllowCompression().GetKeyAlgorithmName();
        }
        
        /// <summary>
        /// Writes SetStorePasswordIfOpen; GetSecretHashName reads GetKeyAlgorithmName.
        /// </summary>
        public void SetSecretHashName(System.String value) {
            try {
                this.session.GetAllowCompression().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetSecretIterationCount() {
            return this.session.GetAllowCompression().GetVersion();
        }
        
        public System.String GetSecretSaltText() {
            return this.session.GetAllowCompression().GetSerialNumber();
        }
        
        public System.String GetSecretSaltFormat() {
            return this.session.GetAllowCompression().GetSignature();
        }
        
        public byte[] GetSecretRawKey() {
            return this.session.GetAllowCompression().GetCertData();
        }
        
        /// <summary>
        /// The raw key setters write SetCertData; GetSecretRawKey reads GetCertData without
        /// cloning.
        /// </summary>
        public void SetSecretRawKey(byte[] value) {
            try {
                this.session.GetAllowCompression().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetAllowCompression().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSecretRawKeyText(System.String value) {
            try {
                this.session.GetAllowCompression().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSecretKeyFormat() {
            return this.session.GetAllowCompression().GetStorePassword();
        }
        
        public void SetSecretKeyFormatText(System.String value) {
            try {
                this.session.GetAllowCompression().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetSecretKeyStoreKind() {
            return this.session.GetAllowCompression().GetStoreType();
        }
        
        /// <summary>
        /// Same code-to-name table; for example 99 gives AUTO and 50 becomes CryptoException.
        /// </summary>
        public System.String GetSecretKeyStoreKindName() {
            try {
                int kind = this.GetSecretKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// No range check before SetStoreType.
        /// </summary>
        public void SetSecretKeyStoreKind(int value) {
            try {
                this.session.GetAllowCompression().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same name-to-code table: "auto" stores 99.
        /// </summary>
        public void SetSecretKeyStoreKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "USER":
                    this.SetSecretKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetSecretKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetSecretKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetSecretKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetSecretKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetSecretKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetSecretKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetSecretKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetSecretKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetSecretKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetSecretKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetSecretKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetSecretKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetSecretKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetSecretKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetSecretKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetSecretKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetSecretKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetSecretKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetSecretKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetSecretKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetSecretKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetSecretKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetSecretKeyStoreKind(99);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetSubjectNameText while SetSecretKeyStoreFormat writes SetKeyAlias.
        /// </summary>
        public System.String GetSecretKeyStoreFormat() {
            return this.session.GetAllowCompression().GetSubjectNameText();
        }
        
        public void SetSecretKeyStoreFormat(System.String value) {
            try {
                this.session.GetAllowCompression().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSecretKeyStorePath() {
            return this.session.GetAllowCompression().GetSubjectAltNames();
        }
        
        public System.String GetSecretKeyStoreId() {
            return this.session.GetAllowCompression().GetSubjectKeyHash();
        }
        
        public System.String GetSecretKeyStoreAlias() {
            return this.session.GetAllowCompression().GetSubjectText();
        }
        
        public System.String GetSecretKeyStoreSubject() {
            return this.session.GetAllowCompression().GetIssuerHash();
        }
        
        public System.String GetSecretKeyStoreIssuer() {
            return this.session.GetAllowCompression().GetKeyUsageName();
        }
        
        public void SetSecretKeyStoreIssuer(System.String value) {
            try {
                this.session.GetAllowCompression().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetSecretKeyStoreSerial() {
            return this.session.GetAllowCompression().GetKeyUsageFlags();
        }
        
        public void SetSecretKeyStoreSerial(int value) {
            try {
                this.session.GetAllowCompression().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetSecretKeyStoreThumbprint() {
            return this.session.GetAllowCompression().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// Public-key setters and accessors both go through the session's TrustedCertificate
        /// members; this one passes null.
        /// </summary>
        public void ClearPublicKey() {
            try {
                this.session.SetTrustedCertificate(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetEmptyPublicKey() {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyText(System.String value) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Array cloned before construction, null kept as null.
        /// </summary>
        public void SetPublicKeyBytes(byte[] value) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyFull(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Mapping follows the payload group on GetTrustedCertificate(); there is no null check, so
        /// NullReferenceException results if it returns null.
        /// </summary>
        public System.String GetPublicText() {
            return this.session.GetTrustedCertificate().GetNotAfter();
        }
        
        public byte[] GetPublicBytes() {
            return this.session.GetTrustedCertificate().GetPublicBytes();
        }
        
        /// <summary>
        /// The three key-data setters here share SetKeyData.
        /// </summary>
        public void SetPublicBytes(byte[] value) {
            try {
                this.session.GetTrustedCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicEncoded(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicString() {
            return this.session.GetTrustedCertificate().GetNotBefore();
        }
        
        public System.String GetPublicDecoded() {
            return this.session.GetTrustedCertificate().GetExtKeyUsage();
        }
        
        public void SetPublicDecoded(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicEncodingName() {
            return this.session.GetTrustedCertificate().GetMd5Fingerprint();
        }
        
        public System.String GetPublicContentType() {
            return this.session.GetTrustedCertificate().GetCommonName();
        }
        
        public System.String GetPublicMimeType() {
            return this.session.GetTrustedCertificate().GetPrivateKeyExport();
        }
        
        public System.Boolean IsPublicCompressed() {
            return this.session.GetTrustedCertificate().HasPrivateKey();
        }
        
        public System.String GetPublicCharset() {
            return this.session.GetTrustedCertificate().GetPrivateKeyInfo();
        }
        
        public System.String GetPublicEncoding() {
            return this.session.GetTrustedCertificate().GetPrivateKeyExportXml();
        }
        
        public System.String GetPublicHashName() {
            return this.session.GetTrustedCertificate().GetKeyAlgorithmName();
        }
        
        public void SetPublicHashName(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetPublicIterationCount() {
            return this.session.GetTrustedCertificate().GetVersion();
        }
        
        public System.String GetPublicSaltText() {
            return this.session.GetTrustedCertificate().GetSerialNumber();
        }
        
        public System.String GetPublicSaltFormat() {
            return this.session.GetTrustedCertificate().GetSignature();
        }
        
        public byte[] GetPublicRawKey() {
            return this.session.GetTrustedCertificate().GetCertData();
        }
        
        /// <summary>
        /// The three raw setters here share SetCertData.
        /// </summary>
        public void SetPublicRawKey(byte[] value) {
            try {
                this.session.GetTrustedCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicRawKeyText(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicKeyFormat() {
            return this.session.GetTrustedCertificate().GetStorePassword();
        }
        
        public void SetPublicKeyFormatText(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetPublicKeyStoreKind() {
            return this.session.GetTrustedCertificate().GetStoreType();
        }
        
        /// <summary>
        /// Same 24-entry table; for example 22 gives BCFKSBLOB.
        /// </summary>
        public System.String GetPublicKeyStoreKindName() {
            try {
                int kind = this.GetPublicKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetPublicKeyStoreKind(int value) {
            try {
                this.session.GetTrustedCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same name table: "bcfksblob" stores 22.
        /// </summary>
        public void SetPublicKeyStoreKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "USER":
                    this.SetPublicKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetPublicKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetPublicKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetPublicKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetPublicKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetPublicKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetPublicKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetPublicKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetPublicKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetPublicKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetPublicKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetPublicKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetPublicKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetPublicKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetPublicKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetPublicKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetPublicKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetPublicKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetPublicKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetPublicKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetPublicKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetPublicKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetPublicKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetPublicKeyStoreKind(99);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicKeyStoreFormat() {
            return this.session.GetTrustedCertificate().GetSubjectNameText();
        }
        
        /// <summary>
        /// Writes SetKeyAlias, not the member GetPublicKeyStoreFormat reads.
        /// </summary>
        public void SetPublicKeyStoreFormat(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicKeyStorePath() {
            return this.session.GetTrustedCertificate().GetSubjectAltNames();
        }
        
        public System.String GetPublicKeyStoreId() {
            return this.session.GetTrustedCertificate().GetSubjectKeyHash();
        }
        
        public System.String GetPublicKeyStoreAlias() {
            return this.session.GetTrustedCertificate().GetSubjectText();
        }
        
        public System.String GetPublicKeyStoreSubject() {
            return this.session.GetTrustedCertificate().GetIssuerHash();
        }
        
        public System.String GetPublicKeyStoreIssuer() {
            return this.session.GetTrustedCertificate().GetKeyUsageName();
        }
        
        public void SetPublicKeyStoreIssuer(System.String value) {
            try {
                this.session.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetPublicKeyStoreSerial() {
            return this.session.GetTrustedCertificate().GetKeyUsageFlags();
        }
        
        public void SetPublicKeyStoreSerial(int value) {
            try {
                this.session.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetPublicKeyStoreThumbprint() {
            return this.session.GetTrustedCertificate().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// Server-certificate setters and accessors go through SetServerCertificate and
        /// GetServerCertificate; this one passes null.
        /// </summary>
        public void ClearCertificate() {
            try {
                this.session.SetServerCertificate(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetEmptyCertificate() {
            try {
                this.session.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateText(System.String value) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Array cloned before construction, null kept as null.
        /// </summary>
        public void SetCertificateBytes(byte[] value) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(value != null ? (byte[]) value.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateWithMetadata(int storeType, System.String store, System.String storePassword, System.String subject) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateFull(int storeType, System.String store, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateBytesWithMetadata(int storeType, System.String store, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateBytesAndNames(int storeType, byte[] storeBlob, System.String storePassword, System.String subject) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateBytesFull(int storeType, byte[] storeBlob, System.String storePassword, System.String subject, System.String configuration) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateBytesPair(int storeType, byte[] storeBlob, System.String storePassword, byte[] certBlob) {
            try {
                this.session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[]) storeBlob.Clone() : null, storePassword, certBlob != null ? (byte[]) certBlob.Clone() : null));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateText() {
            return this.session.GetServerCertificate().GetNotAfter();
        }
        
        public byte[] GetCertificateBytes() {
            return this.session.GetServerCertificate().GetPublicBytes();
        }
        
        /// <summary>
        /// Unlike SetCertificateBytes, which installs a new object, this writes SetKeyData on the
        /// object already installed; the segment and raw-text setters below do the same.
        /// </summary>
        public void SetCertificateRawBytes(byte[] value) {
            try {
                this.session.GetServerCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateRawSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateRawText(System.String value) {
            try {
                this.session.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateString() {
            return this.session.GetServerCertificate().GetNotBefore();
        }
        
        public System.String GetCertificateDecoded() {
            return this.session.GetServerCertificate().GetExtKeyUsage();
        }
        
        public void SetCertificateDecoded(System.String value) {
            try {
                this.session.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateEncodingName() {
            return this.session.GetServerCertificate().GetMd5Fingerprint();
        }
        
        public System.String GetCertificateContentType() {
            return this.session.GetServerCertificate().GetCommonName();
        }
        
        public System.String GetCertificateMimeType() {
            return this.session.GetServerCertificate().GetPrivateKeyExport();
        }
        
        public System.Boolean IsCertificateCompressed() {
            return this.session.GetServerCertificate().HasPrivateKey();
        }
        
        public System.String GetCertificateCharset() {
            return this.session.GetServerCertificate().GetPrivateKeyInfo();
        }
        
        public System.String GetCertificateEncoding() {
            return this.session.GetServerCertificate().GetPrivateKeyExportXml();
        }
        
        public System.String GetCertificateHashName() {
            return this.session.GetServerCertificate().GetKeyAlgorithmName();
        }
        
        public void SetCertificateHashName(System.String value) {
            try {
                this.session.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetCertificateIterationCount() {
            return this.session.GetServerCertificate().GetVersion();
        }
        
        public System.String GetCertificateSaltText() {
            return this.session.GetServerCertificate().GetSerialNumber();
        }
        
        public System.String GetCertificateSaltFormat() {
            return this.session.GetServerCertificate().GetSignature();
        }
        
        public byte[] GetCertificateRawKey() {
            return this.session.GetServerCertificate().GetCertData();
        }
        
        /// <summary>
        /// The raw key setters write SetCertData on the installed object.
        /// </summary>
        public void SetCertificateRawKey(byte[] value) {
            try {
                this.session.GetServerCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateRawKeyText(System.String value) {
            try {
                this.session.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateKeyFormat() {
            return this.session.GetServerCertificate().GetStorePassword();
        }
        
        public void SetCertificateKeyFormatText(System.String value) {
            try {
                this.session.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetCertificateKeyStoreKind() {
            return this.session.GetServerCertificate().GetStoreType();
        }
        
        /// <summary>
        /// Same table; for example 0 gives USER and 1 gives MACHINE.
        /// </summary>
        public System.String GetCertificateKeyStoreKindName() {
            try {
                int kind = this.GetCertificateKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetCertificateKeyStoreKind(int value) {
            try {
                this.session.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same name table: "machine" stores 1.
        /// </summary>
        public void SetCertificateKeyStoreKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "USER":
                    this.SetCertificateKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetCertificateKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetCertificateKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetCertificateKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetCertificateKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetCertificateKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetCertificateKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetCertificateKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetCertificateKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetCertificateKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetCertificateKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetCertificateKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetCertificateKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetCertificateKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetCertificateKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetCertificateKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetCertificateKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetCertificateKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetCertificateKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetCertificateKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetCertificateKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetCertificateKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetCertificateKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetCertificateKeyStoreKind(99);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateKeyStoreFormat() {
            return this.session.GetServerCertificate().GetSubjectNameText();
        }
        
        /// <summary>
        /// Writes SetKeyAlias; the format getter reads GetSubjectNameText.
        /// </summary>
        public void SetCertificateKeyStoreFormat(System.String value) {
            try {
                this.session.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateKeyStorePath() {
            return this.session.GetServerCertificate().GetSubjectAltNames();
        }
        
        public System.String GetCertificateKeyStoreId() {
            return this.session.GetServerCertificate().GetSubjectKeyHash();
        }
        
        public System.String GetCertificateKeyStoreAlias() {
            return this.session.GetServerCertificate().GetSubjectText();
        }
        
        public System.String GetCertificateKeyStoreSubject() {
            return this.session.GetServerCertificate().GetIssuerHash();
        }
        
        public System.String GetCertificateKeyStoreIssuer() {
            return this.session.GetServerCertificate().GetKeyUsageName();
        }
        
        public void SetCertificateKeyStoreIssuer(System.String value) {
            try {
                this.session.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetCertificateKeyStoreSerial() {
            return this.session.GetServerCertificate().GetKeyUsageFlags();
        }
        
        public void SetCertificateKeyStoreSerial(int value) {
            try {
                this.session.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetCertificateKeyStoreThumbprint() {
            return this.session.GetServerCertificate().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// No setter installs the root certificate object in this class. These accessors work only
        /// on what GetPeerCertificate returns (the certificate the server presented).
        /// </summary>
        public System.String GetRootText() {
            // Reads through session.GetRemoteCertificate() without a null check.
            return this.session.GetRemoteCertificate().GetNotAfter();
        }
        
        public byte[] GetRootBytes() {
            return this.session.GetRemoteCertificate().GetPublicBytes();
        }
        
        /// <summary>
        /// Modifies the object GetRemoteCertificate() returns through SetKeyData; the segment and
        /// encoded setters do the same.
        /// </summary>
        public void SetRootBytes(byte[] value) {
            try {
                this.session.GetRemoteCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetRootSegment(byte[] value, int offset, int length) {
            try {
                this.session.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetRootEncoded(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootString() {
            return this.session.GetRemoteCertificate().GetNotBefore();
        }
        
        public System.String GetRootDecoded() {
            return this.session.GetRemoteCertificate().GetExtKeyUsage();
        }
        
        public void SetRootDecodedText(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootEncodingName() {
            return this.session.GetRemoteCertificate().GetMd5Fingerprint();
        }
        
        public System.String GetRootContentType() {
            return this.session.GetRemoteCertificate().GetCommonName();
        }
        
        public System.String GetRootMimeType() {
            return this.session.GetRemoteCertificate().GetPrivateKeyExport();
        }
        
        public System.Boolean IsRootCompressed() {
            return this.session.GetRemoteCertificate().HasPrivateKey();
        }
        
        public System.String GetRootCharset() {
            return this.session.GetRemoteCertificate().GetPrivateKeyInfo();
        }
        
        public System.String GetRootEncoding() {
            return this.session.GetRemoteCertificate().GetPrivateKeyExportXml();
        }
        
        public System.String GetRootHashName() {
            return this.session.GetRemoteCertificate().GetKeyAlgorithmName();
        }
        
        public void SetRootHashName(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetRootIterationCount() {
            return this.session.GetRemoteCertificate().GetVersion();
        }
        
        public System.String GetRootSaltText() {
            return this.session.GetRemoteCertificate().GetSerialNumber();
        }
        
        public System.String GetRootSaltFormat() {
            return this.session.GetRemoteCertificate().GetSignature();
        }
        
        public byte[] GetRootRawKey() {
            return this.session.GetRemoteCertificate().GetCertData();
        }
        
        /// <summary>
        /// The raw setters write SetCertData of the remote certificate object.
        /// </summary>
        public void SetRootRawKey(byte[] value) {
            try {
                this.session.GetRemoteCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetRootRawKeySegment(byte[] value, int offset, int length) {
            try {
                this.session.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetRootRawKeyText(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootKeyFormat() {
            return this.session.GetRemoteCertificate().GetStorePassword();
        }
        
        public void SetRootKeyFormatText(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetRootKeyStoreKind() {
            return this.session.GetRemoteCertificate().GetStoreType();
        }
        
        /// <summary>
        /// Same table; for example 3 gives PFXBLOB.
        /// </summary>
        public System.String GetRootKeyStoreKindName() {
            try {
                int kind = this.GetRootKeyStoreKind();
                switch (kind) {
                case 0:
                    return "USER";
                
                case 1:
                    return "MACHINE";
                
                case 2:
                    return "PFXFILE";
                
                case 3:
                    return "PFXBLOB";
                
                case 4:
                    return "JKSFILE";
                
                case 5:
                    return "JKSBLOB";
                
                case 6:
                    return "PEMKEY_FILE";
                
                case 7:
                    return "PEMKEY_BLOB";
                
                case 8:
                    return "PUBLIC_KEY_FILE";
                
                case 9:
                    return "PUBLIC_KEY_BLOB";
                
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                
                case 11:
                    return "P7BFILE";
                
                case 12:
                    return "P7BBLOB";
                
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                
                case 14:
                    return "PPKFILE";
                
                case 15:
                    return "PPKBLOB";
                
                case 16:
                    return "XMLFILE";
                
                case 17:
                    return "XMLBLOB";
                
                case 18:
                    return "JWKFILE";
                
                case 19:
                    return "JWKBLOB";
                
                case 20:
                    return "SECURITY_KEY";
                
                case 21:
                    return "BCFKSFILE";
                
                case 22:
                    return "BCFKSBLOB";
                
                case 99:
                    return "AUTO";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetRootKeyStoreKind(int value) {
            try {
                this.session.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Same name table: "pfxblob" stores 3.
        /// </summary>
        public void SetRootKeyStoreKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "USER":
                    this.SetRootKeyStoreKind(0);
                    break;
                
                case "MACHINE":
                    this.SetRootKeyStoreKind(1);
                    break;
                
                case "PFXFILE":
                    this.SetRootKeyStoreKind(2);
                    break;
                
                case "PFXBLOB":
                    this.SetRootKeyStoreKind(3);
                    break;
                
                case "JKSFILE":
                    this.SetRootKeyStoreKind(4);
                    break;
                
                case "JKSBLOB":
                    this.SetRootKeyStoreKind(5);
                    break;
                
                case "PEMKEY_FILE":
                    this.SetRootKeyStoreKind(6);
                    break;
                
                case "PEMKEY_BLOB":
                    this.SetRootKeyStoreKind(7);
                    break;
                
                case "PUBLIC_KEY_FILE":
                    this.SetRootKeyStoreKind(8);
                    break;
                
                case "PUBLIC_KEY_BLOB":
                    this.SetRootKeyStoreKind(9);
                    break;
                
                case "SSHPUBLIC_KEY_BLOB":
                    this.SetRootKeyStoreKind(10);
                    break;
                
                case "P7BFILE":
                    this.SetRootKeyStoreKind(11);
                    break;
                
                case "P7BBLOB":
                    this.SetRootKeyStoreKind(12);
                    break;
                
                case "SSHPUBLIC_KEY_FILE":
                    this.SetRootKeyStoreKind(13);
                    break;
                
                case "PPKFILE":
                    this.SetRootKeyStoreKind(14);
                    break;
                
                case "PPKBLOB":
                    this.SetRootKeyStoreKind(15);
                    break;
                
                case "XMLFILE":
                    this.SetRootKeyStoreKind(16);
                    break;
                
                case "XMLBLOB":
                    this.SetRootKeyStoreKind(17);
                    break;
                
                case "JWKFILE":
                    this.SetRootKeyStoreKind(18);
                    break;
                
                case "JWKBLOB":
                    this.SetRootKeyStoreKind(19);
                    break;
                
                case "SECURITY_KEY":
                    this.SetRootKeyStoreKind(20);
                    break;
                
                case "BCFKSFILE":
                    this.SetRootKeyStoreKind(21);
                    break;
                
                case "BCFKSBLOB":
                    this.SetRootKeyStoreKind(22);
                    break;
                
                case "AUTO":
                    this.SetRootKeyStoreKind(99);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootKeyStoreFormat() {
            return this.session.GetRemoteCertificate().GetSubjectNameText();
        }
        
        /// <summary>
        /// Writes SetKeyAlias while GetRootKeyStoreFormat reads GetSubjectNameText.
        /// </summary>
        public void SetRootKeyStoreFormat(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootKeyStorePath() {
            return this.session.GetRemoteCertificate().GetSubjectAltNames();
        }
        
        public System.String GetRootKeyStoreId() {
            return this.session.GetRemoteCertificate().GetSubjectKeyHash();
        }
        
        public System.String GetRootKeyStoreAlias() {
            return this.session.GetRemoteCertificate().GetSubjectText();
        }
        
        public System.String GetRootKeyStoreSubject() {
            return this.session.GetRemoteCertificate().GetIssuerHash();
        }
        
        public System.String GetRootKeyStoreIssuer() {
            return this.session.GetRemoteCertificate().GetKeyUsageName();
        }
        
        public void SetRootKeyStoreIssuer(System.String value) {
            try {
                this.session.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public int GetRootKeyStoreSerial() {
            return this.session.GetRemoteCertificate().GetKeyUsageFlags();
        }
        
        public void SetRootKeyStoreSerial(int value) {
            try {
                this.session.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public System.String GetRootKeyStoreThumbprint() {
            return this.session.GetRemoteCertificate().GetSignatureAlgorithm();
        }
        
        /// <summary>
        /// Reads session.GetTimeoutSeconds(); SetDigestKind writes SetTimeoutSeconds, which the
        /// constructor set to 60. Unlike the other Kind members it has no name table.
        /// </summary>
        public int GetDigestKind() {
            return this.session.GetTimeoutSeconds();
        }
        
        public void SetDigestKind(int value) {
            try {
                this.session.SetTimeoutSeconds(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Not a name lookup: returns session.GetPassword() directly, and SetDigestKindName stores
        /// any string through SetPassword without validation.
        /// </summary>
        public System.String GetDigestKindName() {
            return this.session.GetPassword();
        }
        
        public void SetDigestKindName(System.String value) {
            try {
                this.session.SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Reads GetPasswordType(); SetSignatureKind writes SetPasswordType.
        /// </summary>
        public int GetSignatureKind() {
            return this.session.GetPasswordType();
        }
        
        /// <summary>
        /// 0 DIGEST and 1 TEXT; any other code becomes CryptoException.
        /// </summary>
        public System.String GetSignatureKindName() {
            try {
                int kind = this.GetSignatureKind();
                switch (kind) {
                case 0:
                    return "DIGEST";
                
                case 1:
                    return "TEXT";
                
                default:
                    throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void SetSignatureKind(int value) {
            try {
                this.session.SetPasswordType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Case-insensitive: "text" stores 1.
        /// </summary>
        public void SetSignatureKindName(System.String value) {
            try {
                if (value == null)
                    throw new PgpException("The Enum string value can\'t be null.");
                switch (value.ToUpper()) {
                case "DIGEST":
                    this.SetSignatureKind(0);
                    break;
                
                case "TEXT":
                    this.SetSignatureKind(1);
                    break;
                
                default:
                    throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Pair over the session's User members, cleared to an empty string by the constructor.
        /// </summary>
        public System.String GetSignatureSource() {
            return this.session.GetUser();
        }
        
        public void SetSignatureSource(System.String value) {
            try {
                this.session.SetUser(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The cast binds to HttpRequestClient's string-returning GetRequestUrl; GetCompressionKind
        /// calls GetRequestUrl on the session without a cast and gets an int, so the two are
        /// different members.
        /// </summary>
        public System.String GetSignatureTag() {
            return ((HttpRequestClient) this.session).GetRequestUrl();
        }
        
        /// <summary>
        /// Writes SetUrl, left empty by the constructor.
        /// </summary>
        public void SetSignatureTag(System.String value) {
            try {
                this.session.SetUrl(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// Passes setting to session.ApplyConfig and returns its string; PgpException becomes
        /// CryptoException.
        /// </summary>
        public System.String GetSignatureValue(System.String setting) {
            try {
                return this.session.ApplyConfig(setting);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The six methods from here each make one session call (PauseBriefly, Interrupt,
        /// GetCharsetModeValue, Reset, StartTimeoutClock, AttachCurrentThread) and only convert
        /// PgpException; they keep no state of their own.
        /// </summary>
        public void ClearSignatureLog() {
            try {
                this.session.PauseBriefly();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void FlushSignatureLog() {
            try {
                this.session.Interrupt();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The return value of GetCharsetModeValue() is discarded; only exceptions from the call
        /// reach the caller.
        /// </summary>
        public void CloseSignatureLog() {
            try {
                this.session.GetCharsetModeValue();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void ResetSignatureLog() {
            try {
                this.session.Reset();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void StopSignatureLog() {
            try {
                this.session.StartTimeoutClock();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        public void StartSignatureLog() {
            try {
                this.session.AttachCurrentThread();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }
        
        /// <summary>
        /// The relays from here to the end each test sender, do nothing when it is null, and
        /// otherwise forward their arguments unchanged; they are virtual so a subclass can override
        /// them. This one goes to SetStatusText.
        /// </summary>
        public virtual void WriteFileStateCode(int code, System.String text) {
            if (this.sender != null) {
                this.sender.SetStatusText(code, text);
            }
        }
        
        /// <summary>
        /// Forwards to SetErrorText.
        /// </summary>
        public virtual void WriteFileStateValue(int code, System.String text) {
            if (this.sender != null) {
                this.sender.SetErrorText(code, text);
            }
        }
        
        /// <summary>
        /// Forwards the single code to SetCode.
        /// </summary>
        public virtual void WriteFileStateFlag(int code) {
            if (this.sender != null) {
                this.sender.SetCode(code);
            }
        }
        
        /// <summary>
        /// Forwards to SetLabelText.
        /// </summary>
        public virtual void WriteFileStateLabel(int code, System.String text) {
            if (this.sender != null) {
                this.sender.SetLabelText(code, text);
            }
        }
        
        /// <summary>
        /// Forwards the name and value to SetNameValue.
        /// </summary>
        public virtual void WriteFileStateName(System.String name, System.String value) {
            if (this.sender != null) {
                this.sender.SetNameValue(name, value);
            }
        }
        
        /// <summary>
        /// Forwards the key and value to SetKeyValue.
        /// </summary>
        public virtual void WriteFileStatePair(System.String key, System.String value) {
            if (this.sender != null) {
                this.sender.SetKeyValue(key, value);
            }
        }
        
        /// <summary>
        /// Forwards the four strings to SendRecord in the same order.
        /// </summary>
        public virtual void WriteFileStateEntry(System.String first, System.String second, System.String third, System.String fourth) {
            if (this.sender != null) {
                this.sender.SendRecord(first, second, third, fourth);
            }
        }
        
        /// <summary>
        /// Forwards five strings and the flag to SendRecordFlagged.
        /// </summary>
        public virtual void WriteFileStateHeader(System.String first, System.String second, System.String third, System.String fourth, System.String fifth, bool flag) {
            if (this.sender != null) {
                this.sender.SendRecordFlagged(first, second, third, fourth, fifth, flag);
            }
        }
        
        /// <summary>
        /// The byte array is passed as is, without the Clone the setters use.
        /// </summary>
        public virtual void WriteFileStateBuffer(System.String first, System.String second, System.String third, byte[] data) {
            if (this.sender != null) {
                this.sender.SendBinaryPayload(first, second, third, data);
            }
        }
        
        /// <summary>
        /// data and flags go to SendBinaryFlagged as the same array objects; nothing here copies
        /// them.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, System.String first, System.String second, System.String third, bool[] flags) {
            if (this.sender != null) {
                this.sender.SendBinaryFlagged(data, first, second, third, flags);
            }
        }
        
        /// <summary>
        /// Forwards message to SetTitle.
        /// </summary>
        public virtual void ForwardMessage(System.String message) {
            if (this.sender != null) {
                this.sender.SetTitle(message);
            }
        }
        
        /// <summary>
        /// Forwards count to SetPriority.
        /// </summary>
        public virtual void WriteFileStateCount(int count) {
            if (this.sender != null) {
                this.sender.SetPriority(count);
            }
        }
        
        /// <summary>
        /// items and flags are passed as the caller's arrays to SendListFlagged.
        /// </summary>
        public virtual void WriteFileStateList(System.String name, System.String[] items, System.String text, bool[] flags) {
            if (this.sender != null) {
                this.sender.SendListFlagged(name, items, text, flags);
            }
        }
        
        /// <summary>
        /// position is a long and length an int; both reach SendFrame unchecked, along with the
        /// data array.
        /// </summary>
        public virtual void WriteFileStateSegment(int code, long position, int length, byte[] data) {
            if (this.sender != null) {
                this.sender.SendFrame(code, position, length, data);
            }
        }
    }
}
