/*
 * Wraps a WsTrustTokenClient engine and exposes its settings, certificate slots, proxy values,
 * parsed XML lists and token operations as flat get and set methods. The constructor builds the
 * engine with the facade itself as a collaborator and calls SetUser(""). After that, each member
 * forwards to the engine or to an object the engine returns, such as a certificate slot or the
 * object from xs(). Getters hand results back as they are, while setters and actions turn a
 * PgpException into a CryptoException. Integer codes for SAML version, auth type, key store type,
 * authentication scheme and proxy mode are translated to and from upper-case names by paired
 * switch tables. Callbacks that reach the facade are passed on to the current listener, if any.
 * After Dispose, or when the engine could not be built, the engine field is null and any member
 * that uses it throws NullReferenceException.
 */
namespace Ixvazo {
    using System;
    /// <summary>
    /// Facade over the engine WsTrustTokenClient. Every setter and action catches PgpException and rethrows it as
    /// CryptoException, keeping the original as the cause. Plain getters pass engine results and
    /// exceptions through unchanged. The class also relays the engine's callbacks to an optional
    /// listener.
    /// </summary>
    internal class SettingsFacade : IFileEventSink, IBaseWriter2, System.IDisposable {
        /// <summary>
        /// SetSamlVersionByName sends these two codes for "SAMLV_11" and "SAMLV_20".
        /// GetSamlVersionName maps the literals 0 and 1 back to the same names. Changing a value
        /// here without changing that switch would break the round trip from name to code and back.
        /// </summary>
        public const int SamlVersion11 = 0;
        public const int SamlVersion20 = 1;
        /// <summary>
        /// SetAuthTypeByName sends these four codes for its four names. GetAuthTypeName decodes the
        /// engine value with the literals 0 to 3, so those literals and these constants must stay
        /// equal for a name to read back as the one that was set.
        /// </summary>
        public const int SharePointOnline = 0;
        public const int DynamicsCrm = 1;
        public const int Adfs = 2;
        public const int CustomAuth = 3;
        /// <summary>
        /// Created once in the constructor and set to null by Dispose. Members that reach it do not
        /// check for null, so a null here shows up as NullReferenceException and is never wrapped
        /// as CryptoException.
        /// </summary>
        private WsTrustTokenClient engine;
        /// <summary>
        /// Target for relayed callbacks. Null means incoming events are dropped. It is set by the
        /// constructor and can be replaced at any time with SetListener.
        /// </summary>
        private ITokenClientListener listener;
        /// <summary>
        /// Chains with a null listener, so relayed events are dropped until SetListener supplies
        /// one.
        /// </summary>
        public SettingsFacade() : this((ITokenClientListener)null) {
        }
        /// <summary>
        /// Passes null as the second argument, which the three-argument constructor replaces with
        /// the facade itself when it builds the engine.
        /// </summary>
        public SettingsFacade(ITokenClientListener b) : this(b, (object)null) {
        }
        public SettingsFacade(ITokenClientListener b, object c) {
            // The listener is stored before the engine exists, so a callback raised while the
            // engine is built or during SetUser("") can already be relayed to it.
            listener = b;
            // A PgpException from building the engine or from the first SetUser("") call is swallowed,
            // so construction never fails on it. If the WsTrustTokenClient constructor itself threw, engine stays
            // null, and any later member that uses it throws NullReferenceException.
            try {
                // The facade passes itself as the first argument, and also as the second when c is
                // null; otherwise c fills the second position. For example, new SettingsFacade(l)
                // builds WsTrustTokenClient(this, this), while new SettingsFacade(l, x) builds
                // WsTrustTokenClient(this, x).
                engine = new WsTrustTokenClient(this, c == null ? this : c);
                // This is the same engine call that Initialize makes with a caller's value. Here
                // it runs with an empty string, and a PgpException from it is not reported.
                engine.SetUser("");
            } catch (PgpException) {
            }
        }
        public void Dispose() {
            // The check makes a second Dispose call do nothing. It also covers a facade whose
            // engine constructor threw, where the field was never assigned.
            if (engine != null) {
                engine.Dispose();
                // Clearing the reference means later calls fail at once with
                // NullReferenceException instead of reaching the engine after it was disposed.
                engine = null;
            }
        }
        public void SetListener(ITokenClientListener b) {
            // The relay methods read this field on each event, so the new listener, or null to
            // stop forwarding, takes effect from the next callback on.
            listener = b;
        }
        /// <summary>
        /// Plain getters such as this one have no try block, so a PgpException from the engine
        /// reaches the caller as it is rather than as CryptoException.
        /// </summary>
        public string GetEndpoint() {
            return engine.GetEndpoint();
        }
        public void SetEndpoint(string b) {
            // This is the setter pattern used throughout the class. The engine call sits in the
            // try block and a PgpException is rethrown as CryptoException with the original as its
            // cause. Other exception types pass through untouched.
            try {
                engine.SetEndpoint(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        /// <summary>
        /// Returns the engine's string directly, including null if the engine has none.
        /// </summary>
        public string GetAssertion() {
            return engine.GetAssertion();
        }
        public string GetAssertionId() {
            return engine.GetAssertionId();
        }
        public string GetIssuer() {
            return engine.GetIssuer();
        }
        public string GetAudience() {
            return engine.GetAudience();
        }
        public string GetNameId() {
            return engine.GetNameId();
        }
        public string GetSessionIndex() {
            return engine.GetSessionIndex();
        }
        /// <summary>
        /// Returns the raw engine code. GetSamlVersionName gives the text form and rejects codes it
        /// has no name for.
        /// </summary>
        public int GetSamlVersion() {
            return engine.GetSamlVersion();
        }
        public string GetSamlVersionName() {
            try {
                // The read is inside the try block. A PgpException from the engine is therefore
                // wrapped here, whereas calling GetSamlVersion directly lets it through unwrapped.
                int b = GetSamlVersion();

                // Only 0 and 1 have names. Any other code, for example 2, throws a PgpException
                // with the number in its message, and the catch below turns it into
                // CryptoException.
                switch (b) {
                case 0:
                    return "SAMLV_11";

                case 1:
                    return "SAMLV_20";

                default:
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetSamlVersion(int b) {
            try {
                // The code is not range-checked here. What the engine accepts, and what it does
                // with a value other than 0 or 1, is decided inside SetSamlVersion.
                engine.SetSamlVersion(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetSamlVersionByName(string b) {
            try {
                // Null is rejected before b.ToUpper() runs. Without this check that call would
                // raise NullReferenceException, which the PgpException catch does not convert.
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // Case is ignored by upper-casing first, so "samlv_20" becomes "SAMLV_20" and
                // selects SamlVersion20, which is 1. ToUpper uses the current culture. Surrounding
                // spaces are not trimmed, so " SAMLV_20" falls to the default branch.
                switch (b.ToUpper()) {
                case "SAMLV_11":
                    // Goes through SetSamlVersion, which already converts engine failures by
                    // itself rather than leaving them to the outer catch.
                    SetSamlVersion(SettingsFacade.SamlVersion11);
                    break;

                case "SAMLV_20":
                    SetSamlVersion(SettingsFacade.SamlVersion20);
                    break;

                default:
                    // The message quotes the caller's original string, not the upper-cased form
                    // that was matched.
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetDestination() {
            return engine.GetDestination();
        }
        public int GetAuthType() {
            // Returns the engine's raw code. The constants SharePointOnline to CustomAuth name the
            // values 0 to 3 that the name methods understand.
            return engine.GetAuthType();
        }
        public string GetAuthTypeName() {
            try {
                // Read inside the try block, so an engine PgpException during the read is wrapped,
                // unlike a direct call to GetAuthType.
                int b = this.GetAuthType();

                // For example, 2 gives "ADFS" and 3 gives "CUSTOM". A value such as 4 or -1
                // reaches the default branch and ends as CryptoException.
                switch (b) {
                case 0:
                    return "SHARE_POINT_ONLINE";

                case 1:
                    return "DYNAMICS_CRM";

                case 2:
                    return "ADFS";

                case 3:
                    return "CUSTOM";

                default:
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetAuthType(int b) {
            try {
                // No check against the four constants happens here. Any int goes to the engine, so
                // unnamed codes can be stored and then make GetAuthTypeName throw.
                engine.SetAuthType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetAuthTypeByName(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // The input is upper-cased before matching. For example, "Adfs" becomes "ADFS",
                // which calls SetAuthType(Adfs) with 2. The spelling "SHARE_POINT_ONLINE" needs
                // both underscores to match.
                switch (b.ToUpper()) {
                case "SHARE_POINT_ONLINE":
                    this.SetAuthType(SettingsFacade.SharePointOnline);
                    break;

                case "DYNAMICS_CRM":
                    this.SetAuthType(SettingsFacade.DynamicsCrm);
                    break;

                case "ADFS":
                    this.SetAuthType(SettingsFacade.Adfs);
                    break;

                case "CUSTOM":
                    this.SetAuthType(SettingsFacade.CustomAuth);
                    break;

                default:
                    // An unknown name, like an empty string, ends here and is reported with the
                    // caller's own spelling.
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void ClearCertificate() {
            try {
                // Passes null as the signing certificate object. The getters below call
                // GetSigningCertificate() and use the result without checking for null.
                engine.SetSigningCertificate((CertificateManager2)null);
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetEmptyCertificate() {
            try {
                // Installs a new CertificateManager2 built with no arguments, rather than the null
                // that ClearCertificate passes.
                engine.SetSigningCertificate(new CertificateManager2());
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetCertificate(string b) {
            try {
                // The string goes straight to the CertificateManager2 constructor. Strings cannot
                // be changed, so no copy is needed.
                engine.SetSigningCertificate(new CertificateManager2(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificate(byte[] b) {
            try {
                // The array is cloned, so later changes the caller makes to its own buffer do not
                // reach the new certificate object. Null is passed on as null rather than cloned.
                engine.SetSigningCertificate(new CertificateManager2(b != null ? ((byte[])b.Clone()) : null));
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetCertificate(int b, string c, string d, string e) {
            try {
                // The int and the three strings go in the same order to the matching
                // CertificateManager2 constructor. A PgpException raised by that constructor is
                // wrapped just like one from the engine.
                engine.SetSigningCertificate(new CertificateManager2(b, c, d, e));
            } catch (PgpException f) {
                throw new CryptoException(f);
            }
        }
        public void SetCertificate(int b, string c, string d, string e, string f) {
            try {
                // The five-value form differs only in passing a fourth string through to
                // CertificateManager2.
                engine.SetSigningCertificate(new CertificateManager2(b, c, d, e, f));
            } catch (PgpException g) {
                throw new CryptoException(g);
            }
        }
        public void SetCertificate(int b, string c, string d, byte[] e) {
            try {
                // Here only the final byte array is copied, and only when it is non-null. The
                // strings go through as they are.
                engine.SetSigningCertificate(new CertificateManager2(b, c, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public void SetCertificate(int b, byte[] c, string d, string e) {
            try {
                // The byte array in the second position is cloned, and the two strings after it
                // are passed unchanged.
                engine.SetSigningCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e));
            } catch (PgpException k) {
                throw new CryptoException(k);
            }
        }
        public void SetCertificate(int b, byte[] c, string d, string e, string f) {
            try {
                // This is the same as the four-value array form, with a fifth string passed
                // through.
                engine.SetSigningCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e, f));
            } catch (PgpException n) {
                throw new CryptoException(n);
            }
        }
        public void SetCertificate(int b, byte[] c, string d, byte[] e) {
            try {
                // Each byte-array argument is cloned separately, both the second and the fourth,
                // and each is cloned only when it is non-null.
                engine.SetSigningCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public string GetCertNotAfter() {
            // Certificate getters fetch the slot again through GetSigningCertificate() on each
            // call. After one of the SetCertificate overloads, they read the newly installed
            // object.
            return engine.GetSigningCertificate().GetNotAfter();
        }
        public byte[] GetCertPublicBytes() {
            // The array is returned as the certificate object gives it. Unlike the setters, this
            // method makes no clone.
            return engine.GetSigningCertificate().GetPublicBytes();
        }
        public void SetCertKeyData(byte[] b) {
            try {
                // Only the key data of the object already in the slot changes, and the object
                // itself stays in place. The array is cloned first, and null passes through.
                engine.GetSigningCertificate().SetKeyData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertKeyData(byte[] b, int c, int d) {
            try {
                // The slice comes from StringHelper.CopyRange(b, c, d), and its result is handed
                // on without a second clone. Anything other than PgpException that CopyRange
                // throws, such as for a bad range, is not wrapped.
                engine.GetSigningCertificate().SetKeyData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// The string form goes through StringHelper.GetLatin1Bytes before it reaches SetKeyData.
        /// </summary>
        public void SetCertKeyData(string b) {
            try {
                // The string is turned into bytes by StringHelper.GetBytes before SetKeyData sees
                // it. Any exception from that conversion other than PgpException escapes
                // unwrapped.
                engine.GetSigningCertificate().SetKeyData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertNotBefore() {
            return engine.GetSigningCertificate().GetNotBefore();
        }
        public string GetCertExtKeyUsage() {
            return engine.GetSigningCertificate().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsage(string b) {
            try {
                // The string is passed as is, and the certificate object decides its format and
                // validity.
                engine.GetSigningCertificate().SetExtKeyUsage(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertMd5Fingerprint() {
            return engine.GetSigningCertificate().GetMd5Fingerprint();
        }
        public string GetCertCommonName() {
            return engine.GetSigningCertificate().GetCommonName();
        }
        public string GetCertPrivateKeyExport() {
            // Returns whatever export string the slot object produces, and can throw from that
            // object unwrapped, as the other certificate getters can.
            return engine.GetSigningCertificate().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKey() {
            // Reports the slot object's own HasPrivateKey(). Nothing here loads or checks a key.
            return engine.GetSigningCertificate().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfo() {
            return engine.GetSigningCertificate().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXml() {
            return engine.GetSigningCertificate().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmName() {
            return engine.GetSigningCertificate().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpen(string b) {
            try {
                // Whether the password is applied depends on the condition inside
                // SetStorePasswordIfOpen on the certificate object. This method only forwards the
                // call and wraps a PgpException.
                engine.GetSigningCertificate().SetStorePasswordIfOpen(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertVersion() {
            // The version is read as an int from the slot object, with no mapping applied.
            return engine.GetSigningCertificate().GetVersion();
        }
        public string GetCertSerialNumber() {
            return engine.GetSigningCertificate().GetSerialNumber();
        }
        public string GetCertSignature() {
            return engine.GetSigningCertificate().GetSignature();
        }
        public byte[] GetCertData() {
            return engine.GetSigningCertificate().GetCertData();
        }
        /// <summary>
        /// Three input forms as for key data: a cloned array, an array slice, or a string converted
        /// by StringHelper.GetLatin1Bytes.
        /// </summary>
        public void SetCertData(byte[] b) {
            try {
                // The array is cloned, so the caller can reuse its buffer after the call. Null
                // stays null.
                engine.GetSigningCertificate().SetCertData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertData(byte[] b, int c, int d) {
            try {
                // As with key data, CopyRange builds the slice, and range errors it raises other
                // than PgpException are not converted.
                engine.GetSigningCertificate().SetCertData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertData(string b) {
            try {
                // StringHelper.GetBytes turns the text into bytes, and those bytes become the
                // certificate data.
                engine.GetSigningCertificate().SetCertData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertStorePassword() {
            return engine.GetSigningCertificate().GetStorePassword();
        }
        public void SetCertStorePassword(string b) {
            try {
                // The store password is stored on the slot object. Changing it does not replace
                // the certificate itself.
                engine.GetSigningCertificate().SetStorePassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetKeyStoreType() {
            // Returns the slot object's store type code. GetKeyStoreTypeName understands 0 to 22
            // and 99.
            return engine.GetSigningCertificate().GetStoreType();
        }
        public string GetKeyStoreTypeName() {
            try {
                // Read inside the try block, so a PgpException from the slot object is wrapped
                // here.
                int b = GetKeyStoreType();

                // Codes 0 to 22 are contiguous and 99 stands alone, so 23 to 98 and negative codes
                // fall to the default branch. For example, 3 gives "PFXBLOB", 99 gives "AUTO" and
                // 50 ends as CryptoException.
                switch (b) {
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

                // 99 is the only named code outside the range 0 to 22, and it has its own case.
                case 99:
                    return "AUTO";

                default:
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetKeyStoreType(int b) {
            try {
                // Any int is forwarded. Values with no name, such as 30, can be stored and would
                // then make GetKeyStoreTypeName throw.
                engine.GetSigningCertificate().SetStoreType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetKeyStoreTypeByName(string b) {
            try {
                // Null is checked before ToUpper, as in the other by-name setters. Otherwise it
                // would escape as NullReferenceException.
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // Case is ignored through ToUpper. For example, "pemkey_file" becomes
                // "PEMKEY_FILE" and sets 6. This table and GetKeyStoreTypeName must list the same
                // pairs for a name to come back unchanged, and both are repeated for the other
                // slots below.
                switch (b.ToUpper()) {
                case "USER":
                    SetKeyStoreType(0);
                    break;

                case "MACHINE":
                    SetKeyStoreType(1);
                    break;

                case "PFXFILE":
                    SetKeyStoreType(2);
                    break;

                case "PFXBLOB":
                    SetKeyStoreType(3);
                    break;

                case "JKSFILE":
                    SetKeyStoreType(4);
                    break;

                case "JKSBLOB":
                    SetKeyStoreType(5);
                    break;

                case "PEMKEY_FILE":
                    SetKeyStoreType(6);
                    break;

                case "PEMKEY_BLOB":
                    SetKeyStoreType(7);
                    break;

                case "PUBLIC_KEY_FILE":
                    SetKeyStoreType(8);
                    break;

                case "PUBLIC_KEY_BLOB":
                    SetKeyStoreType(9);
                    break;

                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyStoreType(10);
                    break;

                case "P7BFILE":
                    SetKeyStoreType(11);
                    break;

                case "P7BBLOB":
                    SetKeyStoreType(12);
                    break;

                case "SSHPUBLIC_KEY_FILE":
                    SetKeyStoreType(13);
                    break;

                case "PPKFILE":
                    SetKeyStoreType(14);
                    break;

                case "PPKBLOB":
                    SetKeyStoreType(15);
                    break;

                case "XMLFILE":
                    SetKeyStoreType(16);
                    break;

                case "XMLBLOB":
                    SetKeyStoreType(17);
                    break;

                case "JWKFILE":
                    SetKeyStoreType(18);
                    break;

                case "JWKBLOB":
                    SetKeyStoreType(19);
                    break;

                case "SECURITY_KEY":
                    SetKeyStoreType(20);
                    break;

                case "BCFKSFILE":
                    SetKeyStoreType(21);
                    break;

                case "BCFKSBLOB":
                    SetKeyStoreType(22);
                    break;

                // "AUTO" maps to 99, outside the contiguous range, matching case 99 in the name
                // getter.
                case "AUTO":
                    SetKeyStoreType(99);
                    break;

                default:
                    // Unmatched names, including ones with spaces, throw a PgpException that the
                    // catch turns into CryptoException.
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetCertSubjectNameText() {
            return engine.GetSigningCertificate().GetSubjectNameText();
        }
        public void SetCertKeyAlias(string b) {
            try {
                // Forwards the alias string without checking it. The certificate object decides
                // which entry it applies to.
                engine.GetSigningCertificate().SetKeyAlias(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSubjectAltNames() {
            return engine.GetSigningCertificate().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHash() {
            return engine.GetSigningCertificate().GetSubjectKeyHash();
        }
        public string GetCertSubjectText() {
            return engine.GetSigningCertificate().GetSubjectText();
        }
        public string GetCertIssuerHash() {
            return engine.GetSigningCertificate().GetIssuerHash();
        }
        public string GetCertKeyUsageName() {
            return engine.GetSigningCertificate().GetKeyUsageName();
        }
        public void SetCertKeyUsageName(string b) {
            try {
                // The usage name string is forwarded as is. The flags form below sets the same
                // area through an int.
                engine.GetSigningCertificate().SetKeyUsageName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertKeyUsageFlags() {
            return engine.GetSigningCertificate().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlags(int b) {
            try {
                // The int is forwarded unchanged as the flag value, and this method combines no
                // bits.
                engine.GetSigningCertificate().SetKeyUsageFlags(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSignatureAlgorithm() {
            return engine.GetSigningCertificate().GetSignatureAlgorithm();
        }
        public int GetEntryCount() {
            // Counts the engine's current GetEntries() list. The index passed to the GetEntry...
            // methods is checked only by that list.
            return engine.GetEntries().Count;
        }
        /// <summary>
        /// The element is cast to SamlAttribute, so a value of another type throws InvalidCastException. An
        /// index out of range throws from the list itself. Neither of these is converted to
        /// CryptoException.
        /// </summary>
        public string GetEntryName(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetName(); }
        }
        /// <summary>
        /// Reads GetValue() of the SamlAttribute at index b. As with GetEntryName, a bad index or
        /// element type throws unwrapped.
        /// </summary>
        public string GetEntryValue(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetValue(); }
        }
        /// <summary>
        /// The number returned is the attribute's GetValueCount().
        /// </summary>
        public int GetEntryKind(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetValueCount(); }
        }
        /// <summary>
        /// Returns the attribute's GetFlags() as a plain int with no mapping.
        /// </summary>
        public int GetEntryFlags(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetFlags(); }
        }
        public void SetEntryFlags(int b, int c) {
            {
                // The list lookup and the cast sit inside the try block too, but only PgpException
                // is caught. A bad index or element type still escapes unwrapped, and only a
                // failure from SetFlags becomes CryptoException.
                try {
                    ((SamlAttribute)engine.GetEntries()[b]).SetFlags(c);
                } catch (PgpException d) {
                    throw new CryptoException(d);
                }
            }
        }
        /// <summary>
        /// Reads GetNamespace() of the attribute at index b.
        /// </summary>
        public string GetEntryNamespace(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetNamespace(); }
        }
        public string GetEntryPrefix(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetPrefix(); }
        }
        /// <summary>
        /// The text returned is the attribute's GetNameFormat().
        /// </summary>
        public string GetEntryFormat(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetNameFormat(); }
        }
        /// <summary>
        /// The text returned is the attribute's GetFriendlyName().
        /// </summary>
        public string GetEntryDescription(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetFriendlyName(); }
        }
        /// <summary>
        /// The text returned is the attribute's GetXml().
        /// </summary>
        public string GetEntryData(int b) {
            { return ((SamlAttribute)engine.GetEntries()[b]).GetXml(); }
        }
        public string GetIdentityProvider() {
            return engine.GetIdentityProvider();
        }
        public void SetIdentityProvider(string b) {
            try {
                // The string is forwarded as is. Any check on it happens inside the engine, and a
                // PgpException from that check is wrapped.
                engine.SetIdentityProvider(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetServiceProvider() {
            return engine.GetServiceProvider();
        }
        public void SetServiceProvider(string b) {
            try {
                // Same forwarding and wrapping as SetIdentityProvider, for the engine's service
                // provider value.
                engine.SetServiceProvider(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetLoginUrl() {
            return engine.GetLoginUrl();
        }
        public void SetLoginUrl(string b) {
            try {
                // The URL string is passed to the engine unchanged. This class does not parse it.
                engine.SetLoginUrl(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetLogoutUrl() {
            return engine.GetLogoutUrl();
        }
        public void SetLogoutUrl(string b) {
            try {
                // Same pattern as SetLoginUrl, for the logout value.
                engine.SetLogoutUrl(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void ClearProxy() {
            try {
                // Passes null to the engine's Hf. The proxy getters further down read through
                // engine.xs(), a separate engine call.
                engine.Hf((ProxySettings)null);
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetEmptyProxy() {
            try {
                // Hands Hf a ProxySettings built with no arguments, rather than the null that
                // ClearProxy passes.
                engine.Hf(new ProxySettings());
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetProxy(string b, int c) {
            try {
                // The two values go to the ProxySettings constructor unchanged, and a PgpException
                // from that constructor is also wrapped.
                engine.Hf(new ProxySettings(b, c));
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetProxy(string b, int c, string d, string e) {
            try {
                // The four-value form passes b, c, d and e to ProxySettings in order.
                engine.Hf(new ProxySettings(b, c, d, e));
            } catch (PgpException f) {
                throw new CryptoException(f);
            }
        }
        public int GetAuthenticationType() {
            // The authentication type comes from xs().GetSchemeIndex(), while GetProxyMode reads
            // xs().GetAuthType(). These are two different values even though the method names look
            // alike.
            return engine.xs().GetSchemeIndex();
        }
        public string GetAuthenticationTypeName() {
            try {
                int b = GetAuthenticationType();

                // There are six named codes, 0 to 5. For example, 4 gives "NTLM" and 3 gives
                // "NONE". Any other code ends as CryptoException.
                switch (b) {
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
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetAuthenticationType(int b) {
            try {
                // The int goes to xs().SetSchemeIndex without a range check. This method does not
                // re-validate codes, whether they come from callers or from
                // SetAuthenticationTypeByName.
                engine.xs().SetSchemeIndex(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetAuthenticationTypeByName(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // Case is ignored. For example, "negotiate" becomes "NEGOTIATE" and sets 5 through
                // SetAuthenticationType.
                switch (b.ToUpper()) {
                case "BASIC":
                    this.SetAuthenticationType(0);
                    break;

                case "DIGEST":
                    this.SetAuthenticationType(1);
                    break;

                case "PROPRIETARY":
                    this.SetAuthenticationType(2);
                    break;

                case "NONE":
                    this.SetAuthenticationType(3);
                    break;

                case "NTLM":
                    this.SetAuthenticationType(4);
                    break;

                case "NEGOTIATE":
                    this.SetAuthenticationType(5);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public bool IsProxyAutoDetect() {
            // Each proxy accessor calls engine.xs() again rather than caching its result, so it
            // reads whatever object xs() returns at that moment.
            return engine.xs().IsAutoDetect();
        }
        public void SetProxyAutoDetect(bool b) {
            try {
                // The flag is forwarded to xs().SetAutoDetect, and a PgpException from it is
                // wrapped.
                engine.xs().SetAutoDetect(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetProxyPassword() {
            // Returns the stored password string as xs() reports it, with no masking here.
            return engine.xs().GetPassword();
        }
        public void SetProxyPassword(string b) {
            try {
                engine.xs().SetPassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetProxyPort() {
            return engine.xs().GetPort();
        }
        public void SetProxyPort(int b) {
            try {
                // The port is not range-checked here. That is left to SetPort on the object from
                // xs().
                engine.xs().SetPort(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetProxyHost() {
            return engine.xs().GetHost();
        }
        public void SetProxyHost(string b) {
            try {
                // The host string is forwarded unchanged.
                engine.xs().SetHost(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetProxyMode() {
            // The mode comes from xs().GetAuthType(), not from the engine's own GetAuthType used
            // by GetAuthTypeName.
            return engine.xs().GetAuthType();
        }
        public string GetProxyModeName() {
            try {
                int b = GetProxyMode();

                // Four named modes, 0 to 3. For example, 2 gives "NEVER". Anything else is
                // reported as an invalid enum value.
                switch (b) {
                case 0:
                    return "AUTOMATIC";

                case 1:
                    return "ALWAYS";

                case 2:
                    return "NEVER";

                case 3:
                    return "TUNNEL";

                default:
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetProxyMode(int b) {
            try {
                engine.xs().SetAuthType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetProxyModeByName(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // Case is ignored. For example, "Tunnel" becomes "TUNNEL" and sets mode 3.
                switch (b.ToUpper()) {
                case "AUTOMATIC":
                    SetProxyMode(0);
                    break;

                case "ALWAYS":
                    SetProxyMode(1);
                    break;

                case "NEVER":
                    SetProxyMode(2);
                    break;

                case "TUNNEL":
                    SetProxyMode(3);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetProxyUserName() {
            return engine.xs().GetUserName();
        }
        public void SetProxyUserName(string b) {
            try {
                // The user name is forwarded to xs().SetUserName unchanged.
                engine.xs().SetUserName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetRawResponse() {
            // Returns the engine's raw response text unchanged.
            return engine.GetRawResponse();
        }
        /// <summary>
        /// The secondary slot goes through SetTokenCertificate and GetTokenCertificate(), the
        /// tertiary through SetTrustedCertificate and GetTrustedCertificate(), the quaternary
        /// through kM and hd(), and the fifth through GetPeerCertificate(). Each block repeats the
        /// primary slot's rules for null, cloning and error wrapping.
        /// </summary>
        public void ClearCertificateSecondary() {
            try {
                // Passes null to SetTokenCertificate. The getters in this block call
                // GetTokenCertificate() and use the result without a null check.
                engine.SetTokenCertificate((CertificateManager2)null);
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetEmptyCertificateSecondary() {
            try {
                // Installs an empty CertificateManager2 in the token slot, which the property
                // setters below can then fill in.
                engine.SetTokenCertificate(new CertificateManager2());
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetCertificateSecondary(string b) {
            try {
                // The string goes straight to CertificateManager2. Only array arguments are cloned
                // in this block.
                engine.SetTokenCertificate(new CertificateManager2(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateSecondary(byte[] b) {
            try {
                // Cloning here keeps the token slot's bytes apart from the caller's buffer. Null
                // passes through.
                engine.SetTokenCertificate(new CertificateManager2(b != null ? ((byte[])b.Clone()) : null));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateSecondary(int b, string c, string d, string e) {
            try {
                // Passes the int and strings in order to CertificateManager2, as the signing
                // slot's four-value form does.
                engine.SetTokenCertificate(new CertificateManager2(b, c, d, e));
            } catch (PgpException f) {
                throw new CryptoException(f);
            }
        }
        public void SetCertificateSecondary(int b, string c, string d, string e, string f) {
            try {
                engine.SetTokenCertificate(new CertificateManager2(b, c, d, e, f));
            } catch (PgpException g) {
                throw new CryptoException(g);
            }
        }
        public void SetCertificateSecondary(int b, string c, string d, byte[] e) {
            try {
                // Only the trailing byte array is copied, and only when it is non-null.
                engine.SetTokenCertificate(new CertificateManager2(b, c, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public void SetCertificateSecondary(int b, byte[] c, string d, string e) {
            try {
                engine.SetTokenCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e));
            } catch (PgpException k) {
                throw new CryptoException(k);
            }
        }
        public void SetCertificateSecondary(int b, byte[] c, string d, string e, string f) {
            try {
                engine.SetTokenCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e, f));
            } catch (PgpException n) {
                throw new CryptoException(n);
            }
        }
        public void SetCertificateSecondary(int b, byte[] c, string d, byte[] e) {
            try {
                // Both array arguments are cloned on their own, and each null stays null.
                engine.SetTokenCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public string GetCertNotAfterSecondary() {
            // Re-reads GetTokenCertificate() on each call, so a slot replaced by a
            // SetCertificateSecondary overload is seen at once.
            return engine.GetTokenCertificate().GetNotAfter();
        }
        public byte[] GetCertPublicBytesSecondary() {
            // The array is returned without a copy, unlike the cloned input on the setters.
            return engine.GetTokenCertificate().GetPublicBytes();
        }
        public void SetCertKeyDataSecondary(byte[] b) {
            try {
                // Changes only the key data of the object already in the token slot. The array is
                // cloned first.
                engine.GetTokenCertificate().SetKeyData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertKeyDataSecondary(byte[] b, int c, int d) {
            try {
                // CopyRange builds the slice. Its non-PgpException errors are not converted.
                engine.GetTokenCertificate().SetKeyData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertKeyDataSecondary(string b) {
            try {
                // StringHelper.GetBytes converts the text before SetKeyData is called.
                engine.GetTokenCertificate().SetKeyData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertNotBeforeSecondary() {
            return engine.GetTokenCertificate().GetNotBefore();
        }
        public string GetCertExtKeyUsageSecondary() {
            return engine.GetTokenCertificate().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsageSecondary(string b) {
            try {
                engine.GetTokenCertificate().SetExtKeyUsage(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertMd5FingerprintSecondary() {
            return engine.GetTokenCertificate().GetMd5Fingerprint();
        }
        public string GetCertCommonNameSecondary() {
            return engine.GetTokenCertificate().GetCommonName();
        }
        public string GetCertPrivateKeyExportSecondary() {
            return engine.GetTokenCertificate().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKeySecondary() {
            // Reports HasPrivateKey() of the token slot object as it stands.
            return engine.GetTokenCertificate().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfoSecondary() {
            return engine.GetTokenCertificate().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXmlSecondary() {
            return engine.GetTokenCertificate().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmNameSecondary() {
            return engine.GetTokenCertificate().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpenSecondary(string b) {
            try {
                // Forwards to SetStorePasswordIfOpen, where the condition in its name is
                // evaluated.
                engine.GetTokenCertificate().SetStorePasswordIfOpen(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertVersionSecondary() {
            return engine.GetTokenCertificate().GetVersion();
        }
        public string GetCertSerialNumberSecondary() {
            return engine.GetTokenCertificate().GetSerialNumber();
        }
        public string GetCertSignatureSecondary() {
            return engine.GetTokenCertificate().GetSignature();
        }
        public byte[] GetCertDataSecondary() {
            return engine.GetTokenCertificate().GetCertData();
        }
        public void SetCertDataSecondary(byte[] b) {
            try {
                // Cloned input, with null passed through. The certificate object is not replaced,
                // only its data.
                engine.GetTokenCertificate().SetCertData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertDataSecondary(byte[] b, int c, int d) {
            try {
                // As for key data, the range copy comes from CopyRange and is passed on without a
                // further clone.
                engine.GetTokenCertificate().SetCertData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertDataSecondary(string b) {
            try {
                // Converted with StringHelper.GetBytes before it is stored as certificate data.
                engine.GetTokenCertificate().SetCertData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertStorePasswordSecondary() {
            return engine.GetTokenCertificate().GetStorePassword();
        }
        public void SetCertStorePasswordSecondary(string b) {
            try {
                // The password is stored on the token slot object.
                engine.GetTokenCertificate().SetStorePassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetKeyStoreTypeSecondary() {
            return engine.GetTokenCertificate().GetStoreType();
        }
        public string GetKeyStoreTypeNameSecondary() {
            try {
                // Read inside the try block, so a slot PgpException is wrapped here but not by
                // GetKeyStoreTypeSecondary itself.
                int b = GetKeyStoreTypeSecondary();

                // Same table as the signing slot: 0 to 22 plus 99. For example, 14 gives "PPKFILE"
                // and 23 ends as CryptoException.
                switch (b) {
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
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetKeyStoreTypeSecondary(int b) {
            try {
                // No range check. Codes without a name can be stored here and will then make
                // GetKeyStoreTypeNameSecondary throw.
                engine.GetTokenCertificate().SetStoreType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetKeyStoreTypeByNameSecondary(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // For example, "jwkblob" becomes "JWKBLOB" and sets 19. This table must match
                // GetKeyStoreTypeNameSecondary pair for pair.
                switch (b.ToUpper()) {
                case "USER":
                    SetKeyStoreTypeSecondary(0);
                    break;

                case "MACHINE":
                    SetKeyStoreTypeSecondary(1);
                    break;

                case "PFXFILE":
                    SetKeyStoreTypeSecondary(2);
                    break;

                case "PFXBLOB":
                    SetKeyStoreTypeSecondary(3);
                    break;

                case "JKSFILE":
                    SetKeyStoreTypeSecondary(4);
                    break;

                case "JKSBLOB":
                    SetKeyStoreTypeSecondary(5);
                    break;

                case "PEMKEY_FILE":
                    SetKeyStoreTypeSecondary(6);
                    break;

                case "PEMKEY_BLOB":
                    SetKeyStoreTypeSecondary(7);
                    break;

                case "PUBLIC_KEY_FILE":
                    SetKeyStoreTypeSecondary(8);
                    break;

                case "PUBLIC_KEY_BLOB":
                    SetKeyStoreTypeSecondary(9);
                    break;

                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyStoreTypeSecondary(10);
                    break;

                case "P7BFILE":
                    SetKeyStoreTypeSecondary(11);
                    break;

                case "P7BBLOB":
                    SetKeyStoreTypeSecondary(12);
                    break;

                case "SSHPUBLIC_KEY_FILE":
                    SetKeyStoreTypeSecondary(13);
                    break;

                case "PPKFILE":
                    SetKeyStoreTypeSecondary(14);
                    break;

                case "PPKBLOB":
                    SetKeyStoreTypeSecondary(15);
                    break;

                case "XMLFILE":
                    SetKeyStoreTypeSecondary(16);
                    break;

                case "XMLBLOB":
                    SetKeyStoreTypeSecondary(17);
                    break;

                case "JWKFILE":
                    SetKeyStoreTypeSecondary(18);
                    break;

                case "JWKBLOB":
                    SetKeyStoreTypeSecondary(19);
                    break;

                case "SECURITY_KEY":
                    SetKeyStoreTypeSecondary(20);
                    break;

                case "BCFKSFILE":
                    SetKeyStoreTypeSecondary(21);
                    break;

                case "BCFKSBLOB":
                    SetKeyStoreTypeSecondary(22);
                    break;

                // As in the other slots, "AUTO" maps to 99.
                case "AUTO":
                    SetKeyStoreTypeSecondary(99);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetCertSubjectNameTextSecondary() {
            return engine.GetTokenCertificate().GetSubjectNameText();
        }
        public void SetCertKeyAliasSecondary(string b) {
            try {
                // Alias string forwarded to the token slot object as it is.
                engine.GetTokenCertificate().SetKeyAlias(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSubjectAltNamesSecondary() {
            return engine.GetTokenCertificate().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHashSecondary() {
            return engine.GetTokenCertificate().GetSubjectKeyHash();
        }
        public string GetCertSubjectTextSecondary() {
            return engine.GetTokenCertificate().GetSubjectText();
        }
        public string GetCertIssuerHashSecondary() {
            return engine.GetTokenCertificate().GetIssuerHash();
        }
        public string GetCertKeyUsageNameSecondary() {
            return engine.GetTokenCertificate().GetKeyUsageName();
        }
        public void SetCertKeyUsageNameSecondary(string b) {
            try {
                // Usage name forwarded unchanged. The flags setter below works on an int instead.
                engine.GetTokenCertificate().SetKeyUsageName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertKeyUsageFlagsSecondary() {
            return engine.GetTokenCertificate().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlagsSecondary(int b) {
            try {
                // The int is forwarded as the flag value with no bit handling here.
                engine.GetTokenCertificate().SetKeyUsageFlags(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSignatureAlgorithmSecondary() {
            return engine.GetTokenCertificate().GetSignatureAlgorithm();
        }
        public void ClearCertificateTertiary() {
            try {
                // Passes null to SetTrustedCertificate. The getters below read
                // GetTrustedCertificate() without a null check.
                engine.SetTrustedCertificate((CertificateManager2)null);
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetEmptyCertificateTertiary() {
            try {
                // Installs a default CertificateManager2, which the property setters in this block
                // can fill in afterwards.
                engine.SetTrustedCertificate(new CertificateManager2());
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetCertificateTertiary(string b) {
            try {
                // The string is passed to CertificateManager2 unchanged.
                engine.SetTrustedCertificate(new CertificateManager2(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateTertiary(byte[] b) {
            try {
                // Cloned so that the caller's array and the trusted slot do not share a buffer.
                // Null stays null.
                engine.SetTrustedCertificate(new CertificateManager2(b != null ? ((byte[])b.Clone()) : null));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateTertiary(int b, string c, string d, string e) {
            try {
                // The int and strings pass through in order.
                engine.SetTrustedCertificate(new CertificateManager2(b, c, d, e));
            } catch (PgpException f) {
                throw new CryptoException(f);
            }
        }
        public void SetCertificateTertiary(int b, string c, string d, string e, string f) {
            try {
                engine.SetTrustedCertificate(new CertificateManager2(b, c, d, e, f));
            } catch (PgpException g) {
                throw new CryptoException(g);
            }
        }
        public void SetCertificateTertiary(int b, string c, string d, byte[] e) {
            try {
                // Only the last argument, an array, is cloned, and only when it is non-null.
                engine.SetTrustedCertificate(new CertificateManager2(b, c, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public void SetCertificateTertiary(int b, byte[] c, string d, string e) {
            try {
                engine.SetTrustedCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e));
            } catch (PgpException k) {
                throw new CryptoException(k);
            }
        }
        public void SetCertificateTertiary(int b, byte[] c, string d, string e, string f) {
            try {
                engine.SetTrustedCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e, f));
            } catch (PgpException n) {
                throw new CryptoException(n);
            }
        }
        public void SetCertificateTertiary(int b, byte[] c, string d, byte[] e) {
            try {
                // The second and fourth arguments are cloned separately.
                engine.SetTrustedCertificate(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public string GetCertNotAfterTertiary() {
            // Fetches the trusted slot object again on each call.
            return engine.GetTrustedCertificate().GetNotAfter();
        }
        public byte[] GetCertPublicBytesTertiary() {
            // The array is returned as the slot gives it, with no clone.
            return engine.GetTrustedCertificate().GetPublicBytes();
        }
        public void SetCertKeyDataTertiary(byte[] b) {
            try {
                // Changes key data in place on the trusted slot object, using a cloned array.
                engine.GetTrustedCertificate().SetKeyData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertKeyDataTertiary(byte[] b, int c, int d) {
            try {
                // The slice comes from CopyRange. Range errors that are not PgpException escape
                // unwrapped.
                engine.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertKeyDataTertiary(string b) {
            try {
                // Text is converted with StringHelper.GetBytes first.
                engine.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertNotBeforeTertiary() {
            return engine.GetTrustedCertificate().GetNotBefore();
        }
        public string GetCertExtKeyUsageTertiary() {
            return engine.GetTrustedCertificate().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsageTertiary(string b) {
            try {
                engine.GetTrustedCertificate().SetExtKeyUsage(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertMd5FingerprintTertiary() {
            return engine.GetTrustedCertificate().GetMd5Fingerprint();
        }
        public string GetCertCommonNameTertiary() {
            return engine.GetTrustedCertificate().GetCommonName();
        }
        public string GetCertPrivateKeyExportTertiary() {
            return engine.GetTrustedCertificate().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKeyTertiary() {
            // Reads HasPrivateKey() from the trusted slot object.
            return engine.GetTrustedCertificate().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfoTertiary() {
            return engine.GetTrustedCertificate().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXmlTertiary() {
            return engine.GetTrustedCertificate().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmNameTertiary() {
            return engine.GetTrustedCertificate().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpenTertiary(string b) {
            try {
                // SetStorePasswordIfOpen decides inside the certificate object whether the
                // password is used.
                engine.GetTrustedCertificate().SetStorePasswordIfOpen(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertVersionTertiary() {
            return engine.GetTrustedCertificate().GetVersion();
        }
        public string GetCertSerialNumberTertiary() {
            return engine.GetTrustedCertificate().GetSerialNumber();
        }
        public string GetCertSignatureTertiary() {
            return engine.GetTrustedCertificate().GetSignature();
        }
        public byte[] GetCertDataTertiary() {
            return engine.GetTrustedCertificate().GetCertData();
        }
        public void SetCertDataTertiary(byte[] b) {
            try {
                // Cloned input, with null passed through, stored as the trusted slot's certificate
                // data.
                engine.GetTrustedCertificate().SetCertData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertDataTertiary(byte[] b, int c, int d) {
            try {
                // The range form goes through CopyRange.
                engine.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertDataTertiary(string b) {
            try {
                // The string form goes through StringHelper.GetBytes.
                engine.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertStorePasswordTertiary() {
            return engine.GetTrustedCertificate().GetStorePassword();
        }
        public void SetCertStorePasswordTertiary(string b) {
            try {
                // The password is stored on the trusted slot object.
                engine.GetTrustedCertificate().SetStorePassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetKeyStoreTypeTertiary() {
            return engine.GetTrustedCertificate().GetStoreType();
        }
        public string GetKeyStoreTypeNameTertiary() {
            try {
                // Inside the try block, so a PgpException while reading is wrapped.
                int b = GetKeyStoreTypeTertiary();

                // Same name table: 0 to 22 and 99. For example, 21 gives "BCFKSFILE", and 25 falls
                // to the error branch.
                switch (b) {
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
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetKeyStoreTypeTertiary(int b) {
            try {
                // Any int is stored. Names exist only for 0 to 22 and 99.
                engine.GetTrustedCertificate().SetStoreType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetKeyStoreTypeByNameTertiary(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // For example, "xmlfile" becomes "XMLFILE" and sets 16. The pairs must stay equal
                // to those in GetKeyStoreTypeNameTertiary.
                switch (b.ToUpper()) {
                case "USER":
                    SetKeyStoreTypeTertiary(0);
                    break;

                case "MACHINE":
                    SetKeyStoreTypeTertiary(1);
                    break;

                case "PFXFILE":
                    SetKeyStoreTypeTertiary(2);
                    break;

                case "PFXBLOB":
                    SetKeyStoreTypeTertiary(3);
                    break;

                case "JKSFILE":
                    SetKeyStoreTypeTertiary(4);
                    break;

                case "JKSBLOB":
                    SetKeyStoreTypeTertiary(5);
                    break;

                case "PEMKEY_FILE":
                    SetKeyStoreTypeTertiary(6);
                    break;

                case "PEMKEY_BLOB":
                    SetKeyStoreTypeTertiary(7);
                    break;

                case "PUBLIC_KEY_FILE":
                    SetKeyStoreTypeTertiary(8);
                    break;

                case "PUBLIC_KEY_BLOB":
                    SetKeyStoreTypeTertiary(9);
                    break;

                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyStoreTypeTertiary(10);
                    break;

                case "P7BFILE":
                    SetKeyStoreTypeTertiary(11);
                    break;

                case "P7BBLOB":
                    SetKeyStoreTypeTertiary(12);
                    break;

                case "SSHPUBLIC_KEY_FILE":
                    SetKeyStoreTypeTertiary(13);
                    break;

                case "PPKFILE":
                    SetKeyStoreTypeTertiary(14);
                    break;

                case "PPKBLOB":
                    SetKeyStoreTypeTertiary(15);
                    break;

                case "XMLFILE":
                    SetKeyStoreTypeTertiary(16);
                    break;

                case "XMLBLOB":
                    SetKeyStoreTypeTertiary(17);
                    break;

                case "JWKFILE":
                    SetKeyStoreTypeTertiary(18);
                    break;

                case "JWKBLOB":
                    SetKeyStoreTypeTertiary(19);
                    break;

                case "SECURITY_KEY":
                    SetKeyStoreTypeTertiary(20);
                    break;

                case "BCFKSFILE":
                    SetKeyStoreTypeTertiary(21);
                    break;

                case "BCFKSBLOB":
                    SetKeyStoreTypeTertiary(22);
                    break;

                // "AUTO" maps to 99, as in the other slots.
                case "AUTO":
                    SetKeyStoreTypeTertiary(99);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetCertSubjectNameTextTertiary() {
            return engine.GetTrustedCertificate().GetSubjectNameText();
        }
        public void SetCertKeyAliasTertiary(string b) {
            try {
                // Alias forwarded to the trusted slot object unchanged.
                engine.GetTrustedCertificate().SetKeyAlias(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSubjectAltNamesTertiary() {
            return engine.GetTrustedCertificate().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHashTertiary() {
            return engine.GetTrustedCertificate().GetSubjectKeyHash();
        }
        public string GetCertSubjectTextTertiary() {
            return engine.GetTrustedCertificate().GetSubjectText();
        }
        public string GetCertIssuerHashTertiary() {
            return engine.GetTrustedCertificate().GetIssuerHash();
        }
        public string GetCertKeyUsageNameTertiary() {
            return engine.GetTrustedCertificate().GetKeyUsageName();
        }
        public void SetCertKeyUsageNameTertiary(string b) {
            try {
                // Usage name forwarded as it is.
                engine.GetTrustedCertificate().SetKeyUsageName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertKeyUsageFlagsTertiary() {
            return engine.GetTrustedCertificate().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlagsTertiary(int b) {
            try {
                // Int flags forwarded as they are.
                engine.GetTrustedCertificate().SetKeyUsageFlags(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSignatureAlgorithmTertiary() {
            return engine.GetTrustedCertificate().GetSignatureAlgorithm();
        }
        public void ClearCertificateQuaternary() {
            try {
                // Passes null to engine.kM. The getters in this block read from engine.hd().
                engine.kM((CertificateManager2)null);
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetEmptyCertificateQuaternary() {
            try {
                // Gives engine.kM a new CertificateManager2 built with no arguments.
                engine.kM(new CertificateManager2());
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void SetCertificateQuaternary(string b) {
            try {
                // The string goes to CertificateManager2 unchanged, and the new object is handed
                // to kM.
                engine.kM(new CertificateManager2(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateQuaternary(byte[] b) {
            try {
                // Cloned before being wrapped, so the caller's later edits do not reach the object
                // passed to kM.
                engine.kM(new CertificateManager2(b != null ? ((byte[])b.Clone()) : null));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertificateQuaternary(int b, string c, string d, string e) {
            try {
                // The int and strings pass in order to CertificateManager2, and the result goes to
                // kM.
                engine.kM(new CertificateManager2(b, c, d, e));
            } catch (PgpException f) {
                throw new CryptoException(f);
            }
        }
        public void SetCertificateQuaternary(int b, string c, string d, string e, string f) {
            try {
                engine.kM(new CertificateManager2(b, c, d, e, f));
            } catch (PgpException g) {
                throw new CryptoException(g);
            }
        }
        public void SetCertificateQuaternary(int b, string c, string d, byte[] e) {
            try {
                // Only the trailing array is cloned, when it is non-null.
                engine.kM(new CertificateManager2(b, c, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public void SetCertificateQuaternary(int b, byte[] c, string d, string e) {
            try {
                engine.kM(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e));
            } catch (PgpException k) {
                throw new CryptoException(k);
            }
        }
        public void SetCertificateQuaternary(int b, byte[] c, string d, string e, string f) {
            try {
                engine.kM(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e, f));
            } catch (PgpException n) {
                throw new CryptoException(n);
            }
        }
        public void SetCertificateQuaternary(int b, byte[] c, string d, byte[] e) {
            try {
                // Both arrays are cloned independently before CertificateManager2 is built.
                engine.kM(new CertificateManager2(b, c != null ? ((byte[])c.Clone()) : null, d, e != null ? ((byte[])e.Clone()) : null));
            } catch (PgpException p) {
                throw new CryptoException(p);
            }
        }
        public string GetCertNotAfterQuaternary() {
            // Each getter in this block calls engine.hd() again and reads from the object it
            // returns.
            return engine.hd().GetNotAfter();
        }
        public byte[] GetCertPublicBytesQuaternary() {
            // The array is returned as hd() gives it, with no copy.
            return engine.hd().GetPublicBytes();
        }
        public void SetCertKeyDataQuaternary(byte[] b) {
            try {
                // Changes key data on the object from hd() in place, using a cloned array.
                engine.hd().SetKeyData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertKeyDataQuaternary(byte[] b, int c, int d) {
            try {
                // The slice comes from CopyRange, and its non-PgpException errors pass through.
                engine.hd().SetKeyData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertKeyDataQuaternary(string b) {
            try {
                // StringHelper.GetBytes converts the text before SetKeyData.
                engine.hd().SetKeyData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertNotBeforeQuaternary() {
            return engine.hd().GetNotBefore();
        }
        public string GetCertExtKeyUsageQuaternary() {
            return engine.hd().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsageQuaternary(string b) {
            try {
                engine.hd().SetExtKeyUsage(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertMd5FingerprintQuaternary() {
            return engine.hd().GetMd5Fingerprint();
        }
        public string GetCertCommonNameQuaternary() {
            return engine.hd().GetCommonName();
        }
        public string GetCertPrivateKeyExportQuaternary() {
            return engine.hd().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKeyQuaternary() {
            // Reports HasPrivateKey() of the object from hd().
            return engine.hd().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfoQuaternary() {
            return engine.hd().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXmlQuaternary() {
            return engine.hd().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmNameQuaternary() {
            return engine.hd().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpenQuaternary(string b) {
            try {
                // The condition in SetStorePasswordIfOpen is evaluated by that object, not here.
                engine.hd().SetStorePasswordIfOpen(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertVersionQuaternary() {
            return engine.hd().GetVersion();
        }
        public string GetCertSerialNumberQuaternary() {
            return engine.hd().GetSerialNumber();
        }
        public string GetCertSignatureQuaternary() {
            return engine.hd().GetSignature();
        }
        public byte[] GetCertDataQuaternary() {
            return engine.hd().GetCertData();
        }
        public void SetCertDataQuaternary(byte[] b) {
            try {
                // Cloned input, with null passed through, set as certificate data on the object
                // from hd().
                engine.hd().SetCertData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertDataQuaternary(byte[] b, int c, int d) {
            try {
                // Range input goes through CopyRange.
                engine.hd().SetCertData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertDataQuaternary(string b) {
            try {
                // Text input goes through StringHelper.GetBytes.
                engine.hd().SetCertData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertStorePasswordQuaternary() {
            return engine.hd().GetStorePassword();
        }
        public void SetCertStorePasswordQuaternary(string b) {
            try {
                // Stores the password on the object from hd().
                engine.hd().SetStorePassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetKeyStoreTypeQuaternary() {
            return engine.hd().GetStoreType();
        }
        public string GetKeyStoreTypeNameQuaternary() {
            try {
                // Read inside the try block, so a PgpException from hd() or from GetStoreType is
                // wrapped.
                int b = GetKeyStoreTypeQuaternary();

                // Same table again: 0 to 22 and 99. For example, 11 gives "P7BFILE" and 100 ends
                // as CryptoException.
                switch (b) {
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
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetKeyStoreTypeQuaternary(int b) {
            try {
                // Forwards the int without a range check.
                engine.hd().SetStoreType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetKeyStoreTypeByNameQuaternary(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // For example, "securITY_key" becomes "SECURITY_KEY" and sets 20. This table must
                // mirror GetKeyStoreTypeNameQuaternary.
                switch (b.ToUpper()) {
                case "USER":
                    SetKeyStoreTypeQuaternary(0);
                    break;

                case "MACHINE":
                    SetKeyStoreTypeQuaternary(1);
                    break;

                case "PFXFILE":
                    SetKeyStoreTypeQuaternary(2);
                    break;

                case "PFXBLOB":
                    SetKeyStoreTypeQuaternary(3);
                    break;

                case "JKSFILE":
                    SetKeyStoreTypeQuaternary(4);
                    break;

                case "JKSBLOB":
                    SetKeyStoreTypeQuaternary(5);
                    break;

                case "PEMKEY_FILE":
                    SetKeyStoreTypeQuaternary(6);
                    break;

                case "PEMKEY_BLOB":
                    SetKeyStoreTypeQuaternary(7);
                    break;

                case "PUBLIC_KEY_FILE":
                    SetKeyStoreTypeQuaternary(8);
                    break;

                case "PUBLIC_KEY_BLOB":
                    SetKeyStoreTypeQuaternary(9);
                    break;

                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyStoreTypeQuaternary(10);
                    break;

                case "P7BFILE":
                    SetKeyStoreTypeQuaternary(11);
                    break;

                case "P7BBLOB":
                    SetKeyStoreTypeQuaternary(12);
                    break;

                case "SSHPUBLIC_KEY_FILE":
                    SetKeyStoreTypeQuaternary(13);
                    break;

                case "PPKFILE":
                    SetKeyStoreTypeQuaternary(14);
                    break;

                case "PPKBLOB":
                    SetKeyStoreTypeQuaternary(15);
                    break;

                case "XMLFILE":
                    SetKeyStoreTypeQuaternary(16);
                    break;

                case "XMLBLOB":
                    SetKeyStoreTypeQuaternary(17);
                    break;

                case "JWKFILE":
                    SetKeyStoreTypeQuaternary(18);
                    break;

                case "JWKBLOB":
                    SetKeyStoreTypeQuaternary(19);
                    break;

                case "SECURITY_KEY":
                    SetKeyStoreTypeQuaternary(20);
                    break;

                case "BCFKSFILE":
                    SetKeyStoreTypeQuaternary(21);
                    break;

                case "BCFKSBLOB":
                    SetKeyStoreTypeQuaternary(22);
                    break;

                // "AUTO" maps to 99 here too.
                case "AUTO":
                    SetKeyStoreTypeQuaternary(99);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetCertSubjectNameTextQuaternary() {
            return engine.hd().GetSubjectNameText();
        }
        public void SetCertKeyAliasQuaternary(string b) {
            try {
                // The alias goes to the object from hd() unchanged.
                engine.hd().SetKeyAlias(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSubjectAltNamesQuaternary() {
            return engine.hd().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHashQuaternary() {
            return engine.hd().GetSubjectKeyHash();
        }
        public string GetCertSubjectTextQuaternary() {
            return engine.hd().GetSubjectText();
        }
        public string GetCertIssuerHashQuaternary() {
            return engine.hd().GetIssuerHash();
        }
        public string GetCertKeyUsageNameQuaternary() {
            return engine.hd().GetKeyUsageName();
        }
        public void SetCertKeyUsageNameQuaternary(string b) {
            try {
                // The usage name goes through unchanged.
                engine.hd().SetKeyUsageName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertKeyUsageFlagsQuaternary() {
            return engine.hd().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlagsQuaternary(int b) {
            try {
                // The int flags go through unchanged.
                engine.hd().SetKeyUsageFlags(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSignatureAlgorithmQuaternary() {
            return engine.hd().GetSignatureAlgorithm();
        }
        /// <summary>
        /// Fifth slot, read through GetPeerCertificate(). The members here act on whatever object
        /// the engine returns for this slot.
        /// </summary>
        public string GetCertNotAfterQuinary() {
            // This slot is reached only through engine.GetRemoteCertificate(). The class has no
            // Clear or SetCertificate members for it, so only properties of the object already
            // returned can be changed.
            return engine.GetRemoteCertificate().GetNotAfter();
        }
        public byte[] GetCertPublicBytesQuinary() {
            // Returned without a copy, as in the other slots.
            return engine.GetRemoteCertificate().GetPublicBytes();
        }
        public void SetCertKeyDataQuinary(byte[] b) {
            try {
                // Changes key data on the remote certificate object in place, using a cloned array
                // with null passed through.
                engine.GetRemoteCertificate().SetKeyData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertKeyDataQuinary(byte[] b, int c, int d) {
            try {
                // The slice is built by CopyRange. Errors from it other than PgpException are not
                // converted.
                engine.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertKeyDataQuinary(string b) {
            try {
                // The text is converted with StringHelper.GetBytes first.
                engine.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertNotBeforeQuinary() {
            return engine.GetRemoteCertificate().GetNotBefore();
        }
        public string GetCertExtKeyUsageQuinary() {
            return engine.GetRemoteCertificate().GetExtKeyUsage();
        }
        public void SetCertExtKeyUsageQuinary(string b) {
            try {
                engine.GetRemoteCertificate().SetExtKeyUsage(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertMd5FingerprintQuinary() {
            return engine.GetRemoteCertificate().GetMd5Fingerprint();
        }
        public string GetCertCommonNameQuinary() {
            return engine.GetRemoteCertificate().GetCommonName();
        }
        public string GetCertPrivateKeyExportQuinary() {
            return engine.GetRemoteCertificate().GetPrivateKeyExport();
        }
        public bool CertHasPrivateKeyQuinary() {
            // Reads HasPrivateKey() from whatever GetRemoteCertificate() returns at this moment.
            return engine.GetRemoteCertificate().HasPrivateKey();
        }
        public string GetCertPrivateKeyInfoQuinary() {
            return engine.GetRemoteCertificate().GetPrivateKeyInfo();
        }
        public string GetCertPrivateKeyExportXmlQuinary() {
            return engine.GetRemoteCertificate().GetPrivateKeyExportXml();
        }
        public string GetCertKeyAlgorithmNameQuinary() {
            return engine.GetRemoteCertificate().GetKeyAlgorithmName();
        }
        public void SetCertStorePasswordIfOpenQuinary(string b) {
            try {
                // Forwarded to SetStorePasswordIfOpen, which checks its own condition.
                engine.GetRemoteCertificate().SetStorePasswordIfOpen(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertVersionQuinary() {
            return engine.GetRemoteCertificate().GetVersion();
        }
        public string GetCertSerialNumberQuinary() {
            return engine.GetRemoteCertificate().GetSerialNumber();
        }
        public string GetCertSignatureQuinary() {
            return engine.GetRemoteCertificate().GetSignature();
        }
        public byte[] GetCertDataQuinary() {
            return engine.GetRemoteCertificate().GetCertData();
        }
        public void SetCertDataQuinary(byte[] b) {
            try {
                // Cloned input, with null passed through.
                engine.GetRemoteCertificate().SetCertData(b != null ? ((byte[])b.Clone()) : null);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetCertDataQuinary(byte[] b, int c, int d) {
            try {
                // Range input goes through CopyRange.
                engine.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(b, c, d));
            } catch (PgpException e) {
                throw new CryptoException(e);
            }
        }
        public void SetCertDataQuinary(string b) {
            try {
                // Text input goes through StringHelper.GetBytes.
                engine.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(b));
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertStorePasswordQuinary() {
            return engine.GetRemoteCertificate().GetStorePassword();
        }
        public void SetCertStorePasswordQuinary(string b) {
            try {
                // Stores the password on the remote certificate object.
                engine.GetRemoteCertificate().SetStorePassword(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetKeyStoreTypeQuinary() {
            return engine.GetRemoteCertificate().GetStoreType();
        }
        public string GetKeyStoreTypeNameQuinary() {
            try {
                // Read inside the try block, so a PgpException while reading is converted.
                int b = GetKeyStoreTypeQuinary();

                // Same name table as the other four slots. For example, 0 gives "USER", 22 gives
                // "BCFKSBLOB", and 98 ends as CryptoException.
                switch (b) {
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
                    throw new PgpException("The Enum value '" + b.ToString() + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void SetKeyStoreTypeQuinary(int b) {
            try {
                // Any int is forwarded to SetStoreType on the remote certificate object.
                engine.GetRemoteCertificate().SetStoreType(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public void SetKeyStoreTypeByNameQuinary(string b) {
            try {
                if (b == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // For example, "ppkblob" becomes "PPKBLOB" and sets 15. The pairs must match
                // GetKeyStoreTypeNameQuinary.
                switch (b.ToUpper()) {
                case "USER":
                    SetKeyStoreTypeQuinary(0);
                    break;

                case "MACHINE":
                    SetKeyStoreTypeQuinary(1);
                    break;

                case "PFXFILE":
                    SetKeyStoreTypeQuinary(2);
                    break;

                case "PFXBLOB":
                    SetKeyStoreTypeQuinary(3);
                    break;

                case "JKSFILE":
                    SetKeyStoreTypeQuinary(4);
                    break;

                case "JKSBLOB":
                    SetKeyStoreTypeQuinary(5);
                    break;

                case "PEMKEY_FILE":
                    SetKeyStoreTypeQuinary(6);
                    break;

                case "PEMKEY_BLOB":
                    SetKeyStoreTypeQuinary(7);
                    break;

                case "PUBLIC_KEY_FILE":
                    SetKeyStoreTypeQuinary(8);
                    break;

                case "PUBLIC_KEY_BLOB":
                    SetKeyStoreTypeQuinary(9);
                    break;

                case "SSHPUBLIC_KEY_BLOB":
                    SetKeyStoreTypeQuinary(10);
                    break;

                case "P7BFILE":
                    SetKeyStoreTypeQuinary(11);
                    break;

                case "P7BBLOB":
                    SetKeyStoreTypeQuinary(12);
                    break;

                case "SSHPUBLIC_KEY_FILE":
                    SetKeyStoreTypeQuinary(13);
                    break;

                case "PPKFILE":
                    SetKeyStoreTypeQuinary(14);
                    break;

                case "PPKBLOB":
                    SetKeyStoreTypeQuinary(15);
                    break;

                case "XMLFILE":
                    SetKeyStoreTypeQuinary(16);
                    break;

                case "XMLBLOB":
                    SetKeyStoreTypeQuinary(17);
                    break;

                case "JWKFILE":
                    SetKeyStoreTypeQuinary(18);
                    break;

                case "JWKBLOB":
                    SetKeyStoreTypeQuinary(19);
                    break;

                case "SECURITY_KEY":
                    SetKeyStoreTypeQuinary(20);
                    break;

                case "BCFKSFILE":
                    SetKeyStoreTypeQuinary(21);
                    break;

                case "BCFKSBLOB":
                    SetKeyStoreTypeQuinary(22);
                    break;

                // "AUTO" maps to 99.
                case "AUTO":
                    SetKeyStoreTypeQuinary(99);
                    break;

                default:
                    throw new PgpException("The Enum string value '" + b + "' is invalid.");
                }
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public string GetCertSubjectNameTextQuinary() {
            return engine.GetRemoteCertificate().GetSubjectNameText();
        }
        public void SetCertKeyAliasQuinary(string b) {
            try {
                // Alias forwarded unchanged.
                engine.GetRemoteCertificate().SetKeyAlias(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSubjectAltNamesQuinary() {
            return engine.GetRemoteCertificate().GetSubjectAltNames();
        }
        public string GetCertSubjectKeyHashQuinary() {
            return engine.GetRemoteCertificate().GetSubjectKeyHash();
        }
        public string GetCertSubjectTextQuinary() {
            return engine.GetRemoteCertificate().GetSubjectText();
        }
        public string GetCertIssuerHashQuinary() {
            return engine.GetRemoteCertificate().GetIssuerHash();
        }
        public string GetCertKeyUsageNameQuinary() {
            return engine.GetRemoteCertificate().GetKeyUsageName();
        }
        public void SetCertKeyUsageNameQuinary(string b) {
            try {
                // Usage name forwarded unchanged.
                engine.GetRemoteCertificate().SetKeyUsageName(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public int GetCertKeyUsageFlagsQuinary() {
            return engine.GetRemoteCertificate().GetKeyUsageFlags();
        }
        public void SetCertKeyUsageFlagsQuinary(int b) {
            try {
                // Int flags forwarded unchanged.
                engine.GetRemoteCertificate().SetKeyUsageFlags(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetCertSignatureAlgorithmQuinary() {
            return engine.GetRemoteCertificate().GetSignatureAlgorithm();
        }
        public string GetDocumentText() {
            // Returns the engine's document text as it is.
            return engine.GetDocumentText();
        }
        public void SetDocumentText(string b) {
            try {
                // The text is forwarded to the engine unchanged. A PgpException from it is
                // wrapped.
                engine.SetDocumentText(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        /// <summary>
        /// Count of the engine's GetAttributes() list. The indexed getters cast each element to
        /// XmlAttribute, and a bad index or cast is not converted to CryptoException.
        /// </summary>
        public int GetAttributeCount() {
            return engine.GetAttributes().Count;
        }
        /// <summary>
        /// The name returned is the XmlAttribute's GetLocalName(). A bad index or a
        /// non-XmlAttribute element throws unwrapped.
        /// </summary>
        public string GetAttributeName(int b) {
            { return ((XmlAttribute)engine.GetAttributes()[b]).GetLocalName(); }
        }
        /// <summary>
        /// Reads GetNamespaceUri() of the attribute at index b.
        /// </summary>
        public string GetAttributeNamespace(int b) {
            { return ((XmlAttribute)engine.GetAttributes()[b]).GetNamespaceUri(); }
        }
        /// <summary>
        /// Reads GetPrefix() of the attribute at index b.
        /// </summary>
        public string GetAttributePrefix(int b) {
            { return ((XmlAttribute)engine.GetAttributes()[b]).GetPrefix(); }
        }
        /// <summary>
        /// Reads GetValue() of the attribute at index b.
        /// </summary>
        public string GetAttributeValue(int b) {
            { return ((XmlAttribute)engine.GetAttributes()[b]).GetValue(); }
        }
        /// <summary>
        /// Count of the engine's GetNodes() list, whose elements are read as XmlNode. The same
        /// indexing rules apply as for attributes.
        /// </summary>
        public int GetNodeCount() {
            return engine.GetNodes().Count;
        }
        /// <summary>
        /// Reads GetLocalName() of the XmlNode at index b. Index and cast errors are not wrapped.
        /// </summary>
        public string GetNodeLocalName(int b) {
            { return ((XmlNode)engine.GetNodes()[b]).GetLocalName(); }
        }
        /// <summary>
        /// For nodes the namespace comes from GetNamespaceName(), not from the GetNamespaceUri()
        /// used for attributes.
        /// </summary>
        public string GetNodeNamespace(int b) {
            { return ((XmlNode)engine.GetNodes()[b]).GetNamespaceName(); }
        }
        public string GetNodePrefix(int b) {
            { return ((XmlNode)engine.GetNodes()[b]).GetPrefix(); }
        }
        /// <summary>
        /// Returns the node's GetAnnotation() string.
        /// </summary>
        public string GetNodeAnnotation(int b) {
            { return ((XmlNode)engine.GetNodes()[b]).GetAnnotation(); }
        }
        public string GetResponseXml() {
            // Returns the engine's response XML unchanged.
            return engine.GetResponseXml();
        }
        public string GetResponseId() {
            return engine.GetResponseId();
        }
        public string GetResponseStatus() {
            return engine.GetResponseStatus();
        }
        public string GetResponseIssuer() {
            return engine.GetResponseIssuer();
        }
        public void Initialize(string b) {
            // Makes the same SetUser call the constructor made with an empty string. Here a
            // PgpException is rethrown as CryptoException instead of being ignored.
            try {
                engine.SetUser(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        public string GetTokenText() {
            // Returns engine.GetToken() under this name.
            return engine.GetToken();
        }
        public string GetTokenId() {
            return engine.GetTokenId();
        }
        public string GetTokenExpiry() {
            return engine.GetTokenExpiry();
        }
        public string ReadSetting(string b) {
            try {
                // The engine is cast to SecurityProvider to reach ApplyConfig, and the string that
                // call returns is passed back. Only PgpException is converted.
                return ((SecurityProvider)engine).ApplyConfig(b);
            } catch (PgpException d) {
                throw new CryptoException(d);
            }
        }
        public void ResetConfiguration() {
            try {
                // Calls ClearTokenData on the engine. Failures come back as CryptoException.
                engine.ClearTokenData();
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void CommitConfiguration() {
            try {
                // Calls RequestToken on the engine. A PgpException from it is wrapped.
                engine.RequestToken();
            } catch (PgpException b) {
                throw new CryptoException(b);
            }
        }
        public void ProcessText(string b) {
            try {
                // The text is handed to ParseTokenResponse unchanged.
                engine.ParseTokenResponse(b);
            } catch (PgpException c) {
                throw new CryptoException(c);
            }
        }
        /// <summary>
        /// The relay methods are virtual, so a subclass can intercept events. In this base form,
        /// each method forwards to the listener when one is set and otherwise drops the event.
        /// Exceptions thrown by the listener are not caught here.
        /// </summary>
        public virtual void OnTokenReceived(string b) {
            if (listener != null) {
                listener.OnTokenReceived(b);
            }
        }
        /// <summary>
        /// Forwards the string unchanged when a listener is set.
        /// </summary>
        public virtual void OnTokenValidated(string b) {
            if (listener != null) {
                listener.OnTokenValidated(b);
            }
        }
        /// <summary>
        /// All four values go to the listener unchanged and in the same order.
        /// </summary>
        public virtual void OnCredentialsChanged(string b, string c, string d, bool e) {
            if (listener != null) {
                listener.OnCredentialsChanged(b, c, d, e);
            }
        }
        /// <summary>
        /// The int code and the message are forwarded as given. No CryptoException wrapping applies
        /// to callbacks.
        /// </summary>
        public virtual void OnErrorRaised(int b, string c) {
            if (listener != null) {
                listener.OnErrorRaised(b, c);
            }
        }
        public virtual void OnMessageSent(string b) {
            if (listener != null) {
                listener.OnMessageSent(b);
            }
        }
        /// <summary>
        /// Both arrays are handed over by reference, not cloned. If the listener changes an element
        /// of f, the caller that raised the event sees that change after the call returns.
        /// </summary>
        public virtual void ForwardBlob(byte[] b, string c, string d, string e, bool[] f) {
            if (listener != null) {
                listener.ForwardBlob(b, c, d, e, f);
            }
        }
        /// <summary>
        /// Forwards the message string unchanged.
        /// </summary>
        public virtual void ForwardMessage(string b) {
            if (listener != null) {
                listener.ForwardMessage(b);
            }
        }
        /// <summary>
        /// Same four-argument shape as OnCredentialsChanged, forwarded in order when a listener is
        /// set.
        /// </summary>
        public virtual void OnSessionUpdated(string b, string c, string d, bool e) {
            if (listener != null) {
                listener.OnSessionUpdated(b, c, d, e);
            }
        }
    }
}
