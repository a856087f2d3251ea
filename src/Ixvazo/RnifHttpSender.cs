/*
 * Sends an RNIF message as an HTTP POST and, for version 2.0, parses the partner's reply into a
 * second RnifMessage. The caller fills the outgoing message through the forwarding setters and the
 * settings in ApplyConfigProperty, and may add custom headers through CompareOrdinal. PrepareSend
 * then chooses the signing certificate, adds the version headers, builds the message, and either
 * writes the request to postToFile or posts it to the request URL. message holds the outgoing side
 * and responseMessage the reply. RequireEncryption, RequireSignature and AllowDifferentContentType
 * apply only to the reply, while ContentIdWithBrackets applies to both. HTTP events from the base
 * class are forwarded to the listener when it implements IMailboxWriter.
 */
using System;
using System.Data;

namespace Ixvazo
{
	internal sealed class RnifHttpSender:HttpRequestClient
	{
		private int responseType;
		private IMailboxWriter mailboxWriter;
		private RnifMessage message;
		/// <summary>
		/// Reset at the start of every PrepareSend. It is filled from the HTTP response only when a
		/// 2.0 request goes over the network.
		/// </summary>
		private RnifMessage responseMessage;
		private int rnifVersion=Version20;
		/// <summary>
		/// Set by SetSigningCertificate and must carry a private key when non-null. It signs the
		/// outgoing message when useSignerCert is false, and it is always the reply's signer
		/// certificate.
		/// </summary>
		private CertificateManager2 certificate;
		/// <summary>
		/// Set by SetSignerCertificate. It signs the outgoing message while useSignerCert is true,
		/// which is the default.
		/// </summary>
		private CertificateManager2 signerCertificate;
		/// <summary>
		/// When this is null, the reply's encryption certificate is taken from
		/// message.GetAbsoluteTimeout() through GetDelay instead.
		/// </summary>
		private CertificateManager2 responseCertificate;
		/// <summary>
		/// headerNames and headerValues are parallel lists, where the same index pairs a name with
		/// its value. CompareOrdinal keeps them aligned, and Reset does not clear them, so custom
		/// headers persist across sends.
		/// </summary>
		private ObjectList headerNames=new ObjectList();
		private ObjectList headerValues=new ObjectList();
		/// <summary>
		/// When non-empty, PrepareSend writes the request to this path instead of posting it. Reset
		/// sets it back to null.
		/// </summary>
		private string postToFile;
		private bool useSignerCert=true;
		/// <summary>
		/// Passed to the file writer when posting to a file. Reset restores it to true.
		/// </summary>
		private bool includeHeaders=true;
		private const int AnyVersion=0;
		private const int ExpectVersion11=1;
		private const int ExpectVersion20=2;
		private const int Version11=0;
		private const int Version20=1;
		private const int VersionLimit=2;
		/// <summary>
		/// Both messages must exist before Reset, which resets message. A PgpException from Reset
		/// is swallowed so construction still succeeds.
		/// </summary>
		public RnifHttpSender(Object listener,Object context):base(listener,context)
		{
			message=new RnifMessage(context);
			responseMessage=new RnifMessage(context);
			try
			{
				this.Reset();
			}
			catch(PgpException)
			{
			}
			if(listener is IMailboxWriter)
			{
				mailboxWriter=(IMailboxWriter)listener;
			}
		}
		public ObjectList GetSyncLock()
		{
			return(message.GetSyncLock());
		}
		public string Address()
		{
			return(message.GetPayloadName());
		}
		public int GetResponseState()
		{
			return(message.GetEncryptionType());
		}
		/// <summary>
		/// Returns responseType: 0 sends "sync" and 1 sends "async".
		/// </summary>
		public int GetLastError()
		{
			return(responseType);
		}
		/// <summary>
		/// Returns rnifVersion as 0 (1.1) or 1 (2.0).
		/// </summary>
		public int IsLegacyPlatformSecurity()
		{
			return(rnifVersion);
		}
		public string GetDataStream()
		{
			return(message.GetSignedContentType());
		}
		/// <summary>
		/// Returns the certificate stored by SetSigningCertificate, not one held on the message.
		/// </summary>
		public CertificateManager2 GetActiveThread()
		{
			return(certificate);
		}
		public CertificateManager2 GetDelay()
		{
			return(message.GetAbsoluteTimeout());
		}
		public CertificateManager2 GetLocalPath()
		{
			return(responseCertificate);
		}
		public CertificateManager2 GetAbsoluteTimeout()
		{
			return(signerCertificate);
		}
		public string GetPostDataAfterNegotiate()
		{
			return(AlgorithmOidMap.OidToName(message.GetSignatureAlgorithm()));
		}
		public string OpenRecordFile()
		{
			return(message.GetPreambleId());
		}
		public string GetProcessInstanceId()
		{
			return(message.GetPreambleVersion());
		}
		public string GetContentType2()
		{
			return(message.GetPreambleContentId());
		}
		public string GetDigestAlgorithm()
		{
			return(message.GetDeliveryHeaderVersion());
		}
		public string GetSignatureMethod()
		{
			return(message.GetSenderId());
		}
		public string GetServiceName()
		{
			return(message.GetDeliveryHeaderRole());
		}
		public string GetActionCode()
		{
			return(message.GetReceiverId());
		}
		public string GetDocumentVersion()
		{
			return(message.GetDeliveryHeaderAddress());
		}
		public string GetPartnerRole()
		{
			return(message.GetDeliveryHeaderTimestamp());
		}
		public string GetPropertyCode()
		{
			return(message.GetStatusCode());
		}
		public string GetTrackingId()
		{
			return(message.GetDeliveryHeaderDescription());
		}
		public string GetNotificationUrl()
		{
			return(message.GetSenderName());
		}
		public bool IsEncryptionRequired()
		{
			return(message.IsDeliveryHeaderSigned());
		}
		public string GetConversationId()
		{
			return(message.GetServiceHeaderOrigin());
		}
		public string GetAcknowledgeAcceptanceTime()
		{
			return(message.GetServiceHeaderTag());
		}
		public bool GetAcknowledgeReceiptTime()
		{
			return(message.IsServiceHeaderFlagged());
		}
		public string GetPerformTime()
		{
			return(message.GetServiceHeaderRemark());
		}
		public string GetBusinessCode()
		{
			return(message.GetServiceHeaderNote());
		}
		public string GetFromRole()
		{
			return(message.GetServiceHeaderDetail());
		}
		public bool IsAcknowledgmentRequired()
		{
			return(message.IsServiceHeaderEnabled());
		}
		public string GetAcknowledgmentUrl()
		{
			return(message.GetServiceHeaderInfo());
		}
		public string GetServiceCode()
		{
			return(message.GetServiceHeaderKey());
		}
		public string GetMessageGuideline()
		{
			return(message.GetServiceHeaderTitle());
		}
		public string GetValidationCode()
		{
			return(message.GetServiceHeaderType());
		}
		public bool IsSigned()
		{
			return(message.IsServiceHeaderActive());
		}
		public string GetSenderTimestamp()
		{
			return(message.GetServiceHeaderValue());
		}
		public string GetReceiverTimestamp()
		{
			return(message.GetServiceHeaderLabel());
		}
		public string GetAttachmentCount()
		{
			return(message.GetServiceHeaderRegion());
		}
		public string GetMimeBoundary()
		{
			return(message.GetServiceHeaderCategory());
		}
		public string GetDigestValue()
		{
			return(message.GetServiceHeaderGroup());
		}
		public string GetSchemaLocation()
		{
			return(message.GetServiceHeaderStamp());
		}
		public int GetRetryLimit()
		{
			return(message.GetServiceHeaderLevel());
		}
		public string GetTransactionType()
		{
			return(message.GetServiceHeaderSubject());
		}
		public string GetTransactionUrl()
		{
			return(message.GetServiceHeaderSender());
		}
		public string GetHeaderDigest()
		{
			return(message.GetServiceHeaderReceiver());
		}
		public string GetCorrelationId()
		{
			return(message.GetServiceHeaderFormat());
		}
		public ObjectList GetHeaderDocument2()
		{
			return(message.GetServiceAttachments());
		}
		public bool IsTimeStampRequired()
		{
			return(message.IsServiceAttached());
		}
		public string GetErrorCode()
		{
			return(message.GetServiceHeaderUri());
		}
		public string GetHttpContentType()
		{
			return(message.GetServiceHeaderPath());
		}
		public string GetHttpUserAgent()
		{
			return(message.GetServiceHeaderFile());
		}
		public string GetPartnerName()
		{
			return(message.GetServiceHeaderLink());
		}
		public void SetAttachments(ObjectList value)
		{
			message.SetAttachments(value);
		}
		public void SetPayloadName(string value)
		{
			message.SetPayloadName(value);
		}
		public void SetRetryCount(int value)
		{
			message.SetEncryptionType(value);
		}
		/// <summary>
		/// Only 0 and 1 are accepted. PrepareSend sends "sync" for 0 and "async" otherwise.
		/// </summary>
		public void IntToString(int value)
		{
			if(value<0||value>1)
			{
				throw new PgpException(3004,"Invalid response type value.");
			}
			responseType=value;
		}
		/// <summary>
		/// Updates the local field and the message together. PrepareSend picks its content type or
		/// RNIF headers from this value.
		/// </summary>
		public void SetRnifVersion(int value)
		{
			if(value<0||value>1)
			{
				throw new PgpException(3004,"Invalid RNIF version value.");
			}
			rnifVersion=value;
			message.SetRnifVersion(value);
		}
		public void ParseIntLenient(string value)
		{
			message.SetSignatureAlgorithm(value);
		}
		/// <summary>
		/// Sets the request URL through the base class's SetUrl.
		/// </summary>
		public void SetRequestHeader(string value)
		{
			SetUrl(value);
		}
		/// <summary>
		/// Null clears the certificate. A non-null certificate without a private key is rejected
		/// before anything is stored.
		/// </summary>
		public void SetSigningCertificate(CertificateManager2 value)
		{
			if(value!=null&&!value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223,"Certificate must have a private key.");
			}
			certificate=value;
		}
		public void SetEncryptionCertificate(CertificateManager2 value)
		{
			message.SetSigningCertificate(value);
		}
		/// <summary>
		/// The reply uses this as its encryption certificate for 2.0 posts.
		/// </summary>
		public void SetResponseCertificate(CertificateManager2 value)
		{
			responseCertificate=value;
		}
		public void SetCredentialsCertificate(CertificateManager2 value) { SetResponseCertificate(value); }
		public CertificateManager2 GetSslServerCertificate() { return GetRemoteCertificate(); }
		/// <summary>
		/// Same rule as SetSigningCertificate: null is allowed, but a certificate without a private
		/// key is rejected.
		/// </summary>
		public void SetSignerCertificate(CertificateManager2 value)
		{
			if(value!=null&&!value.HasPrivateKey())
			{
				throw new PgpException(ErrorCodes.ErrorCode223,"SignerCert must have a private key.");
			}
			signerCertificate=value;
		}
		/// <summary>
		/// The name is normalized through Hl7Utilities before it is stored as the digest algorithm.
		/// </summary>
		public void GetLength(string value)
		{
			message.SetDigestAlgorithm(Hl7Utilities.NormalizeHashAlgorithm(value));
		}
		public void ParseLong(string value)
		{
			message.SetPreambleSource(value);
		}
		public void SetServerCaKey(string value)
		{
			message.SetPreambleType(value);
		}
		public void SetProcessInstanceId(string value)
		{
			message.SetPreambleLocation(value);
		}
		public void PassThrough(string value)
		{
			message.SetDeliveryHeaderSource(value);
		}
		/// <summary>
		/// Returns the raw message value converted to text.
		/// </summary>
		public string GetRequestBodyText()
		{
			return(StringHelper.GetString(message.GetRawMessage()));
		}
		/// <summary>
		/// Converts the text to bytes with StringHelper. GetRequestBodyText applies the reverse
		/// conversion.
		/// </summary>
		public void SetRequestBodyText(string value)
		{
			message.SetRawMessage(StringHelper.GetBytes(value));
		}
		public void SetDeliveryHeaderId(string value)
		{
			message.SetDeliveryHeaderId(value);
		}
		public void SetDeliveryHeaderRole(string value)
		{
			message.SetDeliveryHeaderRole(value);
		}
		public void SetServiceHeaderName(string value)
		{
			message.SetServiceHeaderName(value);
		}
		public void SetDeliveryHeaderAddress(string value)
		{
			message.SetDeliveryHeaderAddress(value);
		}
		public void SetDeliveryHeaderTimestamp(string value)
		{
			message.SetDeliveryHeaderTimestamp(value);
		}
		public void SetServiceHeaderVersion(string value)
		{
			message.SetServiceHeaderVersion(value);
		}
		public void SetDeliveryHeaderDescription(string value)
		{
			message.SetDeliveryHeaderDescription(value);
		}
		public void SetSenderName(string value)
		{
			message.SetSenderName(value);
		}
		public void SetDeliveryHeaderSigned(bool value)
		{
			message.SetDeliveryHeaderSigned(value);
		}
		public void SetServiceHeaderFile(string value)
		{
			message.SetServiceHeaderFile(value);
		}
		public void SetServiceHeaderTag(string value)
		{
			message.SetServiceHeaderTag(value);
		}
		public void SetServiceHeaderFlag(bool value)
		{
			message.SetServiceHeaderFlag(value);
		}
		public void SetServiceHeaderNote(string value)
		{
			message.SetServiceHeaderNote(value);
		}
		public void SetServiceHeaderRemark(string value)
		{
			message.SetServiceHeaderRemark(value);
		}
		public void SetServiceHeaderDetail(string value)
		{
			message.SetServiceHeaderDetail(value);
		}
		public void SetServiceHeaderEnabled(bool value)
		{
			message.SetServiceHeaderEnabled(value);
		}
		public void SetServiceHeaderInfo(string value)
		{
			message.SetServiceHeaderInfo(value);
		}
		public void SetServiceHeaderKey(string value)
		{
			message.SetServiceHeaderKey(value);
		}
		public void SetServiceHeaderTitle(string value)
		{
			message.SetServiceHeaderTitle(value);
		}
		public void SetServiceHeaderType(string value)
		{
			message.SetServiceHeaderType(value);
		}
		public void SetServiceHeaderActive(bool value)
		{
			message.SetServiceHeaderActive(value);
		}
		public void SetServiceHeaderValue(string value)
		{
			message.SetServiceHeaderValue(value);
		}
		public void SetServiceHeaderLabel(string value)
		{
			message.SetServiceHeaderLabel(value);
		}
		public void SetServiceHeaderRegion(string value)
		{
			message.SetServiceHeaderRegion(value);
		}
		public void SetServiceHeaderFormat(string value)
		{
			message.SetServiceHeaderFormat(value);
		}
		public void SetServiceHeaderCategory(string value)
		{
			message.SetServiceHeaderCategory(value);
		}
		public void SetServiceHeaderGroup(string value)
		{
			message.SetServiceHeaderGroup(value);
		}
		public void SetServiceHeaderLevel(int value)
		{
			message.SetServiceHeaderLevel(value);
		}
		public void SetServiceHeaderSubject(string value)
		{
			message.SetServiceHeaderSubject(value);
		}
		public void SetServiceHeaderSender(string value)
		{
			message.SetServiceHeaderSender(value);
		}
		public void SetServiceHeaderReceiver(string value)
		{
			message.SetServiceHeaderReceiver(value);
		}
		public void SetServiceHeaderStamp(string value)
		{
			message.SetServiceHeaderStamp(value);
		}
		public void SetServiceAttachments(ObjectList value)
		{
			message.SetServiceAttachments(value);
		}
		public void SetServiceAttached(bool value)
		{
			message.SetServiceAttached(value);
		}
		public void SetServiceHeaderUri(string value)
		{
			message.SetServiceHeaderUri(value);
		}
		public void SetServiceHeaderPath(string value)
		{
			message.SetServiceHeaderPath(value);
		}
		public void SetServiceHeaderFileName(string value)
		{
			message.SetServiceHeaderFileName(value);
		}
		public void SetServiceHeaderLink(string value)
		{
			message.SetServiceHeaderLink(value);
		}
		/// <summary>
		/// Follows the same pattern as the receiver: a valueless property reads and returns text,
		/// and a property with a value writes and returns "". PrependMessageWithCRLF is handed
		/// whole to the message, for both read and write. A MessageDigest read is computed from the
		/// message at call time. HTTPStatusLine, RequestHeaders and RequestBody are read-only, and
		/// writes to RequestHeaders or RequestBody are ignored. Unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if(property.IsNamed("MessageDigest")&&property.IsValueless())
			{
				return(StringHelper.GetString(message.GetSignedContent()));
			}
			else if(property.IsNamed("PrependMessageWithCRLF"))
			{
				return(message.ApplyConfigProperty(property));
			}
			else if(property.IsNamed("HTTPStatusLine")&&property.IsValueless())
			{
				return(GetStatusLine());
			}
			else if(property.IsNamed("ContentIdWithBrackets"))
			{
				if(property.IsValueless())
				{
					return(message.GetLastError().ToString());
				}
				// The flag is applied to both messages so the outgoing request and the parsed
				// reply treat content IDs the same way.
				message.SetUseMasterThread(property.GetBooleanValue());
				responseMessage.SetUseMasterThread(property.GetBooleanValue());
			}
			else if(property.IsNamed("IncludePrologueAndDTD"))
			{
				if(property.IsValueless())
				{
					return(message.IsLegacyPlatformSecurity().ToString());
				}
				message.SetSynchronizeEvents(property.GetBooleanValue());
			}
			else if(property.IsNamed("FreeFormTextAttribute"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderIdentifier()??"");
				}
				message.SetDeliveryHeaderSender(property.GetRawValue());
			}
			else if(property.IsNamed("RequestHeaders"))
			{
				if(property.IsValueless())
				{
					return(message.GetMultipartHeader());
				}
			}
			else if(property.IsNamed("RequestBody"))
			{
				if(property.IsValueless())
				{
					return(StringHelper.GetString(message.GetRawMessage()));
				}
			}
			else if(property.IsNamed("AuthScheme"))
			{
				if(property.IsValueless())
				{
					return(GetAuthScheme().ToString());
				}
				SetAuthScheme(property.GetIntValue());
			}
			else if(property.IsNamed("Password"))
			{
				// User and Password are stored on the base HTTP client, not on the RNIF message.
				if(property.IsValueless())
				{
					return(GetPassword());
				}
				this.SetPassword(property.GetRawValue());
			}
			else if(property.IsNamed("User"))
			{
				if(property.IsValueless())
				{
					return(GetUserName());
				}
				this.SetUserName(property.GetRawValue());
			}
			else if(property.IsNamed("ApplyBase64Encoding"))
			{
				if(property.IsValueless())
				{
					return(message.IsSignedMessage().ToString());
				}
				message.BoolToBit(property.GetBooleanValue());
			}
			else if(property.IsNamed("GlobalProcessCode"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderSchema());
				}
				message.SetServiceHeaderSchema(property.GetRawValue());
			}
			else if(property.IsNamed("FromPartnerClassificationCode"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceStatus());
				}
				message.SetServiceHeaderLocation(property.GetRawValue());
			}
			else if(property.IsNamed("ToPartnerClassificationCode"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderName());
				}
				message.SetServiceHeaderRoleValue(property.GetRawValue());
			}
			else if(property.IsNamed("TimeToAcknowledgeAcceptance"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderCode());
				}
				message.SetServiceHeaderSummary(property.GetRawValue());
			}
			else if(property.IsNamed("TimeToAcknowledgeReceipt"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderLocation());
				}
				message.SetServiceHeaderIdentifier(property.GetRawValue());
			}
			else if(property.IsNamed("TimeToPerform"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderVersion());
				}
				message.SetServiceHeaderHeading(property.GetRawValue());
			}
			else if(property.IsNamed("TransactionCode"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderRole());
				}
				message.SetServiceHeaderSourceValue(property.GetRawValue());
			}
			else if(property.IsNamed("TransactionId"))
			{
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderSource());
				}
				message.SetServiceHeaderCode(property.GetRawValue());
			}
			else if(property.IsNamed("AllowDifferentContentType"))
			{
				// These three settings act on responseMessage, so they govern how the reply is
				// checked, not how the request is built.
				if(property.IsValueless())
				{
					return(responseMessage.IsVerifyContentType().ToString());
				}
				responseMessage.SetVerifyContentType(property.GetBooleanValue());
			}
			else if(property.IsNamed("UseSignerCert"))
			{
				if(property.IsValueless())
				{
					return(useSignerCert.ToString());
				}
				useSignerCert=property.GetBooleanValue();
			}
			else if(property.IsNamed("RequireEncryption"))
			{
				if(property.IsValueless())
				{
					return(responseMessage.GetActiveThread().ToString());
				}
				responseMessage.SetEncryptionExpected(property.GetBooleanValue());
			}
			else if(property.IsNamed("RequireSignature"))
			{
				if(property.IsValueless())
				{
					return(responseMessage.GetDelay().ToString());
				}
				responseMessage.SetSignatureExpected(property.GetBooleanValue());
			}
			else if(property.IsNamed("PostToFile"))
			{
				// A read returns null when no path has been set, for example after Reset.
				if(property.IsValueless())
				{
					return(postToFile);
				}
				postToFile=property.GetRawValue();
			}
			else if(property.IsNamed("IncludeHeaders"))
			{
				if(property.IsValueless())
				{
					// Gives the same "True" and "False" text that bool.ToString produces for the
					// other settings.
					if(!includeHeaders)
					{
						return("False");
					}
					else
					{
						return("True");
					}
				}
				includeHeaders=property.GetBooleanValue();
			}
			else
			{
				return(base.ApplyConfigProperty(property));
			}
			return("");
		}
		/// <summary>
		/// Adds a custom header, or replaces the value of a name already present at the same index,
		/// so first-insertion order is kept. For example, adding x-A, then x-B, then x-A again
		/// leaves the order x-A, x-B with the new x-A value. PrepareSend uses this too, so a
		/// caller's own x-RN-Version is overwritten for 2.0 sends.
		/// </summary>
		public void CompareOrdinal(string name,string value)
		{
			int index=headerNames.IndexOf(name);
			if(index==-1)
			{
				headerNames.Add(name);
				headerValues.Add(value);
			}
			else
			{
				headerValues.Set(value,index);
			}
		}
		/// <summary>
		/// Writes one "Name: value" line ending in CRLF for each pair, in list order. An empty list
		/// gives "". Two pairs give, for example, "x-RN-Version:
		/// RosettaNet/V02.00\r\nx-RN-Response-Type: sync\r\n".
		/// </summary>
		private string BuildCustomHeaders()
		{
			TextBuffer2 text=new TextBuffer2();
			for(int index=0;index<headerNames.GetCount();index++)
			{
				text.AppendText(headerNames.Get(index)?.ToString()+": "+headerValues.Get(index)?.ToString()+"\r\n");
			}
			return(text.ToText());
		}
		public void PrepareSend()
		{
			// useSignerCert chooses which stored certificate signs the outgoing message. Either
			// may be null.
			if(useSignerCert)
			{
				message.SetSignerCertificate(signerCertificate);
			}
			else
			{
				message.SetSignerCertificate(certificate);
			}
			// A 1.1 send sets only the agent content type. A 2.0 send adds the x-RN-Version and
			// x-RN-Response-Type headers to the custom list instead.
			if(rnifVersion==Version11)
			{
				SetContentType("application/x-rosettanet-agent; version=1.0");
			}
			else
			{
				CompareOrdinal("x-RN-Version","RosettaNet/V02.00");
				CompareOrdinal("x-RN-Response-Type",responseType==0?"sync":"async");
			}
			// The multipart header and raw message are outputs of BuildMessage, so they are read
			// only after it runs. The custom headers are placed before the multipart header.
			message.BuildMessage();
			SetOtherHeaders(BuildCustomHeaders()+message.GetMultipartHeader());
			SetPostData(message.GetRawMessage());
			// Clearing the reply here keeps an earlier reply from surviving a file post or a 1.1
			// send.
			responseMessage.ResetState();
			if(IsPostingToFile())
			{
				// File mode writes the POST request bytes and the post data to postToFile.
				// includeHeaders is passed along, and no network call or reply parsing happens.
				Hl7Utilities.WriteToStream(GetRequestBytes("POST"),includeHeaders,null,GetPostData(),postToFile);
			}
			else
			{
				base.Post(GetRequestUrl());
				// Only 2.0 replies are parsed into responseMessage. For 1.1, the response stays
				// available only through the base client.
				if(rnifVersion==Version20)
				{
					responseMessage.SetMultipartHeader(GetResponseHeaders());
					responseMessage.SetRawMessage(GetResponseBytes());
					// The reply's signer certificate is always the one from SetSigningCertificate,
					// whatever useSignerCert is set to.
					responseMessage.SetSignerCertificate(certificate);
					if(responseCertificate!=null)
					{
						responseMessage.SetEncryptionCertificate(responseCertificate);
					}
					else
					{
						responseMessage.SetEncryptionCertificate(GetDelay());
					}
					try
					{
						// A sync reply is parsed and then processed with ParseMessage. An async
						// reply only goes through ParseResponse(false).
						if(responseType==0)
						{
							responseMessage.ParseResponse(true);
							responseMessage.ParseMessage();
						}
						else
						{
							responseMessage.ParseResponse(false);
						}
					}
					catch(PgpException ex)
					{
						// The original exception is kept as the cause, and its message is
						// prefixed.
						throw new PgpException(ex,"Unable to parse response: "+ex.GetErrorMessage());
					}
				}
			}
		}
		/// <summary>
		/// Returns the headers received from the last post, not the ones sent.
		/// </summary>
		public string GetRequestHeaderText()
		{
			return(GetResponseHeaders());
		}
		public byte[] GetRequestBodyBytes()
		{
			return(GetResponseBytes());
		}
		/// <summary>
		/// Clears the outgoing message, the file target and the header flag. Custom headers,
		/// certificates, version, response type and responseMessage are left as they are.
		/// </summary>
		public override void Reset()
		{
			message.ResetState();
			postToFile=null;
			includeHeaders=true;
		}
		private bool IsPostingToFile()
		{
			return(!StringHelper.IsEmpty(postToFile));
		}
		/// <summary>
		/// The event handlers below forward to the listener only when it implements IMailboxWriter.
		/// Otherwise each event is dropped.
		/// </summary>
		public override void OnConnectionStateChanged(int code,string text)
		{
			if(mailboxWriter!=null)
			{
				mailboxWriter.WriteMailboxCode(code,text);
			}
		}
		public override void OnDisconnectionComplete(int code,string text)
		{
			if(mailboxWriter!=null)
			{
				mailboxWriter.WriteMailboxText(code,text);
			}
		}
		public override void RaiseRedirect(string location,bool[] accept)
		{
			if(mailboxWriter!=null)
			{
				mailboxWriter.WriteMailboxFlags(location,accept);
			}
		}
		public override void RaiseCookieReceived(string name,string value,string domain,string path,string expires,bool secure)
		{
			// Cookies are forwarded only while the base client's LastError is null.
			if(mailboxWriter!=null&&LastError==null)
			{
				mailboxWriter.WriteMailboxHeader(name,value,domain,path,expires,secure);
			}
		}
		public override void ForwardChunk(int direction,long position,int length,byte[] data)
		{
			if(mailboxWriter!=null)
			{
				mailboxWriter.WriteMailboxBuffer(direction,position,length,data);
			}
		}
		public override void ForwardMessage(string text)
		{
			// This event and ForwardBlob cast the listener to IBaseWriter2, so the listener must
			// implement that interface as well.
			if(mailboxWriter!=null)
			{
				((IBaseWriter2)mailboxWriter).ForwardMessage(text);
			}
		}
		public override void ForwardBlob(byte[] data,string first,string second,string third,bool[] flags)
		{
			if(mailboxWriter!=null)
			{
				((IBaseWriter2)mailboxWriter).ForwardBlob(data,first,second,third,flags);
			}
		}
		public override void WriteTokenCode(int code,string text)
		{
			if(mailboxWriter!=null)
			{
				mailboxWriter.WriteMailboxLabel(code,text);
			}
		}
	}
}
