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
		this.audienceDelimiter.m(";");
		this.validateClaimTime = false;
	}

	public string Audience() {
	return this.audience.H();
	}
	
	public void Audience(string value)
	{
		this.audience.m(value);
	}
	
	public string IsWindowsPlatform() {
	return this.expiration.H();
	}
	
	public void Expiration(string value)
	{
		this.expiration.m(value);
	}

	public string IssuedAt() {
	return this.issuedAt.H();
	}
	
	public void IssuedAt(string value)
	{
		this.issuedAt.m(value);
	}

	public string GetSyncLock() {
	return this.issuer.H();
	}
	
	public void SetEncoding(string value)
	{
		this.issuer.m(value);
	}
	
	public string TokenId() {
	return this.tokenId.H();
	}
	
	public void TokenId(string value)
	{
		this.tokenId.m(value);
	}
	
	public string IsPlatformSecurityEnabled() {
	return this.notBefore.H();
	}
	
	public void ApplyConfig(string value)
	{
		this.notBefore.m(value);
	}
	
	public string GetConfiguration() {
	return this.subject.H();
	}

	public void GetLength(string value)
	{
		this.subject.m(value);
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
	return this.encodedToken.H();
	}

	public void EncodedToken(string value)
	{
		this.encodedToken.m(value);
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
				return this.audienceDelimiter.H();
			}
			this.audienceDelimiter.m(property.GetRawValue());
		}
		else if (property.IsNamed("InputMessage"))
		{
			if (property.IsValueless())
			{
				return this.inputMessage.H();
			}
			this.inputMessage.m(property.GetRawValue());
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
		this.audience.B();
		this.expiration.B();
		this.issuedAt.B();
		this.issuer.B();
		this.tokenId.B();
		this.notBefore.B();
		this.subject.B();
		this.inputMessage.B();
		this.outputMessage.B();
		this.encodedToken.B();
		this.claims.Clear();
		this.parameters.Clear();
		this.encryptor.ResetState();
		this.signer.ResetState();
		this.isEncrypted = false;
	}

	private void BuildPayload(TextBuffer payload)
	{
		if (this.inputMessage.N() > 0)
		{
			payload.O(this.inputMessage.I());
		}
		else
		{
			this.WriteClaims(payload);
		}
	}

	private string GetInputToken()
	{
		if (this.inputMessage.N() > 0)
		{
			return this.inputMessage.H();
		}
		return this.encodedToken.H();
	}

	private string GetOutputMessage()
	{
		if (this.outputMessage.N() <= 0)
		{
			return this.encodedToken.H();
		}
		return this.outputMessage.H();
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
		this.encryptor.SetInputBytes(payload.I());
		this.encryptor.Encrypt();
		this.encodedToken.O(this.encryptor.GetOutputBytes());
		this.outputMessage.B();
	}

	private void DecryptToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.encryptor.SetCertificate(this.signingKey);
		this.encryptor.SetInputBytes(StringHelper.wR(token));
		this.encryptor.Decrypt();
		this.outputMessage.O(this.encryptor.GetOutputBytes());
		this.ReadClaims(this.outputMessage.H());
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
		this.signer.SetPayload(payload.I());
		this.signer.SignToStream();
		this.encodedToken.O(this.signer.GetSignatureBytes());
		this.outputMessage.B();
	}

	private void VerifyToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.signer.SetCertificate(this.encryptionKey);
		this.signer.SetPayload(StringHelper.wR(token));
		this.signer.VerifyFromStream();
		this.outputMessage.O(this.signer.GetSignatureBytes());
		this.ReadClaims(this.outputMessage.H());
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
			this.encryptor.SetInputBytes(StringHelper.wR(token));
			this.encryptor.ParseHeader();
			this.CopyParameters(this.encryptor.GetHeaders());
			this.outputMessage.O(this.encryptor.GetOutputBytes());
		}
		else
		{
			this.signer.SetPayload(StringHelper.wR(token));
			this.signer.ReadFromStream();
			this.CopyParameters(this.signer.GetCustomHeaders());
			this.outputMessage.O(this.signer.GetSignatureBytes());
		}
		this.ReadClaims(this.outputMessage.H());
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
		if (this.audience.N() > 0)
		{
			StringTokenizer tokenizer = new StringTokenizer();
			tokenizer.Initialize(this.audience.H(), this.audienceDelimiter.H());
			tokenizer.SetSkipDelimiters(true);
			writer.WritePropertyName("aud");
			writer.WriteStartArray();
			while (tokenizer.HasMoreTokens())
			{
				writer.WriteToken(tokenizer.ReadNextToken(), 2);
			}
			writer.WriteEndArray();
		}
		if (this.expiration.N() > 0)
		{
			writer.WritePropertyWithValue("exp", this.expiration.H(), 3);
		}
		if (this.issuedAt.N() > 0)
		{
			writer.WritePropertyWithValue("iat", this.issuedAt.H(), 3);
		}
		if (this.notBefore.N() > 0)
		{
			writer.WritePropertyWithValue("nbf", this.notBefore.H(), 3);
		}
		if (this.issuer.N() > 0)
		{
			writer.WritePropertyWithValue("iss", this.issuer.H(), 2);
		}
		if (this.tokenId.N() > 0)
		{
			writer.WritePropertyWithValue("jti", this.tokenId.H(), 2);
		}
		if (this.subject.N() > 0)
		{
			writer.WritePropertyWithValue("sub", this.subject.H(), 2);
		}
		for (int i = 0; i < this.claims.GetCount(); i++)
		{
			CustomHeader header = (CustomHeader) this.claims.Get(i);
			writer.WritePropertyWithValue(header.Name(), header.Value(), header.ValueType());
		}
		writer.WriteEndObject();
		output.m(writer.GetOutputText());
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
		try { reader.ProcessInput(); } catch (PgpException error) { TextBuffer message = new TextBuffer(); message.m("Failed to parse claims: "); message.r(error.N()); throw new PgpException(302, message.H()); } 
		claimPath.m("/json/[1]");
		found = reader.IsKnownName(claimPath.H());
		TextBuffer claimName = new TextBuffer();
		while (found)
		{
			string value = reader.GetErrorMessage();
			int type = reader.OpenRecordFile();
			claimName.m(reader.GetAbsoluteTimeout());
			this.StoreClaim(claimName.H(), value, type);
			if (claimName.rr("iss"))
			{
				this.RelayNamedEntry("iss", value, type);
				this.issuer.m(value);
			}
			else if (claimName.rr("sub"))
			{
				this.RelayNamedEntry("sub", value, type);
				this.subject.m(value);
			}
			else if (claimName.rr("aud"))
			{
				claimPath.m(reader.GetFilterPath());
				this.audience.B();
				try
				{
					if (type == 2)
					{
						this.audience.m(value);
					}
					else
					{
						found = reader.IsKnownName("[1]");
						int item = 1;
						while (found)
						{
							if (this.audience.N() > 0)
							{
								this.audience.r(this.audienceDelimiter.H());
							}
							this.audience.r(reader.GetErrorMessage());
							itemPath.m("../[");
							itemPath.X(item = item + 1);
							itemPath.a(']');
							found = reader.IsKnownName(itemPath.H());
						}
					}
					this.RelayNamedEntry("aud", this.audience.H(), 2);
				}
				finally
				{
					reader.SetFilterPath(claimPath.H());
				}
			}
			else if (claimName.rr("exp"))
			{
				this.RelayNamedEntry("exp", value, type);
				this.expiration.m(value);
			}
			else if (claimName.rr("nbf"))
			{
				this.RelayNamedEntry("nbf", value, type);
				this.notBefore.m(value);
			}
			else if (claimName.rr("iat"))
			{
				this.RelayNamedEntry("iat", value, type);
				this.issuedAt.m(value);
			}
			else if (claimName.rr("jti"))
			{
				this.RelayNamedEntry("jti", value, type);
				this.tokenId.m(value);
			}
			else
			{
				this.RelayNamedEntry(claimName.H(), value, type);
			}
			index++;
			claimPath.m("../[");
			claimPath.X(index);
			claimPath.a(']');
			found = reader.IsKnownName(claimPath.H());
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
		if (this.expiration.N() > 0)
		{
			expires = long.Parse(this.expiration.H());
		}
		if (this.notBefore.N() > 0)
		{
			notBefore = long.Parse(this.notBefore.H());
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
