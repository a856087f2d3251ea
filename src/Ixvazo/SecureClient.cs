/*
 * Presents an HTTP request engine, HttpRequestClient, as a flat set of get/set methods and request
 * actions, with proxy, certificate and header settings reached through objects the engine hands
 * back. Each getter reads straight from httpClient or from one of those objects. Each setter and
 * action makes one delegating call inside a try that rethrows any PgpException as a
 * CryptoException; getters are not wrapped. Integer settings with fixed meanings have paired Name
 * methods that translate between the number and an upper-case word. The engine is built with this
 * instance as its first argument, and the virtual forwarding methods at the end pass its
 * notifications on to an optional IRecordSink.
 */
using System;
using System.IO;

namespace Ixvazo
{
/// <summary>
/// Every getter and setter is defined by the engine call it makes, not by its own name, so
/// GetHostName, for example, returns the engine's Accept value.
/// </summary>
internal class SecureClient : IEntrySink, IBaseWriter2, IDisposable
{
	/// <summary>
	/// Authentication scheme codes, matching the cases in GetAuthenticationMethodName and
	/// SetAuthenticationMethodName: code 4 reads back as "NTLM", and the constructor starts the
	/// engine at 0.
	/// </summary>
	public const int AuthBasic = 0;
	public const int AuthDigest = 1;
	public const int AuthProprietary = 2;
	public const int AuthNone = 3;
	public const int AuthNtlm = 4;
	public const int AuthNegotiate = 5;
	public const int AuthOAuth = 6;
	/// <summary>
	/// Redirect policy codes, matching GetRedirectPolicyName: 0 NEVER, 1 ALWAYS, 2 SAME_SCHEME; the
	/// constructor starts at 0.
	/// </summary>
	public const int RedirectNever = 0;
	public const int RedirectAlways = 1;
	public const int RedirectSameScheme = 2;
	/// <summary>
	/// The engine that every property and action delegates to. It is null after Dispose, and also
	/// null if its constructor threw while this object was being built; any member that touches it
	/// then throws NullReferenceException.
	/// </summary>
	private HttpRequestClient httpClient;
	/// <summary>
	/// Optional receiver for forwarded events. It may be null, can be replaced at any time through
	/// SetEventSink, and is read afresh on every event.
	/// </summary>
	private IRecordSink eventSink;
	/// <summary>
	/// Builds with no event sink and no owner; the three-argument constructor then uses this object
	/// as owner.
	/// </summary>
	public SecureClient()
		: this(null)
		{
		
	}
	public SecureClient(IRecordSink sink)
		: this(sink, null)
		{
		
	}
	/// <summary>
	/// Creates the engine and sets its defaults in a fixed order inside one try.
	/// </summary>
	public SecureClient(IRecordSink sink, object owner)
		{
		eventSink = sink;
		// A PgpException from the engine's constructor or from any default setter is caught and
		// dropped, so construction still succeeds; the setters after the one that threw are not
		// run.
		try
		{
			// When owner is null, this instance goes in its place, so the engine always gets a
			// non-null second argument.
			httpClient = new HttpRequestClient(this, (owner == null ? this : owner));
			// Defaults: empty strings for the text settings, compression on, authentication scheme
			// 0 (AuthBasic), redirects 0 (RedirectNever), a 60-second timeout and a transfer limit
			// of 0.
			httpClient.SetAccept("");
			httpClient.SetAllowCompression(true);
			httpClient.SetAuthorizationHeader("");
			httpClient.SetAuthScheme(0);
			httpClient.SetFollowRedirects(0);
			httpClient.SetFileName("");
			httpClient.SetPassword("");
			httpClient.SetRangeSpec("");
			httpClient.SetTimeoutSeconds(60);
			httpClient.SetTransferLimit(0L);
			httpClient.SetUrl("");
			httpClient.SetUserName("");
		}
		catch (PgpException)
		{
		}
	}
	/// <summary>
	/// Calling this more than once is harmless, because the second call finds the field null and
	/// skips the body. Only the engine is disposed; the event sink is left in place.
	/// </summary>
	public void Dispose()
		{
		if (httpClient != null)
		{
			httpClient.Dispose();
			httpClient = null;
		}
	}
	/// <summary>
	/// Takes effect from the next forwarded event; passing null turns forwarding off.
	/// </summary>
	public void SetEventSink(IRecordSink sink)
		{
		eventSink = sink;
	}
	/// <summary>
	/// Reads the engine's Accept value, which SetHostName writes and the constructor clears to an
	/// empty string. Exceptions from getters like this one reach the caller unchanged.
	/// </summary>
	public string GetHostName()
		{
		return httpClient.GetAccept();
	}
	public void SetHostName(string value)
		{
		try
		{
			httpClient.SetAccept(value);
		}
		catch (PgpException ex)
		{
			// Setters show CryptoException as their single failure type; the original PgpException
			// is passed to its constructor.
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the engine's allow-compression flag, which the constructor sets to true.
	/// </summary>
	public bool IsSecure()
		{
		return httpClient.GetAllowCompression();
	}
	public void SetSecure(bool value)
		{
		try
		{
			httpClient.SetAllowCompression(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's local path. The engine's own user name is reached through GetMimeType and
	/// SetMimeType instead.
	/// </summary>
	public string GetUserName()
		{
		return httpClient.GetLocalPath();
	}
	public void SetUserName(string value)
		{
		try
		{
			httpClient.SetLocalPath(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's Authorization value, which SetPassword writes through
	/// SetAuthorizationHeader. The engine's password is reached through GetLogFile and SetLogFile.
	/// </summary>
	public string GetPassword()
		{
		return httpClient.GetAuthorization();
	}
	public void SetPassword(string value)
		{
		try
		{
			httpClient.SetAuthorizationHeader(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the raw code, with no range check.
	/// </summary>
	public int GetAuthenticationMethod()
		{
		return httpClient.GetAuthScheme();
	}
	/// <summary>
	/// Maps the engine's scheme code to a word, from 0 BASIC to 6 OAUTH, in the order of the Auth
	/// constants. Any other code, for example 7, throws a PgpException ("The Enum value '7' is
	/// invalid."), which the catch below rewraps as a CryptoException.
	/// </summary>
	public string GetAuthenticationMethodName()
		{
		try
		{
			int value = GetAuthenticationMethod();
			switch (value)
			{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				case 6:
					return "OAUTH";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Passes the code to the engine unchecked here; whether out-of-range codes are refused depends
	/// on SetAuthScheme.
	/// </summary>
	public void SetAuthenticationMethod(int value)
		{
		try
		{
			httpClient.SetAuthScheme(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Accepts any letter case, because value is upper-cased with the current culture's rules
	/// before matching: "ntlm" becomes "NTLM" and sets 4. Null and unknown words throw a
	/// PgpException inside the try, so they also reach the caller as CryptoException.
	/// </summary>
	public void SetAuthenticationMethodName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "BASIC":
					this.SetAuthenticationMethod(0);
					break;
				case "DIGEST":
					this.SetAuthenticationMethod(1);
					break;
				case "PROPRIETARY":
					this.SetAuthenticationMethod(2);
					break;
				case "NONE":
					this.SetAuthenticationMethod(3);
					break;
				case "NTLM":
					this.SetAuthenticationMethod(4);
					break;
				case "NEGOTIATE":
					this.SetAuthenticationMethod(5);
					break;
				case "OAUTH":
					this.SetAuthenticationMethod(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The getter reports the engine's IsConnected. The setter passes the flag to ConnectInternal.
	/// </summary>
	public bool IsAutoRtorlelix()
		{
		return httpClient.IsConnected();
	}
	public void SetAutoRtorlelix(bool value)
		{
		try
		{
			httpClient.ConnectInternal(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's content type, which SetCertificateName writes.
	/// </summary>
	public string GetCertificateName()
		{
		return httpClient.GetContentType();
	}
	public void SetCertificateName(string value)
		{
		try
		{
			httpClient.SetContentType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The header methods work on the engine's cookie list by position and are not wrapped in a
	/// try. An index outside 0 to GetHeaderCount()-1 fails with whatever the list's RemoveAt or
	/// indexer throws.
	/// </summary>
	public void RemoveHeaderAt(int index)
		{
		httpClient.GetCookies().RemoveAt(index);
	}
	public void ClearHeaders()
		{
		httpClient.GetCookies().Clear();
	}
	/// <summary>
	/// Adds a Cookie built with no arguments, so its fields start at whatever that constructor
	/// gives them.
	/// </summary>
	public void AddEmptyHeader()
		{
		httpClient.GetCookies().Add(new Cookie());
	}
	/// <summary>
	/// Builds the Cookie from name and value, in that order.
	/// </summary>
	public void AddHeader(string name, string value)
		{
		httpClient.GetCookies().Add(new Cookie(name, value));
	}
	public int GetHeaderCount()
		{
		return httpClient.GetCookies().Count;
	}
	/// <summary>
	/// Each indexed getter casts the entry to Cookie and reads one accessor: Domain here, Expires
	/// for the value, Name for the description, Path for the tag, Secure for read-only and Value
	/// for the owner. An entry of another type throws InvalidCastException, which is not rewrapped.
	/// </summary>
	public string GetHeaderName(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Domain();
	}
	public string GetHeaderValue(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Expires();
	}
	public string GetHeaderDescription(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Name();
	}
	/// <summary>
	/// Writes the Cookie's Name, the accessor that GetHeaderDescription reads back.
	/// </summary>
	public void SetHeaderDescription(int index, string value)
		{
		try
		{
			((Cookie)httpClient.GetCookies()[index]).SetName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetHeaderTag(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Path();
	}
	public bool IsHeaderReadOnly(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Secure();
	}
	public string GetHeaderOwner(int index)
		{
		return ((Cookie)httpClient.GetCookies()[index]).Value();
	}
	/// <summary>
	/// Writes the Cookie's Value, which GetHeaderOwner reads back; GetHeaderValue reads Expires
	/// instead.
	/// </summary>
	public void SetHeaderValue(int index, string value)
		{
		try
		{
			((Cookie)httpClient.GetCookies()[index]).SetValue(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The cast to FirewallSettings chooses which SetProxySettings overload receives the null.
	/// ClearKnownHosts casts to ProxySettings to reach the other one.
	/// </summary>
	public void ClearCertificatePolicy()
		{
		try
		{
			httpClient.SetProxySettings((FirewallSettings)null);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Installs a FirewallSettings built with no arguments. The proxy members below call
	/// GetProxySettings on every use, so they act on whichever object the engine returns at that
	/// moment.
	/// </summary>
	public void SetDefaultCertificatePolicy()
		{
		try
		{
			httpClient.SetProxySettings(new FirewallSettings());
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reports the settings object's auto-detect flag.
	/// </summary>
	public bool IsProxyEnabled()
		{
		return httpClient.GetProxySettings().IsAutoDetect();
	}
	public void SetProxyEnabled(bool value)
		{
		try
		{
			httpClient.GetProxySettings().SetAutoDetect(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetProxyType()
		{
		return httpClient.GetProxySettings().GetFirewallType();
	}
	/// <summary>
	/// The codes are not contiguous: 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and SOCKS4A is
	/// 10. Codes 4 to 9 therefore throw, and the caller gets a CryptoException.
	/// </summary>
	public string GetProxyTypeName()
		{
		try
		{
			int value = GetProxyType();
			switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetProxyType(int value)
		{
		try
		{
			httpClient.GetProxySettings().SetFirewallType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The reverse of the table above: "socks4a" upper-cases to "SOCKS4A" and sets 10.
	/// </summary>
	public void SetProxyTypeName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "NONE":
					SetProxyType(0);
					break;
				case "TUNNEL":
					SetProxyType(1);
					break;
				case "SOCKS4":
					SetProxyType(2);
					break;
				case "SOCKS5":
					SetProxyType(3);
					break;
				case "SOCKS4A":
					SetProxyType(10);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetProxyHost()
		{
		return httpClient.GetProxySettings().GetHost();
	}
	public void SetProxyHost(string value)
		{
		try
		{
			httpClient.GetProxySettings().SetHost(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The proxy user methods read and write the settings object's password, and the proxy password
	/// methods further down read and write its user.
	/// </summary>
	public string GetProxyUser()
		{
		return httpClient.GetProxySettings().GetPassword();
	}
	public void SetProxyUser(string value)
		{
		try
		{
			httpClient.GetProxySettings().SetPassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the settings object's port; the setter below passes any int through without checking
	/// it here.
	/// </summary>
	public int GetProxyPort()
		{
		return httpClient.GetProxySettings().GetPort();
	}
	public void SetProxyPort(int value)
		{
		try
		{
			httpClient.GetProxySettings().SetPort(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetProxyPassword()
		{
		return httpClient.GetProxySettings().GetUser();
	}
	public void SetProxyPassword(string value)
		{
		try
		{
			httpClient.GetProxySettings().SetUser(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetRedirectPolicy()
		{
		return httpClient.GetFollowRedirects();
	}
	/// <summary>
	/// Only 0, 1 and 2 have names; any other redirect code throws and is rewrapped.
	/// </summary>
	public string GetRedirectPolicyName()
		{
		try
		{
			int value = GetRedirectPolicy();
			switch (value)
			{
				case 0:
					return "NEVER";
				case 1:
					return "ALWAYS";
				case 2:
					return "SAME_SCHEME";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetRedirectPolicy(int value)
		{
		try
		{
			httpClient.SetFollowRedirects(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// "same_scheme" matches only with its underscore, after upper-casing.
	/// </summary>
	public void SetRedirectPolicyName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "NEVER":
					this.SetRedirectPolicy(0);
					break;
				case "ALWAYS":
					this.SetRedirectPolicy(1);
					break;
				case "SAME_SCHEME":
					this.SetRedirectPolicy(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's From value, which SetBindAddress writes.
	/// </summary>
	public string GetBindAddress()
		{
		return httpClient.GetFrom();
	}
	public void SetBindAddress(string value)
		{
		try
		{
			httpClient.SetFrom(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's method override, which SetDefaultDirectory writes.
	/// </summary>
	public string GetDefaultDirectory()
		{
		return httpClient.GetMethodOverride();
	}
	public void SetDefaultDirectory(string value)
		{
		try
		{
			httpClient.SetMethodOverride(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's HTTP version string, which SetLocalDirectory writes.
	/// </summary>
	public string GetLocalDirectory()
		{
		return httpClient.GetHttpVersion();
	}
	public void SetLocalDirectory(string value)
		{
		try
		{
			httpClient.SetHttpVersion(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Read-only: returns the engine's IsIdle, and there is no setter.
	/// </summary>
	public bool IsRenameEnabled()
		{
		return httpClient.IsIdle();
	}
	/// <summary>
	/// Reads the engine's If-Modified-Since value, which SetRemoteDirectory writes.
	/// </summary>
	public string GetRemoteDirectory()
		{
		return httpClient.GetIfModifiedSince();
	}
	public void SetRemoteDirectory(string value)
		{
		try
		{
			httpClient.SetIfModifiedSince(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's file name, which the constructor clears to empty and SetSearchPattern
	/// writes.
	/// </summary>
	public string GetSearchPattern()
		{
		return httpClient.GetFileName();
	}
	public void SetSearchPattern(string value)
		{
		try
		{
			httpClient.SetFileName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's local host, which SetTargetPath writes.
	/// </summary>
	public string GetTargetPath()
		{
		return httpClient.GetLocalHost();
	}
	public void SetTargetPath(string value)
		{
		try
		{
			httpClient.SetLocalHost(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's other-headers text, which SetSourcePath writes.
	/// </summary>
	public string GetSourcePath()
		{
		return httpClient.GetOtherHeaders();
	}
	public void SetSourcePath(string value)
		{
		try
		{
			httpClient.SetOtherHeaders(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The item methods index into the engine's request-header list and cast each entry to
	/// TextAccumulator, using its prefix as the name and its content as the value. This class
	/// offers no way to add or remove entries, and an out-of-range index is not caught.
	/// </summary>
	public int GetItemCount()
		{
		return httpClient.GetRequestHeaders().Count;
	}
	public string GetItemName(int index)
		{
		return ((TextAccumulator)httpClient.GetRequestHeaders()[index]).GetPrefix();
	}
	public void SetItemName(int index, string value)
		{
		try
		{
			((TextAccumulator)httpClient.GetRequestHeaders()[index]).SetPrefix(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetItemValue(int index)
		{
		return ((TextAccumulator)httpClient.GetRequestHeaders()[index]).GetContent();
	}
	public void SetItemValue(int index, string value)
		{
		try
		{
			((TextAccumulator)httpClient.GetRequestHeaders()[index]).SetContent(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's password, which the constructor clears to empty and SetLogFile writes.
	/// </summary>
	public string GetLogFile()
		{
		return httpClient.GetPassword();
	}
	public void SetLogFile(string value)
		{
		try
		{
			httpClient.SetPassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the engine's post data as the engine gives it.
	/// </summary>
	public byte[] GetSessionBytes()
		{
		return httpClient.GetPostData();
	}
	/// <summary>
	/// Hands the array to the engine directly, with no Clone, unlike the certificate byte setters
	/// further down.
	/// </summary>
	public void SetSessionBytes(byte[] value)
		{
		try
		{
			httpClient.SetPostData(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The post data becomes whatever StringHelper.CopyRange returns for data, offset and length.
	/// Only a PgpException from that helper or from the engine is rewrapped.
	/// </summary>
	public void SetSessionBytesRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.SetPostData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Encodes using the engine's GetEncodingName, not this class's GetEncodingName (which returns
	/// the status line), so the bytes follow whatever encoding the engine holds when the call is
	/// made.
	/// </summary>
	public void SetSessionText(string value)
		{
		try
		{
			httpClient.SetPostData(TextEncoder.GetBytes(value, httpClient.GetEncodingName()));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetOutputFile()
		{
		return httpClient.GetPragma();
	}
	public void SetOutputFile(string value)
		{
		try
		{
			httpClient.SetPragma(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Passes null through the ProxySettings overload of SetProxySettings, leaving the
	/// FirewallSettings object set by the methods above untouched by this call.
	/// </summary>
	public void ClearKnownHosts()
		{
		try
		{
			httpClient.SetProxySettings((ProxySettings)null);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetDefaultKnownHosts()
		{
		try
		{
			httpClient.SetProxySettings(new ProxySettings());
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Builds a new ProxySettings from host and port and passes it to SetProxySettings; this class
	/// keeps no list of hosts.
	/// </summary>
	public void AddKnownHost(string host, int port)
		{
		try
		{
			httpClient.SetProxySettings(new ProxySettings(host, port));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Same as AddKnownHost, but also passes user name and password to the four-argument
	/// ProxySettings constructor.
	/// </summary>
	public void AddKnownHostDetailed(string host, int port, string userName, string password)
		{
		try
		{
			httpClient.SetProxySettings(new ProxySettings(host, port, userName, password));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// This group and the ones below it work on the object from GetProxySettings2, fetched again on
	/// each call. This getter returns that object's scheme index.
	/// </summary>
	public int GetFingerprintAlgorithm()
		{
		return httpClient.GetProxySettings2().GetSchemeIndex();
	}
	/// <summary>
	/// Uses the same words as the authentication names for 0 to 5 but has no case for 6. A value of
	/// 6, which the authentication mapping calls OAUTH, throws here.
	/// </summary>
	public string GetFingerprintAlgorithmName()
		{
		try
		{
			int value = GetFingerprintAlgorithm();
			switch (value)
			{
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetFingerprintAlgorithm(int value)
		{
		try
		{
			httpClient.GetProxySettings2().SetSchemeIndex(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Unlike SetAuthenticationMethodName, this does not accept "OAUTH"; it falls to the default
	/// branch and ends as a CryptoException.
	/// </summary>
	public void SetFingerprintAlgorithmName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "BASIC":
					this.SetFingerprintAlgorithm(0);
					break;
				case "DIGEST":
					this.SetFingerprintAlgorithm(1);
					break;
				case "PROPRIETARY":
					this.SetFingerprintAlgorithm(2);
					break;
				case "NONE":
					this.SetFingerprintAlgorithm(3);
					break;
				case "NTLM":
					this.SetFingerprintAlgorithm(4);
					break;
				case "NEGOTIATE":
					this.SetFingerprintAlgorithm(5);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reports the second settings object's auto-detect flag.
	/// </summary>
	public bool IsFingerprintChecked()
		{
		return httpClient.GetProxySettings2().IsAutoDetect();
	}
	public void SetFingerprintChecked(bool value)
		{
		try
		{
			httpClient.GetProxySettings2().SetAutoDetect(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the second settings object's password, which SetHostKeyFingerprint writes.
	/// </summary>
	public string GetHostKeyFingerprint()
		{
		return httpClient.GetProxySettings2().GetPassword();
	}
	public void SetHostKeyFingerprint(string value)
		{
		try
		{
			httpClient.GetProxySettings2().SetPassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the second settings object's port as an int, which SetMinimumKeySize writes.
	/// </summary>
	public int GetMinimumKeySize()
		{
		return httpClient.GetProxySettings2().GetPort();
	}
	public void SetMinimumKeySize(int value)
		{
		try
		{
			httpClient.GetProxySettings2().SetPort(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the second settings object's host, which SetCompressionAlgorithm writes.
	/// </summary>
	public string GetCompressionAlgorithm()
		{
		return httpClient.GetProxySettings2().GetHost();
	}
	public void SetCompressionAlgorithm(string value)
		{
		try
		{
			httpClient.GetProxySettings2().SetHost(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the second settings object's auth type code, as named by GetPreferredCipherName.
	/// </summary>
	public int GetPreferredCipher()
		{
		return httpClient.GetProxySettings2().GetAuthType();
	}
	/// <summary>
	/// Codes run 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL; any other code throws and is rewrapped.
	/// </summary>
	public string GetPreferredCipherName()
		{
		try
		{
			int value = GetPreferredCipher();
			switch (value)
			{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "ALWAYS";
				case 2:
					return "NEVER";
				case 3:
					return "TUNNEL";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetPreferredCipher(int value)
		{
		try
		{
			httpClient.GetProxySettings2().SetAuthType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// "tunnel" upper-cases to "TUNNEL" and sets 3; null and unknown words end as CryptoException.
	/// </summary>
	public void SetPreferredCipherName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "AUTOMATIC":
					SetPreferredCipher(0);
					break;
				case "ALWAYS":
					SetPreferredCipher(1);
					break;
				case "NEVER":
					SetPreferredCipher(2);
					break;
				case "TUNNEL":
					SetPreferredCipher(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the second settings object's user name, which SetMacAlgorithm writes.
	/// </summary>
	public string GetMacAlgorithm()
		{
		return httpClient.GetProxySettings2().GetUserName();
	}
	public void SetMacAlgorithm(string value)
		{
		try
		{
			httpClient.GetProxySettings2().SetUserName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's GetRecordFile. SetClientVersion writes the range spec, which the
	/// constructor clears to empty.
	/// </summary>
	public string GetClientVersion()
		{
		return httpClient.GetRecordFile();
	}
	public void SetClientVersion(string value)
		{
		try
		{
			httpClient.SetRangeSpec(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's Referer value, which SetSubsystem writes.
	/// </summary>
	public string GetSubsystem()
		{
		return httpClient.GetReferer();
	}
	public void SetSubsystem(string value)
		{
		try
		{
			httpClient.SetReferer(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Passing null to SetTrustedCertificate clears the current object. The Set variants below
	/// replace it with a new CertificateManager2.
	/// </summary>
	public void ClearPrivateKey()
		{
		try
		{
			httpClient.SetTrustedCertificate(null);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Installs a CertificateManager2 built with no arguments instead of clearing the slot to null.
	/// </summary>
	public void SetEmptyPrivateKey()
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2());
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Passes the string unchanged to the one-string CertificateManager2 constructor.
	/// </summary>
	public void SetPrivateKeyFile(string value)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Clones the array before building the CertificateManager2, so later changes the caller makes
	/// to value do not reach the stored bytes. Null is passed on as null.
	/// </summary>
	public void SetPrivateKeyBytes(byte[] value)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2((value != null ? (byte[])value.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Forwards all four arguments in order. Any exception from the CertificateManager2 constructor
	/// other than PgpException passes through unwrapped.
	/// </summary>
	public void SetPrivateKeyInfo(int storeType, string store, string password, string subject)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Like SetPrivateKeyInfo, with option added as a fifth constructor argument.
	/// </summary>
	public void SetPrivateKeyInfoFull(int storeType, string store, string password, string subject, string option)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, option));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Only the encoded array is cloned; the store path and password strings go through as they
	/// are.
	/// </summary>
	public void SetPrivateKeyBytesInfo(int storeType, string store, string password, byte[] encoded)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (encoded != null ? (byte[])encoded.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The store data is cloned, or stays null, before the four-argument constructor that takes
	/// bytes instead of a store string.
	/// </summary>
	public void SetPrivateKeyBytesFull(int storeType, byte[] storeData, string password, string subject)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, subject));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetPrivateKeyBytesSecret(int storeType, byte[] storeData, string password, string subject, string option)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, subject, option));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Clones both arrays independently, so either one may be null without affecting the other.
	/// </summary>
	public void SetPrivateKeyBytesPair(int storeType, byte[] storeData, string password, byte[] encoded)
		{
		try
		{
			httpClient.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, (encoded != null ? (byte[])encoded.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// These members read from and write to the object returned by GetTrustedCertificate.
	/// </summary>
	public string GetPublicKeyText()
		{
		// Returns the NotAfter text of the certificate object that the engine returns on this
		// call.
		return httpClient.GetTrustedCertificate().GetNotAfter();
	}
	public byte[] GetPublicKeyBytes()
		{
		return httpClient.GetTrustedCertificate().GetPublicBytes();
	}
	/// <summary>
	/// Clones the input, so the caller can reuse its array; null goes through as null.
	/// </summary>
	public void SetPublicKeyBytes(byte[] value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetKeyData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Key data becomes whatever StringHelper.CopyRange returns for the three arguments.
	/// </summary>
	public void SetPublicKeyBytesRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetPublicKeyString(string value)
		{
		try
		{
			// The string is converted with StringHelper.GetLatin1Bytes before it is stored as key
			// data.
			httpClient.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the NotBefore text.
	/// </summary>
	public string GetPublicKeyFingerprint()
		{
		return httpClient.GetTrustedCertificate().GetNotBefore();
	}
	public string GetPublicKeyComment()
		{
		return httpClient.GetTrustedCertificate().GetExtKeyUsage();
	}
	/// <summary>
	/// Writes the extended key usage text that GetPublicKeyComment reads.
	/// </summary>
	public void SetPublicKeyComment(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetExtKeyUsage(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the certificate's MD5 fingerprint text.
	/// </summary>
	public string GetPublicKeyFile()
		{
		return httpClient.GetTrustedCertificate().GetMd5Fingerprint();
	}
	public string GetPublicKeyAlgorithm()
		{
		return httpClient.GetTrustedCertificate().GetCommonName();
	}
	public string GetPublicKeyFormat()
		{
		return httpClient.GetTrustedCertificate().GetPrivateKeyExport();
	}
	/// <summary>
	/// Reports HasPrivateKey.
	/// </summary>
	public bool IsPublicKeyEncrypted()
		{
		return httpClient.GetTrustedCertificate().HasPrivateKey();
	}
	public string GetPublicKeyAlias()
		{
		return httpClient.GetTrustedCertificate().GetPrivateKeyInfo();
	}
	public string GetPublicKeyOwner()
		{
		return httpClient.GetTrustedCertificate().GetPrivateKeyExportXml();
	}
	public string GetPublicKeyPassword()
		{
		return httpClient.GetTrustedCertificate().GetKeyAlgorithmName();
	}
	/// <summary>
	/// Goes to SetStorePasswordIfOpen, a different call from SetPublicKeyTag's SetStorePassword.
	/// GetPublicKeyPassword returns the key algorithm name.
	/// </summary>
	public void SetPublicKeyPassword(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetStorePasswordIfOpen(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the certificate's version as an int.
	/// </summary>
	public int GetPublicKeyBits()
		{
		return httpClient.GetTrustedCertificate().GetVersion();
	}
	public string GetPublicKeyCurve()
		{
		return httpClient.GetTrustedCertificate().GetSerialNumber();
	}
	public string GetPublicKeyCheck()
		{
		return httpClient.GetTrustedCertificate().GetSignature();
	}
	public byte[] GetPublicKeyData()
		{
		return httpClient.GetTrustedCertificate().GetCertData();
	}
	/// <summary>
	/// Replaces the certificate data with a clone of value, or with null.
	/// </summary>
	public void SetPublicKeyData(byte[] value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetCertData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetPublicKeyDataRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The text becomes bytes through StringHelper.GetBytes before it is stored as certificate
	/// data.
	/// </summary>
	public void SetPublicKeyDataText(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the store password, which SetPublicKeyTag writes.
	/// </summary>
	public string GetPublicKeyTag()
		{
		return httpClient.GetTrustedCertificate().GetStorePassword();
	}
	public void SetPublicKeyTag(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetStorePassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetPublicKeyKind()
		{
		return httpClient.GetTrustedCertificate().GetStoreType();
	}
	/// <summary>
	/// Codes 0 to 22 each have a name, followed by a jump to 99 for AUTO. Codes 23 to 98 and
	/// negative codes throw; for example, 3 gives "PFXBLOB" and 99 gives "AUTO".
	/// </summary>
	public string GetPublicKeyKindName()
		{
		try
		{
			int value = GetPublicKeyKind();
			switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetPublicKeyKind(int value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetStoreType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The reverse of the table above: "jwkblob" upper-cases to "JWKBLOB" and sets 19, and "auto"
	/// sets 99.
	/// </summary>
	public void SetPublicKeyKindName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetPublicKeyKind(0);
					break;
				case "MACHINE":
					SetPublicKeyKind(1);
					break;
				case "PFXFILE":
					SetPublicKeyKind(2);
					break;
				case "PFXBLOB":
					SetPublicKeyKind(3);
					break;
				case "JKSFILE":
					SetPublicKeyKind(4);
					break;
				case "JKSBLOB":
					SetPublicKeyKind(5);
					break;
				case "PEMKEY_FILE":
					SetPublicKeyKind(6);
					break;
				case "PEMKEY_BLOB":
					SetPublicKeyKind(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPublicKeyKind(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPublicKeyKind(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPublicKeyKind(10);
					break;
				case "P7BFILE":
					SetPublicKeyKind(11);
					break;
				case "P7BBLOB":
					SetPublicKeyKind(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPublicKeyKind(13);
					break;
				case "PPKFILE":
					SetPublicKeyKind(14);
					break;
				case "PPKBLOB":
					SetPublicKeyKind(15);
					break;
				case "XMLFILE":
					SetPublicKeyKind(16);
					break;
				case "XMLBLOB":
					SetPublicKeyKind(17);
					break;
				case "JWKFILE":
					SetPublicKeyKind(18);
					break;
				case "JWKBLOB":
					SetPublicKeyKind(19);
					break;
				case "SECURITY_KEY":
					SetPublicKeyKind(20);
					break;
				case "BCFKSFILE":
					SetPublicKeyKind(21);
					break;
				case "BCFKSBLOB":
					SetPublicKeyKind(22);
					break;
				case "AUTO":
					SetPublicKeyKind(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads SubjectNameText; SetPublicKeyLabel writes through SetKeyAlias.
	/// </summary>
	public string GetPublicKeyLabel()
		{
		return httpClient.GetTrustedCertificate().GetSubjectNameText();
	}
	public void SetPublicKeyLabel(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetKeyAlias(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the subject alternative names text.
	/// </summary>
	public string GetPublicKeyTitle()
		{
		return httpClient.GetTrustedCertificate().GetSubjectAltNames();
	}
	public string GetPublicKeyNote()
		{
		return httpClient.GetTrustedCertificate().GetSubjectKeyHash();
	}
	public string GetPublicKeyDigest()
		{
		return httpClient.GetTrustedCertificate().GetSubjectText();
	}
	/// <summary>
	/// Returns the issuer hash text.
	/// </summary>
	public string GetPublicKeyHash()
		{
		return httpClient.GetTrustedCertificate().GetIssuerHash();
	}
	public string GetPublicKeyToken()
		{
		return httpClient.GetTrustedCertificate().GetKeyUsageName();
	}
	/// <summary>
	/// Writes the key usage name that GetPublicKeyToken reads.
	/// </summary>
	public void SetPublicKeyToken(string value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetKeyUsageName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the key usage flags as one int, which SetPublicKeyLength writes back whole.
	/// </summary>
	public int GetPublicKeyLength()
		{
		return httpClient.GetTrustedCertificate().GetKeyUsageFlags();
	}
	public void SetPublicKeyLength(int value)
		{
		try
		{
			httpClient.GetTrustedCertificate().SetKeyUsageFlags(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the signature algorithm text.
	/// </summary>
	public string GetPublicKeyNonce()
		{
		return httpClient.GetTrustedCertificate().GetSignatureAlgorithm();
	}
	/// <summary>
	/// The signing-key group repeats the trusted-certificate pattern against the engine's server
	/// certificate: these Set methods replace it through SetServerCertificate, and the getters read
	/// GetServerCertificate.
	/// </summary>
	public void ClearSigningKey()
		{
		try
		{
			httpClient.SetServerCertificate(null);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Installs a CertificateManager2 built with no arguments in the server slot.
	/// </summary>
	public void SetEmptySigningKey()
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2());
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyFile(string value)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Clones the blob, or passes null, before construction.
	/// </summary>
	public void SetSigningKeyBlob(byte[] value)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2((value != null ? (byte[])value.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Forwards store type, store, password and subject to the four-argument constructor.
	/// </summary>
	public void SetSigningKeyInfo(int storeType, string store, string password, string subject)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyInfoFull(int storeType, string store, string password, string subject, string option)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, option));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Only the encoded array is cloned.
	/// </summary>
	public void SetSigningKeyBytesInfo(int storeType, string store, string password, byte[] encoded)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, store, password, (encoded != null ? (byte[])encoded.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyBytesFull(int storeType, byte[] storeData, string password, string subject)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, subject));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyBytesSecret(int storeType, byte[] storeData, string password, string subject, string option)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, subject, option));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Clones both arrays independently before construction.
	/// </summary>
	public void SetSigningKeyBytesPair(int storeType, byte[] storeData, string password, byte[] encoded)
		{
		try
		{
			httpClient.SetServerCertificate(new CertificateManager2(storeType, (storeData != null ? (byte[])storeData.Clone() : null), password, (encoded != null ? (byte[])encoded.Clone() : null)));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the server certificate's NotAfter text.
	/// </summary>
	public string GetSigningKeyText()
		{
		return httpClient.GetServerCertificate().GetNotAfter();
	}
	public byte[] GetSigningKeyBytes()
		{
		return httpClient.GetServerCertificate().GetPublicBytes();
	}
	/// <summary>
	/// Stores a clone of value as key data, so later changes by the caller do not reach it.
	/// </summary>
	public void SetSigningKeyBytes(byte[] value)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyBytesRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Converts the text with StringHelper.GetBytes before storing it as key data.
	/// </summary>
	public void SetSigningKeyString(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetSigningKeyFingerprint()
		{
		return httpClient.GetServerCertificate().GetNotBefore();
	}
	public string GetSigningKeyComment()
		{
		return httpClient.GetServerCertificate().GetExtKeyUsage();
	}
	public void SetSigningKeyComment(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetExtKeyUsage(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the server certificate's MD5 fingerprint text.
	/// </summary>
	public string GetSigningKeyFile()
		{
		return httpClient.GetServerCertificate().GetMd5Fingerprint();
	}
	public string GetSigningKeyAlgorithm()
		{
		return httpClient.GetServerCertificate().GetCommonName();
	}
	public string GetSigningKeyFormat()
		{
		return httpClient.GetServerCertificate().GetPrivateKeyExport();
	}
	public bool IsSigningKeyEncrypted()
		{
		return httpClient.GetServerCertificate().HasPrivateKey();
	}
	public string GetSigningKeyAlias()
		{
		return httpClient.GetServerCertificate().GetPrivateKeyInfo();
	}
	public string GetSigningKeyOwner()
		{
		return httpClient.GetServerCertificate().GetPrivateKeyExportXml();
	}
	public string GetSigningKeyPassword()
		{
		return httpClient.GetServerCertificate().GetKeyAlgorithmName();
	}
	/// <summary>
	/// Uses SetStorePasswordIfOpen; SetSigningKeyTag below uses SetStorePassword.
	/// </summary>
	public void SetSigningKeyPassword(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetStorePasswordIfOpen(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the server certificate's version.
	/// </summary>
	public int GetSigningKeyBits()
		{
		return httpClient.GetServerCertificate().GetVersion();
	}
	public string GetSigningKeyCurve()
		{
		return httpClient.GetServerCertificate().GetSerialNumber();
	}
	public string GetSigningKeyCheck()
		{
		return httpClient.GetServerCertificate().GetSignature();
	}
	public byte[] GetSigningKeyData()
		{
		return httpClient.GetServerCertificate().GetCertData();
	}
	/// <summary>
	/// Stores a clone of value as certificate data.
	/// </summary>
	public void SetSigningKeyDataBytes(byte[] value)
		{
		try
		{
			httpClient.GetServerCertificate().SetCertData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyDataRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyDataText(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetSigningKeyTag()
		{
		return httpClient.GetServerCertificate().GetStorePassword();
	}
	public void SetSigningKeyTag(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetStorePassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetSigningKeyKind()
		{
		return httpClient.GetServerCertificate().GetStoreType();
	}
	/// <summary>
	/// Same code table as GetPublicKeyKindName: 0 to 22, then 99 for AUTO, with every other code
	/// rewrapped as CryptoException.
	/// </summary>
	public string GetSigningKeyKindName()
		{
		try
		{
			int value = GetSigningKeyKind();
			switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetSigningKeyKind(int value)
		{
		try
		{
			httpClient.GetServerCertificate().SetStoreType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Upper-cases value and maps it back to a code; "pemkey_file" sets 6.
	/// </summary>
	public void SetSigningKeyKindName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetSigningKeyKind(0);
					break;
				case "MACHINE":
					SetSigningKeyKind(1);
					break;
				case "PFXFILE":
					SetSigningKeyKind(2);
					break;
				case "PFXBLOB":
					SetSigningKeyKind(3);
					break;
				case "JKSFILE":
					SetSigningKeyKind(4);
					break;
				case "JKSBLOB":
					SetSigningKeyKind(5);
					break;
				case "PEMKEY_FILE":
					SetSigningKeyKind(6);
					break;
				case "PEMKEY_BLOB":
					SetSigningKeyKind(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetSigningKeyKind(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetSigningKeyKind(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetSigningKeyKind(10);
					break;
				case "P7BFILE":
					SetSigningKeyKind(11);
					break;
				case "P7BBLOB":
					SetSigningKeyKind(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetSigningKeyKind(13);
					break;
				case "PPKFILE":
					SetSigningKeyKind(14);
					break;
				case "PPKBLOB":
					SetSigningKeyKind(15);
					break;
				case "XMLFILE":
					SetSigningKeyKind(16);
					break;
				case "XMLBLOB":
					SetSigningKeyKind(17);
					break;
				case "JWKFILE":
					SetSigningKeyKind(18);
					break;
				case "JWKBLOB":
					SetSigningKeyKind(19);
					break;
				case "SECURITY_KEY":
					SetSigningKeyKind(20);
					break;
				case "BCFKSFILE":
					SetSigningKeyKind(21);
					break;
				case "BCFKSBLOB":
					SetSigningKeyKind(22);
					break;
				case "AUTO":
					SetSigningKeyKind(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads SubjectNameText; the setter below writes SetKeyAlias.
	/// </summary>
	public string GetSigningKeyLabel()
		{
		return httpClient.GetServerCertificate().GetSubjectNameText();
	}
	public void SetSigningKeyLabel(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyAlias(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetSigningKeyTitle()
		{
		return httpClient.GetServerCertificate().GetSubjectAltNames();
	}
	public string GetSigningKeyNote()
		{
		return httpClient.GetServerCertificate().GetSubjectKeyHash();
	}
	public string GetSigningKeyDigest()
		{
		return httpClient.GetServerCertificate().GetSubjectText();
	}
	public string GetSigningKeyHash()
		{
		return httpClient.GetServerCertificate().GetIssuerHash();
	}
	/// <summary>
	/// Reads the key usage name, which SetSigningKeyToken writes.
	/// </summary>
	public string GetSigningKeyToken()
		{
		return httpClient.GetServerCertificate().GetKeyUsageName();
	}
	public void SetSigningKeyToken(string value)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyUsageName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the key usage flags as an int.
	/// </summary>
	public int GetSigningKeyLength()
		{
		return httpClient.GetServerCertificate().GetKeyUsageFlags();
	}
	public void SetSigningKeyLength(int value)
		{
		try
		{
			httpClient.GetServerCertificate().SetKeyUsageFlags(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the server certificate's signature algorithm text.
	/// </summary>
	public string GetSigningKeyNonce()
		{
		return httpClient.GetServerCertificate().GetSignatureAlgorithm();
	}
	/// <summary>
	/// These members read from and write to the object returned by GetPeerCertificate, with the
	/// same patterns as the GetTrustedCertificate group.
	/// </summary>
	public string GetEncryptionKeyText()
		{
		// No method in this class replaces the remote certificate object; this group only reads it
		// or changes fields on it.
		return httpClient.GetRemoteCertificate().GetNotAfter();
	}
	public byte[] GetEncryptionKeyBytes()
		{
		return httpClient.GetRemoteCertificate().GetPublicBytes();
	}
	/// <summary>
	/// Stores a clone of value as key data on the remote certificate.
	/// </summary>
	public void SetEncryptionKeyBytes(byte[] value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetEncryptionKeyBytesRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Converts the text with StringHelper.GetBytes, as the other groups do.
	/// </summary>
	public void SetEncryptionKeyString(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyFingerprint()
		{
		return httpClient.GetRemoteCertificate().GetNotBefore();
	}
	public string GetEncryptionKeyComment()
		{
		return httpClient.GetRemoteCertificate().GetExtKeyUsage();
	}
	public void SetEncryptionKeyComment(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetExtKeyUsage(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyFile()
		{
		return httpClient.GetRemoteCertificate().GetMd5Fingerprint();
	}
	public string GetEncryptionKeyAlgorithm()
		{
		return httpClient.GetRemoteCertificate().GetCommonName();
	}
	public string GetEncryptionKeyFormat()
		{
		return httpClient.GetRemoteCertificate().GetPrivateKeyExport();
	}
	/// <summary>
	/// Reports whether the remote certificate object has a private key.
	/// </summary>
	public bool IsEncryptionKeyEncrypted()
		{
		return httpClient.GetRemoteCertificate().HasPrivateKey();
	}
	public string GetEncryptionKeyAlias()
		{
		return httpClient.GetRemoteCertificate().GetPrivateKeyInfo();
	}
	public string GetEncryptionKeyOwner()
		{
		return httpClient.GetRemoteCertificate().GetPrivateKeyExportXml();
	}
	public string GetEncryptionKeyPassword()
		{
		return httpClient.GetRemoteCertificate().GetKeyAlgorithmName();
	}
	/// <summary>
	/// Uses SetStorePasswordIfOpen; SetEncryptionKeyTag uses SetStorePassword.
	/// </summary>
	public void SetEncryptionKeyPassword(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetStorePasswordIfOpen(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetEncryptionKeyBits()
		{
		return httpClient.GetRemoteCertificate().GetVersion();
	}
	public string GetEncryptionKeyCurve()
		{
		return httpClient.GetRemoteCertificate().GetSerialNumber();
	}
	public string GetEncryptionKeyCheck()
		{
		return httpClient.GetRemoteCertificate().GetSignature();
	}
	public byte[] GetEncryptionKeyData()
		{
		return httpClient.GetRemoteCertificate().GetCertData();
	}
	/// <summary>
	/// Stores a clone of value as the remote certificate's data.
	/// </summary>
	public void SetEncryptionKeyDataBytes(byte[] value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetCertData((value != null ? (byte[])value.Clone() : null));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetEncryptionKeyDataRange(byte[] data, int offset, int length)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetEncryptionKeyDataText(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyTag()
		{
		return httpClient.GetRemoteCertificate().GetStorePassword();
	}
	public void SetEncryptionKeyTag(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetStorePassword(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetEncryptionKeyKind()
		{
		return httpClient.GetRemoteCertificate().GetStoreType();
	}
	/// <summary>
	/// Same code table as the other two kind mappings; 22 gives "BCFKSBLOB".
	/// </summary>
	public string GetEncryptionKeyKindName()
		{
		try
		{
			int value = GetEncryptionKeyKind();
			switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public void SetEncryptionKeyKind(int value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetStoreType(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// "bcfksfile" upper-cases to "BCFKSFILE" and sets 21.
	/// </summary>
	public void SetEncryptionKeyKindName(string value)
		{
		try
		{
			if (value == null)
			{
				throw new PgpException("The Enum string value can't be null.");
			}
			switch (value.ToUpper())
			{
				case "USER":
					SetEncryptionKeyKind(0);
					break;
				case "MACHINE":
					SetEncryptionKeyKind(1);
					break;
				case "PFXFILE":
					SetEncryptionKeyKind(2);
					break;
				case "PFXBLOB":
					SetEncryptionKeyKind(3);
					break;
				case "JKSFILE":
					SetEncryptionKeyKind(4);
					break;
				case "JKSBLOB":
					SetEncryptionKeyKind(5);
					break;
				case "PEMKEY_FILE":
					SetEncryptionKeyKind(6);
					break;
				case "PEMKEY_BLOB":
					SetEncryptionKeyKind(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetEncryptionKeyKind(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetEncryptionKeyKind(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetEncryptionKeyKind(10);
					break;
				case "P7BFILE":
					SetEncryptionKeyKind(11);
					break;
				case "P7BBLOB":
					SetEncryptionKeyKind(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetEncryptionKeyKind(13);
					break;
				case "PPKFILE":
					SetEncryptionKeyKind(14);
					break;
				case "PPKBLOB":
					SetEncryptionKeyKind(15);
					break;
				case "XMLFILE":
					SetEncryptionKeyKind(16);
					break;
				case "XMLBLOB":
					SetEncryptionKeyKind(17);
					break;
				case "JWKFILE":
					SetEncryptionKeyKind(18);
					break;
				case "JWKBLOB":
					SetEncryptionKeyKind(19);
					break;
				case "SECURITY_KEY":
					SetEncryptionKeyKind(20);
					break;
				case "BCFKSFILE":
					SetEncryptionKeyKind(21);
					break;
				case "BCFKSBLOB":
					SetEncryptionKeyKind(22);
					break;
				case "AUTO":
					SetEncryptionKeyKind(99);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
			}
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyLabel()
		{
		return httpClient.GetRemoteCertificate().GetSubjectNameText();
	}
	/// <summary>
	/// Writes the key alias, while GetEncryptionKeyLabel reads SubjectNameText.
	/// </summary>
	public void SetEncryptionKeyLabel(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyAlias(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyTitle()
		{
		return httpClient.GetRemoteCertificate().GetSubjectAltNames();
	}
	public string GetEncryptionKeyNote()
		{
		return httpClient.GetRemoteCertificate().GetSubjectKeyHash();
	}
	public string GetEncryptionKeyDigest()
		{
		return httpClient.GetRemoteCertificate().GetSubjectText();
	}
	public string GetEncryptionKeyHash()
		{
		return httpClient.GetRemoteCertificate().GetIssuerHash();
	}
	public string GetEncryptionKeyToken()
		{
		return httpClient.GetRemoteCertificate().GetKeyUsageName();
	}
	public void SetEncryptionKeyToken(string value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyUsageName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public int GetEncryptionKeyLength()
		{
		return httpClient.GetRemoteCertificate().GetKeyUsageFlags();
	}
	/// <summary>
	/// Writes the remote certificate's key usage flags as an int.
	/// </summary>
	public void SetEncryptionKeyLength(int value)
		{
		try
		{
			httpClient.GetRemoteCertificate().SetKeyUsageFlags(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	public string GetEncryptionKeyNonce()
		{
		return httpClient.GetRemoteCertificate().GetSignatureAlgorithm();
	}
	/// <summary>
	/// Returns the engine's status line, which has no link to the encoding that SetSessionText
	/// uses.
	/// </summary>
	public string GetEncodingName()
		{
		return httpClient.GetStatusLine();
	}
	/// <summary>
	/// Returns the engine's timeout in seconds, which the constructor sets to 60.
	/// </summary>
	public int GetTimeout()
		{
		return httpClient.GetTimeoutSeconds();
	}
	public void SetTimeout(int value)
		{
		try
		{
			httpClient.SetTimeoutSeconds(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the int from the engine's IsReady.
	/// </summary>
	public int GetRetryCount()
		{
		return httpClient.IsReady();
	}
	/// <summary>
	/// Returns the engine's response bytes as the engine gives them, with no copy made here.
	/// </summary>
	public byte[] GetReceivedBytes()
		{
		return httpClient.GetResponseBytes();
	}
	/// <summary>
	/// Returns the transfer limit as a long, which the constructor sets to 0.
	/// </summary>
	public long GetMaxSize()
		{
		return httpClient.GetTransferLimit();
	}
	public void SetMaxSize(long value)
		{
		try
		{
			httpClient.SetTransferLimit(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Returns the engine's response headers text.
	/// </summary>
	public string GetCertificateSubject()
		{
		return httpClient.GetResponseHeaders();
	}
	/// <summary>
	/// Reads GetRequestUrl; SetWorkingDirectory writes SetUrl, which the constructor clears to
	/// empty.
	/// </summary>
	public string GetWorkingDirectory()
		{
		return httpClient.GetRequestUrl();
	}
	public void SetWorkingDirectory(string value)
		{
		try
		{
			httpClient.SetUrl(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's path, which SetUserAgent writes.
	/// </summary>
	public string GetUserAgent()
		{
		return httpClient.GetPath();
	}
	public void SetUserAgent(string value)
		{
		try
		{
			httpClient.SetPath(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's port, which SetMaxLineLength writes.
	/// </summary>
	public int GetMaxLineLength()
		{
		return httpClient.GetPort();
	}
	public void SetMaxLineLength(int value)
		{
		try
		{
			httpClient.SetPort(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's scheme, which SetSessionId writes.
	/// </summary>
	public string GetSessionId()
		{
		return httpClient.GetScheme();
	}
	public void SetSessionId(string value)
		{
		try
		{
			httpClient.SetScheme(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's host, which SetClientId writes.
	/// </summary>
	public string GetClientId()
		{
		return httpClient.GetHost();
	}
	public void SetClientId(string value)
		{
		try
		{
			httpClient.SetHost(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Reads the engine's user name, which the constructor clears to empty and SetMimeType writes.
	/// </summary>
	public string GetMimeType()
		{
		return httpClient.GetUserName();
	}
	public void SetMimeType(string value)
		{
		try
		{
			httpClient.SetUserName(value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Passes name and value to the engine's AddCookie.
	/// </summary>
	public void AddDefinition(string name, string value)
		{
		try
		{
			httpClient.AddCookie(name, value);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// The only value-returning member that is wrapped; it returns what the engine's ApplyConfig
	/// gives for name.
	/// </summary>
	public string ResolveDefinition(string name)
		{
		try
		{
			return httpClient.ApplyConfig(name);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Each request action takes a URL and calls one engine method: Delete here, then Get, Head,
	/// Post and Put below. They run with whatever settings, headers, post data and certificates are
	/// on the engine at the time of the call.
	/// </summary>
	public void SetLinkTarget(string url)
		{
		try
		{
			httpClient.Delete(url);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Calls the engine's PauseBriefly.
	/// </summary>
	public void AbortOperation()
		{
		try
		{
			httpClient.PauseBriefly();
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Issues the engine's Get for url.
	/// </summary>
	public void SetTemplate(string url)
		{
		try
		{
			httpClient.Get(url);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Issues the engine's Head for url.
	/// </summary>
	public void SetMarker(string url)
		{
		try
		{
			httpClient.Head(url);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Calls the engine's Interrupt.
	/// </summary>
	public void FlushBuffer()
		{
		try
		{
			httpClient.Interrupt();
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Issues the engine's Post for url, using the post data set through the session setters.
	/// </summary>
	public void SetSeparator(string url)
		{
		try
		{
			httpClient.Post(url);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Issues the engine's Put for url.
	/// </summary>
	public void SetFooter(string url)
		{
		try
		{
			httpClient.Put(url);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Calls the engine's Reset.
	/// </summary>
	public void CloseSession()
		{
		try
		{
			httpClient.Reset();
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Calls the engine's CleanSession.
	/// </summary>
	public void Connect()
		{
		try
		{
			httpClient.CleanSession();
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Casts to ByteStream2 before passing the stream on. Null casts without error, but any other
	/// Stream type throws InvalidCastException, which is not rewrapped.
	/// </summary>
	public void SetInputStream(Stream stream)
		{
		try
		{
			httpClient.SetUploadAttachment((ByteStream2)stream);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Same cast as SetInputStream, but the stream goes to SetUploadSource.
	/// </summary>
	public void SetOutputStream(Stream stream)
		{
		try
		{
			httpClient.SetUploadSource((ByteStream2)stream);
		}
		catch (PgpException ex)
		{
			throw new CryptoException(ex);
		}
	}
	/// <summary>
	/// Each forwarder passes its arguments unchanged to one eventSink method and does nothing when
	/// no sink is set. Because they are virtual, a subclass can override any one of them.
	/// </summary>
	public virtual void OnProgress(int code, string text)
		{
		if (eventSink != null)
		{
			eventSink.OnFieldInt(code, text);
		}
	}
	/// <summary>
	/// Forwards to OnNamedValue.
	/// </summary>
	public virtual void OnMessage(string name, int code, string text)
		{
		if (eventSink != null)
		{
			eventSink.OnNamedValue(name, code, text);
		}
	}
	/// <summary>
	/// Forwards to OnLabel.
	/// </summary>
	public virtual void OnWarning(int code, string text)
		{
		if (eventSink != null)
		{
			eventSink.OnLabel(code, text);
		}
	}
	/// <summary>
	/// Forwards to OnCount.
	/// </summary>
	public virtual void ForwardCount(int count)
		{
		if (eventSink != null)
		{
			eventSink.OnCount(count);
		}
	}
	/// <summary>
	/// Forwards to OnKey.
	/// </summary>
	public virtual void WriteTokenCode(int code, string text)
		{
		if (eventSink != null)
		{
			eventSink.OnKey(code, text);
		}
	}
	/// <summary>
	/// Forwards to OnPair, with first and second in the same order.
	/// </summary>
	public virtual void OnNameResolved(string first, string second)
		{
		if (eventSink != null)
		{
			eventSink.OnPair(first, second);
		}
	}
	/// <summary>
	/// Forwards to OnTriple.
	/// </summary>
	public virtual void OnFileTransferred(int code, string first, string second)
		{
		if (eventSink != null)
		{
			eventSink.OnTriple(code, first, second);
		}
	}
	/// <summary>
	/// The sink receives the same flags array, not a copy, so changes it makes are visible to the
	/// caller.
	/// </summary>
	public virtual void OnPermissionsChanged(string name, bool[] flags)
		{
		if (eventSink != null)
		{
			eventSink.OnFlags(name, flags);
		}
	}
	/// <summary>
	/// Forwards all six values to OnFullEntry in order.
	/// </summary>
	public virtual void OnHandshakeCompleted(string first, string second, string third, string fourth, string fifth, bool flag)
		{
		if (eventSink != null)
		{
			eventSink.OnFullEntry(first, second, third, fourth, fifth, flag);
		}
	}
	/// <summary>
	/// The sink receives the caller's data and flags arrays themselves, not copies.
	/// </summary>
	public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
		if (eventSink != null)
		{
			eventSink.OnBinaryEntry(data, first, second, third, flags);
		}
	}
	/// <summary>
	/// Forwards to OnMarker.
	/// </summary>
	public virtual void ForwardMessage(string message)
		{
		if (eventSink != null)
		{
			eventSink.OnMarker(message);
		}
	}
	/// <summary>
	/// Forwards to OnIndex.
	/// </summary>
	public virtual void ForwardLimit(int limit)
		{
		if (eventSink != null)
		{
			eventSink.OnIndex(limit);
		}
	}
	/// <summary>
	/// Forwards to OnSpan.
	/// </summary>
	public virtual void OnDirectoryListed(string name, int code, string text)
		{
		if (eventSink != null)
		{
			eventSink.OnSpan(name, code, text);
		}
	}
	/// <summary>
	/// Passes the code, the 64-bit position, the length and the same data array to OnSequence.
	/// </summary>
	public virtual void ForwardChunk(int code, long position, int length, byte[] data)
		{
		if (eventSink != null)
		{
			eventSink.OnSequence(code, position, length, data);
		}
	}
}
}
