/*
 * Wraps one SoapClientCall and exposes its request settings, response data, cookies, namespaces,
 * parameters, headers, proxy and firewall settings and three certificate objects as flat get and
 * set methods that forward to it. The constructor creates the client, passing this object as the
 * first argument and also as the owner when none is given, then writes default values into it.
 * Dispose releases the client and clears the field, and after that every forwarding method
 * dereferences null. Most setters and action methods catch PgpException and rethrow it wrapped in
 * CryptoException, while plain getters let exceptions through unchanged. Several integer settings
 * have paired Name methods that translate codes to upper-case names and back through switch
 * statements. The Send and Forward methods relay each callback to an optional listener and do
 * nothing when none is set.
 */
using System;
namespace Ixvazo {
/// <summary>
/// Holds no settings of its own: every value lives in the SoapClientCall built by the constructor,
/// so each SE instance owns a separate client and the only other state is the listener reference.
/// </summary>
internal class SE : IItemSender, IBaseWriter2, System.IDisposable {
   /// <summary>
   /// The authentication method BASIC.
   /// </summary>
   public const int AuthBasic = 0;
   /// <summary>
   /// The authentication method DIGEST.
   /// </summary>
   public const int AuthDigest = 1;
   /// <summary>
   /// The authentication method PROPRIETARY.
   /// </summary>
   public const int AuthProprietary = 2;
   /// <summary>
   /// The authentication method NONE.
   /// </summary>
   public const int AuthNone = 3;
   /// <summary>
   /// The authentication method NTLM.
   /// </summary>
   public const int AuthNtlm = 4;
   /// <summary>
   /// The authentication method NEGOTIATE.
   /// </summary>
   public const int AuthNegotiate = 5;
   /// <summary>
   /// The authentication method OAUTH.
   /// </summary>
   public const int AuthOAuth = 6;
   /// <summary>
   /// Redirect policy codes for SetFollowRedirects. The Name methods use the same numbers as
   /// literals (0 NEVER, 1 ALWAYS, 2 SAME_SCHEME) rather than these constants, so renumbering a
   /// constant would not change the name mapping. The same is true of the Auth constants above and
   /// the Format constants below.
   /// </summary>
   public const int RedirectNever = 0;
   public const int RedirectAlways = 1;
   public const int RedirectSameScheme = 2;
   /// <summary>
   /// Format codes whose numbers and names match the encoding mode mapping in GetEncodingModeName
   /// and SetEncodingModeName: 0 TEXT, 1 XML, 2 FULL_XML.
   /// </summary>
   public const int FormatText = 0;
   public const int FormatXml = 1;
   public const int FormatFullXml = 2;

   /// <summary>
   /// The single SoapClientCall that every forwarding method uses. It is null after Dispose, and it
   /// stays null if its own constructor threw PgpException; in both cases the forwarding methods
   /// fail with NullReferenceException rather than CryptoException.
   /// </summary>
   private SoapClientCall client;
   /// <summary>
   /// Optional receiver for the Send and Forward relays. It may be null, can be replaced at any
   /// time through SetListener, and is read anew on each relay call, so a change takes effect on
   /// the next callback.
   /// </summary>
   private IRecordWriterExt listener;
   /// <summary>
   /// Creates an instance with no listener by chaining to the one-argument constructor, which in
   /// turn chains to the main constructor with a null owner.
   /// </summary>
   public SE() : this(null) {
   }

   /// <summary>
   /// Chains with a null owner, so the main constructor passes this object as the owner argument as
   /// well as the sender argument.
   /// </summary>
   public SE(IRecordWriterExt listener) : this(listener, null) {

   }

   /// <summary>
   /// Builds the client and puts it into a known starting state: empty strings for the text
   /// settings, 0 for auth scheme and redirects, the SOAP encoding namespace as encoding style, a
   /// 60-second timeout and a transfer limit of 0.
   /// </summary>
   public SE(IRecordWriterExt listener, object owner) {
      this.listener = listener;
      // Any PgpException, whether from the client constructor or from one of the default calls
      // below, stops the remaining steps and is caught and dropped. Construction therefore still
      // returns. In that case the client may be only partly set up, or null if the constructor
      // itself threw.
      try {
         // This object always goes in as the first argument. The owner falls back to this when
         // null, so new SE(listener) passes the same instance twice.
         client = new SoapClientCall(this, owner == null ? this : owner);
         // Each text setting starts as an empty string, set explicitly through the same client
         // setters the public methods use.
         client.SetAccept("");
         client.SetSoapAction("");
         client.SetAuthorizationHeader("");
         // The literal 0 equals AuthBasic here, and on the next line it equals RedirectNever, so a
         // fresh instance reads back BASIC from GetAuthSchemeName and NEVER from
         // GetFollowRedirectsName unless the client changes them.
         client.SetAuthScheme(0);
         client.SetFollowRedirects(0);
         client.SetFileName("");
         client.SetMethodName("");
         client.SetEncoding("");
         client.SetPassword("");
         // Sets the default encoding style to the SOAP encoding namespace URI through PassThrough,
         // which is the same client call SetEncodingStyle makes later.
         client.PassThrough("http://schemas.xmlsoap.org/soap/encoding/");
         // The timeout is counted in seconds. GetTimeout reads it back through GetTimeoutSeconds,
         // so a fresh instance reports 60. The transfer limit on the next line starts at 0.
         client.SetTimeoutSeconds(60);
         client.SetTransferLimit(0L);
         client.SetUrl("");
         client.SetUserName("");
         // Starts with an empty path selection, using the same client call as the public
         // SelectPath.
         client.SelectPath("");
      }
      catch (PgpException) {
      }
   }

   /// <summary>
   /// Releases all resources used by this object.
   /// </summary>
   public void Dispose() {
      // The null guard makes a second Dispose call do nothing, because the first call cleared the
      // field. Clearing it also means any later forwarding call fails with NullReferenceException
      // instead of reaching a disposed client.
      if (client != null) {
         client.Dispose();
         client = null;
      }
   }

   /// <summary>
   /// Replaces the listener without any exception wrapping. Passing null turns off every relay,
   /// because each Send and Forward method checks for null before calling.
   /// </summary>
   public void SetListener(IRecordWriterExt listener) {
      this.listener = listener;
   }

   public string GetAccept() {
      return client.GetAccept();
   }

   /// <summary>
   /// This is the setter pattern used throughout the class: forward the value to the client, and if
   /// it throws PgpException, rethrow it as a CryptoException built from the original, so callers
   /// catch CryptoException for setter failures.
   /// </summary>
   public void SetAccept(string value) {
      try {
         client.SetAccept(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSoapAction() {
      return client.GetAbsoluteTimeout();
   }

   public void SetSoapAction(string value) {
      try {
         client.SetSoapAction(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetAuthorization() {
      return client.GetAuthorization();
   }

   /// <summary>
   /// Forwards to client.SetAuthorizationHeader; the constructor uses the same call to start the
   /// header as an empty string.
   /// </summary>
   public void SetAuthorization(string value) {
      try {
         client.SetAuthorizationHeader(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetAuthScheme() {
      return client.GetAuthScheme();
   }

   /// <summary>
   /// Reads the numeric scheme and maps it to the names of the Auth constants; for example, a
   /// scheme of 4 returns NTLM. A value outside 0 to 6 throws PgpException in the default branch,
   /// and the catch below turns that into CryptoException, so an unknown code never yields a name.
   /// </summary>
   public string GetAuthSchemeName() {
      try {
         var value = GetAuthScheme();
         switch (value) {
            case 0: {
               return "BASIC";
            }

            case 1: {
               return "DIGEST";
            }

            case 2: {
               return "PROPRIETARY";
            }

            case 3: {
               return "NONE";
            }

            case 4: {
               return "NTLM";
            }

            case 5: {
               return "NEGOTIATE";
            }

            case 6: {
               return "OAUTH";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetAuthScheme(int value) {
      try {
         client.SetAuthScheme(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Inverse of GetAuthSchemeName. ToUpper makes the match case-insensitive, so "ntlm" becomes
   /// NTLM and sets scheme 4 through SetAuthScheme. A null or unknown name throws PgpException
   /// inside the try and leaves as CryptoException without touching the client.
   /// </summary>
   public void SetAuthSchemeName(string value) {
      try {
         // Checked first because calling ToUpper on null would throw NullReferenceException, which
         // the PgpException catch below does not handle.
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "BASIC": {
               this.SetAuthScheme(0);
               break;
            }

            case "DIGEST": {
               this.SetAuthScheme(1);
               break;
            }

            case "PROPRIETARY": {
               this.SetAuthScheme(2);
               break;
            }

            case "NONE": {
               this.SetAuthScheme(3);
               break;
            }

            case "NTLM": {
               this.SetAuthScheme(4);
               break;
            }

            case "NEGOTIATE": {
               this.SetAuthScheme(5);
               break;
            }

            case "OAUTH": {
               this.SetAuthScheme(6);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public bool IsConnected() {
      return client.IsConnected();
   }

   /// <summary>
   /// The flag goes to client.ConnectInternal instead of a method named after the property, and
   /// true or false is passed on unchanged.
   /// </summary>
   public void SetConnected(bool value) {
      try {
         client.ConnectInternal(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetContentType() {
      return client.GetContentType();
   }

   public void SetContentType(string value) {
      try {
         client.SetContentType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The cookie members work directly on the list returned by client.GetCookies(). The index is
   /// not checked here, so only that list enforces bounds. Remove, clear, add and count do not wrap
   /// exceptions.
   /// </summary>
   public void RemoveCookie(int index) {
      client.GetCookies().RemoveAt(index);
   }

   public void ClearCookies() {
      client.GetCookies().Clear();
   }

   /// <summary>
   /// Appends a Cookie built with its parameterless constructor. Its name and value can then be
   /// filled by index; for example, after one add to an empty list, SetCookieName(0, ...) addresses
   /// the new entry.
   /// </summary>
   public void AddCookieItem() {
      client.GetCookies().Add(new Cookie());
   }

   /// <summary>
   /// Appends a Cookie built from name and value straight to the list, without the PgpException
   /// wrapping that AddCookie further down applies.
   /// </summary>
   public void AddCookieItem(string name, string value) {
      client.GetCookies().Add(new Cookie(name, value));
   }

   public int GetCookieCount() {
      return client.GetCookies().Count;
   }

   /// <summary>
   /// Each per-index reader casts the list element to Cookie, so an element of another type would
   /// make the cast throw InvalidCastException.
   /// </summary>
   public string GetCookieDomain(int index) {
      return ((Cookie) (client.GetCookies()[index])).Domain();
   }

   public string GetCookieExpires(int index) {
      return ((Cookie) (client.GetCookies()[index])).Expires();
   }

   public string GetCookieName(int index) {
      return ((Cookie) (client.GetCookies()[index])).Name();
   }

   /// <summary>
   /// Only name and value are writable through this class. Domain, expiry, path and secure flag are
   /// read-only here.
   /// </summary>
   public void SetCookieName(int index, string value) {
      try {
         ((Cookie) (client.GetCookies()[index])).SetName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetCookiePath(int index) {
      return ((Cookie) (client.GetCookies()[index])).Path();
   }

   public bool IsCookieSecure(int index) {
      return ((Cookie) (client.GetCookies()[index])).Secure();
   }

   public string GetCookieValue(int index) {
      return ((Cookie) (client.GetCookies()[index])).Value();
   }

   public void SetCookieValue(int index, string value) {
      try {
         ((Cookie) (client.GetCookies()[index])).SetValue(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// GetFaultActor, GetFaultCode and GetFaultString read straight from the client, with no
   /// conversion or wrapping.
   /// </summary>
   public string GetFaultActor() {
      return client.GetFaultActor();
   }

   public string GetFaultCode() {
      return client.GetFaultCode();
   }

   public string GetFaultString() {
      return client.GetFaultString();
   }

   /// <summary>
   /// The cast to FirewallSettings chooses which SetProxySettings overload receives null;
   /// ClearProxy calls the same method name with a ProxySettings cast. The firewall accessors read
   /// client.GetProxySettings(), while the proxy accessors use GetProxySettings2().
   /// </summary>
   public void ClearFirewall() {
      try {
         client.SetProxySettings((FirewallSettings) (null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Installs a freshly constructed FirewallSettings in place of whatever was set before.
   /// </summary>
   public void ResetFirewall() {
      try {
         client.SetProxySettings(new FirewallSettings());
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Each firewall accessor fetches client.GetProxySettings() on every call, so it reads or edits
   /// whichever object is installed at that moment. A later ClearFirewall or ResetFirewall replaces
   /// the object those edits went into.
   /// </summary>
   public bool IsFirewallAutoDetect() {
      return client.GetProxySettings().IsAutoDetect();
   }

   public void SetFirewallAutoDetect(bool value) {
      try {
         client.GetProxySettings().SetAutoDetect(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetFirewallType() {
      return client.GetProxySettings().GetFirewallType();
   }

   /// <summary>
   /// The codes are not contiguous. 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and 10 maps to
   /// SOCKS4A. Values 4 through 9, and anything else, reach the default branch and surface as
   /// CryptoException.
   /// </summary>
   public string GetFirewallTypeName() {
      try {
         var value = GetFirewallType();
         switch (value) {
            case 0: {
               return "NONE";
            }

            case 1: {
               return "TUNNEL";
            }

            case 2: {
               return "SOCKS4";
            }

            case 3: {
               return "SOCKS5";
            }

            case 10: {
               return "SOCKS4A";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetFirewallType(int value) {
      try {
         client.GetProxySettings().SetFirewallType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Case-insensitive reverse mapping; for example, "socks4a" uppercases to SOCKS4A and stores 10,
   /// the one code that does not follow on from the others.
   /// </summary>
   public void SetFirewallTypeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "NONE": {
               this.SetFirewallType(0);
               break;
            }

            case "TUNNEL": {
               this.SetFirewallType(1);
               break;
            }

            case "SOCKS4": {
               this.SetFirewallType(2);
               break;
            }

            case "SOCKS5": {
               this.SetFirewallType(3);
               break;
            }

            case "SOCKS4A": {
               this.SetFirewallType(10);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetFirewallHost() {
      return client.GetProxySettings().GetHost();
   }

   public void SetFirewallHost(string value) {
      try {
         client.GetProxySettings().SetHost(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetFirewallPassword() {
      return client.GetProxySettings().GetPassword();
   }

   public void SetFirewallPassword(string value) {
      try {
         client.GetProxySettings().SetPassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetFirewallPort() {
      return client.GetProxySettings().GetPort();
   }

   /// <summary>
   /// The port is forwarded without a range check in this class, so what happens with 0 or a
   /// negative number is decided by the settings object.
   /// </summary>
   public void SetFirewallPort(int value) {
      try {
         client.GetProxySettings().SetPort(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetFirewallUser() {
      return client.GetProxySettings().GetUser();
   }

   public void SetFirewallUser(string value) {
      try {
         client.GetProxySettings().SetUser(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetFollowRedirects() {
      return client.GetFollowRedirects();
   }

   /// <summary>
   /// Maps 0, 1 and 2 to NEVER, ALWAYS and SAME_SCHEME, matching RedirectNever, RedirectAlways and
   /// RedirectSameScheme. Any other value throws in the default branch and is wrapped as
   /// CryptoException.
   /// </summary>
   public string GetFollowRedirectsName() {
      try {
         var value = GetFollowRedirects();
         switch (value) {
            case 0: {
               return "NEVER";
            }

            case 1: {
               return "ALWAYS";
            }

            case 2: {
               return "SAME_SCHEME";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetFollowRedirects(int value) {
      try {
         client.SetFollowRedirects(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Matching is done after ToUpper and needs the underscore: "same_scheme" matches and stores 2,
   /// while "samescheme" falls to the default branch and throws.
   /// </summary>
   public void SetFollowRedirectsName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "NEVER": {
               this.SetFollowRedirects(0);
               break;
            }

            case "ALWAYS": {
               this.SetFollowRedirects(1);
               break;
            }

            case "SAME_SCHEME": {
               this.SetFollowRedirects(2);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public bool IsIdle() {
      return client.IsIdle();
   }

   public string GetIfModifiedSince() {
      return client.GetIfModifiedSince();
   }

   /// <summary>
   /// The string is passed on as given; this class does no date parsing or formatting.
   /// </summary>
   public void SetIfModifiedSince(string value) {
      try {
         client.SetIfModifiedSince(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetFileName() {
      return client.GetFileName();
   }

   public void SetFileName(string value) {
      try {
         client.SetFileName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetLocalHost() {
      return client.GetLocalHost();
   }

   public void SetLocalHost(string value) {
      try {
         client.SetLocalHost(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetMethodName() {
      return client.IsReady();
   }

   public void SetMethodName(string value) {
      try {
         client.SetMethodName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetEncoding() {
      return client.GetState();
   }

   public void SetEncoding(string value) {
      try {
         client.SetEncoding(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Namespace members use the list returned by client.Address(). As with cookies, indices go
   /// straight to that list, and remove, clear, add and count let exceptions through unwrapped.
   /// </summary>
   public void RemoveNamespace(int index) {
      client.Address().RemoveAt(index);
   }

   public void ClearNamespaces() {
      client.Address().Clear();
   }

   /// <summary>
   /// Appends an empty XmlNamespace, which can then be filled by index with SetNamespacePrefix and
   /// SetNamespaceValue.
   /// </summary>
   public void AddNamespace() {
      client.Address().Add(new XmlNamespace());
   }

   public void AddNamespace(string prefix, string value) {
      client.Address().Add(new XmlNamespace(prefix, value));
   }

   public int GetNamespaceCount() {
      return client.Address().Count;
   }

   /// <summary>
   /// Casts the entry to XmlNamespace before reading, so an element of another type throws
   /// InvalidCastException from the cast.
   /// </summary>
   public string GetNamespacePrefix(int index) {
      return ((XmlNamespace) (client.Address()[index])).GetPrefix();
   }

   public void SetNamespacePrefix(int index, string value) {
      try {
         ((XmlNamespace) (client.Address()[index])).SetPrefix(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetNamespaceValue(int index) {
      return ((XmlNamespace) (client.Address()[index])).GetValue();
   }

   public void SetNamespaceValue(int index, string value) {
      try {
         ((XmlNamespace) (client.Address()[index])).SetValue(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetOtherHeaders() {
      return client.GetOtherHeaders();
   }

   public void SetOtherHeaders(string value) {
      try {
         client.SetOtherHeaders(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Parameter members edit the client.GetParameters() list as SoapParameter entries.
   /// AddParameterItem appends to that list directly, whereas AddParameter further down goes
   /// through client.AddParameter with exception wrapping.
   /// </summary>
   public void RemoveParameter(int index) {
      client.GetParameters().RemoveAt(index);
   }

   public void ClearParameters() {
      client.GetParameters().Clear();
   }

   public void AddParameterItem() {
      client.GetParameters().Add(new SoapParameter());
   }

   /// <summary>
   /// Appends a SoapParameter built from name and value, with no duplicate check here, so adding
   /// the same name twice gives two entries.
   /// </summary>
   public void AddParameterItem(string name, string value) {
      client.GetParameters().Add(new SoapParameter(name, value));
   }

   public int GetParameterCount() {
      return client.GetParameters().Count;
   }

   /// <summary>
   /// Each parameter reader and writer casts the entry to SoapParameter. Attributes, name and value
   /// can each be read and written by index.
   /// </summary>
   public string GetParameterAttributes(int index) {
      return ((SoapParameter) (client.GetParameters()[index])).GetAttributes();
   }

   public void SetParameterAttributes(int index, string value) {
      try {
         ((SoapParameter) (client.GetParameters()[index])).SetAttributes(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetParameterName(int index) {
      return ((SoapParameter) (client.GetParameters()[index])).GetName();
   }

   public void SetParameterName(int index, string value) {
      try {
         ((SoapParameter) (client.GetParameters()[index])).SetName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetParameterValue(int index) {
      return ((SoapParameter) (client.GetParameters()[index])).GetValue();
   }

   public void SetParameterValue(int index, string value) {
      try {
         ((SoapParameter) (client.GetParameters()[index])).SetValue(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Request headers are TextAccumulator entries: the field name is stored as the prefix and the
   /// header value as the content. This class offers a count and per-index access for this list but
   /// no add or remove for it.
   /// </summary>
   public int GetRequestHeaderCount() {
      return client.GetRequestHeaders().Count;
   }

   public string GetRequestHeaderField(int index) {
      return ((TextAccumulator) (client.GetRequestHeaders()[index])).GetPrefix();
   }

   public void SetRequestHeaderField(int index, string value) {
      try {
         ((TextAccumulator) (client.GetRequestHeaders()[index])).SetPrefix(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetRequestHeaderValue(int index) {
      return ((TextAccumulator) (client.GetRequestHeaders()[index])).GetContent();
   }

   public void SetRequestHeaderValue(int index, string value) {
      try {
         ((TextAccumulator) (client.GetRequestHeaders()[index])).SetContent(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetPassword() {
      return client.GetPassword();
   }

   public void SetPassword(string value) {
      try {
         client.SetPassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetPragma() {
      return client.GetPragma();
   }

   public void SetPragma(string value) {
      try {
         client.SetPragma(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The cast to ProxySettings picks that SetProxySettings overload for null. The proxy accessors
   /// below read the object returned by client.GetProxySettings2().
   /// </summary>
   public void ClearProxy() {
      try {
         client.SetProxySettings((ProxySettings) (null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Installs a ProxySettings built with no arguments in place of the current one.
   /// </summary>
   public void ResetProxy() {
      try {
         client.SetProxySettings(new ProxySettings());
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Builds a new ProxySettings from host and port and installs it, rather than editing the
   /// current object through GetProxySettings2().
   /// </summary>
   public void SetProxy(string host, int port) {
      try {
         client.SetProxySettings(new ProxySettings(host, port));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The four-argument form also passes user and password into the new settings object before
   /// installing it.
   /// </summary>
   public void SetProxy(string host, int port, string user, string password) {
      try {
         client.SetProxySettings(new ProxySettings(host, port, user, password));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The proxy scheme index is read through GetSchemeIndex on the GetProxySettings2() object, not
   /// from the client's own auth scheme.
   /// </summary>
   public int GetProxyAuthScheme() {
      return client.GetProxySettings2().GetSchemeIndex();
   }

   /// <summary>
   /// Uses the same names as the authentication scheme for 0 to 5, but has no case for 6. A proxy
   /// scheme of 6 therefore throws in the default branch and surfaces as CryptoException, while
   /// GetAuthSchemeName returns OAUTH for 6.
   /// </summary>
   public string GetProxyAuthSchemeName() {
      try {
         var value = GetProxyAuthScheme();
         switch (value) {
            case 0: {
               return "BASIC";
            }

            case 1: {
               return "DIGEST";
            }

            case 2: {
               return "PROPRIETARY";
            }

            case 3: {
               return "NONE";
            }

            case 4: {
               return "NTLM";
            }

            case 5: {
               return "NEGOTIATE";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetProxyAuthScheme(int value) {
      try {
         client.GetProxySettings2().SetSchemeIndex(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// OAUTH is not accepted here: it falls to the default branch and throws, whereas
   /// SetAuthSchemeName accepts it. For example, "Negotiate" uppercases to NEGOTIATE and stores 5.
   /// </summary>
   public void SetProxyAuthSchemeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "BASIC": {
               SetProxyAuthScheme(0);
               break;
            }

            case "DIGEST": {
               SetProxyAuthScheme(1);
               break;
            }

            case "PROPRIETARY": {
               SetProxyAuthScheme(2);
               break;
            }

            case "NONE": {
               SetProxyAuthScheme(3);
               break;
            }

            case "NTLM": {
               SetProxyAuthScheme(4);
               break;
            }

            case "NEGOTIATE": {
               SetProxyAuthScheme(5);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public bool IsProxyAutoDetect() {
      return client.GetProxySettings2().IsAutoDetect();
   }

   public void SetProxyAutoDetect(bool value) {
      try {
         client.GetProxySettings2().SetAutoDetect(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetProxyPassword() {
      return client.GetProxySettings2().GetPassword();
   }

   public void SetProxyPassword(string value) {
      try {
         client.GetProxySettings2().SetPassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetProxyPort() {
      return client.GetProxySettings2().GetPort();
   }

   public void SetProxyPort(int value) {
      try {
         client.GetProxySettings2().SetPort(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetProxyServer() {
      return client.GetProxySettings2().GetHost();
   }

   public void SetProxyServer(string value) {
      try {
         client.GetProxySettings2().SetHost(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The SSL mode is read through GetAuthType on the proxy settings object. Codes 0 to 3 map to
   /// AUTOMATIC, ALWAYS, NEVER and TUNNEL in the name methods below.
   /// </summary>
   public int GetProxySslMode() {
      return client.GetProxySettings2().GetAuthType();
   }

   /// <summary>
   /// Any mode outside 0 to 3 throws PgpException in the default branch, and the catch wraps it as
   /// CryptoException.
   /// </summary>
   public string GetProxySslModeName() {
      try {
         var value = GetProxySslMode();
         switch (value) {
            case 0: {
               return "AUTOMATIC";
            }

            case 1: {
               return "ALWAYS";
            }

            case 2: {
               return "NEVER";
            }

            case 3: {
               return "TUNNEL";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetProxySslMode(int value) {
      try {
         client.GetProxySettings2().SetAuthType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Reverse mapping through SetProxySslMode; for example, "Tunnel" uppercases to TUNNEL and
   /// stores 3. A null name is rejected before ToUpper is called.
   /// </summary>
   public void SetProxySslModeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "AUTOMATIC": {
               SetProxySslMode(0);
               break;
            }

            case "ALWAYS": {
               SetProxySslMode(1);
               break;
            }

            case "NEVER": {
               SetProxySslMode(2);
               break;
            }

            case "TUNNEL": {
               SetProxySslMode(3);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetProxyUser() {
      return client.GetProxySettings2().GetUserName();
   }

   public void SetProxyUser(string value) {
      try {
         client.GetProxySettings2().SetUserName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetReferer() {
      return client.GetReferer();
   }

   public void SetReferer(string value) {
      try {
         client.SetReferer(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetFirstParameterValue() {
      return client.GetFirstParameterValue();
   }

   public string GetEncodingStyle() {
      return client.GetEncodingStyle();
   }

   /// <summary>
   /// Sets the style through client.PassThrough, the same call the constructor uses for its default
   /// namespace URI. GetEncodingStyle reads the value back through a different client method.
   /// </summary>
   public void SetEncodingStyle(string value) {
      try {
         client.PassThrough(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetHeaderXml() {
      return client.GetHeaderXml();
   }

   public void SetHeaderXml(string value) {
      try {
         client.SetHeaderXml(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetRequestXml() {
      return client.GetRequestXml();
   }

   /// <summary>
   /// The request XML is handed to the client as one string; this class does no parsing or checking
   /// of it.
   /// </summary>
   public void SetRequestXml(string value) {
      try {
         client.SetRequestXml(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The SslCert members act on the object returned by client.GetTrustedCertificate(). Clear
   /// passes null, Reset installs a CertificateManager2 built with no arguments, and each
   /// SetSslCert overload installs a new one built from its arguments.
   /// </summary>
   public void ClearSslCert() {
      try {
         client.SetTrustedCertificate(null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void ResetSslCert() {
      try {
         client.SetTrustedCertificate(new CertificateManager2());
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// A string-encoded certificate is passed on unchanged to the CertificateManager2 constructor.
   /// </summary>
   public void SetSslCert(string encoded) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(encoded));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Clones the caller's array before handing it over, so later writes to that array do not reach
   /// the certificate object. A null array is passed on as null rather than cloned.
   /// </summary>
   public void SetSslCert(byte[] encoded) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The store overloads take a store type code (see GetSslCertStoreTypeName for its names), a
   /// store given as a string or as bytes, the store password, and either a subject or an encoded
   /// certificate. The five-argument forms add one more string, which is passed through unchanged.
   /// </summary>
   public void SetSslCert(int storeType, string store, string password, string subject) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCert(int storeType, string store, string password, string subject, string extra) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, extra));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Only the encoded certificate bytes are cloned here, because the store is a string.
   /// </summary>
   public void SetSslCert(int storeType, string store, string password, byte[] encoded) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// A byte store is cloned in the same way, while the password and subject strings are passed as
   /// they are.
   /// </summary>
   public void SetSslCert(int storeType, byte[] store, string password, string subject) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCert(int storeType, byte[] store, string password, string subject, string extra) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, extra));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Both byte arrays are cloned independently, and each stays null when given null.
   /// </summary>
   public void SetSslCert(int storeType, byte[] store, string password, byte[] encoded) {
      try {
         client.SetTrustedCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The certificate detail getters return whatever the current trusted certificate object
   /// reports, and they do not wrap exceptions.
   /// </summary>
   public string GetSslCertNotAfter() {
      return client.GetTrustedCertificate().GetNotAfter();
   }

   public byte[] GetSslCertPublicBytes() {
      return client.GetTrustedCertificate().GetPublicBytes();
   }

   /// <summary>
   /// Key data can be set from a whole array (cloned here), from a slice described by offset and
   /// length, or from a string converted by StringHelper.GetBytes.
   /// </summary>
   public void SetSslCertKeyData(byte[] value) {
      try {
         client.GetTrustedCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// There is no bounds check here: value, offset and length go unchanged to
   /// StringHelper.CopyRange, and its result becomes the key data.
   /// </summary>
   public void SetSslCertKeyData(byte[] value, int offset, int length) {
      try {
         client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCertKeyData(string value) {
      try {
         client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertNotBefore() {
      return client.GetTrustedCertificate().GetNotBefore();
   }

   public string GetSslCertExtKeyUsage() {
      return client.GetTrustedCertificate().GetExtKeyUsage();
   }

   public void SetSslCertExtKeyUsage(string value) {
      try {
         client.GetTrustedCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertMd5Fingerprint() {
      return client.GetTrustedCertificate().GetMd5Fingerprint();
   }

   public string GetSslCertCommonName() {
      return client.GetTrustedCertificate().GetCommonName();
   }

   public string GetSslCertPrivateKeyExport() {
      return client.GetTrustedCertificate().GetPrivateKeyExport();
   }

   public bool HasSslCertPrivateKey() {
      return client.GetTrustedCertificate().HasPrivateKey();
   }

   public string GetSslCertPrivateKeyInfo() {
      return client.GetTrustedCertificate().GetPrivateKeyInfo();
   }

   public string GetSslCertPrivateKeyExportXml() {
      return client.GetTrustedCertificate().GetPrivateKeyExportXml();
   }

   public string GetSslCertKeyAlgorithmName() {
      return client.GetTrustedCertificate().GetKeyAlgorithmName();
   }

   /// <summary>
   /// Forwards to SetStorePasswordIfOpen on the certificate object, so the condition in the name is
   /// decided there and not in this class.
   /// </summary>
   public void SetSslCertStorePasswordIfOpen(string value) {
      try {
         client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetSslCertVersion() {
      return client.GetTrustedCertificate().GetVersion();
   }

   public string GetSslCertSerialNumber() {
      return client.GetTrustedCertificate().GetSerialNumber();
   }

   public string GetSslCertSignature() {
      return client.GetTrustedCertificate().GetSignature();
   }

   public byte[] GetSslCertData() {
      return client.GetTrustedCertificate().GetCertData();
   }

   /// <summary>
   /// Certificate data follows the same three input forms as key data: a cloned array, a range
   /// passed through StringHelper.CopyRange, or a string converted with StringHelper.GetBytes.
   /// </summary>
   public void SetSslCertData(byte[] value) {
      try {
         client.GetTrustedCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCertData(byte[] value, int offset, int length) {
      try {
         client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCertData(string value) {
      try {
         client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertStorePassword() {
      return client.GetTrustedCertificate().GetStorePassword();
   }

   public void SetSslCertStorePassword(string value) {
      try {
         client.GetTrustedCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetSslCertStoreType() {
      return client.GetTrustedCertificate().GetStoreType();
   }

   /// <summary>
   /// Store type codes 0 to 22 map in order to the names below, and 99 maps to AUTO; for example, 2
   /// reads PFXFILE and 99 reads AUTO. Codes 23 to 98, negatives and anything above 99 throw
   /// PgpException in the default branch and surface as CryptoException. The server and stored
   /// certificate versions repeat this same table.
   /// </summary>
   public string GetSslCertStoreTypeName() {
      try {
         var value = GetSslCertStoreType();
         switch (value) {
            case 0: {
               return "USER";
            }

            case 1: {
               return "MACHINE";
            }

            case 2: {
               return "PFXFILE";
            }

            case 3: {
               return "PFXBLOB";
            }

            case 4: {
               return "JKSFILE";
            }

            case 5: {
               return "JKSBLOB";
            }

            case 6: {
               return "PEMKEY_FILE";
            }

            case 7: {
               return "PEMKEY_BLOB";
            }

            case 8: {
               return "PUBLIC_KEY_FILE";
            }

            case 9: {
               return "PUBLIC_KEY_BLOB";
            }

            case 10: {
               return "SSHPUBLIC_KEY_BLOB";
            }

            case 11: {
               return "P7BFILE";
            }

            case 12: {
               return "P7BBLOB";
            }

            case 13: {
               return "SSHPUBLIC_KEY_FILE";
            }

            case 14: {
               return "PPKFILE";
            }

            case 15: {
               return "PPKBLOB";
            }

            case 16: {
               return "XMLFILE";
            }

            case 17: {
               return "XMLBLOB";
            }

            case 18: {
               return "JWKFILE";
            }

            case 19: {
               return "JWKBLOB";
            }

            case 20: {
               return "SECURITY_KEY";
            }

            case 21: {
               return "BCFKSFILE";
            }

            case 22: {
               return "BCFKSBLOB";
            }

            case 99: {
               return "AUTO";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetSslCertStoreType(int value) {
      try {
         client.GetTrustedCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Reverse of the store type table; for example, "pfxblob" uppercases to PFXBLOB and stores 3,
   /// and "auto" stores 99. A null name is rejected before ToUpper is called.
   /// </summary>
   public void SetSslCertStoreTypeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "USER": {
               SetSslCertStoreType(0);
               break;
            }

            case "MACHINE": {
               SetSslCertStoreType(1);
               break;
            }

            case "PFXFILE": {
               SetSslCertStoreType(2);
               break;
            }

            case "PFXBLOB": {
               SetSslCertStoreType(3);
               break;
            }

            case "JKSFILE": {
               SetSslCertStoreType(4);
               break;
            }

            case "JKSBLOB": {
               SetSslCertStoreType(5);
               break;
            }

            case "PEMKEY_FILE": {
               SetSslCertStoreType(6);
               break;
            }

            case "PEMKEY_BLOB": {
               SetSslCertStoreType(7);
               break;
            }

            case "PUBLIC_KEY_FILE": {
               SetSslCertStoreType(8);
               break;
            }

            case "PUBLIC_KEY_BLOB": {
               SetSslCertStoreType(9);
               break;
            }

            case "SSHPUBLIC_KEY_BLOB": {
               SetSslCertStoreType(10);
               break;
            }

            case "P7BFILE": {
               SetSslCertStoreType(11);
               break;
            }

            case "P7BBLOB": {
               SetSslCertStoreType(12);
               break;
            }

            case "SSHPUBLIC_KEY_FILE": {
               SetSslCertStoreType(13);
               break;
            }

            case "PPKFILE": {
               SetSslCertStoreType(14);
               break;
            }

            case "PPKBLOB": {
               SetSslCertStoreType(15);
               break;
            }

            case "XMLFILE": {
               SetSslCertStoreType(16);
               break;
            }

            case "XMLBLOB": {
               SetSslCertStoreType(17);
               break;
            }

            case "JWKFILE": {
               SetSslCertStoreType(18);
               break;
            }

            case "JWKBLOB": {
               SetSslCertStoreType(19);
               break;
            }

            case "SECURITY_KEY": {
               SetSslCertStoreType(20);
               break;
            }

            case "BCFKSFILE": {
               SetSslCertStoreType(21);
               break;
            }

            case "BCFKSBLOB": {
               SetSslCertStoreType(22);
               break;
            }

            case "AUTO": {
               SetSslCertStoreType(99);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertSubjectNameText() {
      return client.GetTrustedCertificate().GetSubjectNameText();
   }

   /// <summary>
   /// The key alias is set on the current trusted certificate object, with no check in this class.
   /// </summary>
   public void SetSslCertKeyAlias(string value) {
      try {
         client.GetTrustedCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertSubjectAltNames() {
      return client.GetTrustedCertificate().GetSubjectAltNames();
   }

   public string GetSslCertSubjectKeyHash() {
      return client.GetTrustedCertificate().GetSubjectKeyHash();
   }

   public string GetSslCertSubjectText() {
      return client.GetTrustedCertificate().GetSubjectText();
   }

   public string GetSslCertIssuerHash() {
      return client.GetTrustedCertificate().GetIssuerHash();
   }

   public string GetSslCertKeyUsageName() {
      return client.GetTrustedCertificate().GetKeyUsageName();
   }

   public void SetSslCertKeyUsageName(string value) {
      try {
         client.GetTrustedCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Key usage flags pass through as a plain int, and no check of flag combinations happens here.
   /// </summary>
   public int GetSslCertKeyUsageFlags() {
      return client.GetTrustedCertificate().GetKeyUsageFlags();
   }

   public void SetSslCertKeyUsageFlags(int value) {
      try {
         client.GetTrustedCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetSslCertSignatureAlgorithm() {
      return client.GetTrustedCertificate().GetSignatureAlgorithm();
   }

   /// <summary>
   /// The ServerCert members mirror the SslCert members but act on client.GetServerCertificate()
   /// and install through SetServerCertificate. A change to one set usually needs the same change
   /// in the other.
   /// </summary>
   public void ClearServerCert() {
      try {
         client.SetServerCertificate(null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void ResetServerCert() {
      try {
         client.SetServerCertificate(new CertificateManager2());
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCert(string encoded) {
      try {
         client.SetServerCertificate(new CertificateManager2(encoded));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The caller's array is cloned before use, and null stays null.
   /// </summary>
   public void SetServerCert(byte[] encoded) {
      try {
         client.SetServerCertificate(new CertificateManager2(encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCert(int storeType, string store, string password, string subject) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCert(int storeType, string store, string password, string subject, string extra) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, extra));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The store is a string here, so only the encoded certificate bytes are cloned.
   /// </summary>
   public void SetServerCert(int storeType, string store, string password, byte[] encoded) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store, password, encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCert(int storeType, byte[] store, string password, string subject) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCert(int storeType, byte[] store, string password, string subject, string extra) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, extra));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Both the store bytes and the encoded bytes are cloned separately before the new certificate
   /// object is built.
   /// </summary>
   public void SetServerCert(int storeType, byte[] store, string password, byte[] encoded) {
      try {
         client.SetServerCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, encoded != null ? (byte[]) encoded.Clone() : null));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Server certificate details come straight from the installed object, without wrapping.
   /// </summary>
   public string GetServerCertNotAfter() {
      return client.GetServerCertificate().GetNotAfter();
   }

   public byte[] GetServerCertPublicBytes() {
      return client.GetServerCertificate().GetPublicBytes();
   }

   public void SetServerCertKeyData(byte[] value) {
      try {
         client.GetServerCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Offset and length go unchanged to StringHelper.CopyRange, and its result becomes the key data
   /// of the server certificate.
   /// </summary>
   public void SetServerCertKeyData(byte[] value, int offset, int length) {
      try {
         client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCertKeyData(string value) {
      try {
         client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertNotBefore() {
      return client.GetServerCertificate().GetNotBefore();
   }

   public string GetServerCertExtKeyUsage() {
      return client.GetServerCertificate().GetExtKeyUsage();
   }

   public void SetServerCertExtKeyUsage(string value) {
      try {
         client.GetServerCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertMd5Fingerprint() {
      return client.GetServerCertificate().GetMd5Fingerprint();
   }

   public string GetServerCertCommonName() {
      return client.GetServerCertificate().GetCommonName();
   }

   public string GetServerCertPrivateKeyExport() {
      return client.GetServerCertificate().GetPrivateKeyExport();
   }

   public bool HasServerCertPrivateKey() {
      return client.GetServerCertificate().HasPrivateKey();
   }

   public string GetServerCertPrivateKeyInfo() {
      return client.GetServerCertificate().GetPrivateKeyInfo();
   }

   public string GetServerCertPrivateKeyExportXml() {
      return client.GetServerCertificate().GetPrivateKeyExportXml();
   }

   public string GetServerCertKeyAlgorithmName() {
      return client.GetServerCertificate().GetKeyAlgorithmName();
   }

   /// <summary>
   /// Whether the password is applied is left to SetStorePasswordIfOpen on the server certificate
   /// object.
   /// </summary>
   public void SetServerCertStorePasswordIfOpen(string value) {
      try {
         client.GetServerCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetServerCertVersion() {
      return client.GetServerCertificate().GetVersion();
   }

   public string GetServerCertSerialNumber() {
      return client.GetServerCertificate().GetSerialNumber();
   }

   public string GetServerCertSignature() {
      return client.GetServerCertificate().GetSignature();
   }

   public byte[] GetServerCertData() {
      return client.GetServerCertificate().GetCertData();
   }

   public void SetServerCertData(byte[] value) {
      try {
         client.GetServerCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCertData(byte[] value, int offset, int length) {
      try {
         client.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCertData(string value) {
      try {
         client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertStorePassword() {
      return client.GetServerCertificate().GetStorePassword();
   }

   public void SetServerCertStorePassword(string value) {
      try {
         client.GetServerCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetServerCertStoreType() {
      return client.GetServerCertificate().GetStoreType();
   }

   /// <summary>
   /// Same table as GetSslCertStoreTypeName, applied to the server certificate; for example, 14
   /// returns PPKFILE and 99 returns AUTO.
   /// </summary>
   public string GetServerCertStoreTypeName() {
      try {
         var value = GetServerCertStoreType();
         switch (value) {
            case 0: {
               return "USER";
            }

            case 1: {
               return "MACHINE";
            }

            case 2: {
               return "PFXFILE";
            }

            case 3: {
               return "PFXBLOB";
            }

            case 4: {
               return "JKSFILE";
            }

            case 5: {
               return "JKSBLOB";
            }

            case 6: {
               return "PEMKEY_FILE";
            }

            case 7: {
               return "PEMKEY_BLOB";
            }

            case 8: {
               return "PUBLIC_KEY_FILE";
            }

            case 9: {
               return "PUBLIC_KEY_BLOB";
            }

            case 10: {
               return "SSHPUBLIC_KEY_BLOB";
            }

            case 11: {
               return "P7BFILE";
            }

            case 12: {
               return "P7BBLOB";
            }

            case 13: {
               return "SSHPUBLIC_KEY_FILE";
            }

            case 14: {
               return "PPKFILE";
            }

            case 15: {
               return "PPKBLOB";
            }

            case 16: {
               return "XMLFILE";
            }

            case 17: {
               return "XMLBLOB";
            }

            case 18: {
               return "JWKFILE";
            }

            case 19: {
               return "JWKBLOB";
            }

            case 20: {
               return "SECURITY_KEY";
            }

            case 21: {
               return "BCFKSFILE";
            }

            case 22: {
               return "BCFKSBLOB";
            }

            case 99: {
               return "AUTO";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetServerCertStoreType(int value) {
      try {
         client.GetServerCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Reverse of the server store type table; for example, "jwkblob" stores 19. Unknown names throw
   /// PgpException inside the try, and the catch wraps it.
   /// </summary>
   public void SetServerCertStoreTypeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "USER": {
               this.SetServerCertStoreType(0);
               break;
            }

            case "MACHINE": {
               this.SetServerCertStoreType(1);
               break;
            }

            case "PFXFILE": {
               this.SetServerCertStoreType(2);
               break;
            }

            case "PFXBLOB": {
               this.SetServerCertStoreType(3);
               break;
            }

            case "JKSFILE": {
               this.SetServerCertStoreType(4);
               break;
            }

            case "JKSBLOB": {
               this.SetServerCertStoreType(5);
               break;
            }

            case "PEMKEY_FILE": {
               this.SetServerCertStoreType(6);
               break;
            }

            case "PEMKEY_BLOB": {
               this.SetServerCertStoreType(7);
               break;
            }

            case "PUBLIC_KEY_FILE": {
               this.SetServerCertStoreType(8);
               break;
            }

            case "PUBLIC_KEY_BLOB": {
               this.SetServerCertStoreType(9);
               break;
            }

            case "SSHPUBLIC_KEY_BLOB": {
               this.SetServerCertStoreType(10);
               break;
            }

            case "P7BFILE": {
               this.SetServerCertStoreType(11);
               break;
            }

            case "P7BBLOB": {
               this.SetServerCertStoreType(12);
               break;
            }

            case "SSHPUBLIC_KEY_FILE": {
               this.SetServerCertStoreType(13);
               break;
            }

            case "PPKFILE": {
               this.SetServerCertStoreType(14);
               break;
            }

            case "PPKBLOB": {
               this.SetServerCertStoreType(15);
               break;
            }

            case "XMLFILE": {
               this.SetServerCertStoreType(16);
               break;
            }

            case "XMLBLOB": {
               this.SetServerCertStoreType(17);
               break;
            }

            case "JWKFILE": {
               this.SetServerCertStoreType(18);
               break;
            }

            case "JWKBLOB": {
               this.SetServerCertStoreType(19);
               break;
            }

            case "SECURITY_KEY": {
               this.SetServerCertStoreType(20);
               break;
            }

            case "BCFKSFILE": {
               this.SetServerCertStoreType(21);
               break;
            }

            case "BCFKSBLOB": {
               this.SetServerCertStoreType(22);
               break;
            }

            case "AUTO": {
               this.SetServerCertStoreType(99);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertSubjectNameText() {
      return client.GetServerCertificate().GetSubjectNameText();
   }

   /// <summary>
   /// Sets the key alias on the current server certificate object as given.
   /// </summary>
   public void SetServerCertKeyAlias(string value) {
      try {
         client.GetServerCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertSubjectAltNames() {
      return client.GetServerCertificate().GetSubjectAltNames();
   }

   public string GetServerCertSubjectKeyHash() {
      return client.GetServerCertificate().GetSubjectKeyHash();
   }

   public string GetServerCertSubjectText() {
      return client.GetServerCertificate().GetSubjectText();
   }

   public string GetServerCertIssuerHash() {
      return client.GetServerCertificate().GetIssuerHash();
   }

   public string GetServerCertKeyUsageName() {
      return client.GetServerCertificate().GetKeyUsageName();
   }

   public void SetServerCertKeyUsageName(string value) {
      try {
         client.GetServerCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetServerCertKeyUsageFlags() {
      return client.GetServerCertificate().GetKeyUsageFlags();
   }

   /// <summary>
   /// Server key usage flags are forwarded as a plain int.
   /// </summary>
   public void SetServerCertKeyUsageFlags(int value) {
      try {
         client.GetServerCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetServerCertSignatureAlgorithm() {
      return client.GetServerCertificate().GetSignatureAlgorithm();
   }

   /// <summary>
   /// The StoredCert members read and edit the object returned by client.GetRemoteCertificate().
   /// This class has no Clear, Reset or Set method for that object, so here only its properties can
   /// change.
   /// </summary>
   public string GetStoredCertNotAfter() {
      return client.GetRemoteCertificate().GetNotAfter();
   }

   public byte[] GetStoredCertPublicBytes() {
      return client.GetRemoteCertificate().GetPublicBytes();
   }

   /// <summary>
   /// Clones the array before passing it on, and null is passed on as null.
   /// </summary>
   public void SetStoredCertKeyData(byte[] value) {
      try {
         client.GetRemoteCertificate().SetKeyData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The range goes through StringHelper.CopyRange unchanged, exactly as for the other two
   /// certificate slots.
   /// </summary>
   public void SetStoredCertKeyData(byte[] value, int offset, int length) {
      try {
         client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetStoredCertKeyData(string value) {
      try {
         client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertNotBefore() {
      return client.GetRemoteCertificate().GetNotBefore();
   }

   public string GetStoredCertExtKeyUsage() {
      return client.GetRemoteCertificate().GetExtKeyUsage();
   }

   public void SetStoredCertExtKeyUsage(string value) {
      try {
         client.GetRemoteCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertMd5Fingerprint() {
      return client.GetRemoteCertificate().GetMd5Fingerprint();
   }

   public string GetStoredCertCommonName() {
      return client.GetRemoteCertificate().GetCommonName();
   }

   public string GetStoredCertPrivateKeyExport() {
      return client.GetRemoteCertificate().GetPrivateKeyExport();
   }

   public bool HasStoredCertPrivateKey() {
      return client.GetRemoteCertificate().HasPrivateKey();
   }

   public string GetStoredCertPrivateKeyInfo() {
      return client.GetRemoteCertificate().GetPrivateKeyInfo();
   }

   public string GetStoredCertPrivateKeyExportXml() {
      return client.GetRemoteCertificate().GetPrivateKeyExportXml();
   }

   public string GetStoredCertKeyAlgorithmName() {
      return client.GetRemoteCertificate().GetKeyAlgorithmName();
   }

   /// <summary>
   /// The condition in SetStorePasswordIfOpen is evaluated by the remote certificate object.
   /// </summary>
   public void SetStoredCertStorePasswordIfOpen(string value) {
      try {
         client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetStoredCertVersion() {
      return client.GetRemoteCertificate().GetVersion();
   }

   public string GetStoredCertSerialNumber() {
      return client.GetRemoteCertificate().GetSerialNumber();
   }

   public string GetStoredCertSignature() {
      return client.GetRemoteCertificate().GetSignature();
   }

   public byte[] GetStoredCertData() {
      return client.GetRemoteCertificate().GetCertData();
   }

   /// <summary>
   /// Certificate data for this slot accepts the same three forms as the other slots.
   /// </summary>
   public void SetStoredCertData(byte[] value) {
      try {
         client.GetRemoteCertificate().SetCertData(value != null ? (byte[]) value.Clone() : null);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetStoredCertData(byte[] value, int offset, int length) {
      try {
         client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetStoredCertData(string value) {
      try {
         client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertStorePassword() {
      return client.GetRemoteCertificate().GetStorePassword();
   }

   public void SetStoredCertStorePassword(string value) {
      try {
         client.GetRemoteCertificate().SetStorePassword(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetStoredCertStoreType() {
      return client.GetRemoteCertificate().GetStoreType();
   }

   /// <summary>
   /// Same store type table again; for example, 20 returns SECURITY_KEY and 21 returns BCFKSFILE.
   /// Codes not in the table throw and are wrapped.
   /// </summary>
   public string GetStoredCertStoreTypeName() {
      try {
         var value = this.GetStoredCertStoreType();
         switch (value) {
            case 0: {
               return "USER";
            }

            case 1: {
               return "MACHINE";
            }

            case 2: {
               return "PFXFILE";
            }

            case 3: {
               return "PFXBLOB";
            }

            case 4: {
               return "JKSFILE";
            }

            case 5: {
               return "JKSBLOB";
            }

            case 6: {
               return "PEMKEY_FILE";
            }

            case 7: {
               return "PEMKEY_BLOB";
            }

            case 8: {
               return "PUBLIC_KEY_FILE";
            }

            case 9: {
               return "PUBLIC_KEY_BLOB";
            }

            case 10: {
               return "SSHPUBLIC_KEY_BLOB";
            }

            case 11: {
               return "P7BFILE";
            }

            case 12: {
               return "P7BBLOB";
            }

            case 13: {
               return "SSHPUBLIC_KEY_FILE";
            }

            case 14: {
               return "PPKFILE";
            }

            case 15: {
               return "PPKBLOB";
            }

            case 16: {
               return "XMLFILE";
            }

            case 17: {
               return "XMLBLOB";
            }

            case 18: {
               return "JWKFILE";
            }

            case 19: {
               return "JWKBLOB";
            }

            case 20: {
               return "SECURITY_KEY";
            }

            case 21: {
               return "BCFKSFILE";
            }

            case 22: {
               return "BCFKSBLOB";
            }

            case 99: {
               return "AUTO";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetStoredCertStoreType(int value) {
      try {
         client.GetRemoteCertificate().SetStoreType(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Reverse mapping for this slot; for example, "security_key" stores 20. A null name is rejected
   /// before ToUpper is called.
   /// </summary>
   public void SetStoredCertStoreTypeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "USER": {
               this.SetStoredCertStoreType(0);
               break;
            }

            case "MACHINE": {
               this.SetStoredCertStoreType(1);
               break;
            }

            case "PFXFILE": {
               this.SetStoredCertStoreType(2);
               break;
            }

            case "PFXBLOB": {
               this.SetStoredCertStoreType(3);
               break;
            }

            case "JKSFILE": {
               this.SetStoredCertStoreType(4);
               break;
            }

            case "JKSBLOB": {
               this.SetStoredCertStoreType(5);
               break;
            }

            case "PEMKEY_FILE": {
               this.SetStoredCertStoreType(6);
               break;
            }

            case "PEMKEY_BLOB": {
               this.SetStoredCertStoreType(7);
               break;
            }

            case "PUBLIC_KEY_FILE": {
               this.SetStoredCertStoreType(8);
               break;
            }

            case "PUBLIC_KEY_BLOB": {
               this.SetStoredCertStoreType(9);
               break;
            }

            case "SSHPUBLIC_KEY_BLOB": {
               this.SetStoredCertStoreType(10);
               break;
            }

            case "P7BFILE": {
               this.SetStoredCertStoreType(11);
               break;
            }

            case "P7BBLOB": {
               this.SetStoredCertStoreType(12);
               break;
            }

            case "SSHPUBLIC_KEY_FILE": {
               this.SetStoredCertStoreType(13);
               break;
            }

            case "PPKFILE": {
               this.SetStoredCertStoreType(14);
               break;
            }

            case "PPKBLOB": {
               this.SetStoredCertStoreType(15);
               break;
            }

            case "XMLFILE": {
               this.SetStoredCertStoreType(16);
               break;
            }

            case "XMLBLOB": {
               this.SetStoredCertStoreType(17);
               break;
            }

            case "JWKFILE": {
               this.SetStoredCertStoreType(18);
               break;
            }

            case "JWKBLOB": {
               this.SetStoredCertStoreType(19);
               break;
            }

            case "SECURITY_KEY": {
               this.SetStoredCertStoreType(20);
               break;
            }

            case "BCFKSFILE": {
               this.SetStoredCertStoreType(21);
               break;
            }

            case "BCFKSBLOB": {
               this.SetStoredCertStoreType(22);
               break;
            }

            case "AUTO": {
               this.SetStoredCertStoreType(99);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertSubjectNameText() {
      return client.GetRemoteCertificate().GetSubjectNameText();
   }

   /// <summary>
   /// Sets the key alias on the remote certificate object.
   /// </summary>
   public void SetStoredCertKeyAlias(string value) {
      try {
         client.GetRemoteCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertSubjectAltNames() {
      return client.GetRemoteCertificate().GetSubjectAltNames();
   }

   public string GetStoredCertSubjectKeyHash() {
      return client.GetRemoteCertificate().GetSubjectKeyHash();
   }

   public string GetStoredCertSubjectText() {
      return client.GetRemoteCertificate().GetSubjectText();
   }

   public string GetStoredCertIssuerHash() {
      return client.GetRemoteCertificate().GetIssuerHash();
   }

   public string GetStoredCertKeyUsageName() {
      return client.GetRemoteCertificate().GetKeyUsageName();
   }

   public void SetStoredCertKeyUsageName(string value) {
      try {
         client.GetRemoteCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public int GetStoredCertKeyUsageFlags() {
      return client.GetRemoteCertificate().GetKeyUsageFlags();
   }

   /// <summary>
   /// Flags are forwarded unchanged to the remote certificate object.
   /// </summary>
   public void SetStoredCertKeyUsageFlags(int value) {
      try {
         client.GetRemoteCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetStoredCertSignatureAlgorithm() {
      return client.GetRemoteCertificate().GetSignatureAlgorithm();
   }

   public string GetStatusLine() {
      return client.GetStatusLine();
   }

   /// <summary>
   /// The timeout is in seconds, through GetTimeoutSeconds and SetTimeoutSeconds on the client, and
   /// the constructor sets it to 60.
   /// </summary>
   public int GetTimeout() {
      return client.GetTimeoutSeconds();
   }

   /// <summary>
   /// The value goes through unchecked, so zero or negative values are left to the client to
   /// interpret.
   /// </summary>
   public void SetTimeout(int value) {
      try {
         client.SetTimeoutSeconds(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// No clone is made here, in contrast to the byte-array setters, which clone their input.
   /// </summary>
   public byte[] GetResponseBytes() {
      return client.GetResponseBytes();
   }

   /// <summary>
   /// The transfer limit is a long, so it can hold values beyond the int range. The constructor
   /// starts it at 0.
   /// </summary>
   public long GetTransferLimit() {
      return client.GetTransferLimit();
   }

   public void SetTransferLimit(long value) {
      try {
         client.SetTransferLimit(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetResponseHeaders() {
      return client.GetResponseHeaders();
   }

   public string GetUrl() {
      return client.GetRequestUrl();
   }

   /// <summary>
   /// Forwards the URL string to the client as given; the constructor starts it as an empty string.
   /// </summary>
   public void SetUrl(string value) {
      try {
         client.SetUrl(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetUserName() {
      return client.GetUserName();
   }

   public void SetUserName(string value) {
      try {
         client.SetUserName(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Encoding mode codes 0, 1 and 2 correspond to FormatText, FormatXml and FormatFullXml.
   /// </summary>
   public int GetEncodingMode() {
      return client.GetEncodingMode();
   }

   /// <summary>
   /// Maps 0 to TEXT, 1 to XML and 2 to FULL_XML. Any other value throws and surfaces as
   /// CryptoException.
   /// </summary>
   public string GetEncodingModeName() {
      try {
         var value = GetEncodingMode();
         switch (value) {
            case 0: {
               return "TEXT";
            }

            case 1: {
               return "XML";
            }

            case 2: {
               return "FULL_XML";
            }

            default: {
               throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void SetEncodingMode(int value) {
      try {
         client.SetEncodingMode(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Reverse mapping; for example, "full_xml" uppercases to FULL_XML and stores 2. A null name is
   /// rejected before ToUpper is called.
   /// </summary>
   public void SetEncodingModeName(string value) {
      try {
         if (value == null) {
            throw new PgpException("The Enum string value can't be null.");
         }
         switch (value.ToUpper()) {
            case "TEXT": {
               SetEncodingMode(0);
               break;
            }

            case "XML": {
               SetEncodingMode(1);
               break;
            }

            case "FULL_XML": {
               SetEncodingMode(2);
               break;
            }

            default: {
               throw new PgpException("The Enum string value '" + value + "' is invalid.");
            }
         }
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// The attribute readers index into client.GetRootAttributes() and cast each entry to
   /// XmlAttribute. This class gives read-only access to that list.
   /// </summary>
   public int GetAttributeCount() {
      return client.GetRootAttributes().Count;
   }

   public string GetAttributeNamespace(int index) {
      return ((XmlAttribute) (client.GetRootAttributes()[index])).GetLocalName();
   }

   public string GetAttributeName(int index) {
      return ((XmlAttribute) (client.GetRootAttributes()[index])).GetNamespaceUri();
   }

   public string GetAttributePrefix(int index) {
      return ((XmlAttribute) (client.GetRootAttributes()[index])).GetPrefix();
   }

   public string GetAttributeValue(int index) {
      return ((XmlAttribute) (client.GetRootAttributes()[index])).GetValue();
   }

   /// <summary>
   /// The element readers index client.GetBodyElements() as XmlNode entries. The index is not
   /// checked here; with a count of 3, indices 0 to 2 address the entries.
   /// </summary>
   public int GetElementCount() {
      return client.GetBodyElements().Count;
   }

   public string GetElementLocalName(int index) {
      return ((XmlNode) (client.GetBodyElements()[index])).GetLocalName();
   }

   public string GetElementNamespace(int index) {
      return ((XmlNode) (client.GetBodyElements()[index])).GetNamespaceName();
   }

   public string GetElementPrefix(int index) {
      return ((XmlNode) (client.GetBodyElements()[index])).GetPrefix();
   }

   public string GetElementAnnotation(int index) {
      return ((XmlNode) (client.GetBodyElements()[index])).GetAnnotation();
   }

   public string GetElementName() {
      return client.GetElementName();
   }

   public string GetNodeValue() {
      return client.GetNodeValue();
    }

    public string GetNodeText() {
      return client.GetNodeText();
   }

   public string GetNodeLabel() {
      return client.GetNodeLabel();
   }

   /// <summary>
   /// Passes the path to client.SelectPath, the same call the constructor makes with an empty
   /// string.
   /// </summary>
   public void SelectPath(string value) {
      try {
         client.SelectPath(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public string GetCurrentText() {
      return client.GetCurrentText();
   }

   public string GetBodyContent() {
      return client.GetBodyContent();
   }

   /// <summary>
   /// Goes through client.AddCookie with PgpException wrapping, while AddCookieItem(name, value)
   /// appends a Cookie straight to the GetCookies() list without wrapping.
   /// </summary>
   public void AddCookie(string name, string value) {
      try {
         client.AddCookie(name, value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Adds a header through the client, and failures surface as CryptoException.
   /// </summary>
   public void AddHeader(string name, string value) {
      try {
         client.AddHeader(name, value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Goes through client.AddParameter rather than appending a SoapParameter directly as
   /// AddParameterItem does.
   /// </summary>
   public void AddParameter(string name, string value) {
      try {
         client.AddParameter(name, value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Returns whatever client.ParseInt yields for the given name, with PgpException wrapped as
   /// CryptoException.
   /// </summary>
   public string GetParameter(string name) {
      try {
         return client.ParseInt(name);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Calls client.GetSynchronizeEvents only for its effect; nothing is returned to the caller.
   /// </summary>
   public void SynchronizeEvents() {
      try {
         client.GetSynchronizeEvents();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Passes the name to client.ApplyConfig and returns its string result.
   /// </summary>
   public string LookupValue(string name) {
      try {
         return client.ApplyConfig(name);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void PauseBriefly() {
      try {
         client.PauseBriefly();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Calls client.GetActiveThread for its effect only; any failure reported as PgpException
   /// becomes CryptoException.
   /// </summary>
   public void CheckActiveThread() {
      try {
         client.GetActiveThread();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Returns the client's answer for the given path, with PgpException wrapped.
   /// </summary>
   public bool HasPath(string path) {
      try {
         return client.HasPath(path);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   public void Interrupt() {
      try {
         client.Interrupt();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Forwards to client.Reset. The listener and the client reference in this object are left as
   /// they are.
   /// </summary>
   public void Reset() {
      try {
         client.Reset();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Calls client.GetResponseState for its effect only, and returns nothing.
   /// </summary>
   public void UpdateResponseState() {
      try {
         client.GetResponseState();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Calls client.GetLocalPath for its effect only, and returns nothing.
   /// </summary>
   public void RefreshLocalPath() {
      try {
         client.GetLocalPath();
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Returns the client's answer for the given child path, with PgpException wrapped.
   /// </summary>
   public bool HasChildPath(string path) {
      try {
         return client.HasChildPath(path);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Although named as a setter, it returns the string that client.SetAuthorizationString hands
   /// back.
   /// </summary>
   public string SetAuthorizationString(string value) {
      try {
         return client.SetAuthorizationString(value);
      }
      catch (PgpException ex) {
         throw new CryptoException(ex);
      }
   }

   /// <summary>
   /// Each relay method forwards its arguments unchanged to the matching listener callback when a
   /// listener is set, and otherwise drops the call. They are virtual, so a subclass can intercept
   /// callbacks before the listener or in its place.
   /// </summary>
   public virtual void SendCode(int code, string text) {
      if (listener != null) {
         listener.OnNumberText(code, text);
      }
   }

   /// <summary>
   /// Passes name, code and value in the same order to OnNamedValue.
   /// </summary>
   public virtual void SendNamedValue(string name, int code, string value) {
      if (listener != null) {
         listener.OnNamedValue(name, code, value);
      }
   }

   /// <summary>
   /// Forwards the index and text to OnIndexedText.
   /// </summary>
   public virtual void SendText(int index, string text) {
      if (listener != null) {
         listener.OnIndexedText(index, text);
      }
   }

   /// <summary>
   /// Forwards a single index to OnIndex.
   /// </summary>
   public virtual void SendIndex(int index) {
      if (listener != null) {
         listener.OnIndex(index);
      }
   }

   /// <summary>
   /// SendMessage goes to OnCodeText, while SendCode goes to OnNumberText. Both carry an int and a
   /// string, so the method called decides which callback fires, not the arguments.
   /// </summary>
   public virtual void SendMessage(int code, string text) {
      if (listener != null) {
         listener.OnCodeText(code, text);
      }
   }

   /// <summary>
   /// Forwards two strings, in order, to OnPair.
   /// </summary>
   public virtual void SendPair(string first, string second) {
      if (listener != null) {
         listener.OnPair(first, second);
      }
   }

   /// <summary>
   /// Forwards the code and both strings to OnTriple.
   /// </summary>
   public virtual void SendTriple(int code, string first, string second) {
      if (listener != null) {
         listener.OnTriple(code, first, second);
      }
   }

   /// <summary>
   /// The flags array is passed on without copying, so any change the listener makes to it is
   /// visible to the caller after the call returns.
   /// </summary>
   public virtual void SendFlags(string text, bool[] flags) {
      if (listener != null) {
         listener.OnFlags(text, flags);
      }
   }

   /// <summary>
   /// Forwards five strings and a flag, in order, to OnRecord.
   /// </summary>
   public virtual void SendRecord(string first, string second, string third, string fourth, string fifth, bool flag) {
      if (listener != null) {
         listener.OnRecord(first, second, third, fourth, fifth, flag);
      }
   }

   /// <summary>
   /// Passes data to OnBlob without cloning, unlike the certificate setters above, so the listener
   /// and the caller share the same arrays.
   /// </summary>
   public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags) {
      if (listener != null) {
         listener.OnBlob(data, first, second, third, flags);
      }
   }

   /// <summary>
   /// ForwardMessage maps to OnName.
   /// </summary>
   public virtual void ForwardMessage(string message) {
      if (listener != null) {
         listener.OnName(message);
      }
   }

   /// <summary>
   /// Forwards the count to OnCount.
   /// </summary>
   public virtual void SendCount(int count) {
      if (listener != null) {
         listener.OnCount(count);
      }
   }

   /// <summary>
   /// Forwards label, code and text to OnLabeled.
   /// </summary>
   public virtual void SendLabeled(string label, int code, string text) {
      if (listener != null) {
         listener.OnLabeled(label, code, text);
      }
   }

   /// <summary>
   /// SendRange carries a long value between two ints and passes all three to OnLongValue.
   /// </summary>
   public virtual void SendRange(int code, long value, int extra) {
      if (listener != null) {
         listener.OnLongValue(code, value, extra);
      }
   }
}
}
