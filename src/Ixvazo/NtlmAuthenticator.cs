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
		this.SetNativeApi(this.useNativeApi);
	}

	public void SetUsername(string value)
	{
		this.user.m(value);
	}

	public string IsPlatformSecurityEnabled() {
	return this.user.H();
	}

	public void SetEncoding(string value)
	{
		this.password.m(value);
	}

	public string IsLegacyPlatformSecurity() {
	return this.password.H();
	}

	public void SetProtocol(int protocol)
	{
		if (protocol == 1)
		{
			this.session.S(false);
		}
		else
		{
			this.session.S(true);
		}
	}

	public int IsWindowsPlatform() {
	if (!this.session.T())
	{
		return 1;
	}
	return 2;
	}

	public byte[] IsReady() {
	if (this.encodeToken)
	{
		this.encodedBuffer.O(StringHelper.a(this.responseToken.I(), false));
		return this.encodedBuffer.I();
	}
	return this.responseToken.I();
	}

	public void SetChallengeToken(byte[] token)
	{
		this.challengeToken.O(token);
		if (this.decodeToken)
		{
			this.challengeToken.DecodeBase64();
		}
	}

	public byte[] GetConfiguration() {
	if (this.encodeToken)
	{
		this.encodedBuffer.O(StringHelper.a(this.challengeToken.I(), false));
		return this.encodedBuffer.I();
	}
	return this.challengeToken.I();
	}

	public byte[] GetSyncLock() {
	if (this.encodeToken)
	{
		this.encodedBuffer.O(StringHelper.a(this.initialToken.I(), false));
		return this.encodedBuffer.I();
	}
	return this.initialToken.I();
	}

	public void SetNativeApi(bool enabled)
	{
		if ((this.state != 0) && (this.useNativeApi != enabled))
		{
			throw new PgpException(101, "Component is busy.");
		}
		this.useNativeApi = enabled;
		this.session.F(this.useNativeApi);
	}

	public CertificateManager2 GetCharsetModeValue() {
	return this.session.Q();
	}

	public void SetCredentials(CertificateManager2 credentials)
	{
		if (credentials != null)
		{
			this.session.m(credentials);
			this.session.X(true);
		}
		else
		{
			this.session.X(false);
		}
	}

	public void GetLastError()
	{
		this.initialToken.O(this.session.H("NTLM", this.user.H(), "", this.password.H(), "", SecurityProvider.EmptyBytes, ((object) (null))));
		this.state = 1;
	}

	public void ThrowPendingErrors()
	{
		if (this.challengeToken.N() <= 0)
		{
			throw new PgpException(NtlmAuthenticator.MissingChallengeError, "ChallengeToken must be specified.");
		}
		if (((this.user.N() <= 0) && (this.password.N() <= 0)) && !this.useNativeApi)
		{
			throw new PgpException(NtlmAuthenticator.MissingCredentialsError, "User and password must be specified.");
		}
		this.responseToken.O(this.session.H("NTLM", this.user.H(), "", this.password.H(), "", this.challengeToken.I(), ((object) (null))));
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
				return this.session.w();
			}
			this.session.B(property.GetValue());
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
				if (!this.session.E())
				{
					return "False";
				}
				return "True";
			}
			this.session.w(property.GetBooleanValue());
		}
		else
		{
			return base.ApplyConfigProperty(property);
		}
		return "";
	}

	private void ClearState()
	{
		this.user.B();
		this.password.B();
		this.initialToken.B();
		this.challengeToken.B();
		this.responseToken.B();
		this.encodedBuffer.B();
		this.state = 0;
	}
}
}
