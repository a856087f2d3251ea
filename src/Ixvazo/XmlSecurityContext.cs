/*
 * Wraps one SoapSecurityMessage and offers its settings as flat get and set methods: MIME parts, a
 * signing certificate, a recipient certificate, a single encryption certificate, a separate list
 * of encryption certificates, algorithms, credentials, streams and run operations. The get and set
 * members forward to the object in the message field, either directly or through another member of
 * this class. Most setters and run methods catch PgpException and rethrow it wrapped in
 * CryptoException, while getters and list edits let exceptions through unchanged. Enumerated
 * settings also have upper-case name forms, translated to and from integers by switch tables. In
 * the other direction, the ITokenWriter methods relay their arguments to an optional listener. The
 * message is created in the constructor and released by Dispose, after which the members that
 * reach it can no longer be used.
 */
namespace Ixvazo {
    /// <summary>
    /// The constructor passes this instance to the message as its first argument. The ITokenWriter
    /// methods at the end of the class forward whatever is written to them to the listener, and
    /// IDisposable lets callers release the message deterministically.
    /// </summary>
    internal class XmlSecurityContext : ITokenWriter, System.IDisposable {
        /// <summary>
        /// Canonicalization mode codes. SetC14nMode and GetC14nMode use the same integers as
        /// literals, so 0 through 5 line up with the names C14N, C14NCOMMENTS, C14N11,
        /// C14N11COMMENTS, EXC_C14N and EXC_C14NCOMMENTS.
        /// </summary>
        public const int C14N = 0;

        public const int C14NComments = 1;

        public const int C14N11 = 2;

        public const int C14N11Comments = 3;

        public const int ExclusiveC14N = 4;

        public const int ExclusiveC14NComments = 5;

        /// <summary>
        /// Password type codes. SetTransformModeName maps "DIGEST" to 0 and "TEXT" to 1 as
        /// literals, matching these values, and the constructor's SetPasswordType(0) starts an
        /// instance on Digest.
        /// </summary>
        public const int Digest = 0;

        public const int Text = 1;

        /// <summary>
        /// The one message that every accessor reads and writes. The constructor sets it and
        /// Dispose clears it, so it is null after Dispose, and it stays null if the
        /// SoapSecurityMessage constructor throws PgpException.
        /// </summary>
        private SoapSecurityMessage message;

        /// <summary>
        /// Receiver for the Write callbacks. It may be null, in which case those callbacks do
        /// nothing, and SetListener can replace it at any time.
        /// </summary>
        private IPairWriter2 listener;

        /// <summary>
        /// Builds a context with no listener, and with the context itself as owner, by way of the
        /// one-argument and then the three-argument constructor.
        /// </summary>
        public XmlSecurityContext() : this((IPairWriter2)(null)) {
        }

        /// <summary>
        /// Passes a null owner, which the main constructor replaces with this instance.
        /// </summary>
        public XmlSecurityContext(IPairWriter2 listener) : this(listener, null) {
        }

        /// <summary>
        /// Creates the message, then applies defaults in a fixed order: encryption algorithm,
        /// digest algorithm, signature algorithm, empty password, password type 0 and empty
        /// username.
        /// </summary>
        public XmlSecurityContext(IPairWriter2 listener, object owner) {
            this.listener = listener;
            try {
                // The message receives this context as its first argument. When no owner is
                // supplied, it receives this context again as the owner.
                this.message = new SoapSecurityMessage(this, (owner == null) ? this : owner);
                // If the message construction or any of these setters throws PgpException, the
                // empty catch below discards it, skips the remaining defaults and still completes
                // construction. For example, a failure inside SetDigestAlgorithm leaves the
                // encryption algorithm applied but the signature algorithm, password type,
                // password and username never set.
                this.message.SetEncryptionAlgorithm("3DES");
                this.message.SetDigestAlgorithm("sha256");
                this.message.SetSignatureAlgorithm("sha-256");
                // Password and username start as empty strings rather than null.
                this.message.SetPasswordValue("");
                this.message.SetPasswordType(0);
                this.message.SetUsernameValue("");
            } catch (PgpException) {
            }
        }

        /// <summary>
        /// Releases the message once, and the null check makes a second call a no-op. Afterwards
        /// every member that dereferences message fails, while SetListener and the Write callbacks
        /// keep working because they touch only the listener.
        /// </summary>
        public void Dispose() {
            if ((this.message != null)) {
                this.message.Dispose();
                // Clearing the field is what makes a repeated Dispose do nothing instead of
                // disposing twice.
                this.message = null;
            }
        }

        /// <summary>
        /// Swaps the callback receiver. Events written after this call go to the new listener, and
        /// passing null silences them.
        /// </summary>
        public void SetListener(IPairWriter2 listener) {
            this.listener = listener;
        }

        /// <summary>
        /// Removes the part at the given index, and later parts shift down by one, so indexes held
        /// from before now address different parts. There is no try block, so exceptions from the
        /// list reach the caller unwrapped.
        /// </summary>
        public void RemovePart(int index) {
            this.message.GetMimePartList().RemoveAt(index);
        }

        /// <summary>
        /// Empties the part list. GetKeyDataCount then returns 0, and no index is valid for the
        /// part accessors until a part is added.
        /// </summary>
        public void ClearParts() {
            this.message.GetMimePartList().Clear();
        }

        /// <summary>
        /// Appends a default MimePart, whose index equals the count before the call; on an empty
        /// list the first AddPart yields index 0. An exception from the MimePart constructor is not
        /// wrapped here.
        /// </summary>
        public void AddPart() {
            this.message.GetMimePartList().Add(new MimePart());
        }

        /// <summary>
        /// Appends a part built from one source string. Indexing and exception behavior are the
        /// same as for the parameterless overload.
        /// </summary>
        public void AddPart(string source) {
            this.message.GetMimePartList().Add(new MimePart(source));
        }

        /// <summary>
        /// Appends a part built from a source and an option string, both passed to MimePart
        /// unchanged.
        /// </summary>
        public void AddPart(string source, string option) {
            this.message.GetMimePartList().Add(new MimePart(source, option));
        }

        /// <summary>
        /// Three-string form. Each argument reaches the MimePart constructor as given, with no
        /// checks in this class.
        /// </summary>
        public void AddPart(string source, string option, string extra) {
            this.message.GetMimePartList().Add(new MimePart(source, option, extra));
        }

        /// <summary>
        /// Returns the number of MIME parts, which bounds every part accessor. Valid indexes run
        /// from 0 to this count minus one, so with three parts, index 3 is already out of range.
        /// </summary>
        public int GetKeyDataCount() {
            return this.message.GetMimePartList().Count;
        }

        /// <summary>
        /// Part getters cast the list element to MimePart and read one property. They have no try
        /// block, so any exception, PgpException included, reaches the caller as thrown. The casts
        /// rely on the list holding only MimePart instances, which is all AddPart puts there.
        /// </summary>
        public string GetPartDisposition(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetDisposition();
        }

        /// <summary>
        /// Part setters wrap a PgpException from MimePart in CryptoException. Other exception
        /// types, such as one from the list indexer or the cast, pass through unchanged.
        /// </summary>
        public void SetPartDisposition(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetDisposition(value);
            } catch (PgpException ex) {
                // The caught PgpException is handed to the CryptoException constructor, so the new
                // exception is built from the original failure.
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the MIME type of the part at the given index. The setter below follows the same
        /// wrapping rule as the other part setters.
        /// </summary>
        public string GetPartMimeType(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetMimeType();
        }

        /// <summary>
        /// Writes the MIME type. Any validation of the value happens inside MimePart, not here.
        /// </summary>
        public void SetPartMimeType(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetMimeType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the location string of the part at the given index.
        /// </summary>
        public string GetPartLocation(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetLocation();
        }

        /// <summary>
        /// Writes the location of the part. A PgpException raised by MimePart arrives at the caller
        /// as CryptoException.
        /// </summary>
        public void SetPartLocation(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetLocation(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Content type is a separate property from the MIME type above, and each has its own
        /// getter and setter on MimePart.
        /// </summary>
        public string GetPartContentType(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetContentType();
        }

        /// <summary>
        /// Writes the content type of one part without touching its MIME type.
        /// </summary>
        public void SetPartContentType(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetContentType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Read-only: this class offers no setter for the transfer encoding.
        /// </summary>
        public string GetPartTransferEncoding(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetTransferEncoding();
        }

        /// <summary>
        /// Boundary string of the part at the given index, with a matching setter below.
        /// </summary>
        public string GetPartBoundary(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetBoundary();
        }

        /// <summary>
        /// Writes the boundary of one part. The value goes to MimePart unchanged.
        /// </summary>
        public void SetPartBoundary(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetBoundary(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns whatever MimePart.ToBytes produces for the part, and GetPartText decodes the
        /// same bytes.
        /// </summary>
        public byte[] GetPartBytes(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).ToBytes();
        }

        /// <summary>
        /// Decodes the part's bytes with the encoding the message names at call time, so changing
        /// that encoding changes the text returned for the same bytes. A PgpException from ToBytes
        /// or GetEncodingName is wrapped.
        /// </summary>
        public string GetPartText(int index) {
            try {
                return TextEncoder.GetString(((MimePart)(this.message.GetMimePartList()[index])).ToBytes(), this.message.GetEncodingName());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Hands MimePart a clone of the array, so later changes the caller makes to data do not
        /// reach the stored part. A null array is passed as null, without cloning.
        /// </summary>
        public void SetPartBytes(int index, byte[] data) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).WriteBytes((((data != null) ? ((byte[])(data.Clone())) : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores the result of StringHelper.CopyRange over data, offset and length, not the
        /// caller's array itself.
        /// </summary>
        public void SetPartBytes(int index, byte[] data, int offset, int length) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).WriteBytes(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes, which receives no encoding name, before
        /// storing it as the part's bytes.
        /// </summary>
        public void SetPartText(int index, string text) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).WriteBytes(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Integer encoding mode of the part. This class applies no name mapping to it.
        /// </summary>
        public int GetPartEncodingMode(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetEncodingMode();
        }

        /// <summary>
        /// Passes the mode to MimePart without checking it, so any range check happens there, and
        /// its PgpException is wrapped.
        /// </summary>
        public void SetPartEncodingMode(int index, int mode) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetEncodingMode(mode);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// File name of the part at the given index.
        /// </summary>
        public string GetPartFileName(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetFileName();
        }

        /// <summary>
        /// Writes the file name. This property is kept apart from the content name further down.
        /// </summary>
        public void SetPartFileName(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetFileName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Content ID of the part at the given index.
        /// </summary>
        public string GetPartContentId(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetContentId();
        }

        /// <summary>
        /// Writes the content ID of one part. A PgpException from MimePart is wrapped.
        /// </summary>
        public void SetPartContentId(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetContentId(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the input stream object exactly as MimePart holds it.
        /// </summary>
        public System.IO.Stream GetPartInputStream(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetInputStream();
        }

        /// <summary>
        /// The stream is cast to ByteStream2 before MimePart sees it. A null stream passes through
        /// as null, but a stream of any other type throws InvalidCastException, which is not
        /// wrapped because the catch handles only PgpException.
        /// </summary>
        public void SetPartInputStream(int index, System.IO.Stream stream) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetInputStream(((ByteStream2)(stream)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Content name of the part at the given index.
        /// </summary>
        public string GetPartContentName(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetContentName();
        }

        /// <summary>
        /// Writes the content name, independently of the file name.
        /// </summary>
        public void SetPartContentName(int index, string value) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetContentName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Output-stream counterpart of GetPartInputStream.
        /// </summary>
        public System.IO.Stream GetPartOutputStream(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetOutputStream();
        }

        /// <summary>
        /// Same ByteStream2 cast rule as SetPartInputStream: null is accepted, other stream types
        /// fail before MimePart is called.
        /// </summary>
        public void SetPartOutputStream(int index, System.IO.Stream stream) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SetOutputStream(((ByteStream2)(stream)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the index of the transform currently selected on the part.
        /// </summary>
        public int GetPartTransformIndex(int index) {
            return ((MimePart)(this.message.GetMimePartList()[index])).GetTransformIndex();
        }

        /// <summary>
        /// Selects a transform on the part by integer. The value is not checked here, and a
        /// PgpException from MimePart is wrapped.
        /// </summary>
        public void SelectPartTransform(int index, int transform) {
            try {
                ((MimePart)(this.message.GetMimePartList()[index])).SelectTransform(transform);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the integer from the message's lK. GetC14nMode reads its value through this
        /// method.
        /// </summary>
        public int GetReferenceCount() {
            return this.message.lK();
        }

        /// <summary>
        /// Turns the integer from GetReferenceCount into a canonicalization name, using the same
        /// numbering as the C14N constants. For example, a value of 3 yields "C14N11COMMENTS".
        /// </summary>
        public string GetC14nMode() {
            try {
                int mode = this.GetReferenceCount();
                switch (mode) {
                    case 0:
                        return "C14N";
                    case 1:
                        return "C14NCOMMENTS";
                    case 2:
                        return "C14N11";
                    case 3:
                        return "C14N11COMMENTS";
                    case 4:
                        return "EXC_C14N";
                    case 5:
                        return "EXC_C14NCOMMENTS";
                    default:
                        // Any value outside 0 to 5 raises PgpException here, and the catch below
                        // converts it to CryptoException. For example, 6 fails with a message
                        // naming '6' as invalid.
                        throw new PgpException(("The Enum value \'" + (mode.ToString() + "\' is invalid.")));
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the mode integer to the message's jL without a range check. SetC14nMode is the
        /// path that limits it to 0 through 5.
        /// </summary>
        public void SetC14nModeValue(int mode) {
            try {
                this.message.jL(mode);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Accepts a canonicalization name in any letter case and stores its code through
        /// SetC14nModeValue.
        /// </summary>
        public void SetC14nMode(string name) {
            try {
                // Null is rejected before ToUpper is reached, and the rejection surfaces to the
                // caller as CryptoException.
                if ((name == null)) {
                    throw new PgpException("The Enum string value can\'t be null.");
                }
                // ToUpper uses the current culture. For example, "exc_c14n" becomes "EXC_C14N" and
                // selects 4.
                switch (name.ToUpper()) {
                    case "C14N":
                        this.SetC14nModeValue(0);
                        break;
                    case "C14NCOMMENTS":
                        this.SetC14nModeValue(1);
                        break;
                    case "C14N11":
                        this.SetC14nModeValue(2);
                        break;
                    case "C14N11COMMENTS":
                        this.SetC14nModeValue(3);
                        break;
                    case "EXC_C14N":
                        this.SetC14nModeValue(4);
                        break;
                    case "EXC_C14NCOMMENTS":
                        this.SetC14nModeValue(5);
                        break;
                    default:
                        // Any name not matched above ends here.
                        throw new PgpException(("The Enum string value \'" + (name + "\' is invalid.")));
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes null as the signing certificate. ResetSigningCert, by contrast, installs an empty
        /// CertificateManager2.
        /// </summary>
        public void ClearSigningCert() {
            try {
                this.message.SetSigningCert(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments as the signing certificate,
        /// replacing whatever was there.
        /// </summary>
        public void ResetSigningCert() {
            try {
                this.message.SetSigningCert(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the signing certificate from a single string. A PgpException from
        /// CertificateManager2 or from the message is wrapped.
        /// </summary>
        public void SetSigningCert(string source) {
            try {
                this.message.SetSigningCert(new CertificateManager2(source));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the data before handing it to CertificateManager2, so the caller may reuse its
        /// array. Null passes through unchanged.
        /// </summary>
        public void SetSigningCert(byte[] data) {
            try {
                this.message.SetSigningCert(new CertificateManager2((((data != null) ? ((byte[])(data.Clone())) : null))));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store type, store name, password and subject go to CertificateManager2 unchanged. The
        /// store type uses the codes named by GetKeyStoreTypeName, such as 2 for PFXFILE.
        /// </summary>
        public void SetSigningCert(int storeType, string store, string password, string subject) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, store, password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Adds a fifth string argument, which is passed through unchanged.
        /// </summary>
        public void SetSigningCert(int storeType, string store, string password, string subject, string extra) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, store, password, subject, extra));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store given by name, with the certificate identified by encoded bytes that are cloned
        /// first.
        /// </summary>
        public void SetSigningCert(int storeType, string store, string password, byte[] encoded) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, store, password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store supplied as bytes, cloned before use, with the subject given as a string.
        /// </summary>
        public void SetSigningCert(int storeType, byte[] storeData, string password, string subject) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Byte store plus the extra string; only the array is cloned.
        /// </summary>
        public void SetSigningCert(int storeType, byte[] storeData, string password, string subject, string extra) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject, extra));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store bytes and the encoded bytes are cloned independently, and each keeps null as
        /// null.
        /// </summary>
        public void SetSigningCert(int storeType, byte[] storeData, string password, byte[] encoded) {
            try {
                this.message.SetSigningCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Every signing-cert accessor reads the object returned by the message's a(), which is
        /// the one SetSigningCert installs.
        /// </summary>
        public string GetSigningCertNotAfter() {
            return this.message.GetSigningCert().GetNotAfter();
        }

        /// <summary>
        /// Returns the public key bytes as the certificate object gives them. This class makes no
        /// copy of them.
        /// </summary>
        public byte[] GetSigningCertPublicBytes() {
            return this.message.GetSigningCert().GetPublicBytes();
        }

        /// <summary>
        /// Replaces the signing certificate's key data with a clone of the array. A PgpException
        /// from SetKeyData is wrapped.
        /// </summary>
        public void SetSigningCertKeyData(byte[] data) {
            try {
                this.message.GetSigningCert().SetKeyData((((data != null) ? ((byte[])(data.Clone())) : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Range form: the bytes stored are whatever StringHelper.CopyRange returns for data,
        /// offset and length.
        /// </summary>
        public void SetSigningCertKeyData(byte[] data, int offset, int length) {
            try {
                this.message.GetSigningCert().SetKeyData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text form: StringHelper.ToBytes converts the string before SetKeyData sees it.
        /// </summary>
        public void SetSigningCertKeyData(string text) {
            try {
                this.message.GetSigningCert().SetKeyData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Start of the signing certificate's validity, as a string.
        /// </summary>
        public string GetSigningCertNotBefore() {
            return this.message.GetSigningCert().GetNotBefore();
        }

        /// <summary>
        /// Extended key usage string of the signing certificate.
        /// </summary>
        public string GetSigningCertExtKeyUsage() {
            return this.message.GetSigningCert().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the extended key usage string, and failures arrive as CryptoException.
        /// </summary>
        public void SetSigningCertExtKeyUsage(string value) {
            try {
                this.message.GetSigningCert().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// MD5 fingerprint string as reported by the signing certificate object.
        /// </summary>
        public string GetSigningCertMd5Fingerprint() {
            return this.message.GetSigningCert().GetMd5Fingerprint();
        }

        /// <summary>
        /// Common name of the signing certificate.
        /// </summary>
        public string GetSigningCertCommonName() {
            return this.message.GetSigningCert().GetCommonName();
        }

        /// <summary>
        /// Returns the private key export string from the signing certificate object.
        /// </summary>
        public string GetSigningCertPrivateKeyExport() {
            return this.message.GetSigningCert().GetPrivateKeyExport();
        }

        /// <summary>
        /// True when the signing certificate object reports that it holds a private key.
        /// </summary>
        public bool SigningCertHasPrivateKey() {
            return this.message.GetSigningCert().HasPrivateKey();
        }

        /// <summary>
        /// Private key information string of the signing certificate.
        /// </summary>
        public string GetSigningCertPrivateKeyInfo() {
            return this.message.GetSigningCert().GetPrivateKeyInfo();
        }

        /// <summary>
        /// XML form of the private key export.
        /// </summary>
        public string GetSigningCertPrivateKeyExportXml() {
            return this.message.GetSigningCert().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// Name of the key algorithm used by the signing certificate.
        /// </summary>
        public string GetSigningCertKeyAlgorithmName() {
            return this.message.GetSigningCert().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Forwards the value to SetStorePasswordIfOpen on the signing certificate. Whether it is
        /// applied is decided inside CertificateManager2, not here.
        /// </summary>
        public void SetSigningCertStorePasswordIfOpen(string value) {
            try {
                this.message.GetSigningCert().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Integer version of the signing certificate.
        /// </summary>
        public int GetSigningCertVersion() {
            return this.message.GetSigningCert().GetVersion();
        }

        /// <summary>
        /// Serial number string of the signing certificate.
        /// </summary>
        public string GetSigningCertSerialNumber() {
            return this.message.GetSigningCert().GetSerialNumber();
        }

        /// <summary>
        /// Signature string of the signing certificate.
        /// </summary>
        public string GetSigningCertSignature() {
            return this.message.GetSigningCert().GetSignature();
        }

        /// <summary>
        /// Raw certificate bytes of the signing certificate, returned without copying in this
        /// class.
        /// </summary>
        public byte[] GetSigningCertData() {
            return this.message.GetSigningCert().GetCertData();
        }

        /// <summary>
        /// Replaces the certificate bytes with a clone of the array, or with null if the argument
        /// is null.
        /// </summary>
        public void SetSigningCertData(byte[] data) {
            try {
                this.message.GetSigningCert().SetCertData((((data != null) ? ((byte[])(data.Clone())) : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Range form of SetSigningCertData, storing the result of StringHelper.CopyRange.
        /// </summary>
        public void SetSigningCertData(byte[] data, int offset, int length) {
            try {
                this.message.GetSigningCert().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text form: the string is converted by StringHelper.ToBytes before being stored as
        /// certificate data.
        /// </summary>
        public void SetSigningCertData(string text) {
            try {
                this.message.GetSigningCert().SetCertData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the store password held by the signing certificate.
        /// </summary>
        public string GetSigningCertStorePassword() {
            return this.message.GetSigningCert().GetStorePassword();
        }

        /// <summary>
        /// Writes the store password unconditionally, unlike SetSigningCertStorePasswordIfOpen.
        /// </summary>
        public void SetSigningCertStorePassword(string value) {
            try {
                this.message.GetSigningCert().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Integer store type of the signing certificate. GetKeyStoreTypeName maps it to a name.
        /// </summary>
        public int GetSigningCertStoreType() {
            return this.message.GetSigningCert().GetStoreType();
        }

        /// <summary>
        /// Maps the signing certificate's store type to its name. Codes 0 through 22 form a
        /// contiguous run and 99 stands for AUTO, so anything else, such as 23 or 50, raises
        /// PgpException and leaves as CryptoException.
        /// </summary>
        public string GetKeyStoreTypeName() {
            try {
                int storeType = this.GetSigningCertStoreType();
                // Example: a store type of 13 returns "SSHPUBLIC_KEY_FILE", which sits apart from
                // the blob form at 10 rather than next to it.
                switch (storeType) {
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
                        throw new PgpException(("The Enum value \'" + (storeType.ToString() + "\' is invalid.")));
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the integer straight to the certificate, so codes outside the name table, such as
        /// 30, are not rejected here.
        /// </summary>
        public void SetSigningCertStoreType(int storeType) {
            try {
                this.message.GetSigningCert().SetStoreType(storeType);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Name-to-code inverse of GetKeyStoreTypeName, applied to the signing certificate. Case is
        /// ignored through ToUpper, so "pfxfile" sets 2.
        /// </summary>
        public void SetKeyStoreTypeName(string name) {
            try {
                // Null is rejected up front and reported as CryptoException.
                if ((name == null)) {
                    throw new PgpException("The Enum string value can\'t be null.");
                }
                switch (name.ToUpper()) {
                    case "USER":
                        this.SetSigningCertStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetSigningCertStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetSigningCertStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetSigningCertStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetSigningCertStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetSigningCertStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetSigningCertStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetSigningCertStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetSigningCertStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetSigningCertStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetSigningCertStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetSigningCertStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetSigningCertStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetSigningCertStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetSigningCertStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetSigningCertStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetSigningCertStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetSigningCertStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetSigningCertStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetSigningCertStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetSigningCertStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetSigningCertStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetSigningCertStoreType(22);
                        break;
                    case "AUTO":
                        // AUTO is the only name whose code breaks the 0 to 22 sequence.
                        this.SetSigningCertStoreType(99);
                        break;
                    default:
                        // Any name not in the table ends here.
                        throw new PgpException(("The Enum string value \'" + (name + "\' is invalid.")));
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Subject name text of the signing certificate.
        /// </summary>
        public string GetSigningCertSubjectNameText() {
            return this.message.GetSigningCert().GetSubjectNameText();
        }

        /// <summary>
        /// Sets the key alias on the signing certificate. This class has no getter for the alias.
        /// </summary>
        public void SetSigningCertKeyAlias(string value) {
            try {
                this.message.GetSigningCert().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Subject alternative names string of the signing certificate.
        /// </summary>
        public string GetSigningCertSubjectAltNames() {
            return this.message.GetSigningCert().GetSubjectAltNames();
        }

        /// <summary>
        /// Subject key hash string of the signing certificate.
        /// </summary>
        public string GetSigningCertSubjectKeyHash() {
            return this.message.GetSigningCert().GetSubjectKeyHash();
        }

        public string GetSigningCertSubjectText() {
            return this.message.GetSigningCert().GetSubjectText();
        }

        /// <summary>
        /// Issuer hash string of the signing certificate.
        /// </summary>
        public string GetSigningCertIssuerHash() {
            return this.message.GetSigningCert().GetIssuerHash();
        }

        /// <summary>
        /// Key usage expressed as a name string.
        /// </summary>
        public string GetSigningCertKeyUsageName() {
            return this.message.GetSigningCert().GetKeyUsageName();
        }

        /// <summary>
        /// Key usage can be written either as a name here or as integer flags below, and both go to
        /// the same certificate object.
        /// </summary>
        public void SetSigningCertKeyUsageName(string value) {
            try {
                this.message.GetSigningCert().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Key usage expressed as integer flags.
        /// </summary>
        public int GetSigningCertKeyUsageFlags() {
            return this.message.GetSigningCert().GetKeyUsageFlags();
        }

        /// <summary>
        /// Writes the flags unchecked. A PgpException from the certificate object is wrapped.
        /// </summary>
        public void SetSigningCertKeyUsageFlags(int flags) {
            try {
                this.message.GetSigningCert().SetKeyUsageFlags(flags);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Signature algorithm string of the signing certificate, separate from the message-level
        /// GetSignatureAlgorithm.
        /// </summary>
        public string GetSigningCertSignatureAlgorithm() {
            return this.message.GetSigningCert().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Returns the string from the message's lI. Its setter writes through je, a different
        /// message member.
        /// </summary>
        public string GetUnsupportedString() {
            return this.message.lI();
        }

        /// <summary>
        /// A PgpException from je is wrapped.
        /// </summary>
        public void SetUnsupportedString(string value) {
            try {
                this.message.je(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads through the message's lW, while the setter below goes through jy.
        /// </summary>
        public string GetUnsupportedStringB() {
            return this.message.lW();
        }

        /// <summary>
        /// A PgpException from jy is wrapped.
        /// </summary>
        public void SetUnsupportedStringB(string value) {
            try {
                this.message.jy(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the message's GetMessageHeaders string, whose counterpart SetMessageHeaders is
        /// called by SetContentTypeBoundary.
        /// </summary>
        public string GetContentType() {
            return this.message.GetMessageHeaders();
        }

        /// <summary>
        /// Writes through SetMessageHeaders, and a PgpException is wrapped.
        /// </summary>
        public void SetContentTypeBoundary(string value) {
            try {
                this.message.SetMessageHeaders(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the value that SetEncryptionAlgorithm writes; the constructor default "3DES" is stored as
        /// its tripledes-cbc URI.
        /// </summary>
        public string GetEncryptionAlgorithm() {
            return this.message.GetEncryptionAlgorithm();
        }

        /// <summary>
        /// Any validation of the algorithm string happens in the message, and a PgpException from
        /// it is wrapped.
        /// </summary>
        public void SetEncryptionAlgorithm(string value) {
            try {
                this.message.SetEncryptionAlgorithm(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The list of encryption certificates is separate from the single encryption certificate
        /// set by SetEncryptionCert. Removing an entry shifts the later indexes down by one.
        /// </summary>
        public void RemoveEncryptionCert(int index) {
            this.message.GetEncryptionCerts().RemoveAt(index);
        }

        /// <summary>
        /// Empties the list without touching the single encryption certificate.
        /// </summary>
        public void ClearEncryptionCerts() {
            this.message.GetEncryptionCerts().Clear();
        }

        /// <summary>
        /// List additions have no try block, so a PgpException from CertificateManager2 reaches the
        /// caller unwrapped, unlike with the SetEncryptionCert overloads.
        /// </summary>
        public void AddEncryptionCert() {
            this.message.GetEncryptionCerts().Add(new CertificateManager2());
        }

        /// <summary>
        /// Appends a certificate built from one string.
        /// </summary>
        public void AddEncryptionCert(string source) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(source));
        }

        /// <summary>
        /// The array is cloned before construction, and null stays null.
        /// </summary>
        public void AddEncryptionCert(byte[] data) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2((((data != null) ? ((byte[])(data.Clone())) : null))));
        }

        /// <summary>
        /// New entries go to the end, so an added certificate's index is the count before the call.
        /// </summary>
        public void AddEncryptionCert(int storeType, string store, string password, string subject) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, store, password, subject));
        }

        /// <summary>
        /// Five-argument form, with the extra string passed through unchanged.
        /// </summary>
        public void AddEncryptionCert(int storeType, string store, string password, string subject, string extra) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, store, password, subject, extra));
        }

        /// <summary>
        /// Store given by name with encoded bytes, which are cloned first.
        /// </summary>
        public void AddEncryptionCert(int storeType, string store, string password, byte[] encoded) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, store, password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
        }

        /// <summary>
        /// Store supplied as bytes, cloned before construction.
        /// </summary>
        public void AddEncryptionCert(int storeType, byte[] storeData, string password, string subject) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject));
        }

        public void AddEncryptionCert(int storeType, byte[] storeData, string password, string subject, string extra) {
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject, extra));
        }

        public void AddEncryptionCert(int storeType, byte[] storeData, string password, byte[] encoded) {
            // Both arrays are cloned independently before the entry is added.
            this.message.GetEncryptionCerts().Add(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
        }

        /// <summary>
        /// Valid indexes for the indexed encryption-certificate accessors run from 0 to this count
        /// minus one.
        /// </summary>
        public int GetEncryptionCertCount() {
            return this.message.GetEncryptionCerts().Count;
        }

        /// <summary>
        /// Indexed getters act on the list. The parameterless overloads with the same names act on
        /// the single encryption certificate instead.
        /// </summary>
        public string GetEncryptionCertNotAfter(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetNotAfter();
        }

        /// <summary>
        /// Public key bytes of the listed certificate, returned as given.
        /// </summary>
        public byte[] GetEncryptionCertPublicBytes(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetPublicBytes();
        }

        /// <summary>
        /// Decodes the public key bytes of the listed certificate with the message's current
        /// encoding name. A PgpException from either step is wrapped.
        /// </summary>
        public string GetEncryptionCertPublicText(int index) {
            try {
                return TextEncoder.GetString(((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetPublicBytes(), this.message.GetEncodingName());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Indexed key data setter: clones the array, then writes it to the certificate at the
        /// given index.
        /// </summary>
        public void SetEncryptionCertKeyData(int index, byte[] data) {
            try {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyData((((data != null) ? ((byte[])(data.Clone())) : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Range form, storing the result of StringHelper.CopyRange for the certificate at the
        /// given index.
        /// </summary>
        public void SetEncryptionCertKeyData(int index, byte[] data, int offset, int length) {
            try {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text form, converted by StringHelper.ToBytes.
        /// </summary>
        public void SetEncryptionCertKeyData(int index, string text) {
            try {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Start of the listed certificate's validity.
        /// </summary>
        public string GetEncryptionCertNotBefore(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetNotBefore();
        }

        public string GetEncryptionCertExtKeyUsage(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the extended key usage of one listed certificate.
        /// </summary>
        public void SetEncryptionCertExtKeyUsage(int index, string value) {
            try {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertMd5Fingerprint(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetMd5Fingerprint();
        }

        /// <summary>
        /// Common name of the listed certificate.
        /// </summary>
        public string GetEncryptionCertCommonName(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetCommonName();
        }

        public string GetEncryptionCertPrivateKeyExport(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports whether the listed certificate holds a private key.
        /// </summary>
        public bool EncryptionCertHasPrivateKey(int index) {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).HasPrivateKey();
        }
        public string GetEncryptionCertPrivateKeyInfo(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetPrivateKeyInfo();
        }

        public string GetEncryptionCertPrivateKeyExportXml(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetPrivateKeyExportXml();
        }
        public string GetEncryptionCertKeyAlgorithmName(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetKeyAlgorithmName();
        }

        /// <summary>
        /// Forwards to SetStorePasswordIfOpen on the listed certificate, which decides whether to
        /// apply the value.
        /// </summary>
        public void SetEncryptionCertStorePasswordIfOpen(int index, string value)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Integer version of the listed certificate.
        /// </summary>
        public int GetEncryptionCertVersion(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetVersion();
        }

        public string GetEncryptionCertSerialNumber(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSerialNumber();
        }

        public string GetEncryptionCertSignature(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSignature();
        }

        /// <summary>
        /// Raw certificate bytes of the listed certificate.
        /// </summary>
        public byte[] GetEncryptionCertData(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetCertData();
        }

        /// <summary>
        /// Decodes the listed certificate's raw bytes as text with the message's encoding name, as
        /// GetEncryptionCertPublicText does for the public key.
        /// </summary>
        public string GetEncryptionCertDataText(int index)
        {
            try
            {
                return TextEncoder.GetString(((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetCertData(), this.message.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Replaces the listed certificate's data with a clone of the array.
        /// </summary>
        public void SetEncryptionCertData(int index, byte[] data)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetCertData((((data != null) ? ((byte[])(data.Clone())) : null)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Range form for one listed certificate.
        /// </summary>
        public void SetEncryptionCertData(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text form for one listed certificate.
        /// </summary>
        public void SetEncryptionCertData(int index, string text)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store password of the listed certificate.
        /// </summary>
        public string GetEncryptionCertStorePassword(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetStorePassword();
        }

        /// <summary>
        /// Writes the store password unconditionally.
        /// </summary>
        public void SetEncryptionCertStorePassword(int index, string value)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// List entries have no name-based store-type accessors here, so use the integer codes from
        /// the table in GetEncryptionCertStoreTypeName.
        /// </summary>
        public int GetEncryptionCertStoreType(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetStoreType();
        }

        /// <summary>
        /// The store-type integer is not checked in this class.
        /// </summary>
        public void SetEncryptionCertStoreType(int index, int storeType)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetStoreType(storeType);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Subject name text of the listed certificate.
        /// </summary>
        public string GetEncryptionCertSubjectNameText(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSubjectNameText();
        }

        /// <summary>
        /// Sets the key alias on the listed certificate.
        /// </summary>
        public void SetEncryptionCertKeyAlias(int index, string value)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertSubjectAltNames(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSubjectAltNames();
        }

        public string GetEncryptionCertSubjectKeyHash(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSubjectKeyHash();
        }

        public string GetEncryptionCertSubjectText(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSubjectText();
        }

        public string GetEncryptionCertIssuerHash(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetIssuerHash();
        }

        public string GetEncryptionCertKeyUsageName(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetKeyUsageName();
        }

        /// <summary>
        /// Key usage by name for one listed certificate.
        /// </summary>
        public void SetEncryptionCertKeyUsageName(int index, string value)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetEncryptionCertKeyUsageFlags(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetKeyUsageFlags();
        }

        /// <summary>
        /// Key usage flags for one listed certificate, passed unchecked.
        /// </summary>
        public void SetEncryptionCertKeyUsageFlags(int index, int flags)
        {
            try
            {
                ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).SetKeyUsageFlags(flags);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Signature algorithm of the listed certificate.
        /// </summary>
        public string GetEncryptionCertSignatureAlgorithm(int index)
        {
            return ((CertificateManager2)(this.message.GetEncryptionCerts()[index])).GetSignatureAlgorithm();
        }

        /// <summary>
        /// Digest algorithm currently held by the message, which starts as the constructor's
        /// "sha256" unless an earlier default failed.
        /// </summary>
        public string GetDigestAlgorithm()
        {
            return this.message.GetDigestAlgorithm();
        }

        /// <summary>
        /// Overrides the digest algorithm, and a PgpException from the message is wrapped.
        /// </summary>
        public void SetDigestAlgorithm(string value)
        {
            try
            {
                this.message.SetDigestAlgorithm(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Signature algorithm held by the message. Its constructor default is written "sha-256",
        /// with a hyphen, unlike the digest default.
        /// </summary>
        public string GetSignatureAlgorithm()
        {
            return this.message.GetSignatureAlgorithm();
        }

        /// <summary>
        /// Overrides the signature algorithm, with failures wrapped.
        /// </summary>
        public void SetSignatureAlgorithm(string value)
        {
            try
            {
                this.message.SetSignatureAlgorithm(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes null as the single encryption certificate, while ResetEncryptionCert installs an
        /// empty object instead. Neither affects the list.
        /// </summary>
        public void ClearEncryptionCert()
        {
            try
            {
                this.message.SetEncryptionCert(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments as the single encryption
        /// certificate.
        /// </summary>
        public void ResetEncryptionCert()
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the single encryption certificate from one string. Failures from construction or
        /// the message are wrapped.
        /// </summary>
        public void SetEncryptionCert(string source)
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2(source));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the data before construction.
        /// </summary>
        public void SetEncryptionCert(byte[] data)
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2((((data != null) ? ((byte[])(data.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same argument order as the matching SetSigningCert overload.
        /// </summary>
        public void SetEncryptionCert(int storeType, string store, string password, string subject)
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCert(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                // Encoded bytes are cloned before construction.
                this.message.SetEncryptionCert(new CertificateManager2(storeType, store, password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCert(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                // Store bytes are cloned before construction.
                this.message.SetEncryptionCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCert(int storeType, byte[] storeData, string password, string subject, string extra)
        {
            try
            {
                this.message.SetEncryptionCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCert(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                // Both arrays are cloned independently.
                this.message.SetEncryptionCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Parameterless forms read the single encryption certificate returned by
        /// GetEncryptionCert, not the list.
        /// </summary>
        public string GetEncryptionCertNotAfter()
        {
            return this.message.GetEncryptionCert().GetNotAfter();
        }

        public byte[] GetEncryptionCertPublicBytes()
        {
            return this.message.GetEncryptionCert().GetPublicBytes();
        }

        public void SetEncryptionCertKeyData(byte[] data)
        {
            try
            {
                // Replaces the single certificate's key data with a clone of the array.
                this.message.GetEncryptionCert().SetKeyData((((data != null) ? ((byte[])(data.Clone())) : null)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCertKeyData(byte[] data, int offset, int length)
        {
            try
            {
                // Range form, storing what StringHelper.CopyRange returns.
                this.message.GetEncryptionCert().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCertKeyData(string text)
        {
            try
            {
                // Text form, converted by StringHelper.ToBytes.
                this.message.GetEncryptionCert().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Start of the single encryption certificate's validity.
        /// </summary>
        public string GetEncryptionCertNotBefore()
        {
            return this.message.GetEncryptionCert().GetNotBefore();
        }

        public string GetEncryptionCertExtKeyUsage()
        {
            return this.message.GetEncryptionCert().GetExtKeyUsage();
        }

        public void SetEncryptionCertExtKeyUsage(string value)
        {
            try
            {
                // Writes the extended key usage, with failures wrapped.
                this.message.GetEncryptionCert().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertMd5Fingerprint()
        {
            return this.message.GetEncryptionCert().GetMd5Fingerprint();
        }

        public string GetEncryptionCertCommonName()
        {
            return this.message.GetEncryptionCert().GetCommonName();
        }

        public string GetEncryptionCertPrivateKeyExport()
        {
            return this.message.GetEncryptionCert().GetPrivateKeyExport();
        }

        public bool EncryptionCertHasPrivateKey()
        {
            // True when the single encryption certificate reports a private key.
            return this.message.GetEncryptionCert().HasPrivateKey();
        }

        public string GetEncryptionCertPrivateKeyInfo()
        {
            return this.message.GetEncryptionCert().GetPrivateKeyInfo();
        }

        public string GetEncryptionCertPrivateKeyExportXml()
        {
            return this.message.GetEncryptionCert().GetPrivateKeyExportXml();
        }

        public string GetEncryptionCertKeyAlgorithmName()
        {
            return this.message.GetEncryptionCert().GetKeyAlgorithmName();
        }

        public void SetEncryptionCertStorePasswordIfOpen(string value)
        {
            try
            {
                // Forwards to SetStorePasswordIfOpen, which decides inside CertificateManager2
                // whether to apply the value.
                this.message.GetEncryptionCert().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetEncryptionCertVersion()
        {
            return this.message.GetEncryptionCert().GetVersion();
        }

        public string GetEncryptionCertSerialNumber()
        {
            return this.message.GetEncryptionCert().GetSerialNumber();
        }

        public string GetEncryptionCertSignature()
        {
            return this.message.GetEncryptionCert().GetSignature();
        }

        public byte[] GetEncryptionCertData()
        {
            // Raw bytes of the single encryption certificate.
            return this.message.GetEncryptionCert().GetCertData();
        }

        public void SetEncryptionCertData(byte[] data)
        {
            try
            {
                // Replaces the certificate data with a clone of the array.
                this.message.GetEncryptionCert().SetCertData((((data != null) ? ((byte[])(data.Clone())) : null)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCertData(byte[] data, int offset, int length)
        {
            try
            {
                this.message.GetEncryptionCert().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCertData(string text)
        {
            try
            {
                this.message.GetEncryptionCert().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertStorePassword()
        {
            // Store password of the single encryption certificate.
            return this.message.GetEncryptionCert().GetStorePassword();
        }

        public void SetEncryptionCertStorePassword(string value)
        {
            try
            {
                this.message.GetEncryptionCert().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetEncryptionCertStoreType()
        {
            // Integer store type, mapped to a name by the method below.
            return this.message.GetEncryptionCert().GetStoreType();
        }

        /// <summary>
        /// Same code-to-name table as GetKeyStoreTypeName, applied to the single encryption
        /// certificate.
        /// </summary>
        public string GetEncryptionCertStoreTypeName()
        {
            try
            {
                int storeType = this.GetEncryptionCertStoreType();
                // Example: 19 returns "JWKBLOB" and 99 returns "AUTO".
                switch (storeType)
                {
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
                        // Codes 23 to 98, negatives and anything above 99 end here.
                        throw new PgpException(("The Enum value \'" + (storeType.ToString() + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEncryptionCertStoreType(int storeType)
        {
            try
            {
                // The integer goes to the certificate unchecked.
                this.message.GetEncryptionCert().SetStoreType(storeType);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Inverse mapping for the single encryption certificate, so "ppkblob" sets 15.
        /// </summary>
        public void SetEncryptionCertStoreTypeName(string name)
        {
            try
            {
                // Null is rejected up front and reported as CryptoException.
                if ((name == null))
                {
                    throw new PgpException("The Enum string value can\'t be null.");
                }
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetEncryptionCertStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetEncryptionCertStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetEncryptionCertStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetEncryptionCertStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetEncryptionCertStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetEncryptionCertStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetEncryptionCertStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetEncryptionCertStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetEncryptionCertStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetEncryptionCertStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetEncryptionCertStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetEncryptionCertStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetEncryptionCertStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetEncryptionCertStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetEncryptionCertStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetEncryptionCertStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetEncryptionCertStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetEncryptionCertStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetEncryptionCertStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetEncryptionCertStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetEncryptionCertStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetEncryptionCertStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetEncryptionCertStoreType(22);
                        break;
                    case "AUTO":
                        this.SetEncryptionCertStoreType(99);
                        break;
                    default:
                        // Any name not in the table ends here.
                        throw new PgpException(("The Enum string value \'" + (name + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertSubjectNameText()
        {
            return this.message.GetEncryptionCert().GetSubjectNameText();
        }

        public void SetEncryptionCertKeyAlias(string value)
        {
            try
            {
                // Sets the key alias on the single encryption certificate.
                this.message.GetEncryptionCert().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertSubjectAltNames()
        {
            return this.message.GetEncryptionCert().GetSubjectAltNames();
        }

        public string GetEncryptionCertSubjectKeyHash()
        {
            return this.message.GetEncryptionCert().GetSubjectKeyHash();
        }

        public string GetEncryptionCertSubjectText()
        {
            return this.message.GetEncryptionCert().GetSubjectText();
        }

        public string GetEncryptionCertIssuerHash()
        {
            return this.message.GetEncryptionCert().GetIssuerHash();
        }

        public string GetEncryptionCertKeyUsageName()
        {
            return this.message.GetEncryptionCert().GetKeyUsageName();
        }

        public void SetEncryptionCertKeyUsageName(string value)
        {
            try
            {
                // Key usage by name for the single encryption certificate.
                this.message.GetEncryptionCert().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetEncryptionCertKeyUsageFlags()
        {
            return this.message.GetEncryptionCert().GetKeyUsageFlags();
        }

        public void SetEncryptionCertKeyUsageFlags(int flags)
        {
            try
            {
                // Key usage flags, passed unchecked.
                this.message.GetEncryptionCert().SetKeyUsageFlags(flags);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetEncryptionCertSignatureAlgorithm()
        {
            return this.message.GetEncryptionCert().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Passes null as the recipient certificate, while ResetRecipientCert installs an empty
        /// CertificateManager2 instead.
        /// </summary>
        public void ClearRecipientCert()
        {
            try
            {
                this.message.SetRecipientCert(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetRecipientCert()
        {
            try
            {
                // Installs a fresh CertificateManager2 with no arguments as the recipient
                // certificate.
                this.message.SetRecipientCert(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(string source)
        {
            try
            {
                // Builds the recipient certificate from one string.
                this.message.SetRecipientCert(new CertificateManager2(source));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(byte[] data)
        {
            try
            {
                // Clones the data before construction.
                this.message.SetRecipientCert(new CertificateManager2((((data != null) ? ((byte[])(data.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // Same argument order as the matching SetSigningCert overload.
                this.message.SetRecipientCert(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                this.message.SetRecipientCert(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.message.SetRecipientCert(new CertificateManager2(storeType, store, password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                this.message.SetRecipientCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, byte[] storeData, string password, string subject, string extra)
        {
            try
            {
                this.message.SetRecipientCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, subject, extra));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCert(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                // The store bytes and the encoded bytes are cloned independently.
                this.message.SetRecipientCert(new CertificateManager2(storeType, (((storeData != null) ? ((byte[])(storeData.Clone())) : null)), password, (((encoded != null) ? ((byte[])(encoded.Clone())) : null))));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Every recipient accessor reads the object from the message's GetRecipientCert(), which
        /// SetRecipientCert installs.
        /// </summary>
        public string GetRecipientCertNotAfter()
        {
            return this.message.GetRecipientCert().GetNotAfter();
        }

        public byte[] GetRecipientCertPublicBytes()
        {
            // Public key bytes of the recipient certificate, returned as given.
            return this.message.GetRecipientCert().GetPublicBytes();
        }

        public void SetRecipientCertKeyData(byte[] data)
        {
            try
            {
                // Replaces the recipient certificate's key data with a clone of the array.
                this.message.GetRecipientCert().SetKeyData((((data != null) ? ((byte[])(data.Clone())) : null)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCertKeyData(byte[] data, int offset, int length)
        {
            try
            {
                // Range form, storing what StringHelper.CopyRange returns.
                this.message.GetRecipientCert().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCertKeyData(string text)
        {
            try
            {
                // Text form, converted by StringHelper.ToBytes.
                this.message.GetRecipientCert().SetKeyData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertNotBefore()
        {
            return this.message.GetRecipientCert().GetNotBefore();
        }

        public string GetRecipientCertExtKeyUsage()
        {
            return this.message.GetRecipientCert().GetExtKeyUsage();
        }

        public void SetRecipientCertExtKeyUsage(string value)
        {
            try
            {
                this.message.GetRecipientCert().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertMd5Fingerprint()
        {
            return this.message.GetRecipientCert().GetMd5Fingerprint();
        }

        public string GetRecipientCertCommonName()
        {
            return this.message.GetRecipientCert().GetCommonName();
        }

        public string GetRecipientCertPrivateKeyExport()
        {
            return this.message.GetRecipientCert().GetPrivateKeyExport();
        }

        public bool RecipientCertHasPrivateKey()
        {
            // True when the recipient certificate reports a private key.
            return this.message.GetRecipientCert().HasPrivateKey();
        }

        public string GetRecipientCertPrivateKeyInfo()
        {
            return this.message.GetRecipientCert().GetPrivateKeyInfo();
        }

        public string GetRecipientCertPrivateKeyExportXml()
        {
            return this.message.GetRecipientCert().GetPrivateKeyExportXml();
        }

        public string GetRecipientCertKeyAlgorithmName()
        {
            return this.message.GetRecipientCert().GetKeyAlgorithmName();
        }

        public void SetRecipientCertStorePasswordIfOpen(string value)
        {
            try
            {
                // Forwards to SetStorePasswordIfOpen on the recipient certificate.
                this.message.GetRecipientCert().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetRecipientCertVersion()
        {
            return this.message.GetRecipientCert().GetVersion();
        }

        public string GetRecipientCertSerialNumber()
        {
            return this.message.GetRecipientCert().GetSerialNumber();
        }

        public string GetRecipientCertSignature()
        {
            return this.message.GetRecipientCert().GetSignature();
        }

        public byte[] GetRecipientCertData()
        {
            return this.message.GetRecipientCert().GetCertData();
        }

        public void SetRecipientCertData(byte[] data)
        {
            try
            {
                // Replaces the recipient certificate's data with a clone of the array.
                this.message.GetRecipientCert().SetCertData((((data != null) ? ((byte[])(data.Clone())) : null)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCertData(byte[] data, int offset, int length)
        {
            try
            {
                this.message.GetRecipientCert().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCertData(string text)
        {
            try
            {
                this.message.GetRecipientCert().SetCertData(StringHelper.ToBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertStorePassword()
        {
            return this.message.GetRecipientCert().GetStorePassword();
        }

        public void SetRecipientCertStorePassword(string value)
        {
            try
            {
                // Writes the store password unconditionally.
                this.message.GetRecipientCert().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetRecipientCertStoreType()
        {
            return this.message.GetRecipientCert().GetStoreType();
        }

        /// <summary>
        /// Recipient version of the store-type name table, in which 21 returns "BCFKSFILE".
        /// </summary>
        public string GetRecipientCertStoreTypeName()
        {
            try
            {
                int storeType = this.GetRecipientCertStoreType();
                switch (storeType)
                {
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
                        // Values outside 0 to 22 and 99 end here and leave as CryptoException.
                        throw new PgpException(("The Enum value \'" + (storeType.ToString() + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetRecipientCertStoreType(int storeType)
        {
            try
            {
                // The integer goes to the certificate unchecked.
                this.message.GetRecipientCert().SetStoreType(storeType);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Name-to-code mapping for the recipient certificate, so "Machine" sets 1.
        /// </summary>
        public void SetRecipientCertStoreTypeName(string name)
        {
            try
            {
                // Null is rejected up front.
                if ((name == null))
                {
                    throw new PgpException("The Enum string value can\'t be null.");
                }
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetRecipientCertStoreType(0);
                        break;
                    case "MACHINE":
                        this.SetRecipientCertStoreType(1);
                        break;
                    case "PFXFILE":
                        this.SetRecipientCertStoreType(2);
                        break;
                    case "PFXBLOB":
                        this.SetRecipientCertStoreType(3);
                        break;
                    case "JKSFILE":
                        this.SetRecipientCertStoreType(4);
                        break;
                    case "JKSBLOB":
                        this.SetRecipientCertStoreType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetRecipientCertStoreType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetRecipientCertStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetRecipientCertStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetRecipientCertStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetRecipientCertStoreType(10);
                        break;
                    case "P7BFILE":
                        this.SetRecipientCertStoreType(11);
                        break;
                    case "P7BBLOB":
                        this.SetRecipientCertStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetRecipientCertStoreType(13);
                        break;
                    case "PPKFILE":
                        this.SetRecipientCertStoreType(14);
                        break;
                    case "PPKBLOB":
                        this.SetRecipientCertStoreType(15);
                        break;
                    case "XMLFILE":
                        this.SetRecipientCertStoreType(16);
                        break;
                    case "XMLBLOB":
                        this.SetRecipientCertStoreType(17);
                        break;
                    case "JWKFILE":
                        this.SetRecipientCertStoreType(18);
                        break;
                    case "JWKBLOB":
                        this.SetRecipientCertStoreType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetRecipientCertStoreType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetRecipientCertStoreType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetRecipientCertStoreType(22);
                        break;
                    case "AUTO":
                        this.SetRecipientCertStoreType(99);
                        break;
                    default:
                        throw new PgpException(("The Enum string value \'" + (name + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertSubjectNameText()
        {
            return this.message.GetRecipientCert().GetSubjectNameText();
        }

        public void SetRecipientCertKeyAlias(string value)
        {
            try
            {
                // Sets the key alias on the recipient certificate.
                this.message.GetRecipientCert().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertSubjectAltNames()
        {
            return this.message.GetRecipientCert().GetSubjectAltNames();
        }

        public string GetRecipientCertSubjectKeyHash()
        {
            return this.message.GetRecipientCert().GetSubjectKeyHash();
        }

        public string GetRecipientCertSubjectText()
        {
            return this.message.GetRecipientCert().GetSubjectText();
        }

        public string GetRecipientCertIssuerHash()
        {
            return this.message.GetRecipientCert().GetIssuerHash();
        }

        public string GetRecipientCertKeyUsageName()
        {
            return this.message.GetRecipientCert().GetKeyUsageName();
        }

        public void SetRecipientCertKeyUsageName(string value)
        {
            try
            {
                // Key usage by name for the recipient certificate.
                this.message.GetRecipientCert().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetRecipientCertKeyUsageFlags()
        {
            return this.message.GetRecipientCert().GetKeyUsageFlags();
        }

        public void SetRecipientCertKeyUsageFlags(int flags)
        {
            try
            {
                // Key usage flags for the recipient certificate, passed unchecked.
                this.message.GetRecipientCert().SetKeyUsageFlags(flags);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetRecipientCertSignatureAlgorithm()
        {
            return this.message.GetRecipientCert().GetSignatureAlgorithm();
        }

        public string GetBodyText()
        {
            // Body text as held by the message.
            return this.message.GetBodyText();
        }

        public void SetBodyText(string value)
        {
            try
            {
                // Writes the body text, with a PgpException wrapped.
                this.message.SetBodyText(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetSignedInfoText()
        {
            // Reads the message's GetHeaderPayloadText, while SetSignedInfo below writes through
            // the message's own SetSignedInfo, a different member.
            return this.message.GetHeaderPayloadText();
        }

        public void SetSignedInfo(string value)
        {
            try
            {
                // A PgpException from the message is wrapped.
                this.message.SetSignedInfo(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetPassword()
        {
            // Password string, which the constructor sets to empty.
            return this.message.GetPassword();
        }

        public void SetPassword(string value)
        {
            try
            {
                // Writes through SetPasswordValue, with a PgpException wrapped.
                this.message.SetPasswordValue(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetPasswordType()
        {
            // Password type code, 0 or 1 according to the Digest and Text constants.
            return this.message.GetPasswordType();
        }

        /// <summary>
        /// Names the password type: 0 gives "DIGEST" and 1 gives "TEXT", while any other value
        /// raises PgpException, rethrown as CryptoException.
        /// </summary>
        public string GetTransformModeName()
        {
            try
            {
                int passwordType = this.GetPasswordType();
                switch (passwordType)
                {
                    case 0:
                        return "DIGEST";
                    case 1:
                        return "TEXT";
                    default:
                        throw new PgpException(("The Enum value \'" + (passwordType.ToString() + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetPasswordType(int passwordType)
        {
            try
            {
                // The integer is passed to the message unchecked, so only the name form limits it
                // to 0 or 1.
                this.message.SetPasswordType(passwordType);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive name form of SetPasswordType, so "text" sets 1.
        /// </summary>
        public void SetTransformModeName(string name)
        {
            try
            {
                // Null is rejected before ToUpper is reached.
                if ((name == null))
                {
                    throw new PgpException("The Enum string value can\'t be null.");
                }
                switch (name.ToUpper())
                {
                    case "DIGEST":
                        this.SetPasswordType(0);
                        break;
                    case "TEXT":
                        this.SetPasswordType(1);
                        break;
                    default:
                        // Any other name ends here.
                        throw new PgpException(("The Enum string value \'" + (name + "\' is invalid.")));
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetUsername()
        {
            // Username string, which the constructor sets to empty.
            return this.message.GetUsername();
        }

        public void SetUsername(string value)
        {
            try
            {
                // Writes through SetUsernameValue, with failures wrapped.
                this.message.SetUsernameValue(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetSignedHeaderFormat()
        {
            // Returns the message's GetTimestampTtl value as it is.
            return this.message.GetTimestampTtl();
        }

        public void SetSignedHeaderFormat(int format)
        {
            try
            {
                // Writes the integer through SetTimestampTtl with no range check here.
                this.message.SetTimestampTtl(format);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string ApplyConfig(string setting)
        {
            try
            {
                // Hands a setting string to the message's ApplyConfig and returns whatever string
                // it produces. A PgpException is wrapped.
                return this.message.ApplyConfig(setting);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatFive()
        {
            try
            {
                // Runs the message's RunDecodeFirst. Each of the ResetToFormat methods and
                // ClearReferences triggers one message operation and returns nothing; a
                // PgpException becomes CryptoException, and other exception types pass through.
                this.message.RunDecodeFirst();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatSeven()
        {
            try
            {
                // Runs RunDecodeThird on the message.
                this.message.RunDecodeThird();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatTwo()
        {
            try
            {
                // Runs RunEncodeFirst on the message.
                this.message.RunEncodeFirst();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatOne()
        {
            try
            {
                // Runs RunReset on the message.
                this.message.RunReset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetInputStream(System.IO.Stream stream)
        {
            try
            {
                // Sets the message's input stream. The ByteStream2 cast lets null through but
                // throws InvalidCastException, outside the wrapping, for any other stream type.
                this.message.SetInputStream(((ByteStream2)(stream)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetOutputStream(System.IO.Stream stream)
        {
            try
            {
                // Output stream with the same cast rule as SetInputStream.
                this.message.SetOutputStream(((ByteStream2)(stream)));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatThree()
        {
            try
            {
                // Runs RunEncodeSecond on the message.
                this.message.RunEncodeSecond();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetToFormatFour()
        {
            try
            {
                // Runs RunEncodeThird on the message.
                this.message.RunEncodeThird();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Delegates to the message's RunDecodeSecond (decode operation 6).
        /// </summary>
        public void ClearReferences()
        {
            try
            {
                this.message.RunDecodeSecond();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Relays a code and text to the listener's OnCodeReceived, and with no listener the call
        /// has no effect. The method is virtual, so a subclass can observe these events without a
        /// listener.
        /// </summary>
        public virtual void WriteTokenCode(int code, string text)
        {
            // The listener field is read at call time, so a SetListener call between events
            // changes the receiver.
            if ((this.listener != null))
            {
                this.listener.OnCodeReceived(code, text);
            }
        }

        /// <summary>
        /// Relays a name and value pair to OnTextReceived when a listener is set.
        /// </summary>
        public virtual void WriteTokenPair(string name, string value)
        {
            if ((this.listener != null))
            {
                this.listener.OnTextReceived(name, value);
            }
        }

        /// <summary>
        /// The four strings go to OnRecordReceived in the same order.
        /// </summary>
        public virtual void WriteTokenEntry(string first, string second, string third, string fourth)
        {
            if ((this.listener != null))
            {
                this.listener.OnRecordReceived(first, second, third, fourth);
            }
        }

        /// <summary>
        /// The byte array is handed to OnBinaryReceived as received, without the cloning the
        /// setters above apply.
        /// </summary>
        public virtual void WriteTokenData(string first, string second, string third, byte[] data)
        {
            if ((this.listener != null))
            {
                this.listener.OnBinaryReceived(first, second, third, data);
            }
        }

        /// <summary>
        /// Passes both arrays to OnFlagsReceived unchanged. An exception thrown by the listener
        /// propagates to whoever called this method.
        /// </summary>
        public virtual void WriteTokenList(string name, string[] values, string text, bool[] flags)
        {
            if ((this.listener != null))
            {
                this.listener.OnFlagsReceived(name, values, text, flags);
            }
        }
    }
}
