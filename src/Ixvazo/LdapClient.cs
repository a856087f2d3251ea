/*
 * Wraps one LdapConnection behind flat getters, setters and operation calls, and relays callbacks
 * to an optional IAttachmentWriter. Each setter and operation makes its connection call inside a
 * try block that turns a PgpException into a CryptoException, while most plain getters pass values
 * and exceptions straight through. Numeric settings that have names come in pairs: a code
 * accessor, and a name accessor that translates through a switch and matches names without regard
 * to case through ToUpper. Certificate data is reached through three objects the connection holds
 * (client, server and remote), each with its own accessors. The constructor writes default
 * settings, and Dispose releases the connection and leaves the field null, after which any member
 * that uses the connection fails.
 */
using System;

namespace Ixvazo {
	/// <summary>
	/// The instance is handed to its own LdapConnection at construction, so the connection holds a
	/// reference back to this object as well as being owned by it. All state apart from the event
	/// handler lives in the connection; this class only forwards and converts exceptions.
	/// </summary>
	internal class LdapClient : IItemRelay, IBaseWriter2, IDisposable {
		/// <summary>
		/// These auth codes are the numbers the auth name switches translate. For example,
		/// SetAuthTypeName("kerberos") upper-cases to "KERBEROS" and stores 6, the value of
		/// KerberosAuth. The gap between 2 and 6 is real: codes 3 to 5 have no name and make
		/// GetAuthTypeName throw.
		/// </summary>
		public const int SimpleAuth = 0;
		public const int DigestMd5Auth = 1;
		public const int NegotiateAuth = 2;
		public const int KerberosAuth = 6;
		/// <summary>
		/// Chase codes 0 to 3 match the table in GetReferralChase, so NoChase (3) is the code that
		/// method reports as "NONE", and the code the constructor writes through the same
		/// connection-mode setter that SetReferralChaseCode uses.
		/// </summary>
		public const int AutomaticChase = 0;
		public const int ImplicitChase = 1;
		public const int ExplicitChase = 2;
		public const int NoChase = 3;
		/// <summary>
		/// Scope codes match GetSearchScope and SetSearchScope. WholeSubtreeScope (2) is the code
		/// the constructor passes to the connection's search-scope setter, so GetSearchScope starts
		/// out naming "WHOLE_SUBTREE" unless construction failed before that step.
		/// </summary>
		public const int BaseObjectScope = 0;
		public const int SingleLevelScope = 1;
		public const int WholeSubtreeScope = 2;
		/// <summary>
		/// Alias codes match GetDerefAlias and SetDerefAlias. NeverAlias (0) is the code the
		/// constructor writes, and FindingBaseAlias (2) is spelled "FINDING_BASE_OBJECT" in the
		/// name tables rather than by its constant name.
		/// </summary>
		public const int NeverAlias = 0;
		public const int InSearchingAlias = 1;
		public const int FindingBaseAlias = 2;
		public const int AlwaysAlias = 3;
		/// <summary>
		/// Holds every setting, attribute list, certificate object and operation of this client. It
		/// is set once in the constructor and set to null by Dispose; members that use it then
		/// throw a NullReferenceException, which is not converted because only PgpException is
		/// caught.
		/// </summary>
		LdapConnection connection;
		/// <summary>
		/// May be null from the start or after SetEventHandler(null); every forwarding method below
		/// checks it first, so callbacks with no handler are silently dropped rather than failing.
		/// </summary>
		IAttachmentWriter eventHandler;
		/// <summary>
		/// Chains with a null handler and a null second argument, so the connection receives this
		/// instance in both of its constructor slots.
		/// </summary>
		public LdapClient() : this((IAttachmentWriter)null) {
		}
		public LdapClient(IAttachmentWriter c) : this(c, null) {
		}
		/// <summary>
		/// When d is null the connection gets this instance for its second argument too; a non-null
		/// d replaces only that second slot, while the first argument is always this object.
		/// </summary>
		public LdapClient(IAttachmentWriter c, object d) {
			eventHandler = c;
			// A PgpException from any step here is caught and dropped, so construction always
			// returns normally; the steps after the failing one are skipped. If the LdapConnection
			// constructor itself throws, the field stays null and later calls that use it fail.
			try {
				connection = new LdapConnection(this, (d == null ? this : d));
				// The values written from here on are the starting settings, passed through the
				// same connection setters that the public accessors use: 0 through SetState2 is
				// the code SetAuthTypeName uses for "SIMPLE", and the page size of 0 is written by
				// the call SetSizeLimit makes.
				connection.SetState2(0);
				connection.SetBaseDn("");
				connection.SetPageSize(0);
				// Deref code 0 is what GetDerefAlias names "NEVER"; SetReturnValues(true) on the
				// next line is the same call SetTypesOnly makes.
				connection.SetDerefAliases(0);
				connection.SetReturnValues(true);
				// Search scope 2 is "WHOLE_SUBTREE" in the GetSearchScope table; the zero limits
				// that follow go through the calls SetVersion and SetClientCertificateFormat make.
				connection.SetSearchScope(2);
				connection.SetSearchSizeLimit(0);
				connection.SetTimeLimit(0);
				connection.SetServerName("");
				connection.SetSortAttributes("");
				((SecureTcpClient)connection).SetConnectionMode(3);
				// The cast line above writes connection mode 3, which GetReferralChase names
				// "NONE". The 60 here goes through SetTimeoutSeconds, the same call SetTimeout
				// makes.
				connection.SetTimeoutSeconds(60);
			} catch (PgpException) {
			}
		}
		/// <summary>
		/// Safe to call more than once: the null check makes a second call a no-op, so the
		/// connection's own Dispose runs at most once per instance. After this only SetEventHandler
		/// and the forwarding methods keep working.
		/// </summary>
		public void Dispose() {
			if (connection != null) {
				connection.Dispose();
				connection = null;
			}
		}
		/// <summary>
		/// Replaces the handler at any time, including after Dispose; passing null stops all
		/// forwarding without touching the connection.
		/// </summary>
		public void SetEventHandler(IAttachmentWriter c) {
			eventHandler = c;
		}
		/// <summary>
		/// Like the other plain getters, this has no try block, so whatever the connection throws
		/// reaches the caller unconverted.
		/// </summary>
		public bool IsConnected() {
			return connection.GetSendEnabled();
		}
		/// <summary>
		/// The pattern used by every setter in this class: the connection call runs in a try block
		/// and a PgpException comes back out as a CryptoException wrapping it, so callers catch one
		/// exception type. Other exception types pass through unchanged.
		/// </summary>
		public void SetTlsEnabled(bool c) {
			try {
				connection.SetSendEnabled(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The attribute members all work by position in the connection's attribute list. No bounds
		/// check is made here, so an index outside 0 to GetAttributeCount()-1 raises whatever the
		/// list raises, and it is not converted to CryptoException because only PgpException is
		/// caught.
		/// </summary>
		public void RemoveAttributeAt(int c) {
			connection.GetAttributes().RemoveAt(c);
		}
		public void ClearAttributes() {
			connection.GetAttributes().Clear();
		}
		/// <summary>
		/// Appends at the end, so the new entry's index is the count before the call: with 2
		/// attributes present, the new one is at index 2 and GetAttributeCount() then returns 3.
		/// </summary>
		public void AddAttribute() {
			connection.GetAttributes().Add(new DirectoryAttribute());
		}
		public void AddAttributeNamed(string c) {
			connection.GetAttributes().Add(new DirectoryAttribute(c));
		}
		/// <summary>
		/// The constructor overload chosen depends on how many of name, value and type are
		/// supplied; the new attribute always goes to the end of the list.
		/// </summary>
		public void AddAttributeValue(string c, string d) {
			connection.GetAttributes().Add(new DirectoryAttribute(c, d));
		}
		public void AddAttributeTyped(string c, string d, int e) {
			connection.GetAttributes().Add(new DirectoryAttribute(c, d, e));
		}
		public int GetAttributeCount() {
			return connection.GetAttributes().Count;
		}
		public string GetAttributeName(int c) {
			// Each element is cast to DirectoryAttribute; an element of another type would raise
			// InvalidCastException, which escapes unconverted.
			return ((DirectoryAttribute)connection.GetAttributes()[c]).GetName();
		}
		public void SetAttributeName(int c, string d) {
			try {
				((DirectoryAttribute)connection.GetAttributes()[c]).SetName(d);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The type code read here is the attribute's mod-op value, the same field SetAttributeType
		/// writes.
		/// </summary>
		public int GetAttributeType(int c) {
			return ((DirectoryAttribute)connection.GetAttributes()[c]).GetModOp();
		}
		public void SetAttributeType(int c, int d) {
			try {
				((DirectoryAttribute)connection.GetAttributes()[c]).SetModOp(d);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public byte[] GetAttributeBytes(int c) {
			return ((DirectoryAttribute)connection.GetAttributes()[c]).GetValueBytes();
		}
		/// <summary>
		/// The bytes are decoded with the connection's current encoding name, so the same stored
		/// bytes can read back as different text if that name changes between calls.
		/// </summary>
		public string GetAttributeValue(int c) {
			try {
				return TextEncoder.GetString(((DirectoryAttribute)connection.GetAttributes()[c]).GetValueBytes(), connection.GetEncodingName());
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The array is cloned before it is stored, so the caller may reuse or change its buffer
		/// afterwards; null is passed on as null without cloning.
		/// </summary>
		public void SetAttributeBytes(int c, byte[] d) {
			try {
				((DirectoryAttribute)connection.GetAttributes()[c]).SetBytes((d != null ? (byte[])d.Clone() : null));
			} catch (PgpException k) {
				throw new CryptoException(k);
			}
		}
		/// <summary>
		/// Instead of the whole array, this stores the result of StringHelper.CopyRange over the
		/// given array and the two ints, so the stored value is a new array rather than the
		/// caller's.
		/// </summary>
		public void SetAttributeSegment(int c, byte[] d, int e, int i) {
			try {
				((DirectoryAttribute)connection.GetAttributes()[c]).SetBytes(StringHelper.CopyRange(d, e, i));
			} catch (PgpException k) {
				throw new CryptoException(k);
			}
		}
		/// <summary>
		/// The string is converted by StringHelper.ToBytes, not with the connection's encoding name
		/// that GetAttributeValue uses to decode.
		/// </summary>
		public void SetAttributeText(int c, string d) {
			try {
				((DirectoryAttribute)connection.GetAttributes()[c]).SetBytes(StringHelper.ToBytes(d));
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetAuthTypeCode() {
			return connection.GetState();
		}
		/// <summary>
		/// Translates the stored auth code through a fixed table. For example, code 2 returns
		/// "NEGOTIATE"; code 3 matches no case, so a PgpException with the message "The Enum value
		/// '3' is invalid." is thrown inside the try and reaches the caller as a CryptoException.
		/// </summary>
		public string GetAuthTypeName() {
			try {
				int c = GetAuthTypeCode();
				switch (c) {
				case 0:
					return "SIMPLE";
				case 1:
					return "DIGEST_MD5";
				case 2:
					return "NEGOTIATE";
				case 6:
					return "KERBEROS";
				default:
					// Throwing inside the try is what makes unknown codes surface as
					// CryptoException rather than PgpException.
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetAuthTypeCode(int c) {
			try {
				connection.SetState2(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// Name lookup is case-insensitive through ToUpper: "Negotiate" becomes "NEGOTIATE" and
		/// stores 2. A null name and an unmatched name such as "ntlm" both throw PgpException
		/// inside the try, so the caller sees a CryptoException.
		/// </summary>
		public void SetAuthTypeName(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "SIMPLE":
					// SetAuthTypeCode already converts its own PgpException to CryptoException;
					// the outer catch only handles PgpException, so such a failure is wrapped
					// exactly once, not twice.
					SetAuthTypeCode(0);
					break;
				case "DIGEST_MD5":
					SetAuthTypeCode(1);
					break;
				case "NEGOTIATE":
					SetAuthTypeCode(2);
					break;
				case "KERBEROS":
					SetAuthTypeCode(6);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public bool IsTlsEnabled() {
			return connection.IsConnected();
		}
		public void SetReferralEnabled(bool c) {
			try {
				connection.ConnectInternal(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public bool IsReferralEnabled() {
			return connection.GetDeleteOldRdn();
		}
		public void SetPagingEnabled(bool c) {
			try {
				connection.SetDeleteOldRdn(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetBaseDn() {
			return connection.GetBaseDn();
		}
		public void SetBaseDn(string c) {
			try {
				connection.SetBaseDn(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// Passes null to the proxy settings setter, while SetDefaultControls installs a new
		/// FirewallSettings. The proxy accessors below all act on whatever GetProxySettings
		/// returns, so they need an object installed.
		/// </summary>
		public void ClearDefaultControls() {
			try {
				connection.SetProxySettings(null);
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// A fresh FirewallSettings replaces the previous object, so values set earlier through the
		/// proxy accessors are not carried into it.
		/// </summary>
		public void SetDefaultControls() {
			try {
				connection.SetProxySettings(new FirewallSettings());
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// Each proxy accessor fetches the settings object anew on every call, so it always acts on
		/// the object installed most recently.
		/// </summary>
		public bool IsProxyEnabled() {
			return connection.GetProxySettings().IsAutoDetect();
		}
		public void SetProxyEnabled(bool c) {
			try {
				connection.GetProxySettings().SetAutoDetect(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetProxyType() {
			return connection.GetProxySettings().GetFirewallType();
		}
		/// <summary>
		/// Proxy codes are 0 to 3 plus 10; for example, 10 returns "SOCKS4A", while 4 through 9
		/// match no case and end in a CryptoException with the "is invalid" message.
		/// </summary>
		public string GetProxyTypeName() {
			try {
				int c = GetProxyType();
				switch (c) {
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
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetProxyType(int c) {
			try {
				connection.GetProxySettings().SetFirewallType(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// Case-insensitive like the other name setters: "socks4a" upper-cases to "SOCKS4A" and
		/// stores 10 through SetProxyType, which converts its own failures.
		/// </summary>
		public void SetProxyTypeName(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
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
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public string GetProxyHost() {
			return connection.GetProxySettings().GetHost();
		}
		public void SetProxyHost(string c) {
			try {
				connection.GetProxySettings().SetHost(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetProxyUser() {
			return connection.GetProxySettings().GetPassword();
		}
		public void SetProxyUser(string c) {
			try {
				connection.GetProxySettings().SetPassword(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetProxyPort() {
			return connection.GetProxySettings().GetPort();
		}
		public void SetProxyPort(int c) {
			try {
				connection.GetProxySettings().SetPort(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetProxyPassword() {
			return connection.GetProxySettings().GetUser();
		}
		public void SetProxyPassword(string c) {
			try {
				connection.GetProxySettings().SetUser(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// A read-only flag; there is no matching setter in this class.
		/// </summary>
		public bool IsCaseSensitive() {
			return connection.IsIdle();
		}
		public int GetTimeLimit() {
			return connection.GetProtocolVersion();
		}
		public void SetTimeLimit(int c) {
			try {
				connection.SetProtocolVersion(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetFilter() {
			return connection.GetLocalHost();
		}
		public void SetFilter(string c) {
			try {
				connection.SetLocalHost(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetPageSize() {
			return connection.GetMessageId();
		}
		public void SetReferralChaseValue(int c) {
			try {
				connection.SetMessageId(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetSizeLimit() {
			return connection.GetPageSize();
		}
		public void SetSizeLimit(int c) {
			try {
				connection.SetPageSize(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCustomFilter() {
			return connection.GetPassword();
		}
		public void SetCustomFilter(string c) {
			try {
				connection.SetPassword(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The count and values read the connection's referral list; valid indexes run from 0 to
		/// count-1, and each element is cast to TextValue before its text is returned.
		/// </summary>
		public int GetControlCount() {
			return connection.GetReferrals().Count;
		}
		public string GetControlValue(int c) {
			return ((TextValue)connection.GetReferrals()[c]).GetText();
		}
		/// <summary>
		/// These three getters expose result values only; nothing here writes them, and they carry
		/// no exception conversion.
		/// </summary>
		public int GetRetryCount() {
			return connection.GetResultCode();
		}
		public string GetDistinguishedName() {
			return connection.GetErrorMessage();
		}
		public string GetBindName() {
			return connection.GetMatchedDn();
		}
		public int GetDerefAliasCode() {
			return connection.GetDerefAliases();
		}
		/// <summary>
		/// Deref codes 0 to 3 map to names; for example, 1 returns "IN_SEARCHING". Any other stored
		/// code ends in a CryptoException.
		/// </summary>
		public string GetDerefAlias() {
			try {
				int c = GetDerefAliasCode();
				switch (c) {
				case 0:
					return "NEVER";
				case 1:
					return "IN_SEARCHING";
				case 2:
					return "FINDING_BASE_OBJECT";
				case 3:
					return "ALWAYS";
				default:
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetDerefAliasCode(int c) {
			try {
				connection.SetDerefAliases(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// "finding_base_object" upper-cases to "FINDING_BASE_OBJECT" and stores 2; the shorter
		/// constant-style name "FINDING_BASE" does not match and ends in a CryptoException.
		/// </summary>
		public void SetDerefAlias(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "NEVER":
					SetDerefAliasCode(0);
					break;
				case "IN_SEARCHING":
					SetDerefAliasCode(1);
					break;
				case "FINDING_BASE_OBJECT":
					SetDerefAliasCode(2);
					break;
				case "ALWAYS":
					SetDerefAliasCode(3);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// Reads the flag the constructor sets to true through the same SetReturnValues call that
		/// SetTypesOnly makes.
		/// </summary>
		public bool IsTypesOnly() {
			return connection.GetReturnValues();
		}
		public void SetTypesOnly(bool c) {
			try {
				connection.SetReturnValues(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetSearchScopeCode() {
			return connection.GetSearchScope();
		}
		/// <summary>
		/// Scope codes 0 to 2 have names; any other stored value, for example 5, ends in a
		/// CryptoException carrying "The Enum value '5' is invalid.".
		/// </summary>
		public string GetSearchScope() {
			try {
				int c = GetSearchScopeCode();
				switch (c) {
				case 0:
					return "BASE_OBJECT";
				case 1:
					return "SINGLE_LEVEL";
				case 2:
					return "WHOLE_SUBTREE";
				default:
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetSearchScopeCode(int c) {
			try {
				connection.SetSearchScope(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// "single_level" upper-cases to "SINGLE_LEVEL" and stores 1; a null name is rejected
		/// before ToUpper would be called on it.
		/// </summary>
		public void SetSearchScope(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "BASE_OBJECT":
					SetSearchScopeCode(0);
					break;
				case "SINGLE_LEVEL":
					SetSearchScopeCode(1);
					break;
				case "WHOLE_SUBTREE":
					SetSearchScopeCode(2);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public int GetVersion() {
			return connection.GetSearchSizeLimit();
		}
		public void SetVersion(int c) {
			try {
				connection.SetSearchSizeLimit(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetClientCertificateFormat() {
			return connection.GetTimeLimit();
		}
		public void SetClientCertificateFormat(int c) {
			try {
				connection.SetTimeLimit(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientCertificatePath() {
			return connection.GetServerName();
		}
		public void SetClientCertificatePath(string c) {
			try {
				connection.SetServerName(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetClientCertificateFlags() {
			return connection.GetServerPort();
		}
		public void SetClientCertificateFlags(int c) {
			try {
				connection.SetServerPort(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientCertificatePassword() {
			return connection.GetSortControls();
		}
		public void SetClientCertificatePassword(string c) {
			try {
				connection.SetSortAttributes(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The client-certificate object is replaced as a whole: this clears it,
		/// SetEmptyClientCertificate installs a blank CertificateManager2, and each loader below
		/// builds a new one from its arguments. Values set through the client-key accessors on the
		/// old object are not kept.
		/// </summary>
		public void ClearClientCertificate() {
			try {
				connection.SetClientCertificate(null);
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void SetEmptyClientCertificate() {
			try {
				connection.SetClientCertificate(new CertificateManager2());
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// The path string is passed to the CertificateManager2 constructor as given; any
		/// PgpException from that constructor is converted to CryptoException before the
		/// connection's object is replaced.
		/// </summary>
		public void LoadClientCertificateFile(string c) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void LoadClientCertificateBytes(byte[] c) {
			try {
				connection.SetClientCertificate(new CertificateManager2((c != null ? (byte[])c.Clone() : null)));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void LoadClientCertificateStore(int c, string d, string e, string i) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, d, e, i));
			} catch (PgpException k) {
				throw new CryptoException(k);
			}
		}
		public void LoadClientCertificateStoreEx(int c, string d, string e, string i, string k) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, d, e, i, k));
			} catch (PgpException n) {
				throw new CryptoException(n);
			}
		}
		/// <summary>
		/// Only the byte array argument is cloned; the int and the strings are passed as they are,
		/// and a null array stays null.
		/// </summary>
		public void LoadClientCertificateStoreBytes(int c, string d, string e, byte[] i) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, d, e, (i != null ? (byte[])i.Clone() : null)));
			} catch (PgpException v) {
				throw new CryptoException(v);
			}
		}
		public void LoadClientCertificateBytesStore(int c, byte[] d, string e, string i) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, i));
			} catch (PgpException s) {
				throw new CryptoException(s);
			}
		}
		public void LoadClientCertificateBytesEx(int c, byte[] d, string e, string i, string k) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, i, k));
			} catch (PgpException u) {
				throw new CryptoException(u);
			}
		}
		/// <summary>
		/// Both arrays are cloned separately before the new certificate object is built, so neither
		/// stored copy shares storage with the caller's arrays.
		/// </summary>
		public void LoadClientCertificateBytesPair(int c, byte[] d, string e, byte[] i) {
			try {
				connection.SetClientCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, (i != null ? (byte[])i.Clone() : null)));
			} catch (PgpException v) {
				throw new CryptoException(v);
			}
		}
		/// <summary>
		/// The client-key accessors from here to GetClientKeyOwner all act on the object returned
		/// by GetClientCertificate, fetched anew on each call, so they reflect the most recent
		/// loader call above.
		/// </summary>
		public string GetClientKeyText() {
			return connection.GetClientCertificate().GetNotAfter();
		}
		/// <summary>
		/// Byte getters return the certificate object's array without cloning it, unlike the
		/// setters, which clone on the way in.
		/// </summary>
		public byte[] GetClientKeyBytes() {
			return connection.GetClientCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Cloned on the way in for the same reason as the attribute byte setters: later changes to
		/// the caller's array cannot reach the stored data.
		/// </summary>
		public void SetClientKeyBytes(byte[] c) {
			try {
				connection.GetClientCertificate().SetKeyData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetClientKeySegment(byte[] c, int d, int e) {
			try {
				connection.GetClientCertificate().SetKeyData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetClientKeyTextValue(string c) {
			try {
				connection.GetClientCertificate().SetKeyData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientKeyAlias() {
			return connection.GetClientCertificate().GetNotBefore();
		}
		public string GetClientKeyStoreName() {
			return connection.GetClientCertificate().GetExtKeyUsage();
		}
		public void SetClientKeyStoreName(string c) {
			try {
				connection.GetClientCertificate().SetExtKeyUsage(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientKeySubject() {
			return connection.GetClientCertificate().GetMd5Fingerprint();
		}
		public string GetClientKeyThumbprint() {
			return connection.GetClientCertificate().GetCommonName();
		}
		public string GetClientKeyIssuer() {
			return connection.GetClientCertificate().GetPrivateKeyExport();
		}
		public bool IsClientKeyPresent() {
			return connection.GetClientCertificate().HasPrivateKey();
		}
		public string GetClientKeySerial() {
			return connection.GetClientCertificate().GetPrivateKeyInfo();
		}
		public string GetClientKeyPath() {
			return connection.GetClientCertificate().GetPrivateKeyExportXml();
		}
		public string GetClientKeyFriendlyName() {
			return connection.GetClientCertificate().GetKeyAlgorithmName();
		}
		public void SetClientKeyAlias(string c) {
			try {
				connection.GetClientCertificate().SetStorePasswordIfOpen(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetClientKeyFlags() {
			return connection.GetClientCertificate().GetVersion();
		}
		public string GetClientKeyProvider() {
			return connection.GetClientCertificate().GetSerialNumber();
		}
		public string GetClientKeyContainer() {
			return connection.GetClientCertificate().GetSignature();
		}
		public byte[] GetClientKeyRaw() {
			return connection.GetClientCertificate().GetCertData();
		}
		public void SetClientKeyRawBytes(byte[] c) {
			try {
				connection.GetClientCertificate().SetCertData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetClientKeyRawSegment(byte[] c, int d, int e) {
			try {
				connection.GetClientCertificate().SetCertData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetClientKeyRawText(string c) {
			try {
				connection.GetClientCertificate().SetCertData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientKeyName() {
			return connection.GetClientCertificate().GetStorePassword();
		}
		public void SetClientKeyName(string c) {
			try {
				connection.GetClientCertificate().SetStorePassword(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The format code comes straight from the certificate object's store type, with no range
		/// check here; GetClientKeyFormatName applies the table.
		/// </summary>
		public int GetClientKeyFormat() {
			return connection.GetClientCertificate().GetStoreType();
		}
		/// <summary>
		/// Codes 0 to 22 each have a name and 99 means "AUTO"; for example, 3 returns "PFXBLOB".
		/// Codes 23 to 98 and negative values match no case and end in a CryptoException.
		/// </summary>
		public string GetClientKeyFormatName() {
			try {
				int c = GetClientKeyFormat();
				switch (c) {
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
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetClientKeyFormatCode(int c) {
			try {
				connection.GetClientCertificate().SetStoreType(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// Name matching ignores case: "pemkey_file" becomes "PEMKEY_FILE" and stores 6, "auto"
		/// stores 99, while an unlisted name such as "pem" ends in a CryptoException.
		/// </summary>
		public void SetClientKeyFormatName(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "USER":
					SetClientKeyFormatCode(0);
					break;
				case "MACHINE":
					SetClientKeyFormatCode(1);
					break;
				case "PFXFILE":
					SetClientKeyFormatCode(2);
					break;
				case "PFXBLOB":
					SetClientKeyFormatCode(3);
					break;
				case "JKSFILE":
					SetClientKeyFormatCode(4);
					break;
				case "JKSBLOB":
					SetClientKeyFormatCode(5);
					break;
				case "PEMKEY_FILE":
					SetClientKeyFormatCode(6);
					break;
				case "PEMKEY_BLOB":
					SetClientKeyFormatCode(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetClientKeyFormatCode(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetClientKeyFormatCode(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetClientKeyFormatCode(10);
					break;
				case "P7BFILE":
					SetClientKeyFormatCode(11);
					break;
				case "P7BBLOB":
					SetClientKeyFormatCode(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetClientKeyFormatCode(13);
					break;
				case "PPKFILE":
					SetClientKeyFormatCode(14);
					break;
				case "PPKBLOB":
					SetClientKeyFormatCode(15);
					break;
				case "XMLFILE":
					SetClientKeyFormatCode(16);
					break;
				case "XMLBLOB":
					SetClientKeyFormatCode(17);
					break;
				case "JWKFILE":
					SetClientKeyFormatCode(18);
					break;
				case "JWKBLOB":
					SetClientKeyFormatCode(19);
					break;
				case "SECURITY_KEY":
					SetClientKeyFormatCode(20);
					break;
				case "BCFKSFILE":
					SetClientKeyFormatCode(21);
					break;
				case "BCFKSBLOB":
					SetClientKeyFormatCode(22);
					break;
				case "AUTO":
					SetClientKeyFormatCode(99);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public string GetClientKeyUsage() {
			return connection.GetClientCertificate().GetSubjectNameText();
		}
		public void SetClientKeyUsage(string c) {
			try {
				connection.GetClientCertificate().SetKeyAlias(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientKeyComment() {
			return connection.GetClientCertificate().GetSubjectAltNames();
		}
		public string GetClientKeyAuthority() {
			return connection.GetClientCertificate().GetSubjectKeyHash();
		}
		public string GetClientKeyHash() {
			return connection.GetClientCertificate().GetSubjectText();
		}
		public string GetClientKeyAlgorithm() {
			return connection.GetClientCertificate().GetIssuerHash();
		}
		public string GetClientKeyCurve() {
			return connection.GetClientCertificate().GetKeyUsageName();
		}
		public void SetClientKeyCurve(string c) {
			try {
				connection.GetClientCertificate().SetKeyUsageName(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetClientKeyLength() {
			return connection.GetClientCertificate().GetKeyUsageFlags();
		}
		public void SetClientKeyLength(int c) {
			try {
				connection.GetClientCertificate().SetKeyUsageFlags(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetClientKeyOwner() {
			return connection.GetClientCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// This and the loaders that follow replace the connection's server-certificate object, the
		/// same object the GetCaKey and SetCaKey accessors further down read and modify.
		/// </summary>
		public void ClearClientKey() {
			try {
				connection.SetServerCertificate(null);
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void SetEmptyClientKey() {
			try {
				connection.SetServerCertificate(new CertificateManager2());
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void LoadClientKeyFile(string c) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The array is cloned before the CertificateManager2 is built from it, matching the other
		/// byte-taking loaders.
		/// </summary>
		public void LoadClientKeyBytes(byte[] c) {
			try {
				connection.SetServerCertificate(new CertificateManager2((c != null ? (byte[])c.Clone() : null)));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void LoadClientKeyStore(int c, string d, string e, string i) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, d, e, i));
			} catch (PgpException k) {
				throw new CryptoException(k);
			}
		}
		public void LoadClientKeyStoreEx(int c, string d, string e, string i, string k) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, d, e, i, k));
			} catch (PgpException n) {
				throw new CryptoException(n);
			}
		}
		public void LoadClientKeyStoreBytes(int c, string d, string e, byte[] i) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, d, e, (i != null ? (byte[])i.Clone() : null)));
			} catch (PgpException v) {
				throw new CryptoException(v);
			}
		}
		public void LoadClientKeyBytesStore(int c, byte[] d, string e, string i) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, i));
			} catch (PgpException s) {
				throw new CryptoException(s);
			}
		}
		public void LoadClientKeyBytesEx(int c, byte[] d, string e, string i, string k) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, i, k));
			} catch (PgpException u) {
				throw new CryptoException(u);
			}
		}
		/// <summary>
		/// Both arrays are cloned separately, and a null in either position is passed on as null.
		/// </summary>
		public void LoadClientKeyBytesPair(int c, byte[] d, string e, byte[] i) {
			try {
				connection.SetServerCertificate(new CertificateManager2(c, (d != null ? (byte[])d.Clone() : null), e, (i != null ? (byte[])i.Clone() : null)));
			} catch (PgpException v) {
				throw new CryptoException(v);
			}
		}
		/// <summary>
		/// Same accessor set as the client-key group, but each call fetches GetServerCertificate,
		/// so these reflect whichever object ClearClientKey, SetEmptyClientKey or a LoadClientKey
		/// method installed last.
		/// </summary>
		public string GetCaKeyText() {
			return connection.GetServerCertificate().GetNotAfter();
		}
		public byte[] GetCaKeyBytes() {
			return connection.GetServerCertificate().GetPublicBytes();
		}
		public void SetCaKeyBytes(byte[] c) {
			try {
				connection.GetServerCertificate().SetKeyData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetCaKeySegment(byte[] c, int d, int e) {
			try {
				connection.GetServerCertificate().SetKeyData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetCaKeyTextValue(string c) {
			try {
				connection.GetServerCertificate().SetKeyData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCaKeyAlias() {
			return connection.GetServerCertificate().GetNotBefore();
		}
		public string GetCaKeyStoreName() {
			return connection.GetServerCertificate().GetExtKeyUsage();
		}
		public void SetCaKeyStoreName(string c) {
			try {
				connection.GetServerCertificate().SetExtKeyUsage(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCaKeySubject() {
			return connection.GetServerCertificate().GetMd5Fingerprint();
		}
		public string GetCaKeyThumbprint() {
			return connection.GetServerCertificate().GetCommonName();
		}
		public string GetCaKeyIssuer() {
			return connection.GetServerCertificate().GetPrivateKeyExport();
		}
		public bool IsCaKeyPresent() {
			return connection.GetServerCertificate().HasPrivateKey();
		}
		public string GetCaKeySerial() {
			return connection.GetServerCertificate().GetPrivateKeyInfo();
		}
		public string GetCaKeyPath() {
			return connection.GetServerCertificate().GetPrivateKeyExportXml();
		}
		public string GetCaKeyFriendlyName() {
			return connection.GetServerCertificate().GetKeyAlgorithmName();
		}
		public void SetCaKeyAlias(string c) {
			try {
				connection.GetServerCertificate().SetStorePasswordIfOpen(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetCaKeyFlags() {
			return connection.GetServerCertificate().GetVersion();
		}
		public string GetCaKeyProvider() {
			return connection.GetServerCertificate().GetSerialNumber();
		}
		public string GetCaKeyContainer() {
			return connection.GetServerCertificate().GetSignature();
		}
		public byte[] GetCaKeyRaw() {
			return connection.GetServerCertificate().GetCertData();
		}
		public void SetCaKeyRawBytes(byte[] c) {
			try {
				connection.GetServerCertificate().SetCertData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetCaKeyRawSegment(byte[] c, int d, int e) {
			try {
				connection.GetServerCertificate().SetCertData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetCaKeyRawText(string c) {
			try {
				connection.GetServerCertificate().SetCertData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCaKeyName() {
			return connection.GetServerCertificate().GetStorePassword();
		}
		public void SetCaKeyName(string c) {
			try {
				connection.GetServerCertificate().SetStorePassword(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetCaKeyFormat() {
			return connection.GetServerCertificate().GetStoreType();
		}
		/// <summary>
		/// Uses the same table as GetClientKeyFormatName: 0 to 22 plus 99 for "AUTO"; for example,
		/// 16 returns "XMLFILE", and an unlisted code ends in a CryptoException.
		/// </summary>
		public string GetCaKeyFormatName() {
			try {
				int c = GetCaKeyFormat();
				switch (c) {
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
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetCaKeyFormatCode(int c) {
			try {
				connection.GetServerCertificate().SetStoreType(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// "jwkblob" upper-cases to "JWKBLOB" and stores 19 through SetCaKeyFormatCode; the table
		/// must stay in step with GetCaKeyFormatName for names to round-trip.
		/// </summary>
		public void SetCaKeyFormatName(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "USER":
					SetCaKeyFormatCode(0);
					break;
				case "MACHINE":
					SetCaKeyFormatCode(1);
					break;
				case "PFXFILE":
					SetCaKeyFormatCode(2);
					break;
				case "PFXBLOB":
					SetCaKeyFormatCode(3);
					break;
				case "JKSFILE":
					SetCaKeyFormatCode(4);
					break;
				case "JKSBLOB":
					SetCaKeyFormatCode(5);
					break;
				case "PEMKEY_FILE":
					SetCaKeyFormatCode(6);
					break;
				case "PEMKEY_BLOB":
					SetCaKeyFormatCode(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetCaKeyFormatCode(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetCaKeyFormatCode(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetCaKeyFormatCode(10);
					break;
				case "P7BFILE":
					SetCaKeyFormatCode(11);
					break;
				case "P7BBLOB":
					SetCaKeyFormatCode(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetCaKeyFormatCode(13);
					break;
				case "PPKFILE":
					SetCaKeyFormatCode(14);
					break;
				case "PPKBLOB":
					SetCaKeyFormatCode(15);
					break;
				case "XMLFILE":
					SetCaKeyFormatCode(16);
					break;
				case "XMLBLOB":
					SetCaKeyFormatCode(17);
					break;
				case "JWKFILE":
					SetCaKeyFormatCode(18);
					break;
				case "JWKBLOB":
					SetCaKeyFormatCode(19);
					break;
				case "SECURITY_KEY":
					SetCaKeyFormatCode(20);
					break;
				case "BCFKSFILE":
					SetCaKeyFormatCode(21);
					break;
				case "BCFKSBLOB":
					SetCaKeyFormatCode(22);
					break;
				case "AUTO":
					SetCaKeyFormatCode(99);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public string GetCaKeyUsage() {
			return connection.GetServerCertificate().GetSubjectNameText();
		}
		public void SetCaKeyUsage(string c) {
			try {
				connection.GetServerCertificate().SetKeyAlias(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCaKeyComment() {
			return connection.GetServerCertificate().GetSubjectAltNames();
		}
		public string GetCaKeyAuthority() {
			return connection.GetServerCertificate().GetSubjectKeyHash();
		}
		public string GetCaKeyHash() {
			return connection.GetServerCertificate().GetSubjectText();
		}
		public string GetCaKeyAlgorithm() {
			return connection.GetServerCertificate().GetIssuerHash();
		}
		public string GetCaKeyCurve() {
			return connection.GetServerCertificate().GetKeyUsageName();
		}
		public void SetCaKeyCurve(string c) {
			try {
				connection.GetServerCertificate().SetKeyUsageName(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetCaKeyLength() {
			return connection.GetServerCertificate().GetKeyUsageFlags();
		}
		public void SetCaKeyLength(int c) {
			try {
				connection.GetServerCertificate().SetKeyUsageFlags(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetCaKeyOwner() {
			return connection.GetServerCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Reads a flag on the connection; the setter below writes through SetConnectionModeEnabled
		/// and converts its failures like the other setters.
		/// </summary>
		public bool IsCertificateCheckEnabled() {
			return connection.IsConnectionModeSet();
		}
		public void SetCertificateCheckEnabled(bool c) {
			try {
				connection.SetConnectionModeEnabled(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// The peer-key accessors act on the object returned by GetRemoteCertificate, fetched anew
		/// on each call. This class has no loader that replaces that object, so only its fields are
		/// read and written here.
		/// </summary>
		public string GetPeerKeyText() {
			return connection.GetRemoteCertificate().GetNotAfter();
		}
		public byte[] GetPeerKeyBytes() {
			return connection.GetRemoteCertificate().GetPublicBytes();
		}
		/// <summary>
		/// Cloned on the way in; the getters in this group return the object's arrays directly.
		/// </summary>
		public void SetPeerKeyBytes(byte[] c) {
			try {
				connection.GetRemoteCertificate().SetKeyData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetPeerKeySegment(byte[] c, int d, int e) {
			try {
				connection.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetPeerKeyTextValue(string c) {
			try {
				connection.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetPeerKeyAlias() {
			return connection.GetRemoteCertificate().GetNotBefore();
		}
		public string GetPeerKeyStoreName() {
			return connection.GetRemoteCertificate().GetExtKeyUsage();
		}
		public void SetPeerKeyStoreName(string c) {
			try {
				connection.GetRemoteCertificate().SetExtKeyUsage(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetPeerKeySubject() {
			return connection.GetRemoteCertificate().GetMd5Fingerprint();
		}
		public string GetPeerKeyThumbprint() {
			return connection.GetRemoteCertificate().GetCommonName();
		}
		public string GetPeerKeyIssuer() {
			return connection.GetRemoteCertificate().GetPrivateKeyExport();
		}
		public bool IsPeerKeyPresent() {
			return connection.GetRemoteCertificate().HasPrivateKey();
		}
		public string GetPeerKeySerial() {
			return connection.GetRemoteCertificate().GetPrivateKeyInfo();
		}
		public string GetPeerKeyPath() {
			return connection.GetRemoteCertificate().GetPrivateKeyExportXml();
		}
		public string GetPeerKeyFriendlyName() {
			return connection.GetRemoteCertificate().GetKeyAlgorithmName();
		}
		public void SetPeerKeyAlias(string c) {
			try {
				connection.GetRemoteCertificate().SetStorePasswordIfOpen(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetPeerKeyFlags() {
			return connection.GetRemoteCertificate().GetVersion();
		}
		public string GetPeerKeyProvider() {
			return connection.GetRemoteCertificate().GetSerialNumber();
		}
		public string GetPeerKeyContainer() {
			return connection.GetRemoteCertificate().GetSignature();
		}
		public byte[] GetPeerKeyRaw() {
			return connection.GetRemoteCertificate().GetCertData();
		}
		public void SetPeerKeyRawBytes(byte[] c) {
			try {
				connection.GetRemoteCertificate().SetCertData((c != null ? (byte[])c.Clone() : null));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetPeerKeyRawSegment(byte[] c, int d, int e) {
			try {
				connection.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(c, d, e));
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void SetPeerKeyRawText(string c) {
			try {
				connection.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(c));
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetPeerKeyName() {
			return connection.GetRemoteCertificate().GetStorePassword();
		}
		public void SetPeerKeyName(string c) {
			try {
				connection.GetRemoteCertificate().SetStorePassword(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetPeerKeyFormat() {
			return connection.GetRemoteCertificate().GetStoreType();
		}
		/// <summary>
		/// Same 0 to 22 plus 99 table as the other two key groups; for example, 13 returns
		/// "SSHPUBLIC_KEY_FILE".
		/// </summary>
		public string GetPeerKeyFormatName() {
			try {
				int c = GetPeerKeyFormat();
				switch (c) {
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
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void SetPeerKeyFormatCode(int c) {
			try {
				connection.GetRemoteCertificate().SetStoreType(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// Same names and codes as the other two format-name setters; "ppkfile" stores 14.
		/// </summary>
		public void SetPeerKeyFormatName(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "USER":
					SetPeerKeyFormatCode(0);
					break;
				case "MACHINE":
					SetPeerKeyFormatCode(1);
					break;
				case "PFXFILE":
					SetPeerKeyFormatCode(2);
					break;
				case "PFXBLOB":
					SetPeerKeyFormatCode(3);
					break;
				case "JKSFILE":
					SetPeerKeyFormatCode(4);
					break;
				case "JKSBLOB":
					SetPeerKeyFormatCode(5);
					break;
				case "PEMKEY_FILE":
					SetPeerKeyFormatCode(6);
					break;
				case "PEMKEY_BLOB":
					SetPeerKeyFormatCode(7);
					break;
				case "PUBLIC_KEY_FILE":
					SetPeerKeyFormatCode(8);
					break;
				case "PUBLIC_KEY_BLOB":
					SetPeerKeyFormatCode(9);
					break;
				case "SSHPUBLIC_KEY_BLOB":
					SetPeerKeyFormatCode(10);
					break;
				case "P7BFILE":
					SetPeerKeyFormatCode(11);
					break;
				case "P7BBLOB":
					SetPeerKeyFormatCode(12);
					break;
				case "SSHPUBLIC_KEY_FILE":
					SetPeerKeyFormatCode(13);
					break;
				case "PPKFILE":
					SetPeerKeyFormatCode(14);
					break;
				case "PPKBLOB":
					SetPeerKeyFormatCode(15);
					break;
				case "XMLFILE":
					SetPeerKeyFormatCode(16);
					break;
				case "XMLBLOB":
					SetPeerKeyFormatCode(17);
					break;
				case "JWKFILE":
					SetPeerKeyFormatCode(18);
					break;
				case "JWKBLOB":
					SetPeerKeyFormatCode(19);
					break;
				case "SECURITY_KEY":
					SetPeerKeyFormatCode(20);
					break;
				case "BCFKSFILE":
					SetPeerKeyFormatCode(21);
					break;
				case "BCFKSBLOB":
					SetPeerKeyFormatCode(22);
					break;
				case "AUTO":
					SetPeerKeyFormatCode(99);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public string GetPeerKeyUsage() {
			return connection.GetRemoteCertificate().GetSubjectNameText();
		}
		public void SetPeerKeyUsage(string c) {
			try {
				connection.GetRemoteCertificate().SetKeyAlias(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetPeerKeyComment() {
			return connection.GetRemoteCertificate().GetSubjectAltNames();
		}
		public string GetPeerKeyAuthority() {
			return connection.GetRemoteCertificate().GetSubjectKeyHash();
		}
		public string GetPeerKeyHash() {
			return connection.GetRemoteCertificate().GetSubjectText();
		}
		public string GetPeerKeyAlgorithm() {
			return connection.GetRemoteCertificate().GetIssuerHash();
		}
		public string GetPeerKeyCurve() {
			return connection.GetRemoteCertificate().GetKeyUsageName();
		}
		public void SetPeerKeyCurve(string c) {
			try {
				connection.GetRemoteCertificate().SetKeyUsageName(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public int GetPeerKeyLength() {
			return connection.GetRemoteCertificate().GetKeyUsageFlags();
		}
		public void SetPeerKeyLength(int c) {
			try {
				connection.GetRemoteCertificate().SetKeyUsageFlags(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public string GetPeerKeyOwner() {
			return connection.GetRemoteCertificate().GetSignatureAlgorithm();
		}
		/// <summary>
		/// Reads the connection mode that the constructor and SetReferralChaseCode write;
		/// GetReferralChase turns it into a name.
		/// </summary>
		public int GetReferralChaseCode() {
			return connection.GetConnectionMode();
		}
		/// <summary>
		/// Codes 0 to 3 match the chase constants; the constructor's 3 is reported as "NONE", while
		/// 4 ends in a CryptoException.
		/// </summary>
		public string GetReferralChase() {
			try {
				int c = GetReferralChaseCode();
				switch (c) {
				case 0:
					return "AUTOMATIC";
				case 1:
					return "IMPLICIT";
				case 2:
					return "EXPLICIT";
				case 3:
					return "NONE";
				default:
					throw new PgpException(("The Enum value '" + (c.ToString() + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The write goes through a cast to SecureTcpClient; if the cast failed, the resulting
		/// InvalidCastException would escape unconverted, since only PgpException is caught.
		/// </summary>
		public void SetReferralChaseCode(int c) {
			try {
				((SecureTcpClient)connection).SetConnectionMode(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// "implicit" upper-cases to "IMPLICIT" and stores 1; this setter and the constructor write
		/// through the same cast call.
		/// </summary>
		public void SetReferralChase(string c) {
			try {
				if (c == null)
					throw new PgpException("The Enum string value can't be null.");
				switch (c.ToUpper()) {
				case "AUTOMATIC":
					SetReferralChaseCode(0);
					break;
				case "IMPLICIT":
					SetReferralChaseCode(1);
					break;
				case "EXPLICIT":
					SetReferralChaseCode(2);
					break;
				case "NONE":
					SetReferralChaseCode(3);
					break;
				default:
					throw new PgpException(("The Enum string value '" + (c + "' is invalid.")));
				}
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		/// <summary>
		/// The constructor writes 60 through the same SetTimeoutSeconds call that SetTimeout makes.
		/// </summary>
		public int GetTimeout() {
			return connection.GetTimeoutSeconds();
		}
		public void SetTimeout(int c) {
			try {
				connection.SetTimeoutSeconds(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void SetConnectTimeout(int c) {
			try {
				connection.Abandon(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		/// <summary>
		/// From here the operation methods each make one connection call and convert PgpException
		/// to CryptoException. They keep no state of their own, so any order of calls these
		/// operations need is enforced by the connection, not by this class.
		/// </summary>
		public void Connect() {
			try {
				connection.Add();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// Returns the connection's string unchanged; only the exception type is converted.
		/// </summary>
		public string ResolveName(string c) {
			try {
				return connection.GetAttributeValue(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void Bind() {
			try {
				connection.BeginBindRequest();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// The three strings go to the connection in the order given, with no checks for null or
		/// empty values here.
		/// </summary>
		public void Search(string c, string d, string e) {
			try {
				connection.ChangePassword(c, d, e);
			} catch (PgpException i) {
				throw new CryptoException(i);
			}
		}
		public void Unbind() {
			try {
				connection.Compare();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// The connection is cast to SecurityProvider before the call; an InvalidCastException
		/// would pass through unconverted, while the returned string is passed back as is.
		/// </summary>
		public string NormalizeName(string c) {
			try {
				return ((SecurityProvider)connection).ApplyConfig(c);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void StartTls() {
			try {
				connection.SendDelete();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// Follows the same single-call pattern as the other operations and takes no arguments.
		/// </summary>
		public void Rtorlelix() {
			try {
				connection.PauseBriefly();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// The byte array is passed on without cloning, unlike the setters above, so the connection
		/// receives the caller's own array.
		/// </summary>
		public void SendRequest(string c, byte[] d) {
			try {
				connection.SendExtended(c, d);
			} catch (PgpException e) {
				throw new CryptoException(e);
			}
		}
		public void Refresh() {
			try {
				connection.Interrupt();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void Abandon() {
			try {
				connection.ListComputers();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void DeleteEntry(string c) {
			try {
				connection.ListGroupMembers(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void StartSession() {
			try {
				connection.ListGroups();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void SearchRaw(string c) {
			try {
				connection.ListUserGroups(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void Flush() {
			try {
				connection.Modify();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void RemoveEntry(string c) {
			try {
				connection.ModifyRdn(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void AddEntry(string c) {
			try {
				connection.MoveEntry(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void Reset() {
			try {
				connection.Reset();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		public void ModifyEntry(string c) {
			try {
				connection.Search(c);
			} catch (PgpException d) {
				throw new CryptoException(d);
			}
		}
		public void Cancel() {
			try {
				connection.Unbind();
			} catch (PgpException c) {
				throw new CryptoException(c);
			}
		}
		/// <summary>
		/// The callback methods are virtual and forward one to one: each checks eventHandler and
		/// passes its arguments unchanged to a single IAttachmentWriter method. A subclass can
		/// override them to intercept a callback, and with no handler set each one does nothing.
		/// </summary>
		public virtual void OnSearchEntry(string c, string d, string e, int i, string k) {
			if (eventHandler != null)
				eventHandler.OnTransferStart(c, d, e, i, k);
		}
		public virtual void OnError(int c, string d) {
			if (eventHandler != null)
				eventHandler.OnTransferProgress(c, d);
		}
		public virtual void OnWarning(string c, int d, string e) {
			if (eventHandler != null)
				eventHandler.OnTransferChunk(c, d, e);
		}
		public virtual void OnInfo(int c, string d) {
			if (eventHandler != null)
				eventHandler.OnTransferPause(c, d);
		}
		public virtual void OnDebug(int c, string d) {
			if (eventHandler != null)
				eventHandler.OnTransferResume(c, d);
		}
		/// <summary>
		/// The byte array reaches the handler as the same reference, so a handler that changes its
		/// contents changes the caller's array.
		/// </summary>
		public virtual void OnBinaryResponse(int c, string d, int e, string i, string k, byte[] n) {
			if (eventHandler != null)
				eventHandler.OnTransferData(c, d, e, i, k, n);
		}
		public virtual void OnMessage(string c, string d, string e) {
			if (eventHandler != null)
				eventHandler.OnLinkOpened(c, d, e);
		}
		public virtual void OnResponse(int c, string d, string e) {
			if (eventHandler != null)
				eventHandler.OnLinkClosed(c, d, e);
		}
		public virtual void OnWarningDetail(int c, string d, int e, string i) {
			if (eventHandler != null)
				eventHandler.OnLinkOpenedWithId(c, d, e, i);
		}
		public virtual void OnMessageDetail(int c, string d, int e, string i) {
			if (eventHandler != null)
				eventHandler.OnLinkClosedWithId(c, d, e, i);
		}
		/// <summary>
		/// The bool array is passed by reference, so values a handler writes into it are visible to
		/// whoever called OnResult once this returns.
		/// </summary>
		public virtual void OnResult(int c, string d, int e, string i, bool[] k) {
			if (eventHandler != null)
				eventHandler.OnRosterChanged(c, d, e, i, k);
		}
		public virtual void OnBind(int c, string d) {
			if (eventHandler != null)
				eventHandler.OnPeerJoined(c, d);
		}
		public virtual void OnUnbind(int c, string d) {
			if (eventHandler != null)
				eventHandler.OnPeerLeft(c, d);
		}
		/// <summary>
		/// As with OnResult, the bool array is shared with the handler, so anything the handler
		/// writes into it is visible to the code that called ForwardBlob.
		/// </summary>
		public virtual void ForwardBlob(byte[] c, string d, string e, string i, bool[] k) {
			if (eventHandler != null)
				eventHandler.OnSnapshotReady(c, d, e, i, k);
		}
		public virtual void ForwardMessage(string c) {
			if (eventHandler != null)
				eventHandler.OnRetired(c);
		}
		/// <summary>
		/// The five strings reach the handler unchanged; with no handler set, the call does
		/// nothing.
		/// </summary>
		public virtual void OnCertificate(string c, string d, string e, string i, string k) {
			if (eventHandler != null)
				eventHandler.OnHandshakeDone(c, d, e, i, k);
		}
	}
}
