#pragma warning disable 1591

using System;
using System.IO;
#if !(NOLISTENERS)

#endif



namespace Ixvazo
{
	internal class SecureMessageSettings:IFrameWriter,IBaseWriter2,IDisposable
	{
		public  const int ZeroValue = 0;
		public  const int OneValue = 1;
		public  const int ZeroCode = 0;
		public  const int OneCode = 1;
		public  const int TwoCode = 2;
		public  const int ThreeCode = 3;
		As3Receiver receiver;
		IBodyWriter listener;

		public SecureMessageSettings() : this(null,null){}

		public SecureMessageSettings(IBodyWriter sink): this(sink,null){}

		public SecureMessageSettings(IBodyWriter sink,object context)
		{
			listener=sink;
			try
			{
				receiver=new As3Receiver(this,(context==null?this:context));
				receiver.SetSubjectHeader("");
				receiver.ParseIntLenient("");
				receiver.SetRecordFile("1.0");
				receiver.SetCompressionFormat(0);
				receiver.SetEncryptionAlgorithm("3DES");
				receiver.SetLogDirectory("");
				receiver.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
				receiver.SetMdnTo("");
				receiver.SetExpectedMic("");
				receiver.SetAutoConnect(true);
				receiver.SetSignature("");
				receiver.SetEncryptionKey("");
				receiver.SetPassword2("");
				receiver.SetSigningAlgorithm("sha-256");
				receiver.SetMaxSize(3);
				receiver.SetSubject("");
				receiver.SetTimeoutSeconds(60);
				receiver.SetCertificate("");
				}
			catch(PgpException){}
		}


		public void Dispose(){
			if(receiver!=null){
				receiver.Dispose();
				receiver=null;

			}
		}


		public void SetEventSink(IBodyWriter sink)
		{
			listener=sink;
		}

		public string GetMessageVersion()
		{
			return receiver.GetSynchronizeEvents();
		}


		public void SetContentType(string value)
		{
			try
			{
				receiver.SetSubjectHeader(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetContentType()
		{
			return receiver.AttachCurrentThread();
		}


		public void SetSignatureAlgorithm(string value)
		{
			try
			{
				receiver.ParseIntLenient(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSignatureAlgorithm()
		{
			return receiver.IsPlatformSecurityEnabled();
		}


		public void SetEncryptionAlgorithm(string value)
		{
			try
			{
				receiver.SetRecordFile(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}

		public void RemoveRecipientAt(int index)
		{
			receiver.GetEncodeUrl().RemoveAt(index);
		}


		public void ClearRecipients()
		{
			receiver.GetEncodeUrl().Clear();
		}


		public void AddRecipient()
		{
			receiver.GetEncodeUrl().Add(new MimeAttachment());
		}


		public void AddRecipientWithName(string name)
		{
			receiver.GetEncodeUrl().Add(new MimeAttachment(name));
		}


		public void AddRecipientWithNameAndKey(string name,string key)
		{
			receiver.GetEncodeUrl().Add(new MimeAttachment(name,key));
		}


		public void AddRecipientWithNameKeyAndType(string name,string key,string type)
		{
			receiver.GetEncodeUrl().Add(new MimeAttachment(name,key,type));
		}


		public int GetRecipientCount()
		{
			return receiver.GetEncodeUrl().Count;
		}


		public string GetRecipientName(int index)
		{
			return ((MimeAttachment)receiver.GetEncodeUrl()[index]).GetMediaType();
		}


		public void SetRecipientName(int index,string value)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).ParseContentType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public byte[] GetRecipientCertificate(int index)
		{
			return ((MimeAttachment)receiver.GetEncodeUrl()[index]).GetHeaderString();
		}


		public string GetRecipientCertificateText(int index)
		{
			try
			{
				return TextEncoder.GetString(((MimeAttachment)receiver.GetEncodeUrl()[index]).GetHeaderString(),receiver.GetEncodingName());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetRecipientCertificate(int index,byte[] data)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetContent(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetRecipientCertificateRange(int index,byte[] data,int offset,int length)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetContent(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetRecipientCertificateFromString(int index,string value)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetContent(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetRecipientEmail(int index)
		{
			return ((MimeAttachment)receiver.GetEncodeUrl()[index]).GetFileName();
		}


		public void SetRecipientEmail(int index,string value)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetFileName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetRecipientSubject(int index)
		{
			return ((MimePart2)(MimeAttachment)receiver.GetEncodeUrl()[index]).GetHeaderString();
		}


		public void SetRecipientSubject(int index,string value)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetHeadersFromString(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public Stream GetRecipientStream(int index)
		{
			return (Stream)((MimeAttachment)receiver.GetEncodeUrl()[index]).GetContentTypeParams();
		}


		public void SetRecipientStream(int index,Stream stream)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetPrimaryPayload((ByteStream2)stream);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetRecipientKeyId(int index)
		{
			return ((MimeAttachment)receiver.GetEncodeUrl()[index]).GetFieldName();
		}


		public void SetRecipientKeyId(int index,string value)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetFieldName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public Stream GetRecipientData(int index)
		{
			return (Stream)((MimeAttachment)receiver.GetEncodeUrl()[index]).GetSecondaryPayload();
		}


		public void SetRecipientData(int index,Stream stream)
		{
			try
			{
				((MimeAttachment)receiver.GetEncodeUrl()[index]).SetSecondaryPayload((ByteStream2)stream);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetCompressionValue()
		{
			return receiver.GetDataStream();
		}


		public string GetCompressionName()
		{

			try
			{
				int code=this.GetCompressionValue();
				switch(code)
				{
					case 0:
						return "NONE";
					case 1:
						return "ZLIB";
					default:
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetCompressionValue(int value)
		{
			try
			{
				receiver.SetCompressionFormat(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetCompressionName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "NONE":
					this.SetCompressionValue(0);
					break;
				 case "ZLIB":
					this.SetCompressionValue(1);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public bool IsCompressionEnabled()
		{
			return receiver.GetSyncLock();
		}


		public void SetCompressionEnabled(bool value)
		{
			try
			{
				receiver.SetSecure(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ClearSigner()
		{
			try
			{
				receiver.SetPayload(null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSigner()
		{
			try
			{
				receiver.SetPayload(new SignatureInfo());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSignerWithCertificate(byte[] data,string name)
		{
			try
			{
				receiver.SetPayload(new SignatureInfo(data!=null?(byte[])data.Clone():null,name));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSignerWithKeyFile(string path,string name)
		{
			try
			{
				receiver.SetPayload(new SignatureInfo(path,name));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public byte[] GetSignerCertificate()
		{
			return ((As2Sender)receiver).IsPlatformSecurityEnabled().GetData();
		}


		public void SetSignerCertificate(byte[] data)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSignerCertificateRange(byte[] data,int offset,int length)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSignerCertificateFromString(string value)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSignerEmail()
		{
			return ((As2Sender)receiver).IsPlatformSecurityEnabled().GetContentType();
		}


		public void SetSignerEmail(string value)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetContentType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSignerSubject()
		{
			return ((As2Sender)receiver).IsPlatformSecurityEnabled().GetFilePath();
		}


		public void SetSignerSubject(string value)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetFileName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public Stream GetSignerStream()
		{
			return (Stream)((As2Sender)receiver).IsPlatformSecurityEnabled().GetInputStream();
		}


		public void SetSignerStream(Stream stream)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetInputStream((ByteStream2)stream);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSignerKeyId()
		{
			return ((As2Sender)receiver).IsPlatformSecurityEnabled().GetName();
		}


		public void SetSignerKeyId(string value)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public Stream GetSignerData()
		{
			return (Stream)((As2Sender)receiver).IsPlatformSecurityEnabled().GetOutputStream();
		}


		public void SetSignerData(Stream stream)
		{
			try
			{
				((As2Sender)receiver).IsPlatformSecurityEnabled().SetOutputStream((ByteStream2)stream);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetEncoding()
		{
			return receiver.GetPostDataAfterNegotiate();
		}


		public void SetEncoding(string value)
		{
			try
			{
				receiver.SetEncryptionAlgorithm(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ClearCertificate()
		{
			try
			{
				receiver.SetProfile((FirewallSettings)null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddCertificate()
		{
			try
			{
				receiver.SetProfile(new FirewallSettings());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public bool IsCertificateValid()
		{
			return receiver.GetProfile().IsAutoDetect();
		}


		public void SetCertificateValid(bool value)
		{
			try
			{
				receiver.GetProfile().SetAutoDetect(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetCertificateFormat()
		{
			return receiver.GetProfile().GetFirewallType();
		}


		public string GetCertificateFormatName()
		{

			try
			{
				int code=this.GetCertificateFormat();
				switch(code)
				{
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetCertificateFormat(int value)
		{
			try
			{
				receiver.GetProfile().SetFirewallType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetCertificateFormatName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "NONE":
					SetCertificateFormat(0);
					break;
				 case "TUNNEL":
					SetCertificateFormat(1);
					break;
				 case "SOCKS4":
					SetCertificateFormat(2);
					break;
				 case "SOCKS5":
					SetCertificateFormat(3);
					break;
				 case "SOCKS4A":
					SetCertificateFormat(10);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetCertificatePassword()
		{
			return receiver.GetProfile().GetHost();
		}


		public void SetCertificatePassword(string value)
		{
			try
			{
				receiver.GetProfile().SetHost(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetCertificateAlias()
		{
			return receiver.GetProfile().GetPassword();
		}


		public void SetCertificateAlias(string value)
		{
			try
			{
				receiver.GetProfile().SetPassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetCertificateFlags()
		{
			return receiver.GetProfile().GetPort();
		}


		public void SetCertificateFlags(int value)
		{
			try
			{
				receiver.GetProfile().SetPort(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetCertificateSource()
		{
			return receiver.GetProfile().GetUser();
		}


		public void SetCertificateSource(string value)
		{
			try
			{
				receiver.GetProfile().SetUser(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetHashAlgorithm(string value)
		{
			try
			{
				receiver.SetFileName4(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetHashAlgorithm()
		{
			return receiver.IsReady();
		}


		public string GetOutputFormat()
		{
			return receiver.GetLocalHost();
		}


		public void SetOutputFormat(string value)
		{
			try
			{
				receiver.SetLocalHost(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetCharset()
		{
			return ((As2Sender)receiver).GetCharsetModeValue();
		}


		public void SetCharset(string value)
		{
			try
			{
				receiver.SetLogDirectory(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetTransferEncoding()
		{
			return ((As2Sender)receiver).IsWindowsPlatform();
		}


		public string GetBoundary()
		{
			return receiver.GetMdnOptions();
		}


		public void SetBoundary(string value)
		{
			try
			{
				receiver.SetMdnOptions(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ClearEncryptionKey()
		{
			try
			{
				receiver.ParseMdn(null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddEncryptionKey()
		{
			try
			{
				receiver.ParseMdn(new DispositionReceipt());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddEncryptionKeyWithData(string name,byte[] data)
		{
			try
			{
				receiver.ParseMdn(new DispositionReceipt(name,data!=null?(byte[])data.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public byte[] GetEncryptionKeyData()
		{
			return receiver.ResetRequestKind().GetData();
		}


		public void SetEncryptionKeyData(byte[] data)
		{
			try
			{
				receiver.ResetRequestKind().SetData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetEncryptionKeyDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.ResetRequestKind().SetData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetEncryptionKeyDataFromString(string value)
		{
			try
			{
				receiver.ResetRequestKind().SetData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetEncryptionKeyLength()
		{
			return receiver.ResetRequestKind().GetHeaderCount();
		}


		public string GetEncryptionKeyName()
		{
			return receiver.ResetRequestKind().GetCurrentHeaderName();
		}


		public int GetEncryptionKeyFlags()
		{
			return receiver.ResetRequestKind().GetHeaderIndex();
		}


		public void SetEncryptionKeyFlags(int value)
		{
			try
			{
				receiver.ResetRequestKind().SetHeaderIndex(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetEncryptionKeyPassword()
		{
			return receiver.ResetRequestKind().GetContent();
		}


		public void SetEncryptionKeyPassword(string value)
		{
			try
			{
				receiver.ResetRequestKind().SetContent(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetEncryptionKeyAlgorithm()
		{
			return receiver.ResetRequestKind().GetCurrentHeaderValue();
		}


		public string GetEncryptionKeyIdentifier()
		{
			return receiver.ResetRequestKind().GetDispositionNotification();
		}


		public string GetEncryptionKeyDescription()
		{
			return receiver.ResetRequestKind().GetTextPart();
		}


		public string GetEncryptionKeyType()
		{
			return receiver.ResetRequestKind().GetReceivedMic();
		}


		public string GetEncryptionKeyOwner()
		{
			return receiver.ResetRequestKind().GetProtocolName();
		}


		public string GetMessageId()
		{
			return receiver.GetResponseState();
		}


		public void SetMessageId(string value)
		{
			try
			{
				receiver.SetMdnTo(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSubject()
		{
			return receiver.IsContentLengthZero();
		}


		public void SetSubject(string value)
		{
			try
			{
				receiver.SetMessageId(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetFromAddress()
		{
			return receiver.GetExpectedMic();
		}


		public void SetFromAddress(string value)
		{
			try
			{
				receiver.SetExpectedMic(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public bool IsSignatureRequired()
		{
			return receiver.IsAutoConnect();
		}


		public void SetSignatureRequired(bool value)
		{
			try
			{
				receiver.SetAutoConnect(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetReplyTo()
		{
			return receiver.CloseRecordFile();
		}


		public void SetReplyTo(string value)
		{
			try
			{
				receiver.SetSignature(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ClearSmimeKey()
		{
			try
			{
				receiver.SetReceiptSignerCertificate(null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKey()
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyFromFile(string path)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(path));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyFromData(byte[] data)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(data!=null?(byte[])data.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithNames(int storeType,string store,string password,string subject)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithAllNames(int storeType,string store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithBytes(int storeType,string store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithByteId(int storeType,byte[] store,string password,string subject)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithByteIdAndPassword(int storeType,byte[] store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeKeyWithBothBytes(int storeType,byte[] store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetReceiptSignerCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyName()
		{
			return receiver.GetReceiptSignerCertificate().GetNotAfter();
		}


		public byte[] GetSmimeKeyData()
		{
			return receiver.GetReceiptSignerCertificate().GetPublicBytes();
		}


		public void SetSmimeKeyData(byte[] data)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyDataFromString(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyPath()
		{
			return receiver.GetReceiptSignerCertificate().GetNotBefore();
		}


		public string GetSmimeKeyPassword()
		{
			return receiver.GetReceiptSignerCertificate().GetExtKeyUsage();
		}


		public void SetSmimeKeyPassword(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyAlgorithm()
		{
			return receiver.GetReceiptSignerCertificate().GetMd5Fingerprint();
		}


		public string GetSmimeKeyIdentifier()
		{
			return receiver.GetReceiptSignerCertificate().GetCommonName();
		}


		public string GetSmimeKeyDescription()
		{
			return receiver.GetReceiptSignerCertificate().GetPrivateKeyExport();
		}


		public bool IsSmimeKeyActive()
		{
			return receiver.GetReceiptSignerCertificate().HasPrivateKey();
		}


		public string GetSmimeKeyOwner()
		{
			return receiver.GetReceiptSignerCertificate().GetPrivateKeyInfo();
		}


		public string GetSmimeKeyType()
		{
			return receiver.GetReceiptSignerCertificate().GetPrivateKeyExportXml();
		}


		public string GetSmimeKeyFlags()
		{
			return receiver.GetReceiptSignerCertificate().GetKeyAlgorithmName();
		}


		public void SetSmimeKeyDescription(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyLength()
		{
			return receiver.GetReceiptSignerCertificate().GetVersion();
		}


		public string GetSmimeKeyAlias()
		{
			return receiver.GetReceiptSignerCertificate().GetSerialNumber();
		}


		public string GetSmimeKeySource()
		{
			return receiver.GetReceiptSignerCertificate().GetSignature();
		}


		public byte[] GetSmimeKeyFingerprint()
		{
			return receiver.GetReceiptSignerCertificate().GetCertData();
		}


		public void SetSmimeKeyFingerprint(byte[] data)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyFingerprintRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyFingerprintFromString(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyThumbprint()
		{
			return receiver.GetReceiptSignerCertificate().GetStorePassword();
		}


		public void SetSmimeKeyThumbprint(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyFormat()
		{
			return receiver.GetReceiptSignerCertificate().GetStoreType();
		}


		public string GetSmimeKeyFormatName()
		{

			try
			{
				int code=this.GetSmimeKeyFormat();
				switch(code)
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyFormat(int value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyFormatName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "USER":
					this.SetSmimeKeyFormat(0);
					break;
				 case "MACHINE":
					this.SetSmimeKeyFormat(1);
					break;
				 case "PFXFILE":
					this.SetSmimeKeyFormat(2);
					break;
				 case "PFXBLOB":
					this.SetSmimeKeyFormat(3);
					break;
				 case "JKSFILE":
					this.SetSmimeKeyFormat(4);
					break;
				 case "JKSBLOB":
					this.SetSmimeKeyFormat(5);
					break;
				 case "PEMKEY_FILE":
					this.SetSmimeKeyFormat(6);
					break;
				 case "PEMKEY_BLOB":
					this.SetSmimeKeyFormat(7);
					break;
				 case "PUBLIC_KEY_FILE":
					this.SetSmimeKeyFormat(8);
					break;
				 case "PUBLIC_KEY_BLOB":
					this.SetSmimeKeyFormat(9);
					break;
				 case "SSHPUBLIC_KEY_BLOB":
					this.SetSmimeKeyFormat(10);
					break;
				 case "P7BFILE":
					this.SetSmimeKeyFormat(11);
					break;
				 case "P7BBLOB":
					this.SetSmimeKeyFormat(12);
					break;
				 case "SSHPUBLIC_KEY_FILE":
					this.SetSmimeKeyFormat(13);
					break;
				 case "PPKFILE":
					this.SetSmimeKeyFormat(14);
					break;
				 case "PPKBLOB":
					this.SetSmimeKeyFormat(15);
					break;
				 case "XMLFILE":
					this.SetSmimeKeyFormat(16);
					break;
				 case "XMLBLOB":
					this.SetSmimeKeyFormat(17);
					break;
				 case "JWKFILE":
					this.SetSmimeKeyFormat(18);
					break;
				 case "JWKBLOB":
					this.SetSmimeKeyFormat(19);
					break;
				 case "SECURITY_KEY":
					this.SetSmimeKeyFormat(20);
					break;
				 case "BCFKSFILE":
					this.SetSmimeKeyFormat(21);
					break;
				 case "BCFKSBLOB":
					this.SetSmimeKeyFormat(22);
					break;
				 case "AUTO":
					this.SetSmimeKeyFormat(99);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyIssuer()
		{
			return receiver.GetReceiptSignerCertificate().GetSubjectNameText();
		}


		public void SetSmimeKeyIssuer(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeySubject()
		{
			return receiver.GetReceiptSignerCertificate().GetSubjectAltNames();
		}


		public string GetSmimeKeySerial()
		{
			return receiver.GetReceiptSignerCertificate().GetSubjectKeyHash();
		}


		public string GetSmimeKeyProvider()
		{
			return receiver.GetReceiptSignerCertificate().GetSubjectText();
		}


		public string GetSmimeKeyContainer()
		{
			return receiver.GetReceiptSignerCertificate().GetIssuerHash();
		}


		public string GetSmimeKeyStore()
		{
			return receiver.GetReceiptSignerCertificate().GetKeyUsageName();
		}


		public void SetSmimeKeyStore(string value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyTimeout()
		{
			return receiver.GetReceiptSignerCertificate().GetKeyUsageFlags();
		}


		public void SetSmimeKeyTimeout(int value)
		{
			try
			{
				receiver.GetReceiptSignerCertificate().SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyUsage()
		{
			return receiver.GetReceiptSignerCertificate().GetSignatureAlgorithm();
		}


		public void RemoveSmimeKeyAt(int index)
		{
			receiver.IsIdle().RemoveAt(index);
		}


		public void ClearSmimeKeys()
		{
			receiver.IsIdle().Clear();
		}


		public void AddEmptySmimeKey()
		{
			receiver.IsIdle().Add(new CertificateManager2());
		}


		public void AddSmimeKeyNamed(string path)
		{
			receiver.IsIdle().Add(new CertificateManager2(path));
		}


		public void AddSmimeKeyBytes(byte[] data)
		{
			receiver.IsIdle().Add(new CertificateManager2(data!=null?(byte[])data.Clone():null));
		}


		public void AddSmimeKeyEntry(int storeType,string store,string password,string subject)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store,password,subject));
		}


		public void AddSmimeKeyEntryFull(int storeType,string store,string password,string subject,string configuration)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store,password,subject,configuration));
		}


		public void AddSmimeKeyEntryBytes(int storeType,string store,string password,byte[] encoded)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
		}


		public void AddSmimeKeyEntryByteId(int storeType,byte[] store,string password,string subject)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
		}


		public void AddSmimeKeyEntryByteIdFull(int storeType,byte[] store,string password,string subject,string configuration)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,configuration));
		}


		public void AddSmimeKeyEntryBothBytes(int storeType,byte[] store,string password,byte[] encoded)
		{
			receiver.IsIdle().Add(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
		}


		public int GetSmimeKeyEntryCount()
		{
			return receiver.IsIdle().Count;
		}


		public string GetSmimeKeyEntryName(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetNotAfter();
		}


		public byte[] GetSmimeKeyEntryData(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetPublicBytes();
		}


		public string GetSmimeKeyEntryText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)receiver.IsIdle()[index]).GetPublicBytes(),receiver.GetEncodingName());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryData(int index,byte[] data)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryDataRange(int index,byte[] data,int offset,int length)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryDataFromString(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntryAlgorithm(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetNotBefore();
		}


		public string GetSmimeKeyEntryIdentifier(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetExtKeyUsage();
		}


		public void SetSmimeKeyEntryAlgorithm(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntryDescription(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetMd5Fingerprint();
		}


		public string GetSmimeKeyEntryOwner(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetCommonName();
		}


		public string GetSmimeKeyEntryType(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetPrivateKeyExport();
		}


		public bool IsSmimeKeyEntryActive(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).HasPrivateKey();
		}


		public string GetSmimeKeyEntryFlags(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetPrivateKeyInfo();
		}


		public string GetSmimeKeyEntryLength(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetPrivateKeyExportXml();
		}


		public string GetSmimeKeyEntryAlias(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetKeyAlgorithmName();
		}


		public void SetSmimeKeyEntryAlias(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyEntryFormat(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetVersion();
		}


		public string GetSmimeKeyEntrySource(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSerialNumber();
		}


		public string GetSmimeKeyEntryThumbprint(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSignature();
		}


		public byte[] GetSmimeKeyEntryFingerprint(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetCertData();
		}


		public string GetSmimeKeyEntryFingerprintText(int index)
		{
			try
			{
				return TextEncoder.GetString(((CertificateManager2)receiver.IsIdle()[index]).GetCertData(),receiver.GetEncodingName());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryFingerprint(int index,byte[] data)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryFingerprintRange(int index,byte[] data,int offset,int length)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeKeyEntryFingerprintFromString(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntryIssuer(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetStorePassword();
		}


		public void SetSmimeKeyEntryIssuer(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyEntryFormatCode(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetStoreType();
		}


		public void SetSmimeKeyEntryFormatCode(int index,int value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntrySubject(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSubjectNameText();
		}


		public void SetSmimeKeyEntrySubject(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntrySerial(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSubjectAltNames();
		}


		public string GetSmimeKeyEntryProvider(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSubjectKeyHash();
		}


		public string GetSmimeKeyEntryContainer(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSubjectText();
		}


		public string GetSmimeKeyEntryStore(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetIssuerHash();
		}


		public string GetSmimeKeyEntryKeyId(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetKeyUsageName();
		}


		public void SetSmimeKeyEntryKeyId(int index,string value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeKeyEntryTimeout(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetKeyUsageFlags();
		}


		public void SetSmimeKeyEntryTimeout(int index,int value)
		{
			try
			{
				((CertificateManager2)receiver.IsIdle()[index]).SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeKeyEntryUsage(int index)
		{
			return ((CertificateManager2)receiver.IsIdle()[index]).GetSignatureAlgorithm();
		}


		public string GetSmimeKeyAliasName()
		{
			return receiver.GetEncryptionKey();
		}


		public void SetSmimeKeyAliasName(string value)
		{
			try
			{
				receiver.SetEncryptionKey(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeProfile()
		{
			return receiver.GetAbsoluteTimeout();
		}


		public void SetSmimeProfile(string value)
		{
			try
			{
				receiver.SetPassword2(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeMode()
		{
			return receiver.GetRetryCount();
		}


		public void SetSmimeMode(int value)
		{
			try
			{
				receiver.SetRetryCount(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeDigest()
		{
			return receiver.GetRequestUrl();
		}


		public void SetSmimeDigest(string value)
		{
			try
			{
				receiver.SetSigningAlgorithm(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ClearSmimeSigner()
		{
			try
			{
				receiver.SetSigningCertificate(null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSigner()
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerFromFile(string path)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(path));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerFromData(byte[] data)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(data!=null?(byte[])data.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithNames(int storeType,string store,string password,string subject)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithAllNames(int storeType,string store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithBytes(int storeType,string store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithByteId(int storeType,byte[] store,string password,string subject)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithByteIdFull(int storeType,byte[] store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerWithBothBytes(int storeType,byte[] store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetSigningCertificate(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerName()
		{
			return receiver.GetHost().GetNotAfter();
		}


		public byte[] GetSmimeSignerData()
		{
			return receiver.GetHost().GetPublicBytes();
		}


		public void SetSmimeSignerData(byte[] data)
		{
			try
			{
				receiver.GetHost().SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetHost().SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerDataFromString(string value)
		{
			try
			{
				receiver.GetHost().SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerPath()
		{
			return receiver.GetHost().GetNotBefore();
		}


		public string GetSmimeSignerPassword()
		{
			return receiver.GetHost().GetExtKeyUsage();
		}


		public void SetSmimeSignerPassword(string value)
		{
			try
			{
				receiver.GetHost().SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerAlgorithm()
		{
			return receiver.GetHost().GetMd5Fingerprint();
		}


		public string GetSmimeSignerIdentifier()
		{
			return receiver.GetHost().GetCommonName();
		}


		public string GetSmimeSignerDescription()
		{
			return receiver.GetHost().GetPrivateKeyExport();
		}


		public bool IsSmimeSignerActive()
		{
			return receiver.GetHost().HasPrivateKey();
		}


		public string GetSmimeSignerOwner()
		{
			return receiver.GetHost().GetPrivateKeyInfo();
		}


		public string GetSmimeSignerType()
		{
			return receiver.GetHost().GetPrivateKeyExportXml();
		}


		public string GetSmimeSignerFlags()
		{
			return receiver.GetHost().GetKeyAlgorithmName();
		}


		public void SetSmimeSignerDescription(string value)
		{
			try
			{
				receiver.GetHost().SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerLength()
		{
			return receiver.GetHost().GetVersion();
		}


		public string GetSmimeSignerAlias()
		{
			return receiver.GetHost().GetSerialNumber();
		}


		public string GetSmimeSignerSource()
		{
			return receiver.GetHost().GetSignature();
		}


		public byte[] GetSmimeSignerFingerprint()
		{
			return receiver.GetHost().GetCertData();
		}


		public void SetSmimeSignerFingerprint(byte[] data)
		{
			try
			{
				receiver.GetHost().SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerFingerprintRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetHost().SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerFingerprintFromString(string value)
		{
			try
			{
				receiver.GetHost().SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerThumbprint()
		{
			return receiver.GetHost().GetStorePassword();
		}


		public void SetSmimeSignerThumbprint(string value)
		{
			try
			{
				receiver.GetHost().SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerFormat()
		{
			return receiver.GetHost().GetStoreType();
		}


		public string GetSmimeSignerFormatName()
		{

			try
			{
				int code=this.GetSmimeSignerFormat();
				switch(code)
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerFormat(int value)
		{
			try
			{
				receiver.GetHost().SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerFormatName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "USER":
					this.SetSmimeSignerFormat(0);
					break;
				 case "MACHINE":
					this.SetSmimeSignerFormat(1);
					break;
				 case "PFXFILE":
					this.SetSmimeSignerFormat(2);
					break;
				 case "PFXBLOB":
					this.SetSmimeSignerFormat(3);
					break;
				 case "JKSFILE":
					this.SetSmimeSignerFormat(4);
					break;
				 case "JKSBLOB":
					this.SetSmimeSignerFormat(5);
					break;
				 case "PEMKEY_FILE":
					this.SetSmimeSignerFormat(6);
					break;
				 case "PEMKEY_BLOB":
					this.SetSmimeSignerFormat(7);
					break;
				 case "PUBLIC_KEY_FILE":
					this.SetSmimeSignerFormat(8);
					break;
				 case "PUBLIC_KEY_BLOB":
					this.SetSmimeSignerFormat(9);
					break;
				 case "SSHPUBLIC_KEY_BLOB":
					this.SetSmimeSignerFormat(10);
					break;
				 case "P7BFILE":
					this.SetSmimeSignerFormat(11);
					break;
				 case "P7BBLOB":
					this.SetSmimeSignerFormat(12);
					break;
				 case "SSHPUBLIC_KEY_FILE":
					this.SetSmimeSignerFormat(13);
					break;
				 case "PPKFILE":
					this.SetSmimeSignerFormat(14);
					break;
				 case "PPKBLOB":
					this.SetSmimeSignerFormat(15);
					break;
				 case "XMLFILE":
					this.SetSmimeSignerFormat(16);
					break;
				 case "XMLBLOB":
					this.SetSmimeSignerFormat(17);
					break;
				 case "JWKFILE":
					this.SetSmimeSignerFormat(18);
					break;
				 case "JWKBLOB":
					this.SetSmimeSignerFormat(19);
					break;
				 case "SECURITY_KEY":
					this.SetSmimeSignerFormat(20);
					break;
				 case "BCFKSFILE":
					this.SetSmimeSignerFormat(21);
					break;
				 case "BCFKSBLOB":
					this.SetSmimeSignerFormat(22);
					break;
				 case "AUTO":
					this.SetSmimeSignerFormat(99);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerIssuer()
		{
			return receiver.GetHost().GetSubjectNameText();
		}


		public void SetSmimeSignerIssuer(string value)
		{
			try
			{
				receiver.GetHost().SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerSubject()
		{
			return receiver.GetHost().GetSubjectAltNames();
		}


		public string GetSmimeSignerSerial()
		{
			return receiver.GetHost().GetSubjectKeyHash();
		}


		public string GetSmimeSignerProvider()
		{
			return receiver.GetHost().GetSubjectText();
		}


		public string GetSmimeSignerContainer()
		{
			return receiver.GetHost().GetIssuerHash();
		}


		public string GetSmimeSignerStore()
		{
			return receiver.GetHost().GetKeyUsageName();
		}


		public void SetSmimeSignerStore(string value)
		{
			try
			{
				receiver.GetHost().SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerTimeout()
		{
			return receiver.GetHost().GetKeyUsageFlags();
		}


		public void SetSmimeSignerTimeout(int value)
		{
			try
			{
				receiver.GetHost().SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerUsage()
		{
			return receiver.GetHost().GetSignatureAlgorithm();
		}


		public void ClearSmimeSignerKey()
		{
			try
			{
				receiver.SetTransport((CertificateManager2)null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKey()
		{
			try
			{
				receiver.SetTransport(new CertificateManager2());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyFromFile(string path)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(path));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyFromData(byte[] data)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(data!=null?(byte[])data.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithNames(int storeType,string store,string password,string subject)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithAllNames(int storeType,string store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithBytes(int storeType,string store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithByteId(int storeType,byte[] store,string password,string subject)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithByteIdFull(int storeType,byte[] store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyWithBothBytes(int storeType,byte[] store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetTransport(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyName()
		{
			return receiver.GetTransport().GetNotAfter();
		}


		public byte[] GetSmimeSignerKeyData()
		{
			return receiver.GetTransport().GetPublicBytes();
		}


		public void SetSmimeSignerKeyData(byte[] data)
		{
			try
			{
				receiver.GetTransport().SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetTransport().SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyDataFromString(string value)
		{
			try
			{
				receiver.GetTransport().SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyPath()
		{
			return receiver.GetTransport().GetNotBefore();
		}


		public string GetSmimeSignerKeyPassword()
		{
			return receiver.GetTransport().GetExtKeyUsage();
		}


		public void SetSmimeSignerKeyPassword(string value)
		{
			try
			{
				receiver.GetTransport().SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyAlgorithm()
		{
			return receiver.GetTransport().GetMd5Fingerprint();
		}


		public string GetSmimeSignerKeyIdentifier()
		{
			return receiver.GetTransport().GetCommonName();
		}


		public string GetSmimeSignerKeyDescription()
		{
			return receiver.GetTransport().GetPrivateKeyExport();
		}


		public bool IsSmimeSignerKeyActive()
		{
			return receiver.GetTransport().HasPrivateKey();
		}


		public string GetSmimeSignerKeyOwner()
		{
			return receiver.GetTransport().GetPrivateKeyInfo();
		}


		public string GetSmimeSignerKeyType()
		{
			return receiver.GetTransport().GetPrivateKeyExportXml();
		}


		public string GetSmimeSignerKeyFlags()
		{
			return receiver.GetTransport().GetKeyAlgorithmName();
		}


		public void SetSmimeSignerKeyDescription(string value)
		{
			try
			{
				receiver.GetTransport().SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyLength()
		{
			return receiver.GetTransport().GetVersion();
		}


		public string GetSmimeSignerKeyAlias()
		{
			return receiver.GetTransport().GetSerialNumber();
		}


		public string GetSmimeSignerKeySource()
		{
			return receiver.GetTransport().GetSignature();
		}


		public byte[] GetSmimeSignerKeyFingerprint()
		{
			return receiver.GetTransport().GetCertData();
		}


		public void SetSmimeSignerKeyFingerprint(byte[] data)
		{
			try
			{
				receiver.GetTransport().SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyFingerprintRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetTransport().SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyFingerprintFromString(string value)
		{
			try
			{
				receiver.GetTransport().SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyThumbprint()
		{
			return receiver.GetTransport().GetStorePassword();
		}


		public void SetSmimeSignerKeyThumbprint(string value)
		{
			try
			{
				receiver.GetTransport().SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyFormat()
		{
			return receiver.GetTransport().GetStoreType();
		}


		public string GetSmimeSignerKeyFormatName()
		{

			try
			{
				int code=this.GetSmimeSignerKeyFormat();
				switch(code)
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyFormat(int value)
		{
			try
			{
				receiver.GetTransport().SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyFormatName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "USER":
					this.SetSmimeSignerKeyFormat(0);
					break;
				 case "MACHINE":
					this.SetSmimeSignerKeyFormat(1);
					break;
				 case "PFXFILE":
					this.SetSmimeSignerKeyFormat(2);
					break;
				 case "PFXBLOB":
					this.SetSmimeSignerKeyFormat(3);
					break;
				 case "JKSFILE":
					this.SetSmimeSignerKeyFormat(4);
					break;
				 case "JKSBLOB":
					this.SetSmimeSignerKeyFormat(5);
					break;
				 case "PEMKEY_FILE":
					this.SetSmimeSignerKeyFormat(6);
					break;
				 case "PEMKEY_BLOB":
					this.SetSmimeSignerKeyFormat(7);
					break;
				 case "PUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyFormat(8);
					break;
				 case "PUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyFormat(9);
					break;
				 case "SSHPUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyFormat(10);
					break;
				 case "P7BFILE":
					this.SetSmimeSignerKeyFormat(11);
					break;
				 case "P7BBLOB":
					this.SetSmimeSignerKeyFormat(12);
					break;
				 case "SSHPUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyFormat(13);
					break;
				 case "PPKFILE":
					this.SetSmimeSignerKeyFormat(14);
					break;
				 case "PPKBLOB":
					this.SetSmimeSignerKeyFormat(15);
					break;
				 case "XMLFILE":
					this.SetSmimeSignerKeyFormat(16);
					break;
				 case "XMLBLOB":
					this.SetSmimeSignerKeyFormat(17);
					break;
				 case "JWKFILE":
					this.SetSmimeSignerKeyFormat(18);
					break;
				 case "JWKBLOB":
					this.SetSmimeSignerKeyFormat(19);
					break;
				 case "SECURITY_KEY":
					this.SetSmimeSignerKeyFormat(20);
					break;
				 case "BCFKSFILE":
					this.SetSmimeSignerKeyFormat(21);
					break;
				 case "BCFKSBLOB":
					this.SetSmimeSignerKeyFormat(22);
					break;
				 case "AUTO":
					this.SetSmimeSignerKeyFormat(99);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyIssuer()
		{
			return receiver.GetTransport().GetSubjectNameText();
		}


		public void SetSmimeSignerKeyIssuer(string value)
		{
			try
			{
				receiver.GetTransport().SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeySubject()
		{
			return receiver.GetTransport().GetSubjectAltNames();
		}


		public string GetSmimeSignerKeySerial()
		{
			return receiver.GetTransport().GetSubjectKeyHash();
		}


		public string GetSmimeSignerKeyProvider()
		{
			return receiver.GetTransport().GetSubjectText();
		}


		public string GetSmimeSignerKeyContainer()
		{
			return receiver.GetTransport().GetIssuerHash();
		}


		public string GetSmimeSignerKeyStore()
		{
			return receiver.GetTransport().GetKeyUsageName();
		}


		public void SetSmimeSignerKeyStore(string value)
		{
			try
			{
				receiver.GetTransport().SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyTimeout()
		{
			return receiver.GetTransport().GetKeyUsageFlags();
		}


		public void SetSmimeSignerKeyTimeout(int value)
		{
			try
			{
				receiver.GetTransport().SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyUsage()
		{
			return receiver.GetTransport().GetSignatureAlgorithm();
		}


		public void ClearSmimeSignerKeys()
		{
			try
			{
				receiver.SetFallback((CertificateManager2)null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddEmptySmimeSignerKey()
		{
			try
			{
				receiver.SetFallback(new CertificateManager2());
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyNamed(string path)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(path));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyBytes(byte[] data)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(data!=null?(byte[])data.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntry(int storeType,string store,string password,string subject)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntryFull(int storeType,string store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntryBytes(int storeType,string store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntryByteId(int storeType,byte[] store,string password,string subject)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntryByteIdFull(int storeType,byte[] store,string password,string subject,string configuration)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,subject,configuration));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void AddSmimeSignerKeyEntryBothBytes(int storeType,byte[] store,string password,byte[] encoded)
		{
			try
			{
				receiver.SetFallback(new CertificateManager2(storeType,store!=null?(byte[])store.Clone():null,password,encoded!=null?(byte[])encoded.Clone():null));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryCount()
		{
			return receiver.GetFallback().GetNotAfter();
		}


		public byte[] GetSmimeSignerKeyEntryData()
		{
			return receiver.GetFallback().GetPublicBytes();
		}


		public void SetSmimeSignerKeyEntryData(byte[] data)
		{
			try
			{
				receiver.GetFallback().SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetFallback().SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryDataFromString(string value)
		{
			try
			{
				receiver.GetFallback().SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryAlgorithm()
		{
			return receiver.GetFallback().GetNotBefore();
		}


		public string GetSmimeSignerKeyEntryIdentifier()
		{
			return receiver.GetFallback().GetExtKeyUsage();
		}


		public void SetSmimeSignerKeyEntryAlgorithm(string value)
		{
			try
			{
				receiver.GetFallback().SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryDescription()
		{
			return receiver.GetFallback().GetMd5Fingerprint();
		}


		public string GetSmimeSignerKeyEntryOwner()
		{
			return receiver.GetFallback().GetCommonName();
		}


		public string GetSmimeSignerKeyEntryType()
		{
			return receiver.GetFallback().GetPrivateKeyExport();
		}


		public bool IsSmimeSignerKeyEntryActive()
		{
			return receiver.GetFallback().HasPrivateKey();
		}


		public string GetSmimeSignerKeyEntryFlags()
		{
			return receiver.GetFallback().GetPrivateKeyInfo();
		}


		public string GetSmimeSignerKeyEntryLength()
		{
			return receiver.GetFallback().GetPrivateKeyExportXml();
		}


		public string GetSmimeSignerKeyEntryAlias()
		{
			return receiver.GetFallback().GetKeyAlgorithmName();
		}


		public void SetSmimeSignerKeyEntryAlias(string value)
		{
			try
			{
				receiver.GetFallback().SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryFormat()
		{
			return receiver.GetFallback().GetVersion();
		}


		public string GetSmimeSignerKeyEntrySource()
		{
			return receiver.GetFallback().GetSerialNumber();
		}


		public string GetSmimeSignerKeyEntryThumbprint()
		{
			return receiver.GetFallback().GetSignature();
		}


		public byte[] GetSmimeSignerKeyEntryFingerprint()
		{
			return receiver.GetFallback().GetCertData();
		}


		public void SetSmimeSignerKeyEntryFingerprint(byte[] data)
		{
			try
			{
				receiver.GetFallback().SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFingerprintRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetFallback().SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFingerprintFromString(string value)
		{
			try
			{
				receiver.GetFallback().SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryIssuer()
		{
			return receiver.GetFallback().GetStorePassword();
		}


		public void SetSmimeSignerKeyEntryIssuer(string value)
		{
			try
			{
				receiver.GetFallback().SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryFormatCode()
		{
			return receiver.GetFallback().GetStoreType();
		}


		public string GetSmimeSignerKeyEntryFormatName()
		{

			try
			{
				int code=this.GetSmimeSignerKeyEntryFormatCode();
				switch(code)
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFormatCode(int value)
		{
			try
			{
				receiver.GetFallback().SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFormatName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "USER":
					this.SetSmimeSignerKeyEntryFormatCode(0);
					break;
				 case "MACHINE":
					this.SetSmimeSignerKeyEntryFormatCode(1);
					break;
				 case "PFXFILE":
					this.SetSmimeSignerKeyEntryFormatCode(2);
					break;
				 case "PFXBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(3);
					break;
				 case "JKSFILE":
					this.SetSmimeSignerKeyEntryFormatCode(4);
					break;
				 case "JKSBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(5);
					break;
				 case "PEMKEY_FILE":
					this.SetSmimeSignerKeyEntryFormatCode(6);
					break;
				 case "PEMKEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatCode(7);
					break;
				 case "PUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyEntryFormatCode(8);
					break;
				 case "PUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatCode(9);
					break;
				 case "SSHPUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatCode(10);
					break;
				 case "P7BFILE":
					this.SetSmimeSignerKeyEntryFormatCode(11);
					break;
				 case "P7BBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(12);
					break;
				 case "SSHPUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyEntryFormatCode(13);
					break;
				 case "PPKFILE":
					this.SetSmimeSignerKeyEntryFormatCode(14);
					break;
				 case "PPKBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(15);
					break;
				 case "XMLFILE":
					this.SetSmimeSignerKeyEntryFormatCode(16);
					break;
				 case "XMLBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(17);
					break;
				 case "JWKFILE":
					this.SetSmimeSignerKeyEntryFormatCode(18);
					break;
				 case "JWKBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(19);
					break;
				 case "SECURITY_KEY":
					this.SetSmimeSignerKeyEntryFormatCode(20);
					break;
				 case "BCFKSFILE":
					this.SetSmimeSignerKeyEntryFormatCode(21);
					break;
				 case "BCFKSBLOB":
					this.SetSmimeSignerKeyEntryFormatCode(22);
					break;
				 case "AUTO":
					this.SetSmimeSignerKeyEntryFormatCode(99);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntrySubject()
		{
			return receiver.GetFallback().GetSubjectNameText();
		}


		public void SetSmimeSignerKeyEntrySubject(string value)
		{
			try
			{
				receiver.GetFallback().SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntrySerial()
		{
			return receiver.GetFallback().GetSubjectAltNames();
		}


		public string GetSmimeSignerKeyEntryProvider()
		{
			return receiver.GetFallback().GetSubjectKeyHash();
		}


		public string GetSmimeSignerKeyEntryContainer()
		{
			return receiver.GetFallback().GetSubjectText();
		}


		public string GetSmimeSignerKeyEntryStore()
		{
			return receiver.GetFallback().GetIssuerHash();
		}


		public string GetSmimeSignerKeyEntryKeyId()
		{
			return receiver.GetFallback().GetKeyUsageName();
		}


		public void SetSmimeSignerKeyEntryKeyId(string value)
		{
			try
			{
				receiver.GetFallback().SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryTimeout()
		{
			return receiver.GetFallback().GetKeyUsageFlags();
		}


		public void SetSmimeSignerKeyEntryTimeout(int value)
		{
			try
			{
				receiver.GetFallback().SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryUsage()
		{
			return receiver.GetFallback().GetSignatureAlgorithm();
		}


		public string GetSmimeSignerKeyEntryName()
		{
			return receiver.GetRemoteCertificate().GetNotAfter();
		}


		public byte[] GetSmimeSignerKeyEntryRawData()
		{
			return receiver.GetRemoteCertificate().GetPublicBytes();
		}


		public void SetSmimeSignerKeyEntryRawData(byte[] data)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryRawDataRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryRawDataFromString(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryPath()
		{
			return receiver.GetRemoteCertificate().GetNotBefore();
		}


		public string GetSmimeSignerKeyEntryPassword()
		{
			return receiver.GetRemoteCertificate().GetExtKeyUsage();
		}


		public void SetSmimeSignerKeyEntryPassword(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetExtKeyUsage(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryAlgorithmName()
		{
			return receiver.GetRemoteCertificate().GetMd5Fingerprint();
		}


		public string GetSmimeSignerKeyEntryIdentifierName()
		{
			return receiver.GetRemoteCertificate().GetCommonName();
		}


		public string GetSmimeSignerKeyEntryDescriptionText()
		{
			return receiver.GetRemoteCertificate().GetPrivateKeyExport();
		}


		public bool IsSmimeSignerKeyEntryEnabled()
		{
			return receiver.GetRemoteCertificate().HasPrivateKey();
		}


		public string GetSmimeSignerKeyEntryOwnerName()
		{
			return receiver.GetRemoteCertificate().GetPrivateKeyInfo();
		}


		public string GetSmimeSignerKeyEntryTypeName()
		{
			return receiver.GetRemoteCertificate().GetPrivateKeyExportXml();
		}


		public string GetSmimeSignerKeyEntryFlagsName()
		{
			return receiver.GetRemoteCertificate().GetKeyAlgorithmName();
		}


		public void SetSmimeSignerKeyEntryFlagsName(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryLengthName()
		{
			return receiver.GetRemoteCertificate().GetVersion();
		}


		public string GetSmimeSignerKeyEntryAliasName()
		{
			return receiver.GetRemoteCertificate().GetSerialNumber();
		}


		public string GetSmimeSignerKeyEntrySourceName()
		{
			return receiver.GetRemoteCertificate().GetSignature();
		}


		public byte[] GetSmimeSignerKeyEntryFingerprintName()
		{
			return receiver.GetRemoteCertificate().GetCertData();
		}


		public void SetSmimeSignerKeyEntryFingerprintName(byte[] data)
		{
			try
			{
				receiver.GetRemoteCertificate().SetCertData(data!=null?(byte[])data.Clone():null);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFingerprintNameRange(byte[] data,int offset,int length)
		{
			try
			{
				receiver.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data,offset,length));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFingerprintNameFromString(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryThumbprintName()
		{
			return receiver.GetRemoteCertificate().GetStorePassword();
		}


		public void SetSmimeSignerKeyEntryThumbprintName(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetStorePassword(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryFormatName2()
		{
			return receiver.GetRemoteCertificate().GetStoreType();
		}


		public string GetSmimeSignerKeyEntryFormatText()
		{

			try
			{
				int code=this.GetSmimeSignerKeyEntryFormatName2();
				switch(code)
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
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFormatText(int value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetStoreType(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeSignerKeyEntryFormatTextName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "USER":
					this.SetSmimeSignerKeyEntryFormatText(0);
					break;
				 case "MACHINE":
					this.SetSmimeSignerKeyEntryFormatText(1);
					break;
				 case "PFXFILE":
					this.SetSmimeSignerKeyEntryFormatText(2);
					break;
				 case "PFXBLOB":
					this.SetSmimeSignerKeyEntryFormatText(3);
					break;
				 case "JKSFILE":
					this.SetSmimeSignerKeyEntryFormatText(4);
					break;
				 case "JKSBLOB":
					this.SetSmimeSignerKeyEntryFormatText(5);
					break;
				 case "PEMKEY_FILE":
					this.SetSmimeSignerKeyEntryFormatText(6);
					break;
				 case "PEMKEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatText(7);
					break;
				 case "PUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyEntryFormatText(8);
					break;
				 case "PUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatText(9);
					break;
				 case "SSHPUBLIC_KEY_BLOB":
					this.SetSmimeSignerKeyEntryFormatText(10);
					break;
				 case "P7BFILE":
					this.SetSmimeSignerKeyEntryFormatText(11);
					break;
				 case "P7BBLOB":
					this.SetSmimeSignerKeyEntryFormatText(12);
					break;
				 case "SSHPUBLIC_KEY_FILE":
					this.SetSmimeSignerKeyEntryFormatText(13);
					break;
				 case "PPKFILE":
					this.SetSmimeSignerKeyEntryFormatText(14);
					break;
				 case "PPKBLOB":
					this.SetSmimeSignerKeyEntryFormatText(15);
					break;
				 case "XMLFILE":
					this.SetSmimeSignerKeyEntryFormatText(16);
					break;
				 case "XMLBLOB":
					this.SetSmimeSignerKeyEntryFormatText(17);
					break;
				 case "JWKFILE":
					this.SetSmimeSignerKeyEntryFormatText(18);
					break;
				 case "JWKBLOB":
					this.SetSmimeSignerKeyEntryFormatText(19);
					break;
				 case "SECURITY_KEY":
					this.SetSmimeSignerKeyEntryFormatText(20);
					break;
				 case "BCFKSFILE":
					this.SetSmimeSignerKeyEntryFormatText(21);
					break;
				 case "BCFKSBLOB":
					this.SetSmimeSignerKeyEntryFormatText(22);
					break;
				 case "AUTO":
					this.SetSmimeSignerKeyEntryFormatText(99);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryIssuerName()
		{
			return receiver.GetRemoteCertificate().GetSubjectNameText();
		}


		public void SetSmimeSignerKeyEntryIssuerName(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyAlias(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntrySubjectName()
		{
			return receiver.GetRemoteCertificate().GetSubjectAltNames();
		}


		public string GetSmimeSignerKeyEntrySerialName()
		{
			return receiver.GetRemoteCertificate().GetSubjectKeyHash();
		}


		public string GetSmimeSignerKeyEntryProviderName()
		{
			return receiver.GetRemoteCertificate().GetSubjectText();
		}


		public string GetSmimeSignerKeyEntryContainerName()
		{
			return receiver.GetRemoteCertificate().GetIssuerHash();
		}


		public string GetSmimeSignerKeyEntryStoreName()
		{
			return receiver.GetRemoteCertificate().GetKeyUsageName();
		}


		public void SetSmimeSignerKeyEntryStoreName(string value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyUsageName(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeSignerKeyEntryTimeoutName()
		{
			return receiver.GetRemoteCertificate().GetKeyUsageFlags();
		}


		public void SetSmimeSignerKeyEntryTimeoutName(int value)
		{
			try
			{
				receiver.GetRemoteCertificate().SetKeyUsageFlags(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSignerKeyEntryUsageName()
		{
			return receiver.GetRemoteCertificate().GetSignatureAlgorithm();
		}


		public int GetSmimeVersion()
		{
			return receiver.GetMaxSize();
		}


		public string GetSmimeVersionName()
		{

			try
			{
				int code=this.GetSmimeVersion();
				switch(code)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new PgpException("The Enum value '"+code.ToString()+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeVersion(int value)
		{
			try
			{
				receiver.SetMaxSize(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SetSmimeVersionName(string name)
		{
			try
			{
				if(name==null){
					throw new PgpException("The Enum string value can't be null.");
				}

				switch(name.ToUpper())
				{
				 case "AUTOMATIC":
					this.SetSmimeVersion(0);
					break;
				 case "IMPLICIT":
					this.SetSmimeVersion(1);
					break;
				 case "EXPLICIT":
					this.SetSmimeVersion(2);
					break;
				 case "NONE":
					this.SetSmimeVersion(3);
					break;
				 default:
					throw new PgpException("The Enum string value '"+name+"' is invalid.");
				}
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeTemplate()
		{
			return receiver.GetAllowCompression();
		}


		public void SetSmimeTemplate(string value)
		{
			try
			{
				receiver.SetSubject(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public int GetSmimeTimeout()
		{
			return receiver.GetTimeout();
		}


		public void SetSmimeTimeout(int value)
		{
			try
			{
				receiver.SetTimeoutSeconds(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string GetSmimeSubjectPrefix()
		{
			return receiver.OpenRecordFile();
		}


		public void SetSmimeSubjectPrefix(string value)
		{
			try
			{
				receiver.SetCertificate(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ResetSmime()
		{
			try
			{
				 receiver.GetRecordFile();
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public string FormatSmimeValue(string value)
		{
			try
			{
				return((SecurityProvider)receiver).ApplyConfig(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ProcessSmimeInput(string value)
		{
			try
			{
				 receiver.SetHeader(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ProcessSmimeOutput(string value)
		{
			try
			{
				 receiver.Head(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ProcessSmimeHeader(string value)
		{
			try
			{
				 receiver.SetThreadCulture(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ProcessSmimeBody(string value)
		{
			try
			{
				 receiver.SendCommand(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ProcessSmimeFooter(string value)
		{
			try
			{
				 receiver.SetEncoding(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void CommitSmime()
		{
			try
			{
				 receiver.GetCharsetModeValue();
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void CloseSmime()
		{
			try
			{
				 receiver.GetDelay();
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void SendSmime(string value)
		{
			try
			{
				 receiver.ApplyConfig(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void FlushSmime()
		{
			try
			{
				 receiver.Reset();
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void ReceiveSmime(string value)
		{
			try
			{
				 receiver.SetAuthorizationString(value);
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}


		public void UpdateSmime()
		{
			try
			{
				 receiver.GetResponseBytes();
			}


			catch(PgpException ex)
			{
					throw new CryptoException(ex);
			}
		}
		public virtual void WriteFrameText(string name,int code,string text){
			if(listener!=null){listener.OnNotice(name, code, text);}		
		}

		public virtual void WriteFrameHeader(string name,string value,bool flag,long size,string text){
			if(listener!=null){listener.OnRecordUpdated(name, value, flag, size, text);}		
		}

		public virtual void WriteFrameCode(int count){
			if(listener!=null){listener.OnCountChanged(count);}		
		}

		public virtual void WriteFrameLabel(int index,string name){
			if(listener!=null){listener.OnNameAssigned(index, name);}		
		}

		public virtual void WriteFrameBytes(string name,byte[] data){
			if(listener!=null){listener.OnDataReceived(name, data);}		
		}

		public virtual void WriteFrameValue(int index,string label){
			if(listener!=null){listener.OnLabelChanged(index, label);}		
		}

		public virtual void ForwardBlob(byte[] data,string first,string second,string third,bool[] flags){
			if(listener!=null){listener.OnBatchReceived(data, first, second, third, flags);}		
		}

		public virtual void ForwardMessage(string message){
			if(listener!=null){listener.OnStatusChanged(message);}		
		}

		public virtual void WriteFrameFlag(int index){
			if(listener!=null){listener.OnIndexChanged(index);}		
		}

		public virtual void WriteFrameBuffer(int kind,long position,int length,byte[] data){
			if(listener!=null){listener.OnPacketReceived(kind, position, length, data);}		
		}
	}
}
