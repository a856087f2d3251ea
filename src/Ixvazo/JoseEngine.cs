/*
 * Builds, signs, encrypts, verifies, decrypts and parses compact tokens by driving two forwarders:
 * JwsEventForwarder in the field encryptor and JweEventForwarder in the field signer, each passing
 * its notifications to the owner when the owner implements INameSink. JoseEngine holds the
 * registered claim fields (aud, exp, iat, nbf, iss, jti, sub), a custom claim list and a header
 * parameter list. Outbound steps serialize these to JSON unless InputMessage holds a raw payload.
 * Inbound steps pass the token text to a forwarder and parse the JSON that comes back into the
 * fields and lists. The isEncrypted flag records which forwarder handled the last inbound token
 * and decides what Token and the shared config queries read.
 */
using System;

namespace Ixvazo {
/// <summary>
/// Extends JweEncryptor only to route its three notification overrides to the owner's INameSink;
/// when the owner does not implement it, sink stays null and every notification is dropped.
/// </summary>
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

	/// <summary>
	/// Parameter notifications go to NotifyProgress, the same sink method JweEventForwarder uses
	/// for header notifications.
	/// </summary>
	public override void LogParameter(string name, string value, int type)
	{
		if (this.sink != null)
		{
			this.sink.NotifyProgress(name, value, type);
		}
	}
}

/// <summary>
/// Counterpart built on JwsProcessor: code and header notifications reach the same sink methods as
/// in JwsEventForwarder, but payload notifications go to NotifyMessage rather than NotifyDetail.
/// </summary>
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
	/// <summary>
	/// DecryptToken sets this true, VerifyToken sets it false, ParseToken sets it from the segment
	/// count and ClearAll resets it; EncryptToken and SignToken leave it unchanged.
	/// </summary>
	private bool isEncrypted;
	private bool validateClaimTime;
	/// <summary>
	/// Each key feeds fixed steps: signingKey goes to SignToken and DecryptToken, encryptionKey to
	/// VerifyToken, and verificationKey to EncryptToken.
	/// </summary>
	private CertificateManager2 signingKey;
	private CertificateManager2 encryptionKey;
	private CertificateManager2 verificationKey;
	private INameSink sink;
	private TextBuffer encodedToken = new TextBuffer();
	/// <summary>
	/// When non-empty, inputMessage serves two roles: outbound steps use it as the payload in place
	/// of the claims JSON, and inbound steps read it as the token in place of encodedToken.
	/// </summary>
	private TextBuffer inputMessage = new TextBuffer();
	/// <summary>
	/// Inbound steps fill this with the decoded JSON and outbound steps clear it, so OutputMessage
	/// then falls back to encodedToken.
	/// </summary>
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
	/// <summary>
	/// Splits the audience text into the aud array on output and joins array items back together on
	/// input; the constructor sets it to a semicolon.
	/// </summary>
	TextBuffer audienceDelimiter = new TextBuffer();
	
	public JoseEngine(object owner, object config) : base(config)
	{
		if (owner is INameSink)
		{
			this.sink = (INameSink) owner;
		}
		// Both forwarders receive the same owner, so their notifications reach the same sink as
		// this engine's.
		this.encryptor = new JwsEventForwarder(owner, config);
		this.signer = new JweEventForwarder(owner, config);
		// ClearAll calls ResetState on both forwarders, so they must be created before this call.
		this.ClearAll();
		this.audienceDelimiter.SetText(";");
		this.validateClaimTime = false;
	}

	public string Audience() {
	return this.audience.GetText();
	}
	
	public void Audience(string value)
	{
		this.audience.SetText(value);
	}
	
	/// <summary>
	/// Returns the exp text that Expiration sets and ReadClaims fills.
	/// </summary>
	public string IsWindowsPlatform() {
	return this.expiration.GetText();
	}
	
	public void Expiration(string value)
	{
		this.expiration.SetText(value);
	}

	public string IssuedAt() {
	return this.issuedAt.GetText();
	}
	
	public void IssuedAt(string value)
	{
		this.issuedAt.SetText(value);
	}

	/// <summary>
	/// Returns the iss text that SetEncoding sets and ReadClaims fills.
	/// </summary>
	public string GetSyncLock() {
	return this.issuer.GetText();
	}
	
	public void SetEncoding(string value)
	{
		this.issuer.SetText(value);
	}
	
	public string TokenId() {
	return this.tokenId.GetText();
	}
	
	public void TokenId(string value)
	{
		this.tokenId.SetText(value);
	}
	
	/// <summary>
	/// Returns the nbf text that ApplyConfig sets and ReadClaims fills.
	/// </summary>
	public string IsPlatformSecurityEnabled() {
	return this.notBefore.GetText();
	}
	
	public void ApplyConfig(string value)
	{
		this.notBefore.SetText(value);
	}
	
	/// <summary>
	/// Returns the sub text that GetLength sets and ReadClaims fills.
	/// </summary>
	public string GetConfiguration() {
	return this.subject.GetText();
	}

	public void GetLength(string value)
	{
		this.subject.SetText(value);
	}

	/// <summary>
	/// These accessors pass straight to one forwarder: IsReady, ProcessingMode and both
	/// ProcessingFlags use encryptor, while IsLegacyPlatformSecurity and EncryptionMode use signer.
	/// </summary>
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

	/// <summary>
	/// GetCharsetModeValue reads encryptor's GetConfiguration, and KeyId writes through encryptor's
	/// SetKeyPassword; signer is not touched by either.
	/// </summary>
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

	/// <summary>
	/// The bytes go to both forwarders so either operation sees them, while the getter reads from
	/// encryptor alone.
	/// </summary>
	public void Payload(byte[] value)
	{
		this.encryptor.SetKeyBytes(value);
		this.signer.SetKeyBytes(value);
	}

	/// <summary>
	/// Reads from the forwarder that handled the last inbound token; before any inbound step
	/// isEncrypted is false, so signer answers.
	/// </summary>
	public string Token() {
	if (!this.isEncrypted)
	{
		return this.signer.GetKeyId();
	}
	return this.encryptor.GetHeaderValue();
	}

	/// <summary>
	/// Sets the value on both forwarders, each through its own setter.
	/// </summary>
	public void PassThrough(string value)
	{
		this.encryptor.SetKeyIdentifier(value);
		this.signer.SetKeyId(value);
	}
	
	public string EncodedToken() {
	return this.encodedToken.GetText();
	}

	public void EncodedToken(string value)
	{
		this.encodedToken.SetText(value);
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
	
	/// <summary>
	/// Both list getters return the engine's own lists, so changes a caller makes to them reach the
	/// next operation; inbound steps clear and refill them.
	/// </summary>
	public ObjectList Parameters() {
	return this.parameters;
	}

	public ObjectList ClaimList() {
	return this.claims;
	}

	/// <summary>
	/// Shared setting names go to both forwarders on write and to the one chosen by isEncrypted on
	/// read; encryption-only and signing-only names go to one forwarder for both; the remaining
	/// names are handled here or by the base. Writes handled in this method return an empty string.
	/// </summary>
	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("CloseInputStreamAfterProcess") || property.IsNamed("CloseOutputStreamAfterProcess") || property.IsNamed("KeyEncoding") || property.IsNamed("StrictValidation") || property.IsNamed("SerializationMethod") || property.IsNamed("RawHeader"))
		{
			// Example: after Process sees a five-segment token, isEncrypted is true and a query
			// such as StrictValidation is answered by encryptor.
			if (property.IsValueless())
			{
				if (!this.isEncrypted)
				{
					return this.signer.ApplyConfigProperty(property);
				}
				return this.encryptor.ApplyConfigProperty(property);
			}
			// A write updates both forwarders so whichever operation runs next uses it.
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
				return this.audienceDelimiter.GetText();
			}
			// A write replaces the delimiter used by both WriteClaims and ReadClaims.
			this.audienceDelimiter.SetText(property.GetRawValue());
		}
		else if (property.IsNamed("InputMessage"))
		{
			if (property.IsValueless())
			{
				return this.inputMessage.GetText();
			}
			this.inputMessage.SetText(property.GetRawValue());
		}
		else if (property.IsNamed("OutputMessage") && property.IsValueless())
		{
			return this.GetOutputMessage();
		}
		else if (property.IsNamed("ValidateClaimTime"))
		{
			if (property.IsValueless())
			{
				// Returns the bool's ToString form, "True" or "False".
				return this.validateClaimTime.ToString();
			}
			this.validateClaimTime = property.GetBooleanValue();
		}
		else if (property.IsNamed("IsSigned") && property.IsValueless())
		{
			// Reported as the inverse of isEncrypted, so it reads True before any inbound step.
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

	/// <summary>
	/// Each public operation calls one private step: CheckSignature calls DecryptToken, Sign calls
	/// EncryptToken, Encrypt calls SignToken, Decrypt calls VerifyToken and Process calls
	/// ParseToken.
	/// </summary>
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
		// Uses the same JwsHeader2.AddHeader call that CopyParameters uses when it refills the
		// list from a parsed token.
		JwsHeader2.AddHeader(this.parameters, name, value, type);
	}

	public void Process()
	{
		this.ParseToken();
	}

	/// <summary>
	/// Clears every claim field, both lists, all three message buffers and both forwarders' state,
	/// but keeps the three keys, audienceDelimiter and validateClaimTime.
	/// </summary>
	private void ClearAll()
	{
		this.audience.Clear();
		this.expiration.Clear();
		this.issuedAt.Clear();
		this.issuer.Clear();
		this.tokenId.Clear();
		this.notBefore.Clear();
		this.subject.Clear();
		this.inputMessage.Clear();
		this.outputMessage.Clear();
		this.encodedToken.Clear();
		this.claims.Clear();
		this.parameters.Clear();
		this.encryptor.ResetState();
		this.signer.ResetState();
		this.isEncrypted = false;
	}

	private void BuildPayload(TextBuffer payload)
	{
		// A non-empty inputMessage is sent as it is, and the claim fields and list are then
		// ignored.
		if (this.inputMessage.GetLength() > 0)
		{
			payload.SetBytes(this.inputMessage.GetBytes());
		}
		else
		{
			this.WriteClaims(payload);
		}
	}

	private string GetInputToken()
	{
		// inputMessage takes precedence, so a raw payload left there is read as the token.
		if (this.inputMessage.GetLength() > 0)
		{
			return this.inputMessage.GetText();
		}
		return this.encodedToken.GetText();
	}

	private string GetOutputMessage()
	{
		if (this.outputMessage.GetLength() <= 0)
		{
			return this.encodedToken.GetText();
		}
		return this.outputMessage.GetText();
	}

	private void EncryptToken()
	{
		// Header parameters are handed to the forwarder before the payload; each CredentialPair
		// supplies name, value and type through GetFirstValue, GetSecondValue and
		// GetIterationCount.
		for (int i = 0; i < this.parameters.GetCount(); i++)
		{
			CredentialPair pair = (CredentialPair) this.parameters.Get(i);
			this.encryptor.AddHeaderEntry(pair.GetFirstValue(), pair.GetSecondValue(), pair.GetIterationCount());
		}
		this.encryptor.SetCertificate(this.verificationKey);
		TextBuffer payload = new TextBuffer();
		this.BuildPayload(payload);
		this.encryptor.SetInputBytes(payload.GetBytes());
		this.encryptor.Encrypt();
		// The produced token replaces encodedToken, and clearing outputMessage makes OutputMessage
		// report that token.
		this.encodedToken.SetBytes(this.encryptor.GetOutputBytes());
		this.outputMessage.Clear();
	}

	private void DecryptToken()
	{
		string token = this.GetInputToken();
		// Fails before touching the forwarder when both inputMessage and encodedToken are empty.
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		this.encryptor.SetCertificate(this.signingKey);
		this.encryptor.SetInputBytes(StringHelper.GetBytes(token));
		this.encryptor.Decrypt();
		this.outputMessage.SetBytes(this.encryptor.GetOutputBytes());
		// ReadClaims may throw 302 or 303. Because CopyParameters and the isEncrypted update come
		// after it, such a failure leaves the parameters and the flag as they were.
		this.ReadClaims(this.outputMessage.GetText());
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
		// The key is set before the payload is built; the forwarder only uses both when
		// SignToStream runs.
		this.signer.SetCertificate(this.signingKey);
		this.BuildPayload(payload);
		this.signer.SetPayload(payload.GetBytes());
		this.signer.SignToStream();
		// The signed output replaces encodedToken, and clearing outputMessage makes OutputMessage
		// report that token, as in EncryptToken.
		this.encodedToken.SetBytes(this.signer.GetSignatureBytes());
		this.outputMessage.Clear();
	}

	private void VerifyToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		// Verification uses encryptionKey; the forwarder's output bytes are the verified payload
		// that ReadClaims parses.
		this.signer.SetCertificate(this.encryptionKey);
		this.signer.SetPayload(StringHelper.GetBytes(token));
		this.signer.VerifyFromStream();
		this.outputMessage.SetBytes(this.signer.GetSignatureBytes());
		this.ReadClaims(this.outputMessage.GetText());
		this.CopyParameters(this.signer.GetCustomHeaders());
		// Set only after ReadClaims and CopyParameters succeed.
		this.isEncrypted = false;
	}

	private void ParseToken()
	{
		string token = this.GetInputToken();
		if (base.GetLength(token) <= 0)
		{
			throw new PgpException(SecurityProvider.ProcessingError, "EncodedJWT must be set before attempting this operation.");
		}
		// Five segments go to encryptor's ParseHeader and any other count goes to signer's
		// ReadFromStream; neither path sets a key.
		this.isEncrypted = this.IsEncryptedToken(token);
		if (this.isEncrypted)
		{
			this.encryptor.SetInputBytes(StringHelper.GetBytes(token));
			this.encryptor.ParseHeader();
			this.CopyParameters(this.encryptor.GetHeaders());
			this.outputMessage.SetBytes(this.encryptor.GetOutputBytes());
		}
		else
		{
			this.signer.SetPayload(StringHelper.GetBytes(token));
			this.signer.ReadFromStream();
			this.CopyParameters(this.signer.GetCustomHeaders());
			this.outputMessage.SetBytes(this.signer.GetSignatureBytes());
		}
		// Claims are parsed from whichever forwarder produced output, after the parameters are
		// copied.
		this.ReadClaims(this.outputMessage.GetText());
	}

	private void StoreClaim(string name, string value, int type)
	{
		// Duplicate names are not checked, so adding the same name twice gives two properties when
		// WriteClaims runs.
		CustomHeader claim = new CustomHeader();
		claim.Name(name);
		claim.Value(value);
		claim.ValueType(type);
		this.claims.Add((object)claim);
	}

	private void CopyParameters(ObjectList source)
	{
		// Replaces the parameters rather than merging them, so parameters added before an inbound
		// step are lost.
		this.parameters.Clear();
		for (int i = 0; i < source.GetCount(); i++)
		{
			CredentialPair pair = (CredentialPair) source.Get(i);
			JwsHeader2.AddHeader(this.parameters, pair.GetFirstValue(), pair.GetSecondValue(), pair.GetIterationCount());
		}
	}

	private void WriteClaims(TextBuffer output)
	{
		// Registered claims are written in a fixed order (aud, exp, iat, nbf, iss, jti, sub) and
		// empty fields are left out; exp, iat and nbf use type 3, the rest type 2.
		JsonWriter writer = new JsonWriter(this, this);
		writer.WriteStartObject();
		if (this.audience.GetLength() > 0)
		{
			StringTokenizer tokenizer = new StringTokenizer();
			// Example: audience "a;b" with the default delimiter gives an aud array of "a" and
			// "b", each written with type 2.
			tokenizer.Initialize(this.audience.GetText(), this.audienceDelimiter.GetText());
			tokenizer.SetSkipDelimiters(true);
			writer.WritePropertyName("aud");
			writer.WriteStartArray();
			while (tokenizer.HasMoreTokens())
			{
				writer.WriteToken(tokenizer.ReadNextToken(), 2);
			}
			writer.WriteEndArray();
		}
		if (this.expiration.GetLength() > 0)
		{
			writer.WritePropertyWithValue("exp", this.expiration.GetText(), 3);
		}
		if (this.issuedAt.GetLength() > 0)
		{
			writer.WritePropertyWithValue("iat", this.issuedAt.GetText(), 3);
		}
		if (this.notBefore.GetLength() > 0)
		{
			writer.WritePropertyWithValue("nbf", this.notBefore.GetText(), 3);
		}
		if (this.issuer.GetLength() > 0)
		{
			writer.WritePropertyWithValue("iss", this.issuer.GetText(), 2);
		}
		if (this.tokenId.GetLength() > 0)
		{
			writer.WritePropertyWithValue("jti", this.tokenId.GetText(), 2);
		}
		if (this.subject.GetLength() > 0)
		{
			writer.WritePropertyWithValue("sub", this.subject.GetText(), 2);
		}
		// Custom claims follow the registered ones, so a list entry with a registered name adds a
		// second property of that name.
		for (int i = 0; i < this.claims.GetCount(); i++)
		{
			CustomHeader header = (CustomHeader) this.claims.Get(i);
			writer.WritePropertyWithValue(header.Name(), header.Value(), header.ValueType());
		}
		writer.WriteEndObject();
		output.SetText(writer.GetOutputText());
	}

	private void ReadClaims(string json)
	{
		int index = 1;
		TextBuffer itemPath = new TextBuffer();
		TextBuffer claimPath = new TextBuffer();
		bool found;
		// The list is cleared before parsing, so a parse failure leaves it empty while the claim
		// fields keep their earlier values.
		this.claims.Clear();
		JsonWriter reader = new JsonWriter(null, new object());
		reader.SetInputText(json);
		reader.SetUseMasterThread(true);
		reader.SetStringProcessingOptions(1);
		reader.SetShowXText(true);
		// Parse errors are rethrown as code 302, with the reader's message appended to a fixed
		// prefix.
		try { reader.ProcessInput(); } catch (PgpException error) { TextBuffer message = new TextBuffer(); message.SetText("Failed to parse claims: "); message.Add(error.GetErrorMessage()); throw new PgpException(302, message.GetText()); } 
		// Members are visited by index, starting with "/json/[1]" and then "../[2]", "../[3]" and
		// so on, until IsKnownName returns false.
		claimPath.SetText("/json/[1]");
		found = reader.IsKnownName(claimPath.GetText());
		TextBuffer claimName = new TextBuffer();
		while (found)
		{
			// For the current member, GetErrorMessage supplies the value, OpenRecordFile the type
			// and GetAbsoluteTimeout the name.
			string value = reader.GetErrorMessage();
			int type = reader.OpenRecordFile();
			claimName.SetText(reader.GetAbsoluteTimeout());
			// Every member, registered or not, is added to claims; the registered names also
			// update their field and are relayed.
			this.StoreClaim(claimName.GetText(), value, type);
			if (claimName.Equal("iss"))
			{
				this.RelayNamedEntry("iss", value, type);
				this.issuer.SetText(value);
			}
			else if (claimName.Equal("sub"))
			{
				this.RelayNamedEntry("sub", value, type);
				this.subject.SetText(value);
			}
			else if (claimName.Equal("aud"))
			{
				// The member path is saved because walking the aud array moves the reader; the
				// finally block restores it so the "../[n]" member walk resumes even if the array
				// walk throws.
				claimPath.SetText(reader.GetFilterPath());
				this.audience.Clear();
				try
				{
					// A type 2 value is taken as it is; any other type is walked as an array and
					// its items are joined with audienceDelimiter, so ["x","y"] with ";" gives
					// "x;y".
					if (type == 2)
					{
						this.audience.SetText(value);
					}
					else
					{
						found = reader.IsKnownName("[1]");
						int item = 1;
						while (found)
						{
							if (this.audience.GetLength() > 0)
							{
								this.audience.Add(this.audienceDelimiter.GetText());
							}
							this.audience.Add(reader.GetErrorMessage());
							itemPath.SetText("../[");
							// item is incremented before it is appended, so the first relative
							// probe is "../[2]".
							itemPath.Append(item = item + 1);
							itemPath.Append(']');
							found = reader.IsKnownName(itemPath.GetText());
						}
					}
					// aud is relayed once, as the joined text with type 2, whatever its JSON type.
					this.RelayNamedEntry("aud", this.audience.GetText(), 2);
				}
				finally
				{
					reader.SetFilterPath(claimPath.GetText());
				}
			}
			else if (claimName.Equal("exp"))
			{
				this.RelayNamedEntry("exp", value, type);
				this.expiration.SetText(value);
			}
			else if (claimName.Equal("nbf"))
			{
				this.RelayNamedEntry("nbf", value, type);
				this.notBefore.SetText(value);
			}
			else if (claimName.Equal("iat"))
			{
				this.RelayNamedEntry("iat", value, type);
				this.issuedAt.SetText(value);
			}
			else if (claimName.Equal("jti"))
			{
				this.RelayNamedEntry("jti", value, type);
				this.tokenId.SetText(value);
			}
			else
			{
				this.RelayNamedEntry(claimName.GetText(), value, type);
			}
			index++;
			claimPath.SetText("../[");
			claimPath.Append(index);
			claimPath.Append(']');
			found = reader.IsKnownName(claimPath.GetText());
		}
		// The time check runs after all claims are stored, so a 303 failure still leaves the
		// fields and list filled from this token.
		if (this.validateClaimTime && this.CheckClaimTime() != 0)
		{
			throw new PgpException(303, "The JWT Claim is not within its validity period.");
		}
	}

	private bool IsEncryptedToken(string token)
	{
		ValueStack segments = new ValueStack();
		JwsUtil.SplitSegments(token, segments);
		// Exactly five segments counts as encrypted; any other count, three included, is handled
		// as signed.
		if (segments.Count() == 5)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns -1 before nbf, 1 after exp and 0 otherwise; a missing or non-positive value disables
	/// that bound. Example: nbf 100, exp 200 and now 250 gives 1, while now equal to exp still
	/// gives 0. long.Parse throws on non-numeric text.
	/// </summary>
	private int CheckClaimTime()
	{
		long expires = 0L;
		long notBefore = 0L;
		if (this.expiration.GetLength() > 0)
		{
			expires = long.Parse(this.expiration.GetText());
		}
		if (this.notBefore.GetLength() > 0)
		{
			notBefore = long.Parse(this.notBefore.GetText());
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
		// Seconds since the Unix epoch, measured from UtcNow; the cast truncates the fractional
		// part.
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

	/// <summary>
	/// ReadClaims reports each claim through this method, which forwards to NotifyStatus only when
	/// the owner implements INameSink.
	/// </summary>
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
