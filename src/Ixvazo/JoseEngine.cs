using System;

namespace Ixvazo {
internal sealed class JwsEventForwarder : JweEncryptor {
	private INameSink sink;
	public JwsEventForwarder(object owner, object config) : base(owner, config)
	{
		if (owner is INameSink)
		{
			this.sink = (INameSink) owner;
		}
	}

	public override void WriteTokenCode(int code, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyCode(code, text);
		}
	}

	public override void LogMessage(string name, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyDetail(name, text);
		}
	}

	public override void LogParameter(string name, string value, int type)
	{
		if (this.sink != null)
		{
			this.sink.NotifyProgress(name, value, type);
		}
	}
}

internal sealed class JweEventForwarder : JwsProcessor {
	private INameSink sink;
	public JweEventForwarder(object owner, object config) : base(owner, config)
	{
		if (owner is INameSink)
		{
			this.sink = (INameSink) owner;
		}
	}

	public override void WriteTokenCode(int code, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyCode(code, text);
		}
	}

	public override void NotifyPayload(string name, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyMessage(name, text);
		}
	}

	public override void NotifyHeader(string name, string value, int type)
	{
		if (this.sink != null)
		{
			this.sink.NotifyProgress(name, value, type);
		}
	}
}

internal sealed class JoseEngine : SecurityProvider {
	private JwsEventForwarder encryptor;
	private JweEventForwarder signer;
	private bool isEncrypted;
	private bool validateClaimTime;
	private CertificateManager2 signingKey;
	private CertificateManager2 encryptionKey;
	private CertificateManager2 verificationKey;
	private INameSink sink;
	private TextBuffer encodedToken = new TextBuffer();
	private TextBuffer inputMessage = new TextBuffer();
	private TextBuffer outputMessage = new TextBuffer();
	private TextBuffer audience = new TextBuffer();
	private TextBuffer expiration = new TextBuffer();
	private TextBuffer issuedAt = new TextBuffer();
	private TextBuffer issuer = new TextBuffer();
	private TextBuffer tokenId = new TextBuffer();
	private TextBuffer notBefore = new TextBuffer();
	private TextBuffer subject = new TextBuffer();
	ObjectList claims = new ObjectList();
	ObjectList parameters = new ObjectList();
	TextBuffer audienceDelimiter = new TextBuffer();
	
	public JoseEngine(object owner, object config) : base(config)
	{
		if (owner is INameSink)
		{
			this.sink = (INameSink) owner;
		}
		this.encryptor = new JwsEventForwarder(owner, config);
		this.signer = new JweEventForwarder(owner, config);
		this.ClearAll();
		this.audienceDelimiter.SetContent(";");
		this.validateClaimTime = false;
	}

	public string Audience() {
	return this.audience.ToText();
	}
	
	public void Audience(string value)
	{
		this.audience.SetContent(value);
	}
	
	public string IsWindowsPlatform() {
	return this.expiration.ToText();
	}
	
	public void Expiration(string value)
	{
		this.expiration.SetContent(value);
	}

	public string IssuedAt() {
	return this.issuedAt.ToText();
	}
	
	public void IssuedAt(string value)
	{
		this.issuedAt.SetContent(value);
	}

	public string GetSyncLock() {
	return this.issuer.ToText();
	}
	
	public void SetEncoding(string value)
	{
		this.issuer.SetContent(value);
	}
	
	public string TokenId() {
	return this.tokenId.ToText();
	}
	
	public void TokenId(string value)
	{
		this.tokenId.SetContent(value);
	}
	
	public string IsPlatformSecurityEnabled() {
	return this.notBefore.ToText();
	}
	
	public void ApplyConfig(string value)
	{
		this.notBefore.SetContent(value);
	}
	
	public string GetConfiguration() {
	return this.subject.ToText();
	}

	public void GetLength(string value)
	{
		this.subject.SetContent(value);
	}

	public int IsReady() {
	return this.encryptor.IsLegacyPlatformSecurity();
	}

	public void ProcessingMode(int value)
	{
		this.encryptor.SetState(value);
	}

	public int ProcessingFlags() {
	return this.encryptor.GetCharsetModeValue();
	}

	public void ProcessingFlags(int value)
	{
		this.encryptor.SetEncryptionAlgorithm(value);
	}
	
	public int IsLegacyPlatformSecurity() {
	return this.signer.IsReady();
	}

	public void EncryptionMode(int value)
	{
		this.signer.SetAlgorithm(value);
	}

	public string GetCharsetModeValue() {
	return this.encryptor.GetConfiguration();
	}

	public void KeyId(string value)
	{
		this.encryptor.SetKeyPassword(value);
	}
	
	public byte[] Payload() {
	return this.encryptor.GetKeyBytes();
	}

	public void Payload(byte[] value)
	{
		this.encryptor.SetKeyBytes(value);
		this.signer.SetKeyBytes(value);
	}

	public string Token() {
	if (!this.isEncrypted)
	{
		return this.signer.GetKeyId();
	}
	return this.encryptor.GetHeaderValue();
	}

	public void PassThrough(string value)
	{
		this.encryptor.SetKeyIdentifier(value);
		this.signer.SetKeyId(value);
	}
	
	public string EncodedToken() {
	return this.encodedToken.ToText();
	}

	public void EncodedToken(string value)
	{
		this.encodedToken.SetContent(value);
	}
	
	public void SigningKey(CertificateManager2 value)
	{
		this.signingKey = value;
	}
	
	public CertificateManager2 SigningKey() {
	return this.signingKey;
	}
	
	public void EncryptionKey(CertificateManager2 value)
	{
		this.encryptionKey = value;
	}
	
	public CertificateManager2 EncryptionKey() {
	return this.encryptionKey;
	}
	
	public void VerificationKey(CertificateManager2 value)
	{
		this.verificationKey = value;
	}
	
	public CertificateManager2 VerificationKey() {
	return this.verificationKey;
	}
	
	public ObjectList Parameters() {
	return this.parameters;
	}

	public ObjectList ClaimList() {
	return this.claims;
	}

	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("CloseInputStreamAfterProcess") || property.IsNamed("CloseOutputStreamAfterProcess") || property.IsNamed("KeyEncoding") || property.IsNamed("StrictValidation") || property.IsNamed("SerializationMethod") || property.IsNamed("RawHeader"))
		{
			if (property.IsValueless())
			{
				if (!this.isEncrypted)
				{
					return this.signer.ApplyConfigProperty(property);
				}
				return this.encryptor.ApplyConfigProperty(property);
			}
			this.encryptor.ApplyConfigProperty(property);
			this.signer.ApplyConfigProperty(property);
		}
		else if (property.IsNamed("PBES2Count") || property.IsNamed("PBES2SaltLength") || property.IsNamed("CompressionAlgorithm") || property.IsNamed("PartyUInfo") || property.IsNamed("PartyVInfo"))
		{
			return this.encryptor.ApplyConfigProperty(property);
		}
		else if (property.IsNamed("IssuerCerts") || property.IsNamed("IncludeCertificateFormat") || property.IsNamed("AllowedSigningAlgorithms"))
		{
			return this.signer.ApplyConfigProperty(property);
		}
		else if (property.IsNamed("AudienceDelimiter"))
		{
			if (property.IsValueless())
			{
				return this.audienceDelimiter.ToText();
			}
			this.audienceDelimiter.SetContent(property.GetRawValue());
		}
		else if (property.IsNamed("InputMessage"))
		{
			if (property.IsValueless())
			{
				return this.inputMessage.ToText();
			}
			this.inputMessage.SetContent(property.GetRawValue());
		}
		else if (property.IsNamed("OutputMessage") && property.IsValueless())
		{
			return this.GetOutputMessage();
		}
		else if (property.IsNamed("ValidateClaimTime"))
		{
			if (property.IsValueless())
			{
				return this.validateClaimTime.ToString();
			}
			this.validateClaimTime = property.GetBooleanValue();
		}
		else if (property.IsNamed("IsSigned") && property.IsValueless())
		{
			return (!this.isEncrypted).ToString();
		}
		else if (property.IsNamed("IsEncrypted") && property.IsValueless())
		{
			return this.isEncrypted.ToString();
		}
		else
		{
			return base.ApplyConfigProperty(property);
		}
		return "";
	}

	public void ResetProcessing()
	{
		this.ClearAll();
	}

	public void CheckSignature()
	{
		this.DecryptToken();
	}

	public void Sign()
	{
		this.EncryptToken();
	}

	public void Encrypt()
	{
		this.SignToken();
	}

	public void Decrypt()
	{
		this.VerifyToken();
	}

	public void AddClaim(string name, string value, int type)
	{
		this.StoreClaim(name, value, type);
	}

	public void AddParameter(string name, string value, int type)
	{
		JwsHeader2.AddHeader(this.parameters, name, value, type);
	}

	public void Process()
	{
		this.ParseToken();
	}

	private void ClearAll()
	{
		this.audience.ClearContent();
		this.expiration.ClearContent();
		this.issuedAt.ClearContent();
		this.issuer.ClearContent();
		this.tokenId.ClearContent();
		this.notBefore.ClearContent();
		this.subject.ClearContent();
		this.inputMessage.ClearContent();
		this.outputMessage.ClearContent();
		this.encodedToken.ClearContent();
		this.claims.Clear();
		this.parameters.Clear();
		this.encryptor.ResetState();
		this.signer.ResetState();
		this.isEncrypted = false;
	}

	private void BuildPayload(TextBuffer payload)
	{
		if (this.inputMessage.ByteCount() > 0)
		{
			payload.SetContent(this.inputMessage.ToByteArray());
		}
		else
		{
			this.WriteClaims(payload);
		}
	}

	private string GetInputToken()
	{
		if (this.inputMessage.ByteCount() > 0)
		{
			return this.inputMessage.ToText();
		}
		return this.encodedToken.ToText();
	}

	private string GetOutputMessage()
	{
		if (this.outputMessage.ByteCount() <= 0)
		{
			return this.encodedToken.ToText();
		}
		return this.outputMessage.ToText();
	}

	private void EncryptToken()
	{
		for (int i = 0; i < this.parameters.GetCount(); i++)
		{
			CredentialPair pair = (CredentialPair) this.parameters.Get(i);
			this.encryptor.AddHeaderEntry(pair.GetFirstValue(), pair.GetSecondValue(), pair.GetIterationCount());
		}
		this.encryptor.SetCertificate(this.verificationKey);
		TextBuffer payload = new TextBuffer();
		this.BuildPayload(payload);
		this.encryptor.SetInputBytes(payload.ToByteArray());
		this.encryptor.Encrypt();
		this.encodedToken.SetContent(this.encryptor.GetOutputBytes());
		this.outputMessage.ClearContent();
	}

	private void DecryptToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.encryptor.SetCertificate(this.signingKey);
		this.encryptor.SetInputBytes(StringHelper.GetLatin1Bytes(token));
		this.encryptor.Decrypt();
		this.outputMessage.SetContent(this.encryptor.GetOutputBytes());
		this.ReadClaims(this.outputMessage.ToText());
		this.CopyParameters(this.encryptor.GetHeaders());
		this.isEncrypted = true;
	}

	private void SignToken()
	{
		for (int i = 0; i < this.parameters.GetCount(); i++)
		{
			CredentialPair pair = (CredentialPair) this.parameters.Get(i);
			this.signer.AddCustomHeader(pair.GetFirstValue(), pair.GetSecondValue(), pair.GetIterationCount());
		}
		TextBuffer payload = new TextBuffer();
		this.signer.SetCertificate(this.signingKey);
		this.BuildPayload(payload);
		this.signer.SetPayload(payload.ToByteArray());
		this.signer.SignToStream();
		this.encodedToken.SetContent(this.signer.GetSignatureBytes());
		this.outputMessage.ClearContent();
	}

	private void VerifyToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.signer.SetCertificate(this.encryptionKey);
		this.signer.SetPayload(StringHelper.GetLatin1Bytes(token));
		this.signer.VerifyFromStream();
		this.outputMessage.SetContent(this.signer.GetSignatureBytes());
		this.ReadClaims(this.outputMessage.ToText());
		this.CopyParameters(this.signer.GetCustomHeaders());
		this.isEncrypted = false;
	}

	private void ParseToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.isEncrypted = this.IsEncryptedToken(token);
		if (this.isEncrypted)
		{
			this.encryptor.SetInputBytes(StringHelper.GetLatin1Bytes(token));
			this.encryptor.ParseHeader();
			this.CopyParameters(this.encryptor.GetHeaders());
			this.outputMessage.SetContent(this.encryptor.GetOutputBytes());
		}
		else
		{
			this.signer.SetPayload(StringHelper.GetLatin1Bytes(token));
			this.signer.ReadFromStream();
			this.CopyParameters(this.signer.GetCustomHeaders());
			this.outputMessage.SetContent(this.signer.GetSignatureBytes());
		}
		this.ReadClaims(this.outputMessage.ToText());
	}

	private void StoreClaim(string name, string value, int type)
	{
		CustomHeader claim = new CustomHeader();
		claim.Name(name);
		claim.Value(value);
		claim.ValueType(type);
		this.claims.Add((object)claim);
	}

	private void CopyParameters(ObjectList source)
	{
		this.parameters.Clear();
		for (int i = 0; i < source.GetCount(); i++)
		{
			CredentialPair pair = (CredentialPair) source.Get(i);
			JwsHeader2.AddHeader(this.parameters, pair.GetFirstValue(), pair.GetSecondValue(), pair.GetIterationCount());
		}
	}

	private void WriteClaims(TextBuffer output)
	{
		JsonWriter writer = new JsonWriter(this, this);
		writer.WriteStartObject();
		if (this.audience.ByteCount() > 0)
		{
			StringTokenizer tokenizer = new StringTokenizer();
			tokenizer.Initialize(this.audience.ToText(), this.audienceDelimiter.ToText());
			tokenizer.SetSkipDelimiters(true);
			writer.WritePropertyName("aud");
			writer.WriteStartArray();
			while (tokenizer.HasMoreTokens())
			{
				writer.WriteToken(tokenizer.ReadNextToken(), 2);
			}
			writer.WriteEndArray();
		}
		if (this.expiration.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("exp", this.expiration.ToText(), 3);
		}
		if (this.issuedAt.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("iat", this.issuedAt.ToText(), 3);
		}
		if (this.notBefore.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("nbf", this.notBefore.ToText(), 3);
		}
		if (this.issuer.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("iss", this.issuer.ToText(), 2);
		}
		if (this.tokenId.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("jti", this.tokenId.ToText(), 2);
		}
		if (this.subject.ByteCount() > 0)
		{
			writer.WritePropertyWithValue("sub", this.subject.ToText(), 2);
		}
		for (int i = 0; i < this.claims.GetCount(); i++)
		{
			CustomHeader header = (CustomHeader) this.claims.Get(i);
			writer.WritePropertyWithValue(header.Name(), header.Value(), header.ValueType());
		}
		writer.WriteEndObject();
		output.SetContent(writer.GetOutputText());
	}

	private void ReadClaims(string json)
	{
		int index = 1;
		TextBuffer itemPath = new TextBuffer();
		TextBuffer claimPath = new TextBuffer();
		bool found;
		this.claims.Clear();
		JsonWriter reader = new JsonWriter(null, new object());
		reader.SetInputText(json);
		reader.SetUseMasterThread(true);
		reader.SetStringProcessingOptions(1);
		reader.SetShowXText(true);
		try { reader.ProcessInput(); } catch (PgpException error) { TextBuffer message = new TextBuffer(); message.SetContent("Failed to parse claims: "); message.Add(error.GetErrorMessage()); throw new PgpException(302, message.ToText()); } 
		claimPath.SetContent("/json/[1]");
		found = reader.IsKnownName(claimPath.ToText());
		TextBuffer claimName = new TextBuffer();
		while (found)
		{
			string value = reader.GetErrorMessage();
			int type = reader.OpenRecordFile();
			claimName.SetContent(reader.GetAbsoluteTimeout());
			this.StoreClaim(claimName.ToText(), value, type);
			if (claimName.EqualTo("iss"))
			{
				this.RelayNamedEntry("iss", value, type);
				this.issuer.SetContent(value);
			}
			else if (claimName.EqualTo("sub"))
			{
				this.RelayNamedEntry("sub", value, type);
				this.subject.SetContent(value);
			}
			else if (claimName.EqualTo("aud"))
			{
				claimPath.SetContent(reader.GetFilterPath());
				this.audience.ClearContent();
				try
				{
					if (type == 2)
					{
						this.audience.SetContent(value);
					}
					else
					{
						found = reader.IsKnownName("[1]");
						int item = 1;
						while (found)
						{
							if (this.audience.ByteCount() > 0)
							{
								this.audience.Add(this.audienceDelimiter.ToText());
							}
							this.audience.Add(reader.GetErrorMessage());
							itemPath.SetContent("../[");
							itemPath.AddInt(item = item + 1);
							itemPath.AddChar(']');
							found = reader.IsKnownName(itemPath.ToText());
						}
					}
					this.RelayNamedEntry("aud", this.audience.ToText(), 2);
				}
				finally
				{
					reader.SetFilterPath(claimPath.ToText());
				}
			}
			else if (claimName.EqualTo("exp"))
			{
				this.RelayNamedEntry("exp", value, type);
				this.expiration.SetContent(value);
			}
			else if (claimName.EqualTo("nbf"))
			{
				this.RelayNamedEntry("nbf", value, type);
				this.notBefore.SetContent(value);
			}
			else if (claimName.EqualTo("iat"))
			{
				this.RelayNamedEntry("iat", value, type);
				this.issuedAt.SetContent(value);
			}
			else if (claimName.EqualTo("jti"))
			{
				this.RelayNamedEntry("jti", value, type);
				this.tokenId.SetContent(value);
			}
			else
			{
				this.RelayNamedEntry(claimName.ToText(), value, type);
			}
			index++;
			claimPath.SetContent("../[");
			claimPath.AddInt(index);
			claimPath.AddChar(']');
			found = reader.IsKnownName(claimPath.ToText());
		}
		if (this.validateClaimTime && this.CheckClaimTime() != 0)
		{
			throw new PgpException(303, "The JWT Claim is not within its validity period.");
		}
	}

	private bool IsEncryptedToken(string token)
	{
		ValueStack segments = new ValueStack();
		JwsUtil.SplitSegments(token, segments);
		if (segments.Count() == 5)
		{
			return true;
		}
		return false;
	}

	private int CheckClaimTime()
	{
		long expires = 0L;
		long notBefore = 0L;
		if (this.expiration.ByteCount() > 0)
		{
			expires = long.Parse(this.expiration.ToText());
		}
		if (this.notBefore.ByteCount() > 0)
		{
			notBefore = long.Parse(this.notBefore.ToText());
		}
		if ((expires <= 0L) && (notBefore <= 0L))
		{
			return 0;
		}
		long now = this.CurrentUnixTime();
		if (now < notBefore)
		{
			return -1;
		}
		if (expires > 0L && now > expires)
		{
			return 1;
		}
		return 0;
	}

	private long CurrentUnixTime()
	{
		return (long) (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
	}

	public override void WriteTokenCode(int code, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyCode(code, text);
		}
	}

	public void RelayClaim(string name, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyMessage(name, text);
		}
	}

	public void RelayHeader(string name, string text)
	{
		if (this.sink != null)
		{
			this.sink.NotifyDetail(name, text);
		}
	}

	public void RelayNamedEntry(string name, string value, int type)
	{
		if (this.sink != null)
		{
			this.sink.NotifyStatus(name, value, type);
		}
	}

	public void RelayEntry(string name, string value, int type)
	{
		if (this.sink != null)
		{
			this.sink.NotifyProgress(name, value, type);
		}
	}
}
}
