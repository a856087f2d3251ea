/*
 * Adapts one SharePointDocumentClient, held in the engine field, into a flat API of integer,
 * string and byte-array getters, setters and operations. Most members make exactly one call into
 * the engine or into an object it returns. The Name variants translate between upper-case words
 * and the integer codes the engine stores, and each has its own table. The constructor builds the
 * engine with this object as its first argument and writes a fixed set of defaults. The virtual On
 * and Forward methods pass their arguments unchanged to whichever IRecordStore the sink field
 * holds at call time. After Dispose the engine field is null, so any later getter, setter or
 * operation throws NullReferenceException.
 */
using System;
using System.IO;

namespace Ixvazo
{
	 /// <summary>
	 /// Wraps one SharePointDocumentClient and exposes its settings and operations as plain get and set
	 /// methods. Every setter and every operation catches PgpException and rethrows it as
	 /// CryptoException, so callers only need to handle that one type. Plain getters do no
	 /// wrapping, so whatever they throw reaches the caller unchanged. The component also receives
	 /// the engine's events and forwards them to the current IRecordStore.
	 /// </summary>
	 internal class SharePointComponent : IRequestHandler2, IEntrySink, IBaseWriter2, IDisposable
	 {
		 /// <summary>
		 /// These codes are the ones GetAuthSchemeName and SetAuthSchemeName translate, from 0 for
		 /// BASIC to 7 for SPONLINE. AuthNtlm, 4, is the mode the constructor passes to
		 /// SetAuthMode. The proxy scheme methods accept only codes 0 to 5, so AuthFormBased and
		 /// AuthSpOnline have no proxy equivalent.
		 /// </summary>
		 public const int AuthBasic = 0;
		 public const int AuthDigest = 1;
		 public const int AuthProprietary = 2;
		 public const int AuthNone = 3;
		 public const int AuthNtlm = 4;
		 public const int AuthNegotiate = 5;
		 public const int AuthFormBased = 6;
		 public const int AuthSpOnline = 7;
		 /// <summary>
		 /// Assigned only in the constructor and set to null by Dispose. Every getter, setter and
		 /// operation dereferences it without a null check, so it must be non-null for those calls
		 /// to work. If the SharePointDocumentClient constructor throws, the field stays null from
		 /// the start.
		 /// </summary>
		 private SharePointDocumentClient engine;
		 /// <summary>
		 /// Can be null at any time, from the parameterless constructor or from SetStore(null).
		 /// Each forwarding method checks it before the call, so an event that arrives with no
		 /// store is dropped instead of throwing.
		 /// </summary>
		 private IRecordStore sink;

		 /// <summary>
		 /// Same as passing null for both store and owner. Events are dropped until SetStore
		 /// supplies a store, and the engine receives this object as its owner argument.
		 /// </summary>
		 public SharePointComponent() : this(null, null)
		 {
		 }

		 /// <summary>
		 /// Owner is null here, so the engine gets this component in both constructor arguments.
		 /// </summary>
		 public SharePointComponent(IRecordStore store) : this(store, null)
		 {
		 }

		 /// <summary>
		 /// The store is assigned before the engine is created. This order lets a store that is
		 /// passed here receive anything forwarded while the defaults below are being applied.
		 /// </summary>
		 public SharePointComponent(IRecordStore store, object owner)
		 {
			 sink = store;
			 // A PgpException from any step leaves the later defaults unapplied and still returns
			 // a usable object. If the engine constructor itself throws PgpException, engine stays
			 // null and later calls fail with NullReferenceException.
			 try
			 {
				 // The cast to object gives both branches of the conditional one type, because
				 // owner is declared as object. Example: owner null gives new
				 // SharePointDocumentClient(this, this).
				 engine = new SharePointDocumentClient(this, (owner == null) ? (object) this : owner);
				 // The defaults are written in this order: auth mode 4 (NTLM in this class's
				 // table), empty strings through PassThrough, ApplyConfig, SetSoapAction and
				 // HasChildPath, a 60-second timeout, and an empty user. These are the same engine
				 // calls that SetTarget, SetLocalHost, SetPassword, SetUrl, SetTimeout and SetUser
				 // make.
				 engine.SetAuthMode(4);
				 engine.PassThrough("");
				 engine.ApplyConfig("");
				 ((SharePointClient2)engine).SetSoapAction("");
				 engine.SetTimeoutSeconds(60);
				 ((SharePointClient2)engine).HasChildPath("");
				 engine.SetUserName2("");
			 }
			 catch (PgpException)
			 {
				 // Ignore.
			 }
		 }

		 /// <summary>
		 /// Setting the field to null after disposing makes a second Dispose do nothing. It also
		 /// makes every other engine-backed member fail fast instead of using a disposed engine.
		 /// The sink field is left as it is.
		 /// </summary>
		 public void Dispose()
		 {
			 if (engine != null)
			 {
				 engine.Dispose();
				 engine = null;
			 }
		 }

		 /// <summary>
		 /// Replaces the event target for every later forwarded event and does not touch the
		 /// engine. Passing null silences forwarding.
		 /// </summary>
		 public void SetStore(IRecordStore store)
		 {
			 sink = store;
		 }

		 /// <summary>
		 /// Reads the mode through the SharePointClient2 view of the engine with
		 /// GetCharsetModeValue. No try block is present, so failures are not converted to
		 /// CryptoException the way GetAuthSchemeName converts them.
		 /// </summary>
		 public int GetAuthScheme()
		 {
			 return ((SharePointClient2)engine).GetCharsetModeValue();
		 }

		 /// <summary>
		 /// Translates the code from GetAuthScheme into its name. Example: a stored 5 returns
		 /// NEGOTIATE. A code outside 0 to 7, such as 8, is raised as PgpException inside the try
		 /// and reaches the caller as CryptoException.
		 /// </summary>
		 public string GetAuthSchemeName()
		 {
			 try
			 {
				 int scheme = GetAuthScheme();
				 switch (scheme)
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
						 return "FORM_BASED";
					 case 7:
						 return "SPONLINE";
					 default:
						 throw new PgpException("The Enum value '" + scheme.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes any int to SetAuthMode without a range check. In this class, only the Name
		 /// methods limit values to the 0 to 7 table.
		 /// </summary>
		 public void SetAuthScheme(int value)
		 {
			 try
			 {
				 engine.SetAuthMode(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Matching ignores case because the input is upper-cased first. Example: "form_based"
		 /// becomes FORM_BASED and then SetAuthScheme(6). Null and unknown names are raised as
		 /// PgpException, so the catch below reports them as CryptoException, the same as engine
		 /// failures.
		 /// </summary>
		 public void SetAuthSchemeName(string value)
		 {
			 try
			 {
				 // This check comes before ToUpper because calling ToUpper on null would throw
				 // NullReferenceException, which the PgpException catch would not convert.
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
					 case "FORM_BASED":
						 SetAuthScheme(6);
						 break;
					 case "SPONLINE":
						 SetAuthScheme(7);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The getter and setter use differently named engine members, GetLibraryName and
		 /// PassThrough. The constructor's first empty-string default goes through the same
		 /// PassThrough call.
		 /// </summary>
		 public string GetTarget()
		 {
			 return engine.GetLibraryName();
		 }

		 public void SetTarget(string value)
		 {
			 try
			 {
				 engine.PassThrough(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The cast to FirewallSettings selects the SetProxySettings overload that takes firewall
		 /// settings. ResetProxy passes the same null with a ProxySettings cast to select the other
		 /// overload.
		 /// </summary>
		 public void ResetFirewall()
		 {
			 try
			 {
				 engine.SetProxySettings((FirewallSettings)null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Installs a FirewallSettings built with no arguments. The SetFirewall members below edit
		 /// whatever GetProxySettings returns and never install a new object themselves.
		 /// </summary>
		 public void CreateFirewall()
		 {
			 try
			 {
				 engine.SetProxySettings(new FirewallSettings());
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Reads the auto-detect flag from the object GetProxySettings returns. Each firewall
		 /// getter fetches that object again on every call.
		 /// </summary>
		 public bool GetFirewallAutoDetect()
		 {
			 return engine.GetProxySettings().IsAutoDetect();
		 }

		 public void SetFirewallAutoDetect(bool value)
		 {
			 try
			 {
				 engine.GetProxySettings().SetAutoDetect(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetFirewallType()
		 {
			 return engine.GetProxySettings().GetFirewallType();
		 }

		 /// <summary>
		 /// Only codes 0, 1, 2, 3 and 10 have names, and 10 is SOCKS4A. Codes 4 to 9 or any other
		 /// value raise PgpException, which the caller receives as CryptoException.
		 /// </summary>
		 public string GetFirewallTypeName()
		 {
			 try
			 {
				 int type = GetFirewallType();
				 switch (type)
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
						 throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes the code to SetFirewallType on the current settings object unchecked. Use
		 /// SetFirewallTypeName to limit input to the five named codes.
		 /// </summary>
		 public void SetFirewallType(int value)
		 {
			 try
			 {
				 engine.GetProxySettings().SetFirewallType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Example: "socks4a" is upper-cased and maps to 10, not to 4. TUNNEL maps to 1 here, but
		 /// TUNNEL is 3 in SetProxySslName, so the same word stands for different codes in
		 /// different settings.
		 /// </summary>
		 public void SetFirewallTypeName(string value)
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
						 SetFirewallType(0);
						 break;
					 case "TUNNEL":
						 SetFirewallType(1);
						 break;
					 case "SOCKS4":
						 SetFirewallType(2);
						 break;
					 case "SOCKS5":
						 SetFirewallType(3);
						 break;
					 case "SOCKS4A":
						 SetFirewallType(10);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Host, password, port and user each read or write one field of the object
		 /// GetProxySettings returns. The setters convert PgpException to CryptoException and the
		 /// getters do not.
		 /// </summary>
		 public string GetFirewallHost()
		 {
			 return engine.GetProxySettings().GetHost();
		 }

		 public void SetFirewallHost(string value)
		 {
			 try
			 {
				 // Passes value to SetHost as given, including null or empty strings.
				 engine.GetProxySettings().SetHost(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetFirewallPassword()
		 {
			 return engine.GetProxySettings().GetPassword();
		 }

		 public void SetFirewallPassword(string value)
		 {
			 try
			 {
				 engine.GetProxySettings().SetPassword(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetFirewallPort()
		 {
			 return engine.GetProxySettings().GetPort();
		 }

		 public void SetFirewallPort(int value)
		 {
			 try
			 {
				 // The port is passed as any int, with no range check in this class.
				 engine.GetProxySettings().SetPort(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetFirewallUser()
		 {
			 return engine.GetProxySettings().GetUser();
		 }

		 public void SetFirewallUser(string value)
		 {
			 try
			 {
				 engine.GetProxySettings().SetUser(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Reports the engine's IsIdle result directly, with no exception conversion.
		 /// </summary>
		 public bool IsIdle()
		 {
			 return engine.IsIdle();
		 }

		 /// <summary>
		 /// Reads through GetLocalPath, while SetLocalHost writes through ApplyConfig, the same
		 /// call the constructor uses for its empty default.
		 /// </summary>
		 public string GetLocalHost()
		 {
			 return engine.GetLocalPath();
		 }

		 public void SetLocalHost(string value)
		 {
			 try
			 {
				 engine.ApplyConfig(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Reads through GetConfiguration, while SetPassword writes through SetSoapAction on the
		 /// SharePointClient2 view. The two directions use differently named engine members.
		 /// </summary>
		 public string GetPassword()
		 {
			 return engine.GetConfiguration();
		 }

		 public void SetPassword(string value)
		 {
			 try
			 {
				 ((SharePointClient2)engine).SetSoapAction(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The cast to ProxySettings selects the proxy overload of SetProxySettings, separate from
		 /// the firewall overload used by ResetFirewall.
		 /// </summary>
		 public void ResetProxy()
		 {
			 try
			 {
				 engine.SetProxySettings((ProxySettings)null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Installs a ProxySettings built with no arguments in one step. Each SetProxy overload
		 /// below also builds a new object instead of editing the current one.
		 /// </summary>
		 public void CreateProxy()
		 {
			 try
			 {
				 engine.SetProxySettings(new ProxySettings());
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Builds ProxySettings from server and port only and hands it to SetProxySettings. The
		 /// four-argument overload also supplies user and password.
		 /// </summary>
		 public void SetProxy(string server, int port)
		 {
			 try
			 {
				 engine.SetProxySettings(new ProxySettings(server, port));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetProxy(string server, int port, string user, string password)
		 {
			 try
			 {
				 engine.SetProxySettings(new ProxySettings(server, port, user, password));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Proxy auth, auto-detect, password, port, server, SSL and user members all work on the
		 /// object GetProxySettings2 returns. None of them use the object GetProxySettings returns.
		 /// </summary>
		 public int GetProxyAuthScheme()
		 {
			 return engine.GetProxySettings2().GetSchemeIndex();
		 }

		 /// <summary>
		 /// Accepts only codes 0 to 5. FORM_BASED (6) and SPONLINE (7) are valid for the main auth
		 /// scheme, but here they raise PgpException and reach the caller as CryptoException.
		 /// </summary>
		 public string GetProxyAuthSchemeName()
		 {
			 try
			 {
				 int scheme = GetProxyAuthScheme();
				 switch (scheme)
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
						 throw new PgpException("The Enum value '" + scheme.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetProxyAuthScheme(int value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetSchemeIndex(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Uses the same words as SetAuthSchemeName without FORM_BASED and SPONLINE. Example:
		 /// "Negotiate" becomes NEGOTIATE and SetProxyAuthScheme(5), while "sponline" is rejected
		 /// as an unknown name.
		 /// </summary>
		 public void SetProxyAuthSchemeName(string value)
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
						 SetProxyAuthScheme(0);
						 break;
					 case "DIGEST":
						 SetProxyAuthScheme(1);
						 break;
					 case "PROPRIETARY":
						 SetProxyAuthScheme(2);
						 break;
					 case "NONE":
						 SetProxyAuthScheme(3);
						 break;
					 case "NTLM":
						 SetProxyAuthScheme(4);
						 break;
					 case "NEGOTIATE":
						 SetProxyAuthScheme(5);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public bool GetProxyAutoDetect()
		 {
			 return engine.GetProxySettings2().IsAutoDetect();
		 }

		 public void SetProxyAutoDetect(bool value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetAutoDetect(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetProxyPassword()
		 {
			 return engine.GetProxySettings2().GetPassword();
		 }

		 public void SetProxyPassword(string value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetPassword(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetProxyPort()
		 {
			 return engine.GetProxySettings2().GetPort();
		 }

		 public void SetProxyPort(int value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetPort(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetProxyServer()
		 {
			 return engine.GetProxySettings2().GetHost();
		 }

		 public void SetProxyServer(string value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetHost(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Reads the proxy SSL mode through GetAuthType on the GetProxySettings2 object, and
		 /// SetProxySsl writes through SetAuthType.
		 /// </summary>
		 public int GetProxySsl()
		 {
			 return engine.GetProxySettings2().GetAuthType();
		 }

		 /// <summary>
		 /// Example: a stored 3 yields TUNNEL. The firewall table uses the same word for code 1, so
		 /// a name is only meaningful within its own setting. Any code outside 0 to 3 ends as
		 /// CryptoException.
		 /// </summary>
		 public string GetProxySslName()
		 {
			 try
			 {
				 int mode = GetProxySsl();
				 switch (mode)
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
						 throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetProxySsl(int value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetAuthType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Example: "never" is upper-cased to NEVER and becomes SetProxySsl(2). Null and unknown
		 /// words are raised as PgpException and converted by the catch.
		 /// </summary>
		 public void SetProxySslName(string value)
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
						 SetProxySsl(0);
						 break;
					 case "ALWAYS":
						 SetProxySsl(1);
						 break;
					 case "NEVER":
						 SetProxySsl(2);
						 break;
					 case "TUNNEL":
						 SetProxySsl(3);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetProxyUser()
		 {
			 return engine.GetProxySettings2().GetUserName();
		 }

		 public void SetProxyUser(string value)
		 {
			 try
			 {
				 engine.GetProxySettings2().SetUserName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes null to SetTrustedCertificate. Calls such as GetTrustedCertNotAfter then work on
		 /// whatever GetTrustedCertificate returns in that state.
		 /// </summary>
		 public void ClearTrustedCert()
		 {
			 try
			 {
				 engine.SetTrustedCertificate(null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Installs a CertificateManager2 built with no arguments. The field setters below only
		 /// edit the object GetTrustedCertificate returns and never install one.
		 /// </summary>
		 public void CreateTrustedCert()
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2());
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes the string to CertificateManager2 as given. The byte[] overload below clones its
		 /// array first.
		 /// </summary>
		 public void SetTrustedCert(string encoded)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(encoded));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Clone copies the array, so changes the caller makes to encoded after this call do not
		 /// reach the array given to CertificateManager2. Null is passed on as null.
		 /// </summary>
		 public void SetTrustedCert(byte[] encoded)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// storeType takes the codes listed in GetTrustedCertStoreTypeName, with 99 for AUTO. Like
		 /// the string overloads below, this one forwards store, storePassword and subject without
		 /// copying them.
		 /// </summary>
		 public void SetTrustedCert(int storeType, string store, string storePassword, string subject)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Same as the four-argument string overload, with options forwarded as a fifth argument
		 /// to CertificateManager2.
		 /// </summary>
		 public void SetTrustedCert(int storeType, string store, string storePassword, string subject, string options)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Only encoded is cloned here. The store path and password are strings and are passed on
		 /// as they are.
		 /// </summary>
		 public void SetTrustedCert(int storeType, string store, string storePassword, byte[] encoded)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The store bytes are cloned before construction, so the caller can reuse or clear its
		 /// buffer afterwards without affecting the array handed to CertificateManager2.
		 /// </summary>
		 public void SetTrustedCert(int storeType, byte[] store, string storePassword, string subject)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetTrustedCert(int storeType, byte[] store, string storePassword, string subject, string options)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject, options));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Both arrays are cloned independently, and each is passed on as null when null.
		 /// </summary>
		 public void SetTrustedCert(int storeType, byte[] store, string storePassword, byte[] encoded)
		 {
			 try
			 {
				 engine.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Getters in this group call the object GetTrustedCertificate returns on every call. Byte
		 /// arrays come back as GetPublicBytes or GetCertData give them, and this class adds no
		 /// clone on the way out.
		 /// </summary>
		 public string GetTrustedCertNotAfter()
		 {
			 return engine.GetTrustedCertificate().GetNotAfter();
		 }

		 public byte[] GetTrustedCertPublicBytes()
		 {
			 return engine.GetTrustedCertificate().GetPublicBytes();
		 }

		 /// <summary>
		 /// Clones value before SetKeyData, as the whole-certificate byte[] setters do.
		 /// </summary>
		 public void SetTrustedCertKeyData(byte[] value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes value, offset and length through StringHelper.CopyRange and sets the result.
		 /// Bounds and null handling belong to that helper, and any PgpException it raises is
		 /// converted here.
		 /// </summary>
		 public void SetTrustedCertKeyData(byte[] value, int offset, int length)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Converts the string with StringHelper.ToBytes before SetKeyData. No clone is needed
		 /// because that call produces the array.
		 /// </summary>
		 public void SetTrustedCertKeyData(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertNotBefore()
		 {
			 return engine.GetTrustedCertificate().GetNotBefore();
		 }

		 public string GetTrustedCertExtKeyUsage()
		 {
			 return engine.GetTrustedCertificate().GetExtKeyUsage();
		 }

		 public void SetTrustedCertExtKeyUsage(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetExtKeyUsage(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertMd5Fingerprint()
		 {
			 return engine.GetTrustedCertificate().GetMd5Fingerprint();
		 }

		 public string GetTrustedCertCommonName()
		 {
			 return engine.GetTrustedCertificate().GetCommonName();
		 }

		 public string GetTrustedCertPrivateKeyExport()
		 {
			 return engine.GetTrustedCertificate().GetPrivateKeyExport();
		 }

		 public bool TrustedCertHasPrivateKey()
		 {
			 return engine.GetTrustedCertificate().HasPrivateKey();
		 }

		 public string GetTrustedCertPrivateKeyInfo()
		 {
			 return engine.GetTrustedCertificate().GetPrivateKeyInfo();
		 }

		 public string GetTrustedCertPrivateKeyExportXml()
		 {
			 return engine.GetTrustedCertificate().GetPrivateKeyExportXml();
		 }

		 public string GetTrustedCertKeyAlgorithmName()
		 {
			 return engine.GetTrustedCertificate().GetKeyAlgorithmName();
		 }

		 /// <summary>
		 /// Forwards value to SetStorePasswordIfOpen. The plain SetTrustedCertStorePassword further
		 /// down calls SetStorePassword on the same object instead.
		 /// </summary>
		 public void SetTrustedCertStorePasswordIfOpen(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetStorePasswordIfOpen(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetTrustedCertVersion()
		 {
			 return engine.GetTrustedCertificate().GetVersion();
		 }

		 public string GetTrustedCertSerialNumber()
		 {
			 return engine.GetTrustedCertificate().GetSerialNumber();
		 }

		 public string GetTrustedCertSignature()
		 {
			 return engine.GetTrustedCertificate().GetSignature();
		 }

		 public byte[] GetTrustedCertData()
		 {
			 return engine.GetTrustedCertificate().GetCertData();
		 }

		 /// <summary>
		 /// Clones value before SetCertData. The offset and string variants below follow the same
		 /// pattern as the KeyData setters.
		 /// </summary>
		 public void SetTrustedCertData(byte[] value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetTrustedCertData(byte[] value, int offset, int length)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetTrustedCertData(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetCertData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertStorePassword()
		 {
			 return engine.GetTrustedCertificate().GetStorePassword();
		 }

		 public void SetTrustedCertStorePassword(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetStorePassword(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetTrustedCertStoreType()
		 {
			 return engine.GetTrustedCertificate().GetStoreType();
		 }

		 /// <summary>
		 /// Codes run from 0 to 22, with 99 for AUTO. Codes 23 to 98, negatives and anything above
		 /// 99 raise PgpException and reach the caller as CryptoException. Example: 13 is
		 /// SSHPUBLIC_KEY_FILE and 10 is SSHPUBLIC_KEY_BLOB.
		 /// </summary>
		 public string GetTrustedCertStoreTypeName()
		 {
			 try
			 {
				 int storeType = GetTrustedCertStoreType();
				 switch (storeType)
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
						 throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Sends any int to SetStoreType unchecked, including codes that
		 /// GetTrustedCertStoreTypeName would reject.
		 /// </summary>
		 public void SetTrustedCertStoreType(int value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetStoreType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Example: "pfxfile" becomes PFXFILE and SetTrustedCertStoreType(2), and "auto" becomes
		 /// 99. Each name maps to a code that GetTrustedCertStoreTypeName maps back to the same
		 /// name. This table appears in three getters and three setters, so adding a store type
		 /// means editing all six.
		 /// </summary>
		 public void SetTrustedCertStoreTypeName(string value)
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
						 SetTrustedCertStoreType(0);
						 break;
					 case "MACHINE":
						 SetTrustedCertStoreType(1);
						 break;
					 case "PFXFILE":
						 SetTrustedCertStoreType(2);
						 break;
					 case "PFXBLOB":
						 SetTrustedCertStoreType(3);
						 break;
					 case "JKSFILE":
						 SetTrustedCertStoreType(4);
						 break;
					 case "JKSBLOB":
						 SetTrustedCertStoreType(5);
						 break;
					 case "PEMKEY_FILE":
						 SetTrustedCertStoreType(6);
						 break;
					 case "PEMKEY_BLOB":
						 SetTrustedCertStoreType(7);
						 break;
					 case "PUBLIC_KEY_FILE":
						 SetTrustedCertStoreType(8);
						 break;
					 case "PUBLIC_KEY_BLOB":
						 SetTrustedCertStoreType(9);
						 break;
					 case "SSHPUBLIC_KEY_BLOB":
						 SetTrustedCertStoreType(10);
						 break;
					 case "P7BFILE":
						 SetTrustedCertStoreType(11);
						 break;
					 case "P7BBLOB":
						 SetTrustedCertStoreType(12);
						 break;
					 case "SSHPUBLIC_KEY_FILE":
						 SetTrustedCertStoreType(13);
						 break;
					 case "PPKFILE":
						 SetTrustedCertStoreType(14);
						 break;
					 case "PPKBLOB":
						 SetTrustedCertStoreType(15);
						 break;
					 case "XMLFILE":
						 SetTrustedCertStoreType(16);
						 break;
					 case "XMLBLOB":
						 SetTrustedCertStoreType(17);
						 break;
					 case "JWKFILE":
						 SetTrustedCertStoreType(18);
						 break;
					 case "JWKBLOB":
						 SetTrustedCertStoreType(19);
						 break;
					 case "SECURITY_KEY":
						 SetTrustedCertStoreType(20);
						 break;
					 case "BCFKSFILE":
						 SetTrustedCertStoreType(21);
						 break;
					 case "BCFKSBLOB":
						 SetTrustedCertStoreType(22);
						 break;
					 case "AUTO":
						 SetTrustedCertStoreType(99);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertSubjectNameText()
		 {
			 return engine.GetTrustedCertificate().GetSubjectNameText();
		 }

		 public void SetTrustedCertKeyAlias(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyAlias(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertSubjectAltNames()
		 {
			 return engine.GetTrustedCertificate().GetSubjectAltNames();
		 }

		 public string GetTrustedCertSubjectKeyHash()
		 {
			 return engine.GetTrustedCertificate().GetSubjectKeyHash();
		 }

		 public string GetTrustedCertSubjectText()
		 {
			 return engine.GetTrustedCertificate().GetSubjectText();
		 }

		 public string GetTrustedCertIssuerHash()
		 {
			 return engine.GetTrustedCertificate().GetIssuerHash();
		 }

		 public string GetTrustedCertKeyUsageName()
		 {
			 return engine.GetTrustedCertificate().GetKeyUsageName();
		 }

		 public void SetTrustedCertKeyUsageName(string value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyUsageName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Key usage flags pass through as a plain int in both directions, with no validation or
		 /// translation in this class.
		 /// </summary>
		 public int GetTrustedCertKeyUsageFlags()
		 {
			 return engine.GetTrustedCertificate().GetKeyUsageFlags();
		 }

		 public void SetTrustedCertKeyUsageFlags(int value)
		 {
			 try
			 {
				 engine.GetTrustedCertificate().SetKeyUsageFlags(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetTrustedCertSignatureAlgorithm()
		 {
			 return engine.GetTrustedCertificate().GetSignatureAlgorithm();
		 }

		 /// <summary>
		 /// The ClientCert group mirrors the TrustedCert group member for member, but goes through
		 /// SetServerCertificate and GetServerCertificate. Clearing here passes null, just as
		 /// ClearTrustedCert does for its own accessor.
		 /// </summary>
		 public void ClearClientCert()
		 {
			 try
			 {
				 engine.SetServerCertificate(null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Installs a CertificateManager2 built with no arguments through SetServerCertificate.
		 /// The ClientCert field setters edit what GetServerCertificate returns.
		 /// </summary>
		 public void CreateClientCert()
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2());
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(string encoded)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(encoded));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Clones encoded before construction so the caller keeps ownership of its own array. Null
		 /// is passed on as null.
		 /// </summary>
		 public void SetClientCert(byte[] encoded)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(int storeType, string store, string storePassword, string subject)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(int storeType, string store, string storePassword, string subject, string options)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, options));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(int storeType, string store, string storePassword, byte[] encoded)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(int storeType, byte[] store, string storePassword, string subject)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCert(int storeType, byte[] store, string storePassword, string subject, string options)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, subject, options));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Clones both arrays before building the CertificateManager2, as the matching TrustedCert
		 /// overload does.
		 /// </summary>
		 public void SetClientCert(int storeType, byte[] store, string storePassword, byte[] encoded)
		 {
			 try
			 {
				 engine.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, storePassword, (encoded != null) ? ((byte[])encoded.Clone()) : null));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertNotAfter()
		 {
			 return engine.GetServerCertificate().GetNotAfter();
		 }

		 public byte[] GetClientCertPublicBytes()
		 {
			 return engine.GetServerCertificate().GetPublicBytes();
		 }

		 /// <summary>
		 /// Clones value and hands the copy to SetKeyData on the GetServerCertificate object.
		 /// </summary>
		 public void SetClientCertKeyData(byte[] value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Uses StringHelper.CopyRange for the slice, the same helper the TrustedCert and PeerCert
		 /// range setters use.
		 /// </summary>
		 public void SetClientCertKeyData(byte[] value, int offset, int length)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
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
				 engine.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertNotBefore()
		 {
			 return engine.GetServerCertificate().GetNotBefore();
		 }

		 public string GetClientCertExtKeyUsage()
		 {
			 return engine.GetServerCertificate().GetExtKeyUsage();
		 }

		 public void SetClientCertExtKeyUsage(string value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetExtKeyUsage(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertMd5Fingerprint()
		 {
			 return engine.GetServerCertificate().GetMd5Fingerprint();
		 }

		 public string GetClientCertCommonName()
		 {
			 return engine.GetServerCertificate().GetCommonName();
		 }

		 public string GetClientCertPrivateKeyExport()
		 {
			 return engine.GetServerCertificate().GetPrivateKeyExport();
		 }

		 public bool ClientCertHasPrivateKey()
		 {
			 return engine.GetServerCertificate().HasPrivateKey();
		 }

		 public string GetClientCertPrivateKeyInfo()
		 {
			 return engine.GetServerCertificate().GetPrivateKeyInfo();
		 }

		 public string GetClientCertPrivateKeyExportXml()
		 {
			 return engine.GetServerCertificate().GetPrivateKeyExportXml();
		 }

		 public string GetClientCertKeyAlgorithmName()
		 {
			 return engine.GetServerCertificate().GetKeyAlgorithmName();
		 }

		 public void SetClientCertStorePasswordIfOpen(string value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetStorePasswordIfOpen(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetClientCertVersion()
		 {
			 return engine.GetServerCertificate().GetVersion();
		 }

		 public string GetClientCertSerialNumber()
		 {
			 return engine.GetServerCertificate().GetSerialNumber();
		 }

		 public string GetClientCertSignature()
		 {
			 return engine.GetServerCertificate().GetSignature();
		 }

		 public byte[] GetClientCertData()
		 {
			 return engine.GetServerCertificate().GetCertData();
		 }

		 public void SetClientCertData(byte[] value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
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
				 engine.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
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
				 engine.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertStorePassword()
		 {
			 return engine.GetServerCertificate().GetStorePassword();
		 }

		 public void SetClientCertStorePassword(string value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetStorePassword(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetClientCertStoreType()
		 {
			 return engine.GetServerCertificate().GetStoreType();
		 }

		 /// <summary>
		 /// Uses the same 0 to 22 and 99 table as the trusted-certificate version, applied to
		 /// GetClientCertStoreType. Example: 3 returns PFXBLOB, and 50 ends as CryptoException.
		 /// </summary>
		 public string GetClientCertStoreTypeName()
		 {
			 try
			 {
				 int storeType = GetClientCertStoreType();
				 switch (storeType)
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
						 throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetClientCertStoreType(int value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetStoreType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Example: "Jwkblob" becomes JWKBLOB and SetClientCertStoreType(19). This table must stay
		 /// in step with GetClientCertStoreTypeName and with the TrustedCert and PeerCert tables.
		 /// </summary>
		 public void SetClientCertStoreTypeName(string value)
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
						 SetClientCertStoreType(0);
						 break;
					 case "MACHINE":
						 SetClientCertStoreType(1);
						 break;
					 case "PFXFILE":
						 SetClientCertStoreType(2);
						 break;
					 case "PFXBLOB":
						 SetClientCertStoreType(3);
						 break;
					 case "JKSFILE":
						 SetClientCertStoreType(4);
						 break;
					 case "JKSBLOB":
						 SetClientCertStoreType(5);
						 break;
					 case "PEMKEY_FILE":
						 SetClientCertStoreType(6);
						 break;
					 case "PEMKEY_BLOB":
						 SetClientCertStoreType(7);
						 break;
					 case "PUBLIC_KEY_FILE":
						 SetClientCertStoreType(8);
						 break;
					 case "PUBLIC_KEY_BLOB":
						 SetClientCertStoreType(9);
						 break;
					 case "SSHPUBLIC_KEY_BLOB":
						 SetClientCertStoreType(10);
						 break;
					 case "P7BFILE":
						 SetClientCertStoreType(11);
						 break;
					 case "P7BBLOB":
						 SetClientCertStoreType(12);
						 break;
					 case "SSHPUBLIC_KEY_FILE":
						 SetClientCertStoreType(13);
						 break;
					 case "PPKFILE":
						 SetClientCertStoreType(14);
						 break;
					 case "PPKBLOB":
						 SetClientCertStoreType(15);
						 break;
					 case "XMLFILE":
						 SetClientCertStoreType(16);
						 break;
					 case "XMLBLOB":
						 SetClientCertStoreType(17);
						 break;
					 case "JWKFILE":
						 SetClientCertStoreType(18);
						 break;
					 case "JWKBLOB":
						 SetClientCertStoreType(19);
						 break;
					 case "SECURITY_KEY":
						 SetClientCertStoreType(20);
						 break;
					 case "BCFKSFILE":
						 SetClientCertStoreType(21);
						 break;
					 case "BCFKSBLOB":
						 SetClientCertStoreType(22);
						 break;
					 case "AUTO":
						 SetClientCertStoreType(99);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertSubjectNameText()
		 {
			 return engine.GetServerCertificate().GetSubjectNameText();
		 }

		 public void SetClientCertKeyAlias(string value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetKeyAlias(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertSubjectAltNames()
		 {
			 return engine.GetServerCertificate().GetSubjectAltNames();
		 }

		 public string GetClientCertSubjectKeyHash()
		 {
			 return engine.GetServerCertificate().GetSubjectKeyHash();
		 }

		 public string GetClientCertSubjectText()
		 {
			 return engine.GetServerCertificate().GetSubjectText();
		 }

		 public string GetClientCertIssuerHash()
		 {
			 return engine.GetServerCertificate().GetIssuerHash();
		 }

		 public string GetClientCertKeyUsageName()
		 {
			 return engine.GetServerCertificate().GetKeyUsageName();
		 }

		 public void SetClientCertKeyUsageName(string value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetKeyUsageName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetClientCertKeyUsageFlags()
		 {
			 return engine.GetServerCertificate().GetKeyUsageFlags();
		 }

		 public void SetClientCertKeyUsageFlags(int value)
		 {
			 try
			 {
				 engine.GetServerCertificate().SetKeyUsageFlags(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetClientCertSignatureAlgorithm()
		 {
			 return engine.GetServerCertificate().GetSignatureAlgorithm();
		 }

		 /// <summary>
		 /// PeerCert members only read or edit the object GetRemoteCertificate returns. Unlike the
		 /// trusted and client certificates, this class offers no way to replace or clear that
		 /// object.
		 /// </summary>
		 public string GetPeerCertNotAfter()
		 {
			 return engine.GetRemoteCertificate().GetNotAfter();
		 }

		 public byte[] GetPeerCertPublicBytes()
		 {
			 return engine.GetRemoteCertificate().GetPublicBytes();
		 }

		 /// <summary>
		 /// Clones value before SetKeyData on the remote certificate object, so later changes the
		 /// caller makes to its array are not seen there.
		 /// </summary>
		 public void SetPeerCertKeyData(byte[] value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetPeerCertKeyData(byte[] value, int offset, int length)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetPeerCertKeyData(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertNotBefore()
		 {
			 return engine.GetRemoteCertificate().GetNotBefore();
		 }

		 public string GetPeerCertExtKeyUsage()
		 {
			 return engine.GetRemoteCertificate().GetExtKeyUsage();
		 }

		 public void SetPeerCertExtKeyUsage(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetExtKeyUsage(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertMd5Fingerprint()
		 {
			 return engine.GetRemoteCertificate().GetMd5Fingerprint();
		 }

		 public string GetPeerCertCommonName()
		 {
			 return engine.GetRemoteCertificate().GetCommonName();
		 }

		 public string GetPeerCertPrivateKeyExport()
		 {
			 return engine.GetRemoteCertificate().GetPrivateKeyExport();
		 }

		 public bool PeerCertHasPrivateKey()
		 {
			 return engine.GetRemoteCertificate().HasPrivateKey();
		 }

		 public string GetPeerCertPrivateKeyInfo()
		 {
			 return engine.GetRemoteCertificate().GetPrivateKeyInfo();
		 }

		 public string GetPeerCertPrivateKeyExportXml()
		 {
			 return engine.GetRemoteCertificate().GetPrivateKeyExportXml();
		 }

		 public string GetPeerCertKeyAlgorithmName()
		 {
			 return engine.GetRemoteCertificate().GetKeyAlgorithmName();
		 }

		 public void SetPeerCertStorePasswordIfOpen(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetStorePasswordIfOpen(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetPeerCertVersion()
		 {
			 return engine.GetRemoteCertificate().GetVersion();
		 }

		 public string GetPeerCertSerialNumber()
		 {
			 return engine.GetRemoteCertificate().GetSerialNumber();
		 }

		 public string GetPeerCertSignature()
		 {
			 return engine.GetRemoteCertificate().GetSignature();
		 }

		 public byte[] GetPeerCertData()
		 {
			 return engine.GetRemoteCertificate().GetCertData();
		 }

		 /// <summary>
		 /// Clones value before SetCertData. The offset variant goes through StringHelper.CopyRange
		 /// and the string variant through StringHelper.ToBytes.
		 /// </summary>
		 public void SetPeerCertData(byte[] value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetPeerCertData(byte[] value, int offset, int length)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetPeerCertData(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertStorePassword()
		 {
			 return engine.GetRemoteCertificate().GetStorePassword();
		 }

		 public void SetPeerCertStorePassword(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetStorePassword(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetPeerCertStoreType()
		 {
			 return engine.GetRemoteCertificate().GetStoreType();
		 }

		 /// <summary>
		 /// Same store-type table as the trusted and client versions, read from
		 /// GetRemoteCertificate. Example: 99 gives AUTO, and 23 ends as CryptoException.
		 /// </summary>
		 public string GetPeerCertStoreTypeName()
		 {
			 try
			 {
				 int storeType = GetPeerCertStoreType();
				 switch (storeType)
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
						 throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetPeerCertStoreType(int value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetStoreType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Example: "bcfksfile" becomes BCFKSFILE and SetPeerCertStoreType(21). Null and unknown
		 /// names are raised as PgpException and converted by the catch below.
		 /// </summary>
		 public void SetPeerCertStoreTypeName(string value)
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
						 SetPeerCertStoreType(0);
						 break;
					 case "MACHINE":
						 SetPeerCertStoreType(1);
						 break;
					 case "PFXFILE":
						 SetPeerCertStoreType(2);
						 break;
					 case "PFXBLOB":
						 SetPeerCertStoreType(3);
						 break;
					 case "JKSFILE":
						 SetPeerCertStoreType(4);
						 break;
					 case "JKSBLOB":
						 SetPeerCertStoreType(5);
						 break;
					 case "PEMKEY_FILE":
						 SetPeerCertStoreType(6);
						 break;
					 case "PEMKEY_BLOB":
						 SetPeerCertStoreType(7);
						 break;
					 case "PUBLIC_KEY_FILE":
						 SetPeerCertStoreType(8);
						 break;
					 case "PUBLIC_KEY_BLOB":
						 SetPeerCertStoreType(9);
						 break;
					 case "SSHPUBLIC_KEY_BLOB":
						 SetPeerCertStoreType(10);
						 break;
					 case "P7BFILE":
						 SetPeerCertStoreType(11);
						 break;
					 case "P7BBLOB":
						 SetPeerCertStoreType(12);
						 break;
					 case "SSHPUBLIC_KEY_FILE":
						 SetPeerCertStoreType(13);
						 break;
					 case "PPKFILE":
						 SetPeerCertStoreType(14);
						 break;
					 case "PPKBLOB":
						 SetPeerCertStoreType(15);
						 break;
					 case "XMLFILE":
						 SetPeerCertStoreType(16);
						 break;
					 case "XMLBLOB":
						 SetPeerCertStoreType(17);
						 break;
					 case "JWKFILE":
						 SetPeerCertStoreType(18);
						 break;
					 case "JWKBLOB":
						 SetPeerCertStoreType(19);
						 break;
					 case "SECURITY_KEY":
						 SetPeerCertStoreType(20);
						 break;
					 case "BCFKSFILE":
						 SetPeerCertStoreType(21);
						 break;
					 case "BCFKSBLOB":
						 SetPeerCertStoreType(22);
						 break;
					 case "AUTO":
						 SetPeerCertStoreType(99);
						 break;
					 default:
						 throw new PgpException("The Enum string value '" + value + "' is invalid.");
				 }
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertSubjectNameText()
		 {
			 return engine.GetRemoteCertificate().GetSubjectNameText();
		 }

		 public void SetPeerCertKeyAlias(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyAlias(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertSubjectAltNames()
		 {
			 return engine.GetRemoteCertificate().GetSubjectAltNames();
		 }

		 public string GetPeerCertSubjectKeyHash()
		 {
			 return engine.GetRemoteCertificate().GetSubjectKeyHash();
		 }

		 public string GetPeerCertSubjectText()
		 {
			 return engine.GetRemoteCertificate().GetSubjectText();
		 }

		 public string GetPeerCertIssuerHash()
		 {
			 return engine.GetRemoteCertificate().GetIssuerHash();
		 }

		 public string GetPeerCertKeyUsageName()
		 {
			 return engine.GetRemoteCertificate().GetKeyUsageName();
		 }

		 public void SetPeerCertKeyUsageName(string value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyUsageName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public int GetPeerCertKeyUsageFlags()
		 {
			 return engine.GetRemoteCertificate().GetKeyUsageFlags();
		 }

		 public void SetPeerCertKeyUsageFlags(int value)
		 {
			 try
			 {
				 engine.GetRemoteCertificate().SetKeyUsageFlags(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetPeerCertSignatureAlgorithm()
		 {
			 return engine.GetRemoteCertificate().GetSignatureAlgorithm();
		 }

		 /// <summary>
		 /// Returns the value from GetTimeoutSeconds. The constructor writes 60 through the same
		 /// engine member that SetTimeout uses.
		 /// </summary>
		 public int GetTimeout()
		 {
			 return engine.GetTimeoutSeconds();
		 }

		 /// <summary>
		 /// Passes any int, including zero or negative values, to SetTimeoutSeconds without a
		 /// check.
		 /// </summary>
		 public void SetTimeout(int value)
		 {
			 try
			 {
				 engine.SetTimeoutSeconds(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The cast matters. The view methods call engine.GetSyncLock() without it and get a
		 /// collection with Count and an indexer, while this call through SharePointClient2 returns
		 /// the string given back as the URL.
		 /// </summary>
		 public string GetUrl()
		 {
			 return ((SharePointClient2)engine).GetSyncLock();
		 }

		 /// <summary>
		 /// Writes through HasChildPath on the SharePointClient2 view, the same call the
		 /// constructor makes with an empty string.
		 /// </summary>
		 public void SetUrl(string value)
		 {
			 try
			 {
				 ((SharePointClient2)engine).HasChildPath(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Returns the string from IsReady on the SharePointClient2 view. SetUser writes through
		 /// SetUserName2, the call the constructor uses for its empty default.
		 /// </summary>
		 public string GetUser()
		 {
			 return ((SharePointClient2)engine).IsReady();
		 }

		 public void SetUser(string value)
		 {
			 try
			 {
				 engine.SetUserName2(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Counts the entries in the collection engine.GetSyncLock() returns. The view accessors
		 /// below address those entries by position.
		 /// </summary>
		 public int GetViewCount()
		 {
			 return engine.GetSyncLock().Count;
		 }

		 /// <summary>
		 /// Each view accessor fetches the collection again and casts the entry to ViewParams. An
		 /// entry of another type throws InvalidCastException, which no catch in this class
		 /// converts.
		 /// </summary>
		 public string GetViewName(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetName();
		 }

		 public void SetViewName(int index, string value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetViewDisplayName(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetDisplayName();
		 }

		 public void SetViewDisplayName(int index, string value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetDisplayName(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The result is a string, so this call reaches a GetType declared on ViewParams, not
		 /// object.GetType.
		 /// </summary>
		 public string GetViewType(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetType();
		 }

		 public void SetViewType(int index, string value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetType(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The row limit passes through as an int in both directions. SetViewRowLimit forwards any
		 /// value without a check.
		 /// </summary>
		 public int GetViewRowLimit(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetRowLimit();
		 }

		 public void SetViewRowLimit(int index, int value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetRowLimit(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetViewUrl(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetUrl();
		 }

		 public void SetViewUrl(int index, string value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetUrl(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public string GetViewDefault(int index)
		 {
			 return ((ViewParams)engine.GetSyncLock()[index]).GetDefault();
		 }

		 public void SetViewDefault(int index, string value)
		 {
			 try
			 {
				 ((ViewParams)engine.GetSyncLock()[index]).SetDefault(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards path to HasPath and returns nothing to the caller. Only a PgpException from
		 /// the engine is turned into CryptoException.
		 /// </summary>
		 public void CheckPath(string path)
		 {
			 try
			 {
				 engine.HasPath(path);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Calls GetLength for path and gives no length back to the caller.
		 /// </summary>
		 public void QueryLength(string path)
		 {
			 try
			 {
				 engine.GetLength(path);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards name and value to CheckIn in that order.
		 /// </summary>
		 public void Assign(string name, string value)
		 {
			 try
			 {
				 engine.CheckIn(name, value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Hands the string to ParseLong. The caller gets no parsed number back, only a
		 /// CryptoException if the engine raises PgpException.
		 /// </summary>
		 public void ParseNumber(string value)
		 {
			 try
			 {
				 engine.ParseLong(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The cast to SecurityProvider reaches an ApplyConfig that returns a string, which is
		 /// passed back. SetLocalHost calls ApplyConfig directly on the engine and returns nothing.
		 /// </summary>
		 public string Config(string setting)
		 {
			 try
			 {
				 return ((SecurityProvider)engine).ApplyConfig(setting);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards the three strings to CopyFile in order. Update does the same with MoveFile.
		 /// </summary>
		 public void Transfer(string first, string second, string third)
		 {
			 try
			 {
				 engine.CopyFile(first, second, third);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards path to the engine's Delete. The names match, but this method adds only the
		 /// exception conversion.
		 /// </summary>
		 public void Delete(string path)
		 {
			 try
			 {
				 engine.Delete(path);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void SetServerCaKey(string value)
		 {
			 try
			 {
				 engine.SetServerCaKey(value);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards to the engine's PauseBriefly with no arguments. Like every operation here, it
		 /// rethrows only PgpException as CryptoException.
		 /// </summary>
		 public void PauseBriefly()
		 {
			 try
			 {
				 engine.PauseBriefly();
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards path to the engine's Get and returns nothing to the caller.
		 /// </summary>
		 public void Get(string path)
		 {
			 try
			 {
				 engine.Get(path);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Returns the string GetDocumentId gives for name.
		 /// </summary>
		 public string GetItemText(string name)
		 {
			 try
			 {
				 return engine.GetDocumentId(name);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Needs the SharePointClient2 cast to reach GetSoapResponseValue, and returns its string
		 /// for name.
		 /// </summary>
		 public string GetSoapResponseValue(string name)
		 {
			 try
			 {
				 return ((SharePointClient2)engine).GetSoapResponseValue(name);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards to the engine's Interrupt. Any exception type other than PgpException passes
		 /// through unchanged.
		 /// </summary>
		 public void Interrupt()
		 {
			 try
			 {
				 engine.Interrupt();
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Calls ListDocuments and gives no list back to the caller.
		 /// </summary>
		 public void Refresh()
		 {
			 try
			 {
				 engine.ListDocuments();
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Calls ListVersions for name and gives no list back to the caller.
		 /// </summary>
		 public void Select(string name)
		 {
			 try
			 {
				 engine.ListVersions(name);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 public void Update(string first, string second, string third)
		 {
			 try
			 {
				 engine.MoveFile(first, second, third);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Forwards both names to RenameFile in the order given.
		 /// </summary>
		 public void Modify(string first, string second)
		 {
			 try
			 {
				 engine.RenameFile(first, second);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Calls the engine's Reset. The sink field is left as it is, so the current store keeps
		 /// receiving events.
		 /// </summary>
		 public void Reset()
		 {
			 try
			 {
				 engine.Reset();
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Returns the engine's SendRequest result, with the three arguments kept in order.
		 /// </summary>
		 public string SendRequest(string first, string second, string third)
		 {
			 try
			 {
				 return engine.SendRequest(first, second, third);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// The cast requires stream to be a ByteStream2 or null. Any other Stream throws
		 /// InvalidCastException before the engine is called, and that exception is not converted.
		 /// </summary>
		 public void SetUploadAttachment(Stream stream)
		 {
			 try
			 {
				 engine.SetUploadAttachment((ByteStream2)stream);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Same cast rule as SetUploadAttachment, applied to the stream handed to SetUploadSource.
		 /// </summary>
		 public void SetUploadSource(Stream stream)
		 {
			 try
			 {
				 engine.SetUploadSource((ByteStream2)stream);
			 }
			 catch (PgpException e)
			 {
				 throw new CryptoException(e);
			 }
		 }

		 /// <summary>
		 /// Passes code and message to OnNumberText. The method is virtual, so a subclass can
		 /// intercept the call before the store sees it, and without a store the call does nothing.
		 /// </summary>
		 public virtual void OnProgress(int code, string message)
		 {
			 if (sink != null)
			 {
				 sink.OnNumberText(code, message);
			 }
		 }

		 /// <summary>
		 /// Forwards name, code and message to OnNamedValue in the same order.
		 /// </summary>
		 public virtual void OnMessage(string name, int code, string message)
		 {
			 if (sink != null)
			 {
				 sink.OnNamedValue(name, code, message);
			 }
		 }

		 /// <summary>
		 /// Forwards code and message to OnIndexedText on the store.
		 /// </summary>
		 public virtual void OnWarning(int code, string message)
		 {
			 if (sink != null)
			 {
				 sink.OnIndexedText(code, message);
			 }
		 }

		 /// <summary>
		 /// Passes all eight arguments in order to OnEntry. Reordering the parameters here would
		 /// silently swap fields for the store.
		 /// </summary>
		 public virtual void OnHeaderReceived(string first, string second, string third, string fourth, string fifth, string sixth, string seventh, bool flag)
		 {
			 if (sink != null)
			 {
				 sink.OnEntry(first, second, third, fourth, fifth, sixth, seventh, flag);
			 }
		 }

		 /// <summary>
		 /// Passes count to OnIndex unchanged.
		 /// </summary>
		 public virtual void ForwardCount(int count)
		 {
			 if (sink != null)
			 {
				 sink.OnIndex(count);
			 }
		 }

		 /// <summary>
		 /// Sends code and token to OnCodeText on the store.
		 /// </summary>
		 public virtual void WriteTokenCode(int code, string token)
		 {
			 if (sink != null)
			 {
				 sink.OnCodeText(code, token);
			 }
		 }

		 /// <summary>
		 /// Forwards name and value to OnPair.
		 /// </summary>
		 public virtual void OnNameResolved(string name, string value)
		 {
			 if (sink != null)
			 {
				 sink.OnPair(name, value);
			 }
		 }

		 /// <summary>
		 /// Passes direction, name and path to OnTriple in that order.
		 /// </summary>
		 public virtual void OnFileTransferred(int direction, string name, string path)
		 {
			 if (sink != null)
			 {
				 sink.OnTriple(direction, name, path);
			 }
		 }

		 /// <summary>
		 /// Hands the same flags array to OnFlags without copying it, so the store and the caller
		 /// share it.
		 /// </summary>
		 public virtual void OnPermissionsChanged(string name, bool[] flags)
		 {
			 if (sink != null)
			 {
				 sink.OnFlags(name, flags);
			 }
		 }

		 /// <summary>
		 /// Passes the five strings and the flag to OnRecord in order.
		 /// </summary>
		 public virtual void OnHandshakeCompleted(string first, string second, string third, string fourth, string fifth, bool flag)
		 {
			 if (sink != null)
			 {
				 sink.OnRecord(first, second, third, fourth, fifth, flag);
			 }
		 }

		 /// <summary>
		 /// Forwards data and flags as the same arrays it received, without a clone, followed by
		 /// the three strings, to OnBlob.
		 /// </summary>
		 public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
		 {
			 if (sink != null)
			 {
				 sink.OnBlob(data, first, second, third, flags);
			 }
		 }

		 /// <summary>
		 /// Forwards message to OnName on the store.
		 /// </summary>
		 public virtual void ForwardMessage(string message)
		 {
			 if (sink != null)
			 {
				 sink.OnName(message);
			 }
		 }

		 /// <summary>
		 /// Passes limit to OnCount unchanged.
		 /// </summary>
		 public virtual void ForwardLimit(int limit)
		 {
			 if (sink != null)
			 {
				 sink.OnCount(limit);
			 }
		 }

		 /// <summary>
		 /// Forwards name, code and message to OnLabeled.
		 /// </summary>
		 public virtual void OnDirectoryListed(string name, int code, string message)
		 {
			 if (sink != null)
			 {
				 sink.OnLabeled(name, code, message);
			 }
		 }

		 /// <summary>
		 /// Passes direction, the long position, length and data to OnChunk in order. The data
		 /// array is handed over uncopied.
		 /// </summary>
		 public virtual void ForwardChunk(int direction, long position, int length, byte[] data)
		 {
			 if (sink != null)
			 {
				 sink.OnChunk(direction, position, length, data);
			 }
		 }

		 /// <summary>
		 /// Forwards the three strings, the long size and the last two strings to OnTransfer.
		 /// Keeping the size in fourth place preserves the store's parameter order.
		 /// </summary>
		 public virtual void OnItemListed(string first, string second, string third, long size, string fifth, string sixth)
		 {
			 if (sink != null)
			 {
				 sink.OnTransfer(first, second, third, size, fifth, sixth);
			 }
		 }
	 }
}
