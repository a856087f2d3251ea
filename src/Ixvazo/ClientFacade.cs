/*
 * Exposes a single ViewRequest through flat get/set and action methods, converting integer codes
 * to and from upper-case names and turning PgpException into CryptoException on every setter and
 * action. The constructor creates the ViewRequest, hands it this object as callback handler, and
 * seeds defaults. Dispose releases it and clears the field; after that, any delegating method
 * throws NullReferenceException. Certificate members fall into three groups, each reading or
 * replacing a different certificate object held by the ViewRequest, and byte arrays are cloned
 * before they are handed on. The four virtual handler methods at the end forward to an optional
 * IConfigWriter, which can be swapped at any time.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Implements IAckHandler and IBaseWriter2 so the instance can be passed to ViewRequest as its
	/// own handler, and IDisposable because it creates and disposes that ViewRequest.
	/// </summary>
	internal class ClientFacade: IAckHandler, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// Authentication codes 0 through 7, used by both the authentication-method mapping and the
		/// key-storage mapping below; the key-storage mapping accepts only 0 through 5 (AuthBasic
		/// to AuthNegotiate).
		/// </summary>
		public const int AuthBasic = 0x00000000;
		public const int AuthDigest = 0x00000001;
		public const int AuthProprietary = 0x00000002;
		public const int AuthNone = 0x00000003;
		public const int AuthNtlm = 0x00000004;
		public const int AuthNegotiate = 0x00000005;
		public const int AuthFormBased = 0x00000006;
		public const int AuthSharePointOnline = 0x00000007;
		/// <summary>
		/// Assigned in the constructor and reset to null by Dispose; every accessor below
		/// dereferences it with no null check, so the instance must not be used after Dispose.
		/// </summary>
		private ViewRequest viewRequest = null;
		/// <summary>
		/// Target for the forwarded callbacks; while it is null, those callbacks are dropped
		/// without error.
		/// </summary>
		private IConfigWriter eventSink = null;
		/**
		 *  Constructors
		 */
		/*=======================================================================*/
		public ClientFacade()
			: this(null)
		{
		}//end of Constructor

		/*=======================================================================*/
		public ClientFacade(IConfigWriter sink)
			: this(sink, null)
		{
		}//end of Constructor

		/*=======================================================================*/
		public ClientFacade(IConfigWriter sink, object owner)
		{
			// Assigned before the try block, so the sink is kept even when setting up the
			// ViewRequest fails.
			eventSink = sink;
			// A PgpException anywhere in this block is swallowed and construction completes. If
			// the ViewRequest constructor throws, viewRequest stays null; if a later step throws,
			// the defaults after it are not applied.
			try
			{
				// With no owner, this object fills both ViewRequest arguments; otherwise the
				// caller's owner takes the second one and this object still takes the first.
				if (owner == null)
				{
					viewRequest = new ViewRequest(this, this);
				}
				else
				{
					viewRequest = new ViewRequest(this, owner);
				}

				// Defaults for every new instance: authentication code 4 (NTLM), an empty value
				// through SharePointClient2.SetSoapAction, a timeout of 0x3c = 60 seconds, and
				// empty strings for the child path and the secondary user name.
				viewRequest.SetAuthMode(AuthNtlm);
				((SharePointClient2)viewRequest).SetSoapAction("");
				viewRequest.SetTimeoutSeconds(0x0000003c);
				viewRequest.HasChildPath("");
				viewRequest.SetUserName2("");
			}
			catch (PgpException)
			{
			}
		}//end of Constructor

		/*=======================================================================*/
		public void Dispose()
		{
			// The null check, together with clearing the field below, lets Dispose be called more
			// than once without disposing the ViewRequest twice.
			if (viewRequest != null)
			{
				viewRequest.Dispose();
				viewRequest = null;
			}
		}//end of Dispose

		/*=======================================================================*/
		public void SetEventSink(IConfigWriter sink)
		{
			// May be called at any time, including with null to stop forwarding; each handler
			// reads the field on every call, so the change applies to the next callback.
			eventSink = sink;
		}

		/*=======================================================================*/
		public int GetAuthenticationMethodCode()
		{
			// Returns the raw code from GetCharsetModeValue; reads like this one do no exception
			// translation, unlike the setters.
			return viewRequest.GetCharsetModeValue();
		}

		public string GetAuthenticationMethod()
		{
			try
			{
				// Example: a stored 4 yields "NTLM" and 7 yields "SPONLINE"; any code outside 0..7
				// reaches the default branch, whose PgpException the catch rewraps as
				// CryptoException.
				int val = GetAuthenticationMethodCode();
				switch (val)
				{
					case AuthBasic: return "BASIC";
					case AuthDigest: return "DIGEST";
					case AuthProprietary: return "PROPRIETARY";
					case AuthNone: return "NONE";
					case AuthNtlm: return "NTLM";
					case AuthNegotiate: return "NEGOTIATE";
					case AuthFormBased: return "FORM_BASED";
					case AuthSharePointOnline: return "SPONLINE";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetAuthenticationMethodCode(int value)
		{
			try
			{
				// The integer is passed straight to SetAuthMode; this method makes no range check
				// of its own.
				viewRequest.SetAuthMode(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetAuthenticationMethod(string value)
		{
			try
			{
				// Null is rejected explicitly, because ToUpper on null would throw
				// NullReferenceException, which the catch below does not convert.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Matching ignores case through ToUpper, so "form_based" becomes "FORM_BASED"
					// and sets code 6. Each case calls SetAuthenticationMethodCode, which turns
					// its own PgpException into CryptoException before it reaches this try.
					switch (value.ToUpper())
					{
						case "BASIC":
							this.SetAuthenticationMethodCode(AuthBasic);
							break;
						case "DIGEST":
							this.SetAuthenticationMethodCode(AuthDigest);
							break;
						case "PROPRIETARY":
							this.SetAuthenticationMethodCode(AuthProprietary);
							break;
						case "NONE":
							this.SetAuthenticationMethodCode(AuthNone);
							break;
						case "NTLM":
							this.SetAuthenticationMethodCode(AuthNtlm);
							break;
						case "NEGOTIATE":
							this.SetAuthenticationMethodCode(AuthNegotiate);
							break;
						case "FORM_BASED":
							this.SetAuthenticationMethodCode(AuthFormBased);
							break;
						case "SPONLINE":
							this.SetAuthenticationMethodCode(AuthSharePointOnline);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 public void ClearCredentials()
		{
			try
			{
				// The cast chooses the FirewallSettings overload of SetProxySettings, and the null
				// replaces whatever object was stored; ClearHttpProxy does the same through the
				// ProxySettings overload.
				viewRequest.SetProxySettings((FirewallSettings)null);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetEmptyCredentials()
		{
			try
			{
				// Stores a new default FirewallSettings rather than null, discarding any host,
				// port or credentials set earlier.
				viewRequest.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public bool GetUseProxy()
		{
			// The members from here to GetIsConnected read or change fields of the object returned
			// by GetProxySettings() in place; the getters have no try block, so exceptions from
			// them propagate unchanged.
			return viewRequest.GetProxySettings().IsAutoDetect();
		}

		public void SetUseProxy(bool value)
		{
			try
			{
				viewRequest.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetProxyTypeCode()
		{
			return viewRequest.GetProxySettings().GetFirewallType();
		}

		public string GetProxyType()
		{
			try
			{
				// Only codes 0 to 3 and 10 have names. Example: a stored 10 returns "SOCKS4A",
				// while 4 through 9 fall to the default and end as CryptoException.
				int val = GetProxyTypeCode();
				switch (val)
				{
					case 0: return "NONE";
					case 1: return "TUNNEL";
					case 2: return "SOCKS4";
					case 3: return "SOCKS5";
					case 10: return "SOCKS4A";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetProxyTypeCode(int value)
		{
			try
			{
				viewRequest.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetProxyType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Reverse of GetProxyType and also case-insensitive: "socks5" sets 3 and
					// "socks4a" sets 10.
					switch (value.ToUpper())
					{
						case "NONE":
							this.SetProxyTypeCode(0);
							break;
						case "TUNNEL":
							this.SetProxyTypeCode(1);
							break;
						case "SOCKS4":
							this.SetProxyTypeCode(2);
							break;
						case "SOCKS5":
							this.SetProxyTypeCode(3);
							break;
						case "SOCKS4A":
							this.SetProxyTypeCode(10);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetProxyHost()
		{
			return viewRequest.GetProxySettings().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				viewRequest.GetProxySettings().SetHost(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetProxyPort()
		{
			// Delegates to GetPassword() on the proxy settings object; SetProxyUser writes that
			// same field through SetPassword.
			return viewRequest.GetProxySettings().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				// Writes the field that GetProxyPort reads.
				viewRequest.GetProxySettings().SetPassword(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetProxyTimeout()
		{
			// Reads GetPort(), the field that SetProxyTimeout writes.
			return viewRequest.GetProxySettings().GetPort();
		}

		public void SetProxyTimeout(int value)
		{
			try
			{
				viewRequest.GetProxySettings().SetPort(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetProxyPassword()
		{
			// Reads GetUser(), the field that SetProxyPassword writes through SetUser.
			return viewRequest.GetProxySettings().GetUser();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				viewRequest.GetProxySettings().SetUser(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public bool GetIsConnected()
		{
			// Returns viewRequest.IsIdle() unchanged.
			return viewRequest.IsIdle();
		}

		public string GetHostName()
		{
			// The host-name pair reads GetListName() and writes by passing the value to GetLength.
			return viewRequest.GetListName();
		}

		public void SetHostName(string value)
		{
			try
			{
				viewRequest.GetLength(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetUserName()
		{
			// The user-name pair goes through GetLocalHost and SetLocalHost.
			return viewRequest.GetLocalHost();
		}

		public void SetUserName(string value)
		{
			try
			{
				viewRequest.SetLocalHost(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetPassword()
		{
			// Reads GetConfiguration(); SetPassword below writes through
			// SharePointClient2.SetSoapAction, the same call the constructor uses to store an
			// empty value.
			return viewRequest.GetConfiguration();
		}

		public void SetPassword(string value)
		{
			try
			{
				((SharePointClient2)viewRequest).SetSoapAction(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 public void ClearHttpProxy()
		{
			try
			{
				// The cast chooses the ProxySettings overload; ClearCredentials passes a null of
				// the other type, FirewallSettings.
				viewRequest.SetProxySettings((ProxySettings)null);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void ResetHttpProxy()
		{
			try
			{
				// Stores a new default ProxySettings instead of null.
				viewRequest.SetProxySettings(new ProxySettings());
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetHttpProxy(string host, int port)
		{
			try
			{
				// Builds a new ProxySettings from host and port and replaces the stored one, so
				// user and password set earlier are not carried over.
				viewRequest.SetProxySettings(new ProxySettings(host, port));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetHttpProxy(string host, int port, string user, string password)
		{
			try
			{
				// Same as the two-argument overload, but the new ProxySettings also takes the
				// proxy user and password.
				viewRequest.SetProxySettings(new ProxySettings(host, port, user, password));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public int GetKeyStorageCode()
		{
			// The members from here to GetHttpProxyUser work on GetProxySettings2(), a separate
			// object from the one behind GetProxySettings().
			return viewRequest.GetProxySettings2().GetSchemeIndex();
		}

		public string GetKeyStorage()
		{
			try
			{
				// Uses the Auth constants but names only 0 through 5; codes 6 (AuthFormBased) and
				// 7 (AuthSharePointOnline) throw here, although GetAuthenticationMethod names
				// them.
				int val = GetKeyStorageCode();
				switch (val)
				{
					case AuthBasic: return "BASIC";
					case AuthDigest: return "DIGEST";
					case AuthProprietary: return "PROPRIETARY";
					case AuthNone: return "NONE";
					case AuthNtlm: return "NTLM";
					case AuthNegotiate: return "NEGOTIATE";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetKeyStorageCode(int value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetKeyStorage(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Accepts the same six names as GetKeyStorage returns; "FORM_BASED" and
					// "SPONLINE" fall to the default and throw.
					switch (value.ToUpper())
					{
						case "BASIC":
							this.SetKeyStorageCode(AuthBasic);
							break;
						case "DIGEST":
							this.SetKeyStorageCode(AuthDigest);
							break;
						case "PROPRIETARY":
							this.SetKeyStorageCode(AuthProprietary);
							break;
						case "NONE":
							this.SetKeyStorageCode(AuthNone);
							break;
						case "NTLM":
							this.SetKeyStorageCode(AuthNtlm);
							break;
						case "NEGOTIATE":
							this.SetKeyStorageCode(AuthNegotiate);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public bool GetStrictMode()
		{
			// Reads IsAutoDetect() on the GetProxySettings2() object; GetUseProxy makes the same
			// call on the GetProxySettings() object.
			return viewRequest.GetProxySettings2().IsAutoDetect();
		}

		public void SetStrictMode(bool value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetHttpProxyPassword()
		{
			// Reads and writes the password field of the GetProxySettings2() object, apart from
			// the password behind GetProxyPassword.
			return viewRequest.GetProxySettings2().GetPassword();
		}

		public void SetHttpProxyPassword(string value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetHttpProxyPort()
		{
			// Port of the GetProxySettings2() object, read and written in place.
			return viewRequest.GetProxySettings2().GetPort();
		}

		public void SetHttpProxyPort(int value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetPort(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetHttpProxyHost()
		{
			// Host of the GetProxySettings2() object, read and written in place.
			return viewRequest.GetProxySettings2().GetHost();
		}

		public void SetHttpProxyHost(string value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetHost(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetHttpProxyAuthTypeCode()
		{
			return viewRequest.GetProxySettings2().GetAuthType();
		}

		public string GetHttpProxyAuthType()
		{
			try
			{
				// Codes 0 to 3 map to AUTOMATIC, ALWAYS, NEVER and TUNNEL; example: 2 returns
				// "NEVER", and 4 or any negative code throws.
				int val = GetHttpProxyAuthTypeCode();
				switch (val)
				{
					case 0: return "AUTOMATIC";
					case 1: return "ALWAYS";
					case 2: return "NEVER";
					case 3: return "TUNNEL";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetHttpProxyAuthTypeCode(int value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetHttpProxyAuthType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Case-insensitive reverse map: "tunnel" sets 3 and "automatic" sets 0.
					switch (value.ToUpper())
					{
						case "AUTOMATIC":
							this.SetHttpProxyAuthTypeCode(0);
							break;
						case "ALWAYS":
							this.SetHttpProxyAuthTypeCode(1);
							break;
						case "NEVER":
							this.SetHttpProxyAuthTypeCode(2);
							break;
						case "TUNNEL":
							this.SetHttpProxyAuthTypeCode(3);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetHttpProxyUser()
		{
			// User name of the GetProxySettings2() object, through GetUserName and SetUserName.
			return viewRequest.GetProxySettings2().GetUserName();
		}

		public void SetHttpProxyUser(string value)
		{
			try
			{
				viewRequest.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 /// <summary>
		 /// Clear stores null and Reset stores an empty CertificateManager2. The per-field
		 /// accessors below read through GetServerCertificate(), so their result depends on which
		 /// of the two is stored.
		 /// </summary>
		 public void ClearClientCertificate()
		{
			try
			{
				// The client-certificate members call SetServerCertificate and
				// GetServerCertificate on the ViewRequest.
				viewRequest.SetServerCertificate(null);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void ResetClientCertificate()
		{
			try
			{
				// Stores an empty CertificateManager2, giving the per-field setters below an
				// object to write into.
				viewRequest.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(string encoded)
		{
			try
			{
				// Builds a new CertificateManager2 from the encoded string and replaces the stored
				// one.
				viewRequest.SetServerCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(byte[] encoded)
		{
			try
			{
				// The caller's array is cloned first, so later changes to it do not reach the
				// stored certificate; null is passed on as null instead of being cloned.
				viewRequest.SetServerCertificate(new CertificateManager2(((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				// storeType takes the codes that GetClientCertStoreType names, for example 2 for
				// PFXFILE; here store is a string, while the overloads taking byte[] clone the
				// store first.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, string store, string storePassword, string subject, string configuration)
		{
			try
			{
				// Same as the four-argument form plus a configuration string handed to
				// CertificateManager2.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				// The store stays a string; only the encoded array is cloned.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, ((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				// The store bytes are cloned, or passed as null, before CertificateManager2 sees
				// them.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, subject));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, byte[] store, string storePassword, string subject, string configuration)
		{
			try
			{
				// Cloned store bytes plus subject and configuration.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, subject, configuration));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetClientCertificate(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				// Both arrays are cloned separately, and either may be null.
				viewRequest.SetServerCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, ((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public string GetClientCertNotAfter()
		{
			// Each accessor from here on calls GetServerCertificate() again, so it acts on
			// whichever object the last Clear, Reset or Set call stored, and setters change that
			// object in place.
			return viewRequest.GetServerCertificate().GetNotAfter();
		}

		public byte[] GetClientCertPublicBytes()
		{
			return viewRequest.GetServerCertificate().GetPublicBytes();
		}

		public void SetClientCertKeyData(byte[] value)
		{
			try
			{
				// Cloned before storing so the certificate keeps its own copy of the key bytes.
				viewRequest.GetServerCertificate().SetKeyData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertKeyData(byte[] value, int offset, int length)
		{
			try
			{
				// Passes StringHelper.CopyRange over value, offset and length instead of cloning
				// the whole array.
				viewRequest.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertKeyData(string value)
		{
			try
			{
				// The string form is turned into bytes by StringHelper.ToBytes before it is
				// stored.
				viewRequest.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertNotBefore()
		{
			return viewRequest.GetServerCertificate().GetNotBefore();
		}

		public string GetClientCertExtKeyUsage()
		{
			return viewRequest.GetServerCertificate().GetExtKeyUsage();
		}

		public void SetClientCertExtKeyUsage(string value)
		{
			try
			{
				viewRequest.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertMd5Fingerprint()
		{
			return viewRequest.GetServerCertificate().GetMd5Fingerprint();
		}

		public string GetClientCertCommonName()
		{
			return viewRequest.GetServerCertificate().GetCommonName();
		}

		public string GetClientCertPrivateKeyExport()
		{
			return viewRequest.GetServerCertificate().GetPrivateKeyExport();
		}

		public bool GetClientCertHasPrivateKey()
		{
			// Returns HasPrivateKey() of the stored certificate object.
			return viewRequest.GetServerCertificate().HasPrivateKey();
		}

		public string GetClientCertPrivateKeyInfo()
		{
			return viewRequest.GetServerCertificate().GetPrivateKeyInfo();
		}

		public string GetClientCertPrivateKeyExportXml()
		{
			return viewRequest.GetServerCertificate().GetPrivateKeyExportXml();
		}

		public string GetClientCertKeyAlgorithmName()
		{
			return viewRequest.GetServerCertificate().GetKeyAlgorithmName();
		}

		public void SetClientCertStorePasswordIfOpen(string value)
		{
			try
			{
				// Passes the password to SetStorePasswordIfOpen on the stored certificate.
				viewRequest.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetClientCertVersion()
		{
			return viewRequest.GetServerCertificate().GetVersion();
		}

		public string GetClientCertSerialNumber()
		{
			return viewRequest.GetServerCertificate().GetSerialNumber();
		}

		public string GetClientCertSignature()
		{
			return viewRequest.GetServerCertificate().GetSignature();
		}

		public byte[] GetClientCertData()
		{
			return viewRequest.GetServerCertificate().GetCertData();
		}

		public void SetClientCertData(byte[] value)
		{
			try
			{
				// Certificate data is cloned like the key data, so the stored copy is independent
				// of the caller's array.
				viewRequest.GetServerCertificate().SetCertData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertData(byte[] value, int offset, int length)
		{
			try
			{
				// Range form of SetClientCertData, built with StringHelper.CopyRange.
				viewRequest.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertData(string value)
		{
			try
			{
				// String form of SetClientCertData, converted by StringHelper.ToBytes.
				viewRequest.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertStorePassword()
		{
			return viewRequest.GetServerCertificate().GetStorePassword();
		}

		public void SetClientCertStorePassword(string value)
		{
			try
			{
				// Replaces the store password on the existing certificate object without
				// rebuilding it.
				viewRequest.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetClientCertStoreTypeCode()
		{
			return viewRequest.GetServerCertificate().GetStoreType();
		}

		public string GetClientCertStoreType()
		{
			try
			{
				// Store-type codes run from 0 to 22, plus 99 for AUTO. Example: 14 returns
				// "PPKFILE", and 23 or 50 throw and are rewrapped as CryptoException.
				int val = GetClientCertStoreTypeCode();
				switch (val)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					case 18: return "JWKFILE";
					case 19: return "JWKBLOB";
					case 20: return "SECURITY_KEY";
					case 21: return "BCFKSFILE";
					case 22: return "BCFKSBLOB";
					case 99: return "AUTO";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertStoreTypeCode(int value)
		{
			try
			{
				// The code is passed on without a range check here.
				viewRequest.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetClientCertStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Case-insensitive reverse map: "pfxblob" sets 3 and "auto" sets 99.
					switch (value.ToUpper())
					{
						case "USER":
							this.SetClientCertStoreTypeCode(0);
							break;
						case "MACHINE":
							this.SetClientCertStoreTypeCode(1);
							break;
						case "PFXFILE":
							this.SetClientCertStoreTypeCode(2);
							break;
						case "PFXBLOB":
							this.SetClientCertStoreTypeCode(3);
							break;
						case "JKSFILE":
							this.SetClientCertStoreTypeCode(4);
							break;
						case "JKSBLOB":
							this.SetClientCertStoreTypeCode(5);
							break;
						case "PEMKEY_FILE":
							this.SetClientCertStoreTypeCode(6);
							break;
						case "PEMKEY_BLOB":
							this.SetClientCertStoreTypeCode(7);
							break;
						case "PUBLIC_KEY_FILE":
							this.SetClientCertStoreTypeCode(8);
							break;
						case "PUBLIC_KEY_BLOB":
							this.SetClientCertStoreTypeCode(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							this.SetClientCertStoreTypeCode(10);
							break;
						case "P7BFILE":
							this.SetClientCertStoreTypeCode(11);
							break;
						case "P7BBLOB":
							this.SetClientCertStoreTypeCode(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							this.SetClientCertStoreTypeCode(13);
							break;
						case "PPKFILE":
							this.SetClientCertStoreTypeCode(14);
							break;
						case "PPKBLOB":
							this.SetClientCertStoreTypeCode(15);
							break;
						case "XMLFILE":
							this.SetClientCertStoreTypeCode(16);
							break;
						case "XMLBLOB":
							this.SetClientCertStoreTypeCode(17);
							break;
						case "JWKFILE":
							this.SetClientCertStoreTypeCode(18);
							break;
						case "JWKBLOB":
							this.SetClientCertStoreTypeCode(19);
							break;
						case "SECURITY_KEY":
							this.SetClientCertStoreTypeCode(20);
							break;
						case "BCFKSFILE":
							this.SetClientCertStoreTypeCode(21);
							break;
						case "BCFKSBLOB":
							this.SetClientCertStoreTypeCode(22);
							break;
						case "AUTO":
							this.SetClientCertStoreTypeCode(99);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertSubjectNameText()
		{
			return viewRequest.GetServerCertificate().GetSubjectNameText();
		}

		public void SetClientCertKeyAlias(string value)
		{
			try
			{
				// Sets the key alias on the stored certificate object.
				viewRequest.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertSubjectAltNames()
		{
			return viewRequest.GetServerCertificate().GetSubjectAltNames();
		}

		public string GetClientCertSubjectKeyHash()
		{
			return viewRequest.GetServerCertificate().GetSubjectKeyHash();
		}

		public string GetClientCertSubjectText()
		{
			return viewRequest.GetServerCertificate().GetSubjectText();
		}

		public string GetClientCertIssuerHash()
		{
			return viewRequest.GetServerCertificate().GetIssuerHash();
		}

		public string GetClientCertKeyUsageName()
		{
			return viewRequest.GetServerCertificate().GetKeyUsageName();
		}

		public void SetClientCertKeyUsageName(string value)
		{
			try
			{
				viewRequest.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetClientCertKeyUsageFlags()
		{
			return viewRequest.GetServerCertificate().GetKeyUsageFlags();
		}

		public void SetClientCertKeyUsageFlags(int value)
		{
			try
			{
				// The flags integer is stored unchanged; no bit checks are made here.
				viewRequest.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetClientCertSignatureAlgorithm()
		{
			return viewRequest.GetServerCertificate().GetSignatureAlgorithm();
		}

		 public void ClearServerCertificate()
		{
			try
			{
				// The server-certificate members call SetTrustedCertificate and
				// GetTrustedCertificate; as with the client certificate, Clear stores null and
				// Reset stores an empty CertificateManager2.
				viewRequest.SetTrustedCertificate(null);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void ResetServerCertificate()
		{
			try
			{
				viewRequest.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(string encoded)
		{
			try
			{
				// Replaces the trusted certificate with one built from the encoded string.
				viewRequest.SetTrustedCertificate(new CertificateManager2(encoded));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(byte[] encoded)
		{
			try
			{
				// Cloned for the same reason as in SetClientCertificate(byte[]).
				viewRequest.SetTrustedCertificate(new CertificateManager2(((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				// Store-type overloads match the client-certificate ones but target
				// SetTrustedCertificate.
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, string store, string storePassword, string subject, string configuration)
		{
			try
			{
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, ((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, subject));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, byte[] store, string storePassword, string subject, string configuration)
		{
			try
			{
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, subject, configuration));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void SetServerCertificate(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				// Both arrays are cloned separately, and either may be null.
				viewRequest.SetTrustedCertificate(new CertificateManager2(storeType, ((null == store) ? null : (byte[])(store).Clone()), storePassword, ((null == encoded) ? null : (byte[])(encoded).Clone())));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public string GetServerCertNotAfter()
		{
			// The accessors below call GetTrustedCertificate() afresh each time and change that
			// object in place.
			return viewRequest.GetTrustedCertificate().GetNotAfter();
		}

		public byte[] GetServerCertPublicBytes()
		{
			return viewRequest.GetTrustedCertificate().GetPublicBytes();
		}

		public void SetServerCertKeyData(byte[] value)
		{
			try
			{
				// The key bytes are cloned before they are stored on the trusted certificate.
				viewRequest.GetTrustedCertificate().SetKeyData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertKeyData(byte[] value, int offset, int length)
		{
			try
			{
				// Range form, through StringHelper.CopyRange.
				viewRequest.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertKeyData(string value)
		{
			try
			{
				// String form, through StringHelper.ToBytes.
				viewRequest.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertNotBefore()
		{
			return viewRequest.GetTrustedCertificate().GetNotBefore();
		}

		public string GetServerCertExtKeyUsage()
		{
			return viewRequest.GetTrustedCertificate().GetExtKeyUsage();
		}

		public void SetServerCertExtKeyUsage(string value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertMd5Fingerprint()
		{
			return viewRequest.GetTrustedCertificate().GetMd5Fingerprint();
		}

		public string GetServerCertCommonName()
		{
			return viewRequest.GetTrustedCertificate().GetCommonName();
		}

		public string GetServerCertPrivateKeyExport()
		{
			return viewRequest.GetTrustedCertificate().GetPrivateKeyExport();
		}

		public bool GetServerCertHasPrivateKey()
		{
			return viewRequest.GetTrustedCertificate().HasPrivateKey();
		}

		public string GetServerCertPrivateKeyInfo()
		{
			return viewRequest.GetTrustedCertificate().GetPrivateKeyInfo();
		}

		public string GetServerCertPrivateKeyExportXml()
		{
			return viewRequest.GetTrustedCertificate().GetPrivateKeyExportXml();
		}

		public string GetServerCertKeyAlgorithmName()
		{
			return viewRequest.GetTrustedCertificate().GetKeyAlgorithmName();
		}

		public void SetServerCertStorePasswordIfOpen(string value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetServerCertVersion()
		{
			return viewRequest.GetTrustedCertificate().GetVersion();
		}

		public string GetServerCertSerialNumber()
		{
			return viewRequest.GetTrustedCertificate().GetSerialNumber();
		}

		public string GetServerCertSignature()
		{
			return viewRequest.GetTrustedCertificate().GetSignature();
		}

		public byte[] GetServerCertData()
		{
			return viewRequest.GetTrustedCertificate().GetCertData();
		}

		public void SetServerCertData(byte[] value)
		{
			try
			{
				// Cloned copy of the caller's certificate data.
				viewRequest.GetTrustedCertificate().SetCertData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertData(byte[] value, int offset, int length)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertData(string value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertStorePassword()
		{
			return viewRequest.GetTrustedCertificate().GetStorePassword();
		}

		public void SetServerCertStorePassword(string value)
		{
			try
			{
				// Changes the store password of the existing trusted certificate object.
				viewRequest.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetServerCertStoreTypeCode()
		{
			return viewRequest.GetTrustedCertificate().GetStoreType();
		}

		public string GetServerCertStoreType()
		{
			try
			{
				// Same table as GetClientCertStoreType: 0 to 22 and 99; example: 21 returns
				// "BCFKSFILE".
				int val = GetServerCertStoreTypeCode();
				switch (val)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					case 18: return "JWKFILE";
					case 19: return "JWKBLOB";
					case 20: return "SECURITY_KEY";
					case 21: return "BCFKSFILE";
					case 22: return "BCFKSBLOB";
					case 99: return "AUTO";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertStoreTypeCode(int value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetServerCertStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Case-insensitive reverse map; "jwkfile" sets 18.
					switch (value.ToUpper())
					{
						case "USER":
							this.SetServerCertStoreTypeCode(0);
							break;
						case "MACHINE":
							this.SetServerCertStoreTypeCode(1);
							break;
						case "PFXFILE":
							this.SetServerCertStoreTypeCode(2);
							break;
						case "PFXBLOB":
							this.SetServerCertStoreTypeCode(3);
							break;
						case "JKSFILE":
							this.SetServerCertStoreTypeCode(4);
							break;
						case "JKSBLOB":
							this.SetServerCertStoreTypeCode(5);
							break;
						case "PEMKEY_FILE":
							this.SetServerCertStoreTypeCode(6);
							break;
						case "PEMKEY_BLOB":
							this.SetServerCertStoreTypeCode(7);
							break;
						case "PUBLIC_KEY_FILE":
							this.SetServerCertStoreTypeCode(8);
							break;
						case "PUBLIC_KEY_BLOB":
							this.SetServerCertStoreTypeCode(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							this.SetServerCertStoreTypeCode(10);
							break;
						case "P7BFILE":
							this.SetServerCertStoreTypeCode(11);
							break;
						case "P7BBLOB":
							this.SetServerCertStoreTypeCode(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							this.SetServerCertStoreTypeCode(13);
							break;
						case "PPKFILE":
							this.SetServerCertStoreTypeCode(14);
							break;
						case "PPKBLOB":
							this.SetServerCertStoreTypeCode(15);
							break;
						case "XMLFILE":
							this.SetServerCertStoreTypeCode(16);
							break;
						case "XMLBLOB":
							this.SetServerCertStoreTypeCode(17);
							break;
						case "JWKFILE":
							this.SetServerCertStoreTypeCode(18);
							break;
						case "JWKBLOB":
							this.SetServerCertStoreTypeCode(19);
							break;
						case "SECURITY_KEY":
							this.SetServerCertStoreTypeCode(20);
							break;
						case "BCFKSFILE":
							this.SetServerCertStoreTypeCode(21);
							break;
						case "BCFKSBLOB":
							this.SetServerCertStoreTypeCode(22);
							break;
						case "AUTO":
							this.SetServerCertStoreTypeCode(99);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertSubjectNameText()
		{
			return viewRequest.GetTrustedCertificate().GetSubjectNameText();
		}

		public void SetServerCertKeyAlias(string value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertSubjectAltNames()
		{
			return viewRequest.GetTrustedCertificate().GetSubjectAltNames();
		}

		public string GetServerCertSubjectKeyHash()
		{
			return viewRequest.GetTrustedCertificate().GetSubjectKeyHash();
		}

		public string GetServerCertSubjectText()
		{
			return viewRequest.GetTrustedCertificate().GetSubjectText();
		}

		public string GetServerCertIssuerHash()
		{
			return viewRequest.GetTrustedCertificate().GetIssuerHash();
		}

		public string GetServerCertKeyUsageName()
		{
			return viewRequest.GetTrustedCertificate().GetKeyUsageName();
		}

		public void SetServerCertKeyUsageName(string value)
		{
			try
			{
				viewRequest.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetServerCertKeyUsageFlags()
		{
			return viewRequest.GetTrustedCertificate().GetKeyUsageFlags();
		}

		public void SetServerCertKeyUsageFlags(int value)
		{
			try
			{
				// The flags integer is stored unchanged on the trusted certificate.
				viewRequest.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetServerCertSignatureAlgorithm()
		{
			return viewRequest.GetTrustedCertificate().GetSignatureAlgorithm();
		}

		/// <summary>
		/// There is no setter here for the whole validation certificate. All of these members work
		/// on the object returned by GetPeerCertificate().
		/// </summary>
		public string GetValidationCertNotAfter()
		{
			// Every member in this group calls GetRemoteCertificate() again and reads or changes
			// the returned object in place.
			return viewRequest.GetRemoteCertificate().GetNotAfter();
		}

		public byte[] GetValidationCertPublicBytes()
		{
			return viewRequest.GetRemoteCertificate().GetPublicBytes();
		}

		public void SetValidationCertKeyData(byte[] value)
		{
			try
			{
				// The key bytes are cloned before they are stored.
				viewRequest.GetRemoteCertificate().SetKeyData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertKeyData(byte[] value, int offset, int length)
		{
			try
			{
				// Range form, through StringHelper.CopyRange.
				viewRequest.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertKeyData(string value)
		{
			try
			{
				// String form, through StringHelper.ToBytes.
				viewRequest.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertNotBefore()
		{
			return viewRequest.GetRemoteCertificate().GetNotBefore();
		}

		public string GetValidationCertExtKeyUsage()
		{
			return viewRequest.GetRemoteCertificate().GetExtKeyUsage();
		}

		public void SetValidationCertExtKeyUsage(string value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertMd5Fingerprint()
		{
			return viewRequest.GetRemoteCertificate().GetMd5Fingerprint();
		}

		public string GetValidationCertCommonName()
		{
			return viewRequest.GetRemoteCertificate().GetCommonName();
		}

		public string GetValidationCertPrivateKeyExport()
		{
			return viewRequest.GetRemoteCertificate().GetPrivateKeyExport();
		}

		public bool GetValidationCertHasPrivateKey()
		{
			return viewRequest.GetRemoteCertificate().HasPrivateKey();
		}

		public string GetValidationCertPrivateKeyInfo()
		{
			return viewRequest.GetRemoteCertificate().GetPrivateKeyInfo();
		}

		public string GetValidationCertPrivateKeyExportXml()
		{
			return viewRequest.GetRemoteCertificate().GetPrivateKeyExportXml();
		}

		public string GetValidationCertKeyAlgorithmName()
		{
			return viewRequest.GetRemoteCertificate().GetKeyAlgorithmName();
		}

		public void SetValidationCertStorePasswordIfOpen(string value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetValidationCertVersion()
		{
			return viewRequest.GetRemoteCertificate().GetVersion();
		}

		public string GetValidationCertSerialNumber()
		{
			return viewRequest.GetRemoteCertificate().GetSerialNumber();
		}

		public string GetValidationCertSignature()
		{
			return viewRequest.GetRemoteCertificate().GetSignature();
		}

		public byte[] GetValidationCertData()
		{
			return viewRequest.GetRemoteCertificate().GetCertData();
		}

		public void SetValidationCertData(byte[] value)
		{
			try
			{
				// The certificate data is cloned so the caller's array stays separate.
				viewRequest.GetRemoteCertificate().SetCertData(((null == value) ? null : (byte[])(value).Clone()));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertData(byte[] value, int offset, int length)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertData(string value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertStorePassword()
		{
			return viewRequest.GetRemoteCertificate().GetStorePassword();
		}

		public void SetValidationCertStorePassword(string value)
		{
			try
			{
				// Changes the store password on the object returned by GetRemoteCertificate().
				viewRequest.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetValidationCertStoreTypeCode()
		{
			return viewRequest.GetRemoteCertificate().GetStoreType();
		}

		public string GetValidationCertStoreType()
		{
			try
			{
				// Same store-type table as the other two groups; example: 99 returns "AUTO" and 23
				// throws.
				int val = GetValidationCertStoreTypeCode();
				switch (val)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					case 18: return "JWKFILE";
					case 19: return "JWKBLOB";
					case 20: return "SECURITY_KEY";
					case 21: return "BCFKSFILE";
					case 22: return "BCFKSBLOB";
					case 99: return "AUTO";
					default:
						throw new PgpException("The Enum value '" + val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertStoreTypeCode(int value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetValidationCertStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				else
				{
					// Case-insensitive reverse map; "security_key" sets 20.
					switch (value.ToUpper())
					{
						case "USER":
							this.SetValidationCertStoreTypeCode(0);
							break;
						case "MACHINE":
							this.SetValidationCertStoreTypeCode(1);
							break;
						case "PFXFILE":
							this.SetValidationCertStoreTypeCode(2);
							break;
						case "PFXBLOB":
							this.SetValidationCertStoreTypeCode(3);
							break;
						case "JKSFILE":
							this.SetValidationCertStoreTypeCode(4);
							break;
						case "JKSBLOB":
							this.SetValidationCertStoreTypeCode(5);
							break;
						case "PEMKEY_FILE":
							this.SetValidationCertStoreTypeCode(6);
							break;
						case "PEMKEY_BLOB":
							this.SetValidationCertStoreTypeCode(7);
							break;
						case "PUBLIC_KEY_FILE":
							this.SetValidationCertStoreTypeCode(8);
							break;
						case "PUBLIC_KEY_BLOB":
							this.SetValidationCertStoreTypeCode(9);
							break;
						case "SSHPUBLIC_KEY_BLOB":
							this.SetValidationCertStoreTypeCode(10);
							break;
						case "P7BFILE":
							this.SetValidationCertStoreTypeCode(11);
							break;
						case "P7BBLOB":
							this.SetValidationCertStoreTypeCode(12);
							break;
						case "SSHPUBLIC_KEY_FILE":
							this.SetValidationCertStoreTypeCode(13);
							break;
						case "PPKFILE":
							this.SetValidationCertStoreTypeCode(14);
							break;
						case "PPKBLOB":
							this.SetValidationCertStoreTypeCode(15);
							break;
						case "XMLFILE":
							this.SetValidationCertStoreTypeCode(16);
							break;
						case "XMLBLOB":
							this.SetValidationCertStoreTypeCode(17);
							break;
						case "JWKFILE":
							this.SetValidationCertStoreTypeCode(18);
							break;
						case "JWKBLOB":
							this.SetValidationCertStoreTypeCode(19);
							break;
						case "SECURITY_KEY":
							this.SetValidationCertStoreTypeCode(20);
							break;
						case "BCFKSFILE":
							this.SetValidationCertStoreTypeCode(21);
							break;
						case "BCFKSBLOB":
							this.SetValidationCertStoreTypeCode(22);
							break;
						case "AUTO":
							this.SetValidationCertStoreTypeCode(99);
							break;
						default:
							throw new PgpException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertSubjectNameText()
		{
			return viewRequest.GetRemoteCertificate().GetSubjectNameText();
		}

		public void SetValidationCertKeyAlias(string value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertSubjectAltNames()
		{
			return viewRequest.GetRemoteCertificate().GetSubjectAltNames();
		}

		public string GetValidationCertSubjectKeyHash()
		{
			return viewRequest.GetRemoteCertificate().GetSubjectKeyHash();
		}

		public string GetValidationCertSubjectText()
		{
			return viewRequest.GetRemoteCertificate().GetSubjectText();
		}

		public string GetValidationCertIssuerHash()
		{
			return viewRequest.GetRemoteCertificate().GetIssuerHash();
		}

		public string GetValidationCertKeyUsageName()
		{
			return viewRequest.GetRemoteCertificate().GetKeyUsageName();
		}

		public void SetValidationCertKeyUsageName(string value)
		{
			try
			{
				viewRequest.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetValidationCertKeyUsageFlags()
		{
			return viewRequest.GetRemoteCertificate().GetKeyUsageFlags();
		}

		public void SetValidationCertKeyUsageFlags(int value)
		{
			try
			{
				// The flags integer is stored unchanged.
				viewRequest.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetValidationCertSignatureAlgorithm()
		{
			return viewRequest.GetRemoteCertificate().GetSignatureAlgorithm();
		}

		public int GetTimeout()
		{
			// The cast to ExpectSession chooses that type's GetTimeoutSeconds, which returns an
			// int; GetTimeoutText calls the member seen on ViewRequest, which returns a string.
			return ((ExpectSession)viewRequest).GetTimeoutSeconds();
		}

		public void SetTimeout(int value)
		{
			try
			{
				// Same setter the constructor uses for the 60-second default.
				viewRequest.SetTimeoutSeconds(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetChildPath()
		{
			// The child-path pair reads GetSyncLock() and writes through HasChildPath, which the
			// constructor also calls with an empty string.
			return viewRequest.GetSyncLock();
		}

		public void SetChildPath(string value)
		{
			try
			{
				viewRequest.HasChildPath(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetSecondaryUserName()
		{
			// Reads IsReady(); the setter writes through SetUserName2, which the constructor seeds
			// with an empty string.
			return viewRequest.IsReady();
		}

		public void SetSecondaryUserName(string value)
		{
			try
			{
				viewRequest.SetUserName2(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetRangeSpec()
		{
			// Reads RestorePreviousThread(); the setter uses SetRangeSpec.
			return viewRequest.RestorePreviousThread();
		}

		public void SetRangeSpec(string value)
		{
			try
			{
				viewRequest.SetRangeSpec(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetOtherHeaders()
		{
			return viewRequest.GetOtherHeaders();
		}

		public void SetOtherHeaders(string value)
		{
			try
			{
				// The text is handed to ParseInt on the ViewRequest.
				viewRequest.ParseInt(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public bool GetSessionFlag()
		{
			// Returns the bool from ResetSession(); SetSessionFlag passes its value to BoolToBit.
			return viewRequest.ResetSession();
		}

		public void SetSessionFlag(bool value)
		{
			try
			{
				viewRequest.BoolToBit(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetContentType()
		{
			return viewRequest.GetContentType();
		}

		public void SetContentType(string value)
		{
			try
			{
				// The content-type text is written through SetThreadCulture.
				viewRequest.SetThreadCulture(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetQuery()
		{
			return viewRequest.GetQuery();
		}

		public void SetQuery(string value)
		{
			try
			{
				viewRequest.SetQuery(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetLogLevel()
		{
			return viewRequest.GetLogLevel();
		}

		public void SetLogLevel(string value)
		{
			try
			{
				// Writes through ApplyConfig as seen on ViewRequest; Transform reaches a
				// string-returning ApplyConfig through a cast instead.
				viewRequest.ApplyConfig(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetTimeoutText()
		{
			// The string-typed counterpart to GetTimeout.
			return viewRequest.GetTimeoutSeconds();
		}

		public void Rtorlelix()
		{
			try
			{
				// Calls viewRequest.IsActive() as an action, with PgpException rewrapped as in the
				// setters.
				viewRequest.IsActive();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public string Transform(string value)
		{
			try
			{
				// The cast to SecurityProvider chooses the ApplyConfig that returns the
				// transformed string, which is passed back to the caller.
				return ((SecurityProvider)viewRequest).ApplyConfig(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 public void SwitchPort()
		{
			try
			{
				// The action methods from here on call a single ViewRequest operation each, with
				// PgpException rewrapped as CryptoException.
				viewRequest.SwitchPort();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void PauseBriefly()
		{
			try
			{
				((ExpectSession)viewRequest).PauseBriefly();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void CompleteRequest()
		{
			try
			{
				// Delegates to OnRequestComplete on the ViewRequest.
				viewRequest.OnRequestComplete();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public string GetSoapResponseValue(string name)
		{
			try
			{
				// Looks up one named value through GetSoapResponseValue and returns it unchanged.
				return viewRequest.GetSoapResponseValue(name);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 public void Interrupt()
		{
			try
			{
				((ExpectSession)viewRequest).Interrupt();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void GetViewCollection()
		{
			try
			{
				// Calls PrepareGetViewCollection; nothing is returned to the caller.
				viewRequest.PrepareGetViewCollection();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		 public void Reset()
		{
			try
			{
				// Delegates to ViewRequest.Reset; the defaults set in the constructor are not
				// applied again here.
				viewRequest.Reset();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		public string Invoke(string first, string second, string third)
		{
			try
			{
				// The three strings are passed in order to SendRequest, and its string result is
				// returned.
				return viewRequest.SendRequest(first, second, third);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		 public void UpdateView()
		{
			try
			{
				// Calls PrepareUpdateView; nothing is returned.
				viewRequest.PrepareUpdateView();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}			
		}

		/// <summary>
		/// These four handlers are virtual so a subclass can replace the forwarding; by default
		/// each one passes its arguments to the matching IConfigWriter method.
		/// </summary>
		public virtual void OnStatusChanged(int code, string text)
		{
			if (eventSink != null)
			{
				// The sink is read at call time, so a SetEventSink call takes effect on the next
				// event.
				eventSink.WriteConfigCode(code, text);
			}
		}

		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (eventSink != null)
			{
				// The flags array is passed by reference, so values the sink writes into it are
				// visible to the code that raised this callback.
				eventSink.WriteConfigBlock(data, first, second, third, flags);
			}
		}

		public virtual void ForwardMessage(string message)
		{
			if (eventSink != null)
			{
				// The message is forwarded to WriteConfigName only when a sink is set.
				eventSink.WriteConfigName(message);
			}
		}

		public virtual void OnCertificateEvent(string first, string second, string third, string fourth, bool flag)
		{
			if (eventSink != null)
			{
				// All five arguments go to WriteConfigEntry in the same order.
				eventSink.WriteConfigEntry(first, second, third, fourth, flag);
			}
		}
	}
}
