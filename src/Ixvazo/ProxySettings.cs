using System;
using System.Globalization;

namespace Ixvazo
{
	/// <summary>
	/// This class specifies HTTP proxy server related information which is used for making HTTP/CalDAV 
	/// connections through a HTTP proxy connections.
	/// </summary>
	internal sealed class ProxySettings : AtomBase
	{

		/// <summary>
		/// Proxy authentication method enumerated value. For Basic authentication,
		/// <b>ProxyUsername</b> and <b>ProxyPassword</b> must be provided.
		/// </summary>
		public const int AuthBasic = 0;

		/// <summary>
		/// Proxy authentication method enumerated value. For Digest authentication, 
		/// <b>ProxyUsername</b> and <b>ProxyPassword</b> must be provided.
		/// </summary>
		public const int AuthDigest = 1;

		/// <summary>
		/// Proxy authentication method enumerated value for proprietary authentication.
		/// </summary>
		public const int AuthProprietary = 2;

		/// <summary>
		/// Proxy authentication method enumerated value. For NoAuth, <b>ProxyUsername</b> 
		/// and <b>ProxyPassword</b> are not required.
		/// </summary>
		public const int AuthNone = 3;

		/// <summary>
		/// Proxy authentication method enumerated value. For NTLM authentication,
		/// <b>ProxyUsername</b> and <b>ProxyPassword</b> must be provided.
		/// </summary>
		public const int AuthNtlm = 4;

		/// <summary>
		/// Proxy authentication method enumerated value for Negotiate authentication.
		/// </summary>
		public const int AuthNegotiate = 5;

		/// <summary>
		/// Proxy authentication method enumerated value. For Automatic authentication, 
		/// <b>ProxyUsername</b> and <b>ProxyPassword</b> must be provided.
		/// </summary>
		public const int AuthAutomatic = 6;

		/// <summary>
		/// Basic authentication method name
		/// </summary>
		public const string BasicScheme = "Basic";

		/// <summary>
		/// Digest authentication method name
		/// </summary>
		public const string DigestScheme = "Digest";

		/// <summary>
		/// Proprietary authentication method name
		/// </summary>
		public const string ProprietaryScheme = "Proprietary";

		/// <summary>
		/// None authentication method name
		/// </summary>
		public const string NoneScheme = "None";

		/// <summary>
		/// NTLM authentication method name
		/// </summary>
		public const string NtlmScheme = "NTLM";

		/// <summary>
		/// Negotiate authentication method name
		/// </summary>
		public const string NegotiateScheme = "Negotiate";

		/// <summary>
		/// Automatic authentication method name
		/// </summary>
		public const string AutomaticScheme = "Automatic";

		private int authType = 0;
		private int schemeIndex = 0;
		private bool autoDetect = false;

		/// <summary>
		/// This field is public, so code outside the class can replace the header without the
		/// scheme index changing.
		/// </summary>
		public string AuthorizationHeader = "";
		private string password = "";
		/// <summary>
		/// Port defaults to 80 when the parameterless constructor is used.
		/// </summary>
		private int port = 80;
		private string host = "";
		private string userName = "";
		private string realm = "";
		private bool preAuthentication = true;

		/// <summary>
		/// Default constructor. HTTP proxy server is not specified, HTTP proxy port default 
		/// is specified 80.
		/// </summary>
		public ProxySettings()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxySettings"/>, with the specified parameters.
		/// </summary>
		/// <param name="server">Name or IP address of HTTP proxy server</param>
		/// <param name="port">HTTP proxy port</param>
		public ProxySettings(string server, int port) : this(server, port, "", "", 0, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxySettings"/>, with the specified parameters.
		/// </summary>
		/// <param name="server">Name or IP address of HTTP proxy server</param>
		/// <param name="port">HTTP proxy port</param>
		/// <param name="user">Authentication user name for HTTP proxy</param>
		/// <param name="password">Authentication password for HTTP proxy</param>
		public ProxySettings(string server, int port, string user, string password) : this(server, port, user, password, 0, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxySettings"/> class, with the 
		/// specified parameters.
		/// </summary>
		/// <param name="server">Name or IP address of HTTP proxy server</param>
		/// <param name="port">HTTP proxy port</param>
		/// <param name="user">Authentication user name for HTTP proxy</param>
		/// <param name="password">Authentication password for HTTP proxy</param>
		/// <param name="authentication">Authentication scheme bit mask to use.</param>
		/// <param name="preemptiveauthentication">Determines whether automatic proxy detection is requested.</param> 
		public ProxySettings(string server, int port, string user, string password, int authentication, bool preemptiveauthentication)
		{
			// The setters run in this order on purpose of their side effects: SetPassword and
			// SetUserName each rebuild the header, and the scheme index is still 0 here, so the
			// Basic header is complete once the user name is set. A true value for
			// preemptiveauthentication reaches SetAutoDetect, which always throws.
			SetHost(server);
			SetPassword(password);
			SetPort(port);
			SetAuthType(authentication);
			SetUserName(user);
			SetAutoDetect(preemptiveauthentication);
		}

		/// <summary>
		/// Gets a string describing the authentication method.
		/// </summary>
		public string GetSchemeName()
		{
			return SchemeNameOf(schemeIndex);
		}

		/// <summary>
		/// Gets the authentication method used for the authentication with a proxy 
		/// server as an enumerated value. This determines how this class 
		/// will respond if the proxy server requests authentication.
		/// The default value is <see cref="ProxySettings.AuthBasic"/>.
		/// </summary>
		/// <value>The proxy authentication method enumerated value.</value>
		/// <remarks>
		/// <para>The list of supported authentication methods is listed below. Use the constants 
		/// when setting and reading this property in your code; the numbers
		/// are for reflection purpose only.</para>
		/// <list type="table">
		/// <item>
		/// <term><see cref="ProxySettings.AuthBasic">BASIC</see></term>
		/// <description>This is the default authentication method. <see cref="ProxySettings.GetUserName"/> and 
		/// <see cref="ProxySettings.GetPassword"/> must be specified.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthDigest">DIGEST</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be set.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNone">NONE</see></term>
		/// <description>No authentication will be carried out. <see cref="ProxySettings.GetUserName"/> and 
		/// <see cref="ProxySettings.GetPassword"/> properties are not required.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNtlm">NTLM</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be provided.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNegotiate">NEGOTIATE</see></term>
		/// <description>Not supported.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthAutomatic">AUTOMATIC</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be provided.</description>
		/// </item>
		/// </list>
		/// </remarks>
		public int GetSchemeIndex()
		{
			return schemeIndex;
		}

		/// <summary>
		/// Gets the proxy server authentication string. This property is used for 
		/// internal purposes and should not be changed.
		/// </summary>
		public string GetAuthorizationHeader()
		{
			return this.AuthorizationHeader;
		}

		/// <summary>
		/// Gets the authentication password for the HTTP proxy. 
		/// Use <see cref="SetPassword"/> method to set.
		/// </summary>
		public string GetPassword()
		{
			return password;
		}

		/// <summary>
		/// Gets the HTTP proxy port. The default value is 80.
		/// </summary>
		public int GetPort()
		{
			return port;
		}

		/// <summary>
		/// Gets the IP address or the name of the HTTP proxy server.
		/// </summary>
		public string GetHost()
		{
			return host;
		}

		/// <summary>
		/// Gets a value indicating the authentication scheme to use when using identity-based authentication.
		/// </summary>
		/// <value>A bit-wise combination of scheme values.</value>
		public int GetAuthType()
		{
			return authType;
		}

		/// <summary>
		/// Gets the proxy authentication scheme that is to be used.
		/// </summary>
		public int GetEffectiveAuthType(bool useNoneWhenUnset)
		{
			// An unset type (0) is reported as 3, the value of AuthNone, only when the caller asks
			// for it. Otherwise 0 is returned as it stands.
			if (authType == 0 & useNoneWhenUnset)
			{
				return 3;
			}
			else
			{
				return authType;
			}
		}

		/// <summary>
		/// Gets the authentication user name for the HTTP proxy. 
		/// Use <see cref="SetUserName"/> method to set.
		/// </summary>
		public string GetUserName()
		{
			return userName;
		}

		/// <summary>
		/// Gets a value indicating whether automatic proxy detection is enabled.
		/// </summary>
		public bool IsAutoDetect()
		{
			return autoDetect;
		}

		/// <summary>
		/// Sets the authentication method used for the authentication with a proxy server.
		/// This determines how this class will respond if the HTTP Proxy Server requests authentication.
		/// </summary>
		/// <param name="index">Proxy authentication enumerated value.</param>
		/// <remarks>
		/// <para>The list of supported authentication methods is listed below. Use the constants 
		/// when setting and reading this property in your code; the numbers
		/// are for reflection purpose only.</para>
		/// <list type="table">
		/// <item>
		/// <term><see cref="ProxySettings.AuthBasic">BASIC</see></term>
		/// <description>This is the default authentication method. <see cref="ProxySettings.GetUserName"/> and 
		/// <see cref="ProxySettings.GetPassword"/> must be specified.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthDigest">DIGEST</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be set.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNone">NONE</see></term>
		/// <description>No authentication will be carried out. <see cref="ProxySettings.GetUserName"/> and 
		/// <see cref="ProxySettings.GetPassword"/> properties are not required.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNtlm">NTLM</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be provided.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthNegotiate">NEGOTIATE</see></term>
		/// <description>Not supported.</description>
		/// </item>
		/// <item>
		/// <term><see cref="ProxySettings.AuthAutomatic">AUTOMATIC</see></term>
		/// <description><see cref="ProxySettings.GetUserName"/> and <see cref="ProxySettings.GetPassword"/> must be provided.</description>
		/// </item>
		/// </list>
		/// </remarks>
		public void SetSchemeIndex(int index)
		{
			if (schemeIndex != index)
			{
				// Any change of scheme drops the stored header, because a header built for one
				// scheme is not valid for another. Setting the same index again keeps it.
				this.AuthorizationHeader = "";
				if (index == 3)
				{
					// Switching to scheme 3 (None) also wipes the credentials. The fields are set
					// directly, so no header is rebuilt here.
					password = userName = "";
				}
			}
			schemeIndex = index;
		}

		/// <summary>
		/// Sets the Proxy Server authentication string. This property is used for 
		/// internal purposes and should not be changed.
		/// </summary>
		public void SetProprietaryHeader(string header)
		{
			this.AuthorizationHeader = header == null ? "" : header;
			// Writes the index directly instead of calling SetSchemeIndex, so the header given
			// here is not cleared by the scheme change.
			schemeIndex = 2;
		}

		/// <summary>
		/// Sets the authentication password for the HTTP proxy.
		/// </summary>
		public void SetPassword(string value)
		{
			password = StringHelper.NormalizePath(value);
			this.UpdateAuthorizationHeader();
		}

		/// <summary>
		/// Sets the HTTP proxy port.
		/// </summary>
		public void SetPort(int value)
		{
			port = value;
		}

		/// <summary>
		/// Sets the IP address or the name of the HTTP proxy server.
		/// </summary>
		public void SetHost(string value)
		{
			host = value != null ? value : "";
		}

		/// <summary>
		/// Sets the authentication scheme to use when using identity-based authentication.
		/// </summary>
		/// <param name="authenticationschemebitmask">A bit-wise combination of scheme values.</param>
		public void SetAuthType(int authenticationschemebitmask)
		{
			authType = authenticationschemebitmask;
		}

		/// <summary>
		/// Sets the authentication user name for the HTTP proxy. 
		/// </summary>
		public void SetUserName(string value)
		{
			userName = StringHelper.NormalizePath(value);
			this.UpdateAuthorizationHeader();
		}

		/// <summary>
		/// Sets a value indicating whether this class supports 
		/// pre-emptive authentication.
		/// </summary>
		/// <remarks><p>When pre-emptive authentication is enabled, scheme and/or credentials are sent with the first
		/// request to the server. If the server does not support pre-emptive authentication, then the request will fail
		/// with a 401 Unauthorized error.</p>
		/// </remarks>
		public void SetPreAuthentication(bool value)
		{
			preAuthentication = value;
		}

		public bool IsPreAuthentication()
		{
			return preAuthentication;
		}

		public void SetRealm(string value)
		{
			realm = value;
		}

		public string GetRealm()
		{
			return realm;
		}

		/// <summary>
		/// Informs this class whether automatic proxy detection functionality 
		/// should be used.
		/// </summary>
		/// <remarks>
		/// <para>Automatic proxy detection is not available on this platform; setting this 
		/// property to true generates an exception.</para>
		/// </remarks>
		public void SetAutoDetect(bool value)
		{
			if (value)
			{
				// Any true value throws, so autoDetect can only ever hold false.
				throw new PgpException(702, "Automatic proxy detection functionality is not available in " + PlatformInfo.GetFrameworkName() + ".");
			}
			autoDetect = value;
		}

		/// <summary>
		/// Converts the specified proxy authentication type to its string 
		/// representation.
		/// </summary>
		public static string SchemeNameOf(int index)
		{
			switch (index)
			{
				case 0:
					return ProxySettings.BasicScheme;
				case 1:
					return ProxySettings.DigestScheme;
				case 2:
					return ProxySettings.ProprietaryScheme;
				case 3:
					return ProxySettings.NoneScheme;
				case 4:
					return ProxySettings.NtlmScheme;
				case 5:
					return ProxySettings.NegotiateScheme;
				case 6:
					return ProxySettings.AutomaticScheme;
				default:
					// Unknown indexes give an empty name rather than an error.
					return "";
			}
		}

		/// <summary>
		/// Indicates whether default credentials are used. Always false on this platform.
		/// </summary>
		public static bool IsDefaultCredentialsUsed(bool value)
		{
			return false;
		}

		/// <summary>
		/// Always returns an empty string on this platform.
		/// </summary>
		public static string GetFallbackHeader(bool value)
		{
			return "";
		}

		/// <summary>
		/// Always returns false on this platform.
		/// </summary>
		public static bool CanAuthenticate(string value, int number, string text)
		{
			return false;
		}

		/// <summary>
		/// Indicates whether the specified delimited host list contains a specific host.
		/// </summary>
		public static bool IsBypassed(string bypassList, string host, int port, string protocol)
		{
			// Checks run in the order protocol, then port, then host, and the first match returns
			// true.
			try
			{
				// No host list provided? Then no host is contained in the list.
				if (bypassList == null || bypassList.Trim().Length == 0) return false;

				// Split into trimmed lowercase string array.
				string[] hostlist = bypassList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				// Entries are trimmed and lowercased once, so every later comparison is
				// case-insensitive. Empty entries from ";;" were removed by the split.
				for (int idx = 0; idx < hostlist.Length; idx++) hostlist[idx] = hostlist[idx].Trim().ToLower(CultureInfo.InvariantCulture);

				// No items? Then no host is contained in the list.
				if (hostlist.Length == 0) return false;

				// Check protocol.
				if (protocol != null && protocol.Trim().Length > 0)
				{
					// Compare lowercase values.
					protocol = protocol.Trim().ToLower(CultureInfo.InvariantCulture);
					if (!protocol.EndsWith("://", StringComparison.Ordinal)) protocol = protocol + "://";
					for (int m = 0; m < hostlist.Length; m++)
					{
						if (hostlist[m].Equals(protocol))
						{
							return true;
						}
					}
				}
				// Check port.
				if (port > 0)
				{
					for (int j = 0; j < hostlist.Length; j++)
					{
						if (hostlist[j].Equals(port.ToString() ?? ""))
						{
							return true;
						}
					}
				}
				// Check host name/IP address.
				if (host != null && host.Trim().Length > 0)
				{
					host = host.Trim().ToLower(CultureInfo.InvariantCulture);
					for (int k = 0; k < hostlist.Length; k++)
					{
						// An exact match wins before any wildcard handling.
						if (hostlist[k].ToLower(CultureInfo.InvariantCulture).Equals(host)) return true;
						if (hostlist[k].Contains("*"))
						{
							bool matched = false;
							string remaining = host;
							string pattern = hostlist[k];
							// Wildcard match walks the host and the pattern from the left, cutting
							// matched parts off both; leaving the loop with matched still false
							// means no match, including when either string runs out first.
							while (remaining.Length > 0 && pattern.Length > 0)
							{
								// A pattern reduced to a single star accepts whatever host text is
								// left, so the entry "*" alone matches any non-empty host.
								if (pattern == "*")
								{
									matched = true;
									break;
								}
								if (pattern[0] == '*')
								{
									// A run of stars behaves like one star, so "**.lan" is handled
									// like "*.lan".
									while (pattern.Length > 0 && pattern[0] == '*')
									{
										pattern = StringHelper.Substring(pattern, 1);
									}
									// Trailing stars match the rest of the host, so "intra*"
									// accepts "intranet".
									if (pattern.Length == 0)
									{
										matched = true;
										break;
									}
									// The literal text up to the next star is searched for in the
									// host, and only its first occurrence is used; no later
									// occurrence is tried if the rest then fails.
									int nextStarIndex = pattern.IndexOf("*", StringComparison.Ordinal);
									string text = ((nextStarIndex < 0) ? pattern : StringHelper.Substring(pattern, 0, nextStarIndex));
									int literalIndex = remaining.IndexOf(text, StringComparison.Ordinal);
									// If the literal text after a star never occurs in the host,
									// the entry cannot match.
									if (literalIndex < 0)
									{
										break;
									}
									remaining = StringHelper.Substring(remaining, literalIndex);
									continue;
								}
								int starIndex = pattern.IndexOf("*", StringComparison.Ordinal);
								// With no star left, the rest of the pattern must equal the rest
								// of the host exactly.
								if (starIndex < 0)
								{
									matched = pattern.Equals(remaining);
									break;
								}
								// The literal text before the next star must match the start of
								// the host.
								if (!StringHelper.Substring(remaining, 0, starIndex).Equals(StringHelper.Substring(pattern, 0, starIndex)))
								{
									break;
								}
								remaining = StringHelper.Substring(remaining, starIndex);
								pattern = StringHelper.Substring(pattern, starIndex);
							}
							if (matched) return true;
						}
					}
				}
				return false;
			}
			catch (Exception)
			{
				// Any failure while matching is treated as not bypassed.
				return false;
			}
		}

		private void UpdateAuthorizationHeader()
			{
				if (userName.Length == 0 || password.Length == 0) { this.AuthorizationHeader = ""; return; }

				switch (schemeIndex)
				{
					case 0:
						// Only scheme 0 builds a header from the credentials. For every other
						// scheme the header keeps its last value, which may be one set by
						// SetProprietaryHeader or an empty one.
						this.AuthorizationHeader = "Basic " + StringHelper.EncodeTextByCode(1, userName + ":" + password);
						break;
				}
			}

		/// <summary>
		/// Returns a copy of this object. 
		/// </summary>
		public override object Clone()
		{
			// The copy shares every field value, including the stored header, the credentials and
			// the scheme index.
			return MemberwiseClone();
		}

	}

}
