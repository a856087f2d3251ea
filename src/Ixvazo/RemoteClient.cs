/*
 * Wraps a single DavClient behind a flat set of get, set and action methods, and forwards the
 * client's callbacks to a listener that can be replaced. The constructor builds the DavClient with
 * this object as its event target, then pushes a fixed list of starting values into it. After
 * that, each method other than SetListener and the event forwarders goes through the client field,
 * so none of them work once Dispose has set it to null. Value setters and action methods rethrow a
 * PgpException wrapped in CryptoException. Getters and the collection add, remove and clear
 * methods let the client's exceptions through unchanged. Integer options have name forms that
 * translate between codes and upper-case strings, and the certificate methods work on the objects
 * the client returns from GetTrustedCertificate, GetServerCertificate and GetRemoteCertificate.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// The class implements IEventDispatcher, IBaseWriter2 and IDisposable. The virtual Notify and
	/// Forward methods at the end are the callback side: each is a null-checked pass-through to the
	/// listener, and everything above them is the configuration and request side that talks to the
	/// client.
	/// </summary>
	internal class RemoteClient
		: IEventDispatcher, IBaseWriter2, System.IDisposable
	{
		/// <summary>
		/// These are authentication scheme codes. They match the numbers that GetAuthSchemeName and
		/// SetAuthSchemeName translate; for example AuthNtlm is 4 and maps to "NTLM", and AuthOAuth
		/// is 6, the highest code those two methods accept.
		/// </summary>
		public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOAuth = 6;
        /// <summary>
        /// These are proxy kind codes for SetProxyType. The name methods also accept code 10 as
        /// "SOCKS4A", which has no constant here, so the valid codes are 0 to 3 plus 10 rather than
        /// one contiguous range.
        /// </summary>
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;
        /// <summary>
        /// These are redirect policy codes for SetRedirectMode. The constructor starts the client
        /// at 0, which GetRedirectModeName reports as "NEVER"; 2 corresponds to "SAME_SCHEME".
        /// </summary>
        public const int RedirectNever = 0;
        public const int RedirectAlways = 1;
        public const int RedirectSameScheme = 2;
        /// <summary>
        /// This client holds all of the wrapper's state. It is set once in the constructor and
        /// becomes null in Dispose. After that, every method that dereferences it fails with a
        /// NullReferenceException, and the PgpException handlers do not wrap that exception.
        /// </summary>
        private DavClient client;
		/// <summary>
		/// This is the receiver of forwarded events. It may be null; the event methods then drop
		/// their arguments without error.
		/// </summary>
		private IMarkerWriter listener;
		#region 独自单元初始化程序
		/// <summary>
		/// Creates a wrapper with no listener. A null owner is passed down, so the client receives
		/// this object as its owner too.
		/// </summary>
		public RemoteClient() : this((IMarkerWriter)null)
		{
		}
		/// <summary>
		/// Same as the three-argument form with a null owner, so the constructor substitutes this
		/// object as the owner.
		/// </summary>
		public RemoteClient(IMarkerWriter handler) : this(handler, null)
		{
		}
		/// <summary>
		/// The listener is assigned before the client is created. Any callback the DavClient raises
		/// during its own construction or during the setup calls below therefore already reaches
		/// the handler.
		/// </summary>
		public RemoteClient(IMarkerWriter handler, object owner)
		{
			listener = handler;
			try
			{
				// The first argument makes this object the client's callback target. The second
				// falls back to this object when no owner is given; for example, new
				// RemoteClient(h) passes this in both places.
				client = new DavClient(this, owner == null ? this : owner);
				// The starting values are mostly empty strings and zero codes. If any of these
				// calls throws a PgpException, the remaining calls are skipped, the catch below
				// discards the exception, and the caller still gets an instance with only the
				// earlier values applied.
				client.SetAccept("");
				client.SetAuthorizationHeader("");
				client.SetAuthScheme(0);
				client.SetDepth(0);
				client.SetFollowRedirects(0);
				client.SetFileName("");
				client.SetLockOwner("");
				client.SetLockScope("");
				client.SetLockTimeout(0);
				client.SetLockToken("");
				// ParseIntLenient receives the literal "write" here. SetAccept later calls the
				// same client method with the caller's value, so this is that setting's starting
				// value.
				client.ParseIntLenient("write");
				client.SetPassword("");
				// This timeout starts at 60. GetStatusCode reads it through GetTimeoutSeconds, so
				// a fresh instance returns 60 until SetRetryCount writes a different number.
				client.SetTimeoutSeconds(60);
				// The transfer limit starts at 0L. GetContentLength and SetContentLength read and
				// write it as a long.
				client.SetTransferLimit(0L);
				client.SetUserName("");
			}
			catch (PgpException)
			{
			}
		}
		#endregion
		#region 由IDisposable接口实现
		/// <summary>
		/// Disposes the client and clears the field. The null check makes a second Dispose do
		/// nothing. The listener is left as it is, so SetListener can still be called afterwards.
		/// </summary>
		public void Dispose()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}
		/// <summary>
		/// Swaps the event receiver at any time, including while the client is running. Passing
		/// null stops forwarding without touching the client.
		/// </summary>
		public void SetListener(IMarkerWriter handler)
		{
			listener = handler;
		}
		#endregion
		#region 标准方法
		/// <summary>
		/// Reads the client's GetAccept value. SetTargetUrl writes it through SetAccept; the
		/// constructor initialises it to an empty string.
		/// </summary>
		public string GetTargetUrl()
		{
			return client.GetAccept();
		}
		/// <summary>
		/// This is the setter pattern used throughout: the value goes straight to the client, and
		/// only a PgpException is caught and rethrown inside a CryptoException. Any other exception
		/// type reaches the caller unchanged.
		/// </summary>
		public void SetTargetUrl(string value)
		{
			try
			{
				client.SetAccept(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetAuthorization string. SetUserAgent below stores through
		/// SetAuthorizationHeader, which the constructor sets to "" at start.
		/// </summary>
		public string GetUserAgent()
		{
			return client.GetAuthorization();
		}
		public void SetUserAgent(string value)
		{
			try
			{
				client.SetAuthorizationHeader(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the raw integer code with no range check. Only GetAuthSchemeName rejects a code
		/// it has no name for.
		/// </summary>
		public int GetAuthScheme()
		{
			return client.GetAuthScheme();
		}
		/// <summary>
		/// Translates the current code to a name; for example, 5 gives "NEGOTIATE". For an unknown
		/// code the default branch throws a PgpException, and the surrounding catch rethrows it
		/// wrapped in CryptoException.
		/// </summary>
		public string GetAuthSchemeName()
		{
			try
			{
				int value = GetAuthScheme();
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
						// The message embeds the number; for example, a code of 9 produces "The
						// Enum value '9' is invalid.".
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Any range checking is left to the client. Whatever the client throws as a PgpException
		/// arrives at the caller as a CryptoException.
		/// </summary>
		public void SetAuthScheme(int value)
		{
			try
			{
				client.SetAuthScheme(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Matches the name without regard to letter case by upper-casing it first, so "ntlm" and
		/// "Ntlm" both select 4. The code is then stored through SetAuthScheme.
		/// </summary>
		public void SetAuthSchemeName(string value)
		{
			try
			{
				// A null name is reported as a PgpException, not as a NullReferenceException from
				// ToUpper. Both the null case and the unknown-name case therefore leave through
				// the same CryptoException path.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
                switch (value.ToUpper())
                {
                    case "BASIC":
                        SetAuthScheme(0);
                        break;
                    case "DIGEST":
                        SetAuthScheme(1);
                        break;
                    case "PROPRIETARY":
                        SetAuthScheme(2);
                        break;
                    case "NONE":
                        SetAuthScheme(3);
                        break;
                    case "NTLM":
                        SetAuthScheme(4);
                        break;
                    case "NEGOTIATE":
                        SetAuthScheme(5);
                        break;
                    case "OAUTH":
                        SetAuthScheme(6);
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
		/// Returns the client's IsConnected state.
		/// </summary>
		public bool GetKeepAlive()
		{
			return client.IsConnected();
		}
		/// <summary>
		/// Passes the flag to the client's ConnectInternal. A PgpException raised there comes back
		/// as a CryptoException.
		/// </summary>
		public void SetKeepAlive(bool value)
		{
			try
			{
				client.ConnectInternal(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The cookie methods act directly on the collection returned by client.GetCookies() on
		/// each call. The list operations are not wrapped, so an out-of-range index is reported by
		/// the collection itself.
		/// </summary>
		public void RemoveCookieAt(int index)
		{
			client.GetCookies().RemoveAt(index);
		}
		/// <summary>
		/// Empties the client's cookie collection in place; GetCookieCount returns 0 afterwards.
		/// </summary>
		public void ClearCookies()
		{
			client.GetCookies().Clear();
		}
		/// <summary>
		/// Appends a Cookie built with no arguments. The new entry sits at index GetCookieCount() -
		/// 1, where the SetCookieName and SetCookiePath methods can fill it in.
		/// </summary>
		public void AddCookie()
		{
			client.GetCookies().Add(new Cookie());
		}
		/// <summary>
		/// Appends a Cookie built from the name and value. Duplicates are not checked here, so
		/// adding the same pair twice gives two entries.
		/// </summary>
		public void AddCookieWithValue(string name, string value)
		{
			client.GetCookies().Add(new Cookie(name, value));
		}
		/// <summary>
		/// Counts the entries in the client's cookie collection. Valid indexes for the accessors
		/// below run from 0 to this count minus one.
		/// </summary>
		public int GetCookieCount()
		{
			return client.GetCookies().Count;
		}
		/// <summary>
		/// Each cookie accessor indexes the collection and casts the element to Cookie; an element
		/// of another type throws InvalidCastException. This one returns the cookie's Domain()
		/// result.
		/// </summary>
		public string GetCookieName(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Domain();
		}
		/// <summary>
		/// Returns the indexed cookie's Expires() result.
		/// </summary>
		public string GetCookieValue(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Expires();
		}
		/// <summary>
		/// Returns the indexed cookie's Name() result.
		/// </summary>
		public string GetCookieDomain(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Name();
		}
		/// <summary>
		/// Writes through Cookie.SetName. Only a PgpException from that call is wrapped; index and
		/// cast failures pass through unchanged.
		/// </summary>
		public void SetCookieName(int index, string value)
		{
			try
			{
				((Cookie)client.GetCookies()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the indexed cookie's Path() result.
		/// </summary>
		public string GetCookiePath(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Path();
		}
		/// <summary>
		/// Returns the indexed cookie's Secure() flag.
		/// </summary>
		public bool IsCookieSecure(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Secure();
		}
		/// <summary>
		/// Returns the indexed cookie's Value() result.
		/// </summary>
		public string GetCookieExpiration(int index)
		{
			return ((Cookie)client.GetCookies()[index]).Value();
		}
		/// <summary>
		/// Writes through Cookie.SetValue, which stores the value that GetCookieExpiration reads
		/// through Value().
		/// </summary>
		public void SetCookiePath(int index, string value)
		{
			try
			{
				((Cookie)client.GetCookies()[index]).SetValue(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's Address() code. GetDepthName knows codes 0 through 3.
		/// </summary>
		public int GetDepth()
		{
			return client.Address();
		}
		/// <summary>
		/// Maps codes 0 to 3 to UNSPECIFIED, RESOURCE_ONLY, IMMEDIATE_CHILDREN and INFINITY; for
		/// example, a stored 2 yields "IMMEDIATE_CHILDREN". Any other code throws.
		/// </summary>
		public string GetDepthName()
		{
			try
			{
				int value = GetDepth();
				switch (value)
				{
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "RESOURCE_ONLY";
                    case 2:
                        return "IMMEDIATE_CHILDREN";
                    case 3:
                        return "INFINITY";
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
		/// Stores the code through client.SetDepth, which the constructor initialises to 0
		/// ("UNSPECIFIED").
		/// </summary>
		public void SetDepth(int value)
		{
			try
			{
				client.SetDepth(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Accepts the four depth names in any letter case; for example, "infinity" is upper-cased
		/// and becomes 3.
		/// </summary>
		public void SetDepthName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
                switch (value.ToUpper())
                {
                    case "UNSPECIFIED":
                        SetDepth(0);
                        break;
                    case "RESOURCE_ONLY":
                        SetDepth(1);
                        break;
                    case "IMMEDIATE_CHILDREN":
                        SetDepth(2);
                        break;
                    case "INFINITY":
                        SetDepth(3);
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
		/// Passes a null FirewallSettings to the client. The cast selects the FirewallSettings
		/// overload of SetProxySettings, because ClearCredentials calls the same method name with a
		/// ProxySettings argument.
		/// </summary>
		public void ClearBody()
		{
			try
			{
				client.SetProxySettings((FirewallSettings)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a fresh FirewallSettings object. The proxy accessors below read and write
		/// whatever object the client then returns from GetProxySettings.
		/// </summary>
		public void SetEmptyBody()
		{
			try
			{
				client.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads IsAutoDetect on the client's current proxy settings object, fetched again on each
		/// call.
		/// </summary>
		public bool GetUseProxy()
		{
			return client.GetProxySettings().IsAutoDetect();
		}
		/// <summary>
		/// Writes the auto-detect flag on the current proxy settings object. A PgpException from
		/// the settings object is wrapped like the others.
		/// </summary>
		public void SetUseProxy(bool value)
		{
			try
			{
				client.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the raw GetFirewallType code of the proxy settings object.
		/// </summary>
		public int GetProxyType()
		{
			return client.GetProxySettings().GetFirewallType();
		}
		/// <summary>
		/// Besides 0 to 3, this recognises 10 as "SOCKS4A". A stored 4, for example, is not
		/// contiguous with the named set and throws.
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
		/// <summary>
		/// Writes the code through SetFirewallType on the current proxy settings object, without
		/// checking it against the named set.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				client.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Translates a name to a code: "socks4a" maps to 10 and the other four names map to 0
		/// through 3. Any other string, and null, throws.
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
		/// <summary>
		/// Host field of the current proxy settings object.
		/// </summary>
		public string GetProxyServer()
		{
			return client.GetProxySettings().GetHost();
		}
		/// <summary>
		/// Writes the host through SetHost on the object returned by GetProxySettings.
		/// </summary>
		public void SetProxyServer(string value)
		{
			try
			{
				client.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetPassword from the proxy settings. SetProxyUser writes the same member with
		/// SetPassword, so the two form a round-trip pair.
		/// </summary>
		public string GetProxyUser()
		{
			return client.GetProxySettings().GetPassword();
		}
		/// <summary>
		/// Stores through the proxy settings' SetPassword, the same member GetProxyUser reads.
		/// </summary>
		public void SetProxyUser(string value)
		{
			try
			{
				client.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The port as stored in the proxy settings. SetProxyPortNumber below does no range check
		/// of its own.
		/// </summary>
		public int GetProxyPortNumber()
		{
			return client.GetProxySettings().GetPort();
		}
		public void SetProxyPortNumber(int value)
		{
			try
			{
				client.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetUser from the proxy settings. SetProxyPassword writes that member through
		/// SetUser.
		/// </summary>
		public string GetProxyPassword()
		{
			return client.GetProxySettings().GetUser();
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				client.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns client.GetFollowRedirects. The constructor sets it to 0, which
		/// GetRedirectModeName reports as "NEVER".
		/// </summary>
		public int GetRedirectMode()
		{
			return client.GetFollowRedirects();
		}
		/// <summary>
		/// Translates 0, 1 and 2 to NEVER, ALWAYS and SAME_SCHEME. A code such as 3 throws and is
		/// wrapped.
		/// </summary>
		public string GetRedirectModeName()
		{
			try
			{
				int value = GetRedirectMode();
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
		/// <summary>
		/// Stores the code through SetFollowRedirects. Validation, if any, is the client's.
		/// </summary>
		public void SetRedirectMode(int value)
		{
			try
			{
				client.SetFollowRedirects(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Matches without regard to letter case; for example, "same_scheme" selects 2.
		/// </summary>
		public void SetRedirectModeName(string value)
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
                        SetRedirectMode(0);
                        break;
                    case "ALWAYS":
                        SetRedirectMode(1);
                        break;
                    case "SAME_SCHEME":
                        SetRedirectMode(2);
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
		/// Returns the client's IsIdle() result.
		/// </summary>
		public bool IsSecure()
		{
			return client.IsIdle();
		}
		/// <summary>
		/// Reads client.GetFileName, which the constructor initialises to "" and SetContentEncoding
		/// writes.
		/// </summary>
		public string GetContentEncoding()
		{
			return client.GetFileName();
		}
		public void SetContentEncoding(string value)
		{
			try
			{
				client.SetFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads the client's GetLocalHost. SetCharset writes it through SetLocalHost.
		/// </summary>
		public string GetCharset()
		{
			return client.GetLocalHost();
		}
		public void SetCharset(string value)
		{
			try
			{
				client.SetLocalHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the string the client gives from IsPlatformSecurityEnabled.
		/// </summary>
		public string GetLanguage()
		{
			return client.IsPlatformSecurityEnabled();
		}
		/// <summary>
		/// Writes through client.SetLockOwner, which the constructor also initialises to an empty
		/// string.
		/// </summary>
		public void SetLanguage(string value)
		{
			try
			{
				client.SetLockOwner(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetSynchronizeEvents string.
		/// </summary>
		public string GetReferer()
		{
			return client.GetSynchronizeEvents();
		}
		/// <summary>
		/// Writes through client.SetLockScope, initialised to "" in the constructor.
		/// </summary>
		public void SetReferer(string value)
		{
			try
			{
				client.SetLockScope(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetPostDataAfterNegotiate value as an int.
		/// </summary>
		public int GetTimeout()
		{
			return client.GetPostDataAfterNegotiate();
		}
		/// <summary>
		/// Writes through client.SetLockTimeout, which the constructor starts at 0.
		/// </summary>
		public void SetTimeout(int value)
		{
			try
			{
				client.SetLockTimeout(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetSyncLock string.
		/// </summary>
		public string GetContentType()
		{
			return client.GetSyncLock();
		}
		/// <summary>
		/// Writes through client.SetLockToken, which starts as "".
		/// </summary>
		public void SetContentType(string value)
		{
			try
			{
				client.SetLockToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetRecordFile string.
		/// </summary>
		public string GetAccept()
		{
			return client.GetRecordFile();
		}
		/// <summary>
		/// Sends the value to ParseIntLenient, the same client call the constructor makes with
		/// "write".
		/// </summary>
		public void SetAccept(string value)
		{
			try
			{
				client.ParseIntLenient(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The form-parameter methods work on the collection returned by
		/// client.IsWindowsPlatform(), fetched again on each call. Add, remove and clear are not
		/// wrapped.
		/// </summary>
		public void RemoveFormParameterAt(int index)
		{
			client.IsWindowsPlatform().RemoveAt(index);
		}
		/// <summary>
		/// Empties that collection in place; GetFormParameterCount returns 0 afterwards.
		/// </summary>
		public void ClearFormParameters()
		{
			client.IsWindowsPlatform().Clear();
		}
		/// <summary>
		/// Appends an XmlNamespace built with no arguments. Its two fields can then be filled
		/// through the index-based setters, using index GetFormParameterCount() - 1.
		/// </summary>
		public void AddFormParameter()
		{
			client.IsWindowsPlatform().Add((object)new XmlNamespace());
		}
		/// <summary>
		/// Appends an XmlNamespace built from the two strings. No duplicate check is made here.
		/// </summary>
		public void AddFormParameterPair(string name, string value)
		{
			client.IsWindowsPlatform().Add((object)new XmlNamespace(name, value));
		}
		/// <summary>
		/// Counts the entries in the form-parameter collection.
		/// </summary>
		public int GetFormParameterCount()
		{
			return client.IsWindowsPlatform().Count;
		}
		/// <summary>
		/// Elements are cast to XmlNamespace; the name is read through GetPrefix. A
		/// non-XmlNamespace element throws InvalidCastException.
		/// </summary>
		public string GetFormParameterName(int index)
		{
			return ((XmlNamespace)client.IsWindowsPlatform()[index]).GetPrefix();
		}
		/// <summary>
		/// Writes the name through SetPrefix on the indexed element. Only a PgpException is
		/// wrapped.
		/// </summary>
		public void SetFormParameterName(int index, string value)
		{
			try
			{
				((XmlNamespace)client.IsWindowsPlatform()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the indexed element's GetValue.
		/// </summary>
		public string GetFormParameterValue(int index)
		{
			return ((XmlNamespace)client.IsWindowsPlatform()[index]).GetValue();
		}
		/// <summary>
		/// Writes through SetValue on the indexed element.
		/// </summary>
		public void SetFormParameterValue(int index, string value)
		{
			try
			{
				((XmlNamespace)client.IsWindowsPlatform()[index]).SetValue(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the client's GetOtherHeaders as one string.
		/// </summary>
		public string GetFieldsSource()
		{
			return client.GetOtherHeaders();
		}
		/// <summary>
		/// Passes the value to client.SetOtherHeaders, the member that GetFieldsSource reads.
		/// </summary>
		public void AddField(string value)
		{
			try
			{
				client.SetOtherHeaders(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Counts client.GetRequestHeaders(). The accessors below cast each entry to
		/// TextAccumulator.
		/// </summary>
		public int GetFieldCount()
		{
			return client.GetRequestHeaders().Count;
		}
		/// <summary>
		/// The value of the indexed entry is its GetPrefix result.
		/// </summary>
		public string GetFieldValue(int index)
		{
			return ((TextAccumulator)client.GetRequestHeaders()[index]).GetPrefix();
		}
		/// <summary>
		/// Writes the prefix of the indexed TextAccumulator. Cast and index failures are not
		/// wrapped.
		/// </summary>
		public void SetFieldValue(int index, string value)
		{
			try
			{
				((TextAccumulator)client.GetRequestHeaders()[index]).SetPrefix(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The label of the indexed entry is its GetContent result.
		/// </summary>
		public string GetFieldLabel(int index)
		{
			return ((TextAccumulator)client.GetRequestHeaders()[index]).GetContent();
		}
		/// <summary>
		/// Writes through SetContent on the indexed entry.
		/// </summary>
		public void SetFieldLabel(int index, string value)
		{
			try
			{
				((TextAccumulator)client.GetRequestHeaders()[index]).SetContent(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads client.GetPassword. SetPayloadText writes the same member, which the constructor
		/// clears to "".
		/// </summary>
		public string GetPayloadText()
		{
			return client.GetPassword();
		}
		/// <summary>
		/// Stores through client.SetPassword; a PgpException becomes a CryptoException.
		/// </summary>
		public void SetPayloadText(string value)
		{
			try
			{
				client.SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The attachment methods act on client.OpenRecordFile(), which is called afresh on every
		/// access; its entries are DavNamedProperty items.
		/// </summary>
		public void RemoveAttachmentAt(int index)
		{
			client.OpenRecordFile().RemoveAt(index);
		}
		/// <summary>
		/// Empties the attachment collection.
		/// </summary>
		public void ClearAttachments()
		{
			client.OpenRecordFile().Clear();
		}
		/// <summary>
		/// Appends a DavNamedProperty built with no arguments.
		/// </summary>
		public void AddAttachment()
		{
			client.OpenRecordFile().Add((object)new DavNamedProperty());
		}
		/// <summary>
		/// Appends a DavNamedProperty built from the name alone.
		/// </summary>
		public void AddNamedAttachment(string name)
		{
			client.OpenRecordFile().Add((object)new DavNamedProperty(name));
		}
		/// <summary>
		/// Counts the entries in the attachment collection.
		/// </summary>
		public int GetAttachmentCount()
		{
			return client.OpenRecordFile().Count;
		}
		/// <summary>
		/// The name is read with GetToken on the indexed DavNamedProperty, and SetAttachmentName
		/// writes it with SetToken.
		/// </summary>
		public string GetAttachmentName(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetToken();
		}
		public void SetAttachmentName(int index, string value)
		{
			try
			{
				((DavNamedProperty)client.OpenRecordFile()[index]).SetToken(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The path corresponds to the entry's GetName, and SetAttachmentPath writes it with
		/// SetName.
		/// </summary>
		public string GetAttachmentPath(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetName();
		}
		public void SetAttachmentPath(int index, string value)
		{
			try
			{
				((DavNamedProperty)client.OpenRecordFile()[index]).SetName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The type corresponds to GetNamespaceUri, and SetAttachmentType writes it with
		/// SetNamespaceUri.
		/// </summary>
		public string GetAttachmentType(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetNamespaceUri();
		}
		public void SetAttachmentType(int index, string value)
		{
			try
			{
				((DavNamedProperty)client.OpenRecordFile()[index]).SetNamespaceUri(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The size is the entry's integer GetLevel, written by SetAttachmentSize through SetLevel.
		/// </summary>
		public int GetAttachmentSize(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetLevel();
		}
		public void SetAttachmentSize(int index, int value)
		{
			try
			{
				((DavNamedProperty)client.OpenRecordFile()[index]).SetLevel(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Read-only accessor over the indexed entry's GetHref.
		/// </summary>
		public string GetAttachmentContentId(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetHref();
		}
		/// <summary>
		/// The disposition corresponds to GetOwner, and SetAttachmentDisposition writes it with
		/// SetOwner.
		/// </summary>
		public string GetAttachmentDisposition(int index)
		{
			return ((DavNamedProperty)client.OpenRecordFile()[index]).GetOwner();
		}
		public void SetAttachmentDisposition(int index, string value)
		{
			try
			{
				((DavNamedProperty)client.OpenRecordFile()[index]).SetOwner(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The null cast to ProxySettings selects that overload of SetProxySettings, distinct from
		/// the FirewallSettings one ClearBody uses. The login accessors below go through
		/// GetProxySettings2.
		/// </summary>
		public void ClearCredentials()
		{
			try
			{
				client.SetProxySettings((ProxySettings)null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a ProxySettings built with no arguments.
		/// </summary>
		public void SetEmptyCredentials()
		{
			try
			{
				client.SetProxySettings(new ProxySettings());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Builds the ProxySettings from host and port only.
		/// </summary>
		public void SetCredentialsWithPort(string host, int port)
		{
			try
			{
				client.SetProxySettings(new ProxySettings(host, port));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The four-argument form also supplies the user and password to the ProxySettings
		/// constructor.
		/// </summary>
		public void SetCredentialsExtended(string host, int port, string user, string password)
		{
			try
			{
				client.SetProxySettings(new ProxySettings(host, port, user, password));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSchemeIndex from GetProxySettings2. GetLoginSchemeName names codes 0 to 5.
		/// </summary>
		public int GetLoginScheme()
		{
			return client.GetProxySettings2().GetSchemeIndex();
		}
		/// <summary>
		/// Uses the same table as GetAuthSchemeName without 6, so a stored 6 throws here even
		/// though GetAuthSchemeName would call it "OAUTH".
		/// </summary>
		public string GetLoginSchemeName()
		{
			try
			{
				int value = GetLoginScheme();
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
		/// <summary>
		/// Writes SetSchemeIndex on the GetProxySettings2 object without checking the code.
		/// </summary>
		public void SetLoginScheme(int value)
		{
			try
			{
				client.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Accepts BASIC through NEGOTIATE in any letter case. "OAUTH" is not in this switch and
		/// throws.
		/// </summary>
		public void SetLoginSchemeName(string value)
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
                        this.SetLoginScheme(0);
                        break;
                    case "DIGEST":
                        this.SetLoginScheme(1);
                        break;
                    case "PROPRIETARY":
                        this.SetLoginScheme(2);
                        break;
                    case "NONE":
                        this.SetLoginScheme(3);
                        break;
                    case "NTLM":
                        this.SetLoginScheme(4);
                        break;
                    case "NEGOTIATE":
                        this.SetLoginScheme(5);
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
		/// Reads IsAutoDetect on the GetProxySettings2 object.
		/// </summary>
		public bool GetLoginRememberMe()
		{
			return client.GetProxySettings2().IsAutoDetect();
		}
		/// <summary>
		/// Writes the auto-detect flag through SetAutoDetect on that object.
		/// </summary>
		public void SetLoginRememberMe(bool value)
		{
			try
			{
				client.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads GetPassword. SetLoginUser writes the same member through SetPassword.
		/// </summary>
		public string GetLoginUser()
		{
			return client.GetProxySettings2().GetPassword();
		}
		public void SetLoginUser(string value)
		{
			try
			{
				client.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads GetPort as an int. SetLoginTimeout writes it through SetPort.
		/// </summary>
		public int GetLoginTimeout()
		{
			return client.GetProxySettings2().GetPort();
		}
		public void SetLoginTimeout(int value)
		{
			try
			{
				client.GetProxySettings2().SetPort(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetHost and SetHost on the GetProxySettings2 object.
		/// </summary>
		public string GetLoginDomain()
		{
			return client.GetProxySettings2().GetHost();
		}
		public void SetLoginDomain(string value)
		{
			try
			{
				client.GetProxySettings2().SetHost(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetAuthType from GetProxySettings2.
		/// </summary>
		public int GetCacheMode()
		{
			return client.GetProxySettings2().GetAuthType();
		}
		/// <summary>
		/// Names codes 0 to 3 as AUTOMATIC, ALWAYS, NEVER and TUNNEL; for example, 3 yields
		/// "TUNNEL".
		/// </summary>
		public string GetCacheModeName()
		{
			try
			{
				int value = GetCacheMode();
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
		/// <summary>
		/// Writes SetAuthType with no range check here.
		/// </summary>
		public void SetCacheMode(int value)
		{
			try
			{
				client.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Case-insensitive reverse of GetCacheModeName; for example, "always" becomes 1.
		/// </summary>
		public void SetCacheModeName(string value)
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
                        this.SetCacheMode(0);
                        break;
                    case "ALWAYS":
                        this.SetCacheMode(1);
                        break;
                    case "NEVER":
                        this.SetCacheMode(2);
                        break;
                    case "TUNNEL":
                        this.SetCacheMode(3);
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
		/// GetUserName and SetUserName on the same settings object.
		/// </summary>
		public string GetCacheDirectory()
		{
			return client.GetProxySettings2().GetUserName();
		}
		public void SetCacheDirectory(string value)
		{
			try
			{
				client.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Reads client.GetReferer. SetBaseUrl writes it through SetReferer.
		/// </summary>
		public string GetBaseUrl()
		{
			return client.GetReferer();
		}
		public void SetBaseUrl(string value)
		{
			try
			{
				client.SetReferer(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Counts client.GetResources(). The following getters cast each entry to DavLockInfo and
		/// expose one read-only string field each.
		/// </summary>
		public int GetResponseItemCount()
		{
			return client.GetResources().Count;
		}
		public string GetResponseHeaderName(int index)
		{
			// Scope of the indexed DavLockInfo.
			return ((DavLockInfo)client.GetResources()[index]).GetScope();
		}
		public string GetResponseHeaderValue(int index)
		{
			// Lock type of the indexed entry.
			return ((DavLockInfo)client.GetResources()[index]).GetLockType();
		}
		public string GetResponseHeaderType(int index)
		{
			// Token of the indexed entry.
			return ((DavLockInfo)client.GetResources()[index]).GetToken();
		}
		public string GetResponseHeaderSize(int index)
		{
			// Root of the indexed entry.
			return ((DavLockInfo)client.GetResources()[index]).GetRoot();
		}
		public string GetResponseHeaderHash(int index)
		{
			// Owner of the indexed entry.
			return ((DavLockInfo)client.GetResources()[index]).GetOwner();
		}
		public string GetResponseHeaderEncoding(int index)
		{
			// Principal of the indexed entry.
			return ((DavLockInfo)client.GetResources()[index]).GetPrincipal();
		}
		/// <summary>
		/// Clears the trusted certificate by passing null. The RequestBody accessors further down
		/// all read through GetTrustedCertificate.
		/// </summary>
		public void ClearCertificate()
		{
			try
			{
				client.SetTrustedCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments.
		/// </summary>
		public void SetEmptyCertificate()
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Builds the certificate from the single string argument.
		/// </summary>
		public void SetCertificateFile(string encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The array is cloned before construction, so later changes the caller makes to its array
		/// do not reach the stored certificate. A null array stays null.
		/// </summary>
		public void SetCertificateBytes(byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2((byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The store type codes are those GetRequestBodyTypeName lists; for example, 2 is PFXFILE.
		/// Store, password and subject are passed unchanged.
		/// </summary>
		public void SetCertificateDetails(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Adds a configuration string to the four-argument form.
		/// </summary>
		public void SetCertificateFull(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones the encoded array but passes the store as a string.
		/// </summary>
		public void SetCertificateBlob(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Here the store itself is a byte array, and it is cloned before use.
		/// </summary>
		public void SetCertificateBlobDetails(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same as the previous overload plus a configuration string.
		/// </summary>
		public void SetCertificateBlobFull(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Both arrays are cloned independently; either may be null.
		/// </summary>
		public void SetCertificateBlobPair(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, (byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Each accessor from here to GetRequestBodyEncodingName calls GetTrustedCertificate again
		/// and forwards to one member. This one returns GetNotAfter.
		/// </summary>
		public string GetRequestBodyText()
		{
			return client.GetTrustedCertificate().GetNotAfter();
		}
		/// <summary>
		/// Returns GetPublicBytes as the certificate object supplies it.
		/// </summary>
		public byte[] GetRequestBodyBytes()
		{
			return client.GetTrustedCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones the input before SetKeyData; null stays null.
		/// </summary>
		public void SetRequestBodyBytes(byte[] value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes StringHelper.CopyRange(data, offset, length) to SetKeyData. Bounds handling
		/// belongs to CopyRange, and any exception it throws other than PgpException is not
		/// wrapped.
		/// </summary>
		public void SetRequestBodySegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the string with StringHelper.ToBytes before SetKeyData.
		/// </summary>
		public void SetRequestBodyText(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetNotBefore.
		/// </summary>
		public string GetRequestBodyEncoding()
		{
			return client.GetTrustedCertificate().GetNotBefore();
		}
		/// <summary>
		/// GetExtKeyUsage, with SetRequestBodyFile writing through SetExtKeyUsage.
		/// </summary>
		public string GetRequestBodyFile()
		{
			return client.GetTrustedCertificate().GetExtKeyUsage();
		}
		public void SetRequestBodyFile(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetMd5Fingerprint.
		/// </summary>
		public string GetRequestBodyMime()
		{
			return client.GetTrustedCertificate().GetMd5Fingerprint();
		}
		/// <summary>
		/// Returns GetCommonName.
		/// </summary>
		public string GetRequestBodyCharset()
		{
			return client.GetTrustedCertificate().GetCommonName();
		}
		/// <summary>
		/// Returns GetPrivateKeyExport.
		/// </summary>
		public string GetRequestBodyName()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns HasPrivateKey.
		/// </summary>
		public bool IsRequestBodyCompressed()
		{
			return client.GetTrustedCertificate().HasPrivateKey();
		}
		/// <summary>
		/// Returns GetPrivateKeyInfo.
		/// </summary>
		public string GetRequestBodyPath()
		{
			return client.GetTrustedCertificate().GetPrivateKeyInfo();
		}
		/// <summary>
		/// Returns GetPrivateKeyExportXml.
		/// </summary>
		public string GetRequestBodyUrl()
		{
			return client.GetTrustedCertificate().GetPrivateKeyExportXml();
		}
		/// <summary>
		/// Returns GetKeyAlgorithmName.
		/// </summary>
		public string GetRequestBodyDigest()
		{
			return client.GetTrustedCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Writes through SetStorePasswordIfOpen on the trusted certificate.
		/// </summary>
		public void SetRequestBodyDigest(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the certificate's GetVersion as an int.
		/// </summary>
		public int GetRequestBodyLength()
		{
			return client.GetTrustedCertificate().GetVersion();
		}
		/// <summary>
		/// Returns GetSerialNumber.
		/// </summary>
		public string GetRequestBodyHash()
		{
			return client.GetTrustedCertificate().GetSerialNumber();
		}
		/// <summary>
		/// Returns GetSignature.
		/// </summary>
		public string GetRequestBodyChecksum()
		{
			return client.GetTrustedCertificate().GetSignature();
		}
		/// <summary>
		/// Returns GetCertData. The three setters after it work like the key-data trio: a whole
		/// array cloned, a range copied, or a string converted.
		/// </summary>
		public byte[] GetRequestBodyRaw()
		{
			return client.GetTrustedCertificate().GetCertData();
		}
		/// <summary>
		/// Clones the array before SetCertData, so the caller keeps ownership of its own copy.
		/// </summary>
		public void SetRequestBodyRaw(byte[] value)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Copies the range with StringHelper.CopyRange before SetCertData.
		/// </summary>
		public void SetRequestBodyRawSegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text with StringHelper.ToBytes before SetCertData.
		/// </summary>
		public void SetRequestBodyRawText(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetStorePassword, with SetRequestBodyRawName writing through SetStorePassword.
		/// </summary>
		public string GetRequestBodyRawName()
		{
			return client.GetTrustedCertificate().GetStorePassword();
		}
		public void SetRequestBodyRawName(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Store type code of the trusted certificate. GetRequestBodyTypeName maps codes 0 to 22
		/// and 99.
		/// </summary>
		public int GetRequestBodyType()
		{
			return client.GetTrustedCertificate().GetStoreType();
		}
		/// <summary>
		/// Codes run from 0 to 22 without gaps, plus 99 for "AUTO", so 23 through 98 are rejected;
		/// for example, 21 gives "BCFKSFILE".
		/// </summary>
		public string GetRequestBodyTypeName()
		{
			try
			{
				int value = GetRequestBodyType();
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
		/// <summary>
		/// Writes SetStoreType on the trusted certificate without checking the code.
		/// </summary>
		public void SetRequestBodyType(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Matches the name without regard to letter case; for example, "pfxblob" sets 3 and "auto"
		/// sets 99.
		/// </summary>
		public void SetRequestBodyTypeName(string value)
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
                        SetRequestBodyType(0);
                        break;
                    case "MACHINE":
                        SetRequestBodyType(1);
                        break;
                    case "PFXFILE":
                        SetRequestBodyType(2);
                        break;
                    case "PFXBLOB":
                        SetRequestBodyType(3);
                        break;
                    case "JKSFILE":
                        SetRequestBodyType(4);
                        break;
                    case "JKSBLOB":
                        SetRequestBodyType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetRequestBodyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetRequestBodyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetRequestBodyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetRequestBodyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetRequestBodyType(10);
                        break;
                    case "P7BFILE":
                        SetRequestBodyType(11);
                        break;
                    case "P7BBLOB":
                        SetRequestBodyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetRequestBodyType(13);
                        break;
                    case "PPKFILE":
                        SetRequestBodyType(14);
                        break;
                    case "PPKBLOB":
                        SetRequestBodyType(15);
                        break;
                    case "XMLFILE":
                        SetRequestBodyType(16);
                        break;
                    case "XMLBLOB":
                        SetRequestBodyType(17);
                        break;
                    case "JWKFILE":
                        SetRequestBodyType(18);
                        break;
                    case "JWKBLOB":
                        SetRequestBodyType(19);
                        break;
                    case "SECURITY_KEY":
                        SetRequestBodyType(20);
                        break;
                    case "BCFKSFILE":
                        SetRequestBodyType(21);
                        break;
                    case "BCFKSBLOB":
                        SetRequestBodyType(22);
                        break;
                    case "AUTO":
                        SetRequestBodyType(99);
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
		/// Returns GetSubjectNameText.
		/// </summary>
		public string GetRequestBodyExtension()
		{
			return client.GetTrustedCertificate().GetSubjectNameText();
		}
		/// <summary>
		/// Writes through SetKeyAlias on the trusted certificate.
		/// </summary>
		public void SetRequestBodyExtension(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSubjectAltNames.
		/// </summary>
		public string GetRequestBodyVersion()
		{
			return client.GetTrustedCertificate().GetSubjectAltNames();
		}
		/// <summary>
		/// Returns GetSubjectKeyHash.
		/// </summary>
		public string GetRequestBodyTag()
		{
			return client.GetTrustedCertificate().GetSubjectKeyHash();
		}
		/// <summary>
		/// Returns GetSubjectText.
		/// </summary>
		public string GetRequestBodyLabel()
		{
			return client.GetTrustedCertificate().GetSubjectText();
		}
		/// <summary>
		/// Returns GetIssuerHash.
		/// </summary>
		public string GetRequestBodySource()
		{
			return client.GetTrustedCertificate().GetIssuerHash();
		}
		/// <summary>
		/// Returns GetKeyUsageName.
		/// </summary>
		public string GetRequestBodyTarget()
		{
			return client.GetTrustedCertificate().GetKeyUsageName();
		}
		/// <summary>
		/// Writes through SetKeyUsageName.
		/// </summary>
		public void SetRequestBodyLabel(string value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetKeyUsageFlags as an int, with SetRequestBodyOffset writing through SetKeyUsageFlags.
		/// </summary>
		public int GetRequestBodyOffset()
		{
			return client.GetTrustedCertificate().GetKeyUsageFlags();
		}
		public void SetRequestBodyOffset(int value)
		{
			try
			{
				client.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSignatureAlgorithm, the last trusted-certificate accessor.
		/// </summary>
		public string GetRequestBodyEncodingName()
		{
			return client.GetTrustedCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// The Part methods use the same construction overloads as the trusted-certificate group,
		/// applied to SetServerCertificate; passing null clears it.
		/// </summary>
		public void ClearPart()
		{
			try
			{
				client.SetServerCertificate(null);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Installs a CertificateManager2 built with no arguments as the server certificate.
		/// </summary>
		public void SetEmptyPart()
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Builds the server certificate from one string.
		/// </summary>
		public void SetPartText(string encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones the array before building the certificate; null stays null.
		/// </summary>
		public void SetPartBytes(byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2((byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes store type, store, password and subject unchanged.
		/// </summary>
		public void SetPartDetails(int storeType, string store, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Adds a configuration string to the previous form.
		/// </summary>
		public void SetPartFull(int storeType, string store, string password, string subject, string configuration)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Only the encoded array is cloned; the store is a string.
		/// </summary>
		public void SetPartBlob(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, store, password, (byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The byte-array store is cloned.
		/// </summary>
		public void SetPartBlobDetails(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, subject));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones the store and adds a configuration string.
		/// </summary>
		public void SetPartBlobFull(int storeType, byte[] store, string password, string subject, string configuration)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, subject, configuration));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Clones both arrays independently.
		/// </summary>
		public void SetPartBlobPair(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				client.SetServerCertificate(new CertificateManager2(storeType, (byte[])(store != null ? store.Clone() : null), password, (byte[])(encoded != null ? encoded.Clone() : null)));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The ResponseBody accessors mirror the RequestBody ones, reading through
		/// GetServerCertificate on each call. This one returns GetNotAfter.
		/// </summary>
		public string GetResponseBodyText()
		{
			return client.GetServerCertificate().GetNotAfter();
		}
		/// <summary>
		/// Returns GetPublicBytes of the server certificate.
		/// </summary>
		public byte[] GetResponseBodyBytes()
		{
			return client.GetServerCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones the input before SetKeyData.
		/// </summary>
		public void SetResponseBodyRaw(byte[] value)
		{
			try
			{
				client.GetServerCertificate().SetKeyData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Copies the range with CopyRange before SetKeyData.
		/// </summary>
		public void SetResponseBodySegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text with ToBytes before SetKeyData.
		/// </summary>
		public void SetResponseBodyText(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetNotBefore.
		/// </summary>
		public string GetResponseBodyEncoding()
		{
			return client.GetServerCertificate().GetNotBefore();
		}
		/// <summary>
		/// GetExtKeyUsage, paired with SetExtKeyUsage below.
		/// </summary>
		public string GetResponseBodyFile()
		{
			return client.GetServerCertificate().GetExtKeyUsage();
		}
		public void SetResponseBodyFile(string value)
		{
			try
			{
				client.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetMd5Fingerprint.
		/// </summary>
		public string GetResponseBodyMime()
		{
			return client.GetServerCertificate().GetMd5Fingerprint();
		}
		/// <summary>
		/// Returns GetCommonName.
		/// </summary>
		public string GetResponseBodyCharset()
		{
			return client.GetServerCertificate().GetCommonName();
		}
		/// <summary>
		/// Returns GetPrivateKeyExport.
		/// </summary>
		public string GetResponseBodyName()
		{
			return client.GetServerCertificate().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns HasPrivateKey.
		/// </summary>
		public bool IsResponseBodyCompressed()
		{
			return client.GetServerCertificate().HasPrivateKey();
		}
		/// <summary>
		/// Returns GetPrivateKeyInfo.
		/// </summary>
		public string GetResponseBodyPath()
		{
			return client.GetServerCertificate().GetPrivateKeyInfo();
		}
		/// <summary>
		/// Returns GetPrivateKeyExportXml.
		/// </summary>
		public string GetResponseBodyUrl()
		{
			return client.GetServerCertificate().GetPrivateKeyExportXml();
		}
		/// <summary>
		/// Returns GetKeyAlgorithmName.
		/// </summary>
		public string GetResponseBodyDigest()
		{
			return client.GetServerCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Writes through SetStorePasswordIfOpen on the server certificate.
		/// </summary>
		public void SetResponseBodyDigest(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetVersion.
		/// </summary>
		public int GetResponseBodyLength()
		{
			return client.GetServerCertificate().GetVersion();
		}
		/// <summary>
		/// Returns GetSerialNumber.
		/// </summary>
		public string GetResponseBodyHash()
		{
			return client.GetServerCertificate().GetSerialNumber();
		}
		/// <summary>
		/// Returns GetSignature.
		/// </summary>
		public string GetResponseBodyChecksum()
		{
			return client.GetServerCertificate().GetSignature();
		}
		/// <summary>
		/// Returns GetCertData.
		/// </summary>
		public byte[] GetResponseBodyRaw()
		{
			return client.GetServerCertificate().GetCertData();
		}
		/// <summary>
		/// Clones the array before SetCertData.
		/// </summary>
		public void SetResponseBodyRawBytes(byte[] value)
		{
			try
			{
				client.GetServerCertificate().SetCertData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Copies the range before SetCertData.
		/// </summary>
		public void SetResponseBodyRawSegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text before SetCertData.
		/// </summary>
		public void SetResponseBodyRawText(string value)
		{
			try
			{
				client.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetStorePassword, paired with SetStorePassword below.
		/// </summary>
		public string GetResponseBodyRawName()
		{
			return client.GetServerCertificate().GetStorePassword();
		}
		public void SetResponseBodyRawName(string value)
		{
			try
			{
				client.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Store type code of the server certificate.
		/// </summary>
		public int GetResponseBodyType()
		{
			return client.GetServerCertificate().GetStoreType();
		}
		/// <summary>
		/// Uses the same 0 to 22 plus 99 table as the trusted-certificate name getter.
		/// </summary>
		public string GetResponseBodyTypeName()
		{
			try
			{
				int value = GetResponseBodyType();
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
		/// <summary>
		/// Writes SetStoreType on the server certificate.
		/// </summary>
		public void SetResponseBodyType(int value)
		{
			try
			{
				client.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Case-insensitive reverse of the table above; for example, "jwkblob" sets 19.
		/// </summary>
		public void SetResponseBodyTypeName(string value)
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
                        SetResponseBodyType(0);
                        break;
                    case "MACHINE":
                        SetResponseBodyType(1);
                        break;
                    case "PFXFILE":
                        SetResponseBodyType(2);
                        break;
                    case "PFXBLOB":
                        SetResponseBodyType(3);
                        break;
                    case "JKSFILE":
                        SetResponseBodyType(4);
                        break;
                    case "JKSBLOB":
                        SetResponseBodyType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetResponseBodyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetResponseBodyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetResponseBodyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetResponseBodyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetResponseBodyType(10);
                        break;
                    case "P7BFILE":
                        SetResponseBodyType(11);
                        break;
                    case "P7BBLOB":
                        SetResponseBodyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetResponseBodyType(13);
                        break;
                    case "PPKFILE":
                        SetResponseBodyType(14);
                        break;
                    case "PPKBLOB":
                        SetResponseBodyType(15);
                        break;
                    case "XMLFILE":
                        SetResponseBodyType(16);
                        break;
                    case "XMLBLOB":
                        SetResponseBodyType(17);
                        break;
                    case "JWKFILE":
                        SetResponseBodyType(18);
                        break;
                    case "JWKBLOB":
                        SetResponseBodyType(19);
                        break;
                    case "SECURITY_KEY":
                        SetResponseBodyType(20);
                        break;
                    case "BCFKSFILE":
                        SetResponseBodyType(21);
                        break;
                    case "BCFKSBLOB":
                        SetResponseBodyType(22);
                        break;
                    case "AUTO":
                        SetResponseBodyType(99);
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
		/// Returns GetSubjectNameText.
		/// </summary>
		public string GetResponseBodyExtension()
		{
			return client.GetServerCertificate().GetSubjectNameText();
		}
		/// <summary>
		/// Writes SetKeyAlias on the server certificate.
		/// </summary>
		public void SetResponseBodyExtension(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSubjectAltNames.
		/// </summary>
		public string GetResponseBodyVersion()
		{
			return client.GetServerCertificate().GetSubjectAltNames();
		}
		/// <summary>
		/// Returns GetSubjectKeyHash.
		/// </summary>
		public string GetResponseBodyTag()
		{
			return client.GetServerCertificate().GetSubjectKeyHash();
		}
		/// <summary>
		/// Returns GetSubjectText.
		/// </summary>
		public string GetResponseBodyLabel()
		{
			return client.GetServerCertificate().GetSubjectText();
		}
		/// <summary>
		/// Returns GetIssuerHash.
		/// </summary>
		public string GetResponseBodySource()
		{
			return client.GetServerCertificate().GetIssuerHash();
		}
		/// <summary>
		/// Returns GetKeyUsageName.
		/// </summary>
		public string GetResponseBodyTarget()
		{
			return client.GetServerCertificate().GetKeyUsageName();
		}
		/// <summary>
		/// Writes SetKeyUsageName.
		/// </summary>
		public void SetResponseBodyLabel(string value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetKeyUsageFlags, paired with SetKeyUsageFlags below.
		/// </summary>
		public int GetResponseBodyOffset()
		{
			return client.GetServerCertificate().GetKeyUsageFlags();
		}
		public void SetResponseBodyOffset(int value)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSignatureAlgorithm of the server certificate.
		/// </summary>
		public string GetResponseBodyEncodingName()
		{
			return client.GetServerCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// The AltBody group only reads and edits fields of the object from
		/// client.GetRemoteCertificate(); none of its methods replaces that object. This one
		/// returns GetNotAfter.
		/// </summary>
		public string GetAltBodyText()
		{
			return client.GetRemoteCertificate().GetNotAfter();
		}
		/// <summary>
		/// Returns GetPublicBytes.
		/// </summary>
		public byte[] GetAltBodyBytes()
		{
			return client.GetRemoteCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Clones the input before SetKeyData.
		/// </summary>
		public void SetAltBodyRaw(byte[] value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Copies the range before SetKeyData.
		/// </summary>
		public void SetAltBodySegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text before SetKeyData.
		/// </summary>
		public void SetAltBodyText(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetNotBefore.
		/// </summary>
		public string GetAltBodyEncoding()
		{
			return client.GetRemoteCertificate().GetNotBefore();
		}
		/// <summary>
		/// GetExtKeyUsage, paired with SetExtKeyUsage below.
		/// </summary>
		public string GetAltBodyFile()
		{
			return client.GetRemoteCertificate().GetExtKeyUsage();
		}
		public void SetAltBodyFile(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetMd5Fingerprint.
		/// </summary>
		public string GetAltBodyMime()
		{
			return client.GetRemoteCertificate().GetMd5Fingerprint();
		}
		/// <summary>
		/// Returns GetCommonName.
		/// </summary>
		public string GetAltBodyCharset()
		{
			return client.GetRemoteCertificate().GetCommonName();
		}
		/// <summary>
		/// Returns GetPrivateKeyExport.
		/// </summary>
		public string GetAltBodyName()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExport();
		}
		/// <summary>
		/// Returns HasPrivateKey.
		/// </summary>
		public bool IsAltBodyCompressed()
		{
			return client.GetRemoteCertificate().HasPrivateKey();
		}
		/// <summary>
		/// Returns GetPrivateKeyInfo.
		/// </summary>
		public string GetAltBodyPath()
		{
			return client.GetRemoteCertificate().GetPrivateKeyInfo();
		}
		/// <summary>
		/// Returns GetPrivateKeyExportXml.
		/// </summary>
		public string GetAltBodyUrl()
		{
			return client.GetRemoteCertificate().GetPrivateKeyExportXml();
		}
		/// <summary>
		/// Returns GetKeyAlgorithmName.
		/// </summary>
		public string GetAltBodyDigest()
		{
			return client.GetRemoteCertificate().GetKeyAlgorithmName();
		}
		/// <summary>
		/// Writes SetStorePasswordIfOpen on the remote certificate.
		/// </summary>
		public void SetAltBodyDigest(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetVersion.
		/// </summary>
		public int GetAltBodyLength()
		{
			return client.GetRemoteCertificate().GetVersion();
		}
		/// <summary>
		/// Returns GetSerialNumber.
		/// </summary>
		public string GetAltBodyHash()
		{
			return client.GetRemoteCertificate().GetSerialNumber();
		}
		/// <summary>
		/// Returns GetSignature.
		/// </summary>
		public string GetAltBodyChecksum()
		{
			return client.GetRemoteCertificate().GetSignature();
		}
		/// <summary>
		/// Returns GetCertData.
		/// </summary>
		public byte[] GetAltBodyRaw()
		{
			return client.GetRemoteCertificate().GetCertData();
		}
		/// <summary>
		/// Clones the array before SetCertData.
		/// </summary>
		public void SetAltBodyRawBytes(byte[] value)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData((byte[])(value != null ? value.Clone() : null));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Copies the range before SetCertData.
		/// </summary>
		public void SetAltBodyRawSegment(byte[] data, int offset, int length)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Converts the text before SetCertData.
		/// </summary>
		public void SetAltBodyRawText(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetStorePassword, paired with SetStorePassword below.
		/// </summary>
		public string GetAltBodyRawName()
		{
			return client.GetRemoteCertificate().GetStorePassword();
		}
		public void SetAltBodyRawName(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Store type code of the remote certificate.
		/// </summary>
		public int GetAltBodyType()
		{
			return client.GetRemoteCertificate().GetStoreType();
		}
		/// <summary>
		/// Uses the same table again; for example, 99 gives "AUTO" and 23 throws.
		/// </summary>
		public string GetAltBodyTypeName()
		{
			try
			{
				int value = GetAltBodyType();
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
		/// <summary>
		/// Writes SetStoreType on the remote certificate.
		/// </summary>
		public void SetAltBodyType(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Matches the name without regard to letter case; for example, "ppkfile" sets 14.
		/// </summary>
		public void SetAltBodyTypeName(string value)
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
                        SetAltBodyType(0);
                        break;
                    case "MACHINE":
                        SetAltBodyType(1);
                        break;
                    case "PFXFILE":
                        SetAltBodyType(2);
                        break;
                    case "PFXBLOB":
                        SetAltBodyType(3);
                        break;
                    case "JKSFILE":
                        SetAltBodyType(4);
                        break;
                    case "JKSBLOB":
                        SetAltBodyType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetAltBodyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetAltBodyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetAltBodyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetAltBodyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetAltBodyType(10);
                        break;
                    case "P7BFILE":
                        SetAltBodyType(11);
                        break;
                    case "P7BBLOB":
                        SetAltBodyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetAltBodyType(13);
                        break;
                    case "PPKFILE":
                        SetAltBodyType(14);
                        break;
                    case "PPKBLOB":
                        SetAltBodyType(15);
                        break;
                    case "XMLFILE":
                        SetAltBodyType(16);
                        break;
                    case "XMLBLOB":
                        SetAltBodyType(17);
                        break;
                    case "JWKFILE":
                        SetAltBodyType(18);
                        break;
                    case "JWKBLOB":
                        SetAltBodyType(19);
                        break;
                    case "SECURITY_KEY":
                        SetAltBodyType(20);
                        break;
                    case "BCFKSFILE":
                        SetAltBodyType(21);
                        break;
                    case "BCFKSBLOB":
                        SetAltBodyType(22);
                        break;
                    case "AUTO":
                        SetAltBodyType(99);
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
		/// Returns GetSubjectNameText.
		/// </summary>
		public string GetAltBodyExtension()
		{
			return client.GetRemoteCertificate().GetSubjectNameText();
		}
		/// <summary>
		/// Writes SetKeyAlias.
		/// </summary>
		public void SetAltBodyExtension(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSubjectAltNames.
		/// </summary>
		public string GetAltBodyVersion()
		{
			return client.GetRemoteCertificate().GetSubjectAltNames();
		}
		/// <summary>
		/// Returns GetSubjectKeyHash.
		/// </summary>
		public string GetAltBodyTag()
		{
			return client.GetRemoteCertificate().GetSubjectKeyHash();
		}
		/// <summary>
		/// Returns GetSubjectText.
		/// </summary>
		public string GetAltBodyLabel()
		{
			return client.GetRemoteCertificate().GetSubjectText();
		}
		/// <summary>
		/// Returns GetIssuerHash.
		/// </summary>
		public string GetAltBodySource()
		{
			return client.GetRemoteCertificate().GetIssuerHash();
		}
		/// <summary>
		/// Returns GetKeyUsageName.
		/// </summary>
		public string GetAltBodyTarget()
		{
			return client.GetRemoteCertificate().GetKeyUsageName();
		}
		/// <summary>
		/// Writes SetKeyUsageName.
		/// </summary>
		public void SetAltBodyLabel(string value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// GetKeyUsageFlags, paired with SetKeyUsageFlags below.
		/// </summary>
		public int GetAltBodyOffset()
		{
			return client.GetRemoteCertificate().GetKeyUsageFlags();
		}
		public void SetAltBodyOffset(int value)
		{
			try
			{
				client.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns GetSignatureAlgorithm of the remote certificate.
		/// </summary>
		public string GetAltBodyEncodingName()
		{
			return client.GetRemoteCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Returns client.GetStatusLine().
		/// </summary>
		public string GetLastMessage()
		{
			return client.GetStatusLine();
		}
		/// <summary>
		/// Returns GetTimeoutSeconds. The constructor sets it to 60, and SetRetryCount writes the
		/// same member.
		/// </summary>
		public int GetStatusCode()
		{
			return client.GetTimeoutSeconds();
		}
		/// <summary>
		/// Writes through SetTimeoutSeconds; for example, after SetRetryCount(30), GetStatusCode
		/// returns 30 unless the client changes it.
		/// </summary>
		public void SetRetryCount(int value)
		{
			try
			{
				client.SetTimeoutSeconds(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns client.GetResponseBytes() directly, without copying it here.
		/// </summary>
		public byte[] GetRawData()
		{
			return client.GetResponseBytes();
		}
		/// <summary>
		/// GetTransferLimit as a long, initialised to 0L and written by SetContentLength.
		/// </summary>
		public long GetContentLength()
		{
			return client.GetTransferLimit();
		}
		public void SetContentLength(long value)
		{
			try
			{
				client.SetTransferLimit(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns client.GetResponseHeaders() as one string.
		/// </summary>
		public string GetSourceText()
		{
			return client.GetResponseHeaders();
		}
		/// <summary>
		/// GetUserName, paired with SetUserName below; it starts as an empty string.
		/// </summary>
		public string GetSourceName()
		{
			return client.GetUserName();
		}
		public void SetSourceName(string value)
		{
			try
			{
				client.SetUserName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// From here on, each action method forwards to a single client call and wraps a
		/// PgpException. This one calls client.AddCookie(name, value).
		/// </summary>
		public void SetQueryPair(string name, string value)
		{
			try
			{
				client.AddCookie(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.AddNamespaceDeclaration.
		/// </summary>
		public void SetFormPair(string name, string value)
		{
			try
			{
				client.AddNamespaceDeclaration(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the string from ApplyConfig, called through the client cast to SecurityProvider.
		/// A PgpException is wrapped like the rest.
		/// </summary>
		public string GetEngineProperty(string value)
		{
			try
			{
				return ((SecurityProvider)client).ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Copy(source, destination).
		/// </summary>
		public void SetCustomPair(string source, string destination)
		{
			try
			{
				client.Copy(source, destination);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Delete2.
		/// </summary>
		public void SetTargetFile(string value)
		{
			try
			{
				client.Delete2(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PauseBriefly; it is Finish below that calls client.Reset.
		/// </summary>
		public void Reset()
		{
			try
			{
				client.PauseBriefly();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PropFindAll.
		/// </summary>
		public void UploadFile(string value)
		{
			try
			{
				client.PropFindAll(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PropFindNames.
		/// </summary>
		public void DownloadFile(string value)
		{
			try
			{
				client.PropFindNames(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Returns the string from client.GetPropertyValueByName.
		/// </summary>
		public string ReadText(string value)
		{
			try
			{
				return client.GetPropertyValueByName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Get2.
		/// </summary>
		public void WriteFile(string value)
		{
			try
			{
				client.Get2(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Interrupt.
		/// </summary>
		public void Flush()
		{
			try
			{
				client.Interrupt();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PropFindQueried.
		/// </summary>
		public void SetMarker(string value)
		{
			try
			{
				client.PropFindQueried(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Lock.
		/// </summary>
		public void SetSignature(string value)
		{
			try
			{
				client.Lock(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.MakeCollection.
		/// </summary>
		public void SetDigest(string value)
		{
			try
			{
				client.MakeCollection(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.JoinPath(source, destination).
		/// </summary>
		public void SetKeyValue(string source, string destination)
		{
			try
			{
				client.JoinPath(source, destination);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.PropPatch.
		/// </summary>
		public void SetFilePath(string value)
		{
			try
			{
				client.PropPatch(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Passes the array to client.Put as is; unlike the certificate setters, it does not clone
		/// it first.
		/// </summary>
		public void SetBytesField(string name, byte[] data)
		{
			try
			{
				client.Put(name, data);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Post.
		/// </summary>
		public void SetRemote(string value)
		{
			try
			{
				client.Post(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Reset.
		/// </summary>
		public void Finish()
		{
			try
			{
				client.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// The cast to ByteStream2 is inside the try block, but an InvalidCastException is not a
		/// PgpException. A stream of any other type therefore reaches the caller unwrapped.
		/// </summary>
		public void SetRequestStream(System.IO.Stream stream)
		{
			try
			{
				client.SetUploadAttachment((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.CompareOrdinal(name, value).
		/// </summary>
		public void SetHeaderPair(string name, string value)
		{
			try
			{
				client.CompareOrdinal(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Same cast rule as SetRequestStream, here feeding client.SetUploadSource.
		/// </summary>
		public void SetResponseStream(System.IO.Stream stream)
		{
			try
			{
				client.SetUploadSource((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		/// <summary>
		/// Calls client.Unlock.
		/// </summary>
		public void SetTraceFile(string value)
		{
			try
			{
				client.Unlock(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

        #endregion
        #region 事件
        /// <summary>
        /// Each event method checks listener for null and passes its arguments unchanged to one
        /// IMarkerWriter callback; this one calls OnNamespaceStart. Because the methods are
        /// virtual, a subclass can handle events before or instead of the listener.
        /// </summary>
        public virtual void NotifyStatus(int code, string text)
        {
            if (listener != null)
            {
                listener.OnNamespaceStart(code, text);
            }
        }
        /// <summary>
        /// Forwards name, code and text to OnNamespaceEnd.
        /// </summary>
        public virtual void NotifyHeader(string name, int code, string text)
        {
            if (listener != null)
            {
                listener.OnNamespaceEnd(name, code, text);
            }
        }
        /// <summary>
        /// Forwards all six strings, in order, to OnDocumentStart.
        /// </summary>
        public virtual void NotifyBody(string first, string second, string third, string fourth, string fifth, string sixth)
        {
            if (listener != null)
            {
                listener.OnDocumentStart(first, second, third, fourth, fifth, sixth);
            }
        }
        /// <summary>
        /// Forwards the code and text to OnDocumentEnd.
        /// </summary>
        public virtual void NotifyCode(int code, string text)
        {
            if (listener != null)
            {
                listener.OnDocumentEnd(code, text);
            }
        }
        /// <summary>
        /// Forwards the single code to OnDepthChanged.
        /// </summary>
        public virtual void NotifyCancel(int code)
        {
            if (listener != null)
            {
                listener.OnDepthChanged(code);
            }
        }
        /// <summary>
        /// Forwards the code and text to OnCommentBlock.
        /// </summary>
        public virtual void NotifyPart(int code, string text)
        {
            if (listener != null)
            {
                listener.OnCommentBlock(code, text);
            }
        }
        /// <summary>
        /// Forwards the name and value to OnDeclaration.
        /// </summary>
        public virtual void NotifyField(string name, string value)
        {
            if (listener != null)
            {
                listener.OnDeclaration(name, value);
            }
        }
        /// <summary>
        /// Forwards the code, name and value to OnEntityDeclared.
        /// </summary>
        public virtual void NotifyRedirect(int code, string name, string value)
        {
            if (listener != null)
            {
                listener.OnEntityDeclared(code, name, value);
            }
        }
        /// <summary>
        /// Passes the flags array as is to OnFlagsSet, so changes the listener makes to the array
        /// are visible to the caller that raised the event.
        /// </summary>
        public virtual void NotifyFlags(string text, bool[] flags)
        {
            if (listener != null)
            {
                listener.OnFlagsSet(text, flags);
            }
        }
        /// <summary>
        /// Forwards the name and value to OnTypeDeclared.
        /// </summary>
        public virtual void NotifyCookie(string name, string value)
        {
            if (listener != null)
            {
                listener.OnTypeDeclared(name, value);
            }
        }
        /// <summary>
        /// Forwards five strings and the flag to OnNodeDeclared.
        /// </summary>
        public virtual void NotifyResponse(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if (listener != null)
            {
                listener.OnNodeDeclared(first, second, third, fourth, fifth, flag);
            }
        }
        /// <summary>
        /// Passes the data and flags arrays uncopied to OnBinaryNode, together with the three
        /// strings.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (listener != null)
            {
                listener.OnBinaryNode(data, first, second, third, flags);
            }
        }
        /// <summary>
        /// Forwards the text to OnTextBlock.
        /// </summary>
        public virtual void ForwardMessage(string text)
        {
            if (listener != null)
            {
                listener.OnTextBlock(text);
            }
        }
        /// <summary>
        /// Forwards the integer to OnIndexChanged.
        /// </summary>
        public virtual void NotifyProgress(int value)
        {
            if (listener != null)
            {
                listener.OnIndexChanged(value);
            }
        }
        /// <summary>
        /// Forwards the name, code and text to OnAttributeDeclared.
        /// </summary>
        public virtual void NotifyResult(string name, int code, string text)
        {
            if (listener != null)
            {
                listener.OnAttributeDeclared(name, code, text);
            }
        }
        /// <summary>
        /// Passes direction, byte count, percentage and data to OnRawData. The data array is not
        /// copied on the way.
        /// </summary>
        public virtual void NotifyTransfer(int direction, long bytesTransferred, int percentDone, byte[] data)
        {
            if (listener != null)
            {
                listener.OnRawData(direction, bytesTransferred, percentDone, data);
            }
        }
        #endregion
    }
}
