/*
 * Exposes a flat get/set API over one RnifHttpReceiver, forwarding most wrapper members to a
 * single receiver member and, for setters and actions, rethrowing any PgpException as a
 * CryptoException. Plain getters have no try block, so a PgpException they raise reaches the
 * caller unwrapped. Three indexed lists (entries, options, attributes) are fetched from the
 * receiver on every call and edited in place. Three certificate slots are each replaced wholesale
 * with a new CertificateManager2 and then read or edited field by field. The receiver is created
 * in the constructor and released by Dispose, and status reports leave through WriteStatus to
 * whichever listener is set at the moment of the call.
 */
using System;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Implements IStatusWriter, so the constructor can hand this object to the receiver as its
    /// first argument, and IDisposable, so the receiver can be released with a using block or an
    /// explicit Dispose call.
    /// </summary>
    internal class
    CryptoSessionWrapper : IStatusWriter, System.IDisposable {

        public const int OptionNone = 0;
        public const int OptionFirst = 1;
        public const int OptionSecond = 2;
        public const int StatusOk = 0;
        public const int StatusWarning = 1;
        public const int LevelMinimal = 0;
        public const int LevelFull = 1;

        public const int ModeDefault = 0;
        public const int ModeAlternate = 1;

        /// <summary>
        /// The single backing object for every property, list and action below, created in the
        /// constructor. Dispose sets it to null. Every member except Dispose, SetListener and
        /// WriteStatus dereferences it, so those members must not be called after disposal.
        /// </summary>
        private RnifHttpReceiver receiver;
        /// <summary>
        /// Target for WriteStatus reports. It may be null, in which case reports are dropped. It is
        /// read on every report, so SetListener can swap it between calls.
        /// </summary>
        private DetailListener listener;

        /// <summary>
        /// No listener, and the null owner passed down makes the wrapper itself the owner handed to
        /// the receiver.
        /// </summary>
        public CryptoSessionWrapper() : this((DetailListener) null) {}

        /// <summary>
        /// Passes a null owner, which the full constructor replaces with this wrapper.
        /// </summary>
        public CryptoSessionWrapper(DetailListener listener)
            : this(listener, null) {}
        
        /// <summary>
        /// Creates the receiver and then pushes a starting value into nearly every setting the
        /// public setters expose, in a fixed order. Each call matches one setter below. For
        /// example, SetServiceHeaderLevel(0) is what SetEnvironment(0) does (TEST in
        /// GetEnvironmentName), and ParseInt("3DES") is what SetContext("3DES") does. A maintainer
        /// adding a setting can follow the same pattern to give it a defined start value.
        /// </summary>
        public
        CryptoSessionWrapper(DetailListener listener, object owner) {
            // Assigned before the receiver is created, so WriteStatus already has the listener if
            // it is called during any of the steps below.
            this.listener = listener;
            // All steps share one try block. A PgpException from any step skips every later step
            // and is swallowed, so construction still returns, with only the defaults applied up
            // to that point. If the receiver constructor itself throws PgpException, the receiver
            // field stays null.
            try {
                // The first argument is this wrapper in its IStatusWriter role. The second falls
                // back to this wrapper when owner is null, so the receiver is not given a null
                // owner from here.
                this.receiver = new RnifHttpReceiver(this, owner == null ? this : owner);
                // Empty strings are the starting values for the string settings. Each later setter
                // call overwrites exactly one of them, for instance SetCipherName writes the same
                // SetServiceHeaderNote member.
                this.receiver.SetServiceHeaderNote("");
                // false is the starting state that SetAllowOverwrite later changes through the
                // same receiver call.
                this.receiver.SetServiceHeaderFlag(false);
                this.receiver.SetServiceHeaderRemark("");
                this.receiver.SetServiceHeaderDetail("");
                this.receiver.SetServiceHeaderTag("");
                this.receiver.SetDeliveryHeaderSource("");
                // Sets the same receiver member SetContext writes, so "3DES" is the starting
                // context. GetContext reads the result back through IsWindowsPlatform.
                this.receiver.ParseInt("3DES");
                this.receiver.SetServiceHeaderTitle("");
                this.receiver.SetServiceHeaderType("");
                // The only numeric default. 0 is the code GetEnvironmentName reports as TEST.
                this.receiver.SetServiceHeaderLevel(0);
                this.receiver.SetDeliveryHeaderId("");
                this.receiver.SetServiceHeaderName("");
                this.receiver.SetDeliveryHeaderAddress("");
                this.receiver.SetServiceHeaderVersion("");
                this.receiver.SetDeliveryHeaderDescription("");
                this.receiver.SetSenderName("");
                this.receiver.SetServiceHeaderValue("");
                this.receiver.SetServiceHeaderLabel("");
                this.receiver.SetServiceHeaderRegion("");
                this.receiver.SetServiceHeaderFormat("");
                this.receiver.SetServiceHeaderPath("");
                // This false and the ones passed to SetServiceHeaderActive,
                // SetDeliveryHeaderSigned and SetServiceHeaderEnabled below are the starting
                // states that SetVerbose, SetSaveEnabled, SetLogEnabled and SetChunked would
                // otherwise set.
                this.receiver.SetServiceAttached(false);
                this.receiver.SetServiceHeaderFileName("");
                this.receiver.SetServiceHeaderSubject("");
                this.receiver.SetServiceHeaderLink("");
                this.receiver.SetServiceHeaderSender("");
                this.receiver.SetServiceHeaderReceiver("");
                this.receiver.SetEncoding("");
                this.receiver.SetPreambleSource("");
                this.receiver.SetServiceHeaderActive(false);
                // An empty but non-null request body, the same state SetPayload(new byte[0]) would
                // give. A new array is created here, so no caller shares it.
                this.receiver.SetRequestBody(new byte[] { });
                this.receiver.SetHeaderText("");
                this.receiver.SetDeliveryHeaderSigned(false);
                this.receiver.SetPayloadName("");
                this.receiver.SetServiceHeaderFile("");
                this.receiver.SetServiceHeaderInfo("");
                this.receiver.SetServiceHeaderEnabled(false);
                this.receiver.SetServiceHeaderKey("");
                this.receiver.SetPreambleType("");
                // PassThrough is the same receiver call SetWorkingDirectory makes, so the working
                // directory starts as an empty string.
                this.receiver.PassThrough("");
                this.receiver.SetServiceHeaderCategory("");
                this.receiver.SetServiceHeaderGroup("");
            } catch (PgpException) { }
        }

        /// <summary>
        /// A second call is a no-op because of the null check. After the field is nulled, only
        /// SetListener, WriteStatus and Dispose remain usable.
        /// </summary>
        public void Dispose() {
            if (this.receiver != null) {
                this.receiver.Dispose();
                this.receiver = null;
            }
        }

        /// <summary>
        /// Replaces the listener used by WriteStatus. Passing null silences later reports without
        /// affecting the receiver.
        /// </summary>
        public void SetListener(DetailListener listener) {
            this.listener = listener;
        }

        /// <summary>
        /// Plain getter pattern used throughout: a direct receiver read with no exception
        /// translation. The matching setter writes a different member, SetServiceHeaderNote, so a
        /// maintainer tracing the value must follow both members on the receiver.
        /// </summary>
        public string GetCipherName() {
            return this.receiver.GetBusinessCode();
        }

        /// <summary>
        /// Setter pattern used throughout: one receiver call inside try, with any PgpException
        /// rewrapped as CryptoException carrying the original exception. Receiver failures from
        /// setters therefore surface as CryptoException, while other exception types pass through
        /// unchanged.
        /// </summary>
        public void SetCipherName(string value) {
            try {
                this.receiver.SetServiceHeaderNote(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads IsCompressionEnabled directly. No setter in this class writes that member.
        /// </summary>
        public bool HasPassword() {
            return this.receiver.IsCompressionEnabled();
        }

        /// <summary>
        /// Writes the flag that the constructor initialises to false.
        /// </summary>
        public void SetAllowOverwrite(bool value) {
            try {
                this.receiver.SetServiceHeaderFlag(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetFromRole, while SetSignerName writes SetServiceHeaderRemark.
        /// </summary>
        public string GetSignerName() {
            return this.receiver.GetFromRole();
        }

        public void SetSignerName(string value) {
            try {
                this.receiver.SetServiceHeaderRemark(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetToRole, while SetRecipient writes SetServiceHeaderDetail.
        /// </summary>
        public string GetRecipient() {
            return this.receiver.GetToRole();
        }

        public void SetRecipient(string value) {
            try {
                this.receiver.SetServiceHeaderDetail(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Every entry member fetches the list from IsPlatformSecurityEnabled on each call and
        /// edits it in place, so no separate commit step exists. Indexes are zero-based list
        /// positions. Removing index 1 from three entries moves the former index 2 down to index 1,
        /// so loops that remove items should run from the end.
        /// </summary>
        public void RemoveEntryAt(int index) {
            this.receiver.IsPlatformSecurityEnabled().RemoveAt(index);
        }

        /// <summary>
        /// Empties the list in place. GetEntryCount then returns 0, and any index access fails
        /// until entries are added again.
        /// </summary>
        public void ClearEntries() {
            this.receiver.IsPlatformSecurityEnabled().Clear();
        }

        /// <summary>
        /// Appends at the end, so the new entry's index equals the count before the call, for
        /// example 2 when two entries already exist.
        /// </summary>
        public void AddEmptyEntry() {
            this.receiver.IsPlatformSecurityEnabled().Add(new AttachmentPart());
        }

        /// <summary>
        /// The add overloads differ only in how many of name, value, type and encoding are passed
        /// to the AttachmentPart constructor. None of the adds translates exceptions.
        /// </summary>
        public void AddNamedEntry(string name) {
            this.receiver.IsPlatformSecurityEnabled().Add(new AttachmentPart(name));
        }

        public void AddEntryWithValue(string name, string value)
        {
            this.receiver.IsPlatformSecurityEnabled().Add(new AttachmentPart(name, value));
        }

        public void AddEntryWithThree(string name, string value, string type)
        {
            this.receiver.IsPlatformSecurityEnabled().Add(new AttachmentPart(name, value, type));
        }

        public void AddEntryWithFour(string name, string value, string type, string encoding)
        {
            this.receiver.IsPlatformSecurityEnabled().Add(new AttachmentPart(name, value, type, encoding));
        }

        /// <summary>
        /// Count of the list at the moment of the call. Use it as the exclusive upper bound for the
        /// index-based members below.
        /// </summary>
        public int GetEntryCount() {
            return this.receiver.IsPlatformSecurityEnabled().Count;
        }

        /// <summary>
        /// Each indexed member casts the list element to AttachmentPart. Here the bytes from
        /// GetContentTypeParams are returned without any copy made by this method, unlike the byte
        /// setters, which clone their input.
        /// </summary>
        public byte[] GetEntryData(int index) {
            return ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetContentTypeParams();
        }

        /// <summary>
        /// Decodes the entry's bytes with TextEncoder.GetString, using the name GetEncodingName
        /// returns at the time of the call. A PgpException from the decode or the lookup is
        /// rewrapped.
        /// </summary>
        public string GetEntryText(int index)
        {
            try {
                return TextEncoder.GetString(((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetContentTypeParams(), this.receiver.GetEncodingName());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores a clone of data, so later changes the caller makes to its array do not reach the
        /// entry. Null is passed through as null rather than cloned.
        /// </summary>
        public void SetEntryData(int index, byte[] data)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetData2((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores the slice that StringHelper.CopyRange builds from offset and length. For a
        /// 10-byte array, offset 4 and length 3 select bytes 4, 5 and 6. Exceptions other than
        /// PgpException from bad bounds are not rewrapped.
        /// </summary>
        public void SetEntryDataRange(int index, byte[] data, int offset, int length)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetData2(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes, not with the receiver encoding name that
        /// GetEntryText decodes with.
        /// </summary>
        public void SetEntryText(int index, string text)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetData2(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The label is read through GetHeaderString, while SetEntryLabel writes SetContentId2.
        /// </summary>
        public string GetEntryLabel(int index)
        {
            return ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetHeaderString();
        }

        /// <summary>
        /// Writes SetContentId2 on the indexed entry, the member whose value GetEntryLabel reads
        /// back through GetHeaderString.
        /// </summary>
        public void SetEntryLabel(int index, string value)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetContentId2(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The description is read through GetFileName and written through SetFileName on the same
        /// entry.
        /// </summary>
        public string GetEntryDescription(int index)
        {
            return ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetFileName();
        }

        public void SetEntryDescription(int index, string value)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetFileName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the entry's GetContentType. The setter writes SetContentType, the matching member.
        /// </summary>
        public string GetEntryUrl(int index)
        {
            return ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetContentType();
        }

        public void SetEntryUrl(int index, string value)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetContentType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The object from GetStream is cast to Stream. The explicit cast throws
        /// InvalidCastException if it is not a Stream, and that exception is not rewrapped.
        /// </summary>
        public Stream GetEntryInputStream(int index)
        {
            return (Stream) ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetStream();
        }

        /// <summary>
        /// The stream must be a ByteStream2 or null. Any other Stream makes the cast throw
        /// InvalidCastException, which is not a PgpException and therefore escapes unwrapped.
        /// </summary>
        public void SetEntryInputStream(int index, Stream stream)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetInputStream((ByteStream2) stream);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The MIME type is stored through the entry's GetFileName2 and SetFileName2 pair.
        /// </summary>
        public string GetEntryMimeType(int index)
        {
            return ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetFileName2();
        }

        public void SetEntryMimeType(int index, string value)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetFileName2(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetMediaType and casts it to Stream, with the same cast behaviour as
        /// GetEntryInputStream.
        /// </summary>
        public Stream GetEntryOutputStream(int index)
        {
            return (Stream) ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).GetMediaType();
        }

        /// <summary>
        /// Same rule as SetEntryInputStream: only a ByteStream2 or null gets past the cast to
        /// SetOutputStream.
        /// </summary>
        public void SetEntryOutputStream(int index, Stream stream)
        {
            try {
                ((AttachmentPart) this.receiver.IsPlatformSecurityEnabled()[index]).SetOutputStream((ByteStream2) stream);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetPreferredTimeZone directly. This class has no setter for it.
        /// </summary>
        public string GetStatusMessage()  {
            return this.receiver.GetPreferredTimeZone();
        }

        /// <summary>
        /// Writes SetServiceHeaderTag. No getter here reads the same member.
        /// </summary>
        public void SetTitle(string value) {
            try {
                this.receiver.SetServiceHeaderTag(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Starts the block for the first certificate slot, which SetSignerCertificate replaces and
        /// GetDelay reads.
        /// </summary>
        public void ClearKeyInfo() {
            try {
                // Passing null to SetSignerCertificate clears the key info. ResetKeyInfo installs an empty
                // CertificateManager2 instead.
                this.receiver.SetSignerCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a fresh default CertificateManager2 as the signer certificate, discarding the
        /// previous one. Later KeyInfo field setters then edit this new object in place.
        /// </summary>
        public void ResetKeyInfo() {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the certificate from one string. The CertificateManager2 constructor runs inside
        /// the try too, so a PgpException it throws for bad input also surfaces as CryptoException.
        /// </summary>
        public void SetKeyInfoFromString(string value)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(value));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The array is cloned before the CertificateManager2 constructor sees it, so the caller
        /// keeps ownership of its own array. Null passes through as null.
        /// </summary>
        public void SetKeyInfoFromBytes(byte[] data)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2((byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// storeType is the same integer code GetKeyInfoStorageTypeName maps, for example 2 for
        /// PFXFILE. store, password and subject are passed unchanged.
        /// </summary>
        public void SetKeyInfoDetails(int storeType, string store, string password, string subject)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The same as SetKeyInfoDetails with an extra options string passed last.
        /// </summary>
        public void SetKeyInfoDetailsFull(int storeType, string store, string password, string subject, string options)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store is a string here, and the trailing byte array is cloned before use.
        /// </summary>
        public void SetKeyInfoWithBytes(int storeType, string store, string password, byte[] data)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, store, password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Here the store is a byte array and is cloned. The subject stays a string.
        /// </summary>
        public void SetKeyInfoBytesFirst(int storeType, byte[] store, string password, string subject)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Byte-array store, cloned, followed by the password, subject and options strings.
        /// </summary>
        public void SetKeyInfoBytesFull(int storeType, byte[] store, string password, string subject, string options)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both byte arrays are cloned independently, and each one may be null without affecting
        /// the other.
        /// </summary>
        public void SetKeyInfoAllBytes(int storeType, byte[] store, string password, byte[] data)
        {
            try {
                this.receiver.SetSignerCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyInfoName() {
            // All KeyInfo getters read from the object returned by GetDelay, which is the same
            // object SetSignerCertificate replaces.
            return this.receiver.GetDelay().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes from the current signer object without copying, while the data
        /// setters write through SetKeyData.
        /// </summary>
        public byte[] GetKeyInfoData() {
            return this.receiver.GetDelay().GetPublicBytes();
        }

        /// <summary>
        /// Edits the current signer object in place through SetKeyData instead of replacing it. The
        /// array is cloned first.
        /// </summary>
        public void SetKeyInfoData(byte[] data)
        {
            try {
                this.receiver.GetDelay().SetKeyData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same in-place update with the slice built by StringHelper.CopyRange, for example offset
        /// 0 and length 16 selects the first 16 bytes.
        /// </summary>
        public void SetKeyInfoDataRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetDelay().SetKeyData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same in-place update, with the bytes produced by StringHelper.ToBytes from the text.
        /// </summary>
        public void SetKeyInfoDataText(string text)
        {
            try {
                this.receiver.GetDelay().SetKeyData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The subject is read through GetNotBefore. There is no matching setter.
        /// </summary>
        public string GetKeyInfoSubject() {
            return this.receiver.GetDelay().GetNotBefore();
        }

        public string GetKeyInfoIssuer() {
            return this.receiver.GetDelay().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes SetExtKeyUsage, the same member GetKeyInfoIssuer reads through GetExtKeyUsage.
        /// </summary>
        public void SetKeyInfoIssuer(string value)
        {
            try {
                this.receiver.GetDelay().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Read-only pass-throughs follow. Each wrapper getter reads one CertificateManager2 member
        /// of the current signer object, and the member names do not follow the wrapper names.
        /// </summary>
        public string GetKeyInfoSerial() {
            return this.receiver.GetDelay().GetMd5Fingerprint();
        }

        public string GetKeyInfoThumbprint() {
            return this.receiver.GetDelay().GetCommonName();
        }

        public string GetKeyInfoAlgorithm() {
            return this.receiver.GetDelay().GetPrivateKeyExport();
        }

        /// <summary>
        /// Returns HasPrivateKey of the current signer object.
        /// </summary>
        public bool IsKeyInfoValid() {
            return this.receiver.GetDelay().HasPrivateKey();
        }

        public string GetKeyInfoFormat() {
            return this.receiver.GetDelay().GetPrivateKeyInfo();
        }

        public string GetKeyInfoPath() {
            return this.receiver.GetDelay().GetPrivateKeyExportXml();
        }

        public string GetKeyInfoContainer() {
            return this.receiver.GetDelay().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes SetStorePasswordIfOpen, while the getter reads GetKeyAlgorithmName.
        /// </summary>
        public void SetKeyInfoContainer(string value)
        {
            try {
                this.receiver.GetDelay().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// An int read from GetVersion. There is no setter.
        /// </summary>
        public int GetKeyInfoLength() {
            return this.receiver.GetDelay().GetVersion();
        }

        public string GetKeyInfoUsage() {
            return this.receiver.GetDelay().GetSerialNumber();
        }

        public string GetKeyInfoProvider() {
            return this.receiver.GetDelay().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData uncopied. The blob setters below write SetCertData on the same
        /// object.
        /// </summary>
        public byte[] GetKeyInfoBlob() {
            return this.receiver.GetDelay().GetCertData();
        }

        /// <summary>
        /// Clones the array and writes it with SetCertData.
        /// </summary>
        public void SetKeyInfoBlob(byte[] data)
        {
            try {
                this.receiver.GetDelay().SetCertData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the slice from StringHelper.CopyRange with SetCertData.
        /// </summary>
        public void SetKeyInfoBlobRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetDelay().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text is turned into bytes by StringHelper.ToBytes and then written with SetCertData.
        /// </summary>
        public void SetKeyInfoBlobText(string text)
        {
            try {
                this.receiver.GetDelay().SetCertData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Getter and setter use the matching GetStorePassword and SetStorePassword pair.
        /// </summary>
        public string GetKeyInfoPassword() {
            return this.receiver.GetDelay().GetStorePassword();
        }

        public void SetKeyInfoPassword(string value)
        {
            try {
                this.receiver.GetDelay().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The raw storage code. See GetKeyInfoStorageTypeName for the codes that have names.
        /// </summary>
        public int GetKeyInfoStorageType() {
            return this.receiver.GetDelay().GetStoreType();
        }

        /// <summary>
        /// Maps codes 0 to 22 in order, plus 99 for AUTO. Any other code, such as 23 or -1, throws
        /// PgpException inside the try, which becomes CryptoException. A PgpException from
        /// GetKeyInfoStorageType is caught here as well, because the call sits inside the try.
        /// </summary>
        public string GetKeyInfoStorageTypeName()  {
            try {
                int type = this.GetKeyInfoStorageType();
                switch (type)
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
                        throw new PgpException("The Enum value '" + type + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes any int straight to SetStoreType. No range check is made here, so a code such as
        /// 50 is accepted here but later reads back as invalid through GetKeyInfoStorageTypeName.
        /// </summary>
        public void SetKeyInfoStorageType(int value)
        {
            try {
                this.receiver.GetDelay().SetStoreType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive inverse of GetKeyInfoStorageTypeName: "pfxfile" and "PfxFile" both
        /// select code 2. Null and unknown names throw PgpException, which is rewrapped. ToUpper
        /// uses the current culture.
        /// </summary>
        public void SetKeyInfoStorageTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // The codes here must stay in step with the switch in GetKeyInfoStorageTypeName.
                // Otherwise a name set here would read back under another name or fail as an
                // invalid code. A failure inside SetKeyInfoStorageType is already rewrapped there.
                switch (value.ToUpper()) {
                    case "USER":
                        this.SetKeyInfoStorageType(0);
                        break;
                    case "MACHINE":
                        this.SetKeyInfoStorageType(1);
                        break;
                    case "PFXFILE":
                        this.SetKeyInfoStorageType(2);
                        break;
                    case "PFXBLOB":
                        this.SetKeyInfoStorageType(3);
                        break;
                    case "JKSFILE":
                        this.SetKeyInfoStorageType(4);
                        break;
                    case "JKSBLOB":
                        this.SetKeyInfoStorageType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetKeyInfoStorageType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetKeyInfoStorageType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetKeyInfoStorageType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetKeyInfoStorageType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetKeyInfoStorageType(10);
                        break;
                    case "P7BFILE":
                        this.SetKeyInfoStorageType(11);
                        break;
                    case "P7BBLOB":
                        this.SetKeyInfoStorageType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetKeyInfoStorageType(13);
                        break;
                    case "PPKFILE":
                        this.SetKeyInfoStorageType(14);
                        break;
                    case "PPKBLOB":
                        this.SetKeyInfoStorageType(15);
                        break;
                    case "XMLFILE":
                        this.SetKeyInfoStorageType(16);
                        break;
                    case "XMLBLOB":
                        this.SetKeyInfoStorageType(17);
                        break;
                    case "JWKFILE":
                        this.SetKeyInfoStorageType(18);
                        break;
                    case "JWKBLOB":
                        this.SetKeyInfoStorageType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetKeyInfoStorageType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetKeyInfoStorageType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetKeyInfoStorageType(22);
                        break;
                    case "AUTO":
                        this.SetKeyInfoStorageType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetKeyInfoSecret writes SetKeyAlias.
        /// </summary>
        public string GetKeyInfoSecret() {
            return this.receiver.GetDelay().GetSubjectNameText();
        }

        public void SetKeyInfoSecret(string value)
        {
            try {
                this.receiver.GetDelay().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyInfoFingerprint() {
            return this.receiver.GetDelay().GetSubjectAltNames();
        }

        public string GetKeyInfoHash() {
            return this.receiver.GetDelay().GetSubjectKeyHash();
        }

        public string GetKeyInfoSignature() {
            return this.receiver.GetDelay().GetSubjectText();
        }

        public string GetKeyInfoCertificate() {
            return this.receiver.GetDelay().GetIssuerHash();
        }

        public string GetKeyInfoChain() {
            return this.receiver.GetDelay().GetKeyUsageName();
        }

        /// <summary>
        /// Writes SetKeyUsageName, the member GetKeyInfoChain reads.
        /// </summary>
        public void SetKeyInfoChain(string value)
        {
            try {
                this.receiver.GetDelay().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads and writes the int from the GetKeyUsageFlags and SetKeyUsageFlags pair.
        /// </summary>
        public int GetKeyInfoVersion() {
            return this.receiver.GetDelay().GetKeyUsageFlags();
        }

        public void SetKeyInfoVersion(int value)
        {
            try {
                this.receiver.GetDelay().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyInfoAlias() {
            return this.receiver.GetDelay().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads OpenRecordFile, while SetOwnerTag writes SetDeliveryHeaderSource.
        /// </summary>
        public string GetOwnerTag() {
            return this.receiver.OpenRecordFile();
        }

        public void SetOwnerTag(string value)
        {
            try {
                this.receiver.SetDeliveryHeaderSource(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads IsWindowsPlatform, which returns a string here. SetContext writes through
        /// ParseInt, the call the constructor uses to start the context at "3DES".
        /// </summary>
        public string GetContext() {
            return this.receiver.IsWindowsPlatform();
        }

        public void SetContext(string value)
        {
            try {
                this.receiver.ParseInt(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The raw mode code from AttachCurrentThread, which returns an int here.
        /// </summary>
        public int GetMode() {
            return this.receiver.AttachCurrentThread();
        }

        /// <summary>
        /// Codes 0, 1 and 2 map to NO_ENCRYPTION, ENCRYPT_SERVICE_CONTENT and
        /// ENCRYPT_PAYLOAD_CONTAINER. Any other code becomes a CryptoException.
        /// </summary>
        public string GetModeName()  {
            try {
                int mode = this.GetMode();
                switch (mode)
                {
                    case 0:
                        return "NO_ENCRYPTION";
                    case 1:
                        return "ENCRYPT_SERVICE_CONTENT";
                    case 2:
                        return "ENCRYPT_PAYLOAD_CONTAINER";
                    default:
                        throw new PgpException("The Enum value '" + mode + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the int to SetEncryptionType without a range check.
        /// </summary>
        public void SetMode(int value)
        {
            try {
                this.receiver.SetEncryptionType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive: "encrypt_service_content" selects 1. Null or an unknown name is
        /// rejected, and both errors become CryptoException.
        /// </summary>
        public void SetModeName(string value)
        {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "NO_ENCRYPTION":
                        this.SetMode(0);
                        break;
                    case "ENCRYPT_SERVICE_CONTENT":
                        this.SetMode(1);
                        break;
                    case "ENCRYPT_PAYLOAD_CONTAINER":
                        this.SetMode(2);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetMessageGuideline, while SetTempFolder writes SetServiceHeaderTitle, which the
        /// constructor starts empty.
        /// </summary>
        public string GetTempFolder() {
            return this.receiver.GetMessageGuideline();
        }

        public void SetTempFolder(string value)
        {
            try {
                this.receiver.SetServiceHeaderTitle(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetValidationCode, while SetLogFile writes SetServiceHeaderType.
        /// </summary>
        public string GetLogFile() {
            return this.receiver.GetValidationCode();
        }

        public void SetLogFile(string value)
        {
            try {
                this.receiver.SetServiceHeaderType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The raw environment code from GetRetryLimit.
        /// </summary>
        public int GetEnvironment() {
            return this.receiver.GetRetryLimit();
        }

        /// <summary>
        /// 0 is TEST and 1 is PRODUCTION. The constructor starts the receiver at 0, so a newly
        /// built wrapper reports TEST unless the receiver's read differs from its written level.
        /// </summary>
        public string GetEnvironmentName()  {
            try {
                int environment = this.GetEnvironment();
                switch  (environment) {
                    case 0:
                        return "TEST";
                    case 1:
                        return "PRODUCTION";
                    default:
                        throw new PgpException("The Enum value '" + environment + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the int to SetServiceHeaderLevel without a range check.
        /// </summary>
        public void SetEnvironment(int value)
        {
            try {
                this.receiver.SetServiceHeaderLevel(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive: "production" selects 1. Other names and null become CryptoException.
        /// </summary>
        public void SetEnvironmentName(string value)
        {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "TEST":
                        this.SetEnvironment(0);
                        break;
                    case "PRODUCTION":
                        this.SetEnvironment(1);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads CloseRecordFile, while SetCertificatePath writes SetDeliveryHeaderId.
        /// </summary>
        public string GetCertificatePath() {
            return this.receiver.CloseRecordFile();
        }

        public void SetCertificatePath(string value)
        {
            try {
                this.receiver.SetDeliveryHeaderId(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetActionCode, while SetPrivateKeyPath writes SetServiceHeaderName.
        /// </summary>
        public string GetPrivateKeyPath() {
            return this.receiver.GetActionCode();
        }

        public void SetPrivateKeyPath(string value)
        {
            try {
                this.receiver.SetServiceHeaderName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetDocumentVersion, while SetPublicKeyPath writes SetDeliveryHeaderAddress.
        /// </summary>
        public string GetPublicKeyPath() {
            return this.receiver.GetDocumentVersion();
        }

        public void SetPublicKeyPath(string value)
        {
            try {
                this.receiver.SetDeliveryHeaderAddress(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetPropertyCode, while SetTrustStorePath writes SetServiceHeaderVersion.
        /// </summary>
        public string GetTrustStorePath() {
            return this.receiver.GetPropertyCode();
        }

        public void SetTrustStorePath(string value)
        {
            try {
                this.receiver.SetServiceHeaderVersion(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetTrackingId, while SetPassword writes SetDeliveryHeaderDescription.
        /// </summary>
        public string GetPassword() {
            return this.receiver.GetTrackingId();
        }

        public void SetPassword(string value)
        {
            try {
                this.receiver.SetDeliveryHeaderDescription(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetNotificationUrl, while SetUserName writes SetSenderName.
        /// </summary>
        public string GetUserName() {
            return this.receiver.GetNotificationUrl();
        }

        public void SetUserName(string value)
        {
            try {
                this.receiver.SetSenderName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSenderTimestamp, while SetHostName writes SetServiceHeaderValue.
        /// </summary>
        public string GetHostName() {
            return this.receiver.GetSenderTimestamp();
        }

        public void SetHostName(string value)
        {
            try {
                this.receiver.SetServiceHeaderValue(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetReceiverTimestamp, while SetServerAddress writes SetServiceHeaderLabel.
        /// </summary>
        public string GetServerAddress() {
            return this.receiver.GetReceiverTimestamp();
        }

        public void SetServerAddress(string value)
        {
            try {
                this.receiver.SetServiceHeaderLabel(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetAttachmentCount as a string, while SetProxyAddress writes
        /// SetServiceHeaderRegion.
        /// </summary>
        public string GetProxyAddress() {
            return this.receiver.GetAttachmentCount();
        }

        public void SetProxyAddress(string value)
        {
            try {
                this.receiver.SetServiceHeaderRegion(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetMimeBoundary, while SetProxyUser writes SetServiceHeaderFormat.
        /// </summary>
        public string GetProxyUser() {
            return this.receiver.GetMimeBoundary();
        }

        public void SetProxyUser(string value)
        {
            try {
                this.receiver.SetServiceHeaderFormat(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetHttpContentType, while SetProxyPassword writes SetServiceHeaderPath.
        /// </summary>
        public string GetProxyPassword() {
            return this.receiver.GetHttpContentType();
        }

        public void SetProxyPassword(string value)
        {
            try {
                this.receiver.SetServiceHeaderPath(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads IsTimeStampRequired, while SetVerbose writes SetServiceAttached, which the
        /// constructor starts at false.
        /// </summary>
        public bool IsVerbose() {
            return this.receiver.IsTimeStampRequired();
        }

        public void SetVerbose(bool value)
        {
            try {
                this.receiver.SetServiceAttached(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetHttpUserAgent, while SetLocale writes SetServiceHeaderFileName.
        /// </summary>
        public string GetLocale() {
            return this.receiver.GetHttpUserAgent();
        }

        public void SetLocale(string value)
        {
            try {
                this.receiver.SetServiceHeaderFileName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetTransactionType, while SetDateFormat writes SetServiceHeaderSubject.
        /// </summary>
        public string GetDateFormat() {
            return this.receiver.GetTransactionType();
        }

        public void SetDateFormat(string value)
        {
            try {
                this.receiver.SetServiceHeaderSubject(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetPartnerName, while SetTimeFormat writes SetServiceHeaderLink.
        /// </summary>
        public string GetTimeFormat() {
            return this.receiver.GetPartnerName();
        }

        public void SetTimeFormat(string value)
        {
            try {
                this.receiver.SetServiceHeaderLink(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetTransactionUrl, while SetNumberFormat writes SetServiceHeaderSender.
        /// </summary>
        public string GetNumberFormat() {
            return this.receiver.GetTransactionUrl();
        }

        public void SetNumberFormat(string value)
        {
            try {
                this.receiver.SetServiceHeaderSender(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetHeaderDigest, while SetCurrencyFormat writes SetServiceHeaderReceiver.
        /// </summary>
        public string GetCurrencyFormat() {
            return this.receiver.GetHeaderDigest();
        }

        public void SetCurrencyFormat(string value)
        {
            try {
                this.receiver.SetServiceHeaderReceiver(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetCorrelationId, while SetEncoding writes the receiver's SetEncoding. The text
        /// conversions in this class take their encoding name from GetEncodingName instead.
        /// </summary>
        public string GetEncoding() {
            return this.receiver.GetCorrelationId();
        }

        public void SetEncoding(string value)
        {
            try {
                this.receiver.SetEncoding(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads StartTimeoutClock, which returns a string here, while SetCharset writes
        /// SetPreambleSource.
        /// </summary>
        public string GetCharset() {
            return this.receiver.StartTimeoutClock();
        }

        public void SetCharset(string value)
        {
            try {
                this.receiver.SetPreambleSource(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Option members follow the entry-list pattern over the list from GetHeaderDocument, whose
        /// elements are cast to NameValuePair. Indexes shift down after a removal.
        /// </summary>
        public void RemoveOptionAt(int index) {
            this.receiver.GetHeaderDocument().RemoveAt(index);
        }

        public void ClearOptions() {
            this.receiver.GetHeaderDocument().Clear();
        }

        public void AddEmptyOption()
        {
            // Appends a default NameValuePair, whose index is the count before the call.
            this.receiver.GetHeaderDocument().Add(new NameValuePair());
        }

        public void AddOption(string name, string value)
        {
            // Appends a pair built from name and value. Duplicate names are not checked here, so
            // two options may share a name.
            this.receiver.GetHeaderDocument().Add(new NameValuePair(name, value));
        }

        public int GetOptionCount() {
            return this.receiver.GetHeaderDocument().Count;
        }

        /// <summary>
        /// Reads the name of the pair at index. The value is read separately through
        /// GetOptionValue.
        /// </summary>
        public string GetOptionName(int index)
        {
            return ((NameValuePair) this.receiver.GetHeaderDocument()[index]).GetName();
        }

        /// <summary>
        /// Renames the pair in place. Its position in the list does not change.
        /// </summary>
        public void SetOptionName(int index, string name)
        {
            try {
                ((NameValuePair) this.receiver.GetHeaderDocument()[index]).SetName(name);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetOptionValue(int index)
        {
            return ((NameValuePair) this.receiver.GetHeaderDocument()[index]).GetValue();
        }

        /// <summary>
        /// Replaces the value of the pair at index, with failures rewrapped.
        /// </summary>
        public void SetOptionValue(int index, string value)
        {
            try {
                ((NameValuePair) this.receiver.GetHeaderDocument()[index]).SetValue(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Second certificate slot: cleared with null through SetSigningCertificate, a different
        /// receiver member from the one ClearKeyInfo uses.
        /// </summary>
        public void ClearExtraInfo() {
            try {
                this.receiver.SetSigningCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a fresh default object in the second slot, which later ExtraInfo field setters
        /// edit in place.
        /// </summary>
        public void ResetExtraInfo() {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the second slot's object from a string. Constructor failures are rewrapped too.
        /// </summary>
        public void SetExtraInfoText(string value)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(value));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array before building the object. Null stays null.
        /// </summary>
        public void SetExtraInfoBytes(byte[] data)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2((byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// storeType uses the same codes as GetExtraStorageTypeName, for example 99 for AUTO.
        /// </summary>
        public void SetExtraInfoDetails(int storeType, string store, string password, string subject)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, store, password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Adds an options string after the subject.
        /// </summary>
        public void SetExtraInfoDetailsFull(int storeType, string store, string password, string subject, string options)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, store, password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// String store with a cloned trailing byte array.
        /// </summary>
        public void SetExtraInfoWithBytes(int storeType, string store, string password, byte[] data)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, store, password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Cloned byte-array store with a subject string.
        /// </summary>
        public void SetExtraInfoBytesFirst(int storeType, byte[] store, string password, string subject)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Cloned byte-array store, followed by the subject and options strings.
        /// </summary>
        public void SetExtraInfoBytesFull(int storeType, byte[] store, string password, string subject, string options)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones both arrays independently before the CertificateManager2 constructor runs.
        /// </summary>
        public void SetExtraInfoAllBytes(int storeType, byte[] store, string password, byte[] data)
        {
            try {
                this.receiver.SetSigningCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetExtraInfoName() {
            // All ExtraInfo getters read from GetCharsetModeValue, which is the object
            // SetSigningCertificate replaces.
            return this.receiver.GetCharsetModeValue().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes uncopied, while the setters below write SetKeyData.
        /// </summary>
        public byte[] GetExtraInfoData() {
            return this.receiver.GetCharsetModeValue().GetPublicBytes();
        }

        /// <summary>
        /// Edits the second slot's object in place with a cloned array.
        /// </summary>
        public void SetExtraInfoData(byte[] data)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the CopyRange slice with SetKeyData.
        /// </summary>
        public void SetExtraInfoDataRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the ToBytes conversion of the text with SetKeyData.
        /// </summary>
        public void SetExtraInfoDataText(string text)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The subject is read through GetNotBefore, with no setter.
        /// </summary>
        public string GetExtraSubject() {
            return this.receiver.GetCharsetModeValue().GetNotBefore();
        }

        public string GetExtraIssuer()  {
            return this.receiver.GetCharsetModeValue().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes SetExtKeyUsage, the member the getter reads.
        /// </summary>
        public void SetExtraIssuer(string value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetExtraSerial() {
            return this.receiver.GetCharsetModeValue().GetMd5Fingerprint();
        }

        public string GetExtraThumbprint() {
            return this.receiver.GetCharsetModeValue().GetCommonName();
        }

        public string GetExtraAlgorithm() {
            return this.receiver.GetCharsetModeValue().GetPrivateKeyExport();
        }

        /// <summary>
        /// Returns HasPrivateKey of the object now in the second slot.
        /// </summary>
        public bool IsExtraValid() {
            return this.receiver.GetCharsetModeValue().HasPrivateKey();
        }

        public string GetExtraFormat() {
            return this.receiver.GetCharsetModeValue().GetPrivateKeyInfo();
        }

        public string GetExtraPath() {
            return this.receiver.GetCharsetModeValue().GetPrivateKeyExportXml();
        }

        public string GetExtraContainer() {
            return this.receiver.GetCharsetModeValue().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes SetStorePasswordIfOpen, while the getter reads GetKeyAlgorithmName.
        /// </summary>
        public void SetExtraContainer(string value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetExtraLength() {
            return this.receiver.GetCharsetModeValue().GetVersion();
        }

        public string GetExtraUsage() {
            return this.receiver.GetCharsetModeValue().GetSerialNumber();
        }

        public string GetExtraProvider() {
            return this.receiver.GetCharsetModeValue().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData uncopied.
        /// </summary>
        public byte[] GetExtraBlob() {
            return this.receiver.GetCharsetModeValue().GetCertData();
        }

        /// <summary>
        /// Clones the array and writes it with SetCertData.
        /// </summary>
        public void SetExtraBlob(byte[] data)
        {
            try {
                this.receiver.GetCharsetModeValue().SetCertData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the CopyRange slice with SetCertData.
        /// </summary>
        public void SetExtraBlobRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetCharsetModeValue().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the ToBytes conversion with SetCertData.
        /// </summary>
        public void SetExtraBlobText(string text)
        {
            try {
                this.receiver.GetCharsetModeValue().SetCertData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetExtraPassword() {
            return this.receiver.GetCharsetModeValue().GetStorePassword();
        }

        /// <summary>
        /// Writes SetStorePassword, the member GetExtraPassword reads.
        /// </summary>
        public void SetExtraPassword(string value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetExtraStorageType() {
            return this.receiver.GetCharsetModeValue().GetStoreType();
        }

        /// <summary>
        /// Same code-to-name table as the KeyInfo slot: 0 to 22 in order and 99 for AUTO. An
        /// unknown code becomes CryptoException.
        /// </summary>
        public string GetExtraStorageTypeName()  {
            try {
                int type = this.GetExtraStorageType();
                switch  (type) {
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
                        throw new PgpException("The Enum value '" + type + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the raw code to SetStoreType unchecked.
        /// </summary>
        public void SetExtraStorageType(int value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetStoreType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive. Keep it in step with GetExtraStorageTypeName, or names would not read
        /// back as set.
        /// </summary>
        public void SetExtraStorageTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "USER":
                        this.SetExtraStorageType(0);
                        break;
                    case "MACHINE":
                        this.SetExtraStorageType(1);
                        break;
                    case "PFXFILE":
                        this.SetExtraStorageType(2);
                        break;
                    case "PFXBLOB":
                        this.SetExtraStorageType(3);
                        break;
                    case "JKSFILE":
                        this.SetExtraStorageType(4);
                        break;
                    case "JKSBLOB":
                        this.SetExtraStorageType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetExtraStorageType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetExtraStorageType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetExtraStorageType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetExtraStorageType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetExtraStorageType(10);
                        break;
                    case "P7BFILE":
                        this.SetExtraStorageType(11);
                        break;
                    case "P7BBLOB":
                        this.SetExtraStorageType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetExtraStorageType(13);
                        break;
                    case "PPKFILE":
                        this.SetExtraStorageType(14);
                        break;
                    case "PPKBLOB":
                        this.SetExtraStorageType(15);
                        break;
                    case "XMLFILE":
                        this.SetExtraStorageType(16);
                        break;
                    case "XMLBLOB":
                        this.SetExtraStorageType(17);
                        break;
                    case "JWKFILE":
                        this.SetExtraStorageType(18);
                        break;
                    case "JWKBLOB":
                        this.SetExtraStorageType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetExtraStorageType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetExtraStorageType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetExtraStorageType(22);
                        break;
                    case "AUTO":
                        this.SetExtraStorageType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetExtraSecret writes SetKeyAlias.
        /// </summary>
        public string GetExtraSecret() {
            return this.receiver.GetCharsetModeValue().GetSubjectNameText();
        }

        public void SetExtraSecret(string value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetExtraFingerprint() {
            return this.receiver.GetCharsetModeValue().GetSubjectAltNames();
        }

        public string GetExtraHash() {
            return this.receiver.GetCharsetModeValue().GetSubjectKeyHash();
        }

        public string GetExtraSignature() {
            return this.receiver.GetCharsetModeValue().GetSubjectText();
        }

        public string GetExtraCertificate() {
            return this.receiver.GetCharsetModeValue().GetIssuerHash();
        }

        public string GetExtraChain() {
            return this.receiver.GetCharsetModeValue().GetKeyUsageName();
        }

        /// <summary>
        /// Writes SetKeyUsageName, the member GetExtraChain reads.
        /// </summary>
        public void SetExtraChain(string value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetExtraVersion() {
            return this.receiver.GetCharsetModeValue().GetKeyUsageFlags();
        }

        /// <summary>
        /// Writes the int flags read back by GetExtraVersion.
        /// </summary>
        public void SetExtraVersion(int value)
        {
            try {
                this.receiver.GetCharsetModeValue().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetExtraAlias() {
            return this.receiver.GetCharsetModeValue().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads IsSigned, while SetSaveEnabled writes SetServiceHeaderActive.
        /// </summary>
        public bool IsSaveEnabled() {
            return this.receiver.IsSigned();
        }

        public void SetSaveEnabled(bool value)
        {
            try {
                this.receiver.SetServiceHeaderActive(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetResponseBody, a different receiver member from the SetRequestBody that the
        /// payload setters write.
        /// </summary>
        public byte[] GetPayload() {
            return this.receiver.GetResponseBody();
        }

        /// <summary>
        /// Hands the caller's array to SetRequestBody without cloning, unlike the entry and
        /// certificate byte setters. Changes the caller makes to the array afterwards are not
        /// isolated from the receiver by this method.
        /// </summary>
        public void SetPayload(byte[] data)
        {
            try {
                this.receiver.SetRequestBody(data);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores a new array from StringHelper.CopyRange, so the caller's array is not shared.
        /// Offset 2 and length 5 select bytes 2 through 6.
        /// </summary>
        public void SetPayloadRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.SetRequestBody(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Encodes with TextEncoder.GetBytes, using the name GetEncodingName returns, the same
        /// lookup GetEntryText decodes with.
        /// </summary>
        public void SetPayloadText(string text)
        {
            try {
                this.receiver.SetRequestBody(TextEncoder.GetBytes(text, this.receiver.GetEncodingName()));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Attribute members follow the list pattern over GetHeaderDocumentValue, whose elements
        /// are cast to TextAccumulator.
        /// </summary>
        public void RemoveAttributeAt(int index) {
            this.receiver.GetHeaderDocumentValue().RemoveAt(index);
        }

        public void ClearAttributes() {
            this.receiver.GetHeaderDocumentValue().Clear();
        }

        public void AddEmptyAttribute()
        {
            // Appends a default TextAccumulator at index equal to the previous count.
            this.receiver.GetHeaderDocumentValue().Add(new TextAccumulator());
        }

        public void AddAttribute(string name, string value)
        {
            // Appends an element whose prefix is name and whose content is value.
            this.receiver.GetHeaderDocumentValue().Add(new TextAccumulator(name, value));
        }

        public int GetAttributeCount() {
            return this.receiver.GetHeaderDocumentValue().Count;
        }

        /// <summary>
        /// The attribute name is the element's prefix.
        /// </summary>
        public string GetAttributeName(int index)
        {
            return ((TextAccumulator) this.receiver.GetHeaderDocumentValue()[index]).GetPrefix();
        }

        public void SetAttributeName(int index, string name)
        {
            try {
                ((TextAccumulator) this.receiver.GetHeaderDocumentValue()[index]).SetPrefix(name);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The attribute value is the element's content.
        /// </summary>
        public string GetAttributeValue(int index)
        {
            return ((TextAccumulator) this.receiver.GetHeaderDocumentValue()[index]).GetContent();
        }

        public void SetAttributeValue(int index, string value)
        {
            try {
                ((TextAccumulator) this.receiver.GetHeaderDocumentValue()[index]).SetContent(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads and writes the matching GetHeaderText and SetHeaderText pair.
        /// </summary>
        public string GetContentType() {
            return this.receiver.GetHeaderText();
        }

        public void SetContentType(string value)
        {
            try {
                this.receiver.SetHeaderText(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the int from GetActiveThread. There is no setter.
        /// </summary>
        public int GetRetryCount() {
            return this.receiver.GetActiveThread();
        }

        /// <summary>
        /// 0 is SYNC and 1 is ASYNC. Any other code becomes CryptoException.
        /// </summary>
        public string GetRetryModeName()  {
            try {
                int mode = this.GetRetryCount();
                switch  (mode) {
                    case 0:
                        return "SYNC";
                    case 1:
                        return "ASYNC";
                    default:
                        throw new PgpException("The Enum value '" + mode + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// IsReady returns an int code here, not a bool. There is no setter.
        /// </summary>
        public int GetCompressionLevel() {
            return this.receiver.IsReady();
        }

        /// <summary>
        /// Code 0 reads as "1" and code 1 as "2", so the name is the code plus one, written as
        /// text, for these two codes only.
        /// </summary>
        public string GetCompressionLevelName()  {
            try {
                int level = this.GetCompressionLevel();
                switch  (level) {
                    case 0:
                        return "1";
                    case 1:
                        return "2";
                    default:
                        throw new PgpException("The Enum value '" + level + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads IsEncryptionRequired, while SetLogEnabled writes SetDeliveryHeaderSigned.
        /// </summary>
        public bool IsLogEnabled() {
            return this.receiver.IsEncryptionRequired();
        }

        public void SetLogEnabled(bool value)
        {
            try {
                this.receiver.SetDeliveryHeaderSigned(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSynchronizeEvents, while SetUserAgent writes SetPayloadName.
        /// </summary>
        public string GetUserAgent() {
            return this.receiver.GetSynchronizeEvents();
        }

        public void SetUserAgent(string value)
        {
            try {
                this.receiver.SetPayloadName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetConversationId, while SetReferer writes SetServiceHeaderFile.
        /// </summary>
        public string GetReferer() {
            return this.receiver.GetConversationId();
        }

        public void SetReferer(string value)
        {
            try {
                this.receiver.SetServiceHeaderFile(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetAcknowledgmentUrl, while SetAccept writes SetServiceHeaderInfo.
        /// </summary>
        public string GetAccept() {
            return this.receiver.GetAcknowledgmentUrl();
        }

        public void SetAccept(string value)
        {
            try {
                this.receiver.SetServiceHeaderInfo(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads IsAcknowledgmentRequired, while SetChunked writes SetServiceHeaderEnabled.
        /// </summary>
        public bool IsChunked() {
            return this.receiver.IsAcknowledgmentRequired();
        }

        public void SetChunked(bool value)
        {
            try {
                this.receiver.SetServiceHeaderEnabled(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetServiceCode, while SetBoundary writes SetServiceHeaderKey.
        /// </summary>
        public string GetBoundary() {
            return this.receiver.GetServiceCode();
        }

        public void SetBoundary(string value)
        {
            try {
                this.receiver.SetServiceHeaderKey(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Third certificate slot: cleared with null through SetEncryptionCertificate.
        /// </summary>
        public void ResetAttachment() {
            try {
                this.receiver.SetEncryptionCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a fresh default object in the third slot. The Attachment field setters then
        /// edit it.
        /// </summary>
        public void NewAttachment() {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds the third slot's object from a string, with constructor failures rewrapped.
        /// </summary>
        public void AddAttachmentFromText(string value)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(value));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array before building.
        /// </summary>
        public void AddAttachmentFromBytes(byte[] data)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2((byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// storeType uses the codes GetAttachmentStorageTypeName maps.
        /// </summary>
        public void AddAttachmentDetails(int storeType, string store, string password, string subject)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, store, password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Adds the options string after the subject.
        /// </summary>
        public void AddAttachmentDetailsFull(int storeType, string store, string password, string subject, string options)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, store, password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// String store with a cloned trailing array.
        /// </summary>
        public void AddAttachmentWithBytes(int storeType, string store, string password, byte[] data)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, store, password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Cloned byte store with a subject string.
        /// </summary>
        public void AddAttachmentBytesFirst(int storeType, byte[] store, string password, string subject)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Cloned byte store, followed by the subject and options.
        /// </summary>
        public void AddAttachmentBytesFull(int storeType, byte[] store, string password, string subject, string options)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, subject, options));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones both arrays independently.
        /// </summary>
        public void AddAttachmentAllBytes(int storeType, byte[] store, string password, byte[] data)
        {
            try {
                this.receiver.SetEncryptionCertificate(new CertificateManager2(storeType, (byte[]) (store != null ? store.Clone() : null), password, (byte[]) (data != null ? data.Clone() : null)));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentName() {
            // All Attachment getters read from GetAbsoluteTimeout, which is the object
            // SetEncryptionCertificate replaces.
            return this.receiver.GetAbsoluteTimeout().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes uncopied, while the setters write SetKeyData.
        /// </summary>
        public byte[] GetAttachmentData() {
            return this.receiver.GetAbsoluteTimeout().GetPublicBytes();
        }

        /// <summary>
        /// In-place SetKeyData with a cloned array.
        /// </summary>
        public void SetAttachmentData(byte[] data)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// In-place SetKeyData with the CopyRange slice.
        /// </summary>
        public void SetAttachmentDataRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// In-place SetKeyData with the ToBytes conversion.
        /// </summary>
        public void SetAttachmentDataText(string text)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentSubject() {
            return this.receiver.GetAbsoluteTimeout().GetNotBefore();
        }

        public string GetAttachmentIssuer() {
            return this.receiver.GetAbsoluteTimeout().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes SetExtKeyUsage, the member the getter reads.
        /// </summary>
        public void SetAttachmentIssuer(string value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentSerial() {
            return this.receiver.GetAbsoluteTimeout().GetMd5Fingerprint();
        }

        public string GetAttachmentThumbprint() {
            return this.receiver.GetAbsoluteTimeout().GetCommonName();
        }

        public string GetAttachmentAlgorithm() {
            return this.receiver.GetAbsoluteTimeout().GetPrivateKeyExport();
        }

        public bool IsAttachmentValid() {
            return this.receiver.GetAbsoluteTimeout().HasPrivateKey();
        }

        public string GetAttachmentFormat() {
            return this.receiver.GetAbsoluteTimeout().GetPrivateKeyInfo();
        }

        public string GetAttachmentPath() {
            return this.receiver.GetAbsoluteTimeout().GetPrivateKeyExportXml();
        }

        public string GetAttachmentContainer() {
            return this.receiver.GetAbsoluteTimeout().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes SetStorePasswordIfOpen, while the getter reads GetKeyAlgorithmName.
        /// </summary>
        public void SetAttachmentContainer(string value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetAttachmentLength() {
            return this.receiver.GetAbsoluteTimeout().GetVersion();
        }

        public string GetAttachmentUsage() {
            return this.receiver.GetAbsoluteTimeout().GetSerialNumber();
        }

        public string GetAttachmentProvider() {
            return this.receiver.GetAbsoluteTimeout().GetSignature();
        }

        public byte[] GetAttachmentBlob() {
            return this.receiver.GetAbsoluteTimeout().GetCertData();
        }

        /// <summary>
        /// Clones and writes with SetCertData.
        /// </summary>
        public void SetAttachmentBlob(byte[] data)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetCertData((byte[]) (data != null ? data.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the CopyRange slice with SetCertData.
        /// </summary>
        public void SetAttachmentBlobRange(byte[] data, int offset, int length)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Writes the ToBytes conversion with SetCertData.
        /// </summary>
        public void SetAttachmentBlobText(string text)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetCertData(StringHelper.ToBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentPassword() {
            return this.receiver.GetAbsoluteTimeout().GetStorePassword();
        }

        public void SetAttachmentPassword(string value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetAttachmentStorageType() {
            return this.receiver.GetAbsoluteTimeout().GetStoreType();
        }

        /// <summary>
        /// The same table as the other two slots. Codes outside 0 to 22 and 99 become
        /// CryptoException.
        /// </summary>
        public string GetAttachmentStorageTypeName()  {
            try {
                int type = this.GetAttachmentStorageType();
                switch  (type) {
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
                        throw new PgpException("The Enum value '" + type + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Raw code passed to SetStoreType unchecked.
        /// </summary>
        public void SetAttachmentStorageType(int value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetStoreType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Case-insensitive, and must match GetAttachmentStorageTypeName's table.
        /// </summary>
        public void SetAttachmentStorageTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "USER":
                        this.SetAttachmentStorageType(0);
                        break;
                    case "MACHINE":
                        this.SetAttachmentStorageType(1);
                        break;
                    case "PFXFILE":
                        this.SetAttachmentStorageType(2);
                        break;
                    case "PFXBLOB":
                        this.SetAttachmentStorageType(3);
                        break;
                    case "JKSFILE":
                        this.SetAttachmentStorageType(4);
                        break;
                    case "JKSBLOB":
                        this.SetAttachmentStorageType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetAttachmentStorageType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetAttachmentStorageType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetAttachmentStorageType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetAttachmentStorageType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetAttachmentStorageType(10);
                        break;
                    case "P7BFILE":
                        this.SetAttachmentStorageType(11);
                        break;
                    case "P7BBLOB":
                        this.SetAttachmentStorageType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetAttachmentStorageType(13);
                        break;
                    case "PPKFILE":
                        this.SetAttachmentStorageType(14);
                        break;
                    case "PPKBLOB":
                        this.SetAttachmentStorageType(15);
                        break;
                    case "XMLFILE":
                        this.SetAttachmentStorageType(16);
                        break;
                    case "XMLBLOB":
                        this.SetAttachmentStorageType(17);
                        break;
                    case "JWKFILE":
                        this.SetAttachmentStorageType(18);
                        break;
                    case "JWKBLOB":
                        this.SetAttachmentStorageType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetAttachmentStorageType(20);
                        break;
                    case "BCFKSFILE":
                        this.SetAttachmentStorageType(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetAttachmentStorageType(22);
                        break;
                    case "AUTO":
                        this.SetAttachmentStorageType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentSecret() {
            return this.receiver.GetAbsoluteTimeout().GetSubjectNameText();
        }

        /// <summary>
        /// Writes SetKeyAlias, while the getter reads GetSubjectNameText.
        /// </summary>
        public void SetAttachmentSecret(string value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentFingerprint() {
            return this.receiver.GetAbsoluteTimeout().GetSubjectAltNames();
        }

        public string GetAttachmentHash() {
            return this.receiver.GetAbsoluteTimeout().GetSubjectKeyHash();
        }

        public string GetAttachmentSignature() {
            return this.receiver.GetAbsoluteTimeout().GetSubjectText();
        }

        public string GetAttachmentCertificate() {
            return this.receiver.GetAbsoluteTimeout().GetIssuerHash();
        }

        public string GetAttachmentChain() {
            return this.receiver.GetAbsoluteTimeout().GetKeyUsageName();
        }

        /// <summary>
        /// Writes SetKeyUsageName, the member GetAttachmentChain reads.
        /// </summary>
        public void SetAttachmentChain(string value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetAttachmentVersion() {
            return this.receiver.GetAbsoluteTimeout().GetKeyUsageFlags();
        }

        /// <summary>
        /// Writes the int flags read back by GetAttachmentVersion.
        /// </summary>
        public void SetAttachmentVersion(int value)
        {
            try {
                this.receiver.GetAbsoluteTimeout().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAttachmentAlias() {
            return this.receiver.GetAbsoluteTimeout().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads UpdateDelayClock as a string, while SetDefaultFolder writes SetPreambleType.
        /// </summary>
        public string GetDefaultFolder() {
            return this.receiver.UpdateDelayClock();
        }

        public void SetDefaultFolder(string value)
        {
            try {
                this.receiver.SetPreambleType(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSyncLock, while SetWorkingDirectory writes PassThrough, the call the
        /// constructor uses with an empty string.
        /// </summary>
        public string GetWorkingDirectory() {
            return this.receiver.GetSyncLock();
        }

        public void SetWorkingDirectory(string value)
        {
            try {
                this.receiver.PassThrough(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetDigestValue, while SetTempPath writes SetServiceHeaderCategory.
        /// </summary>
        public string GetTempPath() {
            return this.receiver.GetDigestValue();
        }

        public void SetTempPath(string value)
        {
            try {
                this.receiver.SetServiceHeaderCategory(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads GetSchemaLocation, while SetHomeFolder writes SetServiceHeaderGroup.
        /// </summary>
        public string GetHomeFolder() {
            return this.receiver.GetSchemaLocation();
        }

        public void SetHomeFolder(string value)
        {
            try {
                this.receiver.SetServiceHeaderGroup(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the result of ApplyConfig for the given string, with receiver failures
        /// rewrapped.
        /// </summary>
        public string ResolvePath(string value)
        {
            try {
                return this.receiver.ApplyConfig(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Action members below take no settings as arguments. They run one receiver operation
        /// against whatever state the setters above have placed in the receiver. Here that
        /// operation is ParseRequestHeaders.
        /// </summary>
        public void ValidateSession() {
            try {
                this.receiver.ParseRequestHeaders();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Runs PrepareResponse, with failures rewrapped.
        /// </summary>
        public void ResetSession() {
            try {
                this.receiver.PrepareResponse();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Runs ReadRequestAndParse, with failures rewrapped.
        /// </summary>
        public void CommitSession() {
            try {
                this.receiver.ReadRequestAndParse();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the receiver's GetRequestHeader result for the given string, wrapping failures.
        /// </summary>
        public string ConvertText(string value)
        {
            try {
                return this.receiver.GetRequestHeader(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Runs ResetState on the receiver. It does not touch the listener.
        /// </summary>
        public void FlushSession() {
            try {
                this.receiver.ResetState();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Runs SendResponse. The receiver stays alive, and only Dispose releases it.
        /// </summary>
        public void CloseSession() {
            try {
                this.receiver.SendResponse();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The stream must be a ByteStream2 or null. Any other Stream throws InvalidCastException,
        /// which escapes without rewrapping.
        /// </summary>
        public void ImportStream(Stream stream)
        {
            try {
                this.receiver.ReadRequestStream((ByteStream2) stream);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Virtual, so a subclass may override it. The base version forwards the code and message
        /// unchanged, so (1, "done") reaches ReportDetail as (1, "done"), and it drops the report
        /// when the listener field is null.
        /// </summary>
        public virtual void WriteStatus(int code, string message) {
            if (listener != null) {
                this.listener.ReportDetail(code, message);
            }
        }
    }
}
