/*
 * Wraps one PermissionsServiceClient built in the constructor and exposes its settings as flat get
 * and set methods, grouped by area: authentication scheme, proxy, credentials, proxy
 * authentication, three certificate slots, timeout, domain and workstation, plus a few actions
 * such as Connect and Disconnect. The client certificate goes through the client's
 * server-certificate accessors, the server certificate through its trusted-certificate accessors,
 * and the CA certificate through GetRemoteCertificate. Enumerated integer settings also get name
 * getters and setters that translate through matching switch tables. Calls inside a try block turn
 * a PgpException into a CryptoException that wraps it. The virtual event methods at the end pass
 * data on to an optional listener that SetEventListener can replace at any time.
 */
#pragma warning disable
using System;

namespace Ixvazo
{
	/// <summary>
	/// Implements IErrorNotifier and IBaseWriter2 and is handed to its own PermissionsServiceClient
	/// as the first constructor argument. The event methods at the bottom of the class are the
	/// members that use eventListener, and none of them touch serviceClient. All other members go
	/// through serviceClient, so they depend on the constructor having created it and on Dispose
	/// not having run yet.
	/// </summary>
	class ClientSettings : IErrorNotifier, IBaseWriter2, IDisposable
	{
		/// <summary>
		/// These eight codes match the cases of GetAuthenticationSchemeName and
		/// SetAuthenticationSchemeName one for one. For example, 4 maps to "NTLM", and the
		/// constructor passes 4 to SetAuthMode as the starting scheme. If a code is added here, add
		/// it to both switches as well, or the name methods will throw CryptoException for it.
		/// </summary>
		public const int AuthSchemeBasic = 0;
		public const int AuthSchemeDigest = 1;
		public const int AuthSchemeProprietary = 2;
		public const int AuthSchemeNone = 3;
		public const int AuthSchemeNtlm = 4;
		public const int AuthSchemeNegotiate = 5;
		public const int AuthSchemeFormBased = 6;
		public const int AuthSchemeSharePoint = 7;
		/// <summary>
		/// Created in the constructor and released and set to null in Dispose. Every getter, setter
		/// and action in the class dereferences it without a null check, so calling any of them
		/// after Dispose throws NullReferenceException.
		/// </summary>
		private PermissionsServiceClient serviceClient;
		/// <summary>
		/// May be null, either from the parameterless constructor or from SetEventListener(null).
		/// Each forwarding method at the end checks it before use, so a null listener just means
		/// events are dropped.
		/// </summary>
		private IDocumentWriter eventListener;
		
		/// <summary>
		/// Chains to the listener constructor with null, which in turn passes a null parent. As a
		/// result the instance starts with no listener and acts as its own parent.
		/// </summary>
		public ClientSettings() : this((IDocumentWriter)null)
		{
		}
		
		/// <summary>
		/// The cast to object selects the two-argument constructor, and null there makes this
		/// instance the parent passed to the client.
		/// </summary>
		public ClientSettings(IDocumentWriter listener) : this(listener, (object)null)
		{
		}
		
		/// <summary>
		/// Stores the listener first, then builds the client and applies the starting values in a
		/// fixed order. Every step after the client's construction runs on the new serviceClient.
		/// </summary>
		public ClientSettings(IDocumentWriter listener, object parent)
		{
			eventListener = listener;
			try {
				// The null check on parent means the client always receives a non-null second
				// argument: either the caller's parent or this instance.
				serviceClient = new PermissionsServiceClient(this, parent==null ? this : parent);
				// The starting scheme is 4, which is AuthSchemeNtlm. GetAuthenticationSchemeName
				// would report it as "NTLM" until a setter changes it.
				serviceClient.SetAuthMode(4);
				// SetSoapAction is the same call that SetRealm uses, so the realm starts as an
				// empty string.
				serviceClient.SetSoapAction("");
				// Sets a 60-second default in the slot that GetTimeout reads and SetTimeout
				// writes.
				serviceClient.SetTimeoutSeconds(60);
				// HasChildPath is the call SetUserDomain makes, so this starts the user domain as
				// an empty string.
				serviceClient.HasChildPath("");
				// SetUserName2 is the call SetWorkstation makes, so the workstation also starts as
				// an empty string.
				serviceClient.SetUserName2("");
			}
			catch (PgpException) { }
		}
		
		/// <summary>
		/// Safe to call more than once: the null check makes every call after the first do nothing.
		/// The event forwarders and SetEventListener keep working after Dispose because they use
		/// only eventListener.
		/// </summary>
		public void Dispose()
		{
			if (serviceClient != null) {
				serviceClient.Dispose();
				// Clearing the reference is what makes a second Dispose a no-op. It also means any
				// later property call fails on the null field instead of reaching a disposed
				// client.
				serviceClient = null;
			}
		}
		
		/// <summary>
		/// Replaces the listener used by the four forwarding methods, with effect from their next
		/// call. Passing null switches forwarding off.
		/// </summary>
		public void SetEventListener(IDocumentWriter listener)
		{
			eventListener = listener;
		}
		
		/// <summary>
		/// Returns GetCharsetModeValue from the client, which is the slot SetAuthenticationScheme
		/// writes with SetAuthMode. There is no try block here, so exceptions from the client reach
		/// the caller unwrapped.
		/// </summary>
		public int GetAuthenticationScheme()
		{
			return serviceClient.GetCharsetModeValue();
		}
		
		/// <summary>
		/// Turns the current scheme code into its name using the same table as the AuthScheme
		/// constants. For example, a stored 7 comes back as "SPONLINE", which matches
		/// AuthSchemeSharePoint.
		/// </summary>
		public string GetAuthenticationSchemeName()
		{
			try {
				int value = GetAuthenticationScheme();
				switch (value) {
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
						return "FORM_BASED";
					case 7:
						return "SPONLINE";
					default:
						// Any code outside 0 to 7, such as 9, reaches this line. The PgpException
						// is caught by the catch of this same try, so the caller sees a
						// CryptoException.
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Hands the integer straight to SetAuthMode with no range check in this class. A value
		/// outside 0 to 7 can only be rejected by the client, and otherwise it surfaces later as an
		/// error from GetAuthenticationSchemeName.
		/// </summary>
		public void SetAuthenticationScheme(int value)
		{
			try {
				serviceClient.SetAuthMode(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The inverse of GetAuthenticationSchemeName. The name is upper-cased before the switch,
		/// so "ntlm" becomes "NTLM" and then 4, and each case hands its code to
		/// SetAuthenticationScheme.
		/// </summary>
		public void SetAuthenticationSchemeName(string value)
		{
			try {
				// A null name is rejected before ToUpper can throw NullReferenceException. The
				// PgpException is then caught below and reaches the caller as a CryptoException.
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "BASIC":
						SetAuthenticationScheme(0);
						break;
					case "DIGEST":
						SetAuthenticationScheme(1);
						break;
					case "PROPRIETARY":
						SetAuthenticationScheme(2);
						break;
					case "NONE":
						SetAuthenticationScheme(3);
						break;
					case "NTLM":
						SetAuthenticationScheme(4);
						break;
					case "NEGOTIATE":
						SetAuthenticationScheme(5);
						break;
					case "FORM_BASED":
						SetAuthenticationScheme(6);
						break;
					case "SPONLINE":
						SetAuthenticationScheme(7);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Stores a null FirewallSettings on the client through SetProxySettings.
		/// </summary>
		public void ClearCertificatePolicy()
		{
			try {
				// The cast to FirewallSettings decides which SetProxySettings overload receives
				// the null. ClearCredentials uses the same method with a ProxySettings cast, so
				// the two casts reach different overloads.
				serviceClient.SetProxySettings((FirewallSettings)null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Stores a freshly constructed FirewallSettings, whatever its constructor's defaults are,
		/// in place of the current one.
		/// </summary>
		public void SetDefaultCertificatePolicy()
		{
			try {
				serviceClient.SetProxySettings(new FirewallSettings());
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads IsAutoDetect from the object the client returns from GetProxySettings. There is no
		/// try block, and the call dereferences that object directly.
		/// </summary>
		public bool IsProxyEnabled()
		{
			return serviceClient.GetProxySettings().IsAutoDetect();
		}
		
		/// <summary>
		/// Writes SetAutoDetect on the same GetProxySettings object that IsProxyEnabled reads.
		/// </summary>
		public void SetProxyEnabled(bool value)
		{
			try {
				serviceClient.GetProxySettings().SetAutoDetect(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetFirewallType from the GetProxySettings object, which is the value
		/// GetProxyTypeName translates.
		/// </summary>
		public int GetProxyType()
		{
			return serviceClient.GetProxySettings().GetFirewallType();
		}
		
		/// <summary>
		/// Codes 0 to 3 and 10 are the only ones with names. For example, 10 gives "SOCKS4A", while
		/// 4 through 9 fall to the default and throw.
		/// </summary>
		public string GetProxyTypeName()
		{
			try {
				int value = GetProxyType();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Passes the integer to SetFirewallType without checking it, so a code like 5 is accepted
		/// here and only rejected when read back by name.
		/// </summary>
		public void SetProxyType(int value)
		{
			try {
				serviceClient.GetProxySettings().SetFirewallType(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Matches case-insensitively through ToUpper. For example, "socks4a" becomes "SOCKS4A" and
		/// sets 10; that number is not next to 3 in sequence.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "NONE":
						this.SetProxyType(0);
						break;
					case "TUNNEL":
						this.SetProxyType(1);
						break;
					case "SOCKS4":
						this.SetProxyType(2);
						break;
					case "SOCKS5":
						this.SetProxyType(3);
						break;
					case "SOCKS4A":
						this.SetProxyType(10);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The host is read with GetHost and written with SetHost, both on the GetProxySettings
		/// object.
		/// </summary>
		public string GetProxyHost()
		{
			return serviceClient.GetProxySettings().GetHost();
		}
		
		public void SetProxyHost(string value)
		{
			try {
				serviceClient.GetProxySettings().SetHost(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetPassword of the GetProxySettings object. SetProxyUserName writes the same
		/// slot through SetPassword, so the two form a round trip.
		/// </summary>
		public string GetProxyUserName()
		{
			return serviceClient.GetProxySettings().GetPassword();
		}
		
		/// <summary>
		/// Writes through SetPassword, which is the slot that GetProxyUserName reads.
		/// </summary>
		public void SetProxyUserName(string value)
		{
			try {
				serviceClient.GetProxySettings().SetPassword(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The port is an int read with GetPort and written with SetPort on the GetProxySettings
		/// object. No range check is made in this class.
		/// </summary>
		public int GetProxyPort()
		{
			return serviceClient.GetProxySettings().GetPort();
		}
		
		public void SetProxyPort(int value)
		{
			try {
				serviceClient.GetProxySettings().SetPort(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetUser of the GetProxySettings object. SetProxyPassword writes that slot with
		/// SetUser, so the two form a round trip.
		/// </summary>
		public string GetProxyPassword()
		{
			return serviceClient.GetProxySettings().GetUser();
		}
		
		/// <summary>
		/// Writes through SetUser, which is the slot that GetProxyPassword reads.
		/// </summary>
		public void SetProxyPassword(string value)
		{
			try {
				serviceClient.GetProxySettings().SetUser(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns the client's IsIdle result unchanged.
		/// </summary>
		public bool IsSessionActive()
		{
			return serviceClient.IsIdle();
		}
		
		/// <summary>
		/// The session id is read with GetLocalHost and written with SetLocalHost on the client.
		/// </summary>
		public string GetSessionId()
		{
			return serviceClient.GetLocalHost();
		}
		
		public void SetSessionId(string value)
		{
			try {
				serviceClient.SetLocalHost(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The getter reads GetConfiguration, while SetRealm writes with SetSoapAction. The
		/// constructor's SetSoapAction("") is the realm's starting value.
		/// </summary>
		public string GetRealm()
		{
			return serviceClient.GetConfiguration();
		}
		
		/// <summary>
		/// Writes with SetSoapAction, the same call the constructor uses to start the realm as an
		/// empty string.
		/// </summary>
		public void SetRealm(string value)
		{
			try {
				serviceClient.SetSoapAction(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The ProxySettings cast selects the SetProxySettings overload that ClearCertificatePolicy
		/// does not use, and stores null in that slot.
		/// </summary>
		public void ClearCredentials()
		{
			try {
				serviceClient.SetProxySettings((ProxySettings)null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Stores a default-constructed ProxySettings in place of the current one.
		/// </summary>
		public void ResetCredentials()
		{
			try {
				serviceClient.SetProxySettings(new ProxySettings());
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Builds a ProxySettings from a store string and a store-type code and stores it on the
		/// client. A constructor failure that throws PgpException is wrapped like any setter
		/// failure.
		/// </summary>
		public void SetCredentials(string store, int storeType)
		{
			try {
				serviceClient.SetProxySettings(new ProxySettings(store, storeType));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The four-argument form adds subject and owner strings. All four values go to the
		/// ProxySettings constructor unchanged.
		/// </summary>
		public void SetCredentials(string store, int storeType, string subject, string owner)
		{
			try {
				serviceClient.SetProxySettings(new ProxySettings(store, storeType, subject, owner));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The proxy-authentication members use GetProxySettings2, a different accessor from the
		/// proxy members above. This one reads GetSchemeIndex.
		/// </summary>
		public int GetProxyAuthenticationScheme()
		{
			return serviceClient.GetProxySettings2().GetSchemeIndex();
		}
		
		/// <summary>
		/// Only codes 0 to 5 have names here. Codes 6 and 7, which GetAuthenticationSchemeName
		/// accepts, fall to the default, so a stored 6 ends as a CryptoException.
		/// </summary>
		public string GetProxyAuthenticationSchemeName()
		{
			try {
				int value = this.GetProxyAuthenticationScheme();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Passes any int to SetSchemeIndex without checking it, so a value the name getter rejects
		/// can still be stored.
		/// </summary>
		public void SetProxyAuthenticationScheme(int value)
		{
			try {
				serviceClient.GetProxySettings2().SetSchemeIndex(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Accepts six names, "BASIC" through "NEGOTIATE", mapped to 0 to 5. "FORM_BASED" and
		/// "SPONLINE" reach the default case and are rejected.
		/// </summary>
		public void SetProxyAuthenticationSchemeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "BASIC":
						this.SetProxyAuthenticationScheme(0);
						break;
					case "DIGEST":
						this.SetProxyAuthenticationScheme(1);
						break;
					case "PROPRIETARY":
						this.SetProxyAuthenticationScheme(2);
						break;
					case "NONE":
						this.SetProxyAuthenticationScheme(3);
						break;
					case "NTLM":
						this.SetProxyAuthenticationScheme(4);
						break;
					case "NEGOTIATE":
						this.SetProxyAuthenticationScheme(5);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads IsAutoDetect on the GetProxySettings2 object, the same flag
		/// SetProxyAuthenticationEnabled writes.
		/// </summary>
		public bool IsProxyAuthenticationEnabled()
		{
			return serviceClient.GetProxySettings2().IsAutoDetect();
		}
		
		public void SetProxyAuthenticationEnabled(bool value)
		{
			try {
				serviceClient.GetProxySettings2().SetAutoDetect(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetPassword of the GetProxySettings2 object. SetProxyAuthenticationDomain writes
		/// that slot through SetPassword.
		/// </summary>
		public string GetProxyAuthenticationDomain()
		{
			return serviceClient.GetProxySettings2().GetPassword();
		}
		
		public void SetProxyAuthenticationDomain(string value)
		{
			try {
				serviceClient.GetProxySettings2().SetPassword(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetPort of the GetProxySettings2 object. SetProxyAuthenticationRetryCount writes
		/// the same slot through SetPort.
		/// </summary>
		public int GetProxyAuthenticationRetryCount()
		{
			return serviceClient.GetProxySettings2().GetPort();
		}
		
		public void SetProxyAuthenticationRetryCount(int value)
		{
			try {
				serviceClient.GetProxySettings2().SetPort(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetHost of the GetProxySettings2 object, which SetProxyAuthenticationUserName
		/// writes through SetHost.
		/// </summary>
		public string GetProxyAuthenticationUserName()
		{
			return serviceClient.GetProxySettings2().GetHost();
		}
		
		public void SetProxyAuthenticationUserName(string value)
		{
			try {
				serviceClient.GetProxySettings2().SetHost(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetAuthType on the GetProxySettings2 object, the code that
		/// GetProxyAuthenticationModeName translates.
		/// </summary>
		public int GetProxyAuthenticationMode()
		{
			return serviceClient.GetProxySettings2().GetAuthType();
		}
		
		/// <summary>
		/// Maps 0 to 3 to "AUTOMATIC", "ALWAYS", "NEVER" and "TUNNEL". Any other code, such as 4,
		/// throws and is wrapped as CryptoException.
		/// </summary>
		public string GetProxyAuthenticationModeName()
		{
			try {
				int value = GetProxyAuthenticationMode();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetProxyAuthenticationMode(int value)
		{
			try {
				serviceClient.GetProxySettings2().SetAuthType(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Upper-cases the name and sets the matching code. For example, "never" sets 2; a name
		/// outside the four listed is rejected.
		/// </summary>
		public void SetProxyAuthenticationModeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "AUTOMATIC":
						this.SetProxyAuthenticationMode(0);
						break;
					case "ALWAYS":
						this.SetProxyAuthenticationMode(1);
						break;
					case "NEVER":
						this.SetProxyAuthenticationMode(2);
						break;
					case "TUNNEL":
						this.SetProxyAuthenticationMode(3);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetUserName of the GetProxySettings2 object. SetProxyAuthenticationPassword
		/// writes that slot with SetUserName.
		/// </summary>
		public string GetProxyAuthenticationPassword()
		{
			return serviceClient.GetProxySettings2().GetUserName();
		}
		
		public void SetProxyAuthenticationPassword(string value)
		{
			try {
				serviceClient.GetProxySettings2().SetUserName(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The client-certificate group writes the slot behind SetServerCertificate and
		/// GetServerCertificate. Clearing stores null in that slot.
		/// </summary>
		public void ClearClientCertificate()
		{
			try {
				serviceClient.SetServerCertificate(null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Stores a CertificateManager2 built with no arguments in place of the current client
		/// certificate.
		/// </summary>
		public void ResetClientCertificate()
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2());
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Builds the certificate object from a single store string.
		/// </summary>
		public void SetClientCertificate(string store)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(store));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The array is cloned before it is handed on, so later changes to the caller's array do
		/// not reach the stored object. A null array stays null.
		/// </summary>
		public void SetClientCertificate(byte[] certificateData)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetClientCertificate(int storeType, string store, string subject, string owner)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, store, subject, owner));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetClientCertificate(int storeType, string store, string subject, string owner, string password)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, store, subject, owner, password));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Store, subject and certificate bytes go to the constructor; only the byte array is
		/// cloned, and a null array is passed through as null.
		/// </summary>
		public void SetClientCertificate(int storeType, string store, string subject, byte[] certificateData)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, store, subject, certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The store comes in as bytes instead of a string. It is cloned, or passed as null, before
		/// construction.
		/// </summary>
		public void SetClientCertificate(int storeType, byte[] storeData, string subject, string owner)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, owner));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetClientCertificate(int storeType, byte[] storeData, string subject, string owner, string password)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, owner, password));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Each array is cloned on its own check, so either one may be null while the other is
		/// copied.
		/// </summary>
		public void SetClientCertificate(int storeType, byte[] storeData, string subject, byte[] certificateData)
		{
			try {
				serviceClient.SetServerCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Every client-certificate getter below reads from GetServerCertificate without a try
		/// block. This one returns GetNotAfter.
		/// </summary>
		public string GetClientCertificateName()
		{
			return serviceClient.GetServerCertificate().GetNotAfter();
		}
		
		/// <summary>
		/// Returns GetPublicBytes without cloning it in this class. The setters below write the
		/// data through SetKeyData.
		/// </summary>
		public byte[] GetClientCertificateData()
		{
			return serviceClient.GetServerCertificate().GetPublicBytes();
		}
		
		public void SetClientCertificateData(byte[] value)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Hands StringHelper.Slice the buffer together with the offset and length, and passes the
		/// result to SetKeyData. No bounds check happens in this class.
		/// </summary>
		public void SetClientCertificateData(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Converts the string with StringHelper.ToBytes and writes the result through the same
		/// SetKeyData call as the array overloads.
		/// </summary>
		public void SetClientCertificateDataFromString(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetNotBefore. SetClientCertificatePath writes through SetExtKeyUsage, which is
		/// the slot GetClientCertificatePassword reads.
		/// </summary>
		public string GetClientCertificatePath()
		{
			return serviceClient.GetServerCertificate().GetNotBefore();
		}
		
		public string GetClientCertificatePassword()
		{
			return serviceClient.GetServerCertificate().GetExtKeyUsage();
		}
		
		/// <summary>
		/// Writes with SetExtKeyUsage, the accessor that GetClientCertificatePassword reads.
		/// </summary>
		public void SetClientCertificatePath(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetMd5Fingerprint of the client certificate object.
		/// </summary>
		public string GetClientCertificateSubject()
		{
			return serviceClient.GetServerCertificate().GetMd5Fingerprint();
		}
		
		/// <summary>
		/// Returns GetCommonName of the client certificate object.
		/// </summary>
		public string GetClientCertificateIssuer()
		{
			return serviceClient.GetServerCertificate().GetCommonName();
		}
		
		/// <summary>
		/// Returns GetPrivateKeyExport of the client certificate object.
		/// </summary>
		public string GetClientCertificateFingerprint()
		{
			return serviceClient.GetServerCertificate().GetPrivateKeyExport();
		}
		
		/// <summary>
		/// Returns HasPrivateKey of the client certificate object.
		/// </summary>
		public bool HasClientCertificatePrivateKey()
		{
			return serviceClient.GetServerCertificate().HasPrivateKey();
		}
		
		/// <summary>
		/// Returns GetPrivateKeyInfo of the client certificate object.
		/// </summary>
		public string GetClientCertificateNotBefore()
		{
			return serviceClient.GetServerCertificate().GetPrivateKeyInfo();
		}
		
		/// <summary>
		/// Returns GetPrivateKeyExportXml of the client certificate object.
		/// </summary>
		public string GetClientCertificateNotAfter()
		{
			return serviceClient.GetServerCertificate().GetPrivateKeyExportXml();
		}
		
		/// <summary>
		/// Returns GetKeyAlgorithmName of the client certificate object.
		/// </summary>
		public string GetClientCertificateSerialNumber()
		{
			return serviceClient.GetServerCertificate().GetKeyAlgorithmName();
		}
		
		/// <summary>
		/// Passes the value to SetStorePasswordIfOpen on the client certificate object. Whether it
		/// is stored depends on that method.
		/// </summary>
		public void SetClientCertificateSubject(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetVersion, an int, from the client certificate object.
		/// </summary>
		public int GetClientCertificateKeyLength()
		{
			return serviceClient.GetServerCertificate().GetVersion();
		}
		
		/// <summary>
		/// Returns GetSerialNumber of the client certificate object.
		/// </summary>
		public string GetClientCertificateProvider()
		{
			return serviceClient.GetServerCertificate().GetSerialNumber();
		}
		
		/// <summary>
		/// Returns GetSignature of the client certificate object.
		/// </summary>
		public string GetClientCertificateKeyAlgorithm()
		{
			return serviceClient.GetServerCertificate().GetSignature();
		}
		
		/// <summary>
		/// Returns GetCertData without copying. The three SetClientCertificatePassword overloads
		/// all write this slot with SetCertData.
		/// </summary>
		public byte[] GetClientCertificatePublicKey()
		{
			return serviceClient.GetServerCertificate().GetCertData();
		}
		
		/// <summary>
		/// Clones the array before SetCertData, so a null array is passed as null.
		/// </summary>
		public void SetClientCertificatePassword(byte[] value)
		{
			try {
				serviceClient.GetServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Hands StringHelper.Slice the buffer, offset and length, and passes the result to
		/// SetCertData.
		/// </summary>
		public void SetClientCertificatePassword(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetServerCertificate().SetCertData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Converts the string with StringHelper.ToBytes and writes it through SetCertData.
		/// </summary>
		public void SetClientCertificatePassword(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetStorePassword; SetClientCertificateAlias writes the same slot with
		/// SetStorePassword.
		/// </summary>
		public string GetClientCertificateAlias()
		{
			return serviceClient.GetServerCertificate().GetStorePassword();
		}
		
		public void SetClientCertificateAlias(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetStorePassword(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetClientCertificateStoreType()
		{
			return serviceClient.GetServerCertificate().GetStoreType();
		}
		
		/// <summary>
		/// The same 24-entry table is used for the server and CA store types: codes 0 to 22 and
		/// then 99 for "AUTO". For example, 23 through 98 all fall to the default and throw.
		/// </summary>
		public string GetClientCertificateStoreTypeName()
		{
			try {
				int value = GetClientCertificateStoreType();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Passes the code to SetStoreType unchecked, so the name getter may later reject a stored
		/// value.
		/// </summary>
		public void SetClientCertificateStoreType(int value)
		{
			try {
				serviceClient.GetServerCertificate().SetStoreType(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Upper-cases the name and looks it up in the same table as the getter. For example,
		/// "auto" sets 99, "pfxfile" sets 2, and an unknown name becomes a CryptoException.
		/// </summary>
		public void SetClientCertificateStoreTypeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "USER":
						SetClientCertificateStoreType(0);
						break;
					case "MACHINE":
						SetClientCertificateStoreType(1);
						break;
					case "PFXFILE":
						SetClientCertificateStoreType(2);
						break;
					case "PFXBLOB":
						SetClientCertificateStoreType(3);
						break;
					case "JKSFILE":
						SetClientCertificateStoreType(4);
						break;
					case "JKSBLOB":
						SetClientCertificateStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetClientCertificateStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetClientCertificateStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetClientCertificateStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetClientCertificateStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetClientCertificateStoreType(10);
						break;
					case "P7BFILE":
						SetClientCertificateStoreType(11);
						break;
					case "P7BBLOB":
						SetClientCertificateStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetClientCertificateStoreType(13);
						break;
					case "PPKFILE":
						SetClientCertificateStoreType(14);
						break;
					case "PPKBLOB":
						SetClientCertificateStoreType(15);
						break;
					case "XMLFILE":
						SetClientCertificateStoreType(16);
						break;
					case "XMLBLOB":
						SetClientCertificateStoreType(17);
						break;
					case "JWKFILE":
						SetClientCertificateStoreType(18);
						break;
					case "JWKBLOB":
						SetClientCertificateStoreType(19);
						break;
					case "SECURITY_KEY":
						SetClientCertificateStoreType(20);
						break;
					case "BCFKSFILE":
						SetClientCertificateStoreType(21);
						break;
					case "BCFKSBLOB":
						SetClientCertificateStoreType(22);
						break;
					case "AUTO":
						SetClientCertificateStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetSubjectNameText, while SetClientCertificateStoreName writes through
		/// SetKeyAlias.
		/// </summary>
		public string GetClientCertificateStoreName()
		{
			return serviceClient.GetServerCertificate().GetSubjectNameText();
		}
		
		public void SetClientCertificateStoreName(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetSubjectAltNames of the client certificate object.
		/// </summary>
		public string GetClientCertificateUsage()
		{
			return serviceClient.GetServerCertificate().GetSubjectAltNames();
		}
		
		/// <summary>
		/// Returns GetSubjectKeyHash of the client certificate object.
		/// </summary>
		public string GetClientCertificateFriendlyName()
		{
			return serviceClient.GetServerCertificate().GetSubjectKeyHash();
		}
		
		/// <summary>
		/// Returns GetSubjectText. SetClientCertificateOwner writes through SetKeyUsageName, which
		/// is the slot GetClientCertificateKeyUsage reads.
		/// </summary>
		public string GetClientCertificateOwner()
		{
			return serviceClient.GetServerCertificate().GetSubjectText();
		}
		
		/// <summary>
		/// Returns GetIssuerHash of the client certificate object.
		/// </summary>
		public string GetClientCertificateVersion()
		{
			return serviceClient.GetServerCertificate().GetIssuerHash();
		}
		
		public string GetClientCertificateKeyUsage()
		{
			return serviceClient.GetServerCertificate().GetKeyUsageName();
		}
		
		/// <summary>
		/// Writes with SetKeyUsageName, the accessor that GetClientCertificateKeyUsage reads back.
		/// </summary>
		public void SetClientCertificateOwner(string value)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// The flags are an int read with GetKeyUsageFlags and written with SetKeyUsageFlags on the
		/// client certificate object.
		/// </summary>
		public int GetClientCertificateFlags()
		{
			return serviceClient.GetServerCertificate().GetKeyUsageFlags();
		}
		
		public void SetClientCertificateFlags(int value)
		{
			try {
				serviceClient.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetSignatureAlgorithm of the client certificate object.
		/// </summary>
		public string GetClientCertificateExtensions()
		{
			return serviceClient.GetServerCertificate().GetSignatureAlgorithm();
		}
		
		/// <summary>
		/// The server-certificate group mirrors the client group member for member, but uses
		/// SetTrustedCertificate and GetTrustedCertificate. Clearing stores null there.
		/// </summary>
		public void ClearServerCertificate()
		{
			try {
				serviceClient.SetTrustedCertificate(null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Stores a CertificateManager2 built with no arguments as the trusted certificate.
		/// </summary>
		public void ResetServerCertificate()
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2());
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(string store)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(store));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Clones the bytes before construction, as SetClientCertificate does; a null array stays
		/// null.
		/// </summary>
		public void SetServerCertificate(byte[] certificateData)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(int storeType, string store, string subject, string owner)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, store, subject, owner));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(int storeType, string store, string subject, string owner, string password)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, store, subject, owner, password));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(int storeType, string store, string subject, byte[] certificateData)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, store, subject, certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(int storeType, byte[] storeData, string subject, string owner)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, owner));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificate(int storeType, byte[] storeData, string subject, string owner, string password)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, owner, password));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Clones the store bytes and the certificate bytes each on its own null check before
		/// construction.
		/// </summary>
		public void SetServerCertificate(int storeType, byte[] storeData, string subject, byte[] certificateData)
		{
			try {
				serviceClient.SetTrustedCertificate(new CertificateManager2(storeType, storeData != null ? (byte[])storeData.Clone() : null, subject, certificateData != null ? (byte[])certificateData.Clone() : null));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Server-certificate getters read GetTrustedCertificate without a try block. This one
		/// returns GetNotAfter.
		/// </summary>
		public string GetServerCertificateName()
		{
			return serviceClient.GetTrustedCertificate().GetNotAfter();
		}
		
		public byte[] GetServerCertificateData()
		{
			return serviceClient.GetTrustedCertificate().GetPublicBytes();
		}
		
		/// <summary>
		/// Clones the array and writes it with SetKeyData on the trusted certificate object.
		/// </summary>
		public void SetServerCertificateData(byte[] value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Hands StringHelper.Slice the buffer, offset and length, and writes the result with
		/// SetKeyData.
		/// </summary>
		public void SetServerCertificateData(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificateDataFromString(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns GetNotBefore. SetServerCertificatePath writes the slot that
		/// GetServerCertificatePassword reads, through SetExtKeyUsage.
		/// </summary>
		public string GetServerCertificatePath()
		{
			return serviceClient.GetTrustedCertificate().GetNotBefore();
		}
		
		public string GetServerCertificatePassword()
		{
			return serviceClient.GetTrustedCertificate().GetExtKeyUsage();
		}
		
		public void SetServerCertificatePath(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetServerCertificateSubject()
		{
			return serviceClient.GetTrustedCertificate().GetMd5Fingerprint();
		}
		
		public string GetServerCertificateIssuer()
		{
			return serviceClient.GetTrustedCertificate().GetCommonName();
		}
		
		public string GetServerCertificateFingerprint()
		{
			return serviceClient.GetTrustedCertificate().GetPrivateKeyExport();
		}
		
		public bool HasServerCertificatePrivateKey()
		{
			return serviceClient.GetTrustedCertificate().HasPrivateKey();
		}
		
		public string GetServerCertificateNotBefore()
		{
			return serviceClient.GetTrustedCertificate().GetPrivateKeyInfo();
		}
		
		public string GetServerCertificateNotAfter()
		{
			return serviceClient.GetTrustedCertificate().GetPrivateKeyExportXml();
		}
		
		public string GetServerCertificateSerialNumber()
		{
			return serviceClient.GetTrustedCertificate().GetKeyAlgorithmName();
		}
		
		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the trusted certificate object.
		/// </summary>
		public void SetServerCertificateSubject(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetServerCertificateKeyLength()
		{
			return serviceClient.GetTrustedCertificate().GetVersion();
		}
		
		public string GetServerCertificateProvider()
		{
			return serviceClient.GetTrustedCertificate().GetSerialNumber();
		}
		
		public string GetServerCertificateKeyAlgorithm()
		{
			return serviceClient.GetTrustedCertificate().GetSignature();
		}
		
		/// <summary>
		/// Returns GetCertData, which the SetServerCertificatePassword overloads write through
		/// SetCertData.
		/// </summary>
		public byte[] GetServerCertificatePublicKey()
		{
			return serviceClient.GetTrustedCertificate().GetCertData();
		}
		
		/// <summary>
		/// Clones the array, or passes null, before SetCertData.
		/// </summary>
		public void SetServerCertificatePassword(byte[] value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificatePassword(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetTrustedCertificate().SetCertData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetServerCertificatePassword(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Read with GetStorePassword and written by SetServerCertificateAlias with
		/// SetStorePassword.
		/// </summary>
		public string GetServerCertificateAlias()
		{
			return serviceClient.GetTrustedCertificate().GetStorePassword();
		}
		
		public void SetServerCertificateAlias(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetStorePassword(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetServerCertificateStoreType()
		{
			return serviceClient.GetTrustedCertificate().GetStoreType();
		}
		
		/// <summary>
		/// Same table as GetClientCertificateStoreTypeName, applied to the trusted certificate's
		/// store type. For example, 99 gives "AUTO" and 30 throws.
		/// </summary>
		public string GetServerCertificateStoreTypeName()
		{
			try {
				int value = this.GetServerCertificateStoreType();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Passes the code to SetStoreType on the trusted certificate object without a range check.
		/// </summary>
		public void SetServerCertificateStoreType(int value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetStoreType(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Looks the upper-cased name up in the 24-entry table and sets its code on the trusted
		/// certificate object.
		/// </summary>
		public void SetServerCertificateStoreTypeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "USER":
						SetServerCertificateStoreType(0);
						break;
					case "MACHINE":
						SetServerCertificateStoreType(1);
						break;
					case "PFXFILE":
						SetServerCertificateStoreType(2);
						break;
					case "PFXBLOB":
						SetServerCertificateStoreType(3);
						break;
					case "JKSFILE":
						SetServerCertificateStoreType(4);
						break;
					case "JKSBLOB":
						SetServerCertificateStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetServerCertificateStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetServerCertificateStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetServerCertificateStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetServerCertificateStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetServerCertificateStoreType(10);
						break;
					case "P7BFILE":
						SetServerCertificateStoreType(11);
						break;
					case "P7BBLOB":
						SetServerCertificateStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetServerCertificateStoreType(13);
						break;
					case "PPKFILE":
						SetServerCertificateStoreType(14);
						break;
					case "PPKBLOB":
						SetServerCertificateStoreType(15);
						break;
					case "XMLFILE":
						SetServerCertificateStoreType(16);
						break;
					case "XMLBLOB":
						SetServerCertificateStoreType(17);
						break;
					case "JWKFILE":
						SetServerCertificateStoreType(18);
						break;
					case "JWKBLOB":
						SetServerCertificateStoreType(19);
						break;
					case "SECURITY_KEY":
						SetServerCertificateStoreType(20);
						break;
					case "BCFKSFILE":
						SetServerCertificateStoreType(21);
						break;
					case "BCFKSBLOB":
						SetServerCertificateStoreType(22);
						break;
					case "AUTO":
						SetServerCertificateStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetSubjectNameText, while the setter below writes with SetKeyAlias.
		/// </summary>
		public string GetServerCertificateStoreName()
		{
			return serviceClient.GetTrustedCertificate().GetSubjectNameText();
		}
		
		public void SetServerCertificateStoreName(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetServerCertificateUsage()
		{
			return serviceClient.GetTrustedCertificate().GetSubjectAltNames();
		}
		
		public string GetServerCertificateFriendlyName()
		{
			return serviceClient.GetTrustedCertificate().GetSubjectKeyHash();
		}
		
		public string GetServerCertificateOwner()
		{
			return serviceClient.GetTrustedCertificate().GetSubjectText();
		}
		
		public string GetServerCertificateVersion()
		{
			return serviceClient.GetTrustedCertificate().GetIssuerHash();
		}
		
		public string GetServerCertificateKeyUsage()
		{
			return serviceClient.GetTrustedCertificate().GetKeyUsageName();
		}
		
		/// <summary>
		/// Writes with SetKeyUsageName, which GetServerCertificateKeyUsage reads back.
		/// </summary>
		public void SetServerCertificateOwner(string value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetServerCertificateFlags()
		{
			return serviceClient.GetTrustedCertificate().GetKeyUsageFlags();
		}
		
		/// <summary>
		/// Writes the int with SetKeyUsageFlags; GetServerCertificateFlags reads it back with
		/// GetKeyUsageFlags.
		/// </summary>
		public void SetServerCertificateFlags(int value)
		{
			try {
				serviceClient.GetTrustedCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetServerCertificateExtensions()
		{
			return serviceClient.GetTrustedCertificate().GetSignatureAlgorithm();
		}
		
		/// <summary>
		/// There is no setter that replaces the CA certificate object; all CA members work on the
		/// object returned by GetPeerCertificate.
		/// </summary>
		public string GetCaCertificateName()
		{
			// Every CA member below calls GetRemoteCertificate on the client, and no member of
			// this class replaces that object. This one returns GetNotAfter.
			return serviceClient.GetRemoteCertificate().GetNotAfter();
		}
		
		public byte[] GetCaCertificateData()
		{
			return serviceClient.GetRemoteCertificate().GetPublicBytes();
		}
		
		/// <summary>
		/// Clones the array, or passes null, before SetKeyData on the remote certificate object.
		/// </summary>
		public void SetCaCertificateData(byte[] value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Hands StringHelper.Slice the buffer, offset and length, and writes the result with
		/// SetKeyData.
		/// </summary>
		public void SetCaCertificateData(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Converts the string with StringHelper.ToBytes and writes it through SetKeyData.
		/// </summary>
		public void SetCaCertificateDataFromString(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificatePath()
		{
			return serviceClient.GetRemoteCertificate().GetNotBefore();
		}
		
		public string GetCaCertificatePassword()
		{
			return serviceClient.GetRemoteCertificate().GetExtKeyUsage();
		}
		
		/// <summary>
		/// Writes with SetExtKeyUsage, the slot GetCaCertificatePassword reads, while
		/// GetCaCertificatePath reads GetNotBefore.
		/// </summary>
		public void SetCaCertificatePath(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetExtKeyUsage(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificateSubject()
		{
			return serviceClient.GetRemoteCertificate().GetMd5Fingerprint();
		}
		
		public string GetCaCertificateIssuer()
		{
			return serviceClient.GetRemoteCertificate().GetCommonName();
		}
		
		public string GetCaCertificateFingerprint()
		{
			return serviceClient.GetRemoteCertificate().GetPrivateKeyExport();
		}
		
		public bool HasCaCertificatePrivateKey()
		{
			return serviceClient.GetRemoteCertificate().HasPrivateKey();
		}
		
		public string GetCaCertificateNotBefore()
		{
			return serviceClient.GetRemoteCertificate().GetPrivateKeyInfo();
		}
		
		public string GetCaCertificateNotAfter()
		{
			return serviceClient.GetRemoteCertificate().GetPrivateKeyExportXml();
		}
		
		public string GetCaCertificateSerialNumber()
		{
			return serviceClient.GetRemoteCertificate().GetKeyAlgorithmName();
		}
		
		/// <summary>
		/// Forwards to SetStorePasswordIfOpen on the remote certificate object.
		/// </summary>
		public void SetCaCertificateSubject(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetCaCertificateKeyLength()
		{
			return serviceClient.GetRemoteCertificate().GetVersion();
		}
		
		public string GetCaCertificateProvider()
		{
			return serviceClient.GetRemoteCertificate().GetSerialNumber();
		}
		
		public string GetCaCertificateKeyAlgorithm()
		{
			return serviceClient.GetRemoteCertificate().GetSignature();
		}
		
		public byte[] GetCaCertificatePublicKey()
		{
			return serviceClient.GetRemoteCertificate().GetCertData();
		}
		
		/// <summary>
		/// Clones the array before SetCertData; GetCaCertificatePublicKey reads that slot back with
		/// GetCertData.
		/// </summary>
		public void SetCaCertificatePassword(byte[] value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetCaCertificatePassword(byte[] buffer, int offset, int length)
		{
			try {
				serviceClient.GetRemoteCertificate().SetCertData(StringHelper.Slice(buffer, offset, length));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetCaCertificatePassword(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificateAlias()
		{
			return serviceClient.GetRemoteCertificate().GetStorePassword();
		}
		
		/// <summary>
		/// Writes with SetStorePassword, which GetCaCertificateAlias reads.
		/// </summary>
		public void SetCaCertificateAlias(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetStorePassword(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetCaCertificateStoreType()
		{
			return serviceClient.GetRemoteCertificate().GetStoreType();
		}
		
		/// <summary>
		/// Uses the same 24-entry store-type table as the client and server groups, on the remote
		/// certificate object's store type.
		/// </summary>
		public string GetCaCertificateStoreTypeName()
		{
			try {
				int value = GetCaCertificateStoreType();
				switch (value) {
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
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public void SetCaCertificateStoreType(int value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetStoreType(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Same lookup as the other store-type name setters. An unknown or null name ends as
		/// CryptoException.
		/// </summary>
		public void SetCaCertificateStoreTypeName(string value)
		{
			try {
				if (value == null) throw new PgpException("The Enum string value can't be null.");
				switch (value.ToUpper()) {
					case "USER":
						this.SetCaCertificateStoreType(0);
						break;
					case "MACHINE":
						this.SetCaCertificateStoreType(1);
						break;
					case "PFXFILE":
						this.SetCaCertificateStoreType(2);
						break;
					case "PFXBLOB":
						this.SetCaCertificateStoreType(3);
						break;
					case "JKSFILE":
						this.SetCaCertificateStoreType(4);
						break;
					case "JKSBLOB":
						this.SetCaCertificateStoreType(5);
						break;
					case "PEMKEY_FILE":
						this.SetCaCertificateStoreType(6);
						break;
					case "PEMKEY_BLOB":
						this.SetCaCertificateStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetCaCertificateStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetCaCertificateStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetCaCertificateStoreType(10);
						break;
					case "P7BFILE":
						this.SetCaCertificateStoreType(11);
						break;
					case "P7BBLOB":
						this.SetCaCertificateStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetCaCertificateStoreType(13);
						break;
					case "PPKFILE":
						this.SetCaCertificateStoreType(14);
						break;
					case "PPKBLOB":
						this.SetCaCertificateStoreType(15);
						break;
					case "XMLFILE":
						this.SetCaCertificateStoreType(16);
						break;
					case "XMLBLOB":
						this.SetCaCertificateStoreType(17);
						break;
					case "JWKFILE":
						this.SetCaCertificateStoreType(18);
						break;
					case "JWKBLOB":
						this.SetCaCertificateStoreType(19);
						break;
					case "SECURITY_KEY":
						this.SetCaCertificateStoreType(20);
						break;
					case "BCFKSFILE":
						this.SetCaCertificateStoreType(21);
						break;
					case "BCFKSBLOB":
						this.SetCaCertificateStoreType(22);
						break;
					case "AUTO":
						this.SetCaCertificateStoreType(99);
						break;
					default:
						throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificateStoreName()
		{
			return serviceClient.GetRemoteCertificate().GetSubjectNameText();
		}
		
		/// <summary>
		/// Writes with SetKeyAlias, while GetCaCertificateStoreName reads GetSubjectNameText.
		/// </summary>
		public void SetCaCertificateStoreName(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyAlias(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificateUsage()
		{
			return serviceClient.GetRemoteCertificate().GetSubjectAltNames();
		}
		
		public string GetCaCertificateFriendlyName()
		{
			return serviceClient.GetRemoteCertificate().GetSubjectKeyHash();
		}
		
		public string GetCaCertificateOwner()
		{
			return serviceClient.GetRemoteCertificate().GetSubjectText();
		}
		
		public string GetCaCertificateVersion()
		{
			return serviceClient.GetRemoteCertificate().GetIssuerHash();
		}
		
		public string GetCaCertificateKeyUsage()
		{
			return serviceClient.GetRemoteCertificate().GetKeyUsageName();
		}
		
		/// <summary>
		/// Writes with SetKeyUsageName, which GetCaCertificateKeyUsage reads back.
		/// </summary>
		public void SetCaCertificateOwner(string value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyUsageName(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public int GetCaCertificateFlags()
		{
			return serviceClient.GetRemoteCertificate().GetKeyUsageFlags();
		}
		
		/// <summary>
		/// Writes the flags int with SetKeyUsageFlags on the remote certificate object.
		/// </summary>
		public void SetCaCertificateFlags(int value)
		{
			try {
				serviceClient.GetRemoteCertificate().SetKeyUsageFlags(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		public string GetCaCertificateExtensions()
		{
			return serviceClient.GetRemoteCertificate().GetSignatureAlgorithm();
		}
		
		/// <summary>
		/// Reads the seconds value that the constructor starts at 60.
		/// </summary>
		public int GetTimeout()
		{
			return serviceClient.GetTimeoutSeconds();
		}
		
		/// <summary>
		/// Writes with SetTimeoutSeconds, the same call the constructor makes with 60. No range
		/// check happens here.
		/// </summary>
		public void SetTimeout(int value)
		{
			try {
				serviceClient.SetTimeoutSeconds(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Reads GetSyncLock. The setter writes with HasChildPath, which the constructor also uses
		/// with an empty string.
		/// </summary>
		public string GetUserDomain()
		{
			return serviceClient.GetSyncLock();
		}
		
		public void SetUserDomain(string value)
		{
			try {
				serviceClient.HasChildPath(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns the string from IsReady. SetWorkstation writes with SetUserName2, which the
		/// constructor starts as empty.
		/// </summary>
		public string GetWorkstation()
		{
			return serviceClient.IsReady();
		}
		
		public void SetWorkstation(string value)
		{
			try {
				serviceClient.SetUserName2(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Returns whatever ApplyConfig returns for the given string. A PgpException from it
		/// becomes CryptoException.
		/// </summary>
		public string ResolveValue(string value)
		{
			try {
				return serviceClient.ApplyConfig(value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Performs the client's PauseBriefly call. A PgpException from it is rethrown as
		/// CryptoException.
		/// </summary>
		public void Connect()
		{
			try {
				serviceClient.PauseBriefly();
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Performs the client's Interrupt call, with the same exception wrapping as Connect.
		/// </summary>
		public void Disconnect()
		{
			try {
				serviceClient.Interrupt();
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Passes the name and value pair to AddHeader without checking either one.
		/// </summary>
		public void AddCustomHeader(string name, string value)
		{
			try {
				serviceClient.AddHeader(name, value);
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// Calls IsPlatformSecurityEnabled on the client and returns nothing to the caller.
		/// </summary>
		public void ResetSession()
		{
			try {
				serviceClient.IsPlatformSecurityEnabled();
			}
			catch (PgpException ex) { throw new CryptoException(ex); }
		}
		
		/// <summary>
		/// This and the next three methods are virtual, so a subclass can replace the forwarding.
		/// Each one is a no-op while eventListener is null; this one passes code and message to
		/// WriteDocumentCode.
		/// </summary>
		public virtual void OnProgress(int code, string message)
		{
			if (eventListener != null) {
				eventListener.WriteDocumentCode(code, message);
			}
		}
		
		/// <summary>
		/// Passes all five arguments, in the same order, to WriteDocumentEntry.
		/// </summary>
		public virtual void OnResponse(string name, int code, bool first, bool second, string text)
		{
			if (eventListener != null) {
				eventListener.WriteDocumentEntry(name, code, first, second, text);
			}
		}
		
		/// <summary>
		/// Passes the data array and flags array to WriteDocumentBlock without copying them, unlike
		/// the certificate setters above.
		/// </summary>
		public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (eventListener != null) {
				eventListener.WriteDocumentBlock(data, first, second, third, flags);
			}
		}
		
		/// <summary>
		/// Passes the message to WriteDocumentName when a listener is set.
		/// </summary>
		public virtual void ForwardMessage(string message)
		{
			if (eventListener != null) {
				eventListener.WriteDocumentName(message);
			}
		}
		
	}
}
#pragma warning restore
