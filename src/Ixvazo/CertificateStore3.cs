namespace Ixvazo {
	using System;
	using System.IO;

	/// <summary>
	/// Holds no state of its own beyond the receiver and the listener, so every accessor reaches
	/// into the receiver at the moment it is called; two calls can see different values if the
	/// receiver changed in between.
	/// </summary>
	internal class CertificateStore3 : IResourceWriter, IBaseWriter2, IDisposable {

		/// <summary>
		/// Matches case 0 of ArchiveCompressionName, which turns 0 into "NONE".
		/// </summary>
		public const int CompressionNone = 0;

		/// <summary>
		/// Matches case 1 of ArchiveCompressionName, which turns 1 into "ZLIB"; any other value
		/// from ArchiveCompressionMode makes that method throw.
		/// </summary>
		public const int CompressionZlib = 1;

		/// <summary>
		/// The only backing object for every accessor; it is null after Dispose, or if the
		/// AS2Receiver constructor threw a PgpException, and no member other than Dispose checks
		/// for null.
		/// </summary>
		private AS2Receiver receiver = null;

		private IAttachmentSender listener = null;

		/// <summary>
		/// Chains to the one-argument constructor with a null listener, so events are dropped until
		/// SetListener supplies one.
		/// </summary>
		public CertificateStore3()
			: this((IAttachmentSender)null) {
		}

		/// <summary>
		/// Chains to the full constructor with a null syncRoot, which makes this instance the lock
		/// object handed to the receiver.
		/// </summary>
		public CertificateStore3(IAttachmentSender listener)
			: this(listener, (object)null) {
		}

		/// <summary>
		/// Builds the receiver and gives it this object together with a synchronisation object; the
		/// listener is stored first so it is already in place when the receiver is created.
		/// </summary>
		public CertificateStore3(IAttachmentSender listener, object syncRoot) {
			this.listener = listener;
			// A PgpException from the receiver constructor or from any of the initial setters is
			// swallowed; construction still completes, leaving whatever settings were applied
			// before the failure.
			try {
				// For example, new CertificateStore3(l) passes syncRoot null, so the receiver gets
				// this instance as its lock object; a caller-supplied object lets several wrappers
				// share one lock.
				receiver = new AS2Receiver(this, syncRoot == null ? (object)this : syncRoot);
				// The incoming directory, log directory, request header text and restart directory
				// all start as empty strings, which DefaultText, DefaultTitle, DefaultKeyText and
				// DefaultKeyTitle then read back until changed.
				receiver.SetIncomingDirectory("");
				receiver.SetLogDirectory("");
				receiver.SetRequestHeaderText("");
				receiver.SetRestartDirectory("");
				// Starts the flag that IsHandleOpen reports at false, so a fresh instance answers
				// false there.
				receiver.SetUsePss(false);
			}
			catch (PgpException) {
			}
		}

		/// <summary>
		/// Releases the receiver once; it checks for null first, so it also copes with a receiver
		/// that was never created.
		/// </summary>
		public void Dispose() {
			if (receiver != null) {
				receiver.Dispose();
				// Clearing the field turns a second Dispose into a no-op; after this any other
				// member dereferences null.
				receiver = null;
			}
		}

		public void SetListener(IAttachmentSender listener) {
			this.listener = listener;
		}

		/// <summary>
		/// Returns the receiver's GetSynchronizeEvents string as is, with no exception wrapping.
		/// </summary>
		public String Title() {
			return receiver.GetSynchronizeEvents();
		}

		/// <summary>
		/// Returns receiver.AttachCurrentThread() as is; like other bare getters, any exception it
		/// raises reaches the caller unwrapped.
		/// </summary>
		public String Description() {
			return receiver.AttachCurrentThread();
		}

		public int AttributeCount() {
			return receiver.GetMessageParts().Count;
		}

		/// <summary>
		/// Each attribute accessor indexes the message-parts list and casts the element to
		/// MimeAttachment; an index outside the list or an element of another type throws from the
		/// list or the cast, and these exceptions are not rewrapped.
		/// </summary>
		public String GetAttributeText(int index) {
			return ((MimeAttachment)receiver.GetMessageParts()[index]).GetMediaType();
		}

		/// <summary>
		/// Hands the text to the part's ParseContentType; a PgpException from parsing is rethrown
		/// as CryptoException.
		/// </summary>
		public void SetAttributeText(int index, String value) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).ParseContentType(value);
			}
			catch (PgpException ex) {
				// The original PgpException is passed to CryptoException's constructor, which is
				// how the failure reaches callers.
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the part's GetHeaderString byte array as MimeAttachment declares it;
		/// GetAttributeBase64 decodes the same bytes into text.
		/// </summary>
		public byte[] GetAttributeBytes(int index) {
			return ((MimeAttachment)receiver.GetMessageParts()[index]).GetHeaderString();
		}

		/// <summary>
		/// Decodes the same bytes that GetAttributeBytes returns, using the encoding name the
		/// receiver reports at call time, so changing the receiver's encoding changes this result
		/// for the same bytes.
		/// </summary>
		public String GetAttributeBase64(int index) {
			try {
				return TextEncoder.GetString(((MimeAttachment)receiver.GetMessageParts()[index]).GetHeaderString(), receiver.GetEncodingName());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the caller's array before SetContent, so later edits to the caller's buffer do
		/// not reach the part; null is passed through as null.
		/// </summary>
		public void SetAttributeBytes(int index, byte[] data) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetContent((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Hands data, offset and length to StringHelper.CopyRange and stores what it returns; a
		/// PgpException raised on the way is rethrown as CryptoException.
		/// </summary>
		public void SetAttributeBytesRange(int index, byte[] data, int offset, int length) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetContent(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text is turned into bytes by StringHelper.GetLatin1Bytes before it is stored as
		/// content.
		/// </summary>
		public void SetAttributeBase64(int index, String value) {
			// The conversion runs inside the try, so a PgpException from StringHelper.GetBytes as
			// well as from SetContent is rethrown as CryptoException.
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetContent(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the part's file name exactly as MimeAttachment holds it.
		/// </summary>
		public String GetAttributeValue(int index) {
			return ((MimeAttachment)receiver.GetMessageParts()[index]).GetFileName();
		}

		/// <summary>
		/// Passes the value straight to SetFileName; the part itself decides what null or empty
		/// text means.
		/// </summary>
		public void SetAttributeValue(int index, String value) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetFileName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The extra cast to MimePart2 selects that type's GetHeaderString, which returns a String
		/// here, whereas the call through MimeAttachment in GetAttributeBytes yields a byte array.
		/// </summary>
		public String GetAttributeDisplay(int index) {
			return ((MimePart2)(MimeAttachment)receiver.GetMessageParts()[index]).GetHeaderString();
		}

		/// <summary>
		/// Hands the whole string to SetHeadersFromString in a single call; any PgpException is
		/// rethrown as CryptoException.
		/// </summary>
		public void SetAttributeDisplay(int index, String value) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetHeadersFromString(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Casts the part's GetContentTypeParams result to Stream; the cast throws
		/// InvalidCastException if that object is not a Stream.
		/// </summary>
		public Stream GetAttributeStream(int index) {
			return (Stream)((MimeAttachment)receiver.GetMessageParts()[index]).GetContentTypeParams();
		}

		/// <summary>
		/// The cast to ByteStream2 lets null through but throws InvalidCastException for any other
		/// Stream subclass, and that exception is not rewrapped.
		/// </summary>
		public void SetAttributeStream(int index, Stream stream) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetPrimaryPayload((ByteStream2)stream);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the part's field name unchanged.
		/// </summary>
		public String GetAttributeOrigin(int index) {
			return ((MimeAttachment)receiver.GetMessageParts()[index]).GetFieldName();
		}

		/// <summary>
		/// Sets the part's field name; a PgpException from the part becomes CryptoException.
		/// </summary>
		public void SetAttributeOrigin(int index, String value) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetFieldName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Casts the part's secondary payload to Stream in the same way GetAttributeStream casts
		/// the primary one.
		/// </summary>
		public Stream GetAttributeReader(int index) {
			return (Stream)((MimeAttachment)receiver.GetMessageParts()[index]).GetSecondaryPayload();
		}

		/// <summary>
		/// Same ByteStream2 cast rule as SetAttributeStream: only null or a ByteStream2 instance
		/// gets past the cast.
		/// </summary>
		public void SetAttributeReader(int index, Stream stream) {
			try {
				((MimeAttachment)receiver.GetMessageParts()[index]).SetSecondaryPayload((ByteStream2)stream);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// RemoveAt shifts every later element down one, so indexes held for entries after the
		/// removed one go stale.
		/// </summary>
		public void RemoveAttribute(int index) {
			receiver.GetReceivedMessages().RemoveAt(index);
		}

		/// <summary>
		/// Empties the received-messages list, after which OptionCount returns 0 and every
		/// index-based option accessor throws.
		/// </summary>
		public void ClearOptions() {
			receiver.GetReceivedMessages().Clear();
		}

		/// <summary>
		/// Appends a default CertificateTrustInfo; its index is OptionCount() minus one right after
		/// the call, so a typical sequence is AddOption, then SetOption* at that index.
		/// </summary>
		public void AddOption() {
			receiver.GetReceivedMessages().Add((object)new CertificateTrustInfo());
		}

		/// <summary>
		/// Size of the received-messages list; valid option indexes run from 0 to this count minus
		/// one.
		/// </summary>
		public int OptionCount() {
			return receiver.GetReceivedMessages().Count;
		}

		/// <summary>
		/// Each option accessor casts the list element to CertificateTrustInfo; anything else
		/// placed in the list makes the cast throw InvalidCastException.
		/// </summary>
		public bool GetOptionFlag(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).IsAccepted();
		}

		/// <summary>
		/// Stores the accepted flag on the entry; a PgpException from the entry is rethrown as
		/// CryptoException.
		/// </summary>
		public void SetOptionFlag(int index, bool value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetAccepted(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's certificate content id without wrapping exceptions.
		/// </summary>
		public String GetOptionName(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetCertificateContentId();
		}

		/// <summary>
		/// Sets the content id on the chosen entry only; other entries are left as they are.
		/// </summary>
		public void SetOptionName(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetCertificateContentId(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's issuer name as stored.
		/// </summary>
		public String GetOptionTitle(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetIssuerName();
		}

		/// <summary>
		/// Sets the entry's issuer name; a PgpException from the entry becomes CryptoException.
		/// </summary>
		public void SetOptionTitle(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetIssuerName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's serial number text.
		/// </summary>
		public String GetOptionLabel(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetSerialNumber();
		}

		/// <summary>
		/// Sets the entry's serial number text; the entry decides what formats it accepts and
		/// signals refusal with PgpException.
		/// </summary>
		public void SetOptionLabel(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetSerialNumber(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's GetStoreName bytes directly; GetOptionText decodes the same bytes.
		/// </summary>
		public byte[] GetOptionData(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetStoreName();
		}

		/// <summary>
		/// Decodes the entry's store-name bytes with the receiver's current encoding name; a
		/// PgpException from the decode is rethrown as CryptoException.
		/// </summary>
		public String GetOptionText(int index) {
			try {
				return TextEncoder.GetString(((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetStoreName(), receiver.GetEncodingName());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the caller's array before storing it, so the entry keeps its own copy; null
		/// passes through.
		/// </summary>
		public void SetOptionData(int index, byte[] data) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetStoreName((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores whatever StringHelper.CopyRange builds from data, offset and length.
		/// </summary>
		public void SetOptionDataRange(int index, byte[] data, int offset, int length) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetStoreName(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Despite the Tag name, this writes the store-name bytes produced by
		/// StringHelper.GetBytes, the same field that GetOptionData and GetOptionText read.
		/// </summary>
		public void SetOptionTag(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetStoreName(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's password string as stored.
		/// </summary>
		public String GetOptionCode(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetPassword();
		}

		/// <summary>
		/// Sets the entry's password; a PgpException is rethrown as CryptoException.
		/// </summary>
		public void SetOptionCode(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetPassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's store type as a raw int; no name mapping is done here, unlike
		/// PrimaryKindName.
		/// </summary>
		public int GetOptionNumber(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetStoreType();
		}

		/// <summary>
		/// Passes the int through without range checking in this class; any refusal comes back as
		/// PgpException and is rewrapped.
		/// </summary>
		public void SetOptionNumber(int index, int value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetStoreType(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's certificate alias.
		/// </summary>
		public String GetOptionSuffix(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetCertAlias();
		}

		public void SetOptionSuffix(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetCertAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's certificate usage code as an int.
		/// </summary>
		public int GetOptionLevel(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetCertUsage();
		}

		/// <summary>
		/// Sets the usage code; values are not checked here.
		/// </summary>
		public void SetOptionLevel(int index, int value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetCertUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's reason-for-rejection text.
		/// </summary>
		public String GetOptionKey(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetReasonForRejection();
		}

		public void SetOptionKey(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetReasonForRejection(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the entry's respond-by date as the string the entry holds, with no parsing here.
		/// </summary>
		public String GetOptionValue(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetRespondByDate();
		}

		public void SetOptionValue(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetRespondByDate(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the entry's response URL; the setter for this field is SetOptionTagText, because
		/// SetOptionTag writes the store-name bytes instead.
		/// </summary>
		public String GetOptionTag(int index) {
			return ((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).GetResponseUrl();
		}

		public void SetOptionTagText(int index, String value) {
			try {
				((CertificateTrustInfo)receiver.GetReceivedMessages()[index]).SetResponseUrl(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes null to SetCertificate; the Primary* getters below read receiver.GetRecordFile(),
		/// and what they return after this depends on the receiver.
		/// </summary>
		public void ClearCertificate() {
			try {
				receiver.SetCertificate((CertificateManager2) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a CertificateManager2 built with its no-argument constructor.
		/// </summary>
		public void CreateCertificate() {
			try {
				receiver.SetCertificate(new CertificateManager2());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Builds the manager from a single string; if the CertificateManager2 constructor throws
		/// PgpException, SetCertificate is never reached and the caller gets CryptoException.
		/// </summary>
		public void CreateCertificateFromText(String text) {
			try {
				receiver.SetCertificate(new CertificateManager2(text));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the caller's bytes before building the manager, so later edits to the caller's
		/// array do not reach it.
		/// </summary>
		public void CreateCertificateFromBytes(byte[] data) {
			try {
				receiver.SetCertificate(new CertificateManager2((byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The type, store, password and subject strings go to the CertificateManager2 constructor
		/// unchanged.
		/// </summary>
		public void CreateCertificateWithIndex(int type, String store, String password, String subject) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, store, password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Same as CreateCertificateWithIndex, plus a fifth string passed through as the last
		/// constructor argument.
		/// </summary>
		public void CreateCertificateWithFlags(int type, String store, String password, String subject, String extra) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, store, password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The store is a string and the last argument is a byte array, which is cloned before use;
		/// null stays null.
		/// </summary>
		public void CreateCertificateWithBytes(int type, String store, String password, byte[] encoded) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, store, password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Here the store is given as bytes and cloned before use, while the subject stays a
		/// string.
		/// </summary>
		public void CreateCertificateFromBytesPair(int type, byte[] storeData, String password, String subject) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Byte-array store, cloned, followed by subject and extra strings.
		/// </summary>
		public void CreateCertificateFromBytesTriple(int type, byte[] storeData, String password, String subject, String extra) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both the store bytes and the trailing byte array are cloned independently, each passing
		/// null through.
		/// </summary>
		public void CreateCertificateFromBytesQuad(int type, byte[] storeData, String password, byte[] encoded) {
			try {
				receiver.SetCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every Primary* getter calls receiver.GetRecordFile() afresh and reads one field from
		/// what it returns; none of them catch exceptions.
		/// </summary>
		public String PrimaryText() {
			return receiver.GetRecordFile().GetNotAfter();
		}

		/// <summary>
		/// Returns GetPublicBytes directly; the setters below write through SetKeyData rather than
		/// a field of the same name.
		/// </summary>
		public byte[] PrimaryBytes() {
			return receiver.GetRecordFile().GetPublicBytes();
		}

		/// <summary>
		/// Clones the array and writes it with SetKeyData; a PgpException there becomes
		/// CryptoException.
		/// </summary>
		public void SetPrimaryBytes(byte[] data) {
			try {
				receiver.GetRecordFile().SetKeyData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the result of StringHelper.CopyRange over data, offset and length as key data.
		/// </summary>
		public void SetPrimaryBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.GetRecordFile().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Turns the text into bytes with StringHelper.GetBytes, not the receiver's encoding,
		/// before storing it as key data.
		/// </summary>
		public void SetPrimaryText(String value) {
			try {
				receiver.GetRecordFile().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String PrimaryName() {
			return receiver.GetRecordFile().GetNotBefore();
		}

		/// <summary>
		/// Reads the extended key usage text; SetPrimaryLabel writes the same field.
		/// </summary>
		public String PrimaryLabel() {
			return receiver.GetRecordFile().GetExtKeyUsage();
		}

		public void SetPrimaryLabel(String value) {
			try {
				receiver.GetRecordFile().SetExtKeyUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String PrimaryComment() {
			return receiver.GetRecordFile().GetMd5Fingerprint();
		}

		public String PrimarySource() {
			return receiver.GetRecordFile().GetCommonName();
		}

		public String PrimaryTarget() {
			return receiver.GetRecordFile().GetPrivateKeyExport();
		}

		/// <summary>
		/// Returns HasPrivateKey as a plain bool with no wrapping.
		/// </summary>
		public bool PrimaryEnabled() {
			return receiver.GetRecordFile().HasPrivateKey();
		}

		public String PrimaryHint() {
			return receiver.GetRecordFile().GetPrivateKeyInfo();
		}

		public String PrimaryTitle() {
			return receiver.GetRecordFile().GetPrivateKeyExportXml();
		}

		public String PrimaryNote() {
			return receiver.GetRecordFile().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Calls SetStorePasswordIfOpen, so whether the value is applied depends on the record's
		/// own state; PrimaryNote reads a different field, GetKeyAlgorithmName.
		/// </summary>
		public void SetPrimaryNote(String value) {
			try {
				receiver.GetRecordFile().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int PrimaryFlags() {
			return receiver.GetRecordFile().GetVersion();
		}

		public String PrimaryPath() {
			return receiver.GetRecordFile().GetSerialNumber();
		}

		public String PrimaryExtra() {
			return receiver.GetRecordFile().GetSignature();
		}

		/// <summary>
		/// Returns GetCertData, the field the three SetPrimaryRaw* methods write.
		/// </summary>
		public byte[] PrimaryRaw() {
			return receiver.GetRecordFile().GetCertData();
		}

		/// <summary>
		/// Clones the array before SetCertData, so the stored certificate data does not share the
		/// caller's buffer.
		/// </summary>
		public void SetPrimaryRaw(byte[] data) {
			try {
				receiver.GetRecordFile().SetCertData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetPrimaryRawRange(byte[] data, int offset, int length) {
			try {
				receiver.GetRecordFile().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes before SetCertData, the same conversion the other
		/// text-to-bytes setters use.
		/// </summary>
		public void SetPrimaryRawText(String value) {
			try {
				receiver.GetRecordFile().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String PrimaryContent() {
			return receiver.GetRecordFile().GetStorePassword();
		}

		/// <summary>
		/// Writes the store password with SetStorePassword and no open-state check, unlike
		/// SetPrimaryNote.
		/// </summary>
		public void SetPrimaryContent(String value) {
			try {
				receiver.GetRecordFile().SetStorePassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store-type code; PrimaryKindName turns it into a name and SetPrimaryKindName goes
		/// the other way.
		/// </summary>
		public int PrimaryMode() {
			return receiver.GetRecordFile().GetStoreType();
		}

		/// <summary>
		/// PrimaryMode is called inside the try, so a PgpException from GetStoreType becomes
		/// CryptoException here even though PrimaryMode alone lets it through.
		/// </summary>
		public String PrimaryKindName() {
			try {
				int mode = PrimaryMode();
				switch (mode) {
					// The names for codes 0 to 22 follow in order, for example 2 gives "PFXFILE"
					// and 10 gives "SSHPUBLIC_KEY_BLOB"; SetPrimaryKindName maps the same 24 names
					// back to the same codes.
					case 0:
					{
						return "USER";
					}
					case 1:
					{
						return "MACHINE";
					}
					case 2:
					{
						return "PFXFILE";
					}
					case 3:
					{
						return "PFXBLOB";
					}
					case 4:
					{
						return "JKSFILE";
					}
					case 5:
					{
						return "JKSBLOB";
					}
					case 6:
					{
						return "PEMKEY_FILE";
					}
					case 7:
					{
						return "PEMKEY_BLOB";
					}
					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}
					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}
					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11:
					{
						return "P7BFILE";
					}
					case 12:
					{
						return "P7BBLOB";
					}
					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14:
					{
						return "PPKFILE";
					}
					case 15:
					{
						return "PPKBLOB";
					}
					case 16:
					{
						return "XMLFILE";
					}
					case 17:
					{
						return "XMLBLOB";
					}
					case 18:
					{
						return "JWKFILE";
					}
					case 19:
					{
						return "JWKBLOB";
					}
					case 20:
					{
						return "SECURITY_KEY";
					}
					case 21:
					{
						return "BCFKSFILE";
					}
					case 22:
					{
						return "BCFKSBLOB";
					}
					// Code 99 is the only value above 22 that has a name; a code such as 23 or 50
					// falls to the default branch.
					case 99:
					{
						return "AUTO";
					}
					default: {
						// For example, a code of 23 throws PgpException with "The Enum value '23'
						// is invalid.", which the catch below rethrows as CryptoException.
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes the code through SetStoreType without checking it against the 24 named values, so
		/// any int reaches the record.
		/// </summary>
		public void SetPrimaryMode(int mode) {
			try {
				receiver.GetRecordFile().SetStoreType(mode);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The name-to-code inverse of PrimaryKindName; each matched name is applied through
		/// SetPrimaryMode.
		/// </summary>
		public void SetPrimaryKindName(String value) {
			try {
				// Null is refused before ToUpper, which would otherwise throw
				// NullReferenceException; the PgpException thrown here is caught below and
				// rethrown as CryptoException.
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				// Upper-casing makes the match case-insensitive, so "pfxblob" and "PfxBlob" both
				// reach the "PFXBLOB" case and set code 3.
				switch (value.ToUpper()) {
					case "USER":
					{
						SetPrimaryMode(0);
						break;
					}
					case "MACHINE":
					{
						SetPrimaryMode(1);
						break;
					}
					case "PFXFILE":
					{
						SetPrimaryMode(2);
						break;
					}
					case "PFXBLOB":
					{
						SetPrimaryMode(3);
						break;
					}
					case "JKSFILE":
					{
						SetPrimaryMode(4);
						break;
					}
					case "JKSBLOB":
					{
						SetPrimaryMode(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						SetPrimaryMode(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						SetPrimaryMode(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						SetPrimaryMode(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						SetPrimaryMode(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						SetPrimaryMode(10);
						break;
					}
					case "P7BFILE":
					{
						SetPrimaryMode(11);
						break;
					}
					case "P7BBLOB":
					{
						SetPrimaryMode(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						SetPrimaryMode(13);
						break;
					}
					case "PPKFILE":
					{
						SetPrimaryMode(14);
						break;
					}
					case "PPKBLOB":
					{
						SetPrimaryMode(15);
						break;
					}
					case "XMLFILE":
					{
						SetPrimaryMode(16);
						break;
					}
					case "XMLBLOB":
					{
						SetPrimaryMode(17);
						break;
					}
					case "JWKFILE":
					{
						SetPrimaryMode(18);
						break;
					}
					case "JWKBLOB":
					{
						SetPrimaryMode(19);
						break;
					}
					case "SECURITY_KEY":
					{
						SetPrimaryMode(20);
						break;
					}
					case "BCFKSFILE":
					{
						SetPrimaryMode(21);
						break;
					}
					case "BCFKSBLOB":
					{
						SetPrimaryMode(22);
						break;
					}
					case "AUTO":
					{
						// "AUTO" maps to 99, matching the only named code outside 0 to 22.
						SetPrimaryMode(99);
						break;
					}
					default: {
						// Any other text, including an empty string, throws PgpException with the
						// original spelling in its message, and the catch rethrows it as
						// CryptoException.
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The getter reads GetSubjectNameText while SetPrimaryKind writes SetKeyAlias, so a value
		/// set here is not necessarily what PrimaryKind returns.
		/// </summary>
		public String PrimaryKind() {
			return receiver.GetRecordFile().GetSubjectNameText();
		}

		public void SetPrimaryKind(String value) {
			try {
				receiver.GetRecordFile().SetKeyAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the subject alternative names text as the record reports it.
		/// </summary>
		public String PrimaryExtension() {
			return receiver.GetRecordFile().GetSubjectAltNames();
		}

		public String PrimaryPrefix() {
			return receiver.GetRecordFile().GetSubjectKeyHash();
		}

		public String PrimarySuffix() {
			return receiver.GetRecordFile().GetSubjectText();
		}

		public String PrimaryEncoding() {
			return receiver.GetRecordFile().GetIssuerHash();
		}

		/// <summary>
		/// Reads the key usage name; SetPrimaryVersion writes the same field.
		/// </summary>
		public String PrimaryVersion() {
			return receiver.GetRecordFile().GetKeyUsageName();
		}

		public void SetPrimaryVersion(String value) {
			try {
				receiver.GetRecordFile().SetKeyUsageName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key usage flags as an int; SetPrimaryLength writes them without checking the
		/// bits here.
		/// </summary>
		public int PrimaryLength() {
			return receiver.GetRecordFile().GetKeyUsageFlags();
		}

		public void SetPrimaryLength(int value) {
			try {
				receiver.GetRecordFile().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the signature algorithm text; no setter for it exists in this class.
		/// </summary>
		public String PrimaryCode() {
			return receiver.GetRecordFile().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The code read from receiver.UpdateDelayClock() is interpreted by ArchiveCompressionName
		/// through CompressionNone and CompressionZlib.
		/// </summary>
		public int ArchiveCompressionMode() {
			return receiver.UpdateDelayClock();
		}

		/// <summary>
		/// For example, 0 gives "NONE" and 1 gives "ZLIB"; 2 reaches the default branch and ends up
		/// as CryptoException. No setter for this code exists here.
		/// </summary>
		public String ArchiveCompressionName() {
			try {
				int mode = ArchiveCompressionMode();
				switch (mode) {
					case 0:
					{
						return "NONE";
					}
					case 1:
					{
						return "ZLIB";
					}
					default: {
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every Archive* accessor calls receiver.OpenRecordFile() on each use and reads or writes
		/// one field of what it returns.
		/// </summary>
		public byte[] ArchiveBytes() {
			return receiver.OpenRecordFile().GetData();
		}

		/// <summary>
		/// The cloned array is stored with SetData; null stays null.
		/// </summary>
		public void SetArchiveBytes(byte[] data) {
			try {
				receiver.OpenRecordFile().SetData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetArchiveBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.OpenRecordFile().SetData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Converts with StringHelper.GetBytes and not with the receiver's encoding name.
		/// </summary>
		public void SetArchiveText(String value) {
			try {
				receiver.OpenRecordFile().SetData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String ArchiveName() {
			return receiver.OpenRecordFile().GetContentType();
		}

		public void SetArchiveNameValue(String value) {
			try {
				receiver.OpenRecordFile().SetContentType(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetFilePath, while SetArchiveLabel writes through SetFileName.
		/// </summary>
		public String ArchiveLabel() {
			return receiver.OpenRecordFile().GetFilePath();
		}

		public void SetArchiveLabel(String value) {
			try {
				receiver.OpenRecordFile().SetFileName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The result of GetInputStream is cast to Stream; a non-Stream object throws
		/// InvalidCastException here.
		/// </summary>
		public Stream ArchiveStream() {
			return (Stream)receiver.OpenRecordFile().GetInputStream();
		}

		/// <summary>
		/// Only null or a ByteStream2 gets past the cast; other Stream types throw
		/// InvalidCastException, which is not rewrapped.
		/// </summary>
		public void SetArchiveStream(Stream stream) {
			try {
				receiver.OpenRecordFile().SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String ArchiveComment() {
			return receiver.OpenRecordFile().GetName();
		}

		public void SetArchiveComment(String value) {
			try {
				receiver.OpenRecordFile().SetName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetOutputStream and casts it to Stream, in the same way ArchiveStream reads the
		/// input side.
		/// </summary>
		public Stream ArchiveReader() {
			return (Stream)receiver.OpenRecordFile().GetOutputStream();
		}

		/// <summary>
		/// Same ByteStream2 cast rule as SetArchiveStream, applied to the output stream.
		/// </summary>
		public void SetArchiveReader(Stream stream) {
			try {
				receiver.OpenRecordFile().SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes null to receiver.SetFirewall; the Proxy* members below read their values through
		/// receiver.GetFirewall().
		/// </summary>
		public void ClearArchive() {
			try {
				receiver.SetFirewall((FirewallSettings) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Installs a FirewallSettings object built with its defaults; Proxy* setters then change
		/// its fields one by one.
		/// </summary>
		public void CreateArchive() {
			try {
				receiver.SetFirewall(new FirewallSettings());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the auto-detect flag of the receiver's firewall settings.
		/// </summary>
		public bool ProxyEnabled() {
			return receiver.GetFirewall().IsAutoDetect();
		}

		public void SetProxyEnabled(bool value) {
			try {
				receiver.GetFirewall().SetAutoDetect(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw firewall type code, which ProxyKindName maps to a name.
		/// </summary>
		public int ProxyKindCode() {
			return receiver.GetFirewall().GetFirewallType();
		}

		/// <summary>
		/// Five codes have names: 0 "NONE", 1 "TUNNEL", 2 "SOCKS4", 3 "SOCKS5" and 10 "SOCKS4A";
		/// codes 4 to 9, for example, reach the default branch and end as CryptoException.
		/// </summary>
		public String ProxyKindName() {
			try {
				int kind = this.ProxyKindCode();
				switch (kind) {
					case 0:
					{
						return "NONE";
					}
					case 1:
					{
						return "TUNNEL";
					}
					case 2:
					{
						return "SOCKS4";
					}
					case 3:
					{
						return "SOCKS5";
					}
					case 10:
					{
						return "SOCKS4A";
					}
					default: {
						throw new PgpException("The Enum value \'" + kind.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the int through SetFirewallType with no check against the five named codes.
		/// </summary>
		public void SetProxyKindCode(int kind) {
			try {
				receiver.GetFirewall().SetFirewallType(kind);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive through ToUpper, so "socks4a" sets 10; null and unknown names throw
		/// PgpException, which is rethrown as CryptoException.
		/// </summary>
		public void SetProxyKindName(String value) {
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
					case "NONE":
					{
						SetProxyKindCode(0);
						break;
					}
					case "TUNNEL":
					{
						SetProxyKindCode(1);
						break;
					}
					case "SOCKS4":
					{
						SetProxyKindCode(2);
						break;
					}
					case "SOCKS5":
					{
						SetProxyKindCode(3);
						break;
					}
					case "SOCKS4A":
					{
						// The only name whose code does not follow the 0 to 3 run.
						SetProxyKindCode(10);
						break;
					}
					default: {
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String ProxyHost() {
			return receiver.GetFirewall().GetHost();
		}

		public void SetProxyHost(String value) {
			try {
				receiver.GetFirewall().SetHost(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String ProxyUser() {
			return receiver.GetFirewall().GetPassword();
		}

		public void SetProxyUser(String value) {
			try {
				receiver.GetFirewall().SetPassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the proxy port as an int; SetProxyPort passes values through without range
		/// checks here.
		/// </summary>
		public int ProxyPort() {
			return receiver.GetFirewall().GetPort();
		}

		public void SetProxyPort(int value) {
			try {
				receiver.GetFirewall().SetPort(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String ProxyPassword() {
			return receiver.GetFirewall().GetUser();
		}

		public void SetProxyPassword(String value) {
			try {
				receiver.GetFirewall().SetUser(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Default* members read and write receiver settings directly, such as this incoming
		/// directory that the constructor set to an empty string.
		/// </summary>
		public String DefaultText() {
			return receiver.GetIncomingDirectory();
		}

		public void SetDefaultText(String value) {
			try {
				receiver.SetIncomingDirectory(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns receiver.GetTarget(); SetDefaultIdentifier writes it through SetTarget.
		/// </summary>
		public String DefaultIdentifier() {
			return receiver.GetTarget();
		}

		public void SetDefaultIdentifier(String value) {
			try {
				receiver.SetTarget(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String DefaultTitle() {
			return receiver.GetLogDirectory();
		}

		public void SetDefaultTitle(String value) {
			try {
				receiver.SetLogDirectory(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns receiver.GetLogPath(); no setter pairs with it here, since ClearDefaultSecret
		/// and CreateDefaultSecret replace the receipt instead.
		/// </summary>
		public String DefaultSecret() {
			return receiver.GetLogPath();
		}

		/// <summary>
		/// Passes null to receiver.SetReceipt; the receipt getters below call receiver.GetReceipt()
		/// each time.
		/// </summary>
		public void ClearDefaultSecret() {
			try {
				receiver.SetReceipt((DispositionReceipt) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateDefaultSecret() {
			try {
				receiver.SetReceipt(new DispositionReceipt());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The text goes to the DispositionReceipt constructor as is, and the byte array is cloned
		/// first.
		/// </summary>
		public void CreateDefaultSecretPair(String text, byte[] data) {
			try {
				receiver.SetReceipt(new DispositionReceipt(text, (byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the receipt's GetData bytes; the three setters below write the same field.
		/// </summary>
		public byte[] DefaultBytes() {
			return receiver.GetReceipt().GetData();
		}

		public void SetDefaultBytes(byte[] data) {
			try {
				receiver.GetReceipt().SetData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Stores the result of StringHelper.CopyRange over data, offset and length as receipt
		/// data.
		/// </summary>
		public void SetDefaultBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.GetReceipt().SetData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetDefaultSecretText(String value) {
			try {
				receiver.GetReceipt().SetData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the receipt's header count; DefaultMode and SetDefaultMode read and write a
		/// header index on the same receipt.
		/// </summary>
		public int DefaultFlags() {
			return receiver.GetReceipt().GetHeaderCount();
		}

		/// <summary>
		/// Returns GetCurrentHeaderName, which DefaultExtra pairs with GetCurrentHeaderValue.
		/// </summary>
		public String DefaultName() {
			return receiver.GetReceipt().GetCurrentHeaderName();
		}

		public int DefaultMode() {
			return receiver.GetReceipt().GetHeaderIndex();
		}

		/// <summary>
		/// Sets the receipt's header index; the receipt decides which values are accepted and
		/// reports refusal with PgpException.
		/// </summary>
		public void SetDefaultMode(int value) {
			try {
				receiver.GetReceipt().SetHeaderIndex(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the receipt's content string; SetDefaultPath writes the same field.
		/// </summary>
		public String DefaultPath() {
			return receiver.GetReceipt().GetContent();
		}

		public void SetDefaultPath(String value) {
			try {
				receiver.GetReceipt().SetContent(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String DefaultExtra() {
			return receiver.GetReceipt().GetCurrentHeaderValue();
		}

		/// <summary>
		/// Each of these four getters reads one receipt field straight through with no wrapping.
		/// </summary>
		public String DefaultPrefix() {
			return receiver.GetReceipt().GetDispositionNotification();
		}

		public String DefaultSuffix() {
			return receiver.GetReceipt().GetTextPart();
		}

		public String DefaultEncoding() {
			return receiver.GetReceipt().GetReceivedMic();
		}

		public String DefaultVersion() {
			return receiver.GetReceipt().GetProtocolName();
		}

		/// <summary>
		/// Returns the receiver's GetDispositionNotificationTo value; like the next two getters it
		/// reads the receiver, not the receipt.
		/// </summary>
		public String DefaultLabel() {
			return receiver.GetDispositionNotificationTo();
		}

		public String DefaultComment() {
			return receiver.GetMessageId();
		}

		public String DefaultSource() {
			return receiver.GetReceiptDeliveryOption();
		}

		/// <summary>
		/// Returns the receiver's request bytes as GetRequestBytes gives them.
		/// </summary>
		public byte[] DefaultRaw() {
			return receiver.GetRequestBytes();
		}

		/// <summary>
		/// Passes the caller's array as given, without the Clone the other byte setters in this
		/// class apply.
		/// </summary>
		public void SetDefaultRaw(byte[] data) {
			try {
				receiver.SetRequestBytes(data);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetDefaultRawRange(byte[] data, int offset, int length) {
			try {
				receiver.SetRequestBytes(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Unlike the other text setters, this one encodes with TextEncoder and the receiver's
		/// current encoding name rather than StringHelper.GetBytes.
		/// </summary>
		public void SetDefaultRawText(String value) {
			try {
				receiver.SetRequestBytes(TextEncoder.GetBytes(value, receiver.GetEncodingName()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Removes one request header; later entries shift down one index.
		/// </summary>
		public void RemoveDefaultEntry(int index) {
			receiver.GetRequestHeaders().RemoveAt(index);
		}

		public void ClearDefaultEntries() {
			receiver.GetRequestHeaders().Clear();
		}

		/// <summary>
		/// Appends an empty TextAccumulator, whose index is DefaultEntryCount() minus one right
		/// after the call.
		/// </summary>
		public void AddDefaultEntry() {
			receiver.GetRequestHeaders().Add((object)new TextAccumulator());
		}

		/// <summary>
		/// Appends one header entry built from the prefix and content in a single step.
		/// </summary>
		public void AddDefaultEntryPair(String prefix, String content) {
			receiver.GetRequestHeaders().Add((object)new TextAccumulator(prefix, content));
		}

		public int DefaultEntryCount() {
			return receiver.GetRequestHeaders().Count;
		}

		/// <summary>
		/// Casts the request-header element to TextAccumulator; an out-of-range index or an element
		/// of another type throws, and neither exception is rewrapped.
		/// </summary>
		public String GetDefaultEntryName(int index) {
			return ((TextAccumulator)receiver.GetRequestHeaders()[index]).GetPrefix();
		}

		public void SetDefaultEntryName(int index, String value) {
			try {
				((TextAccumulator)receiver.GetRequestHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String GetDefaultEntryValue(int index) {
			return ((TextAccumulator)receiver.GetRequestHeaders()[index]).GetContent();
		}

		/// <summary>
		/// Sets the content of the chosen header entry only; a PgpException becomes
		/// CryptoException.
		/// </summary>
		public void SetDefaultEntryValue(int index, String value) {
			try {
				((TextAccumulator)receiver.GetRequestHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the request header text, which the constructor set to an empty string.
		/// </summary>
		public String DefaultKeyText() {
			return receiver.GetRequestHeaderText();
		}

		public void SetDefaultKeyText(String value) {
			try {
				receiver.SetRequestHeaderText(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the restart directory, another value the constructor set to an empty string.
		/// </summary>
		public String DefaultKeyTitle() {
			return receiver.GetRestartDirectory();
		}

		public void SetDefaultKeyTitle(String value) {
			try {
				receiver.SetRestartDirectory(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The Main* slot is written through receiver.SetRolloverCertificate, and its getters read
		/// receiver.GetDelay(); this passes null to that setter.
		/// </summary>
		public void ClearMainSecret() {
			try {
				receiver.SetRolloverCertificate((CertificateManager2) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecret() {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecretText(String text) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(text));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the bytes before building the CertificateManager2, as CreateCertificateFromBytes
		/// does for the primary slot.
		/// </summary>
		public void CreateMainSecretBytes(byte[] data) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2((byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecretIndexed(int type, String store, String password, String subject) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, store, password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecretFlagged(int type, String store, String password, String subject, String extra) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, store, password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// String store, with the trailing byte array cloned; null stays null.
		/// </summary>
		public void CreateMainSecretMixed(int type, String store, String password, byte[] encoded) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, store, password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecretPair(int type, byte[] storeData, String password, String subject) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateMainSecretTriple(int type, byte[] storeData, String password, String subject, String extra) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both byte arrays are cloned separately before the constructor sees them.
		/// </summary>
		public void CreateMainSecretQuad(int type, byte[] storeData, String password, byte[] encoded) {
			try {
				receiver.SetRolloverCertificate(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Every Main* accessor calls receiver.GetDelay() afresh and touches one field of the
		/// result, mirroring the Primary* group field for field.
		/// </summary>
		public String MainText() {
			return receiver.GetDelay().GetNotAfter();
		}

		public byte[] MainBytes() {
			return receiver.GetDelay().GetPublicBytes();
		}

		/// <summary>
		/// Clones the array and writes it with SetKeyData on the object from GetDelay.
		/// </summary>
		public void SetMainBytes(byte[] data) {
			try {
				receiver.GetDelay().SetKeyData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetMainBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.GetDelay().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes with StringHelper.GetBytes before SetKeyData.
		/// </summary>
		public void SetMainText(String value) {
			try {
				receiver.GetDelay().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String MainIdentifier() {
			return receiver.GetDelay().GetNotBefore();
		}

		public String MainLabel() {
			return receiver.GetDelay().GetExtKeyUsage();
		}

		public void SetMainLabel(String value) {
			try {
				receiver.GetDelay().SetExtKeyUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String MainComment() {
			return receiver.GetDelay().GetMd5Fingerprint();
		}

		public String MainSource() {
			return receiver.GetDelay().GetCommonName();
		}

		public String MainTarget() {
			return receiver.GetDelay().GetPrivateKeyExport();
		}

		public bool MainEnabled() {
			return receiver.GetDelay().HasPrivateKey();
		}

		public String MainHint() {
			return receiver.GetDelay().GetPrivateKeyInfo();
		}

		public String MainTitle() {
			return receiver.GetDelay().GetPrivateKeyExportXml();
		}

		public String MainNote() {
			return receiver.GetDelay().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Goes through SetStorePasswordIfOpen, so the write depends on the object's own state,
		/// while SetMainContent writes unconditionally.
		/// </summary>
		public void SetMainNote(String value) {
			try {
				receiver.GetDelay().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int MainFlags() {
			return receiver.GetDelay().GetVersion();
		}

		public String MainPath() {
			return receiver.GetDelay().GetSerialNumber();
		}

		public String MainExtra() {
			return receiver.GetDelay().GetSignature();
		}

		public byte[] MainRaw() {
			return receiver.GetDelay().GetCertData();
		}

		/// <summary>
		/// Clones the array before SetCertData; MainRaw reads the same field back.
		/// </summary>
		public void SetMainRaw(byte[] data) {
			try {
				receiver.GetDelay().SetCertData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetMainRawRange(byte[] data, int offset, int length) {
			try {
				receiver.GetDelay().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetMainRawText(String value) {
			try {
				receiver.GetDelay().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String MainContent() {
			return receiver.GetDelay().GetStorePassword();
		}

		public void SetMainContent(String value) {
			try {
				receiver.GetDelay().SetStorePassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store-type code of the GetDelay object, which MainKindName maps to a name.
		/// </summary>
		public int MainMode() {
			return receiver.GetDelay().GetStoreType();
		}

		/// <summary>
		/// Same 24-name table as PrimaryKindName, for example 5 gives "JKSBLOB" and 99 gives
		/// "AUTO"; MainMode runs inside the try, so its PgpException is rewrapped here.
		/// </summary>
		public String MainKindName() {
			try {
				int mode = MainMode();
				switch (mode) {
					case 0:
					{
						return "USER";
					}
					case 1:
					{
						return "MACHINE";
					}
					case 2:
					{
						return "PFXFILE";
					}
					case 3:
					{
						return "PFXBLOB";
					}
					case 4:
					{
						return "JKSFILE";
					}
					case 5:
					{
						return "JKSBLOB";
					}
					case 6:
					{
						return "PEMKEY_FILE";
					}
					case 7:
					{
						return "PEMKEY_BLOB";
					}
					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}
					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}
					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11:
					{
						return "P7BFILE";
					}
					case 12:
					{
						return "P7BBLOB";
					}
					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14:
					{
						return "PPKFILE";
					}
					case 15:
					{
						return "PPKBLOB";
					}
					case 16:
					{
						return "XMLFILE";
					}
					case 17:
					{
						return "XMLBLOB";
					}
					case 18:
					{
						return "JWKFILE";
					}
					case 19:
					{
						return "JWKBLOB";
					}
					case 20:
					{
						return "SECURITY_KEY";
					}
					case 21:
					{
						return "BCFKSFILE";
					}
					case 22:
					{
						return "BCFKSBLOB";
					}
					case 99:
					{
						return "AUTO";
					}
					default: {
						// A code with no case, such as 30, throws "The Enum value '30' is
						// invalid.", which the catch rethrows as CryptoException.
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetMainMode(int mode) {
			try {
				receiver.GetDelay().SetStoreType(mode);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse of MainKindName; for example "jwkfile" becomes 18 and is
		/// written through SetMainMode.
		/// </summary>
		public void SetMainKindName(String value) {
			try {
				// A null name fails here, before ToUpper could dereference it, and ends up as
				// CryptoException.
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
					case "USER":
					{
						SetMainMode(0);
						break;
					}
					case "MACHINE":
					{
						SetMainMode(1);
						break;
					}
					case "PFXFILE":
					{
						SetMainMode(2);
						break;
					}
					case "PFXBLOB":
					{
						SetMainMode(3);
						break;
					}
					case "JKSFILE":
					{
						SetMainMode(4);
						break;
					}
					case "JKSBLOB":
					{
						SetMainMode(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						SetMainMode(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						SetMainMode(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						SetMainMode(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						SetMainMode(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						SetMainMode(10);
						break;
					}
					case "P7BFILE":
					{
						SetMainMode(11);
						break;
					}
					case "P7BBLOB":
					{
						SetMainMode(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						SetMainMode(13);
						break;
					}
					case "PPKFILE":
					{
						SetMainMode(14);
						break;
					}
					case "PPKBLOB":
					{
						SetMainMode(15);
						break;
					}
					case "XMLFILE":
					{
						SetMainMode(16);
						break;
					}
					case "XMLBLOB":
					{
						SetMainMode(17);
						break;
					}
					case "JWKFILE":
					{
						SetMainMode(18);
						break;
					}
					case "JWKBLOB":
					{
						SetMainMode(19);
						break;
					}
					case "SECURITY_KEY":
					{
						SetMainMode(20);
						break;
					}
					case "BCFKSFILE":
					{
						SetMainMode(21);
						break;
					}
					case "BCFKSBLOB":
					{
						SetMainMode(22);
						break;
					}
					case "AUTO":
					{
						SetMainMode(99);
						break;
					}
					default: {
						// An unknown name keeps its original casing in the message before being
						// rethrown as CryptoException.
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads GetSubjectNameText, while SetMainKind writes SetKeyAlias, a different field.
		/// </summary>
		public String MainKind() {
			return receiver.GetDelay().GetSubjectNameText();
		}

		public void SetMainKind(String value) {
			try {
				receiver.GetDelay().SetKeyAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String MainExtension() {
			return receiver.GetDelay().GetSubjectAltNames();
		}

		public String MainPrefix() {
			return receiver.GetDelay().GetSubjectKeyHash();
		}

		public String MainSuffix() {
			return receiver.GetDelay().GetSubjectText();
		}

		public String MainEncoding() {
			return receiver.GetDelay().GetIssuerHash();
		}

		public String MainVersion() {
			return receiver.GetDelay().GetKeyUsageName();
		}

		public void SetMainVersion(String value) {
			try {
				receiver.GetDelay().SetKeyUsageName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the key usage flags of the GetDelay object; SetMainLength writes them unchecked.
		/// </summary>
		public int MainLength() {
			return receiver.GetDelay().GetKeyUsageFlags();
		}

		public void SetMainLength(int value) {
			try {
				receiver.GetDelay().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String MainCode() {
			return receiver.GetDelay().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns receiver.GetProcessingErrorFlags() as an int and is not related to the
		/// signer-certificate accessors that follow.
		/// </summary>
		public int SecondaryMode() {
			return receiver.GetProcessingErrorFlags();
		}

		/// <summary>
		/// The Secondary* slot is written through SetSignerCert and read through GetSignerCert;
		/// this passes null to the setter.
		/// </summary>
		public void ClearSecondary() {
			try {
				receiver.SetSignerCert((CertificateManager2) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondary() {
			try {
				receiver.SetSignerCert(new CertificateManager2());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryText(String text) {
			try {
				receiver.SetSignerCert(new CertificateManager2(text));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the bytes so the new manager does not share the caller's array.
		/// </summary>
		public void CreateSecondaryBytes(byte[] data) {
			try {
				receiver.SetSignerCert(new CertificateManager2((byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryIndexed(int type, String store, String password, String subject) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, store, password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryFlagged(int type, String store, String password, String subject, String extra) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, store, password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryMixed(int type, String store, String password, byte[] encoded) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, store, password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Byte-array store, cloned, with the subject left as a string.
		/// </summary>
		public void CreateSecondaryPair(int type, byte[] storeData, String password, String subject) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryTriple(int type, byte[] storeData, String password, String subject, String extra) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateSecondaryQuad(int type, byte[] storeData, String password, byte[] encoded) {
			try {
				receiver.SetSignerCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each Secondary* getter calls receiver.GetSignerCert() and reads one field, with no
		/// wrapping of exceptions.
		/// </summary>
		public String SecondaryText() {
			return receiver.GetSignerCert().GetNotAfter();
		}

		public byte[] SecondaryBytes() {
			return receiver.GetSignerCert().GetPublicBytes();
		}

		/// <summary>
		/// Clones the array and stores it with SetKeyData on the signer certificate.
		/// </summary>
		public void SetSecondaryBytes(byte[] data) {
			try {
				receiver.GetSignerCert().SetKeyData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSecondaryBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.GetSignerCert().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Encodes the text with StringHelper.GetBytes before SetKeyData.
		/// </summary>
		public void SetSecondaryText(String value) {
			try {
				receiver.GetSignerCert().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String SecondaryIdentifier() {
			return receiver.GetSignerCert().GetNotBefore();
		}

		public String SecondaryLabel() {
			return receiver.GetSignerCert().GetExtKeyUsage();
		}

		public void SetSecondaryLabel(String value) {
			try {
				receiver.GetSignerCert().SetExtKeyUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String SecondaryComment() {
			return receiver.GetSignerCert().GetMd5Fingerprint();
		}

		public String SecondarySource() {
			return receiver.GetSignerCert().GetCommonName();
		}

		public String SecondaryTarget() {
			return receiver.GetSignerCert().GetPrivateKeyExport();
		}

		public bool SecondaryEnabled() {
			return receiver.GetSignerCert().HasPrivateKey();
		}

		public String SecondaryHint() {
			return receiver.GetSignerCert().GetPrivateKeyInfo();
		}

		public String SecondaryTitle() {
			return receiver.GetSignerCert().GetPrivateKeyExportXml();
		}

		public String SecondaryNote() {
			return receiver.GetSignerCert().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Conditional store-password write through SetStorePasswordIfOpen; SetSecondaryContent is
		/// the unconditional one.
		/// </summary>
		public void SetSecondaryNote(String value) {
			try {
				receiver.GetSignerCert().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int SecondaryFlags() {
			return receiver.GetSignerCert().GetVersion();
		}

		public String SecondaryPath() {
			return receiver.GetSignerCert().GetSerialNumber();
		}

		public String SecondaryExtra() {
			return receiver.GetSignerCert().GetSignature();
		}

		public byte[] SecondaryRaw() {
			return receiver.GetSignerCert().GetCertData();
		}

		/// <summary>
		/// Clones before SetCertData so the signer certificate keeps its own bytes.
		/// </summary>
		public void SetSecondaryRaw(byte[] data) {
			try {
				receiver.GetSignerCert().SetCertData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSecondaryRawRange(byte[] data, int offset, int length) {
			try {
				receiver.GetSignerCert().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetSecondaryRawText(String value) {
			try {
				receiver.GetSignerCert().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String SecondaryContent() {
			return receiver.GetSignerCert().GetStorePassword();
		}

		public void SetSecondaryContent(String value) {
			try {
				receiver.GetSignerCert().SetStorePassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store-type code of the signer certificate, used by SecondaryKindName.
		/// </summary>
		public int SecondaryKindCode() {
			return receiver.GetSignerCert().GetStoreType();
		}

		/// <summary>
		/// Maps 0 to 22 and 99 to the same 24 names as the other slots, for example 7 gives
		/// "PEMKEY_BLOB"; any other code ends as CryptoException.
		/// </summary>
		public String SecondaryKindName() {
			try {
				int mode = this.SecondaryKindCode();
				switch (mode) {
					case 0:
					{
						return "USER";
					}
					case 1:
					{
						return "MACHINE";
					}
					case 2:
					{
						return "PFXFILE";
					}
					case 3:
					{
						return "PFXBLOB";
					}
					case 4:
					{
						return "JKSFILE";
					}
					case 5:
					{
						return "JKSBLOB";
					}
					case 6:
					{
						return "PEMKEY_FILE";
					}
					case 7:
					{
						return "PEMKEY_BLOB";
					}
					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}
					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}
					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11:
					{
						return "P7BFILE";
					}
					case 12:
					{
						return "P7BBLOB";
					}
					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14:
					{
						return "PPKFILE";
					}
					case 15:
					{
						return "PPKBLOB";
					}
					case 16:
					{
						return "XMLFILE";
					}
					case 17:
					{
						return "XMLBLOB";
					}
					case 18:
					{
						return "JWKFILE";
					}
					case 19:
					{
						return "JWKBLOB";
					}
					case 20:
					{
						return "SECURITY_KEY";
					}
					case 21:
					{
						return "BCFKSFILE";
					}
					case 22:
					{
						return "BCFKSBLOB";
					}
					case 99:
					{
						return "AUTO";
					}
					default: {
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Writes the code with no check against the named set, so 50 is passed on as 50.
		/// </summary>
		public void SetSecondaryKindCode(int mode) {
			try {
				receiver.GetSignerCert().SetStoreType(mode);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Upper-cases before matching, so "bcfksblob" selects 22; null and unknown text become
		/// CryptoException.
		/// </summary>
		public void SetSecondaryKindName(String value) {
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
					case "USER":
					{
						SetSecondaryKindCode(0);
						break;
					}
					case "MACHINE":
					{
						SetSecondaryKindCode(1);
						break;
					}
					case "PFXFILE":
					{
						SetSecondaryKindCode(2);
						break;
					}
					case "PFXBLOB":
					{
						SetSecondaryKindCode(3);
						break;
					}
					case "JKSFILE":
					{
						SetSecondaryKindCode(4);
						break;
					}
					case "JKSBLOB":
					{
						SetSecondaryKindCode(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						SetSecondaryKindCode(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						SetSecondaryKindCode(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						SetSecondaryKindCode(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						SetSecondaryKindCode(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						SetSecondaryKindCode(10);
						break;
					}
					case "P7BFILE":
					{
						SetSecondaryKindCode(11);
						break;
					}
					case "P7BBLOB":
					{
						SetSecondaryKindCode(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						SetSecondaryKindCode(13);
						break;
					}
					case "PPKFILE":
					{
						SetSecondaryKindCode(14);
						break;
					}
					case "PPKBLOB":
					{
						SetSecondaryKindCode(15);
						break;
					}
					case "XMLFILE":
					{
						SetSecondaryKindCode(16);
						break;
					}
					case "XMLBLOB":
					{
						SetSecondaryKindCode(17);
						break;
					}
					case "JWKFILE":
					{
						SetSecondaryKindCode(18);
						break;
					}
					case "JWKBLOB":
					{
						SetSecondaryKindCode(19);
						break;
					}
					case "SECURITY_KEY":
					{
						SetSecondaryKindCode(20);
						break;
					}
					case "BCFKSFILE":
					{
						SetSecondaryKindCode(21);
						break;
					}
					case "BCFKSBLOB":
					{
						SetSecondaryKindCode(22);
						break;
					}
					case "AUTO":
					{
						SetSecondaryKindCode(99);
						break;
					}
					default: {
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the subject name text; SetSecondaryKind writes the key alias instead.
		/// </summary>
		public String SecondaryKind() {
			return receiver.GetSignerCert().GetSubjectNameText();
		}

		public void SetSecondaryKind(String value) {
			try {
				receiver.GetSignerCert().SetKeyAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String SecondaryExtension() {
			return receiver.GetSignerCert().GetSubjectAltNames();
		}

		public String SecondaryPrefix() {
			return receiver.GetSignerCert().GetSubjectKeyHash();
		}

		public String SecondarySuffix() {
			return receiver.GetSignerCert().GetSubjectText();
		}

		public String SecondaryEncoding() {
			return receiver.GetSignerCert().GetIssuerHash();
		}

		public String SecondaryVersion() {
			return receiver.GetSignerCert().GetKeyUsageName();
		}

		public void SetSecondaryVersion(String value) {
			try {
				receiver.GetSignerCert().SetKeyUsageName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key usage flags of the signer certificate as an int; SetSecondaryLength writes them
		/// unchecked.
		/// </summary>
		public int SecondaryLength() {
			return receiver.GetSignerCert().GetKeyUsageFlags();
		}

		public void SetSecondaryLength(int value) {
			try {
				receiver.GetSignerCert().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String SecondaryCode() {
			return receiver.GetSignerCert().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The Tertiary* slot uses receiver.SetRolloverCert and receiver.GetRolloverCert, which are
		/// separate receiver members from the SetRolloverCertificate and GetDelay pair that the
		/// Main* slot uses.
		/// </summary>
		public void ClearTertiary() {
			try {
				receiver.SetRolloverCert((CertificateManager2) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiary() {
			try {
				receiver.SetRolloverCert(new CertificateManager2());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryText(String text) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(text));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the bytes before construction, as in the other slots.
		/// </summary>
		public void CreateTertiaryBytes(byte[] data) {
			try {
				receiver.SetRolloverCert(new CertificateManager2((byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryIndexed(int type, String store, String password, String subject) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, store, password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryFlagged(int type, String store, String password, String subject, String extra) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, store, password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryMixed(int type, String store, String password, byte[] encoded) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, store, password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryPair(int type, byte[] storeData, String password, String subject) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateTertiaryTriple(int type, byte[] storeData, String password, String subject, String extra) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both arrays are cloned independently, each keeping null as null.
		/// </summary>
		public void CreateTertiaryQuad(int type, byte[] storeData, String password, byte[] encoded) {
			try {
				receiver.SetRolloverCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each Tertiary* getter calls receiver.GetRolloverCert() on every use, so replacing the
		/// slot through a Create/Clear method changes what later calls see.
		/// </summary>
		public String TertiaryText() {
			return receiver.GetRolloverCert().GetNotAfter();
		}

		public byte[] TertiaryBytes() {
			return receiver.GetRolloverCert().GetPublicBytes();
		}

		/// <summary>
		/// Clones and stores through SetKeyData on the rollover certificate.
		/// </summary>
		public void SetTertiaryBytes(byte[] data) {
			try {
				receiver.GetRolloverCert().SetKeyData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTertiaryBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.GetRolloverCert().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTertiaryText(String value) {
			try {
				receiver.GetRolloverCert().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String TertiaryIdentifier() {
			return receiver.GetRolloverCert().GetNotBefore();
		}

		public String TertiaryLabel() {
			return receiver.GetRolloverCert().GetExtKeyUsage();
		}

		public void SetTertiaryLabel(String value) {
			try {
				receiver.GetRolloverCert().SetExtKeyUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String TertiaryComment() {
			return receiver.GetRolloverCert().GetMd5Fingerprint();
		}

		public String TertiarySource() {
			return receiver.GetRolloverCert().GetCommonName();
		}

		public String TertiaryTarget() {
			return receiver.GetRolloverCert().GetPrivateKeyExport();
		}

		public bool TertiaryEnabled() {
			return receiver.GetRolloverCert().HasPrivateKey();
		}

		public String TertiaryHint() {
			return receiver.GetRolloverCert().GetPrivateKeyInfo();
		}

		public String TertiaryTitle() {
			return receiver.GetRolloverCert().GetPrivateKeyExportXml();
		}

		public String TertiaryNote() {
			return receiver.GetRolloverCert().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Store-password write that depends on the certificate's open state, through
		/// SetStorePasswordIfOpen.
		/// </summary>
		public void SetTertiaryNote(String value) {
			try {
				receiver.GetRolloverCert().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int TertiaryFlags() {
			return receiver.GetRolloverCert().GetVersion();
		}

		public String TertiaryPath() {
			return receiver.GetRolloverCert().GetSerialNumber();
		}

		public String TertiaryExtra() {
			return receiver.GetRolloverCert().GetSignature();
		}

		public byte[] TertiaryRaw() {
			return receiver.GetRolloverCert().GetCertData();
		}

		/// <summary>
		/// Clones the array before SetCertData.
		/// </summary>
		public void SetTertiaryRaw(byte[] data) {
			try {
				receiver.GetRolloverCert().SetCertData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTertiaryRawRange(byte[] data, int offset, int length) {
			try {
				receiver.GetRolloverCert().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTertiaryRawText(String value) {
			try {
				receiver.GetRolloverCert().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String TertiaryContent() {
			return receiver.GetRolloverCert().GetStorePassword();
		}

		public void SetTertiaryContent(String value) {
			try {
				receiver.GetRolloverCert().SetStorePassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store-type code that TertiaryKindName maps to a name.
		/// </summary>
		public int TertiaryMode() {
			return receiver.GetRolloverCert().GetStoreType();
		}

		/// <summary>
		/// Same table once more, for example 14 gives "PPKFILE" and 21 gives "BCFKSFILE"; codes
		/// between 23 and 98 are invalid.
		/// </summary>
		public String TertiaryKindName() {
			try {
				int mode = TertiaryMode();
				switch (mode) {
					case 0:
					{
						return "USER";
					}
					case 1:
					{
						return "MACHINE";
					}
					case 2:
					{
						return "PFXFILE";
					}
					case 3:
					{
						return "PFXBLOB";
					}
					case 4:
					{
						return "JKSFILE";
					}
					case 5:
					{
						return "JKSBLOB";
					}
					case 6:
					{
						return "PEMKEY_FILE";
					}
					case 7:
					{
						return "PEMKEY_BLOB";
					}
					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}
					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}
					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11:
					{
						return "P7BFILE";
					}
					case 12:
					{
						return "P7BBLOB";
					}
					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14:
					{
						return "PPKFILE";
					}
					case 15:
					{
						return "PPKBLOB";
					}
					case 16:
					{
						return "XMLFILE";
					}
					case 17:
					{
						return "XMLBLOB";
					}
					case 18:
					{
						return "JWKFILE";
					}
					case 19:
					{
						return "JWKBLOB";
					}
					case 20:
					{
						return "SECURITY_KEY";
					}
					case 21:
					{
						return "BCFKSFILE";
					}
					case 22:
					{
						return "BCFKSBLOB";
					}
					case 99:
					{
						return "AUTO";
					}
					default: {
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetTertiaryMode(int mode) {
			try {
				receiver.GetRolloverCert().SetStoreType(mode);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Inverse mapping, case-insensitive through ToUpper; for example "xmlblob" sets 17 via
		/// SetTertiaryMode.
		/// </summary>
		public void SetTertiaryKindName(String value) {
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
					case "USER":
					{
						SetTertiaryMode(0);
						break;
					}
					case "MACHINE":
					{
						SetTertiaryMode(1);
						break;
					}
					case "PFXFILE":
					{
						SetTertiaryMode(2);
						break;
					}
					case "PFXBLOB":
					{
						SetTertiaryMode(3);
						break;
					}
					case "JKSFILE":
					{
						SetTertiaryMode(4);
						break;
					}
					case "JKSBLOB":
					{
						SetTertiaryMode(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						SetTertiaryMode(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						SetTertiaryMode(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						SetTertiaryMode(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						SetTertiaryMode(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						SetTertiaryMode(10);
						break;
					}
					case "P7BFILE":
					{
						SetTertiaryMode(11);
						break;
					}
					case "P7BBLOB":
					{
						SetTertiaryMode(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						SetTertiaryMode(13);
						break;
					}
					case "PPKFILE":
					{
						SetTertiaryMode(14);
						break;
					}
					case "PPKBLOB":
					{
						SetTertiaryMode(15);
						break;
					}
					case "XMLFILE":
					{
						SetTertiaryMode(16);
						break;
					}
					case "XMLBLOB":
					{
						SetTertiaryMode(17);
						break;
					}
					case "JWKFILE":
					{
						SetTertiaryMode(18);
						break;
					}
					case "JWKBLOB":
					{
						SetTertiaryMode(19);
						break;
					}
					case "SECURITY_KEY":
					{
						SetTertiaryMode(20);
						break;
					}
					case "BCFKSFILE":
					{
						SetTertiaryMode(21);
						break;
					}
					case "BCFKSBLOB":
					{
						SetTertiaryMode(22);
						break;
					}
					case "AUTO":
					{
						SetTertiaryMode(99);
						break;
					}
					default: {
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the subject name text; SetTertiaryKind writes the key alias.
		/// </summary>
		public String TertiaryKind() {
			return receiver.GetRolloverCert().GetSubjectNameText();
		}

		public void SetTertiaryKind(String value) {
			try {
				receiver.GetRolloverCert().SetKeyAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String TertiaryExtension() {
			return receiver.GetRolloverCert().GetSubjectAltNames();
		}

		public String TertiaryPrefix() {
			return receiver.GetRolloverCert().GetSubjectKeyHash();
		}

		public String TertiarySuffix() {
			return receiver.GetRolloverCert().GetSubjectText();
		}

		public String TertiaryEncoding() {
			return receiver.GetRolloverCert().GetIssuerHash();
		}

		public String TertiaryVersion() {
			return receiver.GetRolloverCert().GetKeyUsageName();
		}

		public void SetTertiaryVersion(String value) {
			try {
				receiver.GetRolloverCert().SetKeyUsageName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int TertiaryLength() {
			return receiver.GetRolloverCert().GetKeyUsageFlags();
		}

		public void SetTertiaryLength(int value) {
			try {
				receiver.GetRolloverCert().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String TertiaryCode() {
			return receiver.GetRolloverCert().GetSignatureAlgorithm();
		}

		/// <summary>
		/// The Quaternary* slot is written with SetSslCert, while its getters read
		/// receiver.StartTimeoutClock(); this passes null to SetSslCert.
		/// </summary>
		public void ClearQuaternary() {
			try {
				receiver.SetSslCert((CertificateManager2) null);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternary() {
			try {
				receiver.SetSslCert(new CertificateManager2());
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryText(String text) {
			try {
				receiver.SetSslCert(new CertificateManager2(text));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Clones the bytes before building the manager.
		/// </summary>
		public void CreateQuaternaryBytes(byte[] data) {
			try {
				receiver.SetSslCert(new CertificateManager2((byte[])((data == null) ? null : data.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryIndexed(int type, String store, String password, String subject) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, store, password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryFlagged(int type, String store, String password, String subject, String extra) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, store, password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryMixed(int type, String store, String password, byte[] encoded) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, store, password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryPair(int type, byte[] storeData, String password, String subject) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void CreateQuaternaryTriple(int type, byte[] storeData, String password, String subject, String extra) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, subject, extra));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Both arrays cloned before the four-argument constructor.
		/// </summary>
		public void CreateQuaternaryQuad(int type, byte[] storeData, String password, byte[] encoded) {
			try {
				receiver.SetSslCert(new CertificateManager2(type, (byte[])((storeData == null) ? null : storeData.Clone()), password, (byte[])((encoded == null) ? null : encoded.Clone())));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each Quaternary* accessor calls receiver.StartTimeoutClock() on every use and works on
		/// the object it returns.
		/// </summary>
		public String QuaternaryText() {
			return receiver.StartTimeoutClock().GetNotAfter();
		}

		public byte[] QuaternaryBytes() {
			return receiver.StartTimeoutClock().GetPublicBytes();
		}

		/// <summary>
		/// Clones the array and writes it with SetKeyData on that object.
		/// </summary>
		public void SetQuaternaryBytes(byte[] data) {
			try {
				receiver.StartTimeoutClock().SetKeyData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetQuaternaryBytesRange(byte[] data, int offset, int length) {
			try {
				receiver.StartTimeoutClock().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetQuaternaryText(String value) {
			try {
				receiver.StartTimeoutClock().SetKeyData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String QuaternaryIdentifier() {
			return receiver.StartTimeoutClock().GetNotBefore();
		}

		public String QuaternaryLabel() {
			return receiver.StartTimeoutClock().GetExtKeyUsage();
		}

		public void SetQuaternaryLabel(String value) {
			try {
				receiver.StartTimeoutClock().SetExtKeyUsage(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String QuaternaryComment() {
			return receiver.StartTimeoutClock().GetMd5Fingerprint();
		}

		public String QuaternarySource() {
			return receiver.StartTimeoutClock().GetCommonName();
		}

		public String QuaternaryTarget() {
			return receiver.StartTimeoutClock().GetPrivateKeyExport();
		}

		public bool QuaternaryEnabled() {
			return receiver.StartTimeoutClock().HasPrivateKey();
		}

		public String QuaternaryHint() {
			return receiver.StartTimeoutClock().GetPrivateKeyInfo();
		}

		public String QuaternaryTitle() {
			return receiver.StartTimeoutClock().GetPrivateKeyExportXml();
		}

		public String QuaternaryNote() {
			return receiver.StartTimeoutClock().GetKeyAlgorithmName();
		}

		/// <summary>
		/// Conditional write through SetStorePasswordIfOpen; SetQuaternaryContent writes the store
		/// password without that condition.
		/// </summary>
		public void SetQuaternaryNote(String value) {
			try {
				receiver.StartTimeoutClock().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public int QuaternaryFlags() {
			return receiver.StartTimeoutClock().GetVersion();
		}

		public String QuaternaryPath() {
			return receiver.StartTimeoutClock().GetSerialNumber();
		}

		public String QuaternaryExtra() {
			return receiver.StartTimeoutClock().GetSignature();
		}

		public byte[] QuaternaryRaw() {
			return receiver.StartTimeoutClock().GetCertData();
		}

		/// <summary>
		/// Clones before SetCertData, so the stored data is independent of the caller's array.
		/// </summary>
		public void SetQuaternaryRaw(byte[] data) {
			try {
				receiver.StartTimeoutClock().SetCertData((byte[])((data == null) ? null : data.Clone()));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetQuaternaryRawRange(byte[] data, int offset, int length) {
			try {
				receiver.StartTimeoutClock().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetQuaternaryRawText(String value) {
			try {
				receiver.StartTimeoutClock().SetCertData(StringHelper.GetBytes(value));
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String QuaternaryContent() {
			return receiver.StartTimeoutClock().GetStorePassword();
		}

		public void SetQuaternaryContent(String value) {
			try {
				receiver.StartTimeoutClock().SetStorePassword(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw store-type code read through StartTimeoutClock, mapped by QuaternaryKindName.
		/// </summary>
		public int QuaternaryMode() {
			return receiver.StartTimeoutClock().GetStoreType();
		}

		/// <summary>
		/// Same 24-name table, for example 20 gives "SECURITY_KEY"; an unlisted code ends as
		/// CryptoException.
		/// </summary>
		public String QuaternaryKindName() {
			try {
				int mode = this.QuaternaryMode();
				switch (mode) {
					case 0:
					{
						return "USER";
					}
					case 1:
					{
						return "MACHINE";
					}
					case 2:
					{
						return "PFXFILE";
					}
					case 3:
					{
						return "PFXBLOB";
					}
					case 4:
					{
						return "JKSFILE";
					}
					case 5:
					{
						return "JKSBLOB";
					}
					case 6:
					{
						return "PEMKEY_FILE";
					}
					case 7:
					{
						return "PEMKEY_BLOB";
					}
					case 8:
					{
						return "PUBLIC_KEY_FILE";
					}
					case 9:
					{
						return "PUBLIC_KEY_BLOB";
					}
					case 10:
					{
						return "SSHPUBLIC_KEY_BLOB";
					}
					case 11:
					{
						return "P7BFILE";
					}
					case 12:
					{
						return "P7BBLOB";
					}
					case 13:
					{
						return "SSHPUBLIC_KEY_FILE";
					}
					case 14:
					{
						return "PPKFILE";
					}
					case 15:
					{
						return "PPKBLOB";
					}
					case 16:
					{
						return "XMLFILE";
					}
					case 17:
					{
						return "XMLBLOB";
					}
					case 18:
					{
						return "JWKFILE";
					}
					case 19:
					{
						return "JWKBLOB";
					}
					case 20:
					{
						return "SECURITY_KEY";
					}
					case 21:
					{
						return "BCFKSFILE";
					}
					case 22:
					{
						return "BCFKSBLOB";
					}
					case 99:
					{
						return "AUTO";
					}
					default: {
						throw new PgpException("The Enum value \'" + mode.ToString() + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void SetQuaternaryMode(int mode) {
			try {
				receiver.StartTimeoutClock().SetStoreType(mode);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Case-insensitive inverse; for example "Machine" upper-cases to "MACHINE" and sets 1
		/// through SetQuaternaryMode.
		/// </summary>
		public void SetQuaternaryKindName(String value) {
			try {
				if (value == null) {
					throw new PgpException("The Enum string value can\'t be null.");
				}
				switch (value.ToUpper()) {
					case "USER":
					{
						SetQuaternaryMode(0);
						break;
					}
					case "MACHINE":
					{
						SetQuaternaryMode(1);
						break;
					}
					case "PFXFILE":
					{
						SetQuaternaryMode(2);
						break;
					}
					case "PFXBLOB":
					{
						SetQuaternaryMode(3);
						break;
					}
					case "JKSFILE":
					{
						SetQuaternaryMode(4);
						break;
					}
					case "JKSBLOB":
					{
						SetQuaternaryMode(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						SetQuaternaryMode(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						SetQuaternaryMode(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						SetQuaternaryMode(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						SetQuaternaryMode(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						SetQuaternaryMode(10);
						break;
					}
					case "P7BFILE":
					{
						SetQuaternaryMode(11);
						break;
					}
					case "P7BBLOB":
					{
						SetQuaternaryMode(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						SetQuaternaryMode(13);
						break;
					}
					case "PPKFILE":
					{
						SetQuaternaryMode(14);
						break;
					}
					case "PPKBLOB":
					{
						SetQuaternaryMode(15);
						break;
					}
					case "XMLFILE":
					{
						SetQuaternaryMode(16);
						break;
					}
					case "XMLBLOB":
					{
						SetQuaternaryMode(17);
						break;
					}
					case "JWKFILE":
					{
						SetQuaternaryMode(18);
						break;
					}
					case "JWKBLOB":
					{
						SetQuaternaryMode(19);
						break;
					}
					case "SECURITY_KEY":
					{
						SetQuaternaryMode(20);
						break;
					}
					case "BCFKSFILE":
					{
						SetQuaternaryMode(21);
						break;
					}
					case "BCFKSBLOB":
					{
						SetQuaternaryMode(22);
						break;
					}
					case "AUTO":
					{
						SetQuaternaryMode(99);
						break;
					}
					default: {
						throw new PgpException("The Enum string value \'" + value + "\' is invalid.");
					}
				}
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the subject name text, while SetQuaternaryKind writes the key alias.
		/// </summary>
		public String QuaternaryKind() {
			return receiver.StartTimeoutClock().GetSubjectNameText();
		}

		public void SetQuaternaryKind(String value) {
			try {
				receiver.StartTimeoutClock().SetKeyAlias(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String QuaternaryExtension() {
			return receiver.StartTimeoutClock().GetSubjectAltNames();
		}

		public String QuaternaryPrefix() {
			return receiver.StartTimeoutClock().GetSubjectKeyHash();
		}

		public String QuaternarySuffix() {
			return receiver.StartTimeoutClock().GetSubjectText();
		}

		public String QuaternaryEncoding() {
			return receiver.StartTimeoutClock().GetIssuerHash();
		}

		public String QuaternaryVersion() {
			return receiver.StartTimeoutClock().GetKeyUsageName();
		}

		public void SetQuaternaryVersion(String value) {
			try {
				receiver.StartTimeoutClock().SetKeyUsageName(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Key usage flags as an int, written back unchecked by SetQuaternaryLength.
		/// </summary>
		public int QuaternaryLength() {
			return receiver.StartTimeoutClock().GetKeyUsageFlags();
		}

		public void SetQuaternaryLength(int value) {
			try {
				receiver.StartTimeoutClock().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public String QuaternaryCode() {
			return receiver.StartTimeoutClock().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Reports receiver.GetUsePss(), which the constructor set to false; SetHandleOpen writes
		/// the same flag.
		/// </summary>
		public bool IsHandleOpen() {
			return receiver.GetUsePss();
		}

		public void SetHandleOpen(bool value) {
			try {
				receiver.SetUsePss(value);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs receiver.CheckResponse(); this and the other operation wrappers add nothing beyond
		/// turning PgpException into CryptoException.
		/// </summary>
		public void CloseHandle() {
			try {
				receiver.CheckResponse();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the string receiver.ApplyConfig produces for the given name.
		/// </summary>
		public String LookupCertificate(String name) {
			try {
				return receiver.ApplyConfig(name);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Forwards all three strings unchanged to receiver.CreateReceipt.
		/// </summary>
		public void CopyCertificate(String source, String target, String options) {
			try {
				receiver.CreateReceipt(source, target, options);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs receiver.ParseRequest(); which inputs it needs, such as those set through
		/// LoadHandleStream or SetDefaultRaw, is up to the receiver.
		/// </summary>
		public void OpenHandle() {
			try {
				receiver.ParseRequest();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs receiver.FinishReceive() and rewraps a PgpException as CryptoException.
		/// </summary>
		public void SaveHandle() {
			try {
				receiver.FinishReceive();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs receiver.Process() in the same try/rethrow pattern as the other operations.
		/// </summary>
		public void AddHandle() {
			try {
				receiver.Process();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void RemoveHandle() {
			try {
				receiver.ThrowNoRequest();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Runs receiver.ResetState(); the receiver decides which of the settings made through this
		/// class survive.
		/// </summary>
		public void ImportHandle() {
			try {
				receiver.ResetState();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the caller's array to SendAsyncMdn without cloning it.
		/// </summary>
		public void ExportHandle(String name, byte[] data, String type) {
			try {
				receiver.SendAsyncMdn(name, data, type);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		public void ResetHandle() {
			try {
				receiver.ThrowNoResponse();
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Casts to ByteStream2 before SetRequestStream; a Stream of another type throws
		/// InvalidCastException, which is not rewrapped.
		/// </summary>
		public void LoadHandleStream(Stream stream) {
			try {
				receiver.SetRequestStream((ByteStream2)stream);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Passes the text to receiver.LoadProfile; a PgpException it raises becomes
		/// CryptoException.
		/// </summary>
		public void LoadHandleText(String text) {
			try {
				receiver.LoadProfile(text);
			}
			catch (PgpException ex) {
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each relay method checks the listener field at call time, so a listener set later
		/// through SetListener receives the following events and null drops them silently; all are
		/// virtual so subclasses can intercept them.
		/// </summary>
		public virtual void WriteResourcePair(String name, String value) {
			if (listener != null) {
				listener.SetString(name, value);
			}
		}

		public virtual void WriteResourceName(String name, String value) {
			if (listener != null) {
				listener.SetLabel(name, value);
			}
		}

		/// <summary>
		/// Passes the flags array to the listener as the same reference, so changes the listener
		/// makes to it are seen by whoever supplied it.
		/// </summary>
		public virtual void WriteResourceFlags(String name, String value, bool[] flags) {
			if (listener != null) {
				listener.SetFlags(name, value, flags);
			}
		}

		public virtual void WriteResourceCode(int code, String message) {
			if (listener != null) {
				listener.SetNumber(code, message);
			}
		}

		/// <summary>
		/// Forwards the byte array without cloning it.
		/// </summary>
		public virtual void WriteResourceBytes(String name, byte[] data) {
			if (listener != null) {
				listener.SetBlob(name, data);
			}
		}

		public virtual void WriteResourceEntry(String name, String value, String type, String text) {
			if (listener != null) {
				listener.SetRecord(name, value, type, text);
			}
		}

		public virtual void WriteResourceBuffer(String name, String value, String type, byte[] data) {
			if (listener != null) {
				listener.SetRecordBlob(name, value, type, data);
			}
		}

		/// <summary>
		/// Argument order differs from the other relays: data comes first, then the three strings,
		/// then the flags.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, String name, String value, String type, bool[] flags) {
			if (listener != null) {
				listener.SetPayload(data, name, value, type, flags);
			}
		}

		/// <summary>
		/// Calls the listener's Reset with the message; without a listener the message is
		/// discarded.
		/// </summary>
		public virtual void ForwardMessage(String message) {
			if (listener != null) {
				listener.Reset(message);
			}
		}
	}
}
