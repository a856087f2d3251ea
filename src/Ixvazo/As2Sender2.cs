/*
 * Wraps one As2Sender in a flat facade with a method for each property. Getters read a value or
 * sub-object from the inner sender, and most setters write through it, catching PgpException and
 * rethrowing it inside a CryptoException. Sub-objects are fetched again on every call, so this
 * class caches nothing. Attachments, headers, cookies and recipient certificates are reached by
 * list index. The payload, the MDN receipt, the two proxy settings objects and six certificate
 * slots are reached through accessors. Integer codes for compression, firewall type, proxy scheme,
 * proxy auth and certificate store type have paired name methods that convert to and from
 * upper-case strings, and the inner sender's events pass through the Write and Forward methods to
 * an optional, replaceable sink.
 */
namespace Ixvazo {
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;


/// <summary>
/// Besides being the facade, this instance is the first argument given to As2Sender in the
/// constructor, which is how the inner sender can reach the event methods at the end of the class.
/// Only two fields are held, so all other state lives in the inner sender and its sub-objects.
/// </summary>
internal class As2Sender2 : IEventWriter, IBaseWriter2, IDisposable {
	public const int Disabled = 0;
	public const int Enabled = 1;
	/// <summary>
	/// The single inner sender that holds all settings. It stays null if As2Sender's constructor
	/// throws PgpException, and Dispose sets it back to null. Nearly every member dereferences it
	/// without a check, so calls in either state throw NullReferenceException.
	/// </summary>
	private As2Sender sender = null;
	/// <summary>
	/// Optional receiver of relayed events. While it is null, each event method returns without
	/// doing anything, so events are dropped rather than queued.
	/// </summary>
	private IMailSender eventSink = null;

	/// <summary>
	/// Chains to the two-argument constructor with neither a sink nor an owner, so the inner sender
	/// receives this wrapper as its owner.
	/// </summary>
	public As2Sender2() : this(null) {
	}

	public As2Sender2(IMailSender sink) : this(sink, null) {
	}

	/// <summary>
	/// Creates the inner sender, then applies a fixed list of defaults through its setters. When
	/// owner is null this wrapper stands in, so As2Sender always gets a non-null second argument.
	/// </summary>
	public As2Sender2(IMailSender sink, object owner) {
		eventSink = sink;
		// A PgpException from As2Sender's constructor or from any default setter is caught and
		// dropped. The defaults after the failing call are then never applied, and construction
		// still returns normally, possibly with sender null.
		try {
			sender = new As2Sender(this, owner == null ? this : owner);
			// Empty strings are passed explicitly for the AS2 identities, the directories, the
			// restart file, the async MDN URL and the other text settings, rather than leaving
			// them to the sender's own defaults.
			sender.SetAs2From("");
			sender.SetAs2To("");
			sender.SetAsyncMdnInfoDir("");
			// Compression code 0 is the same value SetSigningAlgorithmName writes for the name
			// NONE, because that path also ends in SetCompressionFormat.
			sender.SetCompressionFormat(0);
			// Default encryption is 3DES. SetContentType is the member here that later overwrites
			// it, through SetEncryptionAlgorithm.
			sender.SetEncryptionAlgorithm("3DES");
			sender.SetRestartFileName("");
			sender.SetLogDirectory("");
			sender.SetAsyncMdnUrl("");
			// Default MDN options request a signed receipt using pkcs7-signature and sha-256 as
			// the MIC algorithm, each marked optional. SetProxyAuthScheme replaces this whole
			// string, and GetProxyPort reads it back.
			sender.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
			sender.SetMdnTo("");
			sender.SetExpectedMic("");
			sender.SetRestartDataDir("");
			// sha-256 agrees with the micalg in the MDN options above. SetSignatureAlgorithm
			// changes only this setting and leaves the options string as it is, so the two can
			// drift apart.
			sender.SetSigningAlgorithm("sha-256");
			sender.SetSubject("");
			// Timeout starts at 60. SetTimeoutSeconds writes the same setting, and GetRetryCount
			// reads it back through GetTimeoutSeconds.
			sender.SetTimeoutSeconds(60);
			sender.SetUrl("");
			// OAEP and PSS options both start false. SetUseOaep and SetUsePss are the members that
			// switch them.
			sender.SetUseOaep(false);
			sender.SetUsePss(false);
			// A fixed user agent string is applied last. SetUserAgent replaces it, and
			// GetUserAgent reads it through the HttpRequestClient view of the sender.
			sender.SetUserAgent("IPWorks EDI AS2Sender Component - www.vendor.example");
		} catch (PgpException) {
		}
	}

	/// <summary>
	/// Disposes the inner sender once and nulls the field, so a second Dispose does nothing. Event
	/// methods still work afterwards because they touch only eventSink.
	/// </summary>
	public void Dispose() {
		if (sender != null) {
			sender.Dispose();
			sender = null;
		}
	}

	/// <summary>
	/// Replaces or clears the event receiver; pass null to drop all relayed events. No
	/// re-registration with the inner sender is needed, because it was handed this wrapper, not the
	/// sink.
	/// </summary>
	public void SetEventSink(IMailSender sink) {
		eventSink = sink;
	}

	/// <summary>
	/// Returns the inner GetConfiguration value as-is. Plain delegating getters like this one have
	/// no try/catch, so any exception from the inner call, PgpException included, reaches the
	/// caller unwrapped.
	/// </summary>
	public string GetLocalName() {
		return sender.GetConfiguration();
	}

	/// <summary>
	/// Writes through SetAs2From. A PgpException is rethrown as a CryptoException built around the
	/// original, and the other try/catch blocks in the class, apart from the constructor's, follow
	/// the same pattern.
	/// </summary>
	public void SetLocalName(string value) {
		try {
			sender.SetAs2From(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Delegates to the inner UpdateDelayClock and returns its string unchanged. The matching
	/// setter writes through SetAs2To.
	/// </summary>
	public string GetPartnerName() {
		return sender.UpdateDelayClock();
	}

	public void SetPartnerName(string value) {
		try {
			sender.SetAs2To(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Read-only in this class: no member here writes the value behind GetRecordFile, and the same
	/// holds for GetLocalId below.
	/// </summary>
	public string GetPartnerId() {
		return sender.GetRecordFile();
	}

	public string GetLocalId() {
		return sender.IsLegacyPlatformSecurity();
	}

	/// <summary>
	/// Stores value through SetAsyncMdnInfoDir, the same setting the constructor initialised to an
	/// empty string.
	/// </summary>
	public void SetCertificatePassword(string value) {
		try {
			sender.SetAsyncMdnInfoDir(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Removes the attachment at index, so later attachments move down one position. The call is
	/// not wrapped, so an out-of-range index surfaces as whatever the list throws, not as
	/// CryptoException.
	/// </summary>
	public void RemoveAttachment(int index) {
		sender.GetEncodeUrl().RemoveAt(index);
	}

	/// <summary>
	/// Empties the sender's attachment list. The removed MimeAttachment objects are not disposed or
	/// otherwise touched here.
	/// </summary>
	public void ClearAttachments() {
		sender.GetEncodeUrl().Clear();
	}

	/// <summary>
	/// Appends a blank MimeAttachment, whose index equals the count before the call. For example,
	/// with 2 attachments present the new one is index 2, ready for the indexed setters below.
	/// </summary>
	public void AddAttachment() {
		sender.GetEncodeUrl().Add(new MimeAttachment());
	}

	/// <summary>
	/// The one-, two- and three-string overloads pass their arguments straight to the matching
	/// MimeAttachment constructor. Any meaning given to first, second and third is decided there,
	/// and none of these overloads translates exceptions.
	/// </summary>
	public void AddAttachmentFile(string fileName) {
		sender.GetEncodeUrl().Add(new MimeAttachment(fileName));
	}

	public void AddAttachmentFile(string first, string second) {
		sender.GetEncodeUrl().Add(new MimeAttachment(first, second));
	}

	public void AddAttachmentFile(string first, string second, string third) {
		sender.GetEncodeUrl().Add(new MimeAttachment(first, second, third));
	}

	/// <summary>
	/// Returns the list's Count. Valid indexes for the indexed attachment members run from 0 to
	/// Count minus 1.
	/// </summary>
	public int GetAttachmentCount() {
		return sender.GetEncodeUrl().Count;
	}

	/// <summary>
	/// Returns the attachment's GetMediaType. List entries are read as object and cast to
	/// MimeAttachment, so an entry of another type would throw InvalidCastException.
	/// </summary>
	public string GetAttachmentName(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetMediaType();
	}

	/// <summary>
	/// Writes value through ParseContentType. Only PgpException is translated; an index or cast
	/// failure on the same line passes through unchanged.
	/// </summary>
	public void SetAttachmentName(int index, string value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).ParseContentType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the byte array from GetHeaderString as the attachment hands it out. Unlike the
	/// setters, this getter makes no copy of its own.
	/// </summary>
	public byte[] GetAttachmentData(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetHeaderString();
	}

	/// <summary>
	/// Decodes the same bytes that GetAttachmentData returns, using the sender's current encoding
	/// name. The resulting text therefore depends on whatever encoding is set at the moment of the
	/// call.
	/// </summary>
	public string GetAttachmentText(int index) {
		try {
			return TextEncoder.GetString(((MimeAttachment)sender.GetEncodeUrl()[index]).GetHeaderString(), sender.GetEncodingName());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the caller's array before storing it, so later edits to value do not reach the
	/// attachment. A null value is passed on as null instead of being cloned, which would throw.
	/// </summary>
	public void SetAttachmentData(int index, byte[] value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetContent(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Hands data, offset and length to StringHelper.Slice and stores the result. No clone is taken
	/// here, so whether the stored bytes share memory with data depends on Slice.
	/// </summary>
	public void SetAttachmentDataRange(int index, byte[] data, int offset, int length) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetContent(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Converts text with StringHelper.ToBytes, which takes no encoding argument. Its bytes
	/// therefore need not match the sender encoding that GetAttachmentText decodes with.
	/// </summary>
	public void SetAttachmentText(int index, string value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetContent(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the attachment's GetFileName value. SetAttachmentContentType writes the same field
	/// through SetFileName.
	/// </summary>
	public string GetAttachmentContentType(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetFileName();
	}

	public void SetAttachmentContentType(int index, string value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetFileName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The extra cast to MimePart2 selects the GetHeaderString that returns a string. Called on
	/// MimeAttachment directly, as GetAttachmentData does, it returns bytes instead.
	/// </summary>
	public string GetAttachmentDescription(int index) {
		return ((MimePart2)((MimeAttachment)sender.GetEncodeUrl()[index])).GetHeaderString();
	}

	/// <summary>
	/// Passes the whole string to SetHeadersFromString on the attachment at index.
	/// </summary>
	public void SetAttachmentDescription(int index, string value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetHeadersFromString(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the attachment's GetContentTypeParams stream as a plain Stream. The matching setter
	/// accepts only a ByteStream2.
	/// </summary>
	public Stream GetAttachmentStream(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetContentTypeParams();
	}

	/// <summary>
	/// Casts the incoming Stream to ByteStream2, so any other Stream type throws
	/// InvalidCastException. That exception is not a PgpException and leaves unwrapped; the other
	/// stream setters in this class share this rule.
	/// </summary>
	public void SetAttachmentStream(int index, Stream stream) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetPrimaryPayload((ByteStream2)stream);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the attachment's field name. SetAttachmentFileName below writes the same field through
	/// SetFieldName.
	/// </summary>
	public string GetAttachmentFileName(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetFieldName();
	}

	public void SetAttachmentFileName(int index, string value) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetFieldName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns GetSecondaryPayload. Its setter, like the primary one, requires a ByteStream2.
	/// </summary>
	public Stream GetAttachmentContentStream(int index) {
		return ((MimeAttachment)sender.GetEncodeUrl()[index]).GetSecondaryPayload();
	}

	public void SetAttachmentContentStream(int index, Stream stream) {
		try {
			((MimeAttachment)sender.GetEncodeUrl()[index]).SetSecondaryPayload((ByteStream2)stream);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The header list holds CertificateTrustInfo objects, addressed by position exactly like the
	/// attachments. Removing one shifts the later entries down, and this call is not wrapped.
	/// </summary>
	public void RemoveHeader(int index) {
		sender.GetAuthScheme().RemoveAt(index);
	}

	public void ClearHeaders() {
		sender.GetAuthScheme().Clear();
	}

	/// <summary>
	/// Appends a default CertificateTrustInfo at index GetHeaderCount() minus 1 after the call;
	/// fill it through the indexed header setters.
	/// </summary>
	public void AddHeader() {
		sender.GetAuthScheme().Add(new CertificateTrustInfo());
	}

	public int GetHeaderCount() {
		return sender.GetAuthScheme().Count;
	}

	/// <summary>
	/// Reads IsAccepted on the entry at index. The setter below changes it through SetAccepted.
	/// </summary>
	public bool GetHeaderIsSet(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).IsAccepted();
	}

	public void SetHeaderIsSet(int index, bool value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetAccepted(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's certificate content id; SetHeaderValue writes the same field.
	/// </summary>
	public string GetHeaderValue(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetCertificateContentId();
	}

	public void SetHeaderValue(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetCertificateContentId(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's issuer name; SetHeaderName writes it back through SetIssuerName.
	/// </summary>
	public string GetHeaderName(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetIssuerName();
	}

	public void SetHeaderName(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetIssuerName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's serial number string; SetHeaderField writes it through SetSerialNumber.
	/// </summary>
	public string GetHeaderField(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetSerialNumber();
	}

	public void SetHeaderField(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetSerialNumber(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's GetStoreName bytes as handed out, without copying. GetHeaderBytesText
	/// decodes the same bytes as text.
	/// </summary>
	public byte[] GetHeaderBytes(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetStoreName();
	}

	/// <summary>
	/// Decodes the store-name bytes with the sender's encoding name, as GetAttachmentText does for
	/// attachments.
	/// </summary>
	public string GetHeaderBytesText(int index) {
		try {
			return TextEncoder.GetString(((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetStoreName(), sender.GetEncodingName());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Stores a clone of value, so the caller's array stays independent. Null passes through as
	/// null.
	/// </summary>
	public void SetHeaderBytes(int index, byte[] value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetStoreName(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Stores the result of StringHelper.Slice over data, offset and length, with no clone of its
	/// own.
	/// </summary>
	public void SetHeaderBytesRange(int index, byte[] data, int offset, int length) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetStoreName(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Converts with StringHelper.ToBytes before storing, independently of the sender's encoding
	/// name.
	/// </summary>
	public void SetHeaderBytesText(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetStoreName(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's GetPassword string; SetHeaderData writes it through SetPassword.
	/// </summary>
	public string GetHeaderData(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetPassword();
	}

	public void SetHeaderData(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetPassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the entry's integer store type; SetHeaderLength writes it unchecked apart from what
	/// SetStoreType enforces.
	/// </summary>
	public int GetHeaderLength(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetStoreType();
	}

	public void SetHeaderLength(int index, int value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetStoreType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the certificate alias of the entry; SetHeaderFlags writes it back.
	/// </summary>
	public string GetHeaderFlags(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetCertAlias();
	}

	public void SetHeaderFlags(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetCertAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the entry's integer certificate usage; SetHeaderUsage writes it.
	/// </summary>
	public int GetHeaderUsage(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetCertUsage();
	}

	public void SetHeaderUsage(int index, int value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetCertUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The reason, respond-by date and response URL members read and write plain strings on the
	/// entry at index. No parsing is done in this class.
	/// </summary>
	public string GetHeaderReason(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetReasonForRejection();
	}

	public void SetHeaderReason(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetReasonForRejection(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetHeaderDate(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetRespondByDate();
	}

	public void SetHeaderDate(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetRespondByDate(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetHeaderCategory(int index) {
		return ((CertificateTrustInfo)sender.GetAuthScheme()[index]).GetResponseUrl();
	}

	public void SetHeaderCategory(int index, string value) {
		try {
			((CertificateTrustInfo)sender.GetAuthScheme()[index]).SetResponseUrl(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the compression code through GetDataStream. Only 0 and 1 can be turned into names by
	/// the method below.
	/// </summary>
	public int GetSigningAlgorithm() {
		return sender.GetDataStream();
	}

	/// <summary>
	/// Maps the code to a name: 0 gives NONE and 1 gives ZLIB. Any other value, for example 2,
	/// throws a PgpException that the catch below turns into CryptoException.
	/// </summary>
	public string GetSigningAlgorithmName() {
		try {
			int value = this.GetSigningAlgorithm();
			switch (value) {
				case 0: return "NONE";
				case 1: return "ZLIB";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Writes the code through SetCompressionFormat without any range check here, so a value such
	/// as 5 is rejected only if the sender itself rejects it.
	/// </summary>
	public void SetSigningAlgorithm(int value) {
		try {
			sender.SetCompressionFormat(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Null is checked first because ToUpper on null would throw NullReferenceException outside the
	/// PgpException path. Matching ignores case by upper-casing: zlib becomes ZLIB and sets code 1.
	/// </summary>
	public void SetSigningAlgorithmName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "NONE": this.SetSigningAlgorithm(0); break;
				case "ZLIB": this.SetSigningAlgorithm(1); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Cookie members reach the list through a cast to HttpRequestClient. RemoveAt moves the later
	/// cookies down one index and is not wrapped.
	/// </summary>
	public void RemoveCookie(int index) {
		((HttpRequestClient)sender).GetCookies().RemoveAt(index);
	}

	public void ClearCookies() {
		((HttpRequestClient)sender).GetCookies().Clear();
	}

	/// <summary>
	/// Appends a blank Cookie whose name and value can then be set by index.
	/// </summary>
	public void AddCookie() {
		((HttpRequestClient)sender).GetCookies().Add(new Cookie());
	}

	/// <summary>
	/// Appends a Cookie built from name and value. Domain, expiry, path and secure are whatever
	/// Cookie's constructor leaves them as.
	/// </summary>
	public void AddCookie(string name, string value) {
		((HttpRequestClient)sender).GetCookies().Add(new Cookie(name, value));
	}

	public int GetCookieCount() {
		return ((HttpRequestClient)sender).GetCookies().Count;
	}

	/// <summary>
	/// Domain, expiration, path and secure have getters only in this class. Name and value are the
	/// cookie fields that can be changed here.
	/// </summary>
	public string GetCookieDomain(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Domain();
	}

	public string GetCookieExpiration(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Expires();
	}

	public string GetCookieName(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Name();
	}

	/// <summary>
	/// Renames the cookie at index through SetName. Only PgpException is translated.
	/// </summary>
	public void SetCookieName(int index, string value) {
		try {
			((Cookie)((HttpRequestClient)sender).GetCookies()[index]).SetName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCookiePath(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Path();
	}

	public bool GetCookieSecure(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Secure();
	}

	public string GetCookieValue(int index) {
		return ((Cookie)((HttpRequestClient)sender).GetCookies()[index]).Value();
	}

	public void SetCookieValue(int index, string value) {
		try {
			((Cookie)((HttpRequestClient)sender).GetCookies()[index]).SetValue(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Passes null to SetPayload, removing the payload object. ResetPayload installs an empty
	/// SignatureInfo instead, and the payload field methods below reach the current object through
	/// IsPlatformSecurityEnabled().
	/// </summary>
	public void ClearPayload() {
		try {
			sender.SetPayload(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetPayload() {
		try {
			sender.SetPayload(new SignatureInfo());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Builds a SignatureInfo from a copy of data plus its content type and installs it in a single
	/// SetPayload call.
	/// </summary>
	public void SetPayload(byte[] data, string contentType) {
		try {
			sender.SetPayload(new SignatureInfo(data == null ? null : (byte[])data.Clone(), contentType));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Builds the payload from a file name and content type. The file is named here but not opened
	/// by this method.
	/// </summary>
	public void SetPayload(string fileName, string contentType) {
		try {
			sender.SetPayload(new SignatureInfo(fileName, contentType));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The payload field accessors call IsPlatformSecurityEnabled() afresh each time, so they act
	/// on whatever payload object the sender holds at that moment.
	/// </summary>
	public byte[] GetPayloadData() {
		return sender.IsPlatformSecurityEnabled().GetData();
	}

	/// <summary>
	/// Clones value into the payload's data, so later changes to the caller's array have no effect.
	/// Null stays null.
	/// </summary>
	public void SetPayloadData(byte[] value) {
		try {
			sender.IsPlatformSecurityEnabled().SetData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Stores the Slice of data between offset and length as the payload data, with no clone taken
	/// here.
	/// </summary>
	public void SetPayloadDataRange(byte[] data, int offset, int length) {
		try {
			sender.IsPlatformSecurityEnabled().SetData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Sets the payload data from text through StringHelper.ToBytes.
	/// </summary>
	public void SetPayloadText(string value) {
		try {
			sender.IsPlatformSecurityEnabled().SetData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetPayloadContentType() {
		return sender.IsPlatformSecurityEnabled().GetContentType();
	}

	public void SetPayloadContentType(string value) {
		try {
			sender.IsPlatformSecurityEnabled().SetContentType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads GetName, the same call GetPayloadName makes. The setters differ: this one's partner
	/// writes SetFileName, while SetPayloadName writes SetName.
	/// </summary>
	public string GetPayloadFileName() {
		return sender.IsPlatformSecurityEnabled().GetName();
	}

	public void SetPayloadFileName(string value) {
		try {
			sender.IsPlatformSecurityEnabled().SetFileName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public Stream GetPayloadInputStream() {
		return sender.IsPlatformSecurityEnabled().GetInputStream();
	}

	/// <summary>
	/// Requires a ByteStream2; any other Stream fails the cast with an exception that is not
	/// wrapped.
	/// </summary>
	public void SetPayloadInputStream(Stream stream) {
		try {
			sender.IsPlatformSecurityEnabled().SetInputStream((ByteStream2)stream);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetPayloadName() {
		return sender.IsPlatformSecurityEnabled().GetName();
	}

	public void SetPayloadName(string value) {
		try {
			sender.IsPlatformSecurityEnabled().SetName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the payload's output stream, which is set through a ByteStream2 cast just like the
	/// input stream.
	/// </summary>
	public Stream GetPayloadOutputStream() {
		return sender.IsPlatformSecurityEnabled().GetOutputStream();
	}

	public void SetPayloadOutputStream(Stream stream) {
		try {
			sender.IsPlatformSecurityEnabled().SetOutputStream((ByteStream2)stream);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the inner GetPostDataAfterNegotiate string. SetContentType writes a different inner
	/// setting, the encryption algorithm.
	/// </summary>
	public string GetContentType() {
		return sender.GetPostDataAfterNegotiate();
	}

	/// <summary>
	/// Writes the encryption algorithm setting, which the constructor set to 3DES.
	/// </summary>
	public void SetContentType(string value) {
		try {
			sender.SetEncryptionAlgorithm(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the inner GetAccept value. The setter below writes through SetRestartFileName.
	/// </summary>
	public string GetCharset() {
		return sender.GetAccept();
	}

	public void SetCharset(string value) {
		try {
			sender.SetRestartFileName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The cast selects the FirewallSettings overload of SetProxySettings. A bare null would be
	/// ambiguous with the ProxySettings overload that ClearProxy uses.
	/// </summary>
	public void ClearFirewall() {
		try {
			sender.SetProxySettings((FirewallSettings)null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Installs a default FirewallSettings. The firewall field methods below all read and write it
	/// through GetProxySettings().
	/// </summary>
	public void ResetFirewall() {
		try {
			sender.SetProxySettings(new FirewallSettings());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the auto-detect flag of the firewall settings; SetFirewallAutoDetect writes it.
	/// </summary>
	public bool GetFirewallAutoDetect() {
		return sender.GetProxySettings().IsAutoDetect();
	}

	public void SetFirewallAutoDetect(bool value) {
		try {
			sender.GetProxySettings().SetAutoDetect(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetFirewallType() {
		return sender.GetProxySettings().GetFirewallType();
	}

	/// <summary>
	/// Codes 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and code 10 maps to SOCKS4A. Codes 4 to
	/// 9 fall to the default branch and throw.
	/// </summary>
	public string GetFirewallTypeName() {
		try {
			int value = GetFirewallType();
			switch (value) {
				case 0: return "NONE";
				case 1: return "TUNNEL";
				case 2: return "SOCKS4";
				case 3: return "SOCKS5";
				case 10: return "SOCKS4A";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Writes the raw code to the firewall settings; only the name setter below limits it to the
	/// five known codes.
	/// </summary>
	public void SetFirewallType(int value) {
		try {
			sender.GetProxySettings().SetFirewallType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Inverse of GetFirewallTypeName: socks4a upper-cases to SOCKS4A and sets 10. SetFirewallType
	/// wraps its own errors before they reach this catch.
	/// </summary>
	public void SetFirewallTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "NONE": this.SetFirewallType(0); break;
				case "TUNNEL": this.SetFirewallType(1); break;
				case "SOCKS4": this.SetFirewallType(2); break;
				case "SOCKS5": this.SetFirewallType(3); break;
				case "SOCKS4A": this.SetFirewallType(10); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the firewall host from GetProxySettings(); SetFirewallHost writes the same field.
	/// </summary>
	public string GetEncryptionCertificate() {
		return sender.GetProxySettings().GetHost();
	}

	public void SetFirewallHost(string value) {
		try {
			sender.GetProxySettings().SetHost(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetFirewallPassword() {
		return sender.GetProxySettings().GetPassword();
	}

	public void SetFirewallPassword(string value) {
		try {
			sender.GetProxySettings().SetPassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the firewall port as stored. The setter does no 0 to 65535 check of its own.
	/// </summary>
	public int GetFirewallPort() {
		return sender.GetProxySettings().GetPort();
	}

	public void SetFirewallPort(int value) {
		try {
			sender.GetProxySettings().SetPort(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetFirewallUser() {
		return sender.GetProxySettings().GetUser();
	}

	public void SetFirewallUser(string value) {
		try {
			sender.GetProxySettings().SetUser(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads GetFrom through the HttpRequestClient view. GetKeyStorePath calls GetFrom on the
	/// sender directly, which can bind to a different member if As2Sender declares its own GetFrom.
	/// </summary>
	public string GetProxyServer() {
		return ((HttpRequestClient)sender).GetFrom();
	}

	/// <summary>
	/// Writes through the sender's SetFrom without the HttpRequestClient cast used by the getter
	/// above.
	/// </summary>
	public void SetProxyServer(string value) {
		try {
			sender.SetFrom(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the local host setting; SetProxyUser writes it through SetLocalHost.
	/// </summary>
	public string GetProxyUser() {
		return sender.GetLocalHost();
	}

	public void SetProxyUser(string value) {
		try {
			sender.SetLocalHost(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the inner GetCharsetModeValue string unchanged.
	/// </summary>
	public string GetSigningCertificate() {
		return sender.GetCharsetModeValue();
	}

	/// <summary>
	/// Replaces the log directory, which starts as an empty string.
	/// </summary>
	public void SetLogDirectory(string value) {
		try {
			sender.SetLogDirectory(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Read-only string from the inner IsWindowsPlatform member. Nothing in this class writes it.
	/// </summary>
	public string GetMessageId() {
		return sender.IsWindowsPlatform();
	}

	public string GetProxyPassword() {
		return sender.IsReady();
	}

	/// <summary>
	/// Writes the async MDN URL setting, which starts empty. GetProxyPassword reads through IsReady
	/// instead.
	/// </summary>
	public void SetProxyPassword(string value) {
		try {
			sender.SetAsyncMdnUrl(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the MDN options string, which starts as the signed-receipt request set in the
	/// constructor.
	/// </summary>
	public string GetProxyPort() {
		return sender.GetMdnOptions();
	}

	public void SetProxyAuthScheme(string value) {
		try {
			sender.SetMdnOptions(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Passes null to ParseMdn to drop the stored receipt. ResetMdnReceipt stores an empty
	/// DispositionReceipt instead, and SetMdnReceipt builds one from headers and a copy of the body
	/// bytes.
	/// </summary>
	public void ClearMdnReceipt() {
		try {
			sender.ParseMdn(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetMdnReceipt() {
		try {
			sender.ParseMdn(new DispositionReceipt());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetMdnReceipt(string headers, byte[] data) {
		try {
			sender.ParseMdn(new DispositionReceipt(headers, data == null ? null : (byte[])data.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The MDN receipt accessors reach the receipt through ResetRequestKind() on every call, so a
	/// new receipt set by any of the three methods above is seen at once.
	/// </summary>
	public byte[] GetMdnReceiptData() {
		return sender.ResetRequestKind().GetData();
	}

	/// <summary>
	/// Clones value into the receipt data; null stays null.
	/// </summary>
	public void SetMdnReceiptData(byte[] value) {
		try {
			sender.ResetRequestKind().SetData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetMdnReceiptDataRange(byte[] data, int offset, int length) {
		try {
			sender.ResetRequestKind().SetData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetMdnReceiptText(string value) {
		try {
			sender.ResetRequestKind().SetData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the number of headers the receipt reports.
	/// </summary>
	public int GetMdnReceiptHeaderCount() {
		return sender.ResetRequestKind().GetHeaderCount();
	}

	/// <summary>
	/// Takes no index: which header's name comes back is decided by the receipt object.
	/// SetMdnReceiptHeaderIndex is the only member here that sets an index on it.
	/// </summary>
	public string GetMdnReceiptHeaderName() {
		return sender.ResetRequestKind().GetCurrentHeaderName();
	}

	public int GetMdnReceiptHeaderIndex() {
		return sender.ResetRequestKind().GetHeaderIndex();
	}

	/// <summary>
	/// Writes a header index to the receipt. Whether a value outside 0 to
	/// GetMdnReceiptHeaderCount() minus 1 is accepted depends on SetHeaderIndex.
	/// </summary>
	public void SetMdnReceiptHeaderIndex(int value) {
		try {
			sender.ResetRequestKind().SetHeaderIndex(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetMdnReceiptContent() {
		return sender.ResetRequestKind().GetContent();
	}

	public void SetMdnReceiptContent(string value) {
		try {
			sender.ResetRequestKind().SetContent(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetMdnReceiptHeaderValue() {
		return sender.ResetRequestKind().GetCurrentHeaderValue();
	}

	/// <summary>
	/// The notification, text part, received MIC and protocol getters are read-only views of the
	/// parsed receipt. No setter here changes them apart from replacing the whole receipt.
	/// </summary>
	public string GetMdnReceiptNotification() {
		return sender.ResetRequestKind().GetDispositionNotification();
	}

	public string GetMdnReceiptText() {
		return sender.ResetRequestKind().GetTextPart();
	}

	public string GetMdnReceiptMic() {
		return sender.ResetRequestKind().GetReceivedMic();
	}

	public string GetMdnReceiptProtocol() {
		return sender.ResetRequestKind().GetProtocolName();
	}

	/// <summary>
	/// Returns the inner GetResponseState value. SetLogFile writes the MDN-To setting, which starts
	/// empty.
	/// </summary>
	public string GetLogFile() {
		return sender.GetResponseState();
	}

	public void SetLogFile(string value) {
		try {
			sender.SetMdnTo(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the string from IsContentLengthZero. SetLogLevelText writes through SetMessageId.
	/// </summary>
	public string GetLogLevel() {
		return sender.IsContentLengthZero();
	}

	public void SetLogLevelText(string value) {
		try {
			sender.SetMessageId(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the expected MIC string, which starts empty and is changed by SetTimeout.
	/// </summary>
	public string GetTimeout() {
		return sender.GetExpectedMic();
	}

	public void SetTimeout(string value) {
		try {
			sender.SetExpectedMic(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The cast selects the ProxySettings overload of SetProxySettings, the counterpart of
	/// ClearFirewall's FirewallSettings cast.
	/// </summary>
	public void ClearProxy() {
		try {
			sender.SetProxySettings((ProxySettings)null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetProxy() {
		try {
			sender.SetProxySettings(new ProxySettings());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Installs a new ProxySettings built from host and port. The four-argument overload below also
	/// passes a user and password.
	/// </summary>
	public void SetProxy(string host, int port) {
		try {
			sender.SetProxySettings(new ProxySettings(host, port));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetProxy(string host, int port, string user, string password) {
		try {
			sender.SetProxySettings(new ProxySettings(host, port, user, password));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the scheme index from the second settings object returned by GetProxySettings2(), not
	/// from the firewall settings.
	/// </summary>
	public int GetSslProtocol() {
		return sender.GetProxySettings2().GetSchemeIndex();
	}

	/// <summary>
	/// Codes 0 to 5 map to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE. NONE is 3 in this
	/// table, not 0 as in the compression and firewall tables.
	/// </summary>
	public string GetSslProtocolName() {
		try {
			int value = GetSslProtocol();
			switch (value) {
				case 0: return "BASIC";
				case 1: return "DIGEST";
				case 2: return "PROPRIETARY";
				case 3: return "NONE";
				case 4: return "NTLM";
				case 5: return "NEGOTIATE";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslProtocol(int value) {
		try {
			sender.GetProxySettings2().SetSchemeIndex(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Sets the scheme by name: ntlm upper-cases to NTLM and writes 4, while none writes 3.
	/// </summary>
	public void SetSslProtocolName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "BASIC": SetSslProtocol(0); break;
				case "DIGEST": SetSslProtocol(1); break;
				case "PROPRIETARY": SetSslProtocol(2); break;
				case "NONE": SetSslProtocol(3); break;
				case "NTLM": SetSslProtocol(4); break;
				case "NEGOTIATE": SetSslProtocol(5); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the auto-detect flag of the second settings object; SetUseSsl writes it.
	/// </summary>
	public bool GetUseSsl() {
		return sender.GetProxySettings2().IsAutoDetect();
	}

	public void SetUseSsl(bool value) {
		try {
			sender.GetProxySettings2().SetAutoDetect(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The subject, store, store password and server cert members all read and write password,
	/// port, host and user name on GetProxySettings2().
	/// </summary>
	public string GetSslCertSubject() {
		return sender.GetProxySettings2().GetPassword();
	}

	public void SetSslCertSubject(string value) {
		try {
			sender.GetProxySettings2().SetPassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSslCertStore() {
		return sender.GetProxySettings2().GetPort();
	}

	public void SetSslCertStoreType(int value) {
		try {
			sender.GetProxySettings2().SetPort(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertStorePassword() {
		return sender.GetProxySettings2().GetHost();
	}

	public void SetSslCertStorePassword(string value) {
		try {
			sender.GetProxySettings2().SetHost(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSslCertStoreTypeValue() {
		return sender.GetProxySettings2().GetAuthType();
	}

	/// <summary>
	/// Codes 0 to 3 from GetAuthType map to AUTOMATIC, ALWAYS, NEVER and TUNNEL; 4 or more throws.
	/// </summary>
	public string GetSslCertStoreTypeName() {
		try {
			int value = GetSslCertStoreTypeValue();
			switch (value) {
				case 0: return "AUTOMATIC";
				case 1: return "ALWAYS";
				case 2: return "NEVER";
				case 3: return "TUNNEL";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertStoreTypeValue(int value) {
		try {
			sender.GetProxySettings2().SetAuthType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// tunnel upper-cases to TUNNEL and writes auth type 3, so TUNNEL means 3 here but 1 in the
	/// firewall table.
	/// </summary>
	public void SetSslCertStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "AUTOMATIC": this.SetSslCertStoreTypeValue(0); break;
				case "ALWAYS": this.SetSslCertStoreTypeValue(1); break;
				case "NEVER": this.SetSslCertStoreTypeValue(2); break;
				case "TUNNEL": this.SetSslCertStoreTypeValue(3); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslServerCert() {
		return sender.GetProxySettings2().GetUserName();
	}

	public void SetSslServerCert(string value) {
		try {
			sender.GetProxySettings2().SetUserName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clears the receipt signer slot with null. ResetReceiptSignerCert puts an empty
	/// CertificateManager2 there, and the Set overloads build one from encoded text, encoded bytes,
	/// or a store with a subject or an encoded certificate.
	/// </summary>
	public void ClearReceiptSignerCert() {
		try {
			sender.SetReceiptSignerCertificate(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetReceiptSignerCert() {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Builds the certificate from an encoded string. Any parse failure inside CertificateManager2
	/// that throws PgpException arrives as CryptoException.
	/// </summary>
	public void SetReceiptSignerCert(string encoded) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(encoded));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the encoded bytes before building the certificate, so the caller's array is not
	/// shared.
	/// </summary>
	public void SetReceiptSignerCert(byte[] encoded) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// storeType takes the integer codes that the store type name methods translate; for example, 2
	/// is the code they call PFXFILE.
	/// </summary>
	public void SetReceiptSignerCert(int storeType, string store, string storePassword, string subject) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Same as the four-argument store form, with an extra configuration string passed through to
	/// CertificateManager2 unchanged.
	/// </summary>
	public void SetReceiptSignerCert(int storeType, string store, string storePassword, string subject, string configuration) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Uses a store plus an encoded certificate instead of a subject; the encoded bytes are cloned
	/// first.
	/// </summary>
	public void SetReceiptSignerCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The store is given as bytes here and is cloned, so the certificate does not share the
	/// caller's buffer.
	/// </summary>
	public void SetReceiptSignerCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetReceiptSignerCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the store and the encoded bytes separately; either can be null on its own.
	/// </summary>
	public void SetReceiptSignerCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			sender.SetReceiptSignerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The receipt signer fields are read through GetReceiptSignerCertificate() on each call, so
	/// they follow whichever certificate the slot holds after the last Set, Reset or Clear.
	/// </summary>
	public string GetSigningKeyData() {
		return sender.GetReceiptSignerCertificate().GetNotAfter();
	}

	public byte[] GetSigningKeyBytes() {
		return sender.GetReceiptSignerCertificate().GetPublicBytes();
	}

	/// <summary>
	/// Writes the encoded certificate through SetKeyData using a clone of value.
	/// </summary>
	public void SetReceiptSignerEncoded(byte[] value) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetReceiptSignerEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetReceiptSignerEncodedText(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the certificate's GetNotBefore string; GetSigningKeyData above returns GetNotAfter.
	/// </summary>
	public string GetEncryptionKeyData() {
		return sender.GetReceiptSignerCertificate().GetNotBefore();
	}

	public string GetEncryptionKeyText() {
		return sender.GetReceiptSignerCertificate().GetExtKeyUsage();
	}

	/// <summary>
	/// Writes the extended key usage string on the receipt signer certificate.
	/// </summary>
	public void SetReceiptSignerExtKeyUsage(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetReceiptSignerFingerprint() {
		return sender.GetReceiptSignerCertificate().GetMd5Fingerprint();
	}

	public string GetEncryptionKeyName() {
		return sender.GetReceiptSignerCertificate().GetCommonName();
	}

	public string GetEncryptionKeyAlias() {
		return sender.GetReceiptSignerCertificate().GetPrivateKeyExport();
	}

	/// <summary>
	/// Reports HasPrivateKey on the receipt signer certificate.
	/// </summary>
	public bool GetEncryptionKeyEnabled() {
		return sender.GetReceiptSignerCertificate().HasPrivateKey();
	}

	public string GetKeyPassword() {
		return sender.GetReceiptSignerCertificate().GetPrivateKeyInfo();
	}

	public string GetKeyStoreName() {
		return sender.GetReceiptSignerCertificate().GetPrivateKeyExportXml();
	}

	public string GetKeyStoreLocation() {
		return sender.GetReceiptSignerCertificate().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen. Any condition implied by that name is checked
	/// inside CertificateManager2, not here.
	/// </summary>
	public void SetReceiptSignerKeyPassword(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns GetVersion, an integer, from the receipt signer certificate.
	/// </summary>
	public int GetKeyStoreType() {
		return sender.GetReceiptSignerCertificate().GetVersion();
	}

	public string GetKeyStoreSubject() {
		return sender.GetReceiptSignerCertificate().GetSerialNumber();
	}

	public string GetKeyStoreIssuer() {
		return sender.GetReceiptSignerCertificate().GetSignature();
	}

	public byte[] GetDecryptionKeyBytes() {
		return sender.GetReceiptSignerCertificate().GetCertData();
	}

	/// <summary>
	/// Replaces the certificate's store data with a clone of value.
	/// </summary>
	public void SetReceiptSignerStore(byte[] value) {
		try {
			sender.GetReceiptSignerCertificate().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetReceiptSignerStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetReceiptSignerCertificate().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetReceiptSignerStoreText(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetDecryptionKeyName() {
		return sender.GetReceiptSignerCertificate().GetStorePassword();
	}

	public void SetReceiptSignerStorePassword(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the receipt signer's integer store type, the code translated by GetKeyStoreTypeName.
	/// </summary>
	public int GetReceiptSignerStoreType() {
		return sender.GetReceiptSignerCertificate().GetStoreType();
	}

	/// <summary>
	/// Store type codes 0 to 22 are contiguous and 99 is AUTO; anything from 23 to 98 or below 0
	/// throws. The same table appears for the rollover, signing, SSL, server and accepted-server
	/// slots, so a new code must be added to all six copies and their name setters.
	/// </summary>
	public string GetKeyStoreTypeName() {
		try {
			int value = GetReceiptSignerStoreType();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Writes the raw code; only the name setter below limits it to the known table.
	/// </summary>
	public void SetReceiptSignerStoreType(int value) {
		try {
			sender.GetReceiptSignerCertificate().SetStoreType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: pemkey_blob upper-cases to PEMKEY_BLOB and writes 7 to the receipt signer
	/// certificate. Auto becomes AUTO and writes 99.
	/// </summary>
	public void SetReceiptSignerStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": SetReceiptSignerStoreType(0); break;
				case "MACHINE": SetReceiptSignerStoreType(1); break;
				case "PFXFILE": SetReceiptSignerStoreType(2); break;
				case "PFXBLOB": SetReceiptSignerStoreType(3); break;
				case "JKSFILE": SetReceiptSignerStoreType(4); break;
				case "JKSBLOB": SetReceiptSignerStoreType(5); break;
				case "PEMKEY_FILE": SetReceiptSignerStoreType(6); break;
				case "PEMKEY_BLOB": SetReceiptSignerStoreType(7); break;
				case "PUBLIC_KEY_FILE": SetReceiptSignerStoreType(8); break;
				case "PUBLIC_KEY_BLOB": SetReceiptSignerStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": SetReceiptSignerStoreType(10); break;
				case "P7BFILE": SetReceiptSignerStoreType(11); break;
				case "P7BBLOB": SetReceiptSignerStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": SetReceiptSignerStoreType(13); break;
				case "PPKFILE": SetReceiptSignerStoreType(14); break;
				case "PPKBLOB": SetReceiptSignerStoreType(15); break;
				case "XMLFILE": SetReceiptSignerStoreType(16); break;
				case "XMLBLOB": SetReceiptSignerStoreType(17); break;
				case "JWKFILE": SetReceiptSignerStoreType(18); break;
				case "JWKBLOB": SetReceiptSignerStoreType(19); break;
				case "SECURITY_KEY": SetReceiptSignerStoreType(20); break;
				case "BCFKSFILE": SetReceiptSignerStoreType(21); break;
				case "BCFKSBLOB": SetReceiptSignerStoreType(22); break;
				case "AUTO": SetReceiptSignerStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads the subject through GetSubjectNameText. The setter writes through SetKeyAlias instead.
	/// </summary>
	public string GetKeyStoreUrl() {
		return sender.GetReceiptSignerCertificate().GetSubjectNameText();
	}

	public void SetReceiptSignerSubject(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetKeyStoreProfile() {
		return sender.GetReceiptSignerCertificate().GetSubjectAltNames();
	}

	public string GetKeyStoreFingerprint() {
		return sender.GetReceiptSignerCertificate().GetSubjectKeyHash();
	}

	public string GetKeyStoreSerial() {
		return sender.GetReceiptSignerCertificate().GetSubjectText();
	}

	public string GetKeyStoreVersion() {
		return sender.GetReceiptSignerCertificate().GetIssuerHash();
	}

	public string GetKeyStoreAlgorithm() {
		return sender.GetReceiptSignerCertificate().GetKeyUsageName();
	}

	public void SetReceiptSignerUsage(string value) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the key usage as integer flags; SetReceiptSignerUsageFlags writes the same integer
	/// unchanged.
	/// </summary>
	public int GetReceiptSignerUsageFlags() {
		return sender.GetReceiptSignerCertificate().GetKeyUsageFlags();
	}

	public void SetReceiptSignerUsageFlags(int value) {
		try {
			sender.GetReceiptSignerCertificate().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetKeyStoreKeySize() {
		return sender.GetReceiptSignerCertificate().GetSignatureAlgorithm();
	}

	/// <summary>
	/// Recipient certificates live in the list returned by IsIdle(). Removing one shifts the later
	/// entries down by one.
	/// </summary>
	public void RemoveRecipientCert(int index) {
		sender.IsIdle().RemoveAt(index);
	}

	/// <summary>
	/// Clears the whole recipient certificate list.
	/// </summary>
	public void GetKeyStoreFlags() {
		sender.IsIdle().Clear();
	}

	/// <summary>
	/// Appends an empty CertificateManager2 to the recipient list, to be filled through the indexed
	/// recipient setters.
	/// </summary>
	public void GetKeyStoreNotes() {
		sender.IsIdle().Add(new CertificateManager2());
	}

	/// <summary>
	/// Unlike the single-slot setters, none of the recipient Add overloads has a try/catch. A
	/// PgpException from CertificateManager2's constructor reaches the caller unwrapped.
	/// </summary>
	public void AddRecipientCert(string encoded) {
		sender.IsIdle().Add(new CertificateManager2(encoded));
	}

	/// <summary>
	/// Clones the encoded bytes before building the recipient certificate.
	/// </summary>
	public void AddRecipientCert(byte[] encoded) {
		sender.IsIdle().Add(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
	}

	public void AddRecipientCert(int storeType, string store, string storePassword, string subject) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store, storePassword, subject));
	}

	public void AddRecipientCert(int storeType, string store, string storePassword, string subject, string configuration) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store, storePassword, subject, configuration));
	}

	public void AddRecipientCert(int storeType, string store, string storePassword, byte[] encoded) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
	}

	public void AddRecipientCert(int storeType, byte[] store, string storePassword, string subject) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
	}

	public void AddRecipientCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
	}

	/// <summary>
	/// Clones both the store and the encoded bytes; a null in either is passed on as null.
	/// </summary>
	public void AddRecipientCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		sender.IsIdle().Add(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
	}

	/// <summary>
	/// Returns the number of recipient certificates. Indexes 0 to this count minus 1 are valid for
	/// the indexed recipient members.
	/// </summary>
	public int GetRecipientCertCount() {
		return sender.IsIdle().Count;
	}

	public string GetRecipientCertNotAfter(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetNotAfter();
	}

	public byte[] GetRecipientCertEncoded(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetPublicBytes();
	}

	/// <summary>
	/// Decodes the recipient certificate's public bytes with the sender's encoding name.
	/// </summary>
	public string GetRecipientCertEncodedText(int index) {
		try {
			return TextEncoder.GetString(((CertificateManager2)sender.IsIdle()[index]).GetPublicBytes(), sender.GetEncodingName());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Writes a clone of value as the recipient certificate's key data.
	/// </summary>
	public void SetRecipientCertEncoded(int index, byte[] value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Stores the StringHelper.Slice result for the given range, with no clone here.
	/// </summary>
	public void SetRecipientCertEncodedRange(int index, byte[] data, int offset, int length) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRecipientCertEncodedText(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertNotBefore(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetNotBefore();
	}

	public string GetRecipientCertExtKeyUsage(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetExtKeyUsage();
	}

	public void SetRecipientCertExtKeyUsage(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertFingerprint(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetMd5Fingerprint();
	}

	public string GetRecipientCertCommonName(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetCommonName();
	}

	public string GetRecipientCertPrivateKey(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetPrivateKeyExport();
	}

	public bool GetRecipientCertHasPrivateKey(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).HasPrivateKey();
	}

	public string GetRecipientCertPrivateKeyInfo(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetPrivateKeyInfo();
	}

	public string GetRecipientCertPrivateKeyXml(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetPrivateKeyExportXml();
	}

	public string GetRecipientCertKeyAlgorithm(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the recipient certificate at index.
	/// </summary>
	public void SetRecipientCertKeyPassword(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRecipientCertVersion(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetVersion();
	}

	public string GetRecipientCertSerialNumber(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSerialNumber();
	}

	public string GetRecipientCertSignature(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSignature();
	}

	public byte[] GetRecipientCertStore(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetCertData();
	}

	/// <summary>
	/// Decodes the recipient's store bytes with the sender's encoding name.
	/// </summary>
	public string GetRecipientCertStoreText(int index) {
		try {
			return TextEncoder.GetString(((CertificateManager2)sender.IsIdle()[index]).GetCertData(), sender.GetEncodingName());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRecipientCertStore(int index, byte[] value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRecipientCertStoreRange(int index, byte[] data, int offset, int length) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRecipientCertStoreText(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertStorePassword(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetStorePassword();
	}

	public void SetRecipientCertStorePassword(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRecipientCertStoreType(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetStoreType();
	}

	/// <summary>
	/// Writes the raw store type code for the recipient at index. There are no name-based store
	/// type methods for recipients in this class.
	/// </summary>
	public void SetRecipientCertStoreType(int index, int value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetStoreType(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertSubject(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSubjectNameText();
	}

	/// <summary>
	/// Writes the subject through SetKeyAlias, while the getter reads GetSubjectNameText.
	/// </summary>
	public void SetRecipientCertSubject(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertSubjectAltNames(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSubjectAltNames();
	}

	public string GetRecipientCertKeyHash(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSubjectKeyHash();
	}

	public string GetRecipientCertSubjectText(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSubjectText();
	}

	public string GetRecipientCertIssuerHash(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetIssuerHash();
	}

	public string GetRecipientCertUsage(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetKeyUsageName();
	}

	public void SetRecipientCertUsage(int index, string value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRecipientCertUsageFlags(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetKeyUsageFlags();
	}

	/// <summary>
	/// Writes the recipient certificate's key usage as raw integer flags.
	/// </summary>
	public void SetRecipientCertUsageFlags(int index, int value) {
		try {
			((CertificateManager2)sender.IsIdle()[index]).SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientCertSignatureAlgorithm(int index) {
		return ((CertificateManager2)sender.IsIdle()[index]).GetSignatureAlgorithm();
	}

	/// <summary>
	/// Calls GetFrom on the sender directly. The setter below writes SetRestartDataDir, which
	/// starts empty.
	/// </summary>
	public string GetKeyStorePath() {
		return sender.GetFrom();
	}

	public void SetKeyStorePath(string value) {
		try {
			sender.SetRestartDataDir(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The rollover slot is written through SetRolloverSigningCertificate and read back through
	/// GetPath(). Null clears it, and SetDecryptionCertEmpty installs an empty certificate.
	/// </summary>
	public void ClearDecryptionCert() {
		try {
			sender.SetRolloverSigningCertificate(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetDecryptionCertEmpty() {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Builds the rollover certificate from encoded text, which CertificateManager2 parses.
	/// </summary>
	public void SetRolloverCert(string encoded) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(encoded));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the encoded bytes before building the rollover certificate.
	/// </summary>
	public void SetRolloverCert(byte[] encoded) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, string store, string storePassword, string subject) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, string store, string storePassword, string subject, string configuration) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			sender.SetRolloverSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The rollover field accessors call GetPath() each time, so they follow the slot's current
	/// certificate.
	/// </summary>
	public string GetRolloverCertNotAfter() {
		return sender.GetPath().GetNotAfter();
	}

	public byte[] GetRolloverCertEncoded() {
		return sender.GetPath().GetPublicBytes();
	}

	/// <summary>
	/// Replaces the rollover certificate's key data with a clone of value.
	/// </summary>
	public void SetRolloverCertEncoded(byte[] value) {
		try {
			sender.GetPath().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCertEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetPath().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCertEncodedText(string value) {
		try {
			sender.GetPath().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertNotBefore() {
		return sender.GetPath().GetNotBefore();
	}

	public string GetRolloverCertExtKeyUsage() {
		return sender.GetPath().GetExtKeyUsage();
	}

	public void SetRolloverCertExtKeyUsage(string value) {
		try {
			sender.GetPath().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertFingerprint() {
		return sender.GetPath().GetMd5Fingerprint();
	}

	public string GetRolloverCertCommonName() {
		return sender.GetPath().GetCommonName();
	}

	public string GetRolloverCertPrivateKey() {
		return sender.GetPath().GetPrivateKeyExport();
	}

	public bool GetRolloverCertHasPrivateKey() {
		return sender.GetPath().HasPrivateKey();
	}

	public string GetRolloverCertPrivateKeyInfo() {
		return sender.GetPath().GetPrivateKeyInfo();
	}

	public string GetRolloverCertPrivateKeyXml() {
		return sender.GetPath().GetPrivateKeyExportXml();
	}

	public string GetRolloverCertKeyAlgorithm() {
		return sender.GetPath().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the rollover certificate.
	/// </summary>
	public void SetRolloverCertKeyPassword(string value) {
		try {
			sender.GetPath().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRolloverCertVersion() {
		return sender.GetPath().GetVersion();
	}

	public string GetRolloverCertSerialNumber() {
		return sender.GetPath().GetSerialNumber();
	}

	public string GetRolloverCertSignature() {
		return sender.GetPath().GetSignature();
	}

	public byte[] GetRolloverCertStore() {
		return sender.GetPath().GetCertData();
	}

	public void SetRolloverCertStore(byte[] value) {
		try {
			sender.GetPath().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCertStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetPath().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCertStoreText(string value) {
		try {
			sender.GetPath().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertStorePassword() {
		return sender.GetPath().GetStorePassword();
	}

	public void SetRolloverCertStorePassword(string value) {
		try {
			sender.GetPath().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRolloverCertStoreType() {
		return sender.GetPath().GetStoreType();
	}

	/// <summary>
	/// Same store type table as the receipt signer's, applied to the rollover certificate. For
	/// example, 11 gives P7BFILE and 23 throws.
	/// </summary>
	public string GetRolloverCertStoreTypeName() {
		try {
			int value = GetRolloverCertStoreType();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetRolloverCertStoreType(int value) {
		try {
			sender.GetPath().SetStoreType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: jwkfile upper-cases to JWKFILE and writes 18 to the rollover certificate.
	/// </summary>
	public void SetRolloverCertStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": this.SetRolloverCertStoreType(0); break;
				case "MACHINE": this.SetRolloverCertStoreType(1); break;
				case "PFXFILE": this.SetRolloverCertStoreType(2); break;
				case "PFXBLOB": this.SetRolloverCertStoreType(3); break;
				case "JKSFILE": this.SetRolloverCertStoreType(4); break;
				case "JKSBLOB": this.SetRolloverCertStoreType(5); break;
				case "PEMKEY_FILE": this.SetRolloverCertStoreType(6); break;
				case "PEMKEY_BLOB": this.SetRolloverCertStoreType(7); break;
				case "PUBLIC_KEY_FILE": this.SetRolloverCertStoreType(8); break;
				case "PUBLIC_KEY_BLOB": this.SetRolloverCertStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": this.SetRolloverCertStoreType(10); break;
				case "P7BFILE": this.SetRolloverCertStoreType(11); break;
				case "P7BBLOB": this.SetRolloverCertStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": this.SetRolloverCertStoreType(13); break;
				case "PPKFILE": this.SetRolloverCertStoreType(14); break;
				case "PPKBLOB": this.SetRolloverCertStoreType(15); break;
				case "XMLFILE": this.SetRolloverCertStoreType(16); break;
				case "XMLBLOB": this.SetRolloverCertStoreType(17); break;
				case "JWKFILE": this.SetRolloverCertStoreType(18); break;
				case "JWKBLOB": this.SetRolloverCertStoreType(19); break;
				case "SECURITY_KEY": this.SetRolloverCertStoreType(20); break;
				case "BCFKSFILE": this.SetRolloverCertStoreType(21); break;
				case "BCFKSBLOB": this.SetRolloverCertStoreType(22); break;
				case "AUTO": this.SetRolloverCertStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertSubject() {
		return sender.GetPath().GetSubjectNameText();
	}

	/// <summary>
	/// Writes the rollover subject through SetKeyAlias; the getter above reads GetSubjectNameText.
	/// </summary>
	public void SetRolloverCertSubject(string value) {
		try {
			sender.GetPath().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertSubjectAltNames() {
		return sender.GetPath().GetSubjectAltNames();
	}

	public string GetRolloverCertKeyHash() {
		return sender.GetPath().GetSubjectKeyHash();
	}

	public string GetRolloverCertSubjectText() {
		return sender.GetPath().GetSubjectText();
	}

	public string GetRolloverCertIssuerHash() {
		return sender.GetPath().GetIssuerHash();
	}

	public string GetRolloverCertUsage() {
		return sender.GetPath().GetKeyUsageName();
	}

	public void SetRolloverCertUsage(string value) {
		try {
			sender.GetPath().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRolloverCertUsageFlags() {
		return sender.GetPath().GetKeyUsageFlags();
	}

	public void SetRolloverCertUsageFlags(int value) {
		try {
			sender.GetPath().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRolloverCertSignatureAlgorithm() {
		return sender.GetPath().GetSignatureAlgorithm();
	}

	/// <summary>
	/// Returns GetRequestUrl on the sender directly. GetSendMode calls the same-named member
	/// through the HttpRequestClient view.
	/// </summary>
	public string GetSignatureAlgorithm() {
		return sender.GetRequestUrl();
	}

	/// <summary>
	/// Writes the signing algorithm, which starts as sha-256. The MDN options string is left
	/// unchanged.
	/// </summary>
	public void SetSignatureAlgorithm(string value) {
		try {
			sender.SetSigningAlgorithm(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The signing slot is written through SetSigningCertificate and read back through GetHost().
	/// Null clears it, and ResetSigningCert installs an empty certificate.
	/// </summary>
	public void ClearSigningCert() {
		try {
			sender.SetSigningCertificate(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetSigningCert() {
		try {
			sender.SetSigningCertificate(new CertificateManager2());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(string encoded) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(encoded));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the encoded bytes before building the signing certificate.
	/// </summary>
	public void SetSigningCert(byte[] encoded) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, string store, string storePassword, string subject) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, string store, string storePassword, string subject, string configuration) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			sender.SetSigningCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The signing certificate fields are reached through GetHost() on every call.
	/// </summary>
	public string GetSigningCertNotAfter() {
		return sender.GetHost().GetNotAfter();
	}

	public byte[] GetSigningCertEncoded() {
		return sender.GetHost().GetPublicBytes();
	}

	/// <summary>
	/// Writes a clone of value as the signing certificate's key data.
	/// </summary>
	public void SetSigningCertEncoded(byte[] value) {
		try {
			sender.GetHost().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCertEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetHost().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCertEncodedText(string value) {
		try {
			sender.GetHost().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertNotBefore() {
		return sender.GetHost().GetNotBefore();
	}

	public string GetSigningCertExtKeyUsage() {
		return sender.GetHost().GetExtKeyUsage();
	}

	public void SetSigningCertExtKeyUsage(string value) {
		try {
			sender.GetHost().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertFingerprint() {
		return sender.GetHost().GetMd5Fingerprint();
	}

	public string GetSigningCertCommonName() {
		return sender.GetHost().GetCommonName();
	}

	public string GetSigningCertPrivateKey() {
		return sender.GetHost().GetPrivateKeyExport();
	}

	public bool GetSigningCertHasPrivateKey() {
		return sender.GetHost().HasPrivateKey();
	}

	public string GetSigningCertPrivateKeyInfo() {
		return sender.GetHost().GetPrivateKeyInfo();
	}

	public string GetSigningCertPrivateKeyXml() {
		return sender.GetHost().GetPrivateKeyExportXml();
	}

	public string GetSigningCertKeyAlgorithm() {
		return sender.GetHost().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the signing certificate.
	/// </summary>
	public void SetSigningCertKeyPassword(string value) {
		try {
			sender.GetHost().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSigningCertVersion() {
		return sender.GetHost().GetVersion();
	}

	public string GetSigningCertSerialNumber() {
		return sender.GetHost().GetSerialNumber();
	}

	public string GetSigningCertSignature() {
		return sender.GetHost().GetSignature();
	}

	public byte[] GetSigningCertStore() {
		return sender.GetHost().GetCertData();
	}

	public void SetSigningCertStore(byte[] value) {
		try {
			sender.GetHost().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCertStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetHost().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCertStoreText(string value) {
		try {
			sender.GetHost().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertStorePassword() {
		return sender.GetHost().GetStorePassword();
	}

	public void SetSigningCertStorePassword(string value) {
		try {
			sender.GetHost().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSigningCertStoreType() {
		return sender.GetHost().GetStoreType();
	}

	/// <summary>
	/// Same 0 to 22 plus 99 table, for the signing certificate's store type.
	/// </summary>
	public string GetSigningCertStoreTypeName() {
		try {
			int value = this.GetSigningCertStoreType();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSigningCertStoreType(int value) {
		try {
			sender.GetHost().SetStoreType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: bcfksblob upper-cases to BCFKSBLOB and writes 22 to the signing certificate.
	/// </summary>
	public void SetSigningCertStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": SetSigningCertStoreType(0); break;
				case "MACHINE": SetSigningCertStoreType(1); break;
				case "PFXFILE": SetSigningCertStoreType(2); break;
				case "PFXBLOB": SetSigningCertStoreType(3); break;
				case "JKSFILE": SetSigningCertStoreType(4); break;
				case "JKSBLOB": SetSigningCertStoreType(5); break;
				case "PEMKEY_FILE": SetSigningCertStoreType(6); break;
				case "PEMKEY_BLOB": SetSigningCertStoreType(7); break;
				case "PUBLIC_KEY_FILE": SetSigningCertStoreType(8); break;
				case "PUBLIC_KEY_BLOB": SetSigningCertStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": SetSigningCertStoreType(10); break;
				case "P7BFILE": SetSigningCertStoreType(11); break;
				case "P7BBLOB": SetSigningCertStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": SetSigningCertStoreType(13); break;
				case "PPKFILE": SetSigningCertStoreType(14); break;
				case "PPKBLOB": SetSigningCertStoreType(15); break;
				case "XMLFILE": SetSigningCertStoreType(16); break;
				case "XMLBLOB": SetSigningCertStoreType(17); break;
				case "JWKFILE": SetSigningCertStoreType(18); break;
				case "JWKBLOB": SetSigningCertStoreType(19); break;
				case "SECURITY_KEY": SetSigningCertStoreType(20); break;
				case "BCFKSFILE": SetSigningCertStoreType(21); break;
				case "BCFKSBLOB": SetSigningCertStoreType(22); break;
				case "AUTO": SetSigningCertStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertSubject() {
		return sender.GetHost().GetSubjectNameText();
	}

	public void SetSigningCertSubject(string value) {
		try {
			sender.GetHost().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertSubjectAltNames() {
		return sender.GetHost().GetSubjectAltNames();
	}

	public string GetSigningCertKeyHash() {
		return sender.GetHost().GetSubjectKeyHash();
	}

	public string GetSigningCertSubjectText() {
		return sender.GetHost().GetSubjectText();
	}

	public string GetSigningCertIssuerHash() {
		return sender.GetHost().GetIssuerHash();
	}

	public string GetSigningCertUsage() {
		return sender.GetHost().GetKeyUsageName();
	}

	public void SetSigningCertUsage(string value) {
		try {
			sender.GetHost().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSigningCertUsageFlags() {
		return sender.GetHost().GetKeyUsageFlags();
	}

	public void SetSigningCertUsageFlags(int value) {
		try {
			sender.GetHost().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSigningCertSignatureAlgorithm() {
		return sender.GetHost().GetSignatureAlgorithm();
	}

	/// <summary>
	/// The SSL slot is written through SetSslCertificate and read through GetSslCertificate(). It
	/// uses the same clear, reset and build pattern as the other certificate slots.
	/// </summary>
	public void ClearSslCert() {
		try {
			sender.SetSslCertificate(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ResetSslCert() {
		try {
			sender.SetSslCertificate(new CertificateManager2());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(string encoded) {
		try {
			sender.SetSslCertificate(new CertificateManager2(encoded));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the encoded bytes before building the SSL certificate.
	/// </summary>
	public void SetSslCert(byte[] encoded) {
		try {
			sender.SetSslCertificate(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, string store, string storePassword, string subject) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, string store, string storePassword, string subject, string configuration) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			sender.SetSslCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The SSL certificate fields are looked up through GetSslCertificate() on each call.
	/// </summary>
	public string GetSslCertNotAfter() {
		return sender.GetSslCertificate().GetNotAfter();
	}

	public byte[] GetSslCertEncoded() {
		return sender.GetSslCertificate().GetPublicBytes();
	}

	public void SetSslCertEncoded(byte[] value) {
		try {
			sender.GetSslCertificate().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetSslCertificate().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertEncodedText(string value) {
		try {
			sender.GetSslCertificate().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertNotBefore() {
		return sender.GetSslCertificate().GetNotBefore();
	}

	public string GetSslCertExtKeyUsage() {
		return sender.GetSslCertificate().GetExtKeyUsage();
	}

	public void SetSslCertExtKeyUsage(string value) {
		try {
			sender.GetSslCertificate().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertFingerprint() {
		return sender.GetSslCertificate().GetMd5Fingerprint();
	}

	public string GetSslCertCommonName() {
		return sender.GetSslCertificate().GetCommonName();
	}

	public string GetSslCertPrivateKey() {
		return sender.GetSslCertificate().GetPrivateKeyExport();
	}

	public bool GetSslCertHasPrivateKey() {
		return sender.GetSslCertificate().HasPrivateKey();
	}

	public string GetSslCertPrivateKeyInfo() {
		return sender.GetSslCertificate().GetPrivateKeyInfo();
	}

	public string GetSslCertPrivateKeyXml() {
		return sender.GetSslCertificate().GetPrivateKeyExportXml();
	}

	public string GetSslCertKeyAlgorithm() {
		return sender.GetSslCertificate().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the SSL certificate.
	/// </summary>
	public void SetDecryptionKeyName(string value) {
		try {
			sender.GetSslCertificate().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSslCertVersion() {
		return sender.GetSslCertificate().GetVersion();
	}

	public string GetSslCertSerialNumber() {
		return sender.GetSslCertificate().GetSerialNumber();
	}

	public string GetSslCertSignature() {
		return sender.GetSslCertificate().GetSignature();
	}

	public byte[] GetSslCertStoreBytes() {
		return sender.GetSslCertificate().GetCertData();
	}

	public void SetSslCertStore(byte[] value) {
		try {
			sender.GetSslCertificate().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetSslCertificate().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertStoreText(string value) {
		try {
			sender.GetSslCertificate().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertKeyStorePassword() {
		return sender.GetSslCertificate().GetStorePassword();
	}

	public void SetSslCertKeyStorePassword(string value) {
		try {
			sender.GetSslCertificate().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSslCertKeyStoreType() {
		return sender.GetSslCertificate().GetStoreType();
	}

	/// <summary>
	/// Same store type table, read from the SSL certificate. For example, 0 gives USER and 1 gives
	/// MACHINE.
	/// </summary>
	public string GetSslCertKeyStoreTypeName() {
		try {
			int value = GetSslCertKeyStoreType();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetSslCertKeyStoreType(int value) {
		try {
			sender.GetSslCertificate().SetStoreType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: machine upper-cases to MACHINE and writes 1 to the SSL certificate.
	/// </summary>
	public void SetSslCertKeyStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": SetSslCertKeyStoreType(0); break;
				case "MACHINE": SetSslCertKeyStoreType(1); break;
				case "PFXFILE": SetSslCertKeyStoreType(2); break;
				case "PFXBLOB": SetSslCertKeyStoreType(3); break;
				case "JKSFILE": SetSslCertKeyStoreType(4); break;
				case "JKSBLOB": SetSslCertKeyStoreType(5); break;
				case "PEMKEY_FILE": SetSslCertKeyStoreType(6); break;
				case "PEMKEY_BLOB": SetSslCertKeyStoreType(7); break;
				case "PUBLIC_KEY_FILE": SetSslCertKeyStoreType(8); break;
				case "PUBLIC_KEY_BLOB": SetSslCertKeyStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": SetSslCertKeyStoreType(10); break;
				case "P7BFILE": SetSslCertKeyStoreType(11); break;
				case "P7BBLOB": SetSslCertKeyStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": SetSslCertKeyStoreType(13); break;
				case "PPKFILE": SetSslCertKeyStoreType(14); break;
				case "PPKBLOB": SetSslCertKeyStoreType(15); break;
				case "XMLFILE": SetSslCertKeyStoreType(16); break;
				case "XMLBLOB": SetSslCertKeyStoreType(17); break;
				case "JWKFILE": SetSslCertKeyStoreType(18); break;
				case "JWKBLOB": SetSslCertKeyStoreType(19); break;
				case "SECURITY_KEY": SetSslCertKeyStoreType(20); break;
				case "BCFKSFILE": SetSslCertKeyStoreType(21); break;
				case "BCFKSBLOB": SetSslCertKeyStoreType(22); break;
				case "AUTO": SetSslCertKeyStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertSubjectName() {
		return sender.GetSslCertificate().GetSubjectNameText();
	}

	public void SetSslCertSubjectName(string value) {
		try {
			sender.GetSslCertificate().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertSubjectAltNames() {
		return sender.GetSslCertificate().GetSubjectAltNames();
	}

	public string GetSslCertKeyHash() {
		return sender.GetSslCertificate().GetSubjectKeyHash();
	}

	public string GetSslCertSubjectText() {
		return sender.GetSslCertificate().GetSubjectText();
	}

	public string GetSslCertIssuerHash() {
		return sender.GetSslCertificate().GetIssuerHash();
	}

	public string GetSslCertUsage() {
		return sender.GetSslCertificate().GetKeyUsageName();
	}

	public void SetSslCertUsage(string value) {
		try {
			sender.GetSslCertificate().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetSslCertUsageFlags() {
		return sender.GetSslCertificate().GetKeyUsageFlags();
	}

	public void SetSslCertUsageFlags(int value) {
		try {
			sender.GetSslCertificate().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetSslCertSignatureAlgorithm() {
		return sender.GetSslCertificate().GetSignatureAlgorithm();
	}

	/// <summary>
	/// Clears the server certificate slot by passing null to SetServerCertificate. Its fields are
	/// read back through GetServerCertificate().
	/// </summary>
	public void ClearCompression() {
		try {
			sender.SetServerCertificate(null);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Installs an empty CertificateManager2 as the server certificate.
	/// </summary>
	public void ResetCompression() {
		try {
			sender.SetServerCertificate(new CertificateManager2());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetDecryptionKeyString(string encoded) {
		try {
			sender.SetServerCertificate(new CertificateManager2(encoded));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Clones the encoded bytes before building the server certificate.
	/// </summary>
	public void SetDecryptionKeyBytes(byte[] encoded) {
		try {
			sender.SetServerCertificate(new CertificateManager2(encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, string store, string storePassword, string subject) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, string store, string storePassword, string subject, string configuration) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, string store, string storePassword, byte[] encoded) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, byte[] store, string storePassword, string subject) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, byte[] store, string storePassword, string subject, string configuration) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, subject, configuration));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
		try {
			sender.SetServerCertificate(new CertificateManager2(storeType, store == null ? null : (byte[])store.Clone(), storePassword, encoded == null ? null : (byte[])encoded.Clone()));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The server certificate accessors reach it through GetServerCertificate() on each call.
	/// </summary>
	public string GetCompressionData() {
		return sender.GetServerCertificate().GetNotAfter();
	}

	public byte[] GetCompressionBytes() {
		return sender.GetServerCertificate().GetPublicBytes();
	}

	/// <summary>
	/// Writes a clone of value as the server certificate's key data.
	/// </summary>
	public void SetServerCertEncoded(byte[] value) {
		try {
			sender.GetServerCertificate().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCertEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetServerCertificate().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCertEncodedText(string value) {
		try {
			sender.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionText() {
		return sender.GetServerCertificate().GetNotBefore();
	}

	public string GetCompressionAlgorithm() {
		return sender.GetServerCertificate().GetExtKeyUsage();
	}

	public void SetServerCertExtKeyUsage(string value) {
		try {
			sender.GetServerCertificate().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionLevel() {
		return sender.GetServerCertificate().GetMd5Fingerprint();
	}

	public string GetCompressionMethod() {
		return sender.GetServerCertificate().GetCommonName();
	}

	public string GetCompressionEnabled() {
		return sender.GetServerCertificate().GetPrivateKeyExport();
	}

	public bool GetServerCertHasPrivateKey() {
		return sender.GetServerCertificate().HasPrivateKey();
	}

	public string GetCompressionMode() {
		return sender.GetServerCertificate().GetPrivateKeyInfo();
	}

	public string GetCompressionFlags() {
		return sender.GetServerCertificate().GetPrivateKeyExportXml();
	}

	public string GetCompressionFormat() {
		return sender.GetServerCertificate().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the server certificate.
	/// </summary>
	public void SetServerCertKeyPassword(string value) {
		try {
			sender.GetServerCertificate().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetCompressionSize() {
		return sender.GetServerCertificate().GetVersion();
	}

	public string GetCompressionOptions() {
		return sender.GetServerCertificate().GetSerialNumber();
	}

	public string GetCompressionProfile() {
		return sender.GetServerCertificate().GetSignature();
	}

	public byte[] GetCompressionTrailer() {
		return sender.GetServerCertificate().GetCertData();
	}

	public void SetServerCertStore(byte[] value) {
		try {
			sender.GetServerCertificate().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCertStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetServerCertificate().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCertStoreText(string value) {
		try {
			sender.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionHeader() {
		return sender.GetServerCertificate().GetStorePassword();
	}

	public void SetServerCertStorePassword(string value) {
		try {
			sender.GetServerCertificate().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetCompressionTypeValue() {
		return sender.GetServerCertificate().GetStoreType();
	}

	/// <summary>
	/// Same store type table for the server certificate; a code of 99 reads back as AUTO.
	/// </summary>
	public string GetCompressionTypeName() {
		try {
			int value = GetCompressionTypeValue();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetServerCertStoreType(int value) {
		try {
			sender.GetServerCertificate().SetStoreType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: pfxblob upper-cases to PFXBLOB and writes 3 to the server certificate.
	/// </summary>
	public void SetServerCertStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": SetServerCertStoreType(0); break;
				case "MACHINE": SetServerCertStoreType(1); break;
				case "PFXFILE": SetServerCertStoreType(2); break;
				case "PFXBLOB": SetServerCertStoreType(3); break;
				case "JKSFILE": SetServerCertStoreType(4); break;
				case "JKSBLOB": SetServerCertStoreType(5); break;
				case "PEMKEY_FILE": SetServerCertStoreType(6); break;
				case "PEMKEY_BLOB": SetServerCertStoreType(7); break;
				case "PUBLIC_KEY_FILE": SetServerCertStoreType(8); break;
				case "PUBLIC_KEY_BLOB": SetServerCertStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": SetServerCertStoreType(10); break;
				case "P7BFILE": SetServerCertStoreType(11); break;
				case "P7BBLOB": SetServerCertStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": SetServerCertStoreType(13); break;
				case "PPKFILE": SetServerCertStoreType(14); break;
				case "PPKBLOB": SetServerCertStoreType(15); break;
				case "XMLFILE": SetServerCertStoreType(16); break;
				case "XMLBLOB": SetServerCertStoreType(17); break;
				case "JWKFILE": SetServerCertStoreType(18); break;
				case "JWKBLOB": SetServerCertStoreType(19); break;
				case "SECURITY_KEY": SetServerCertStoreType(20); break;
				case "BCFKSFILE": SetServerCertStoreType(21); break;
				case "BCFKSBLOB": SetServerCertStoreType(22); break;
				case "AUTO": SetServerCertStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionNotes() {
		return sender.GetServerCertificate().GetSubjectNameText();
	}

	public void SetServerCertSubject(string value) {
		try {
			sender.GetServerCertificate().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionLabel() {
		return sender.GetServerCertificate().GetSubjectAltNames();
	}

	public string GetCompressionTag() {
		return sender.GetServerCertificate().GetSubjectKeyHash();
	}

	public string GetCompressionVersion() {
		return sender.GetServerCertificate().GetSubjectText();
	}

	public string GetCompressionPath() {
		return sender.GetServerCertificate().GetIssuerHash();
	}

	public string GetCompressionUrl() {
		return sender.GetServerCertificate().GetKeyUsageName();
	}

	public void SetServerCertUsage(string value) {
		try {
			sender.GetServerCertificate().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetServerCertUsageFlags() {
		return sender.GetServerCertificate().GetKeyUsageFlags();
	}

	public void SetServerCertUsageFlags(int value) {
		try {
			sender.GetServerCertificate().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetCompressionStatus() {
		return sender.GetServerCertificate().GetSignatureAlgorithm();
	}

	/// <summary>
	/// The remote certificate has no Clear, Reset or Set overloads in this class. Its fields are
	/// only read or edited in place through GetRemoteCertificate().
	/// </summary>
	public string GetRecipientData() {
		return sender.GetRemoteCertificate().GetNotAfter();
	}

	public byte[] GetRecipientBytes() {
		return sender.GetRemoteCertificate().GetPublicBytes();
	}

	/// <summary>
	/// Writes a clone of value as the remote certificate's key data.
	/// </summary>
	public void SetAcceptedServerCertEncoded(byte[] value) {
		try {
			sender.GetRemoteCertificate().SetKeyData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetAcceptedServerCertEncodedRange(byte[] data, int offset, int length) {
		try {
			sender.GetRemoteCertificate().SetKeyData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetAcceptedServerCertEncodedText(string value) {
		try {
			sender.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientText() {
		return sender.GetRemoteCertificate().GetNotBefore();
	}

	public string GetRecipientAlgorithm() {
		return sender.GetRemoteCertificate().GetExtKeyUsage();
	}

	public void SetAcceptedServerCertExtKeyUsage(string value) {
		try {
			sender.GetRemoteCertificate().SetExtKeyUsage(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientName() {
		return sender.GetRemoteCertificate().GetMd5Fingerprint();
	}

	public string GetRecipientEmail() {
		return sender.GetRemoteCertificate().GetCommonName();
	}

	public string GetRecipientAddress() {
		return sender.GetRemoteCertificate().GetPrivateKeyExport();
	}

	public bool GetRecipientEnabled() {
		return sender.GetRemoteCertificate().HasPrivateKey();
	}

	public string GetRecipientMode() {
		return sender.GetRemoteCertificate().GetPrivateKeyInfo();
	}

	public string GetRecipientFlags() {
		return sender.GetRemoteCertificate().GetPrivateKeyExportXml();
	}

	public string GetRecipientFormat() {
		return sender.GetRemoteCertificate().GetKeyAlgorithmName();
	}

	/// <summary>
	/// Applies value through SetStorePasswordIfOpen on the remote certificate.
	/// </summary>
	public void SetAcceptedServerCertKeyPassword(string value) {
		try {
			sender.GetRemoteCertificate().SetStorePasswordIfOpen(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRecipientSize() {
		return sender.GetRemoteCertificate().GetVersion();
	}

	public string GetRecipientOptions() {
		return sender.GetRemoteCertificate().GetSerialNumber();
	}

	public string GetRecipientProfile() {
		return sender.GetRemoteCertificate().GetSignature();
	}

	public byte[] GetRecipientTrailer() {
		return sender.GetRemoteCertificate().GetCertData();
	}

	public void SetAcceptedServerCertStore(byte[] value) {
		try {
			sender.GetRemoteCertificate().SetCertData(value == null ? null : (byte[])value.Clone());
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetAcceptedServerCertStoreRange(byte[] data, int offset, int length) {
		try {
			sender.GetRemoteCertificate().SetCertData(StringHelper.Slice(data, offset, length));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetAcceptedServerCertStoreText(string value) {
		try {
			sender.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientHeader() {
		return sender.GetRemoteCertificate().GetStorePassword();
	}

	public void SetAcceptedServerCertStorePassword(string value) {
		try {
			sender.GetRemoteCertificate().SetStorePassword(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetRecipientTypeValue() {
		return sender.GetRemoteCertificate().GetStoreType();
	}

	/// <summary>
	/// Same store type table for the remote certificate; 16 gives XMLFILE.
	/// </summary>
	public string GetRecipientTypeName() {
		try {
			int value = GetRecipientTypeValue();
			switch (value) {
				case 0: return "USER";
				case 1: return "MACHINE";
				case 2: return "PFXFILE";
				case 3: return "PFXBLOB";
				case 4: return "JKSFILE";
				case 5: return "JKSBLOB";
				case 6: return "PEMKEY_FILE";
				case 7: return "PEMKEY_BLOB";
				case 8: return "PUBLIC_KEY_FILE";
				case 9: return "PUBLIC_KEY_BLOB";
				case 10: return "SSHPUBLIC_KEY_BLOB";
				case 11: return "P7BFILE";
				case 12: return "P7BBLOB";
				case 13: return "SSHPUBLIC_KEY_FILE";
				case 14: return "PPKFILE";
				case 15: return "PPKBLOB";
				case 16: return "XMLFILE";
				case 17: return "XMLBLOB";
				case 18: return "JWKFILE";
				case 19: return "JWKBLOB";
				case 20: return "SECURITY_KEY";
				case 21: return "BCFKSFILE";
				case 22: return "BCFKSBLOB";
				case 99: return "AUTO";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SetAcceptedServerCertStoreType(int value) {
		try {
			sender.GetRemoteCertificate().SetStoreType(value);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Trace: security_key upper-cases to SECURITY_KEY and writes 20 to the remote certificate.
	/// </summary>
	public void SetAcceptedServerCertStoreTypeName(string value) {
		try {
			if (value == null) throw new PgpException("The Enum string value can't be null.");
			switch (value.ToUpper()) {
				case "USER": SetAcceptedServerCertStoreType(0); break;
				case "MACHINE": SetAcceptedServerCertStoreType(1); break;
				case "PFXFILE": SetAcceptedServerCertStoreType(2); break;
				case "PFXBLOB": SetAcceptedServerCertStoreType(3); break;
				case "JKSFILE": SetAcceptedServerCertStoreType(4); break;
				case "JKSBLOB": SetAcceptedServerCertStoreType(5); break;
				case "PEMKEY_FILE": SetAcceptedServerCertStoreType(6); break;
				case "PEMKEY_BLOB": SetAcceptedServerCertStoreType(7); break;
				case "PUBLIC_KEY_FILE": SetAcceptedServerCertStoreType(8); break;
				case "PUBLIC_KEY_BLOB": SetAcceptedServerCertStoreType(9); break;
				case "SSHPUBLIC_KEY_BLOB": SetAcceptedServerCertStoreType(10); break;
				case "P7BFILE": SetAcceptedServerCertStoreType(11); break;
				case "P7BBLOB": SetAcceptedServerCertStoreType(12); break;
				case "SSHPUBLIC_KEY_FILE": SetAcceptedServerCertStoreType(13); break;
				case "PPKFILE": SetAcceptedServerCertStoreType(14); break;
				case "PPKBLOB": SetAcceptedServerCertStoreType(15); break;
				case "XMLFILE": SetAcceptedServerCertStoreType(16); break;
				case "XMLBLOB": SetAcceptedServerCertStoreType(17); break;
				case "JWKFILE": SetAcceptedServerCertStoreType(18); break;
				case "JWKBLOB": SetAcceptedServerCertStoreType(19); break;
				case "SECURITY_KEY": SetAcceptedServerCertStoreType(20); break;
				case "BCFKSFILE": SetAcceptedServerCertStoreType(21); break;
				case "BCFKSBLOB": SetAcceptedServerCertStoreType(22); break;
				case "AUTO": SetAcceptedServerCertStoreType(99); break;
				default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientNotes() {
		return sender.GetRemoteCertificate().GetSubjectNameText();
	}

	public void SetAcceptedServerCertSubject(string value) {
		try {
			sender.GetRemoteCertificate().SetKeyAlias(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientLabel() {
		return sender.GetRemoteCertificate().GetSubjectAltNames();
	}

	public string GetRecipientTag() {
		return sender.GetRemoteCertificate().GetSubjectKeyHash();
	}

	public string GetRecipientVersion() {
		return sender.GetRemoteCertificate().GetSubjectText();
	}

	public string GetRecipientPath() {
		return sender.GetRemoteCertificate().GetIssuerHash();
	}

	public string GetRecipientUrl() {
		return sender.GetRemoteCertificate().GetKeyUsageName();
	}

	public void SetAcceptedServerCertUsage(string value) {
		try {
			sender.GetRemoteCertificate().SetKeyUsageName(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public int GetAcceptedServerCertUsageFlags() {
		return sender.GetRemoteCertificate().GetKeyUsageFlags();
	}

	public void SetAcceptedServerCertUsageFlags(int value) {
		try {
			sender.GetRemoteCertificate().SetKeyUsageFlags(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetRecipientStatus() {
		return sender.GetRemoteCertificate().GetSignatureAlgorithm();
	}

	/// <summary>
	/// Returns the inner GetAllowCompression string unchanged.
	/// </summary>
	public string GetTransportSettings() {
		return sender.GetAllowCompression();
	}

	/// <summary>
	/// Replaces the subject, which the constructor set to an empty string.
	/// </summary>
	public void SetSubject(string value) {
		try {
			sender.SetSubject(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Returns the timeout in seconds, 60 unless SetTimeoutSeconds changed it.
	/// </summary>
	public int GetRetryCount() {
		return sender.GetTimeoutSeconds();
	}

	public void SetTimeoutSeconds(int value) {
		try {
			sender.SetTimeoutSeconds(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Reads GetRequestUrl through the HttpRequestClient view. SetUrl writes the sender's URL,
	/// which starts empty.
	/// </summary>
	public string GetSendMode() {
		return ((HttpRequestClient)sender).GetRequestUrl();
	}

	public void SetUrl(string value) {
		try {
			sender.SetUrl(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// The two boolean getters here read request-recording state that no member of this class sets.
	/// </summary>
	public bool GetAutoConfigure() {
		return sender.GetRequestRecordingText();
	}

	public void SetUseOaep(bool value) {
		try {
			sender.SetUseOaep(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public bool GetIgnoreErrors() {
		return sender.IsRequestRecording();
	}

	public void SetUsePss(bool value) {
		try {
			sender.SetUsePss(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public string GetUserAgent() {
		return ((HttpRequestClient)sender).GetUserAgent();
	}

	public void SetUserAgent(string value) {
		try {
			sender.SetUserAgent(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Hands the configuration string to ApplyConfig and returns the string it produces. Unlike the
	/// plain getters, it translates a PgpException into CryptoException.
	/// </summary>
	public string GetSessionValue(string configuration) {
		try {
			return sender.ApplyConfig(configuration);
		} catch (PgpException ex) {
		throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls PauseBriefly on the inner sender and translates a PgpException into CryptoException.
	/// </summary>
	public void Connect() {
		try {
			sender.PauseBriefly();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls Interrupt on the inner sender, with the same exception translation.
	/// </summary>
	public void Disconnect() {
		try {
			sender.Interrupt();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls SendMessage on the inner sender; a PgpException it raises arrives as CryptoException.
	/// </summary>
	public void Send() {
		try {
			sender.SendMessage();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls OnSendCompleted on the inner sender and translates a PgpException.
	/// </summary>
	public void Receive() {
		try {
			sender.OnSendCompleted();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Delegates to the inner Reset. The event sink is held by this wrapper and is not reset by
	/// this call.
	/// </summary>
	public void Reset() {
		try {
			sender.Reset();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls ResumeSend on the inner sender.
	/// </summary>
	public void Flush() {
		try {
			sender.ResumeSend();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Passes value to the inner SendCemRequest, as SendCemResponse below does for its own call.
	/// </summary>
	public void SendCemRequest(string value) {
		try {
			sender.SendCemRequest(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void SendCemResponse(string value) {
		try {
			sender.SendCemResponse(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Forwards the name and value pair to AddCustomHeader.
	/// </summary>
	public void SetSessionValue(string name, string value) {
		try {
			sender.AddCustomHeader(name, value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	public void ApplyPartnerProfile(string value) {
		try {
			sender.ApplyPartnerProfile(value);
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Calls GetResponseBytes as a statement, so nothing from it is returned to the caller.
	/// </summary>
	public void Process() {
		try {
			sender.GetResponseBytes();
		} catch (PgpException ex) {
			throw new CryptoException(ex);
		}
	}

	/// <summary>
	/// Relays the code and description to the sink's OnStatus, or drops them when no sink is set.
	/// Because the method is virtual, a subclass can handle events without any sink.
	/// </summary>
	public virtual void WriteEventCode(int code, string description) {
		if (eventSink != null) {
			eventSink.OnStatus(code, description);
		}
	}

	/// <summary>
	/// Relays to the sink's OnWarning with the same null check.
	/// </summary>
	public virtual void WriteEventText(int code, string description) {
		if (eventSink != null) {
			eventSink.OnWarning(code, description);
		}
	}

	/// <summary>
	/// Relays a single integer to the sink's OnTimeout.
	/// </summary>
	public virtual void WriteEventFlag(int value) {
		if (eventSink != null) {
			eventSink.OnTimeout(value);
		}
	}

	/// <summary>
	/// Relays the code and description to the sink's OnError. Nothing is rethrown here, so error
	/// events are delivered only through the sink.
	/// </summary>
	public virtual void WriteEventLabel(int code, string description) {
		if (eventSink != null) {
			eventSink.OnError(code, description);
		}
	}

	/// <summary>
	/// Relays a name and value pair to the sink's OnLogin.
	/// </summary>
	public virtual void WriteEventPair(string name, string value) {
		if (eventSink != null) {
			eventSink.OnLogin(name, value);
		}
	}

	/// <summary>
	/// Hands data to the sink's OnPayload without copying, so the sink and the caller share the
	/// same array.
	/// </summary>
	public virtual void WriteEventBytes(string name, byte[] data) {
		if (eventSink != null) {
			eventSink.OnPayload(name, data);
		}
	}

	/// <summary>
	/// Relays six cookie-shaped values, with secure as a bool, to the sink's OnConnect.
	/// </summary>
	public virtual void WriteEventRecord(string name, string value, string expires, string domain, string path, bool secure) {
		if (eventSink != null) {
			eventSink.OnConnect(name, value, expires, domain, path, secure);
		}
	}

	/// <summary>
	/// flags is an array, so a sink that writes into it changes the same array the caller of
	/// ForwardBlob holds. This is the only way information flows back to the caller.
	/// </summary>
	public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags) {
		if (eventSink != null) {
			eventSink.OnRecord(data, first, second, third, flags);
		}
	}

	/// <summary>
	/// Relays a single message string to the sink's OnNotice.
	/// </summary>
	public virtual void ForwardMessage(string message) {
		if (eventSink != null) {
			eventSink.OnNotice(message);
		}
	}

	/// <summary>
	/// Relays an integer count to the sink's OnRetry.
	/// </summary>
	public virtual void WriteEventCount(int value) {
		if (eventSink != null) {
			eventSink.OnRetry(value);
		}
	}

	/// <summary>
	/// Relays the kind, a long position, a percent and the data block to the sink's OnBlock. data
	/// is passed through without copying.
	/// </summary>
	public virtual void WriteEventBuffer(int kind, long position, int percent, byte[] data) {
		if (eventSink != null) {
			eventSink.OnBlock(kind, position, percent, data);
		}
	}

}
}
