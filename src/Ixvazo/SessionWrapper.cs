using System;

namespace Ixvazo {
    /// <summary>
    /// The wrapper hands itself to its own lookup as a constructor argument, so the lookup holds a
    /// reference back to it. Dispose is the only cleanup step, and it releases that lookup.
    /// </summary>
    internal class SessionWrapper : IContactWriter, IBaseWriter2, IDisposable {
        /// <summary>
        /// These are the codes stored through SetAuthScheme. GetAuthMethodName and
        /// SetAuthMethodName translate between them and upper-case names. The proxy-auth name
        /// tables further down reuse 0 to 5 as literals but have no entry for 6.
        /// </summary>
        public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOAuth = 6;

        /// <summary>
        /// Created once in the constructor and set to null by Dispose. Every accessor dereferences
        /// it directly, so calling one after Dispose throws NullReferenceException rather than
        /// CryptoException.
        /// </summary>
        private ServiceMetadataLookup lookup;

        /// <summary>
        /// Optional receiver for relayed events. Null is allowed at any time and turns every relay
        /// method at the end of the class into a no-op.
        /// </summary>
        private IDocumentWriter2 sink;
        //constructors

        public SessionWrapper()
            : this(null) {
        }

        /// <summary>
        /// Passes a null sync object, which the three-argument constructor replaces with this
        /// instance.
        /// </summary>
        public SessionWrapper(IDocumentWriter2 eventSink)
            : this(eventSink, null) {
        }

        /// <summary>
        /// The sink is assigned first, so it is already in place while the lookup is built and
        /// configured below.
        /// </summary>
        public SessionWrapper(IDocumentWriter2 eventSink, object syncRoot) {
            sink = eventSink;
            // A PgpException from any step ends the sequence there and is dropped, so later
            // defaults are not applied. If the ServiceMetadataLookup constructor itself throws,
            // lookup stays null. Unlike the public setters, nothing is rethrown here.
            try {
                // The second argument is syncRoot when one is supplied; otherwise each instance
                // passes itself. The first argument gives the lookup this wrapper's relay methods.
                lookup = new ServiceMetadataLookup(this, syncRoot == null ? this : syncRoot);
                // Scheme 0 is AuthBasic, which GetAuthMethodName reports as BASIC. The calls that
                // follow give each configurable value its starting state through the same lookup
                // methods the public setters use.
                lookup.SetAuthScheme(0);
                lookup.ApplyConfig("");
                lookup.SetAuthorizationString("");
                lookup.SetThreadCulture("");
                lookup.SetPassword("");
                // 0 is the starting value GetTimeout reads back through GetProcessCount.
                lookup.SetProcessCount(0);
                lookup.Head("");
                lookup.SetProcessIdentifier("");
                // -1 is the starting value GetPort reads back through GetSelectedIndex until
                // SetPort stores another.
                lookup.SetSelectedIndex(-1);
                // GetLength takes a string here and is the same call SetRealm uses, so this step
                // gives the realm an empty start.
                lookup.GetLength("");
                // PassThrough is the call SetPrivateKeyPolicy uses, so the policy starts empty.
                lookup.PassThrough("");
                // 60 is the starting value GetRetryCount reads back through GetTimeoutSeconds.
                lookup.SetTimeoutSeconds(60);
                lookup.SetUserName("");
            }
            catch (PgpException) {
            }
        }

        /// <summary>
        /// A second call does nothing because the null check skips it. Afterwards only SetEventSink
        /// and the relay methods still work, since they touch sink alone.
        /// </summary>
        public void Dispose() {
            if (lookup != null) {
                lookup.Dispose();
                lookup = null;
            }
        }

        /// <summary>
        /// Replaces the relay target without touching the lookup. The lookup keeps its reference to
        /// this wrapper, so later events reach the new sink with no re-registration.
        /// </summary>
        public void SetEventSink(IDocumentWriter2 eventSink) {
            sink = eventSink;
        }

        /// <summary>
        /// Returns the raw scheme code without validation; only GetAuthMethodName rejects codes it
        /// has no name for.
        /// </summary>
        public int GetAuthMethod() {
            return lookup.GetAuthScheme();
        }

        /// <summary>
        /// Maps the code through the Auth* constants; a stored 4, for example, returns NTLM. A code
        /// the table lacks, such as 7, reaches the default branch. The PgpException thrown there is
        /// caught below and rethrown as CryptoException, so an unknown code surfaces only as
        /// CryptoException.
        /// </summary>
        public string GetAuthMethodName() {
            try {
                int code = GetAuthMethod();
                switch (code) {
                    case AuthBasic:
                        return "BASIC";
                    case AuthDigest:
                        return "DIGEST";
                    case AuthProprietary:
                        return "PROPRIETARY";
                    case AuthNone:
                        return "NONE";
                    case AuthNtlm:
                        return "NTLM";
                    case AuthNegotiate:
                        return "NEGOTIATE";
                    case AuthOAuth:
                        return "OAUTH";
                    default:
                        // The message embeds the offending number so the wrapped CryptoException
                        // shows which code was found.
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes any integer straight to SetAuthScheme, so any range check happens inside the
        /// lookup. A PgpException it raises is rewrapped.
        /// </summary>
        public void SetAuthMethod(int value) {
            try {
                lookup.SetAuthScheme(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }



        /// <summary>
        /// Matching ignores case because of ToUpper, so "ntlm" selects AuthNtlm (4). Each branch
        /// goes through SetAuthMethod, which keeps the numeric setter the single path into the
        /// lookup.
        /// </summary>
        public void SetAuthMethodName(string value) {
            try {
                // Null is rejected up front because calling ToUpper on it would throw
                // NullReferenceException, which the PgpException catch would not convert.
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // The labels must stay identical to the strings GetAuthMethodName returns, so a
                // name read from the getter can be passed back here.
                switch (value.ToUpper()) {
                    case "BASIC":
                        SetAuthMethod(AuthBasic);
                        break;
                    case "DIGEST":
                        SetAuthMethod(AuthDigest);
                        break;
                    case "PROPRIETARY":
                        SetAuthMethod(AuthProprietary);
                        break;
                    case "NONE":
                        SetAuthMethod(AuthNone);
                        break;
                    case "NTLM":
                        SetAuthMethod(AuthNtlm);
                        break;
                    case "NEGOTIATE":
                        SetAuthMethod(AuthNegotiate);
                        break;
                    case "OAUTH":
                        SetAuthMethod(AuthOAuth);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Headers are ContentInfo2 entries in the lookup's GetDocumentReferences collection,
        /// addressed by position. An out-of-range index surfaces as the collection's own exception,
        /// because only PgpException is converted anywhere in the header accessors.
        /// </summary>
        public void RemoveHeader(int index) {
            lookup.GetDocumentReferences().RemoveAt(index);
        }

        /// <summary>
        /// Empties the collection; any index held by a caller no longer refers to an entry
        /// afterwards.
        /// </summary>
        public void ClearHeaders() {
            lookup.GetDocumentReferences().Clear();
        }

        /// <summary>
        /// Appends a blank ContentInfo2 at the end, so its index equals the count before the call.
        /// With 2 headers, for example, the new one is at index 2 and is then filled through
        /// SetHeaderName, SetHeaderValue and SetHeaderDescription.
        /// </summary>
        public void AddHeader() {
            lookup.GetDocumentReferences().Add(new ContentInfo2());
        }

        /// <summary>
        /// Count is the upper bound for every index-based header accessor: valid indices run from 0
        /// to count minus 1.
        /// </summary>
        public int GetHeaderCount() {
            return lookup.GetDocumentReferences().Count;
        }

        /// <summary>
        /// Each entry is cast to ContentInfo2, so an entry of another type added to the shared
        /// collection would throw InvalidCastException here. The header name is the entry's
        /// identifier member.
        /// </summary>
        public string GetHeaderName(int index) {
            return ((ContentInfo2)lookup.GetDocumentReferences()[index]).GetIdentifier();
        }

        /// <summary>
        /// Writes the identifier. Only a PgpException from the entry is rewrapped; index and cast
        /// errors pass through unchanged.
        /// </summary>
        public void SetHeaderName(int index, string value) {
            try {
                ((ContentInfo2)lookup.GetDocumentReferences()[index]).SetIdentifier(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The header value is kept in the entry's domain member, and SetHeaderValue writes the
        /// same member, so the pair round-trips.
        /// </summary>
        public string GetHeaderValue(int index) {
            return ((ContentInfo2)lookup.GetDocumentReferences()[index]).GetDomain();
        }

        /// <summary>
        /// Same wrapping rule as SetHeaderName: entry errors become CryptoException, while index
        /// and cast errors do not.
        /// </summary>
        public void SetHeaderValue(int index, string value) {
            try {
                ((ContentInfo2)lookup.GetDocumentReferences()[index]).SetDomain(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }

        }

        /// <summary>
        /// The description is the entry's qualifier member, written back by SetHeaderDescription.
        /// </summary>
        public string GetHeaderDescription(int index) {
            return ((ContentInfo2)lookup.GetDocumentReferences()[index]).GetQualifier();
        }

        public void SetHeaderDescription(int index, string value) {
            try {
                ((ContentInfo2)lookup.GetDocumentReferences()[index]).SetQualifier(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }

        }

        /// <summary>
        /// Keys are EdiHeaderData entries in the lookup's GetProcessEndpoints collection, indexed
        /// like the headers. Removing one shifts every later key down one position, so indices a
        /// caller cached must be re-read.
        /// </summary>
        public void RemoveKey(int index) {
            lookup.GetProcessEndpoints().RemoveAt(index);
        }

        /// <summary>
        /// Clears all keys at once; GetKeyCount returns 0 afterwards.
        /// </summary>
        public void ClearKeys() {
            lookup.GetProcessEndpoints().Clear();
        }

        /// <summary>
        /// Appends an empty EdiHeaderData whose fields are then set one by one through the
        /// index-based setters below; its index is the count before the call.
        /// </summary>
        public void AddKey() {
            lookup.GetProcessEndpoints().Add(new EdiHeaderData());
        }

        /// <summary>
        /// Bounds every index-based key accessor from 0 to count minus 1.
        /// </summary>
        public int GetKeyCount() {
            return lookup.GetProcessEndpoints().Count;
        }

        /// <summary>
        /// Returns whatever GetBytes yields, and this method adds no copy of its own, unlike
        /// SetKeyBytes, which clones its input.
        /// </summary>
        public byte[] GetKeyBytes(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetBytes();
        }

        /// <summary>
        /// Decodes the stored bytes with the encoding named by lookup.GetEncodingName at the time
        /// of the call. If that name changes, the same bytes can read back as different text.
        /// </summary>
        public string GetKeyText(int index) {
            try {
                return TextEncoder.GetString(((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetBytes(), lookup.GetEncodingName());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array so later edits to the caller's buffer do not change the stored key.
        /// Null is passed on as null.
        /// </summary>
        public void SetKeyBytes(int index, byte[] value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetBytes(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores the array StringHelper.CopyRange builds from value, offset and length, not the
        /// caller's array itself.
        /// </summary>
        public void SetKeySegment(int index, byte[] value, int offset, int length) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetBytes(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts text with StringHelper.ToBytes, which receives no encoding argument from this
        /// class. GetKeyText decodes with the lookup's encoding name instead, so the two paths
        /// share no encoding parameter here.
        /// </summary>
        public void SetKeyFromText(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetBytes(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Key accessors pair public names with EdiHeaderData members: alias with prefix, path with
        /// suffix, the private flag with enabled, password with delimiter, description with
        /// terminator, identifier with version, fingerprint with label, subject with agency, issuer
        /// with qualifier and serial with identifier. The getter and setter of each pair use the
        /// same member, so a value set is read back by its matching getter.
        /// </summary>
        public string GetKeyAlias(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetPrefix();
        }

        /// <summary>
        /// Like every key setter, it rewraps only PgpException; a bad index or cast still raises
        /// its own exception.
        /// </summary>
        public void SetKeyAlias(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetPrefix(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The path is the entry's suffix member.
        /// </summary>
        public string GetKeyPath(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetSuffix();
        }

        public void SetKeyPath(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetSuffix(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The private flag is the entry's enabled member. Like the other key getters, this one
        /// converts no exceptions.
        /// </summary>
        public bool IsKeyPrivate(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).IsEnabled();
        }

        /// <summary>
        /// Stores the flag through SetEnabled; the matching getter is IsKeyPrivate.
        /// </summary>
        public void SetKeyPrivate(int index, bool value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetEnabled(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The key password is held in the entry's delimiter member and returned unchanged.
        /// </summary>
        public string GetKeyPassword(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetDelimiter();
        }

        /// <summary>
        /// Writes the delimiter member, which GetKeyPassword reads.
        /// </summary>
        public void SetKeyPassword(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetDelimiter(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The description is the terminator member.
        /// </summary>
        public string GetKeyDescription(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetTerminator();
        }

        public void SetKeyDescription(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetTerminator(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The identifier is the entry's version member, a string here.
        /// </summary>
        public string GetKeyIdentifier(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetVersion();
        }

        public void SetKeyIdentifier(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetVersion(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The fingerprint is the label member.
        /// </summary>
        public string GetKeyFingerprint(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetLabel();
        }

        public void SetKeyFingerprint(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetLabel(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The subject is the agency member.
        /// </summary>
        public string GetKeySubject(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetAgency();
        }

        public void SetKeySubject(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetAgency(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The issuer is the qualifier member of EdiHeaderData, a different type from the
        /// ContentInfo2 qualifier used for header descriptions.
        /// </summary>
        public string GetKeyIssuer(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetQualifier();
        }

        public void SetKeyIssuer(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetQualifier(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The serial is the identifier member of EdiHeaderData.
        /// </summary>
        public string GetKeySerial(int index) {
            return ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).GetIdentifier();
        }

        public void SetKeySerial(int index, string value) {
            try {
                ((EdiHeaderData)lookup.GetProcessEndpoints()[index]).SetIdentifier(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The endpoint is read through GetDocumentId and written through ApplyConfig, the same
        /// call the constructor makes with an empty string.
        /// </summary>
        public string GetEndpoint() {
            return lookup.GetDocumentId();
        }

        /// <summary>
        /// Any PgpException from ApplyConfig is rewrapped. TranslateValue reaches an ApplyConfig
        /// through a SecurityProvider cast instead.
        /// </summary>
        public void SetEndpoint(string value) {
            try {
                lookup.ApplyConfig(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Null removes the FirewallSettings object. IsProxyEnabled and every other proxy getter
        /// then dereference null until UseNewCertificate installs a new one.
        /// </summary>
        public void ClearCertificate() {
            // The cast selects the SetProxySettings overload that takes FirewallSettings.
            try {
                lookup.SetProxySettings((FirewallSettings)null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a fresh FirewallSettings, discarding any proxy values set earlier. The
        /// accessors from IsProxyEnabled to SetProxyPassword then act on this new object, because
        /// each of them fetches it through GetProxySettings on every call.
        /// </summary>
        public void UseNewCertificate() {
            try {
                lookup.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reports the FirewallSettings auto-detect flag, the member SetProxyEnabled writes.
        /// </summary>
        public bool IsProxyEnabled() {
            return lookup.GetProxySettings().IsAutoDetect();
        }

        /// <summary>
        /// Writes the auto-detect flag on whatever FirewallSettings is currently installed.
        /// </summary>
        public void SetProxyEnabled(bool value) {
            try {
                lookup.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the raw firewall type code without checking it against the name table.
        /// </summary>
        public int GetProxyType() {
            return lookup.GetProxySettings().GetFirewallType();
        }

        /// <summary>
        /// Codes 0 to 3 and 10 have names; 10 is SOCKS4A. A stored value from 4 to 9 therefore
        /// reaches the default branch and raises PgpException, which is rewrapped as
        /// CryptoException.
        /// </summary>
        public string GetProxyTypeName() {
            try {
                int code = GetProxyType();
                switch (code) {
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
                        // Reached for any code outside the five listed, including negative values.
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Any integer is passed on, so a code with no name can be stored here and later make
        /// GetProxyTypeName throw.
        /// </summary>
        public void SetProxyType(int value) {
            try {
                lookup.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse of GetProxyTypeName. For example, "socks4a" upper-cases to SOCKS4A and stores
        /// 10. Both tables must change together, or a name read from one would be rejected by the
        /// other.
        /// </summary>
        public void SetProxyTypeName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Null was already rejected above, so ToUpper cannot fail here.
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
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy host is the FirewallSettings host member.
        /// </summary>
        public string GetProxyHost() {
            return lookup.GetProxySettings().GetHost();
        }

        public void SetProxyHost(string value) {
            try {
                lookup.GetProxySettings().SetHost(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy user is kept in the FirewallSettings password member, and SetProxyUser writes
        /// that same member, so the pair reads back consistently.
        /// </summary>
        public string GetProxyUser() {
            return lookup.GetProxySettings().GetPassword();
        }

        public void SetProxyUser(string value) {
            try {
                lookup.GetProxySettings().SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The port comes back as stored, without range checks in this class.
        /// </summary>
        public int GetProxyPort() {
            return lookup.GetProxySettings().GetPort();
        }

        public void SetProxyPort(int value) {
            try {
                lookup.GetProxySettings().SetPort(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy password is kept in the FirewallSettings user member, and SetProxyPassword
        /// writes that same member.
        /// </summary>
        public string GetProxyPassword() {
            return lookup.GetProxySettings().GetUser();
        }

        public void SetProxyPassword(string value) {
            try {
                lookup.GetProxySettings().SetUser(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The host name is read through GetParticipantId and written through
        /// SetAuthorizationString. The constructor's SetAuthorizationString call gives it an empty
        /// start.
        /// </summary>
        public string GetHostName() {
            return lookup.GetParticipantId();
        }

        /// <summary>
        /// Any PgpException from SetAuthorizationString becomes CryptoException.
        /// </summary>
        public void SetHostName(string value) {
            try {
                lookup.SetAuthorizationString(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The user name is read through GetParticipantScheme and written through SetThreadCulture,
        /// which the constructor calls with an empty string.
        /// </summary>
        public string GetUserName() {
            return lookup.GetParticipantScheme();
        }

        /// <summary>
        /// Wraps SetThreadCulture so a PgpException reaches the caller as CryptoException.
        /// </summary>
        public void SetUserName(string value) {
            try {
                lookup.SetThreadCulture(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the lookup's password member, which SetPassword writes and the constructor starts
        /// as empty.
        /// </summary>
        public string GetPassword() {
            return lookup.GetPassword();
        }

        public void SetPassword(string value) {
            try {
                lookup.SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The timeout is the lookup's process count, which starts at 0 from the constructor.
        /// </summary>
        public int GetTimeout() {
            return lookup.GetProcessCount();
        }

        /// <summary>
        /// Passes the value to SetProcessCount without range checks here.
        /// </summary>
        public void SetTimeout(int value) {
            try {
                lookup.SetProcessCount(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The domain is read through GetProcessScheme and written through Head, the same call the
        /// constructor makes with an empty string.
        /// </summary>
        public string GetDomain() {
            return lookup.GetProcessScheme();
        }

        /// <summary>
        /// Head receives the value unchanged; a PgpException it raises is rewrapped.
        /// </summary>
        public void SetDomain(string value) {
            try {
                lookup.Head(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The local path is the lookup's process identifier, read and written under that one name.
        /// </summary>
        public string GetLocalPath() {
            return lookup.GetProcessIdentifier();
        }

        public void SetLocalPath(string value) {
            try {
                lookup.SetProcessIdentifier(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The port is the lookup's selected index, which starts at -1 from the constructor.
        /// </summary>
        public int GetPort() {
            return lookup.GetSelectedIndex();
        }

        /// <summary>
        /// Stores the port through SetSelectedIndex.
        /// </summary>
        public void SetPort(int value) {
            try {
                lookup.SetSelectedIndex(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The realm is read through GetProcessTransport and written through GetLength, which takes
        /// the string despite its name.
        /// </summary>
        public string GetRealm() {
            return lookup.GetProcessTransport();
        }

        /// <summary>
        /// GetLength is called here only for its effect of storing the realm; its result, if any,
        /// is not used.
        /// </summary>
        public void SetRealm(string value) {
            try {
                lookup.GetLength(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clears the ProxySettings slot that the proxy-auth accessors below read through
        /// GetProxySettings2; ClearCertificate clears the FirewallSettings slot instead.
        /// </summary>
        public void ClearEndpointInfo() {
            try {
                lookup.SetProxySettings(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a ProxySettings in that same slot. The proxy-auth accessors below then operate
        /// on this object, not on a FirewallSettings.
        /// </summary>
        public void ResetEndpointInfo() {
            try {
                lookup.SetProxySettings(new ProxySettings());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Builds a new ProxySettings from host and port and replaces the whole object, so values
        /// set earlier through the SetProxyAuth* and SetProxyUsage* methods do not carry over.
        /// </summary>
        public void SetEndpointInfo(string host, int port) {
            try {
                lookup.SetProxySettings(new ProxySettings(host, port));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Gives all four values to the ProxySettings constructor, so the installed object has
        /// host, port and credentials from the start rather than being filled field by field.
        /// </summary>
        public void SetEndpointCredentials(string host, int port, string user, string password) {
            try {
                lookup.SetProxySettings(new ProxySettings(host, port, user, password));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads from the second settings object, GetProxySettings2, which is the one the
        /// SetEndpoint* methods replace, separate from the FirewallSettings.
        /// </summary>
        public int GetProxyAuthMethod() {
            return lookup.GetProxySettings2().GetSchemeIndex();
        }

        /// <summary>
        /// Uses the same names and codes as GetAuthMethodName for 0 to 5 but has no entry for 6. A
        /// stored 6 therefore raises PgpException, rewrapped as CryptoException, instead of
        /// returning OAUTH.
        /// </summary>
        public string GetProxyAuthMethodName() {
            try {
                int code = GetProxyAuthMethod();
                switch (code) {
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
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Any integer goes to SetSchemeIndex on the ProxySettings object, so codes without a name
        /// can be stored.
        /// </summary>
        public void SetProxyAuthMethod(int value) {
            try {
                lookup.GetProxySettings2().SetSchemeIndex(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse of GetProxyAuthMethodName. "OAUTH" is absent from this table and falls to the
        /// default branch, unlike in SetAuthMethodName.
        /// </summary>
        public void SetProxyAuthMethodName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "BASIC":
                        SetProxyAuthMethod(0);
                        break;
                    case "DIGEST":
                        SetProxyAuthMethod(1);
                        break;
                    case "PROPRIETARY":
                        SetProxyAuthMethod(2);
                        break;
                    case "NONE":
                        SetProxyAuthMethod(3);
                        break;
                    case "NTLM":
                        SetProxyAuthMethod(4);
                        break;
                    case "NEGOTIATE":
                        SetProxyAuthMethod(5);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the ProxySettings auto-detect flag. FirewallSettings has a flag read by
        /// IsProxyEnabled under the same name, but it belongs to a separate object, so the two
        /// values are independent.
        /// </summary>
        public bool IsProxyAuthRequired() {
            return lookup.GetProxySettings2().IsAutoDetect();
        }

        /// <summary>
        /// Writes the flag on the object most recently installed by ResetEndpointInfo or one of the
        /// SetEndpoint* methods.
        /// </summary>
        public void SetProxyAuthRequired(bool value) {
            try {
                lookup.GetProxySettings2().SetAutoDetect(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy-auth user is the ProxySettings password member, and SetProxyAuthUser writes
        /// that same member.
        /// </summary>
        public string GetProxyAuthUser() {
            return lookup.GetProxySettings2().GetPassword();
        }

        public void SetProxyAuthUser(string value) {
            try {
                lookup.GetProxySettings2().SetPassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The port of the ProxySettings object. SetEndpointInfo and SetEndpointCredentials also
        /// set it when they rebuild the object.
        /// </summary>
        public int GetProxyAuthPort() {
            return lookup.GetProxySettings2().GetPort();
        }

        public void SetProxyAuthPort(int value) {
            try {
                lookup.GetProxySettings2().SetPort(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy-auth password is the ProxySettings host member, and SetProxyAuthPassword
        /// writes that same member.
        /// </summary>
        public string GetProxyAuthPassword() {
            return lookup.GetProxySettings2().GetHost();
        }

        public void SetProxyAuthPassword(string value) {
            try {
                lookup.GetProxySettings2().SetHost(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The usage mode is the ProxySettings auth-type code, returned raw.
        /// </summary>
        public int GetProxyUsageMode() {
            return lookup.GetProxySettings2().GetAuthType();
        }

        /// <summary>
        /// Names codes 0 to 3. TUNNEL is 3 here but 1 in the proxy-type table, so a name cannot be
        /// carried from one table to the other by its number.
        /// </summary>
        public string GetProxyUsageModeName() {
            try {
                int code = GetProxyUsageMode();
                switch (code) {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores any integer through SetAuthType; GetProxyUsageModeName later rejects codes above
        /// 3 or below 0.
        /// </summary>
        public void SetProxyUsageMode(int value) {
            try {
                lookup.GetProxySettings2().SetAuthType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse of GetProxyUsageModeName. For example, "always" upper-cases to ALWAYS and stores
        /// 1.
        /// </summary>
        public void SetProxyUsageModeName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "AUTOMATIC":
                        SetProxyUsageMode(0);
                        break;
                    case "ALWAYS":
                        SetProxyUsageMode(1);
                        break;
                    case "NEVER":
                        SetProxyUsageMode(2);
                        break;
                    case "TUNNEL":
                        SetProxyUsageMode(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy-auth realm is the ProxySettings user-name member, written back by
        /// SetProxyAuthRealm.
        /// </summary>
        public string GetProxyAuthRealm() {
            return lookup.GetProxySettings2().GetUserName();
        }

        public void SetProxyAuthRealm(string value) {
            try {
                lookup.GetProxySettings2().SetUserName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The signature slot holds a CertificateManager2. Null empties it, while the Reset and Set
        /// variants below replace it with a new object built from their arguments.
        /// </summary>
        public void ClearPrivateKey() {
            try {
                lookup.SetSignature(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// A parameterless CertificateManager2 gives an object whose fields are then filled through
        /// the accessors further down.
        /// </summary>
        public void ResetPrivateKey() {
            try {
                lookup.SetSignature(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Hands the string to the one-string CertificateManager2 constructor, which decides how to
        /// interpret it.
        /// </summary>
        public void SetPrivateKeyText(string value) {
            try {
                lookup.SetSignature(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array before construction, so the new object never shares the caller's
        /// buffer; null is passed as null.
        /// </summary>
        public void SetPrivateKeyBytes(byte[] value) {
            try {
                lookup.SetSignature(new CertificateManager2(value == null ? null : (byte[])(value.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// storeType uses the codes named in GetPrivateKeyFormatName; for example, 2 is PFXFILE.
        /// Store, password and subject go to the constructor unchanged.
        /// </summary>
        public void SetPrivateKeyDetails(int storeType, string store, string storePassword, string subject) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Same as SetPrivateKeyDetails plus a configuration string passed as the fifth constructor
        /// argument.
        /// </summary>
        public void SetPrivateKeyFullDetails(int storeType, string store, string storePassword, string subject, string configuration) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store is a string here, while the encoded array is cloned before use.
        /// </summary>
        public void SetPrivateKeyWithBytes(int storeType, string store, string storePassword, byte[] encoded) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store content arrives as bytes and is cloned before it reaches the constructor.
        /// </summary>
        public void SetPrivateKeyDataDetails(int storeType, byte[] storeData, string storePassword, string subject) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The byte-store variant with a configuration string; only the array is cloned.
        /// </summary>
        public void SetPrivateKeyDataFull(int storeType, byte[] storeData, string storePassword, string subject, string configuration) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently, and either may be null.
        /// </summary>
        public void SetPrivateKeyDataPair(int storeType, byte[] storeData, string storePassword, byte[] encoded) {
            try {
                lookup.SetSignature(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each accessor from here fetches the current object through lookup.GetSignature on every
        /// call and keeps no reference of its own, so the Clear, Reset and Set calls above change
        /// what it acts on. This one returns the object's NotAfter value.
        /// </summary>
        public string GetPrivateKeyText() {
            return lookup.GetSignature().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes without adding a copy in this class.
        /// </summary>
        public byte[] GetPrivateKeyBytes() {
            return lookup.GetSignature().GetPublicBytes();
        }

        /// <summary>
        /// Clones the array and stores it through SetKeyData on the current signature object.
        /// </summary>
        public void SetPrivateKeyContent(byte[] value) {
            try {
                lookup.GetSignature().SetKeyData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores the array StringHelper.CopyRange builds from the arguments through SetKeyData.
        /// </summary>
        public void SetPrivateKeySegment(byte[] value, int offset, int length) {
            try {
                lookup.GetSignature().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes and stores the result as key data.
        /// GetPrivateKeyText reads NotAfter, a different member.
        /// </summary>
        public void SetPrivateKeyFromText(string value) {
            try {
                lookup.GetSignature().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The format is the object's NotBefore value.
        /// </summary>
        public string GetPrivateKeyFormat() {
            return lookup.GetSignature().GetNotBefore();
        }

        /// <summary>
        /// The source is the extended key usage member, which SetPrivateKeySource writes.
        /// </summary>
        public string GetPrivateKeySource() {
            return lookup.GetSignature().GetExtKeyUsage();
        }

        public void SetPrivateKeySource(string value) {
            try {
                lookup.GetSignature().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The following read-only getters each return one member: path is Md5Fingerprint, name is
        /// CommonName, passphrase is PrivateKeyExport, alias is PrivateKeyInfo, comment is
        /// PrivateKeyExportXml and label is KeyAlgorithmName.
        /// </summary>
        public string GetPrivateKeyPath() {
            return lookup.GetSignature().GetMd5Fingerprint();
        }

        public string GetPrivateKeyName() {
            return lookup.GetSignature().GetCommonName();
        }

        public string GetPrivateKeyPassphrase() {
            return lookup.GetSignature().GetPrivateKeyExport();
        }

        /// <summary>
        /// Returns HasPrivateKey from the current object.
        /// </summary>
        public bool IsPrivateKeyEncrypted() {
            return lookup.GetSignature().HasPrivateKey();
        }

        /// <summary>
        /// Reads PrivateKeyInfo as a string; nothing in this class sets it directly.
        /// </summary>
        public string GetPrivateKeyAlias() {
            return lookup.GetSignature().GetPrivateKeyInfo();
        }

        public string GetPrivateKeyComment() {
            return lookup.GetSignature().GetPrivateKeyExportXml();
        }

        public string GetPrivateKeyLabel() {
            return lookup.GetSignature().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes through SetStorePasswordIfOpen. The checksum setter further down uses the
        /// separate SetStorePassword, and GetPrivateKeyPassphrase reads PrivateKeyExport.
        /// </summary>
        public void SetPrivateKeyPassphrase(string value) {
            try {
                lookup.GetSignature().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The length is the object's integer version member.
        /// </summary>
        public int GetPrivateKeyLength() {
            return lookup.GetSignature().GetVersion();
        }

        public string GetPrivateKeyHash() {
            return lookup.GetSignature().GetSerialNumber();
        }

        public string GetPrivateKeyThumbprint() {
            return lookup.GetSignature().GetSignature();
        }

        /// <summary>
        /// The data getter returns CertData, the member the SetPrivateKeyData* setters write.
        /// </summary>
        public byte[] GetPrivateKeyData() {
            return lookup.GetSignature().GetCertData();
        }

        /// <summary>
        /// Clones the array before SetCertData, so the caller's buffer stays separate from the
        /// stored data.
        /// </summary>
        public void SetPrivateKeyData(byte[] value) {
            try {
                lookup.GetSignature().SetCertData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Stores the CopyRange result through SetCertData.
        /// </summary>
        public void SetPrivateKeyDataSegment(byte[] value, int offset, int length) {
            try {
                lookup.GetSignature().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetPrivateKeyDataFromText(string value) {
            try {
                lookup.GetSignature().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The checksum is the store password, read and written unconditionally through
        /// GetStorePassword and SetStorePassword.
        /// </summary>
        public string GetPrivateKeyChecksum() {
            return lookup.GetSignature().GetStorePassword();
        }

        /// <summary>
        /// Rewraps a PgpException from SetStorePassword as CryptoException.
        /// </summary>
        public void SetPrivateKeyChecksum(string value) {
            try {
                lookup.GetSignature().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the raw store type code of the current object.
        /// </summary>
        public int GetPrivateKeyFormatCode() {
            return lookup.GetSignature().GetStoreType();
        }

        /// <summary>
        /// Codes 0 to 22 are contiguous and 99 is AUTO. For example, 3 returns PFXBLOB, while 23 to
        /// 98 raise PgpException, rewrapped as CryptoException. The same table appears in the
        /// getter and setter of the private, client, server and agent groups, so all eight copies
        /// must stay in step.
        /// </summary>
        public string GetPrivateKeyFormatName() {
            try {
                int code = GetPrivateKeyFormatCode();
                switch (code) {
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
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes any integer to SetStoreType, including codes the name table lacks.
        /// </summary>
        public void SetPrivateKeyFormatCode(int value) {
            try {
                lookup.GetSignature().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse of GetPrivateKeyFormatName. For example, "pfxfile" upper-cases to PFXFILE and
        /// stores 2 through SetPrivateKeyFormatCode.
        /// </summary>
        public void SetPrivateKeyFormatName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "USER":
                        SetPrivateKeyFormatCode(0);
                        break;
                    case "MACHINE":
                        SetPrivateKeyFormatCode(1);
                        break;
                    case "PFXFILE":
                        SetPrivateKeyFormatCode(2);
                        break;
                    case "PFXBLOB":
                        SetPrivateKeyFormatCode(3);
                        break;
                    case "JKSFILE":
                        SetPrivateKeyFormatCode(4);
                        break;
                    case "JKSBLOB":
                        SetPrivateKeyFormatCode(5);
                        break;
                    case "PEMKEY_FILE":
                        SetPrivateKeyFormatCode(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetPrivateKeyFormatCode(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetPrivateKeyFormatCode(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetPrivateKeyFormatCode(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetPrivateKeyFormatCode(10);
                        break;
                    case "P7BFILE":
                        SetPrivateKeyFormatCode(11);
                        break;
                    case "P7BBLOB":
                        SetPrivateKeyFormatCode(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetPrivateKeyFormatCode(13);
                        break;
                    case "PPKFILE":
                        SetPrivateKeyFormatCode(14);
                        break;
                    case "PPKBLOB":
                        SetPrivateKeyFormatCode(15);
                        break;
                    case "XMLFILE":
                        SetPrivateKeyFormatCode(16);
                        break;
                    case "XMLBLOB":
                        SetPrivateKeyFormatCode(17);
                        break;
                    case "JWKFILE":
                        SetPrivateKeyFormatCode(18);
                        break;
                    case "JWKBLOB":
                        SetPrivateKeyFormatCode(19);
                        break;
                    case "SECURITY_KEY":
                        SetPrivateKeyFormatCode(20);
                        break;
                    case "BCFKSFILE":
                        SetPrivateKeyFormatCode(21);
                        break;
                    case "BCFKSBLOB":
                        SetPrivateKeyFormatCode(22);
                        break;
                    case "AUTO":
                        SetPrivateKeyFormatCode(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Identity is read from SubjectNameText but written through SetKeyAlias.
        /// </summary>
        public string GetPrivateKeyIdentity() {
            return lookup.GetSignature().GetSubjectNameText();
        }

        /// <summary>
        /// Rewraps a PgpException from SetKeyAlias.
        /// </summary>
        public void SetPrivateKeyIdentity(string value) {
            try {
                lookup.GetSignature().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The following getters return one member each: subject is SubjectAltNames, issuer is
        /// SubjectKeyHash, serial is SubjectText and fingerprint is IssuerHash.
        /// </summary>
        public string GetPrivateKeySubject() {
            return lookup.GetSignature().GetSubjectAltNames();
        }

        public string GetPrivateKeyIssuer() {
            return lookup.GetSignature().GetSubjectKeyHash();
        }

        public string GetPrivateKeySerial() {
            return lookup.GetSignature().GetSubjectText();
        }

        public string GetPrivateKeyFingerprint() {
            return lookup.GetSignature().GetIssuerHash();
        }

        /// <summary>
        /// Expiry is the key-usage name member, written back by SetPrivateKeyExpiry.
        /// </summary>
        public string GetPrivateKeyExpiry() {
            return lookup.GetSignature().GetKeyUsageName();
        }

        public void SetPrivateKeyExpiry(string value) {
            try {
                lookup.GetSignature().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Usage is the integer key-usage flags member, returned as stored.
        /// </summary>
        public int GetPrivateKeyUsage() {
            return lookup.GetSignature().GetKeyUsageFlags();
        }

        public void SetPrivateKeyUsage(int value) {
            try {
                lookup.GetSignature().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The location is the signature algorithm member.
        /// </summary>
        public string GetPrivateKeyLocation() {
            return lookup.GetSignature().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Unlike the accessors around it, the policy lives on the lookup itself, read through
        /// GetSmlDomain. It is therefore not part of the object that ClearPrivateKey and the Set
        /// variants replace.
        /// </summary>
        public string GetPrivateKeyPolicy() {
            return lookup.GetSmlDomain();
        }

        /// <summary>
        /// Written through PassThrough, the same call the constructor makes with an empty string.
        /// </summary>
        public void SetPrivateKeyPolicy(string value) {
            try {
                lookup.PassThrough(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The public-key group manages the lookup's client certificate slot with the same
        /// constructor variants and array cloning as the private-key group; only the slot differs.
        /// </summary>
        public void ClearPublicKey() {
            try {
                lookup.SetClientCertificate(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs an empty CertificateManager2 in the client slot.
        /// </summary>
        public void ResetPublicKey() {
            try {
                lookup.SetClientCertificate(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Passes the string to the one-string constructor for the client slot.
        /// </summary>
        public void SetPublicKeyText(string value) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array before building the client object.
        /// </summary>
        public void SetPublicKeyBytes(byte[] value) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(value == null ? null : (byte[])(value.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// storeType uses the same code table as GetClientKeyFormatName.
        /// </summary>
        public void SetPublicKeyDetails(int storeType, string store, string storePassword, string subject) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetPublicKeyFullDetails(int storeType, string store, string storePassword, string subject, string configuration) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store is a string and the encoded bytes are cloned.
        /// </summary>
        public void SetPublicKeyWithBytes(int storeType, string store, string storePassword, byte[] encoded) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetPublicKeyDataDetails(int storeType, byte[] storeData, string storePassword, string subject) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetPublicKeyDataFull(int storeType, byte[] storeData, string storePassword, string subject, string configuration) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both arrays are cloned before the client object is built.
        /// </summary>
        public void SetPublicKeyDataPair(int storeType, byte[] storeData, string storePassword, byte[] encoded) {
            try {
                lookup.SetClientCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The client-key accessors mirror the private-key ones member for member but go through
        /// GetClientCertificate, the slot the SetPublicKey* methods fill. This one returns
        /// NotAfter.
        /// </summary>
        public string GetClientKeyText() {
            return lookup.GetClientCertificate().GetNotAfter();
        }

        public byte[] GetClientKeyBytes() {
            return lookup.GetClientCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the array and stores it as key data on the client object.
        /// </summary>
        public void SetClientKeyContent(byte[] value) {
            try {
                lookup.GetClientCertificate().SetKeyData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetClientKeySegment(byte[] value, int offset, int length) {
            try {
                lookup.GetClientCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetClientKeyFromText(string value) {
            try {
                lookup.GetClientCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetClientKeyFormat() {
            return lookup.GetClientCertificate().GetNotBefore();
        }

        public string GetClientKeySource() {
            return lookup.GetClientCertificate().GetExtKeyUsage();
        }

        public void SetClientKeySource(string value) {
            try {
                lookup.GetClientCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetClientKeyPath() {
            return lookup.GetClientCertificate().GetMd5Fingerprint();
        }

        public string GetClientKeyName() {
            return lookup.GetClientCertificate().GetCommonName();
        }

        public string GetClientKeyPassphrase() {
            return lookup.GetClientCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Returns HasPrivateKey from the client object.
        /// </summary>
        public bool IsClientKeyEncrypted() {
            return lookup.GetClientCertificate().HasPrivateKey();
        }

        public string GetClientKeyAlias() {
            return lookup.GetClientCertificate().GetPrivateKeyInfo();
        }

        public string GetClientKeyComment() {
            return lookup.GetClientCertificate().GetPrivateKeyExportXml();
        }

        public string GetClientKeyLabel() {
            return lookup.GetClientCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, like the private-key passphrase setter.
        /// </summary>
        public void SetClientKeyPassphrase(string value) {
            try {
                lookup.GetClientCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetClientKeyLength() {
            return lookup.GetClientCertificate().GetVersion();
        }

        public string GetClientKeyHash() {
            return lookup.GetClientCertificate().GetSerialNumber();
        }

        public string GetClientKeyThumbprint() {
            return lookup.GetClientCertificate().GetSignature();
        }

        public byte[] GetClientKeyData() {
            return lookup.GetClientCertificate().GetCertData();
        }

        public void SetClientKeyData(byte[] value) {
            try {
                lookup.GetClientCertificate().SetCertData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetClientKeyDataSegment(byte[] value, int offset, int length) {
            try {
                lookup.GetClientCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetClientKeyDataFromText(string value) {
            try {
                lookup.GetClientCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetClientKeyChecksum() {
            return lookup.GetClientCertificate().GetStorePassword();
        }

        public void SetClientKeyChecksum(string value) {
            try {
                lookup.GetClientCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Raw store type of the client object.
        /// </summary>
        public int GetClientKeyFormatCode() {
            return lookup.GetClientCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table as GetPrivateKeyFormatName; for example, 99 returns AUTO.
        /// </summary>
        public string GetClientKeyFormatName() {
            try {
                int code = GetClientKeyFormatCode();
                switch (code) {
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
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetClientKeyFormatCode(int value) {
            try {
                lookup.GetClientCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse table for the client object, with the same labels as the private-key version.
        /// </summary>
        public void SetClientKeyFormatName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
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
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Read from SubjectNameText; SetClientKeyIdentity writes through SetKeyAlias.
        /// </summary>
        public string GetClientKeyIdentity() {
            return lookup.GetClientCertificate().GetSubjectNameText();
        }

        public void SetClientKeyIdentity(string value) {
            try {
                lookup.GetClientCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetClientKeySubject() {
            return lookup.GetClientCertificate().GetSubjectAltNames();
        }

        public string GetClientKeyIssuer() {
            return lookup.GetClientCertificate().GetSubjectKeyHash();
        }

        public string GetClientKeySerial() {
            return lookup.GetClientCertificate().GetSubjectText();
        }

        public string GetClientKeyFingerprint() {
            return lookup.GetClientCertificate().GetIssuerHash();
        }

        public string GetClientKeyExpiry() {
            return lookup.GetClientCertificate().GetKeyUsageName();
        }

        public void SetClientKeyExpiry(string value) {
            try {
                lookup.GetClientCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetClientKeyUsage() {
            return lookup.GetClientCertificate().GetKeyUsageFlags();
        }

        public void SetClientKeyUsage(int value) {
            try {
                lookup.GetClientCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the client object's signature algorithm.
        /// </summary>
        public string GetClientKeyLocation() {
            return lookup.GetClientCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The server certificate slot is handled the same way as the private and client slots,
        /// with identical constructor variants.
        /// </summary>
        public void ClearServerKey() {
            try {
                lookup.SetServerCertificate(null);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs an empty CertificateManager2 in the server slot.
        /// </summary>
        public void ResetServerKey() {
            try {
                lookup.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyText(string value) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Clones the array before building the server object.
        /// </summary>
        public void SetServerKeyBytes(byte[] value) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(value == null ? null : (byte[])(value.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDetails(int storeType, string store, string storePassword, string subject) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyFullDetails(int storeType, string store, string storePassword, string subject, string configuration) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyWithBytes(int storeType, string store, string storePassword, byte[] encoded) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDataDetails(int storeType, byte[] storeData, string storePassword, string subject) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDataFull(int storeType, byte[] storeData, string storePassword, string subject, string configuration) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, subject, configuration));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDataPair(int storeType, byte[] storeData, string storePassword, byte[] encoded) {
            try {
                lookup.SetServerCertificate(new CertificateManager2(storeType, storeData == null ? null : (byte[])(storeData.Clone()), storePassword, encoded == null ? null : (byte[])(encoded.Clone())));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The server accessors mirror the client ones through GetServerCertificate. This one
        /// returns NotAfter.
        /// </summary>
        public string GetServerKeyText() {
            return lookup.GetServerCertificate().GetNotAfter();
        }

        public byte[] GetServerKeyBytes() {
            return lookup.GetServerCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the array before SetKeyData on the server object.
        /// </summary>
        public void SetServerKeyContent(byte[] value) {
            try {
                lookup.GetServerCertificate().SetKeyData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeySegment(byte[] value, int offset, int length) {
            try {
                lookup.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyFromText(string value) {
            try {
                lookup.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyFormat() {
            return lookup.GetServerCertificate().GetNotBefore();
        }

        public string GetServerKeySource() {
            return lookup.GetServerCertificate().GetExtKeyUsage();
        }

        public void SetServerKeySource(string value) {
            try {
                lookup.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyPath() {
            return lookup.GetServerCertificate().GetMd5Fingerprint();
        }

        public string GetServerKeyName() {
            return lookup.GetServerCertificate().GetCommonName();
        }

        public string GetServerKeyPassphrase() {
            return lookup.GetServerCertificate().GetPrivateKeyExport();
        }

        public bool IsServerKeyEncrypted() {
            return lookup.GetServerCertificate().HasPrivateKey();
        }

        public string GetServerKeyAlias() {
            return lookup.GetServerCertificate().GetPrivateKeyInfo();
        }

        public string GetServerKeyComment() {
            return lookup.GetServerCertificate().GetPrivateKeyExportXml();
        }

        public string GetServerKeyLabel() {
            return lookup.GetServerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen on the server object.
        /// </summary>
        public void SetServerKeyPassphrase(string value) {
            try {
                lookup.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetServerKeyLength() {
            return lookup.GetServerCertificate().GetVersion();
        }

        public string GetServerKeyHash() {
            return lookup.GetServerCertificate().GetSerialNumber();
        }

        public string GetServerKeyThumbprint() {
            return lookup.GetServerCertificate().GetSignature();
        }

        public byte[] GetServerKeyData() {
            return lookup.GetServerCertificate().GetCertData();
        }

        public void SetServerKeyData(byte[] value) {
            try {
                lookup.GetServerCertificate().SetCertData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDataSegment(byte[] value, int offset, int length) {
            try {
                lookup.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyDataFromText(string value) {
            try {
                lookup.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyChecksum() {
            return lookup.GetServerCertificate().GetStorePassword();
        }

        public void SetServerKeyChecksum(string value) {
            try {
                lookup.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Raw store type of the server object.
        /// </summary>
        public int GetServerKeyFormatCode() {
            return lookup.GetServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table as the other format-name getters.
        /// </summary>
        public string GetServerKeyFormatName() {
            try {
                int code = GetServerKeyFormatCode();
                switch (code) {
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
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetServerKeyFormatCode(int value) {
            try {
                lookup.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse table for the server object.
        /// </summary>
        public void SetServerKeyFormatName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "USER":
                        SetServerKeyFormatCode(0);
                        break;
                    case "MACHINE":
                        SetServerKeyFormatCode(1);
                        break;
                    case "PFXFILE":
                        SetServerKeyFormatCode(2);
                        break;
                    case "PFXBLOB":
                        SetServerKeyFormatCode(3);
                        break;
                    case "JKSFILE":
                        SetServerKeyFormatCode(4);
                        break;
                    case "JKSBLOB":
                        SetServerKeyFormatCode(5);
                        break;
                    case "PEMKEY_FILE":
                        SetServerKeyFormatCode(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetServerKeyFormatCode(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetServerKeyFormatCode(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetServerKeyFormatCode(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetServerKeyFormatCode(10);
                        break;
                    case "P7BFILE":
                        SetServerKeyFormatCode(11);
                        break;
                    case "P7BBLOB":
                        SetServerKeyFormatCode(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetServerKeyFormatCode(13);
                        break;
                    case "PPKFILE":
                        SetServerKeyFormatCode(14);
                        break;
                    case "PPKBLOB":
                        SetServerKeyFormatCode(15);
                        break;
                    case "XMLFILE":
                        SetServerKeyFormatCode(16);
                        break;
                    case "XMLBLOB":
                        SetServerKeyFormatCode(17);
                        break;
                    case "JWKFILE":
                        SetServerKeyFormatCode(18);
                        break;
                    case "JWKBLOB":
                        SetServerKeyFormatCode(19);
                        break;
                    case "SECURITY_KEY":
                        SetServerKeyFormatCode(20);
                        break;
                    case "BCFKSFILE":
                        SetServerKeyFormatCode(21);
                        break;
                    case "BCFKSBLOB":
                        SetServerKeyFormatCode(22);
                        break;
                    case "AUTO":
                        SetServerKeyFormatCode(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Read from SubjectNameText; SetServerKeyIdentity writes through SetKeyAlias.
        /// </summary>
        public string GetServerKeyIdentity() {
            return lookup.GetServerCertificate().GetSubjectNameText();
        }

        public void SetServerKeyIdentity(string value) {
            try {
                lookup.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeySubject() {
            return lookup.GetServerCertificate().GetSubjectAltNames();
        }

        public string GetServerKeyIssuer() {
            return lookup.GetServerCertificate().GetSubjectKeyHash();
        }

        public string GetServerKeySerial() {
            return lookup.GetServerCertificate().GetSubjectText();
        }

        public string GetServerKeyFingerprint() {
            return lookup.GetServerCertificate().GetIssuerHash();
        }

        public string GetServerKeyExpiry() {
            return lookup.GetServerCertificate().GetKeyUsageName();
        }

        public void SetServerKeyExpiry(string value) {
            try {
                lookup.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetServerKeyUsage() {
            return lookup.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetServerKeyUsage(int value) {
            try {
                lookup.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetServerKeyLocation() {
            return lookup.GetServerCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The agent certificate has field accessors but no Clear, Reset or whole-object setter in
        /// this class, so here its object changes only field by field. This getter returns
        /// NotAfter.
        /// </summary>
        public string GetAgentKeyText() {
            return lookup.GetAgentCertificate().GetNotAfter();
        }

        public byte[] GetAgentKeyBytes() {
            return lookup.GetAgentCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the array before SetKeyData on the agent object.
        /// </summary>
        public void SetAgentKeyContent(byte[] value) {
            try {
                lookup.GetAgentCertificate().SetKeyData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetAgentKeySegment(byte[] value, int offset, int length) {
            try {
                lookup.GetAgentCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetAgentKeyFromText(string value) {
            try {
                lookup.GetAgentCertificate().SetKeyData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAgentKeyFormat() {
            return lookup.GetAgentCertificate().GetNotBefore();
        }

        public string GetAgentKeySource() {
            return lookup.GetAgentCertificate().GetExtKeyUsage();
        }

        public void SetAgentKeySource(string value) {
            try {
                lookup.GetAgentCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAgentKeyPath() {
            return lookup.GetAgentCertificate().GetMd5Fingerprint();
        }

        public string GetAgentKeyName() {
            return lookup.GetAgentCertificate().GetCommonName();
        }

        public string GetAgentKeyPassphrase() {
            return lookup.GetAgentCertificate().GetPrivateKeyExport();
        }

        public bool IsAgentKeyEncrypted() {
            return lookup.GetAgentCertificate().HasPrivateKey();
        }

        public string GetAgentKeyAlias() {
            return lookup.GetAgentCertificate().GetPrivateKeyInfo();
        }

        public string GetAgentKeyComment() {
            return lookup.GetAgentCertificate().GetPrivateKeyExportXml();
        }

        public string GetAgentKeyLabel() {
            return lookup.GetAgentCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen on the agent object.
        /// </summary>
        public void SetAgentKeyPassphrase(string value) {
            try {
                lookup.GetAgentCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetAgentKeyLength() {
            return lookup.GetAgentCertificate().GetVersion();
        }

        public string GetAgentKeyHash() {
            return lookup.GetAgentCertificate().GetSerialNumber();
        }

        public string GetAgentKeyThumbprint() {
            return lookup.GetAgentCertificate().GetSignature();
        }

        public byte[] GetAgentKeyData() {
            return lookup.GetAgentCertificate().GetCertData();
        }

        public void SetAgentKeyData(byte[] value) {
            try {
                lookup.GetAgentCertificate().SetCertData(value == null ? null : (byte[])(value.Clone()));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetAgentKeyDataSegment(byte[] value, int offset, int length) {
            try {
                lookup.GetAgentCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetAgentKeyDataFromText(string value) {
            try {
                lookup.GetAgentCertificate().SetCertData(StringHelper.ToBytes(value));
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAgentKeyChecksum() {
            return lookup.GetAgentCertificate().GetStorePassword();
        }

        public void SetAgentKeyChecksum(string value) {
            try {
                lookup.GetAgentCertificate().SetStorePassword(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Raw store type of the agent object.
        /// </summary>
        public int GetAgentKeyFormatCode() {
            return lookup.GetAgentCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table as the other format-name getters.
        /// </summary>
        public string GetAgentKeyFormatName() {
            try {
                int code = this.GetAgentKeyFormatCode();
                switch (code) {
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
                        throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public void SetAgentKeyFormatCode(int value) {
            try {
                lookup.GetAgentCertificate().SetStoreType(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reverse table for the agent object.
        /// </summary>
        public void SetAgentKeyFormatName(string value) {
            try {
                if (value == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper()) {
                    case "USER":
                        SetAgentKeyFormatCode(0);
                        break;
                    case "MACHINE":
                        SetAgentKeyFormatCode(1);
                        break;
                    case "PFXFILE":
                        SetAgentKeyFormatCode(2);
                        break;
                    case "PFXBLOB":
                        SetAgentKeyFormatCode(3);
                        break;
                    case "JKSFILE":
                        SetAgentKeyFormatCode(4);
                        break;
                    case "JKSBLOB":
                        SetAgentKeyFormatCode(5);
                        break;
                    case "PEMKEY_FILE":
                        SetAgentKeyFormatCode(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetAgentKeyFormatCode(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetAgentKeyFormatCode(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetAgentKeyFormatCode(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetAgentKeyFormatCode(10);
                        break;
                    case "P7BFILE":
                        SetAgentKeyFormatCode(11);
                        break;
                    case "P7BBLOB":
                        SetAgentKeyFormatCode(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetAgentKeyFormatCode(13);
                        break;
                    case "PPKFILE":
                        SetAgentKeyFormatCode(14);
                        break;
                    case "PPKBLOB":
                        SetAgentKeyFormatCode(15);
                        break;
                    case "XMLFILE":
                        SetAgentKeyFormatCode(16);
                        break;
                    case "XMLBLOB":
                        SetAgentKeyFormatCode(17);
                        break;
                    case "JWKFILE":
                        SetAgentKeyFormatCode(18);
                        break;
                    case "JWKBLOB":
                        SetAgentKeyFormatCode(19);
                        break;
                    case "SECURITY_KEY":
                        SetAgentKeyFormatCode(20);
                        break;
                    case "BCFKSFILE":
                        SetAgentKeyFormatCode(21);
                        break;
                    case "BCFKSBLOB":
                        SetAgentKeyFormatCode(22);
                        break;
                    case "AUTO":
                        SetAgentKeyFormatCode(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Read from SubjectNameText; SetAgentKeyIdentity writes through SetKeyAlias.
        /// </summary>
        public string GetAgentKeyIdentity() {
            return lookup.GetAgentCertificate().GetSubjectNameText();
        }

        public void SetAgentKeyIdentity(string value) {
            try {
                lookup.GetAgentCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public string GetAgentKeySubject() {
            return lookup.GetAgentCertificate().GetSubjectAltNames();
        }

        public string GetAgentKeyIssuer() {
            return lookup.GetAgentCertificate().GetSubjectKeyHash();
        }

        public string GetAgentKeySerial() {
            return lookup.GetAgentCertificate().GetSubjectText();
        }

        public string GetAgentKeyFingerprint() {
            return lookup.GetAgentCertificate().GetIssuerHash();
        }

        public string GetAgentKeyExpiry() {
            return lookup.GetAgentCertificate().GetKeyUsageName();
        }

        public void SetAgentKeyExpiry(string value) {
            try {
                lookup.GetAgentCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        public int GetAgentKeyUsage() {
            return lookup.GetAgentCertificate().GetKeyUsageFlags();
        }

        public void SetAgentKeyUsage(int value) {
            try {
                lookup.GetAgentCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the agent object's signature algorithm.
        /// </summary>
        public string GetAgentKeyLocation() {
            return lookup.GetAgentCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The retry count is the lookup's timeout-seconds member, which starts at 60 from the
        /// constructor.
        /// </summary>
        public int GetRetryCount() {
            return lookup.GetTimeoutSeconds();
        }

        /// <summary>
        /// Passes the value to SetTimeoutSeconds without range checks here.
        /// </summary>
        public void SetRetryCount(int value) {
            try {
                lookup.SetTimeoutSeconds(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The banner is the lookup's user-name member, which starts empty from the constructor.
        /// </summary>
        public string GetBanner() {
            return lookup.GetUserName();
        }

        /// <summary>
        /// Stores through SetUserName; GetUserName uses a different member, GetParticipantScheme.
        /// </summary>
        public void SetBanner(string value) {
            try {
                lookup.SetUserName(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The cast makes this call bind to the ApplyConfig declared on SecurityProvider, and its
        /// string result is returned.
        /// </summary>
        public string TranslateValue(string value) {
            try {
                return ((SecurityProvider)lookup).ApplyConfig(value);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Delegates to QueryMetadata and rewraps a PgpException.
        /// </summary>
        public void ResetState() {
            try {
                lookup.QueryMetadata();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Forwards both strings unchanged to CompareOrdinal on the lookup.
        /// </summary>
        public void SendCommand(string command, string argument) {
            try {
                lookup.CompareOrdinal(command, argument);
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Calls ResetLookup but leaves the lookup object in place, so, unlike after Dispose,
        /// accessors still work afterwards.
        /// </summary>
        public void Disconnect() {
            try {
                lookup.ResetLookup();
            }
            catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each relay method checks the sink and forwards its arguments unchanged to one sink
        /// method; with no sink, the event is dropped silently. They are virtual so a subclass can
        /// intercept events, and calling the base method keeps the forwarding.
        /// </summary>
        public virtual void WriteContactEntry(string code, string name, string value) {
            if (sink != null) {
                sink.OnRequestReceived(code, name, value);
            }
        }

        /// <summary>
        /// Passes the byte array as is to OnBinaryPayloadReceived, without the cloning the setters
        /// apply.
        /// </summary>
        public virtual void WriteContactData(string code, string name, byte[] data) {
            if (sink != null) {
                sink.OnBinaryPayloadReceived(code, name, data);
            }
        }

        /// <summary>
        /// Forwards the numeric code and message to OnErrorReported.
        /// </summary>
        public virtual void WriteContactCode(int code, string message) {
            if (sink != null) {
                sink.OnErrorReported(code, message);
            }
        }

        /// <summary>
        /// Forwards to OnStatusChanged with the arguments in the same order.
        /// </summary>
        public virtual void WriteContactPair(int code, string name, string value) {
            if (sink != null) {
                sink.OnStatusChanged(code, name, value);
            }
        }

        /// <summary>
        /// All six strings reach OnRecordUpdated in the order received.
        /// </summary>
        public virtual void WriteContactDetail(string id, string name, string type, string value, string extra, string description) {
            if (sink != null) {
                sink.OnRecordUpdated(id, name, type, value, extra, description);
            }
        }

        /// <summary>
        /// The flag array goes to OnFlagsUpdated uncopied, so the receiver and sender share it.
        /// </summary>
        public virtual void WriteContactFlags(string name, bool[] flags) {
            if (sink != null) {
                sink.OnFlagsUpdated(name, flags);
            }
        }

        /// <summary>
        /// Forwards to OnAttachmentReceived with the byte array last, as received.
        /// </summary>
        public virtual void WriteContactBuffer(string code, string name, string value, byte[] data) {
            if (sink != null) {
                sink.OnAttachmentReceived(code, name, value, data);
            }
        }

        /// <summary>
        /// The data array comes first here and in OnEnvelopeReceived, and both arrays are passed
        /// uncopied.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string code, string name, string value, bool[] flags) {
            if (sink != null) {
                sink.OnEnvelopeReceived(data, code, name, value, flags);
            }
        }

        /// <summary>
        /// Forwards a single message string to OnCommandReceived.
        /// </summary>
        public virtual void ForwardMessage(string message) {
            if (sink != null) {
                sink.OnCommandReceived(message);
            }
        }
    }
}
