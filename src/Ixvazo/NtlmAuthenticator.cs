/*
 * Produces NTLM tokens through an AuthSession in two steps: GetLastError builds the initial token
 * from the user and password and sets state to 1, then ThrowPendingErrors, after
 * SetChallengeToken, builds the response from the challenge and sets state back to 0. Token
 * getters return Base64 text when encodeToken is set, and an incoming challenge is decoded when
 * decodeToken is set. Configuration properties switch the native API, the workstation and the
 * encoding flags.
 */
namespace Ixvazo {
internal sealed class NtlmAuthenticator : SecurityProvider {
	public const int ProtocolV1 = 1;
	public const int ProtocolV2 = 2;
	private AuthSession session;
	public const int ProtocolNone = 0;
	private bool encodeToken;
	public const int ProtocolDefault = 1;
	private bool decodeToken;
	public const int BusyError = 101;
	public const int MissingCredentialsError = 102;
	public const int MissingChallengeError = 103;
	private bool useNativeApi;
	/// <summary>
	/// state is 1 between GetLastError and ThrowPendingErrors and 0 otherwise, and SetNativeApi
	/// refuses a change while it is 1.
	/// </summary>
	private int state;
	private ITextWriter writer;
	private TextBuffer user = new TextBuffer();
	private TextBuffer password = new TextBuffer();
	private TextBuffer responseToken = new TextBuffer();
	private TextBuffer challengeToken = new TextBuffer();
	private TextBuffer initialToken = new TextBuffer();
	private TextBuffer encodedBuffer = new TextBuffer();
	
	public NtlmAuthenticator(object owner, object config) : base(config)
	{
		if (owner is ITextWriter)
		{
			this.writer = (ITextWriter) owner;
		}
		this.session = new AuthSession(false);
		this.ClearState();
		this.encodeToken = true;
		this.decodeToken = true;
		this.useNativeApi = false;
		// state is still 0 from ClearState, so this cannot throw; it pushes the initial native
		// setting into the session.
		this.SetNativeApi(this.useNativeApi);
	}

	public void SetUsername(string value)
	{
		this.user.SetText(value);
	}

	public string IsPlatformSecurityEnabled() {
	return this.user.GetText();
	}

	public void SetEncoding(string value)
	{
		this.password.SetText(value);
	}

	public string IsLegacyPlatformSecurity() {
	return this.password.GetText();
	}

	public void SetProtocol(int protocol)
	{
		// Only 1 selects version 1; any other value, 0 included, turns on NTLMv2.
		if (protocol == 1)
		{
			this.session.SetUseNtlmV2(false);
		}
		else
		{
			this.session.SetUseNtlmV2(true);
		}
	}

	public int IsWindowsPlatform() {
	if (!this.session.GetUseNtlmV2())
	{
		return 1;
	}
	return 2;
	}

	public byte[] IsReady() {
	if (this.encodeToken)
	{
		// All three token getters reuse encodedBuffer for the encoded form.
		this.encodedBuffer.SetBytes(StringHelper.EncodeBase64(this.responseToken.GetBytes(), false));
		return this.encodedBuffer.GetBytes();
	}
	return this.responseToken.GetBytes();
	}

	public void SetChallengeToken(byte[] token)
	{
		this.challengeToken.SetBytes(token);
		// Decoding happens when the token is set, so changing DecodeToken later has no effect on a
		// challenge already stored.
		if (this.decodeToken)
		{
			this.challengeToken.DecodeBase64();
		}
	}

	public byte[] GetConfiguration() {
	if (this.encodeToken)
	{
		this.encodedBuffer.SetBytes(StringHelper.EncodeBase64(this.challengeToken.GetBytes(), false));
		return this.encodedBuffer.GetBytes();
	}
	return this.challengeToken.GetBytes();
	}

	public byte[] GetSyncLock() {
	if (this.encodeToken)
	{
		this.encodedBuffer.SetBytes(StringHelper.EncodeBase64(this.initialToken.GetBytes(), false));
		return this.encodedBuffer.GetBytes();
	}
	return this.initialToken.GetBytes();
	}

	public void SetNativeApi(bool enabled)
	{
		// Setting the current value again is allowed at any time; only a change during an exchange
		// fails with 101.
		if ((this.state != 0) && (this.useNativeApi != enabled))
		{
			throw new PgpException(101, "Component is busy.");
		}
		this.useNativeApi = enabled;
		this.session.SetUseSystemCredentials(this.useNativeApi);
	}

	public CertificateManager2 GetCharsetModeValue() {
	return this.session.GetPeerCertificate();
	}

	public void SetCredentials(CertificateManager2 credentials)
	{
		if (credentials != null)
		{
			this.session.SetPeerCertificate(credentials);
			this.session.SetExtendedProtection(true);
		}
		else
		{
			// A null argument only turns extended protection off and leaves any earlier peer
			// certificate in the session.
			this.session.SetExtendedProtection(false);
		}
	}

	public void GetLastError()
	{
		// Passes empty strings for the other text arguments, and EmptyBytes where
		// ThrowPendingErrors passes the challenge.
		this.initialToken.SetBytes(this.session.GetLoginToken("NTLM", this.user.GetText(), "", this.password.GetText(), "", SecurityProvider.EmptyBytes, ((object) (null))));
		this.state = 1;
	}

	public void ThrowPendingErrors()
	{
		if (this.challengeToken.GetLength() <= 0)
		{
			throw new PgpException(NtlmAuthenticator.MissingChallengeError, "ChallengeToken must be specified.");
		}
		// Fails only when both user and password are empty and the native API is off; either value
		// alone passes this check.
		if (((this.user.GetLength() <= 0) && (this.password.GetLength() <= 0)) && !this.useNativeApi)
		{
			throw new PgpException(NtlmAuthenticator.MissingCredentialsError, "User and password must be specified.");
		}
		this.responseToken.SetBytes(this.session.GetLoginToken("NTLM", this.user.GetText(), "", this.password.GetText(), "", this.challengeToken.GetBytes(), ((object) (null))));
		// Returning state to 0 lets SetNativeApi change the setting again.
		this.state = 0;
	}

	public void Reset()
	{
		this.ClearState();
	}

	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("UsePlatformNTLMAPI"))
		{
			if (property.IsValueless())
			{
				if (!this.useNativeApi)
				{
					return "False";
				}
				return "True";
			}
			this.SetNativeApi(property.GetBooleanValue());
		}
		else if (property.IsNamed("Workstation"))
		{
			if (property.IsValueless())
			{
				return this.session.GetWorkstation();
			}
			this.session.SetWorkstation(property.GetRawValue());
		}
		else if (property.IsNamed("EncodeToken"))
		{
			if (property.IsValueless())
			{
				if (!this.encodeToken)
				{
					return "False";
				}
				return "True";
			}
			this.encodeToken = property.GetBooleanValue();
		}
		else if (property.IsNamed("DecodeToken"))
		{
			if (property.IsValueless())
			{
				if (!this.decodeToken)
				{
					return "False";
				}
				return "True";
			}
			this.decodeToken = property.GetBooleanValue();
		}
		else if (property.IsNamed(""))
		{
			if (property.IsValueless())
			{
				if (!this.session.GetNoLmResponse())
				{
					return "False";
				}
				return "True";
			}
			this.session.SetNoLmResponse(property.GetBooleanValue());
		}
		else
		{
			return base.ApplyConfigProperty(property);
		}
		return "";
	}

	/// <summary>
	/// Clears the credentials, all tokens and the state; encodeToken, decodeToken, the native
	/// setting and the session's options are kept.
	/// </summary>
	private void ClearState()
	{
		this.user.Clear();
		this.password.Clear();
		this.initialToken.Clear();
		this.challengeToken.Clear();
		this.responseToken.Clear();
		this.encodedBuffer.Clear();
		this.state = 0;
	}
}
}
