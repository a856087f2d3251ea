/*
 * Builds and parses RNIF business messages in two layouts, selected by rnifVersion: 0 is a
 * binary-framed 1.1 message held in rawMessage, and 1 is a nested multipart 2.0 HTTP body held in
 * httpBody. The preamble, delivery header and service header objects hold the message fields. Most
 * public accessors simply forward to one of those objects, and several setters write the same
 * value to two of them so that either layout sees it. BuildMessage serializes those objects into
 * parts, optionally encrypting the payload and signing the message through the shared smime
 * object. For version 1, parsing must be done in order: ParseResponse first fills messageEntity
 * and the preamble and delivery header, then ParseMessage reads the payload, service header,
 * content and attachments from messageEntity.
 */
using System;
using System.IO;

namespace Ixvazo
{
  /// <summary>
  /// Holds one message's headers, payload text, attachments and security settings. The same
  /// instance is reused for building and for parsing, and ResetState returns it to an empty state
  /// between uses.
  /// </summary>
  internal sealed class RnifMessage : ExpectSession {
    private const int ModeEncrypted = 0;
    private const int ModeSigned = 1;
    private const int ModeCompressed = 2;
    private const int OrderUnsigned = 0;
    private const int OrderPlain = 1;
    private const int OrderSignedAndCompressed = 2;
    private const int OrderCompressedAndSigned = 3;
    /// <summary>
    /// Content-ID prefixes and part header texts. The build methods write the same strings inline
    /// where they assemble parts.
    /// </summary>
    private const string PreambleIdPrefix = "preamble";
    private const string DeliveryHeaderIdPrefix = "delivery-header";
    private const string ServiceHeadersIdPrefix = "service-headers";
    private const string ServiceContentIdPrefix = "service-content";
    private const string ServiceAttachmentIdPrefix = "service-attachment";
    private const string MessageBoundary = "boundary-IPWRNIF-Msg";
    private const string PayloadBoundary = "boundary-IPWRNIF-Payload";
    private const string HttpBodyBoundary = "boundary-IPWRNIF-HTTP-Body";
    private const string PreambleHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-Description: RosettaNet-Preamble-Header\r\nContent-ID: ";
    private const string ServiceHeaderHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-Description: RosettaNet-Service-Header\r\nContent-ID: ";
    private const string ServiceContentHeaders = "Content-Type: application/XML; charset=utf-8\r\nContent-Location: RN-Service-Content\r\nContent-Description: RosettaNet-Service-Content\r\nContent-ID: ";
    private const string DeliveryHeaderHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-Description: RosettaNet-Delivery-Header\r\nContent-ID: ";
    private const string PayloadContainerHeaderStart = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=";
    private const string MessageContainerHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n";
    private const string HttpBodyHeaderStart = "Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=";
    private const string LegacyPreambleHeaders = "Content-Type: Application/XML; RNSubType=\"preamble-header\"\r\nContent-Description: Preamble of business message";
    private const string LegacyServiceHeaderHeaders = "Content-Type: Application/XML; RNSubType=\"service-header\"\r\nContent-Description: Service headr of business message";
    private const string LegacyServiceContentHeaders = "Content-Type: Application/XML; RNSubType=\"service-content\"\r\nContent-Description: Service content of business message";
    private const string LegacyMessageHeader = "MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\tboundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\nContent-Description: RosettaNet business message";
    private const string BusinessMessageDescription = "Content-Description: This is the RosettaNet Business Message.\r\n";
    private const string SignedBusinessMessageDescription = "Content-Description: This is a Signed RosettaNet Business Message.\r\n";
    private const string PayloadDescription = "Content-Description: This is the payload.\r\n";
    private const string PayloadContainerDescription = "Content-Description: This is the payload container.\r\n";

    private RnifPreamble		    preamble;
    /// <summary>
    /// Carries the delivery-layer fields. These are written only into version 1 messages, and the
    /// version 1 getters read them.
    /// </summary>
    private DeliveryHeaderWriter		    deliveryHeader;			// internal RosettaNet Delivery Layer
    private ServiceHeaderMessage		    serviceHeader;
    /// <summary>
    /// Shared S/MIME helper that is used for payload encryption, message signing, decryption and
    /// signature checks. Its input, output and header settings are overwritten before each
    /// operation.
    /// </summary>
    private SmimeMessage 	    smime;				// internal Signature
    /// <summary>
    /// Outer HTTP body for version 1. It is rebuilt by BuildRnif20Message and filled from
    /// SetRawMessage before parsing.
    /// </summary>
    private MimeDocument 	    httpBody;
    /// <summary>
    /// Receives the business message extracted by ParseRnif20Envelope. ParseRnif20Payload reads its
    /// parts, so the envelope must be parsed first.
    /// </summary>
    private RnifPartEntity 	    messageEntity;
    /// <summary>
    /// Points at messageEntity, or at a new entity built from decrypted content when the payload
    /// was encrypted.
    /// </summary>
    private RnifPartEntity 	    payloadEntity;
    /// <summary>
    /// When true, Content-IDs and attachment IDs are wrapped in angle brackets.
    /// </summary>
    private bool 	    useAngleBrackets;
    /// <summary>
    /// Set through the PrependMessageWithCRLF config property and passed to
    /// httpBody.SetEmitLeadingNewline when a version 1 body is built.
    /// </summary>
    private bool 	    prependMessageWithCrlf;
    /// <summary>
    /// When true, ParseRnif20Payload throws 1240 if the service header arrives unencrypted, and
    /// passes the flag to smime during decryption.
    /// </summary>
    private bool 	    encryptionExpected;
    private bool 	    signatureExpected;
    
    /// <summary>
    /// Result data from the last signing or signature check. GetSignedContent turns a null value
    /// into an empty array.
    /// </summary>
    private byte[] signedContent = SecurityProvider.EmptyBytes;
    /// <summary>
    /// Layout of the version 1 payload, range 0 to 2 as enforced by SetEncryptionType. The
    /// constructor's ResetState call sets it to 0.
    /// </summary>
    private int encryptionType = 2;
    
    /// <summary>
    /// Despite the name, this holds the service content text: BuildRnif20Message and
    /// BuildRnif11Message write it as the service-content part, and the parse methods set it from
    /// that part.
    /// </summary>
    private string payloadName = "";
				
    private string outputFolder = "";			
    private string storageFolder = "";			
    /// <summary>
    /// 0 selects the 1.1 layout and 1 selects the 2.0 layout. CheckRnifVersion rejects any other
    /// value.
    /// </summary>
    private int rnifVersion = 1;
    /// <summary>
    /// Used only by the version 0 layout: BuildRnif11Message writes it and ParseRnif11Message reads
    /// it.
    /// </summary>
    private byte[] rawMessage = SecurityProvider.EmptyBytes;
    /// <summary>
    /// When true, a signed version 1 body must show multipart/signed in the value returned by
    /// httpBody.GetContentEncoding.
    /// </summary>
    private bool verifyContentType = true;
    /// <summary>
    /// Service header XML taken from the last parsed version 1 payload. ParseRnif20Payload and
    /// ResetState clear it.
    /// </summary>
    private string serviceHeaderText = "";

    /// <summary>
    ///   Creates a new instance.
    /// </summary>
    public RnifMessage(object n) : base(n) {
      serviceHeader = new ServiceHeaderMessage(n);
      deliveryHeader = new DeliveryHeaderWriter(n);
      preamble = new RnifPreamble(n);
      smime = new SmimeMessage((string)null, n);
      // Sets the session flag and makes SHA-256 the default digest before any caller setting is
      // applied.
      smime.SetSessionFlag(true);
      smime.SetDigestAlgorithmName("sha-256");
      httpBody = new MimeDocument((string)null, n);
      // Header folding is turned off so the hand-written multi-line header texts are kept exactly
      // as composed.
      httpBody.SetDontFoldHeaders(true);
      messageEntity = new RnifPartEntity(n);
      messageEntity.SetDontFoldHeaders(true);
      try
      {
        // Any exception from ResetState during construction is swallowed, so the instance is still
        // created.
        ResetState();
      } catch (Exception)
      {
      }
    }
		
    /// <summary>
    /// Returns the service header's attachment list. CheckAttachmentIndex takes its count from this
    /// list, and BuildRnif20Message reads the same list.
    /// </summary>
    public ObjectList GetSyncLock() {
	return serviceHeader.GetAttachments();
    }

    public string GetPayloadName() {return payloadName;}

    public int GetEncryptionType() {
	return encryptionType;
    }

    /// <summary>
    /// Returns the angle-bracket flag that SetUseMasterThread sets.
    /// </summary>
    public bool GetLastError() {return this.useAngleBrackets;}
    public void SetUseMasterThread(bool n) {
	this.useAngleBrackets = n;
    }

    public bool IsLegacyPlatformSecurity() {
	return preamble.GetContext();
    }
    /// <summary>
    /// Passes one flag to all three header objects.
    /// </summary>
    public void SetSynchronizeEvents(bool n) {
	preamble.SetPlatformSecurityApi(n);
	serviceHeader.SetIncludeDeclaration(n);
	deliveryHeader.SetPlatformSecurityApi(n);
    }

    /// <summary>
    /// Validates on every read, so a bad value stored by SetRnifVersion makes every
    /// version-dependent method throw 3004 until a valid value is set.
    /// </summary>
    private int GetRnifVersion() {
	CheckRnifVersion();
	return rnifVersion;
    }
    /// <summary>
    /// The value is stored before it is checked, so an out-of-range number is kept,
    /// CheckRnifVersion throws, and the header objects are not updated.
    /// </summary>
    public void SetRnifVersion(int n) {
	rnifVersion = n;
	CheckRnifVersion();
	preamble.SetRnifVersion(n);
	serviceHeader.SetRnifVersion(n);
	deliveryHeader.SetRnifVersion(n);
    }

    public bool GetActiveThread() {return encryptionExpected;}
    public void SetEncryptionExpected(bool n) {
	encryptionExpected = n;
    }

    public bool GetDelay() {
	return signatureExpected;
    }
    public void SetSignatureExpected(bool n) {
	signatureExpected = n;
    }

    public string GetSignedContentType() {
	return smime.GetEncryptionAlgorithm();
    }

    /// <summary>
    /// Returns the first certificate in smime's encryption list, or null when the list is empty.
    /// SetSigningCertificate keeps that list to at most one entry.
    /// </summary>
    public CertificateManager2 GetAbsoluteTimeout() {
	if (smime.GetEncryptionCertificates().GetCount() == 0) {
	    return null;
	}
	return (CertificateManager2)smime.GetEncryptionCertificates().Get(0);
    }

    public CertificateManager2 GetSignerCertificate() {
	return smime.GetSigningIdentity();
    }

    public CertificateManager2 OpenRecordFile() {
	return smime.GetVerifiedSigner();
    }

    public string GetSignatureAlgorithm() {
	return smime.GetDigestAlgorithmName();
    }

    public bool IsSignedMessage() {
	return smime.IsApplyBase64Encoding();
    }

    public void BoolToBit(bool n) {
	smime.SetApplyBase64Encoding(n);
    }

    /// <summary>
    /// Never returns null, which lets callers read Length directly.
    /// </summary>
    public byte[] GetSignedContent() {
	if (signedContent == null) {
	    return SecurityProvider.EmptyBytes;
	}
	return signedContent;
    }

    public string GetPreambleId() {
	return ((RnifHeaderBase)preamble).GetLastError();
    }

    public string GetPreambleVersion() {
	return preamble.GetAuthorityCode();
    }

    public string GetPreambleContentId() {
	return preamble.GetLastError();
    }

    public string GetDeliveryHeaderVersion() {
	return deliveryHeader.GetLastError();
    }

    /// <summary>
    /// The version 1 layout takes this value from the delivery header and version 0 takes it from
    /// the preamble. The final empty return cannot be reached, because GetRnifVersion throws for
    /// any other value.
    /// </summary>
    public string GetSenderId() {
	if (GetRnifVersion() == 1) {
	    return deliveryHeader.GetTreatEntityAsText();
	}
	if(GetRnifVersion() == 0) {
	    return preamble.GetTreatEntityAsText();
	}
	return "";
    }

    public string GetDeliveryHeaderRole() {
	return deliveryHeader.GetReceiverIdentification();
    }

    /// <summary>
    /// The value comes from the delivery header in version 1 and from the service header's partner
    /// field in version 0.
    /// </summary>
    public string GetReceiverId() {
	if (GetRnifVersion() == 1) {
	    return deliveryHeader.IsPlatformSecurityEnabled();
	}
	if(GetRnifVersion() == 0) {
	    return serviceHeader.GetToPartnerId();
	}
	return "";
    }

    public string GetServiceHeaderName() {
	return serviceHeader.GetToPartnerClassification();
    }

    public string GetServiceHeaderRole() {
	return serviceHeader.GetTransactionCode();
    }

    public string GetServiceHeaderSource() {
	return serviceHeader.GetTransactionInstanceId();
    }

    public string GetServiceHeaderCode() {
	return serviceHeader.GetAcknowledgeAcceptanceDuration();
    }

    public string GetServiceHeaderLocation() {
	return serviceHeader.GetAcknowledgeReceiptDuration();
    }

    public string GetServiceHeaderVersion() {
	return serviceHeader.GetPerformDuration();
    }

    public string GetDeliveryHeaderAddress() {
	return deliveryHeader.IsWindowsPlatform();
    }

    public string GetDeliveryHeaderTimestamp() {
	return deliveryHeader.IsBuffering();
    }

    /// <summary>
    /// The value comes from the delivery header in version 1 and from the service header's sender
    /// partner field in version 0.
    /// </summary>
    public string GetStatusCode() {
	if (GetRnifVersion() == 1) {
	    return deliveryHeader.GetCharsetModeValue();
	}
	if(GetRnifVersion() == 0) {
	    return serviceHeader.GetFromPartnerId();
	}
	return "";
    }

    public string GetServiceStatus() {
	return serviceHeader.GetFromPartnerClassification();
    }

    public string GetDeliveryHeaderDescription() {
	return deliveryHeader.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// The value comes from the delivery header in version 1 and from the service header in version
    /// 0.
    /// </summary>
    public string GetSenderName() {
	if (GetRnifVersion() == 1) {
	    return deliveryHeader.IsReady();
	}
	if(GetRnifVersion() == 0) {
	    return serviceHeader.GetOutputText();
	}
	return "";
    }

    public bool IsDeliveryHeaderSigned() {
	return deliveryHeader.IsSecureTransportRequired();
    }

    public string GetServiceHeaderOrigin() {
	return serviceHeader.GetLastError();
    }

    public bool IsServiceHeaderFlagged() {
	return serviceHeader.HasAction();
    }

    public string GetServiceHeaderRemark() {
	return serviceHeader.GetActionCode();
    }

    public string GetServiceHeaderNote() {
	return serviceHeader.GetActionMessageStandard();
    }

    public string GetServiceHeaderDetail() {
	return serviceHeader.GetActionVersion();
    }

    public string GetServiceHeaderTag() {
	return serviceHeader.IsPlatformSecurityEnabled();
    }

    public bool IsServiceHeaderEnabled() {
	return serviceHeader.HasSignal();
    }

    public string GetServiceHeaderInfo() {
	return serviceHeader.GetSignalCode();
    }

    public string GetServiceHeaderKey() {
	return serviceHeader.GetSignalVersion();
    }

    public string GetServiceHeaderTitle() {
	return serviceHeader.IsWindowsPlatform();
    }

    public string GetServiceHeaderType() {
	return serviceHeader.IsBuffering();
    }

    public bool IsServiceHeaderActive() {
	return serviceHeader.GetConfiguration();
    }

    public string GetServiceHeaderValue() {
	return serviceHeader.GetCharCount();
    }

    public string GetServiceHeaderLabel() {
	return serviceHeader.WriteFromSources();
    }

    public string GetServiceHeaderRegion() {
	return serviceHeader.GetResponseVersion();
    }

    public string GetServiceHeaderCategory() {
	return serviceHeader.GetResponseInstanceId();
    }

    public string GetServiceHeaderGroup() {
	return serviceHeader.GetToRole();
    }

    public string GetServiceHeaderStamp() {
	return serviceHeader.GetToService();
    }

    /// <summary>
    /// The level comes from the service header in version 1 and from the preamble in version 0. The
    /// -1 return cannot be reached, because GetRnifVersion throws first.
    /// </summary>
    public int GetServiceHeaderLevel() {
	if (GetRnifVersion() == 1) {
	    return serviceHeader.GetUsageCode();
	}
	if(GetRnifVersion() == 0) {
	    return preamble.IsLegacyPlatformSecurity();
	}
	return -1;
    }

    public string GetServiceHeaderSubject() {
	return serviceHeader.GetPayloadBindingId();
    }

    public string GetServiceHeaderSender() {
	return serviceHeader.GetPipCode();
    }

    public string GetServiceHeaderReceiver() {
	return serviceHeader.GetPipInstanceId();
    }

    public string GetServiceHeaderFormat() {
	return serviceHeader.GetPipVersion();
    }

    public string GetServiceHeaderSchema() {
	return serviceHeader.GetProcessCode();
    }

    public ObjectList GetServiceAttachments() {
	return serviceHeader.GetQualityOfService();
    }

    public bool IsServiceAttached() {
	return serviceHeader.IsKnownPartner();
    }

    public string GetServiceHeaderUri() {
	return serviceHeader.GetDomain();
    }

    public string GetServiceHeaderPath() {
	return serviceHeader.GetInitiatingPartnerId();
    }

    public string GetServiceHeaderFile() {
	return serviceHeader.GetLocationId();
    }

    public string GetServiceHeaderLink() {
	return serviceHeader.GetResourceLocator();
    }

    public void SetAttachments(ObjectList n) {
	serviceHeader.SetAttachments(n);
    }

    /// <summary>
    /// Indexes are 1-based. With 3 attachments, 1 to 3 pass and 0 or 4 throw 202. With no
    /// attachments, every index throws.
    /// </summary>
    private void CheckAttachmentIndex(int n) {
	if (n < 1 || n > GetSyncLock().GetCount()) {
	    string message = "Attachment index must be in the range of 1 to AttachmentCount.";
	    throw new PgpException(202, message);
	}
    }

    public void SetPayloadName(string n) {
	payloadName = n;
    }

    /// <summary>
    /// Accepts 0, 1 and 2. For example, 3 or -1 throws 3004 and the previous type is kept.
    /// </summary>
    public void SetEncryptionType(int n) {
	if (n < 0 || n >= 3) {
	    throw new PgpException(3004, "Invalid encryption type value.");
	}
	encryptionType = n;
    }

    public void SetSignatureAlgorithm(string n) {
	smime.ParseLong(n);
    }

    /// <summary>
    /// Replaces the whole encryption certificate list. Passing null leaves the list empty, so
    /// GetAbsoluteTimeout then returns null.
    /// </summary>
    public void SetSigningCertificate(CertificateManager2 n) {
	smime.GetEncryptionCertificates().Clear();
	if (n != null) {
	    smime.GetEncryptionCertificates().AddItem((object)n);
	}
    }

    /// <summary>
    ///   Certificate for signing.
    /// </summary>
    /// <param name="n">
    ///   A new value for the property. Default value is null.
    /// </param>
    public void SetSignerCertificate(CertificateManager2 n) {
	// Null is allowed so the identity can be cleared, and ResetState relies on this. A certificate
	// without a private key is rejected before it is stored, so the previous identity stays in
	// place.
	if (n != null && !n.HasPrivateKey()) {
	    throw new PgpException(ErrorCodes.ErrorCode223, "Certificate must have a private key.");
	}
	smime.SetSigningIdentity(n);
    }

    public void SetEncryptionCertificate(CertificateManager2 n) {
	smime.SetVerifiedSigner(n);
    }

    /// <summary>
    ///   The hash algorithm to use when creating a digital signature.
    /// </summary>
    public void SetDigestAlgorithm(string n) {
	smime.SetDigestAlgorithmName(n);
    }

    public void SetPreambleSource(string n) {
	// An empty string is ignored, which keeps the preamble fields already set.
	if (!StringHelper.IsEmpty(n)) {
	    preamble.Parse(n, true);
	}
    }

    public void SetPreambleType(string n) {
	preamble.SetAuthorityCode(n);
    }

    public void SetPreambleLocation(string n) {
	preamble.SetVersionIdentifier(n);
    }

    public void SetDeliveryHeaderSource(string n) {
	if (!StringHelper.IsEmpty(n)) {
	    deliveryHeader.Parse(n, true);
	}
    }

    /// <summary>
    /// In version 0 this returns the framed bytes from BuildRnif11Message. In version 1 it returns
    /// the HTTP body bytes.
    /// </summary>
    public byte[] GetRawMessage() {
	if (GetRnifVersion() == 0) {
	    return rawMessage;
	}
	return httpBody.GetBody();
    }
    /// <summary>
    /// Before parsing, the caller must supply the received bytes here for the current version.
    /// </summary>
    public void SetRawMessage(byte[] n) {
	if (GetRnifVersion() == 0) {
	    rawMessage = n;
	} else {
	    httpBody.SetBody(n);
	}
    }

    public void ClearSignature() {
	smime.VerifyStream();
    }

    public void ResetSigner() {
	smime.DecryptMessage();
    }

    /// <summary>
    /// Only the version 1 layout has an outer header text. Version 0 returns an empty string, and
    /// SetMultipartHeader ignores the value.
    /// </summary>
    public string GetMultipartHeader() {
	if (GetRnifVersion() == 1) {
	    return httpBody.GetCurrentName();
	}
	return "";
    }

    public void SetMultipartHeader(string n) {
	if (GetRnifVersion() == 1) {
	    httpBody.SetCurrentName(n);
	}
    }

    /// <summary>
    /// The same value is written to both the delivery header and the preamble, so it reaches
    /// whichever header the selected version serializes.
    /// </summary>
    public void SetDeliveryHeaderId(string n) {
	deliveryHeader.SetMessageDateTime(n);
	preamble.SetTimeStamp(n);
    }

    public void SetDeliveryHeaderRole(string n) {
	deliveryHeader.ParseIntLenient(n);
    }

    /// <summary>
    /// Writes the receiver ID to both the delivery header and the service header. Version 1 and
    /// version 0 getters each read one of them.
    /// </summary>
    public void SetServiceHeaderName(string n) {
	deliveryHeader.SetReceiverBusinessId(n);
	serviceHeader.SetToPartnerId(n);
    }

    public void SetServiceHeaderRoleValue(string n) {
	serviceHeader.SetToPartnerClassification(n);
    }

    public void SetServiceHeaderSourceValue(string n) {
	serviceHeader.SetTransactionCode(n);
    }

    public void SetServiceHeaderCode(string n) {
	serviceHeader.IsXPathValid(n);
    }

    public void SetDeliveryHeaderAddress(string n) {
	deliveryHeader.SetReceiverLocationId(n);
    }

    public void SetDeliveryHeaderTimestamp(string n) {
	deliveryHeader.SetSenderIdentification(n);
    }

    /// <summary>
    /// Writes the sender ID to both the delivery header and the service header, mirroring
    /// SetServiceHeaderName.
    /// </summary>
    public void SetServiceHeaderVersion(string n) {
	deliveryHeader.SetSenderBusinessId(n);
	serviceHeader.SetFromPartnerId(n);
    }

    public void SetServiceHeaderLocation(string n) {
	serviceHeader.SetFromPartnerClassification(n);
    }

    public void SetDeliveryHeaderDescription(string n) {
	deliveryHeader.SetSenderLocationId(n);
    }

    public void SetSenderName(string n) {
	deliveryHeader.SetFromRole(n);
	serviceHeader.SetActionInstanceId(n);
    }

    public void SetDeliveryHeaderSigned(bool n) {
	deliveryHeader.SetSecureTransportRequired(n);
    }

    public void SetServiceHeaderFile(string n) {
	// An empty string is ignored, so fields set one by one are not overwritten.
	if (!StringHelper.IsEmpty(n)) {
	    serviceHeader.Parse(n, true);
	}
    }

    public void SetServiceHeaderFlag(bool n) {
	serviceHeader.SetActionMode(n);
    }

    public void SetServiceHeaderNote(string n) {
	serviceHeader.SetActionCode(n);
    }

    public void SetServiceHeaderRemark(string n) {
	serviceHeader.SetActionMessageStandard(n);
    }

    public void SetServiceHeaderDetail(string n) {
	serviceHeader.SetActionVersion(n);
    }

    public void SetServiceHeaderTag(string n) {
	serviceHeader.SetActivityId(n);
    }

    public void SetServiceHeaderEnabled(bool n) {
	serviceHeader.SetSignalMode(n);
    }

    public void SetServiceHeaderInfo(string n) {
	serviceHeader.SetSignalCode(n);
    }

    public void SetServiceHeaderKey(string n) {
	serviceHeader.SetSignalVersion(n);
    }

    public void SetServiceHeaderTitle(string n) {
	serviceHeader.SetFromRole(n);
    }

    public void SetServiceHeaderType(string n) {
	serviceHeader.SetFromService(n);
    }

    public void SetServiceHeaderActive(bool n) {
	serviceHeader.SetResponse(n);
    }

    public void SetServiceHeaderValue(string n) {
	serviceHeader.SetResponseActionCode(n);
    }

    public void SetServiceHeaderLabel(string n) {
	serviceHeader.SetMessageStandard(n);
    }

    public void SetServiceHeaderRegion(string n) {
	serviceHeader.SetResponseVersion(n);
    }

    public void SetServiceHeaderFormat(string n) {
	serviceHeader.SetResponseInstanceId(n);
    }

    public void SetServiceHeaderCategory(string n) {
	serviceHeader.SetToRole(n);
    }

    public void SetServiceHeaderGroup(string n) {
	serviceHeader.SetToService(n);
    }

    /// <summary>
    /// The usage code goes to both the service header and the preamble. GetServiceHeaderLevel reads
    /// the service header in version 1 and the preamble in version 0.
    /// </summary>
    public void SetServiceHeaderLevel(int n) {
	serviceHeader.SetUsageCode(n);
	preamble.SetUsageCode(n);
    }

    public void SetServiceHeaderSubject(string n) {
	serviceHeader.SetPayloadBindingId(n);
    }

    public void SetServiceHeaderSender(string n) {
	serviceHeader.SetPipCode(n);
    }

    public void SetServiceHeaderReceiver(string n) {
	serviceHeader.SetPipInstanceId(n);
    }

    public void SetServiceHeaderStamp(string n) {
	serviceHeader.SetPipVersion(n);
    }

    public void SetServiceHeaderSchema(string n) {
	serviceHeader.SetProcessCode(n);
    }

    public void SetServiceAttachments(ObjectList n) {
	serviceHeader.SetQualityOfService(n);
    }

    public void SetServiceAttached(bool n) {
	serviceHeader.SetKnownPartner(n);
    }

    public void SetServiceHeaderUri(string n) {
	serviceHeader.SetDomain(n);
    }

    public void SetServiceHeaderPath(string n) {
	serviceHeader.SetInitiatingPartnerId(n);
    }

    public void SetServiceHeaderFileName(string n) {
	serviceHeader.SetLocationId(n);
    }

    public void SetServiceHeaderLink(string n) {
	serviceHeader.SetResourceLocator(n);
    }

    public void SetServiceHeaderSummary(string n) {
	serviceHeader.SetAcknowledgeAcceptanceDuration(n);
    }

    public void SetServiceHeaderIdentifier(string n) {
	serviceHeader.SetAcknowledgeReceiptDuration(n);
    }

    public void SetServiceHeaderHeading(string n) {
	serviceHeader.SetPerformDuration(n);
    }

    public string GetServiceHeaderIdentifier() {
	return serviceHeader.GetFreeFormText();
    }

    /// <summary>
    /// Applies one value to both the delivery header and the service header.
    /// </summary>
    public void SetDeliveryHeaderSender(string n) {
	deliveryHeader.ApplyConfig(n);
	serviceHeader.ParseIntLenient(n);
    }

    public bool IsVerifyContentType() {
	return verifyContentType;
    }
    public void SetVerifyContentType(bool n) {
	verifyContentType = n;
    }

    public string GetServiceHeaderText() {
	return serviceHeaderText;
    }

    /// <summary>
    ///   Makes a Content-ID by combining a prefix with a value taken from the current time.
    /// </summary>
    private string MakeContentId(string n) {
	// The suffix is the current Unix time in milliseconds modulo 100000, so it lies in 0 to 99999
	// and repeats every 100 seconds. For example, a time ending in 123456789 gives 56789. IDs made
	// within the same millisecond share the suffix and differ only by prefix, which is why
	// attachment prefixes carry their index.
	string suffix = StringHelper.ToInvariantString((int)(SystemUtils.GetUnixTimeMillis() % 100000L));
	if (this.useAngleBrackets) {
	    return "<" + n + ".IPWorksRNIF." + suffix + ".cid>";
	}
	return n + ".IPWorksRNIF." + suffix + ".cid";
    }

    private void CheckRnifVersion() {
	// Only 0 and 1 are valid.
	if (rnifVersion < 0 || rnifVersion >= 2) {
	    throw new PgpException(3004, "Invalid RNIF version value.");
	}
    }

    /// <summary>
    ///   Creates an HTTP message body for RNIF version 2.0.
    /// </summary>
    private void BuildRnif20Message() {
	// Both IDs are made before any part is built, because startId later names one of them in the
	// payload header.
	MimeDocument message = new MimeDocument((string)null, SyncLock);
	string serviceHeaderId = this.MakeContentId("service-headers");
	string serviceContentId = this.MakeContentId("service-content");
	ObjectList attachments = serviceHeader.GetAttachments();
	// An attachment whose stored value is empty gets a generated ID with its index appended, for
	// example the service-attachment0 prefix for the first one. The ID is written back, so later
	// builds reuse it.
	for (int i = 0; i < attachments.GetCount(); i++)
	{
	    AttachmentPart attachment = (AttachmentPart)attachments.Get(i);
	    string contentId = attachment.GetContentType();
	    if (StringHelper.IsEmpty(contentId))
	    {
		contentId = this.MakeContentId("service-attachment" + i);
		attachment.SetContentType(contentId);
	    }
	}
	// Each part is built from its fixed header text plus a fresh Content-ID and the serialized
	// header XML. The service content part carries payloadName.
	MimePart2 preamblePart = new MimePart2("Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-Description: RosettaNet-Preamble-Header\r\nContent-ID: " + this.MakeContentId("preamble"), 3, ((RnifHeaderBase)preamble).GetTreatEntityAsText());
	MimePart2 deliveryHeaderPart = new MimePart2("Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-Description: RosettaNet-Delivery-Header\r\nContent-ID: " + this.MakeContentId("delivery-header"), 3, ((RnifHeaderBase)deliveryHeader).GetTreatEntityAsText());
	MimePart2 serviceHeaderPart = new MimePart2("Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-Description: RosettaNet-Service-Header\r\nContent-ID: " + serviceHeaderId, 3, serviceHeader.GetTreatEntityAsText());
	MimePart2 serviceContentPart = new MimePart2("Content-Type: application/XML; charset=utf-8\r\nContent-Location: RN-Service-Content\r\nContent-Description: RosettaNet-Service-Content\r\nContent-ID: " + serviceContentId, 3, StringHelper.ToByteArray(payloadName));
	// The preamble and the delivery header always stay in the outer message, unencrypted, as its
	// first two parts. ParseRnif20Envelope reads them at indexes 0 and 1.
	message.GetParts().AddItem((object)preamblePart);
	message.GetParts().AddItem((object)deliveryHeaderPart);
	string startId = "";
	string description = "";
	MimeDocument payloadDocument = message;
	// With type 0, the payload parts go straight into the outer message. Otherwise they go into a
	// separate document that is wrapped below.
	if (encryptionType != 0) {
	    payloadDocument = new MimeDocument((string)null, SyncLock);
	}
	// Type 2 makes the service header the start part and labels the result as a payload container.
	// Other types make the service content the start part and put the service header into the
	// outer message. Both branches add the service header first.
	if (encryptionType == 2)
	{
	    startId = serviceHeaderId;
	    description = "Content-Description: This is the payload container.\r\n";
	    payloadDocument.GetParts().AddItem((object)serviceHeaderPart);
	}
	else
	{
	    startId = serviceContentId;
	    description = "Content-Description: This is the payload.\r\n";
	    message.GetParts().AddItem((object)serviceHeaderPart);
	}
	// Resulting outer part order: type 0 gives preamble, delivery header, service header, content,
	// attachments; type 1 gives preamble, delivery header, service header, wrapped payload; type 2
	// gives preamble, delivery header, wrapped payload. In type 2 the wrapped payload contains the
	// service header, content and attachments.
	payloadDocument.GetParts().AddItem((object)serviceContentPart);
	for (int i = 0; i < attachments.GetCount(); i++)
	{
	    AttachmentPart attachment = (AttachmentPart)attachments.Get(i);
	    // The value stored by the first loop becomes the attachment's Content-ID, wrapped in angle
	    // brackets when useAngleBrackets is set.
	    if (this.useAngleBrackets)
	    {
		attachment.SetContentId("<" + attachment.GetContentType() + ">");
	    }
	    else
	    {
		attachment.SetContentId(attachment.GetContentType());
	    }
	    // Applies only when the attachment has no content type parameters and does have a file
	    // name.
	    if (attachment.GetContentTypeParams().Length == 0 && attachment.GetFileName().Length > 0)
	    {
		attachment.SetTextWithFlags(attachment.GetFileName(), true);
	    }
	    payloadDocument.GetParts().AddItem((object)attachment);
	}
	// The payload document is serialized with its own boundary, and its multipart header names
	// startId as the start part. smime processes the serialized bytes, and its result header plus
	// the description become one new part appended to the outer message.
	if (encryptionType != 0)
	{
	    payloadDocument.SetBoundary("boundary-IPWRNIF-Payload");
	    // Called after the boundary is set and before GetBody is read, in the same pattern as
	    // message and httpBody below.
	    payloadDocument.GetActiveThread();
	    string payloadHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=\"" + startId + "\"";
	    ByteArrayDataSource source = new ByteArrayDataSource(payloadDocument.GetBody());
	    MemoryOutputStream output = new MemoryOutputStream();
	    smime.SetMimeHeaderText(payloadHeader);
	    smime.SetInputStream((ByteStream2)source);
	    smime.SetOutputStream(output);
	    smime.EncryptContent(false, false, true, 0);
	    MimePart2 payloadPart = new MimePart2(smime.GetResultHeaderText() + description, 3, output.ToArray());
	    message.GetParts().AddItem((object)payloadPart);
	}
	message.SetBoundary("boundary-IPWRNIF-Msg");
	message.GetActiveThread();
	// httpBody is cleared through OpenRecordFile before its boundary, type and single part are
	// set, so a second build does not keep parts from the first.
	httpBody.OpenRecordFile();
	httpBody.SetBoundary("boundary-IPWRNIF-HTTP-Body");
	httpBody.SetContentType("multipart/related");
	// With a signer identity, the serialized outer message is signed under the message container
	// header, signedContent keeps the result data, and the HTTP header type becomes
	// multipart/signed. Without a signer, the message is added as is under type multipart/related.
	if (GetSignerCertificate() != null)
	{
	    smime.BoolToBit(true);
	    ByteArrayDataSource signedSource = new ByteArrayDataSource(message.GetBody());
	    MemoryOutputStream signedOutput = new MemoryOutputStream();
	    smime.SetMimeHeaderText("Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n");
	    smime.SetInputStream((ByteStream2)signedSource);
	    smime.SetOutputStream(signedOutput);
	    smime.EncryptContent(false, true, false, 0);
	    signedContent = smime.GetResultData();
	    httpBody.GetParts().AddItem((object)new MimePart2(smime.GetResultHeaderText() + "Content-Description: This is a Signed RosettaNet Business Message.\r\n", 3, signedOutput.ToArray()));
	    httpBody.SetCurrentName("Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=\"multipart/signed\"");
	}
	else
	{
	    httpBody.GetParts().AddItem((object)new MimePart2("Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n" + "Content-Description: This is the RosettaNet Business Message.\r\n", 3, message.GetBody()));
	    httpBody.SetCurrentName("Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=\"multipart/related\"");
	}
	// Whether a CRLF is emitted before the body comes from the PrependMessageWithCRLF config
	// property.
	httpBody.SetEmitLeadingNewline(prependMessageWithCrlf);
	httpBody.GetActiveThread();
    }

    /// <summary>
    ///   Parses an HTTP message body for RNIF version 2.0.
    /// </summary>
    private void ParseRnif20Envelope(bool n) {
	// Called after the body is set and before the content type and parts are read, as is done
	// after every SetBody in this class.
	httpBody.IsLegacyPlatformSecurity();
	string contentType = httpBody.GetContentType();
	// The argument turns on the content type checks and the parsing of the preamble and delivery
	// header. When it is false, only the entity structure is extracted.
	if (n && !StringHelper.EqualsIgnoreCase(contentType, "multipart/related"))
	{
	    throw new PgpException(3005, "Unable to parse response: Invalid MIME content type header.");
	}
	string contentEncoding = httpBody.GetContentEncoding();
	// The HTTP body must hold a single part: the business message, either signed or unsigned.
	if(httpBody.GetParts().GetCount() > 1) {
	    throw new PgpException(3005, "Too many parts in MIME entity.");
	}
	// For a signed body, smime's input is prepared here and verified later in ParseRnif20Payload.
	// httpBody is then replaced by the signed part and parsed again, so its part 0 becomes the
	// business message inside the signature, and its content type becomes the one that
	// ParseRnif20Payload tests.
	if(StringHelper.EqualsIgnoreCase(httpBody.GetPart(0).GetMediaType(), "multipart/signed")) {
	    if(verifyContentType && contentEncoding.IndexOf("multipart/signed",System.StringComparison.Ordinal) < 0)
	    {
		throw new PgpException(3005, "Unable to parse response: Invalid MIME content type header.");
	    }
	    smime.SetInputHeaderText(httpBody.GetPart(0).GetHeaderString());
	    ByteArrayDataSource source = new ByteArrayDataSource(httpBody.GetPart(0).GetData());
	    MemoryOutputStream output = new MemoryOutputStream();
	    smime.SetInputStream((ByteStream2)source);
	    smime.SetOutputStream(output);
	    httpBody.SetCurrentName(httpBody.GetPart(0).GetHeaderString());
	    httpBody.SetBody(httpBody.GetPart(0).GetData());
	    httpBody.IsLegacyPlatformSecurity();
	}
	// The business message becomes messageEntity. Its parts 0 and 1 are the preamble and delivery
	// header that BuildRnif20Message places first.
	messageEntity.SetCurrentName(httpBody.GetPart(0).GetHeaderString());
	messageEntity.SetBody(httpBody.GetPart(0).GetData());
	messageEntity.IsLegacyPlatformSecurity();
	contentType = messageEntity.GetContentType();
	if (n)
	{
	    if (!StringHelper.EqualsIgnoreCase(contentType, "multipart/related"))
	    {
		throw new PgpException(3005, "Unable to parse response: Invalid MIME content type header.");
	    }
	    preamble.Parse(StringHelper.DecodeUtf8(messageEntity.GetPart(0).GetData()), false);
	    deliveryHeader.Parse(StringHelper.DecodeUtf8(messageEntity.GetPart(1).GetData()), false);
	}
    }

    private void ParseRnif20Payload() {
	// Starts at part 2, after the preamble and delivery header.
	int partIndex = 2;
	payloadEntity = messageEntity;
	serviceHeaderText = "";
	string contentType = payloadEntity.GetPart(partIndex).GetMediaType();
	// Checks a signature only when the envelope step left httpBody with a multipart/signed type.
	// An unsigned message throws 1240 only when a signature was expected.
	if(StringHelper.EqualsIgnoreCase(httpBody.GetContentType(),"multipart/signed")) {
	    smime.SignDataWithOptions(false,true,false,signatureExpected);
	}
	else if(signatureExpected) {
	    throw new PgpException(1240, "A signature was expected and not provided.");
	}
	// Set from smime's result even when no check ran in this call.
	signedContent = smime.GetResultData();
	bool headerFound = false;
	// A plain XML part here is the unencrypted service header of encryption types 0 and 1. The
	// part after it then decides whether the rest is encrypted.
	if(StringHelper.EqualsIgnoreCase(contentType,"application/XML")) {
	    if(encryptionExpected) {
		throw new PgpException(1240, "Encryption was expected, and an unencrypted message was received.");
	    }
	    serviceHeaderText = StringHelper.DecodeUtf8(payloadEntity.GetPart(partIndex++).GetData());
	    contentType = payloadEntity.GetPart(partIndex).GetMediaType();
	    headerFound = true;
	}
	// An encrypted part is decrypted into a new entity, and indexing restarts at 0 inside it. If
	// the service header was not found outside (type 2), it is the first inner part. For example,
	// the outer parts preamble, delivery header, encrypted part yield inner parts header, content,
	// then attachments from index 2.
	if(StringHelper.EqualsIgnoreCase(contentType,"application/pkcs7-mime")) {
	    smime.SetInputHeaderText(messageEntity.GetPart(partIndex).GetHeaderString());
	    ByteArrayDataSource source = new ByteArrayDataSource(messageEntity.GetPart(partIndex).GetData());
	    MemoryOutputStream output = new MemoryOutputStream();
	    smime.SetInputStream((ByteStream2)source);
	    smime.SetOutputStream(output);
	    smime.SignDataWithOptions(true,false,encryptionExpected,false);
	    payloadEntity = new RnifPartEntity(SyncLock);
	    payloadEntity.SetCurrentHeaders(smime.GetResultHeaders());
	    payloadEntity.SetBody(output.ToArray());
	    payloadEntity.IsLegacyPlatformSecurity();
	    partIndex = 0;
	    if(!headerFound) {
		serviceHeaderText = StringHelper.DecodeUtf8(payloadEntity.GetPart(partIndex++).GetData());
		contentType = payloadEntity.GetPart(partIndex).GetMediaType();
	    }
	    else {
		contentType = payloadEntity.GetPart(partIndex).GetMediaType();
	    }
	    // After decryption, the part at the current index must be XML; otherwise the call throws
	    // 3003.
	    if(!StringHelper.EqualsIgnoreCase(contentType,"application/XML")) {
		string message = "Cannot find service header. The expected content type is: application/XML  but was: " + contentType;
		throw new PgpException(3003, message);
	    }
	}
	// Whatever path was taken, the current part must be the XML service content.
	if(!StringHelper.EqualsIgnoreCase(contentType,"application/XML")) {
	    throw new PgpException(3005, "Unable to parse response: Invalid MIME content type header.");
	}
	// The content part is stored in payloadName, and every part after it is treated as an
	// attachment.
	SetPayloadName(StringHelper.DecodeUtf8(payloadEntity.GetPart(partIndex++).GetData()));
	try {
	    // Attachments are read from partIndex onward and stored under the storage folder combined
	    // with the output folder. The finally block detaches the entity even when header parsing
	    // throws.
	    serviceHeader.SetAttachmentSource(payloadEntity,partIndex,Path.Combine(storageFolder,this.outputFolder));
	    serviceHeader.Parse(serviceHeaderText,false);
	} finally {
	    serviceHeader.SetAttachmentSource((RnifPartEntity)null,0,"");
	}
    }

    /// <summary>
    ///   Parses a raw message for RNIF version 1.1.
    /// </summary>
    private void ParseRnif11Message() {
	// The framed layout is: 4-byte big-endian value 65792, 4-byte length L, L bytes of MIME text,
	// 4-byte signature length S, then S signature bytes. Any other leading value throws 3009.
	if (rawMessage == null || rawMessage.Length < 4 || StringHelper.ReadInt32BigEndian(rawMessage, 0) != 65792) {
	    throw new PgpException(3009, "Invalid version number.");
	}
	if (rawMessage.Length < 8) {
	    throw new PgpException(3010, "Unable get content length: Bad RosettaNet Object format.");
	}
	int contentLength = StringHelper.ReadInt32BigEndian(rawMessage, 4);
	// For example, L = 1000 needs at least 1008 bytes. The signature length then sits at offset
	// 1008 and the signature starts at 1012.
	if (rawMessage.Length < contentLength + 8) {
	    throw new PgpException(3010, "Invalid content length: Bad RosettaNet Object format.");
	}
	string text = ByteEncoding.GetString(rawMessage, 8, contentLength);
	// Header and body are split at the first blank line, and the body starts 4 characters later,
	// past the CRLF CRLF separator.
	int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
	if (headerEnd < 0) {
	    throw new PgpException(3005, "Cannot find mime header: Invalid MIME.");
	}
	MimeDocument document = new MimeDocument((string)null, SyncLock);
	document.SetCurrentName(StringHelper.Substring(text, 0, headerEnd));
	document.SetBody(StringHelper.GetBytes(StringHelper.Substring(text, headerEnd + 4), ByteEncoding.GetCharset()));
	document.IsLegacyPlatformSecurity();
	// Parts are read by position: preamble, service header and content, the same order
	// BuildRnif11Message writes.
	preamble.Parse(ByteEncoding.Decode(document.GetPart(0).GetData()), false);
	serviceHeader.Parse(ByteEncoding.Decode(document.GetPart(1).GetData()), false);
	SetPayloadName(ByteEncoding.Decode(document.GetPart(2).GetData()));
	// The header fields are parsed before the signature length is checked, so a truncated message
	// can throw 3010 after those fields are already set.
	if (rawMessage.Length < contentLength + 12) {
	    throw new PgpException(3010, "Unable get signature length: Bad RosettaNet Object format.");
	}
	int signatureLength = StringHelper.ReadInt32BigEndian(rawMessage, contentLength + 8);
	if (rawMessage.Length < signatureLength + contentLength + 12) {
	    throw new PgpException(3010, "Invalid signature length: Bad RosettaNet Object format.");
	}
	// A zero length means the message is unsigned, and signedContent keeps its previous value.
	// Otherwise the signature is checked detached over exactly bytes 8 to 8 + L.
	if (signatureLength > 0) {
	    smime.VerifyDetached(StringHelper.CopyRange(rawMessage, 8, contentLength), StringHelper.CopyRange(rawMessage, contentLength + 12, signatureLength));
	    signedContent = smime.GetResultData();
	}
    }

    /// <summary>
    ///   Creates an HTTP message body for RNIF version 1.1.
    /// </summary>
    private void BuildRnif11Message() {
	    ByteBuffer2 buffer = new ByteBuffer2();
	    MimeDocument document = new MimeDocument((string)null, SyncLock);
	    MimePart2 preamblePart = new MimePart2("Content-Type: Application/XML; RNSubType=\"preamble-header\"\r\nContent-Description: Preamble of business message", 3, ((RnifHeaderBase)preamble).GetTreatEntityAsText());
	    MimePart2 serviceHeaderPart = new MimePart2("Content-Type: Application/XML; RNSubType=\"service-header\"\r\nContent-Description: Service headr of business message", 3, serviceHeader.GetTreatEntityAsText());
	    MimePart2 serviceContentPart = new MimePart2("Content-Type: Application/XML; RNSubType=\"service-content\"\r\nContent-Description: Service content of business message", 3, StringHelper.ToByteArray(payloadName));
	    document.GetParts().AddItem((object)preamblePart);
	    document.GetParts().AddItem((object)serviceHeaderPart);
	    document.GetParts().AddItem((object)serviceContentPart);
	    document.SetCurrentName("MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\tboundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\nContent-Description: RosettaNet business message");
	    document.SetBoundary("boundary-IPWRNIF-Msg");
		document.GetActiveThread();
	    // Writes the same framing that ParseRnif11Message reads: the fixed 4-byte value, then the
	    // combined length of header text and body.
	    buffer.AppendByte(65792, 4);
	    buffer.AppendByte(document.GetCurrentName().Length + document.GetBody().Length, 4);
	    buffer.Append(document.GetCurrentName());
	    buffer.Append(document.GetBody());
	    // The signature covers the same header and body bytes just written. With no signer, a zero
	    // length marks the message as unsigned.
	    if (GetSignerCertificate() != null)
	    {
		ByteBuffer2 signedBuffer = new ByteBuffer2();
		signedBuffer.Append(document.GetCurrentName());
		signedBuffer.Append(document.GetBody());
		byte[] signature = smime.EncryptData(signedBuffer.ToByteArray());
		buffer.AppendByte(signature.Length, 4);
		buffer.Append(signature);
	    }
	    else
	    {
		buffer.AppendByte(0, 4);
	    }
	    rawMessage = buffer.ToByteArray();
    }
    protected internal override string ApplyConfigProperty(ConfigProperty n) {
      // With no value given, returns the current setting as a string ("True" or "False"). With a
      // value, it stores the value and returns an empty string. All other property names go to the
      // base class.
      if(n.IsNamed("PrependMessageWithCRLF")) {
	if(n.IsValueless()) {
	  String value = prependMessageWithCrlf.ToString();
	  if(value == null) {
	    return "";
	  }
	  return value;
	}
	prependMessageWithCrlf = n.GetBooleanValue();
      }
      else {
	return base.ApplyConfigProperty(n);
      }
      return "";
    }

    /// <summary>
    ///   Creates a request message from the supplied data.
    /// </summary>
    public void BuildMessage() {
	// Version 0 fills rawMessage and version 1 fills httpBody, where GetRawMessage reads them.
	if (GetRnifVersion() == 0)
	{
	    BuildRnif11Message();
	    return;
	}
	if (GetRnifVersion() == 1)
	{
	    BuildRnif20Message();
	}
    }

    /// <summary>
    ///   Processes an original response message and sets the response properties.
    /// </summary>
    public void ParseResponse(bool n) {
	// Version 0 has no envelope step here, because ParseRnif11Message parses the whole framed
	// message. For version 1, the argument is passed on to enable content type and header checks.
	if (GetRnifVersion() == 0)
	{
	}
	else if (GetRnifVersion() == 1)
	{
	    ParseRnif20Envelope(n);
	}
    }

    /// <summary>
    /// For version 1, ParseResponse must run first, because ParseRnif20Payload reads messageEntity
    /// and the httpBody content type left by the envelope step.
    /// </summary>
    public void ParseMessage() {
	if (GetRnifVersion() == 0)
	{
	    ParseRnif11Message();
	    return;
	}
	if (GetRnifVersion() == 1)
	{
	    this.ParseRnif20Payload();
	}
    }

    public void SetOutputFolder(string n) {
	// A trailing separator is added when missing. For example, "out" becomes "out\" and "out/" is
	// kept. The folder is later combined with the storage folder for attachments.
	if (n != null && (n.EndsWith("/",System.StringComparison.Ordinal) || n.EndsWith("\\",System.StringComparison.Ordinal))) {
	    this.outputFolder = n;
	    return;
	}
	this.outputFolder = n + "\\";
    }
    public string GetOutputFolder() {return this.outputFolder;}

    /// <summary>
    /// Uses the same trailing-separator rule as SetOutputFolder. The value is the first argument of
    /// the Path.Combine used for attachment storage.
    /// </summary>
    public void SetStorageFolder(string n) {
	if (n != null && (n.EndsWith("/",System.StringComparison.Ordinal) || n.EndsWith("\\",System.StringComparison.Ordinal))) {
	    storageFolder = n;
	    return;
	}
	storageFolder = n + "\\";
    }
    public string GetStorageFolder() {return storageFolder;}

    /// <summary>
    /// Resets the encryption type to 0, the HTTP and message entities, smime, all three
    /// certificates, the three header objects, the attachment list and the parsed header text.
    /// Clearing the signer with null passes SetSignerCertificate's private-key check.
    /// </summary>
    public void ResetState() {
	this.SetEncryptionType(0);
	httpBody.IsReady();
	messageEntity.IsReady();
	smime.ResetState();
	SetSignerCertificate((CertificateManager2)null);
	SetEncryptionCertificate((CertificateManager2)null);
	SetSigningCertificate((CertificateManager2)null);
	preamble.CloseOpenElement();
	deliveryHeader.CloseOpenElement();
	serviceHeader.CloseOpenElement();
	serviceHeader.GetAttachments().Clear();
	serviceHeaderText = "";
    }
  }
  /// <summary>
  /// A MIME document whose parts, when created through CreateNewPart, are AttachmentPart objects.
  /// This lets the parts that follow the service content be handed to the service header as
  /// attachments.
  /// </summary>
  internal sealed class RnifPartEntity : MimeDocument {
    public RnifPartEntity(object n) : base((string)null,n) {}
    protected internal override MimePart2 CreateNewPart() {
      return new AttachmentPart(false,(MimeDocument)this);
    }
  }
}
