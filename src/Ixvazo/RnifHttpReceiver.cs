/*
 * Receives an RNIF message over HTTP. Raw request bytes are buffered in a PayloadHolder. The
 * request headers then settle the RNIF version and response type, and the headers and body are
 * passed to a shared RnifMessage for parsing. The usual order is ReadRequestStream or
 * SetRequestBody, then ParseRequestHeaders (or ReadRequestAndParse), then PrepareResponse, which
 * parses the message and keeps its signed content as the message digest. SendResponse builds an
 * outgoing message from the same RnifMessage and writes it to the configured response file. Most
 * public members forward straight to that message object. Named settings go through
 * ApplyConfigProperty, which hands unknown names to the base class.
 */
using System;
using System.Data;
using System.Globalization;

namespace Ixvazo
{
	internal sealed class RnifHttpReceiver:ExpectSession
	{
		/// <summary>
		/// Holds 0 for sync and 1 for async. SetResponseType sets it, and so does
		/// ParseRequestHeaders when it reads the x-RN-Response-Type header of a 2.0 request.
		/// </summary>
		private int responseType;
		private PayloadHolder payload;
		private IStatusWriter statusWriter;
		private RnifMessage message;
		/// <summary>
		/// Passed to payload.ThrowIfUnavailable in ReadRequestAndParse. The NormalizeCRLF setting
		/// reads and writes it.
		/// </summary>
		private bool normalizeCrlf=false;
		/// <summary>
		/// Holds Version11 (0) or Version20 (1) and starts at 2.0. ParseRequestHeaders overwrites
		/// it, and SendResponse refuses to run while it is 1.1.
		/// </summary>
		private int rnifVersion=Version20;
		/// <summary>
		/// AnyVersion means the version is detected from the request headers, and the other two
		/// values force it. These values are one higher than the rnifVersion codes: ExpectedVersion
		/// 2 yields rnifVersion 1 (Version20).
		/// </summary>
		private int expectedVersion=AnyVersion;
		private bool responseHandled=false;
		private const int AnyVersion=0;
		private const int ExpectVersion11=1;
		private const int ExpectVersion20=2;
		private const int Version11=0;
		private const int Version20=1;
		private const int VersionLimit=2;
		/// <summary>
		/// Stored and reported only through the HTTPStatusCode setting. It starts at 200.
		/// </summary>
		private int httpStatusCode=200;
		/// <summary>
		/// Path that SendResponse writes the built response to. If it is empty, SendResponse
		/// throws. ResetState clears it back to empty.
		/// </summary>
		private string responseFile="";
		/// <summary>
		/// Stays empty until PrepareResponse stores the message's signed content here. The
		/// MessageDigest setting reports it as text.
		/// </summary>
		private byte[] messageDigest=SecurityProvider.EmptyBytes;
		/// <summary>
		/// The listener is optional. If it does not implement IStatusWriter, statusWriter stays
		/// null and WriteTokenCode silently drops status messages.
		/// </summary>
		public RnifHttpReceiver(Object listener,Object context):base(context)
		{
			payload=new PayloadHolder();
			message=new RnifMessage(context);
			if(listener is IStatusWriter)
			{
				statusWriter=(IStatusWriter)listener;
			}
		}
		/// <summary>
		/// Returns the message's list. This is the same list that the AttachmentFilename setting
		/// indexes into, treating its entries as AttachmentPart.
		/// </summary>
		public ObjectList IsPlatformSecurityEnabled()
		{
			return message.GetSyncLock();
		}
		public string GetSynchronizeEvents()
		{
			return(message.GetPayloadName());
		}
		public int AttachCurrentThread()
		{
			return(message.GetEncryptionType());
		}
		public int GetActiveThread()
		{
			return(responseType);
		}
		/// <summary>
		/// Returns rnifVersion as 0 (1.1) or 1 (2.0).
		/// </summary>
		public int IsReady()
		{
			return(rnifVersion);
		}
		public string IsWindowsPlatform()
		{
			return(message.GetSignedContentType());
		}
		public CertificateManager2 GetAbsoluteTimeout()
		{
			return(message.OpenRecordFile());
		}
		/// <summary>
		/// Turns the algorithm OID stored on the message into a name through AlgorithmOidMap. A
		/// read of the SignatureAlgorithm setting reports this value.
		/// </summary>
		public string GetRecordFile()
		{
			return(AlgorithmOidMap.OidToName(message.GetSignatureAlgorithm()));
		}
		public CertificateManager2 GetDelay()
		{
			return(message.GetSignerCertificate());
		}
		public CertificateManager2 GetCharsetModeValue()
		{
			return(message.GetAbsoluteTimeout());
		}
		public string StartTimeoutClock()
		{
			return(message.GetPreambleId());
		}
		public string UpdateDelayClock()
		{
			return(message.GetPreambleVersion());
		}
		public string GetSyncLock()
		{
			return(message.GetPreambleContentId());
		}
		public string OpenRecordFile()
		{
			return(message.GetDeliveryHeaderVersion());
		}
		public string CloseRecordFile()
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
		public string GetPreferredTimeZone()
		{
			return(message.GetServiceHeaderTag());
		}
		public string GetConversationId()
		{
			return(message.GetServiceHeaderOrigin());
		}
		public bool IsCompressionEnabled()
		{
			return(message.IsServiceHeaderFlagged());
		}
		public string GetBusinessCode()
		{
			return(message.GetServiceHeaderRemark());
		}
		public string GetFromRole()
		{
			return(message.GetServiceHeaderNote());
		}
		public string GetToRole()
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
		public ObjectList GetHeaderDocument()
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
		public void SetEncryptionType(int value)
		{
			message.SetEncryptionType(value);
		}
		/// <summary>
		/// Only 0 and 1 are accepted, matching the sync and async codes that ParseRequestHeaders
		/// assigns. A later ParseRequestHeaders on a 2.0 request overwrites this value from the
		/// header.
		/// </summary>
		public void SetResponseType(int value)
		{
			if(value<0||value>1)
			{
				throw new PgpException(3004,"Invalid response type value.");
			}
			responseType=value;
		}
		/// <summary>
		/// Updates the local field and the message together so they stay in step. The accepted
		/// range 0..1 is the rnifVersion coding, not the 0..2 coding of the ExpectedVersion
		/// setting.
		/// </summary>
		public void SetDelay(int value)
		{
			if(value<0||value>1)
			{
				throw new PgpException(3004,"Invalid RNIF version value.");
			}
			rnifVersion=value;
			message.SetRnifVersion(value);
		}
		public void ParseInt(string value)
		{
			message.SetSignatureAlgorithm(value);
		}
		public void SetEncryptionCertificate(CertificateManager2 value)
		{
			message.SetEncryptionCertificate(value);
		}
		public void SetSignerCertificate(CertificateManager2 value)
		{
			message.SetSignerCertificate(value);
		}
		public void SetSigningCertificate(CertificateManager2 value)
		{
			message.SetSigningCertificate(value);
		}
		public void SetPreambleSource(string value)
		{
			message.SetPreambleSource(value);
		}
		public void SetPreambleType(string value)
		{
			message.SetPreambleType(value);
		}
		public void PassThrough(string value)
		{
			message.SetPreambleLocation(value);
		}
		public void SetDeliveryHeaderSource(string value)
		{
			message.SetDeliveryHeaderSource(value);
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
		/// Stores the raw request bytes. ParseRequestHeaders and PrepareResponse both check
		/// payload.HasContent before doing any work.
		/// </summary>
		public void SetRequestBody(byte[] value)
		{
			payload.SetContentBytes(value);
		}
		/// <summary>
		/// Returns whatever bytes the payload holds, which are the same bytes SetRequestBody or
		/// ReadRequestStream stored.
		/// </summary>
		public byte[] GetResponseBody()
		{
			return(payload.GetContentBytes());
		}
		public void SetHeaderDocument(ObjectList value)
		{
			payload.SetProperties(value);
		}
		public ObjectList GetHeaderDocumentValue()
		{
			return(payload.GetPropertyList());
		}
		/// <summary>
		/// Parses the text into a fresh list and replaces the previous headers rather than merging
		/// with them. GetHeaderText serializes them back through HeaderBlock.
		/// </summary>
		public void SetHeaderText(string value)
		{
			ObjectList headers=new ObjectList();
			HeaderBlock.ParseInto(headers,value);
			SetHeaderDocument(headers);
		}
		public string GetHeaderText()
		{
			return(HeaderBlock.Serialize(GetHeaderDocumentValue()));
		}
		/// <summary>
		/// A valueless property is a read and returns the current value as a string. A property
		/// with a value is a write and returns "" at the end. MessageDigest and AttachmentFilename
		/// only match when valueless, so a write to either falls through to the base class.
		/// TransferredHeaders and TransferredData ignore writes and return "".
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if(property.IsNamed("AttachmentOutputPath"))
			{
				if(property.IsValueless())
				{
					return(message.GetOutputFolder());
				}
				message.SetOutputFolder(property.GetRawValue());
			}
			else if(property.IsNamed("MessageDigest")&&property.IsValueless())
			{
				return(StringHelper.GetString(messageDigest));
			}
			else if(property.IsNamed("SignatureAlgorithm"))
			{
				if(property.IsValueless())
				{
					return(GetRecordFile());
				}
				message.SetDigestAlgorithm(property.GetRawValue());
			}
			else if(property.IsNamed("NormalizeCRLF"))
			{
				if(property.IsValueless())
				{
					// Reads return "True" or "False", as bool.ToString produces.
					return(normalizeCrlf.ToString());
				}
				normalizeCrlf=property.GetBooleanValue();
			}
			else if(property.IsNamed("ContentIdWithBrackets"))
			{
				if(property.IsValueless())
				{
					return(message.GetLastError().ToString());
				}
				message.SetUseMasterThread(property.GetBooleanValue());
			}
			else if(property.IsNamed("IncludePrologueAndDTD"))
			{
				if(property.IsValueless())
				{
					return(message.IsLegacyPlatformSecurity().ToString());
				}
				message.SetSynchronizeEvents(property.GetBooleanValue());
			}
			else if(property.IsNamed("TransferredHeaders"))
			{
				if(property.IsValueless())
				{
					return(payload.GetProperties().ToString());
				}
			}
			else if(property.IsNamed("TransferredData"))
			{
				if(property.IsValueless())
				{
					return(StringHelper.GetString(payload.GetContentBytes()));
				}
			}
			else if(property.IsNamed("HTTPStatusCode"))
			{
				if(property.IsValueless())
				{
					return(httpStatusCode.ToString());
				}
				httpStatusCode=property.GetIntValue();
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
			else if(property.IsNamed("ExpectedVersion"))
			{
				// A value of 0 means detect, 1 forces 1.1 and 2 forces 2.0. Any other integer is
				// accepted here but makes the next ParseRequestHeaders throw.
				if(property.IsValueless())
				{
					return(expectedVersion.ToString());
				}
				expectedVersion=property.GetIntValue();
			}
			else if(property.IsNamed("AllowDifferentContentType"))
			{
				if(property.IsValueless())
				{
					return(message.IsVerifyContentType().ToString());
				}
				message.SetVerifyContentType(property.GetBooleanValue());
			}
			else if(property.IsNamed("RequireEncryption"))
			{
				if(property.IsValueless())
				{
					return(message.GetActiveThread().ToString());
				}
				message.SetEncryptionExpected(property.GetBooleanValue());
			}
			else if(property.IsNamed("RequireSignature"))
			{
				if(property.IsValueless())
				{
					return(message.GetDelay().ToString());
				}
				message.SetSignatureExpected(property.GetBooleanValue());
			}
			else if(property.IsNamed("responseToFile"))
			{
				if(property.IsValueless())
				{
					return(responseFile??"");
				}
				responseFile=property.GetRawValue();
			}
			else if(property.IsNamed("ParsedServiceHeader"))
			{
				// This setting is read-only. A write returns "" at once and changes nothing.
				if(property.IsValueless())
				{
					return(message.GetServiceHeaderText()??"");
				}
				else
				{
					return("");
				}
			}
			else if(property.IsNamed("AttachmentFilename")&&property.IsValueless())
			{
				// The property's index selects an entry in the message's attachment list. A null
				// entry gives "" instead of a path.
				AttachmentPart part=(AttachmentPart)message.GetSyncLock().Get(property.GetIndex());
				if(part!=null)
				{
					return(part.GetFilePath());
				}
				return("");
			}
			else
			{
				return(base.ApplyConfigProperty(property));
			}
			return("");
		}
		/// <summary>
		/// Reads 4096-byte chunks until Read returns 0 and buffers the whole body in memory. For
		/// example, a 10000-byte body arrives as reads of 4096, 4096 and 1808, then 0. The payload
		/// is replaced only after the loop finishes. An IOException is rethrown as PgpException 751
		/// carrying the original message.
		/// </summary>
		public void ReadRequestStream(ByteStream2 stream)
		{
			try
			{
				ByteBuffer2 buffer=new ByteBuffer2();
				byte[] chunk=new byte[4096];
				int read=0;
				while((read=stream.Read(chunk,0,chunk.Length))>0)
				{
					buffer.Append(chunk,0,read);
				}
				SetRequestBody(buffer.ToByteArray());
			}
			catch(System.IO.IOException ex)
			{
				throw new PgpException(751,PgpException.GetMessage(ex));
			}
		}
		/// <summary>
		/// Works on the bytes already read, so it throws if the payload is empty. The message state
		/// is reset first so values from an earlier request do not carry into this one.
		/// </summary>
		public void ParseRequestHeaders()
		{
			if(!payload.HasContent())
			{
				throw new PgpException(3001,"Must read HTTP request first.");
			}
			message.ResetState();
			message.SetStorageFolder(payload.GetRawText());
			HeaderCollection headers=payload.GetProperties();
			if(expectedVersion==AnyVersion)
			{
				// With no fixed version, the x-RN-Version header decides. Only the exact,
				// case-sensitive values V01.01 and V02.00 are recognised, and any other non-empty
				// value throws.
				string versionHeader=headers.GetFirstValue("x-RN-Version");
				if(versionHeader==null||versionHeader.Equals(""))
				{
					// A missing version header is tolerated only when Content-type names the RNIF
					// 1.1 agent type. For example, "Application/X-RosettaNet-Agent; version=1.0"
					// lowercases to a match and selects 1.1. An absent or other Content-type
					// throws.
					bool missing=true;
					string contentType=headers.GetFirstValue("Content-type");
					if(contentType!=null&&contentType.Length>0)
					{
						// The invariant culture keeps the lowercase match independent of the
						// current culture.
						contentType=contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
						if(contentType.IndexOf("application/x-rosettanet-agent",StringComparison.Ordinal)>=0)
						{
							rnifVersion=Version11;
							missing=false;
						}
					}
					if(missing)
					{
						throw new PgpException(3003,"Missing x-RN-Version header in HTTP request.");
					}
				}
				else if(versionHeader.Equals("RosettaNet/V01.01"))
				{
					rnifVersion=Version11;
				}
				else if(versionHeader.Equals("RosettaNet/V02.00"))
				{
					rnifVersion=Version20;
				}
				else
				{
					throw new PgpException(3004,"Unknown x-RN-Version header value.");
				}
			}
			else if(expectedVersion==ExpectVersion11)
			{
				rnifVersion=Version11;
			}
			else if(expectedVersion==ExpectVersion20)
			{
				rnifVersion=Version20;
			}
			else
			{
				throw new PgpException(3004,"Unknown ExpectedVersion config value.");
			}
			// The message learns the version before ParseResponse runs below.
			message.SetRnifVersion(rnifVersion);
			// Only 2.0 requests must carry x-RN-Response-Type. For 1.1, responseType keeps its
			// previous value.
			if(rnifVersion==Version20)
			{
				string responseTypeHeader=headers.GetFirstValue("x-RN-Response-Type");
				if(responseTypeHeader==null||responseTypeHeader.Equals(""))
				{
					throw new PgpException(3003,"Missing x-RN-Response-Type header in HTTP request.");
				}
				else if(responseTypeHeader.Equals("sync"))
				{
					responseType=0;
				}
				else if(responseTypeHeader.Equals("async"))
				{
					responseType=1;
				}
				else
				{
					throw new PgpException(3004,"Unknown x-RN-Response-Type header value.");
				}
			}
			// The headers are passed as serialized text and the body as raw bytes. The message
			// gets the raw body only here, so later steps depend on this call.
			message.SetMultipartHeader(payload.GetProperties().ToString());
			message.SetRawMessage(payload.GetContentBytes());
			message.ParseResponse(true);
		}
		/// <summary>
		/// Needs a read request. It sets the charset from ByteEncoding on the message configuration
		/// before parsing. It then keeps the signed content so the MessageDigest setting can report
		/// it later.
		/// </summary>
		public void PrepareResponse()
		{
			if(!payload.HasContent())
			{
				throw new PgpException(3001,"Must read HTTP request first.");
			}
			message.GetConfiguration().SetCharset(ByteEncoding.GetCharset());
			message.ParseMessage();
			messageDigest=message.GetSignedContent();
		}
		/// <summary>
		/// Hands the normalizeCrlf flag to the payload check, then runs the full header parse.
		/// </summary>
		public void ReadRequestAndParse()
		{
			payload.ThrowIfUnavailable(normalizeCrlf);
			ParseRequestHeaders();
		}
		/// <summary>
		/// Returns the first value of the named request header. The result can be null, which
		/// ParseRequestHeaders also allows for.
		/// </summary>
		public string GetRequestHeader(string name)
		{
			return(payload.GetProperties().GetFirstValue(name));
		}
		/// <summary>
		/// Clears the message and the response path only. The payload, version, response type and
		/// message digest keep their values.
		/// </summary>
		public void ResetState()
		{
			message.ResetState();
			responseFile="";
			responseHandled=false;
		}
		/// <summary>
		/// RNIF 1.1 requests get no response from here. The message is built before the path check,
		/// so a missing responseFile still builds the message and then throws.
		/// </summary>
		public void SendResponse()
		{
			if(rnifVersion==Version11)
			{
				throw new PgpException(PlatformUnavailableError,"This method is unavailable for version 1.1.");
			}
			message.BuildMessage();
			if(StringHelper.IsEmpty(responseFile))
			{
				throw new PgpException(721,"There is no HTTP environment in which to send a response.");
			}
			// Writes the built multipart header and raw message to responseFile, with a content
			// length.
			Hl7Utilities.WriteWithContentLength(message.GetMultipartHeader(),message.GetRawMessage(),responseFile);
		}
		public void NotImplementedOperation()
		{
			throw new PgpException(PlatformUnavailableError,"Not yet implemented.");
		}
		/// <summary>
		/// Forwards status codes to the listener only when it implements IStatusWriter. Otherwise
		/// the codes are discarded.
		/// </summary>
		public override void WriteTokenCode(int code,string text)
		{
			if(statusWriter!=null)
			{
				statusWriter.WriteStatus(code,text);
			}
		}
	}
}
