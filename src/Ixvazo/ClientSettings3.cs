/*
 * Wraps one RemoteSessionBase and exposes its settings and operations as flat methods: get/set
 * pairs, integer codes with string-name twins, index access to the session's lists, and
 * single-call operations. The constructor creates the session, passing this instance in, and
 * applies a fixed set of defaults. Every member except SetCallbacks, Dispose and the forwarding
 * methods dereferences that session, so none of them can be used after Dispose has set it to null.
 * Most setters and operations catch PgpException and rethrow it wrapped in CryptoException, while
 * plain getters and the list add, remove and clear calls let exceptions through unchanged. The
 * virtual methods at the end relay their arguments to the ISchemaSender in callbacks and do
 * nothing while it is null.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// The class implements three writer interfaces and IDisposable. Its one resource is the
    /// session, which Dispose releases and then drops.
    /// </summary>
    internal class ClientSettings3 : IBlockWriterExt, IDataWriter, IBaseWriter2, System.IDisposable
    {
        /// <summary>
        /// Edition codes as GetEditionCode returns them. GetEdition turns 0, 1 and 2 into BASIC,
        /// PRO and BUSINESS and rejects any other code.
        /// </summary>
        public const int EditionBasic = 0;
        public const int EditionPro = 1;
        public const int EditionBusiness = 2;

        /// <summary>
        /// Algorithm codes for SetAlgorithm, in the same order GetAlgorithmName decodes them. The
        /// values run from 0 to 12 with no gaps, so any other integer makes GetAlgorithmName throw.
        /// The constructor selects code 0.
        /// </summary>
        public const int AlgorithmAes = 0;
        public const int AlgorithmBlowfish = 1;
        public const int AlgorithmCast = 2;
        public const int AlgorithmDes = 3;
        public const int AlgorithmIdea = 4;
        public const int AlgorithmRc2 = 5;
        public const int AlgorithmRc4 = 6;
        public const int AlgorithmTea = 7;
        public const int AlgorithmTripleDes = 8;
        public const int AlgorithmTwofish = 9;
        public const int AlgorithmRijndael = 10;
        public const int AlgorithmChaCha = 11;
        public const int AlgorithmXSalsa20 = 12;

        /// <summary>
        /// Proxy type codes for SetProxyType. Only 0 and 1 have constants here, but
        /// GetProxyTypeName and SetProxyTypeName also handle 2, 3 and 10; codes 4 to 9 are
        /// rejected.
        /// </summary>
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;

        /// <summary>
        /// The wrapped session. It is created once in the constructor and set to null by Dispose,
        /// after which any member that touches it throws NullReferenceException.
        /// </summary>
        private RemoteSessionBase session;
        /// <summary>
        /// Receiver for the forwarding methods at the end of the class. It may be null, in which
        /// case they do nothing, and SetCallbacks can replace it at any time.
        /// </summary>
        private ISchemaSender callbacks;

        /// <summary>
        /// Builds an instance with no callbacks. The cast on the null argument makes the target
        /// overload explicit.
        /// </summary>
        public ClientSettings3()
            : this((ISchemaSender)null)
        {

        }

        /// <summary>
        /// Chains to the full constructor with a null owner, so the session is given this instance
        /// in the owner position as well.
        /// </summary>
        public ClientSettings3(ISchemaSender sender)
            : this(sender, null)
        {

        }

        /// <summary>
        /// Stores the callbacks first, then creates the session and applies the defaults in a fixed
        /// order.
        /// </summary>
        public ClientSettings3(ISchemaSender sender, object owner)
        {

            // This assignment comes before anything that can throw, so the receiver is in place
            // even if the session setup fails part way.
            callbacks = sender;

            try
            {
                // The first argument is always this instance. The second is the caller's owner, or
                // this instance again when owner is null, so the session never receives a null
                // owner from here.
                session = new RemoteSessionBase(this, owner == null ? this : owner);

                // The defaults are applied in this order: an empty authorization header, algorithm
                // code 0, an empty configuration string, overwrite off and a 60-second timeout. If
                // one step throws PgpException, the remaining steps are skipped and the
                // constructor still returns normally, so only the earlier defaults are in effect.
                session.SetAuthorizationHeader("");
                // Code 0 is AlgorithmAes, which GetAlgorithmName would report as AES.
                session.SetEncryptionAlgorithm(0);
                ((TransferBase)session).ApplyConfig("");
                ((TransferBase)session).SetOverwrite(false);
                // GetBufferSize and SetBufferSize reach this same timeout through
                // GetTimeoutSeconds and SetTimeoutSeconds.
                session.SetTimeoutSeconds(60);
            }

            catch (PgpException e)
            {

            }
        }

        /// <summary>
        /// Disposes the session and clears the reference. A second call finds the field null and
        /// does nothing.
        /// </summary>
        public void Dispose()
        {

            // This null check is what lets Dispose be called more than once without error.
            if (session != null)
            {
                session.Dispose();
                // Clearing the field means every later session-backed call fails with
                // NullReferenceException rather than using a disposed session.
                session = null;
            }
        }

        /// <summary>
        /// Swaps the callback receiver. Passing null silences every forwarding method from then on.
        /// No session call is made, so this works even after Dispose.
        /// </summary>
        public void SetCallbacks(ISchemaSender sender)
        {

            callbacks = sender;
        }

        /// <summary>
        /// This getter and the account getters after it each call session.GetAccountInfo() on every
        /// call and read one member of the result. Nothing is cached here, so every call sees the
        /// account info as it is at that moment.
        /// </summary>
        public string GetLabel()
        {

            return session.GetAccountInfo().GetLabel();
        }

        public string GetTitle()
        {

            return session.GetAccountInfo().GetTitle();
        }

        public string GetDescription()
        {

            return session.GetAccountInfo().GetDescription();
        }

        public string GetAddress()
        {

            return session.GetAccountInfo().GetAddress();
        }

        public string GetUserName()
        {

            return session.GetAccountInfo().GetUserName();
        }

        public string GetPassword()
        {

            return session.GetAccountInfo().GetPassword();
        }

        public string GetHomeDirectory()
        {

            return session.GetAccountInfo().GetHomeDirectory();
        }

        public string GetServerRoot()
        {

            return session.GetAccountInfo().GetServerRoot();
        }

        /// <summary>
        /// Returns the account info's fingerprint string as it is, with no try block, so session
        /// errors reach the caller unwrapped.
        /// </summary>
        public string GetFingerprint()
        {

            return session.GetAccountInfo().GetFingerprint();
        }

        /// <summary>
        /// Like GetTimeoutMs and GetMaxLength, this is returned as a long, so sizes beyond the int
        /// range are not cut short here.
        /// </summary>
        public long GetFileSize()
        {

            return session.GetAccountInfo().GetFileSize();
        }

        public long GetTimeoutMs()
        {

            return session.GetAccountInfo().GetTimeoutMs();
        }

        public long GetMaxLength()
        {

            return session.GetAccountInfo().GetMaxLength();
        }

        /// <summary>
        /// The raw edition code. A value outside 0 to 2 is returned here without complaint but
        /// makes GetEdition throw.
        /// </summary>
        public int GetEditionCode()
        {

            return session.GetAccountInfo().GetEditionCode();
        }

        /// <summary>
        /// Translates GetEditionCode through the switch below. For example, code 1 gives "PRO",
        /// while code 3 raises PgpException inside the try, which the catch rethrows as
        /// CryptoException, so callers only ever see CryptoException.
        /// </summary>
        public string GetEdition()
        {

            try
            {

                int code;

                code = this.GetEditionCode();


                switch (code)
                {

                    case 0:

                        return "BASIC";



                    case 1:

                        return "PRO";



                    case 2:

                        return "BUSINESS";



                    default:

                        // Thrown inside the try so that the catch below converts it, like any
                        // other PgpException, into CryptoException.
                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                // Every PgpException from this method, including the default case above, leaves as
                // CryptoException.
                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Another account-info value, returned as a long with no wrapping.
        /// </summary>
        public long GetRetryCount()
        {

            return session.GetAccountInfo().GetRetryCount();
        }

        /// <summary>
        /// Returns session.GetAuthorization() with no try block. SetLabel writes through the
        /// session's SetAuthorizationHeader.
        /// </summary>
        public string GetStatusText()
        {

            return session.GetAuthorization();
        }

        /// <summary>
        /// Writes through SetAuthorizationHeader, while GetLabel reads from GetAccountInfo(), so
        /// the two methods reach different session members.
        /// </summary>
        public void SetLabel(string value)
        {

            try
            {

                session.SetAuthorizationHeader(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Pairs with SetSessionRoot, since both go through the session's session-root accessors.
        /// </summary>
        public string GetSessionName()
        {

            return session.GetSessionRoot();
        }

        /// <summary>
        /// Passes the value straight to the session. A PgpException from the session becomes
        /// CryptoException.
        /// </summary>
        public void SetSessionRoot(string value)
        {

            try
            {

                session.SetSessionRoot(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The cast makes the call go through SecureTcpClient's StartTimeoutClock, and its int
        /// result is returned. There is no try, so anything it throws reaches the caller unwrapped.
        /// </summary>
        public int GetStateCode()
        {

            return ((SecureTcpClient)session).StartTimeoutClock();
        }

        /// <summary>
        /// The raw content-kind code. GetContentKindName can name only 0, 1 and 2.
        /// </summary>
        public int GetContentKind()
        {

            return session.GetContentKind();
        }

        /// <summary>
        /// Maps 0, 1 and 2 to FILE_CONTENT, FILE_THUMBNAIL and FILE_PREVIEW. Any other code raises
        /// PgpException, which the catch rethrows as CryptoException.
        /// </summary>
        public string GetContentKindName()
        {

            try
            {

                int code;

                code = this.GetContentKind();


                switch (code)
                {

                    case 0:

                        return "FILE_CONTENT";



                    case 1:

                        return "FILE_THUMBNAIL";



                    case 2:

                        return "FILE_PREVIEW";



                    default:

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Passes the integer to the session without a range check here. Only SetContentKindName
        /// limits input to the three known names.
        /// </summary>
        public void SetContentKind(int value)
        {

            try
            {

                session.SetContentKind(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Accepts the names in any letter case. For example, "file_preview" upper-cases to
        /// FILE_PREVIEW and calls SetContentKind(2). Null and unknown names both end as
        /// CryptoException.
        /// </summary>
        public void SetContentKindName(string value)
        {

            try
            {

                // Checked before ToUpper, which would otherwise throw NullReferenceException, an
                // exception the catch does not convert.
                if (value == null)
                {

                    throw new PgpException("The Enum string value can't be null.");
                }

                // Upper-casing before the switch makes the match case-insensitive for these names.
                switch (value.ToUpper())
                {



                    case "FILE_CONTENT":

                        this.SetContentKind(0);

                        break;



                    case "FILE_THUMBNAIL":

                        this.SetContentKind(1);

                        break;



                    case "FILE_PREVIEW":

                        this.SetContentKind(2);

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
        /// Reads the code through the TransferBase view of the session, while SetAlgorithm writes
        /// through session.SetEncryptionAlgorithm directly.
        /// </summary>
        public int GetAlgorithm()
        {

            return ((TransferBase)session).GetEncryptionAlgorithm();
        }

        /// <summary>
        /// Decodes codes 0 to 12 in the same order as the Algorithm constants. For example, 8 gives
        /// TRIPLE_DES and 12 gives XSALSA_20. Other codes end as CryptoException.
        /// </summary>
        public string GetAlgorithmName()
        {

            try
            {

                int code;

                code = this.GetAlgorithm();


                switch (code)
                {

                    case 0:

                        return "AES";



                    case 1:

                        return "BLOWFISH";



                    case 2:

                        return "CAST";



                    case 3:

                        return "DES";



                    case 4:

                        return "IDEA";



                    case 5:

                        return "RC2";



                    case 6:

                        return "RC4";



                    case 7:

                        return "TEA";



                    case 8:

                        return "TRIPLE_DES";



                    case 9:

                        return "TWOFISH";



                    case 10:

                        return "RIJNDAEL";



                    case 11:

                        return "CHA_CHA";



                    case 12:

                        return "XSALSA_20";



                    default:

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Passes the code through unchecked. The Algorithm constants list the values
        /// GetAlgorithmName can decode afterwards.
        /// </summary>
        public void SetAlgorithm(int value)
        {

            try
            {

                session.SetEncryptionAlgorithm(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Names must match GetAlgorithmName's spellings, underscores included. "triple_des"
        /// upper-cases to TRIPLE_DES and selects 8, while "TripleDes" becomes TRIPLEDES, matches
        /// nothing and throws.
        /// </summary>
        public void SetAlgorithmName(string value)
        {

            try
            {

                if (value == null)
                {

                    throw new PgpException("The Enum string value can't be null.");
                }

                // The switch sees the upper-cased copy, but the error message in the default case
                // quotes the caller's original string.
                switch (value.ToUpper())
                {



                    case "AES":

                        this.SetAlgorithm(0);

                        break;



                    case "BLOWFISH":

                        this.SetAlgorithm(1);

                        break;



                    case "CAST":

                        this.SetAlgorithm(2);

                        break;



                    case "DES":

                        this.SetAlgorithm(3);

                        break;



                    case "IDEA":

                        this.SetAlgorithm(4);

                        break;



                    case "RC2":

                        this.SetAlgorithm(5);

                        break;



                    case "RC4":

                        this.SetAlgorithm(6);

                        break;



                    case "TEA":

                        this.SetAlgorithm(7);

                        break;



                    case "TRIPLE_DES":

                        this.SetAlgorithm(8);

                        break;



                    case "TWOFISH":

                        this.SetAlgorithm(9);

                        break;



                    case "RIJNDAEL":

                        this.SetAlgorithm(10);

                        break;



                    case "CHA_CHA":

                        this.SetAlgorithm(11);

                        break;



                    case "XSALSA_20":

                        this.SetAlgorithm(12);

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
        /// Returns the encoding name that SetTextData also reads when it turns text into bytes.
        /// </summary>
        public string GetIdentifier()
        {

            return session.GetEncodingName();
        }

        /// <summary>
        /// Sets the encoding through the TransferBase view. SetTextData reads
        /// session.GetEncodingName() when it runs, so text stored before an encoding change keeps
        /// the bytes it was converted to then.
        /// </summary>
        public void SetIdentifier(string value)
        {

            try
            {

                ((TransferBase)session).SetEncoding(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Clears the proxy settings. The null is cast to FirewallSettings so the call binds to
        /// that overload of SetProxySettings; ResetAuthentication calls the same method name with a
        /// ProxySettings-typed null.
        /// </summary>
        public void ResetProxy()
        {

            try
            {

                session.SetProxySettings((FirewallSettings)null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Installs a new FirewallSettings built by its parameterless constructor, replacing
        /// whatever object was there before.
        /// </summary>
        public void ApplyDefaultProxy()
        {

            try
            {

                session.SetProxySettings(new FirewallSettings());
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// This and the other proxy accessors each call session.GetProxySettings() and use the
        /// result without a null check. They read or write single members of the current object
        /// rather than replacing it.
        /// </summary>
        public bool IsProxyEnabled()
        {

            return session.GetProxySettings().IsAutoDetect();
        }

        /// <summary>
        /// Writes the auto-detect flag on the existing proxy settings object. A PgpException from
        /// it becomes CryptoException.
        /// </summary>
        public void SetProxyEnabled(bool value)
        {

            try
            {

                session.GetProxySettings().SetAutoDetect(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The raw firewall type code, which GetProxyTypeName decodes.
        /// </summary>
        public int GetProxyType()
        {

            return session.GetProxySettings().GetFirewallType();
        }

        /// <summary>
        /// The codes are not contiguous: 0, 1, 2 and 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, and
        /// 10 maps to SOCKS4A. Codes 4 to 9 and any other value end as CryptoException.
        /// </summary>
        public string GetProxyTypeName()
        {

            try
            {

                int code;

                code = this.GetProxyType();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the firewall type on the existing settings object without checking the code.
        /// </summary>
        public void SetProxyType(int value)
        {

            try
            {

                session.GetProxySettings().SetFirewallType(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// "socks4a" upper-cases to SOCKS4A and sets 10, the one code outside 0 to 3. TUNNEL here
        /// sets proxy code 1, not the connection-mode code 3 that SetConnectionModeName uses for
        /// the same word.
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

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Host string of the current proxy settings object.
        /// </summary>
        public string GetProxyHost()
        {

            return session.GetProxySettings().GetHost();
        }

        public void SetProxyHost(string value)
        {

            try
            {

                session.GetProxySettings().SetHost(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the settings' GetPassword member, and SetProxyUser writes through SetPassword, so
        /// this pair uses the password accessors.
        /// </summary>
        public string GetProxyUser()
        {

            return session.GetProxySettings().GetPassword();
        }

        /// <summary>
        /// Writes through the settings' SetPassword member.
        /// </summary>
        public void SetProxyUser(string value)
        {

            try
            {

                session.GetProxySettings().SetPassword(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Port of the current proxy settings as an int, written by SetProxyPort.
        /// </summary>
        public int GetProxyPort()
        {

            return session.GetProxySettings().GetPort();
        }

        public void SetProxyPort(int value)
        {

            try
            {

                session.GetProxySettings().SetPort(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the settings' GetUser member, the same member SetProxyPassword writes through
        /// SetUser.
        /// </summary>
        public string GetProxyPassword()
        {

            return session.GetProxySettings().GetUser();
        }

        public void SetProxyPassword(string value)
        {

            try
            {

                session.GetProxySettings().SetUser(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Casts to HttpRequestClient and returns the result of its IsIdle call.
        /// </summary>
        public bool IsCompressed()
        {

            return ((HttpRequestClient)session).IsIdle();
        }

        /// <summary>
        /// Returns the string from TransferBase.IsWindowsPlatform(). The matching setter goes
        /// through ApplyConfig instead.
        /// </summary>
        public string GetCertificatePath()
        {

            return ((TransferBase)session).IsWindowsPlatform();
        }

        /// <summary>
        /// Passes the value to TransferBase.ApplyConfig, the same call the constructor makes with
        /// an empty string. ResolvePath also calls an ApplyConfig, but through the SecurityProvider
        /// view, and that one returns a string.
        /// </summary>
        public void SetCertificatePath(string value)
        {

            try
            {

                ((TransferBase)session).ApplyConfig(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Backed by the session's local-host value, which SetRemoteDirectory writes.
        /// </summary>
        public string GetRemoteDirectory()
        {

            return session.GetLocalHost();
        }

        public void SetRemoteDirectory(string value)
        {

            try
            {

                session.SetLocalHost(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Backed by the session's team-member id, which SetLocalDirectory writes through the
        /// matching setter.
        /// </summary>
        public string GetLocalDirectory()
        {

            return session.GetTeamMemberId();
        }

        public void SetLocalDirectory(string value)
        {

            try
            {

                session.SetTeamMemberId(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Backed by the session's other-headers string, which SetTempDirectory replaces as a
        /// whole.
        /// </summary>
        public string GetTempDirectory()
        {

            return session.GetOtherHeaders();
        }

        public void SetTempDirectory(string value)
        {

            try
            {

                session.SetOtherHeaders(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the overwrite flag of the TransferBase view, which the constructor sets to false.
        /// </summary>
        public bool IsVerbose()
        {

            return ((TransferBase)session).GetOverwrite();
        }

        /// <summary>
        /// Writes the overwrite flag through the TransferBase view. Both true and false are passed
        /// through unchanged.
        /// </summary>
        public void SetVerbose(bool value)
        {

            try
            {

                ((TransferBase)session).SetOverwrite(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Count of session.GetRequestHeaders(), read afresh on each call. Valid indexes for the
        /// header accessors run from 0 to this count minus one.
        /// </summary>
        public int GetHeaderCount()
        {

            return session.GetRequestHeaders().Count;
        }

        /// <summary>
        /// Casts the element at index to TextAccumulator and returns its prefix. There is no try,
        /// so a bad index or an element of another type raises whatever the list or the cast
        /// throws, unwrapped.
        /// </summary>
        public string GetHeaderName(int index)
        {

            return ((TextAccumulator)session.GetRequestHeaders()[index]).GetPrefix();
        }

        /// <summary>
        /// Edits the existing entry in place, so the number of headers does not change. Only a
        /// PgpException from SetPrefix is wrapped, not a failure of the index lookup or the cast.
        /// </summary>
        public void SetHeaderName(int index, string value)
        {

            try
            {

                ((TextAccumulator)session.GetRequestHeaders()[index]).SetPrefix(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Looks the element up the same way as GetHeaderName, then returns its content part.
        /// </summary>
        public string GetHeaderValue(int index)
        {

            return ((TextAccumulator)session.GetRequestHeaders()[index]).GetContent();
        }

        /// <summary>
        /// Replaces the content part of an existing header entry in place. As with the name setter,
        /// only PgpException is wrapped.
        /// </summary>
        public void SetHeaderValue(int index, string value)
        {

            try
            {

                ((TextAccumulator)session.GetRequestHeaders()[index]).SetContent(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes a null cast to ProxySettings, so the ProxySettings overload of SetProxySettings
        /// is chosen, not the FirewallSettings one that ResetProxy uses.
        /// </summary>
        public void ResetAuthentication()
        {

            try
            {

                session.SetProxySettings((ProxySettings)null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Installs a new ProxySettings built by its parameterless constructor through the same
        /// overload as ResetAuthentication.
        /// </summary>
        public void ApplyDefaultAuthentication()
        {

            try
            {

                session.SetProxySettings(new ProxySettings());
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Builds a ProxySettings from host and port only and passes it to the session, replacing
        /// the earlier object.
        /// </summary>
        public void SetAuthenticationPair(string host, int port)
        {

            try
            {

                session.SetProxySettings(new ProxySettings(host, port));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Four-value form: host, port, user and password go into the new ProxySettings in that
        /// order.
        /// </summary>
        public void SetAuthenticationDetails(string host, int port, string user, string password)
        {

            try
            {

                session.SetProxySettings(new ProxySettings(host, port, user, password));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// This and the following authentication accessors work on session.GetProxySettings2()
        /// rather than GetProxySettings, and use the result without a null check.
        /// </summary>
        public int GetAuthenticationType()
        {

            return session.GetProxySettings2().GetSchemeIndex();
        }

        /// <summary>
        /// Maps 0 to 5 to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE. NONE is 3 here,
        /// while the proxy-type NONE is 0.
        /// </summary>
        public string GetAuthenticationTypeName()
        {

            try
            {

                int code;

                code = this.GetAuthenticationType();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the scheme index on the GetProxySettings2 object without a range check.
        /// </summary>
        public void SetAuthenticationType(int value)
        {

            try
            {

                session.GetProxySettings2().SetSchemeIndex(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// "none" sets 3 and "ntlm" sets 4. Null and unknown input both end as CryptoException.
        /// </summary>
        public void SetAuthenticationTypeName(string value)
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

                        throw new PgpException("The Enum string value '" + value + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Reads the auto-detect flag of the GetProxySettings2 object, a separate accessor chain
        /// from IsProxyEnabled.
        /// </summary>
        public bool IsAuthenticationEnabled()
        {

            return session.GetProxySettings2().IsAutoDetect();
        }

        /// <summary>
        /// Writes the auto-detect flag on the GetProxySettings2 object. A PgpException becomes
        /// CryptoException.
        /// </summary>
        public void SetAuthenticationEnabled(bool value)
        {

            try
            {

                session.GetProxySettings2().SetAutoDetect(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the GetProxySettings2 object's GetPassword value. SetAuthenticationUser writes
        /// through SetPassword.
        /// </summary>
        public string GetAuthenticationUser()
        {

            return session.GetProxySettings2().GetPassword();
        }

        public void SetAuthenticationUser(string value)
        {

            try
            {

                session.GetProxySettings2().SetPassword(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the port of the GetProxySettings2 object as an int. SetAuthenticationRetries
        /// writes it through SetPort.
        /// </summary>
        public int GetAuthenticationRetries()
        {

            return session.GetProxySettings2().GetPort();
        }

        public void SetAuthenticationRetries(int value)
        {

            try
            {

                session.GetProxySettings2().SetPort(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the host of the GetProxySettings2 object, which SetAuthenticationRealm writes.
        /// </summary>
        public string GetAuthenticationRealm()
        {

            return session.GetProxySettings2().GetHost();
        }

        public void SetAuthenticationRealm(string value)
        {

            try
            {

                session.GetProxySettings2().SetHost(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads GetAuthType on the GetProxySettings2 object. GetConnectionModeName decodes the
        /// value.
        /// </summary>
        public int GetConnectionMode()
        {

            return session.GetProxySettings2().GetAuthType();
        }

        /// <summary>
        /// Maps 0 to AUTOMATIC, 1 to ALWAYS, 2 to NEVER and 3 to TUNNEL. Any other value ends as
        /// CryptoException.
        /// </summary>
        public string GetConnectionModeName()
        {

            try
            {

                int code;

                code = this.GetConnectionMode();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the auth type code on the GetProxySettings2 object unchecked.
        /// </summary>
        public void SetConnectionMode(int value)
        {

            try
            {

                session.GetProxySettings2().SetAuthType(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// "Tunnel" upper-cases to TUNNEL and sets 3, which differs from the proxy-type TUNNEL (1)
        /// set by SetProxyTypeName.
        /// </summary>
        public void SetConnectionModeName(string value)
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

                        this.SetConnectionMode(0);

                        break;



                    case "ALWAYS":

                        this.SetConnectionMode(1);

                        break;



                    case "NEVER":

                        this.SetConnectionMode(2);

                        break;



                    case "TUNNEL":

                        this.SetConnectionMode(3);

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
        /// Reads GetUserName on the GetProxySettings2 object. SetAuthenticationPassword writes
        /// through SetUserName.
        /// </summary>
        public string GetAuthenticationPassword()
        {

            return session.GetProxySettings2().GetUserName();
        }

        public void SetAuthenticationPassword(string value)
        {

            try
            {

                session.GetProxySettings2().SetUserName(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The methods from here to SetVariableValue work on session.GetQueryParams(). The add,
        /// remove and clear calls have no try block, so their exceptions reach the caller
        /// unchanged.
        /// </summary>
        public void RemoveVariableAt(int index)
        {

            // Later entries move down one place, so indexes taken before this call can point at
            // different entries afterwards.
            session.GetQueryParams().RemoveAt(index);
        }

        public void ClearVariables()
        {

            // Empties the query-parameter list in one call.
            session.GetQueryParams().Clear();
        }

        /// <summary>
        /// Appends a SortKey built by its parameterless constructor. To fill it in, call
        /// SetVariableName and SetVariableValue with index GetVariableCount() - 1.
        /// </summary>
        public void AddVariable()
        {

            session.GetQueryParams().Add(new SortKey());
        }

        /// <summary>
        /// Appends a SortKey built from name and value in one step.
        /// </summary>
        public void AddVariable(string name, string value)
        {

            session.GetQueryParams().Add(new SortKey(name, value));
        }

        /// <summary>
        /// Count of the query-parameter list, read afresh each call.
        /// </summary>
        public int GetVariableCount()
        {

            return session.GetQueryParams().Count;
        }

        /// <summary>
        /// Casts the entry at index to SortKey and returns its key part. An index or cast failure
        /// is not wrapped.
        /// </summary>
        public string GetVariableName(int index)
        {

            return ((SortKey)session.GetQueryParams()[index]).GetKeyPart();
        }

        /// <summary>
        /// Changes the key part of an existing entry in place, so the count does not change.
        /// </summary>
        public void SetVariableName(int index, string value)
        {

            try
            {

                ((SortKey)session.GetQueryParams()[index]).SetKeyPart(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Same lookup as GetVariableName, returning the value part instead.
        /// </summary>
        public string GetVariableValue(int index)
        {

            return ((SortKey)session.GetQueryParams()[index]).GetValuePart();
        }

        /// <summary>
        /// Changes the value part of an existing entry in place. Only PgpException is wrapped.
        /// </summary>
        public void SetVariableValue(int index, string value)
        {

            try
            {

                ((SortKey)session.GetQueryParams()[index]).SetValuePart(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Returns the session's resource data array as the session hands it over. No copy is made
        /// here.
        /// </summary>
        public byte[] GetBinaryData()
        {

            return session.GetResourceData();
        }

        /// <summary>
        /// Passes the caller's array to the session without the Clone the certificate setters use,
        /// so the session receives the very object the caller passed.
        /// </summary>
        public void SetBinaryData(byte[] value)
        {

            try
            {

                session.SetResourceData(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores only the slice cut by StringHelper.SubArray. For example, with 10 bytes of data,
        /// offset 2 and length 4 select bytes 2 to 5.
        /// </summary>
        public void SetBinaryDataRange(byte[] data, int offset, int length)
        {

            try
            {

                session.SetResourceData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with TextEncoder using the session's current encoding name, then
        /// stores the bytes as resource data in place of any earlier data.
        /// </summary>
        public void SetTextData(string value)
        {

            try
            {

                // The encoding name is read at call time, so an encoding set later through
                // SetIdentifier does not affect these bytes.
                session.SetResourceData(TextEncoder.GetBytes(value, session.GetEncodingName()));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads the session's resource marker string, which SetEncodedText writes.
        /// </summary>
        public string GetEncodedText()
        {

            return session.GetResourceMarker();
        }

        public void SetEncodedText(string value)
        {

            try
            {

                session.SetResourceMarker(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The rule methods work on session.GetResources(), where each element is a RemoteEntry.
        /// This class can add, remove, clear and read rules but offers no setters for their
        /// members.
        /// </summary>
        public void RemoveRuleAt(int index)
        {

            session.GetResources().RemoveAt(index);
        }

        public void ClearRules()
        {

            // Empties the resource list without wrapping any exception.
            session.GetResources().Clear();
        }

        /// <summary>
        /// Appends a RemoteEntry made by its parameterless constructor. Its members are then
        /// whatever that constructor gives them.
        /// </summary>
        public void AddRule()
        {

            session.GetResources().Add(new RemoteEntry());
        }

        /// <summary>
        /// Count of the resource list. Valid rule indexes run from 0 to this value minus one.
        /// </summary>
        public int GetRuleCount()
        {

            return session.GetResources().Count;
        }

        /// <summary>
        /// Each per-index rule getter casts the element to RemoteEntry. An out-of-range index or an
        /// element of another type surfaces unwrapped.
        /// </summary>
        public int GetRuleWeight(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetWeight();
        }

        public string GetRulePattern(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetPattern();
        }

        public bool IsRuleEnabled(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).IsEnabled();
        }

        public string GetRuleTarget(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetTarget();
        }

        public string GetRuleSource(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetSource();
        }

        public string GetRuleFilter(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetFilter();
        }

        public string GetRuleMode(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetMode();
        }

        public string GetRuleAction(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetAction();
        }

        public string GetRuleLabel(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetLabel();
        }

        public string GetRuleComment(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetComment();
        }

        public string GetRuleOwner(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetOwner();
        }

        public string GetRuleScope(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetScope();
        }

        /// <summary>
        /// The limit is a long, while weight and priority are ints.
        /// </summary>
        public long GetRuleLimit(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetLimit();
        }

        public int GetRulePriority(int index)
        {

            return ((RemoteEntry)session.GetResources()[index]).GetPriority();
        }

        /// <summary>
        /// Reads the session's search categories, which SetSearchFilter writes.
        /// </summary>
        public string GetSearchFilter()
        {

            return session.GetSearchCategories();
        }

        public void SetSearchFilter(string value)
        {

            try
            {

                session.SetSearchCategories(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the session's search extensions, which SetSearchPattern writes.
        /// </summary>
        public string GetSearchPattern()
        {

            return session.GetSearchExtensions();
        }

        public void SetSearchPattern(string value)
        {

            try
            {

                session.SetSearchExtensions(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Search status code. GetStatusName can name only 0 and 1.
        /// </summary>
        public int GetStatus()
        {

            return session.GetSearchStatus();
        }

        /// <summary>
        /// 0 is ACTIVE and 1 is DELETED. Other codes end as CryptoException.
        /// </summary>
        public string GetStatusName()
        {

            try
            {

                int code;

                code = this.GetStatus();


                switch (code)
                {

                    case 0:

                        return "ACTIVE";



                    case 1:

                        return "DELETED";



                    default:

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Passes the status code to the session unchecked.
        /// </summary>
        public void SetStatus(int value)
        {

            try
            {

                session.SetSearchStatus(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// "deleted" upper-cases to DELETED and sets 1. Any other spelling, or null, ends as
        /// CryptoException.
        /// </summary>
        public void SetStatusName(string value)
        {

            try
            {

                if (value == null)
                {

                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (value.ToUpper())
                {



                    case "ACTIVE":

                        this.SetStatus(0);

                        break;



                    case "DELETED":

                        this.SetStatus(1);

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
        /// Backed by the session's search marker.
        /// </summary>
        public string GetRequestedPath()
        {

            return session.GetSearchMarker();
        }

        public void SetRequestedPath(string value)
        {

            try
            {

                session.SetSearchMarker(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the session's search-name-only flag, which SetRecursive writes.
        /// </summary>
        public bool IsRecursive()
        {

            return session.IsSearchNameOnly();
        }

        public void SetRecursive(bool value)
        {

            try
            {

                session.SetSearchNameOnly(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Backed by the session's search path, which SetFilePath writes.
        /// </summary>
        public string GetFilePath()
        {

            return session.GetSearchPath();
        }

        public void SetFilePath(string value)
        {

            try
            {

                session.SetSearchPath(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The filter methods use session.GetSharedLinks(), where each element is a FilterEntry.
        /// Like rules, filters can be added, removed and read, but not edited through this class.
        /// </summary>
        public void RemoveFilterAt(int index)
        {

            session.GetSharedLinks().RemoveAt(index);
        }

        public void ClearFilters()
        {

            session.GetSharedLinks().Clear();
        }

        /// <summary>
        /// Appends a FilterEntry built by its parameterless constructor.
        /// </summary>
        public void AddFilter()
        {

            session.GetSharedLinks().Add(new FilterEntry());
        }

        public int GetFilterCount()
        {

            return session.GetSharedLinks().Count;
        }

        /// <summary>
        /// Each per-index filter getter casts the element to FilterEntry. A bad index or a wrong
        /// element type surfaces unwrapped.
        /// </summary>
        public bool IsFilterEnabled(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).IsEnabled();
        }

        public string GetFilterName(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetName();
        }

        public string GetFilterValue(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetValue();
        }

        public string GetFilterOperator(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetOperator();
        }

        public string GetFilterTarget(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetTarget();
        }

        /// <summary>
        /// Limit and priority are ints for filters, while a rule's limit is a long.
        /// </summary>
        public int GetFilterLimit(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetLimit();
        }

        public string GetFilterPattern(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetPattern();
        }

        public int GetFilterPriority(int index)
        {

            return ((FilterEntry)session.GetSharedLinks()[index]).GetPriority();
        }

        /// <summary>
        /// Clears the client certificate. The GetPrivateKey accessors below use
        /// session.GetClientCertificate() without a null check.
        /// </summary>
        public void ClearTransferSpec()
        {

            try
            {

                // The cast on the null selects the CertificateManager2 parameter type explicitly.
                session.SetClientCertificate((CertificateManager2)null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Installs an empty CertificateManager2 as the client certificate, replacing the earlier
        /// object.
        /// </summary>
        public void SetDefaultTransferSpec()
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2());
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Builds the client certificate from a single string.
        /// </summary>
        public void SetTransferSpec(string value)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Clones the array before building the certificate, so the caller can reuse its buffer
        /// without changing the stored copy. A null stays null.
        /// </summary>
        public void SetTransferSpec(byte[] value)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Each SetTransferSpec overload builds a brand-new CertificateManager2 and replaces the
        /// whole client certificate. Members set earlier on the previous object through the
        /// SetPrivateKey methods are not carried over.
        /// </summary>
        public void SetTransferSpec(int storeType, string store, string storePassword, string subject)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Same as the four-argument string form, with a configuration string added at the end.
        /// </summary>
        public void SetTransferSpec(int storeType, string store, string storePassword, string subject, string configuration)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The store is named by a string and the certificate comes as encoded bytes, which are
        /// cloned first.
        /// </summary>
        public void SetTransferSpec(int storeType, string store, string storePassword, byte[] encoded)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The store comes as bytes rather than a string. storeBlob is cloned, and a null is passed
        /// on as null.
        /// </summary>
        public void SetTransferSpec(int storeType, byte[] storeBlob, string storePassword, string subject)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, subject));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Blob store plus a configuration string. Only the byte array is cloned, because strings
        /// are immutable.
        /// </summary>
        public void SetTransferSpec(int storeType, byte[] storeBlob, string storePassword, string subject, string configuration)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, subject, configuration));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Both arrays are cloned separately, and each null is passed on unchanged.
        /// </summary>
        public void SetTransferSpec(int storeType, byte[] storeBlob, string storePassword, byte[] encoded)
        {

            try
            {

                session.SetClientCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Returns the client certificate's GetNotAfter string. Each GetPrivateKey accessor looks
        /// up session.GetClientCertificate() anew and reads or writes one member of it.
        /// </summary>
        public string GetPrivateKeyText()
        {

            return session.GetClientCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes as it is, without a clone, even though the byte setters clone
        /// their input.
        /// </summary>
        public byte[] GetPrivateKeyBytes()
        {

            return session.GetClientCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the caller's array before SetKeyData, so later edits to that array do not reach
        /// the certificate. A null passes through.
        /// </summary>
        public void SetPrivateKeyBytes(byte[] value)
        {

            try
            {

                session.GetClientCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Takes the slice with StringHelper.SubArray. For example, offset 0 with length
        /// data.Length selects the whole array.
        /// </summary>
        public void SetPrivateKeyBytesRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetClientCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Turns the text into bytes with StringHelper.ToBytes and stores them as key data.
        /// </summary>
        public void SetPrivateKeyText(string value)
        {

            try
            {

                session.GetClientCertificate().SetKeyData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads GetNotBefore of the client certificate.
        /// </summary>
        public string GetPrivateKeyPath()
        {

            return session.GetClientCertificate().GetNotBefore();
        }

        /// <summary>
        /// Reads GetExtKeyUsage, which SetPrivateKeyPath writes through SetExtKeyUsage.
        /// </summary>
        public string GetPrivateKeyName()
        {

            return session.GetClientCertificate().GetExtKeyUsage();
        }

        public void SetPrivateKeyPath(string value)
        {

            try
            {

                session.GetClientCertificate().SetExtKeyUsage(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads the client certificate's GetMd5Fingerprint string.
        /// </summary>
        public string GetPrivateKeyPassword()
        {

            return session.GetClientCertificate().GetMd5Fingerprint();
        }

        public string GetPrivateKeyAlias()
        {

            return session.GetClientCertificate().GetCommonName();
        }

        public string GetPrivateKeySubject()
        {

            return session.GetClientCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// True when the client certificate's HasPrivateKey returns true.
        /// </summary>
        public bool IsPrivateKeyProtected()
        {

            return session.GetClientCertificate().HasPrivateKey();
        }

        public string GetPrivateKeyIssuer()
        {

            return session.GetClientCertificate().GetPrivateKeyInfo();
        }

        public string GetPrivateKeySerial()
        {

            return session.GetClientCertificate().GetPrivateKeyExportXml();
        }

        public string GetPrivateKeyThumbprint()
        {

            return session.GetClientCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen, while SetPrivateKeyDescription calls
        /// SetStorePassword, so the two setters reach different methods.
        /// </summary>
        public void SetPrivateKeyPassword(string value)
        {

            try
            {

                session.GetClientCertificate().SetStorePasswordIfOpen(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns GetVersion of the client certificate as an int.
        /// </summary>
        public int GetPrivateKeySize()
        {

            return session.GetClientCertificate().GetVersion();
        }

        public string GetPrivateKeyCurve()
        {

            return session.GetClientCertificate().GetSerialNumber();
        }

        public string GetPrivateKeyComment()
        {

            return session.GetClientCertificate().GetSignature();
        }

        /// <summary>
        /// Returns the certificate bytes from GetCertData without copying them.
        /// </summary>
        public byte[] GetPrivateKeyData()
        {

            return session.GetClientCertificate().GetCertData();
        }

        /// <summary>
        /// Clones the array before SetCertData so the stored data is separate from the caller's
        /// array.
        /// </summary>
        public void SetPrivateKeyData(byte[] value)
        {

            try
            {

                session.GetClientCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores the SubArray slice of data as certificate data.
        /// </summary>
        public void SetPrivateKeyDataRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetClientCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetPrivateKeyDataText(string value)
        {

            try
            {

                session.GetClientCertificate().SetCertData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads GetStorePassword of the client certificate, which SetPrivateKeyDescription writes.
        /// </summary>
        public string GetPrivateKeyDescription()
        {

            return session.GetClientCertificate().GetStorePassword();
        }

        public void SetPrivateKeyDescription(string value)
        {

            try
            {

                session.GetClientCertificate().SetStorePassword(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Store-type code of the client certificate, which GetPrivateKeyFormatName decodes.
        /// </summary>
        public int GetPrivateKeyFormat()
        {

            return session.GetClientCertificate().GetStoreType();
        }

        /// <summary>
        /// Codes 0 to 22 map in order from USER to BCFKSBLOB, and 99 maps to AUTO. Codes 23 to 98,
        /// negative values and anything else end as CryptoException. The server and remote
        /// certificate format getters use the same table.
        /// </summary>
        public string GetPrivateKeyFormatName()
        {

            try
            {

                int code;

                code = this.GetPrivateKeyFormat();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the store-type code without a range check.
        /// </summary>
        public void SetPrivateKeyFormat(int value)
        {

            try
            {

                session.GetClientCertificate().SetStoreType(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Names must match GetPrivateKeyFormatName's spellings. "pemkey_file" gives 6 and "auto"
        /// gives 99, while "PEM_KEY_FILE" matches nothing and throws.
        /// </summary>
        public void SetPrivateKeyFormatName(string value)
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

                        this.SetPrivateKeyFormat(0);

                        break;



                    case "MACHINE":

                        this.SetPrivateKeyFormat(1);

                        break;



                    case "PFXFILE":

                        this.SetPrivateKeyFormat(2);

                        break;



                    case "PFXBLOB":

                        this.SetPrivateKeyFormat(3);

                        break;



                    case "JKSFILE":

                        this.SetPrivateKeyFormat(4);

                        break;



                    case "JKSBLOB":

                        this.SetPrivateKeyFormat(5);

                        break;



                    case "PEMKEY_FILE":

                        this.SetPrivateKeyFormat(6);

                        break;



                    case "PEMKEY_BLOB":

                        this.SetPrivateKeyFormat(7);

                        break;



                    case "PUBLIC_KEY_FILE":

                        this.SetPrivateKeyFormat(8);

                        break;



                    case "PUBLIC_KEY_BLOB":

                        this.SetPrivateKeyFormat(9);

                        break;



                    case "SSHPUBLIC_KEY_BLOB":

                        this.SetPrivateKeyFormat(10);

                        break;



                    case "P7BFILE":

                        this.SetPrivateKeyFormat(11);

                        break;



                    case "P7BBLOB":

                        this.SetPrivateKeyFormat(12);

                        break;



                    case "SSHPUBLIC_KEY_FILE":

                        this.SetPrivateKeyFormat(13);

                        break;



                    case "PPKFILE":

                        this.SetPrivateKeyFormat(14);

                        break;



                    case "PPKBLOB":

                        this.SetPrivateKeyFormat(15);

                        break;



                    case "XMLFILE":

                        this.SetPrivateKeyFormat(16);

                        break;



                    case "XMLBLOB":

                        this.SetPrivateKeyFormat(17);

                        break;



                    case "JWKFILE":

                        this.SetPrivateKeyFormat(18);

                        break;



                    case "JWKBLOB":

                        this.SetPrivateKeyFormat(19);

                        break;



                    case "SECURITY_KEY":

                        this.SetPrivateKeyFormat(20);

                        break;



                    case "BCFKSFILE":

                        this.SetPrivateKeyFormat(21);

                        break;



                    case "BCFKSBLOB":

                        this.SetPrivateKeyFormat(22);

                        break;



                    case "AUTO":

                        this.SetPrivateKeyFormat(99);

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
        /// Reads GetSubjectNameText, while SetPrivateKeyContainer writes SetKeyAlias, a different
        /// member.
        /// </summary>
        public string GetPrivateKeyContainer()
        {

            return session.GetClientCertificate().GetSubjectNameText();
        }

        /// <summary>
        /// Writes the key alias of the client certificate.
        /// </summary>
        public void SetPrivateKeyContainer(string value)
        {

            try
            {

                session.GetClientCertificate().SetKeyAlias(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// This getter and the four after it each read one string from the client certificate:
        /// subject alternative names, subject key hash, subject text, issuer hash and key usage
        /// name, in that order.
        /// </summary>
        public string GetPrivateKeyStore()
        {

            return session.GetClientCertificate().GetSubjectAltNames();
        }

        public string GetPrivateKeyUsage()
        {

            return session.GetClientCertificate().GetSubjectKeyHash();
        }

        public string GetPrivateKeyAlgorithm()
        {

            return session.GetClientCertificate().GetSubjectText();
        }

        public string GetPrivateKeyEncoding()
        {

            return session.GetClientCertificate().GetIssuerHash();
        }

        public string GetPrivateKeyKind()
        {

            return session.GetClientCertificate().GetKeyUsageName();
        }

        /// <summary>
        /// Writes the key usage name, which GetPrivateKeyKind reads.
        /// </summary>
        public void SetPrivateKeyTag(string value)
        {

            try
            {

                session.GetClientCertificate().SetKeyUsageName(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Key usage flags held as an int. SetPrivateKeyVersion writes them unchanged.
        /// </summary>
        public int GetPrivateKeyVersion()
        {

            return session.GetClientCertificate().GetKeyUsageFlags();
        }

        public void SetPrivateKeyVersion(int value)
        {

            try
            {

                session.GetClientCertificate().SetKeyUsageFlags(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Signature algorithm string of the client certificate.
        /// </summary>
        public string GetPrivateKeyLabel()
        {

            return session.GetClientCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Clears the server certificate. The GetPublicKey accessors then use
        /// session.GetServerCertificate() without a null check.
        /// </summary>
        public void ClearListing()
        {

            try
            {

                session.SetServerCertificate((CertificateManager2)null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Installs an empty CertificateManager2 as the server certificate.
        /// </summary>
        public void ResetListing()
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2());
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Builds the server certificate from a single string.
        /// </summary>
        public void SetListing(string value)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Single-array form, named differently from SetListing(string). The array is cloned before
        /// use, and a null stays null.
        /// </summary>
        public void SetListingBytes(byte[] value)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(value != null ? (byte[])value.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The SetListing overloads mirror SetTransferSpec argument for argument but replace the
        /// server certificate instead of the client one. Each call builds a new object.
        /// </summary>
        public void SetListing(int storeType, string store, string storePassword, string subject)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Adds a configuration string to the four-argument string form.
        /// </summary>
        public void SetListing(int storeType, string store, string storePassword, string subject, string configuration)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The encoded bytes are cloned before the certificate is built.
        /// </summary>
        public void SetListing(int storeType, string store, string storePassword, byte[] encoded)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Blob store form. storeBlob is cloned, and a null is passed on as null.
        /// </summary>
        public void SetListing(int storeType, byte[] storeBlob, string storePassword, string subject)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, subject));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Blob store plus configuration. Only the array is cloned.
        /// </summary>
        public void SetListing(int storeType, byte[] storeBlob, string storePassword, string subject, string configuration)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, subject, configuration));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Both byte arrays are cloned independently.
        /// </summary>
        public void SetListing(int storeType, byte[] storeBlob, string storePassword, byte[] encoded)
        {

            try
            {

                session.SetServerCertificate(new CertificateManager2(storeType, storeBlob != null ? (byte[])storeBlob.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// The GetPublicKey accessors make the same member calls on session.GetServerCertificate()
        /// as the GetPrivateKey set makes on the client certificate, looking the object up on every
        /// call.
        /// </summary>
        public string GetPublicKeyText()
        {

            return session.GetServerCertificate().GetNotAfter();
        }

        public byte[] GetPublicKeyBytes()
        {

            return session.GetServerCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones the caller's array before SetKeyData on the server certificate.
        /// </summary>
        public void SetPublicKeyBytes(byte[] value)
        {

            try
            {

                session.GetServerCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores the SubArray slice as key data of the server certificate.
        /// </summary>
        public void SetPublicKeyBytesRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetServerCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes before storing it as key data.
        /// </summary>
        public void SetPublicKeyText(string value)
        {

            try
            {

                session.GetServerCertificate().SetKeyData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        public string GetPublicKeyPath()
        {

            return session.GetServerCertificate().GetNotBefore();
        }

        public string GetPublicKeyName()
        {

            return session.GetServerCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the server certificate's extended key usage, which GetPublicKeyName reads.
        /// </summary>
        public void SetPublicKeyPath(string value)
        {

            try
            {

                session.GetServerCertificate().SetExtKeyUsage(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        public string GetPublicKeyPassword()
        {

            return session.GetServerCertificate().GetMd5Fingerprint();
        }

        public string GetPublicKeyAlias()
        {

            return session.GetServerCertificate().GetCommonName();
        }

        public string GetPublicKeySubject()
        {

            return session.GetServerCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// True when the server certificate's HasPrivateKey returns true.
        /// </summary>
        public bool IsPublicKeyProtected()
        {

            return session.GetServerCertificate().HasPrivateKey();
        }

        public string GetPublicKeyIssuer()
        {

            return session.GetServerCertificate().GetPrivateKeyInfo();
        }

        public string GetPublicKeySerial()
        {

            return session.GetServerCertificate().GetPrivateKeyExportXml();
        }

        public string GetPublicKeyThumbprint()
        {

            return session.GetServerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen on the server certificate, not SetStorePassword.
        /// </summary>
        public void SetPublicKeyPassword(string value)
        {

            try
            {

                session.GetServerCertificate().SetStorePasswordIfOpen(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        public int GetPublicKeySize()
        {

            return session.GetServerCertificate().GetVersion();
        }

        public string GetPublicKeyCurve()
        {

            return session.GetServerCertificate().GetSerialNumber();
        }

        public string GetPublicKeyComment()
        {

            return session.GetServerCertificate().GetSignature();
        }

        /// <summary>
        /// Returns the server certificate's data without copying it.
        /// </summary>
        public byte[] GetPublicKeyData()
        {

            return session.GetServerCertificate().GetCertData();
        }

        /// <summary>
        /// Clones before SetCertData, and a null passes through.
        /// </summary>
        public void SetPublicKeyData(byte[] value)
        {

            try
            {

                session.GetServerCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores the SubArray slice as certificate data.
        /// </summary>
        public void SetPublicKeyDataRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetServerCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetPublicKeyDataText(string value)
        {

            try
            {

                session.GetServerCertificate().SetCertData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads GetStorePassword of the server certificate, which SetPublicKeyDescription writes.
        /// </summary>
        public string GetPublicKeyDescription()
        {

            return session.GetServerCertificate().GetStorePassword();
        }

        public void SetPublicKeyDescription(string value)
        {

            try
            {

                session.GetServerCertificate().SetStorePassword(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Store-type code of the server certificate.
        /// </summary>
        public int GetPublicKeyFormat()
        {

            return session.GetServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table as GetPrivateKeyFormatName, applied to the server certificate. For
        /// example, 3 gives PFXBLOB and 23 ends as CryptoException.
        /// </summary>
        public string GetPublicKeyFormatName()
        {

            try
            {

                int code;

                code = this.GetPublicKeyFormat();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the server certificate's store type unchecked.
        /// </summary>
        public void SetPublicKeyFormat(int value)
        {

            try
            {

                session.GetServerCertificate().SetStoreType(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Same name table as SetPrivateKeyFormatName. "pfxblob" sets 3 on the server certificate.
        /// </summary>
        public void SetPublicKeyFormatName(string value)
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

                        this.SetPublicKeyFormat(0);

                        break;



                    case "MACHINE":

                        this.SetPublicKeyFormat(1);

                        break;



                    case "PFXFILE":

                        this.SetPublicKeyFormat(2);

                        break;



                    case "PFXBLOB":

                        this.SetPublicKeyFormat(3);

                        break;



                    case "JKSFILE":

                        this.SetPublicKeyFormat(4);

                        break;



                    case "JKSBLOB":

                        this.SetPublicKeyFormat(5);

                        break;



                    case "PEMKEY_FILE":

                        this.SetPublicKeyFormat(6);

                        break;



                    case "PEMKEY_BLOB":

                        this.SetPublicKeyFormat(7);

                        break;



                    case "PUBLIC_KEY_FILE":

                        this.SetPublicKeyFormat(8);

                        break;



                    case "PUBLIC_KEY_BLOB":

                        this.SetPublicKeyFormat(9);

                        break;



                    case "SSHPUBLIC_KEY_BLOB":

                        this.SetPublicKeyFormat(10);

                        break;



                    case "P7BFILE":

                        this.SetPublicKeyFormat(11);

                        break;



                    case "P7BBLOB":

                        this.SetPublicKeyFormat(12);

                        break;



                    case "SSHPUBLIC_KEY_FILE":

                        this.SetPublicKeyFormat(13);

                        break;



                    case "PPKFILE":

                        this.SetPublicKeyFormat(14);

                        break;



                    case "PPKBLOB":

                        this.SetPublicKeyFormat(15);

                        break;



                    case "XMLFILE":

                        this.SetPublicKeyFormat(16);

                        break;



                    case "XMLBLOB":

                        this.SetPublicKeyFormat(17);

                        break;



                    case "JWKFILE":

                        this.SetPublicKeyFormat(18);

                        break;



                    case "JWKBLOB":

                        this.SetPublicKeyFormat(19);

                        break;



                    case "SECURITY_KEY":

                        this.SetPublicKeyFormat(20);

                        break;



                    case "BCFKSFILE":

                        this.SetPublicKeyFormat(21);

                        break;



                    case "BCFKSBLOB":

                        this.SetPublicKeyFormat(22);

                        break;



                    case "AUTO":

                        this.SetPublicKeyFormat(99);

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
        /// Reads GetSubjectNameText, while the setter below writes SetKeyAlias.
        /// </summary>
        public string GetPublicKeyContainer()
        {

            return session.GetServerCertificate().GetSubjectNameText();
        }

        public void SetPublicKeyContainer(string value)
        {

            try
            {

                session.GetServerCertificate().SetKeyAlias(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the server certificate's subject alternative names.
        /// </summary>
        public string GetPublicKeyStore()
        {

            return session.GetServerCertificate().GetSubjectAltNames();
        }

        public string GetPublicKeyUsage()
        {

            return session.GetServerCertificate().GetSubjectKeyHash();
        }

        public string GetPublicKeyAlgorithm()
        {

            return session.GetServerCertificate().GetSubjectText();
        }

        public string GetPublicKeyEncoding()
        {

            return session.GetServerCertificate().GetIssuerHash();
        }

        public string GetPublicKeyKind()
        {

            return session.GetServerCertificate().GetKeyUsageName();
        }

        /// <summary>
        /// Writes the key usage name, which GetPublicKeyKind reads.
        /// </summary>
        public void SetPublicKeyTag(string value)
        {

            try
            {

                session.GetServerCertificate().SetKeyUsageName(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Key usage flags of the server certificate as an int.
        /// </summary>
        public int GetPublicKeyVersion()
        {

            return session.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetPublicKeyVersion(int value)
        {

            try
            {

                session.GetServerCertificate().SetKeyUsageFlags(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Signature algorithm string of the server certificate.
        /// </summary>
        public string GetPublicKeyLabel()
        {

            return session.GetServerCertificate().GetSignatureAlgorithm();
        }
        /// <summary>
        /// The HostKey accessors mirror the PublicKey ones, but they read GetRemoteCertificate() instead of
        /// the server certificate.
        /// </summary>
        public string GetHostKeyText()
        {

            // This class has no method that replaces the remote certificate object, only setters
            // for its members. Each HostKey call looks it up anew and dereferences it without a
            // null check.
            return session.GetRemoteCertificate().GetNotAfter();
        }

        public byte[] GetHostKeyBytes()
        {

            return session.GetRemoteCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones before SetKeyData on the remote certificate, and a null passes through.
        /// </summary>
        public void SetHostKeyBytes(byte[] value)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores the SubArray slice as key data of the remote certificate.
        /// </summary>
        public void SetHostKeyBytesRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes before storing it.
        /// </summary>
        public void SetHostKeyText(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        public string GetHostKeyPath()
        {

            return session.GetRemoteCertificate().GetNotBefore();
        }

        public string GetHostKeyName()
        {

            return session.GetRemoteCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes the remote certificate's extended key usage.
        /// </summary>
        public void SetHostKeyPath(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetExtKeyUsage(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        public string GetHostKeyPassword()
        {

            return session.GetRemoteCertificate().GetMd5Fingerprint();
        }

        public string GetHostKeyAlias()
        {

            return session.GetRemoteCertificate().GetCommonName();
        }

        public string GetHostKeySubject()
        {

            return session.GetRemoteCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// True when the remote certificate's HasPrivateKey returns true.
        /// </summary>
        public bool IsHostKeyProtected()
        {

            return session.GetRemoteCertificate().HasPrivateKey();
        }

        public string GetHostKeyIssuer()
        {

            return session.GetRemoteCertificate().GetPrivateKeyInfo();
        }

        public string GetHostKeySerial()
        {

            return session.GetRemoteCertificate().GetPrivateKeyExportXml();
        }

        public string GetHostKeyThumbprint()
        {

            return session.GetRemoteCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, while SetHostKeyDescription uses SetStorePassword.
        /// </summary>
        public void SetHostKeyPassword(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        public int GetHostKeySize()
        {

            return session.GetRemoteCertificate().GetVersion();
        }

        public string GetHostKeyCurve()
        {

            return session.GetRemoteCertificate().GetSerialNumber();
        }

        public string GetHostKeyComment()
        {

            return session.GetRemoteCertificate().GetSignature();
        }

        public byte[] GetHostKeyData()
        {

            return session.GetRemoteCertificate().GetCertData();
        }

        /// <summary>
        /// Clones before SetCertData on the remote certificate.
        /// </summary>
        public void SetHostKeyData(byte[] value)
        {

            try
            {

                session.GetRemoteCertificate().SetCertData(value != null ? (byte[])value.Clone() : null);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Stores the SubArray slice as certificate data.
        /// </summary>
        public void SetHostKeyDataRange(byte[] data, int offset, int length)
        {

            try
            {

                session.GetRemoteCertificate().SetCertData(StringHelper.SubArray(data, offset, length));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Converts the text with StringHelper.ToBytes before SetCertData.
        /// </summary>
        public void SetHostKeyDataText(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetCertData(StringHelper.ToBytes(value));
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }
        /// <summary>
        /// Reads GetStorePassword of the remote certificate.
        /// </summary>
        public string GetHostKeyDescription()
        {

            return session.GetRemoteCertificate().GetStorePassword();
        }

        public void SetHostKeyDescription(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetStorePassword(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Store-type code of the remote certificate.
        /// </summary>
        public int GetHostKeyFormat()
        {

            return session.GetRemoteCertificate().GetStoreType();
        }

        /// <summary>
        /// Same code table again, for the remote certificate. 14 gives PPKFILE and 99 gives AUTO.
        /// </summary>
        public string GetHostKeyFormatName()
        {

            try
            {

                int code;

                code = this.GetHostKeyFormat();


                switch (code)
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

                        throw new PgpException("The Enum value '" + code + "' is invalid.");

                }

            }

            catch (PgpException e)
            {

                throw new CryptoException(e);

            }
        }

        /// <summary>
        /// Writes the remote certificate's store type unchecked.
        /// </summary>
        public void SetHostKeyFormat(int value)
        {

            try
            {

                session.GetRemoteCertificate().SetStoreType(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// "ppkblob" sets 15 on the remote certificate. Null and unknown names end as
        /// CryptoException.
        /// </summary>
        public void SetHostKeyFormatName(string value)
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

                        this.SetHostKeyFormat(0);

                        break;



                    case "MACHINE":

                        this.SetHostKeyFormat(1);

                        break;



                    case "PFXFILE":

                        this.SetHostKeyFormat(2);

                        break;



                    case "PFXBLOB":

                        this.SetHostKeyFormat(3);

                        break;



                    case "JKSFILE":

                        this.SetHostKeyFormat(4);

                        break;



                    case "JKSBLOB":

                        this.SetHostKeyFormat(5);

                        break;



                    case "PEMKEY_FILE":

                        this.SetHostKeyFormat(6);

                        break;



                    case "PEMKEY_BLOB":

                        this.SetHostKeyFormat(7);

                        break;



                    case "PUBLIC_KEY_FILE":

                        this.SetHostKeyFormat(8);

                        break;



                    case "PUBLIC_KEY_BLOB":

                        this.SetHostKeyFormat(9);

                        break;



                    case "SSHPUBLIC_KEY_BLOB":

                        this.SetHostKeyFormat(10);

                        break;



                    case "P7BFILE":

                        this.SetHostKeyFormat(11);

                        break;



                    case "P7BBLOB":

                        this.SetHostKeyFormat(12);

                        break;



                    case "SSHPUBLIC_KEY_FILE":

                        this.SetHostKeyFormat(13);

                        break;



                    case "PPKFILE":

                        this.SetHostKeyFormat(14);

                        break;



                    case "PPKBLOB":

                        this.SetHostKeyFormat(15);

                        break;



                    case "XMLFILE":

                        this.SetHostKeyFormat(16);

                        break;



                    case "XMLBLOB":

                        this.SetHostKeyFormat(17);

                        break;



                    case "JWKFILE":

                        this.SetHostKeyFormat(18);

                        break;



                    case "JWKBLOB":

                        this.SetHostKeyFormat(19);

                        break;



                    case "SECURITY_KEY":

                        this.SetHostKeyFormat(20);

                        break;



                    case "BCFKSFILE":

                        this.SetHostKeyFormat(21);

                        break;



                    case "BCFKSBLOB":

                        this.SetHostKeyFormat(22);

                        break;



                    case "AUTO":

                        this.SetHostKeyFormat(99);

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
        /// Reads GetSubjectNameText, while SetHostKeyContainer writes SetKeyAlias.
        /// </summary>
        public string GetHostKeyContainer()
        {

            return session.GetRemoteCertificate().GetSubjectNameText();
        }

        public void SetHostKeyContainer(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyAlias(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        public string GetHostKeyStore()
        {

            return session.GetRemoteCertificate().GetSubjectAltNames();
        }

        public string GetHostKeyUsage()
        {

            return session.GetRemoteCertificate().GetSubjectKeyHash();
        }

        public string GetHostKeyAlgorithm()
        {

            return session.GetRemoteCertificate().GetSubjectText();
        }

        public string GetHostKeyEncoding()
        {

            return session.GetRemoteCertificate().GetIssuerHash();
        }

        public string GetHostKeyKind()
        {

            return session.GetRemoteCertificate().GetKeyUsageName();
        }

        /// <summary>
        /// Writes the remote certificate's key usage name.
        /// </summary>
        public void SetHostKeyTag(string value)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyUsageName(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        public int GetHostKeyVersion()
        {

            return session.GetRemoteCertificate().GetKeyUsageFlags();
        }

        /// <summary>
        /// Writes the remote certificate's key usage flags unchanged.
        /// </summary>
        public void SetHostKeyVersion(int value)
        {

            try
            {

                session.GetRemoteCertificate().SetKeyUsageFlags(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        public string GetHostKeyLabel()
        {

            return session.GetRemoteCertificate().GetSignatureAlgorithm();
        }
        /// <summary>
        /// Returns the session's start byte as a long. SetMaxBytes writes the same member through
        /// TransferBase.
        /// </summary>
        public long GetTotalBytes()
        {

            return session.GetStartByte();
        }

        /// <summary>
        /// Passes the value to TransferBase.SetStartByte. Because it is a long, offsets beyond the
        /// int range are kept.
        /// </summary>
        public void SetMaxBytes(long value)
        {

            try
            {

                ((TransferBase)session).SetStartByte(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the session's timeout in seconds, the value the constructor passed as 60.
        /// </summary>
        public int GetBufferSize()
        {

            return session.GetTimeoutSeconds();
        }

        /// <summary>
        /// Writes the session's timeout seconds unchecked.
        /// </summary>
        public void SetBufferSize(int value)
        {

            try
            {

                session.SetTimeoutSeconds(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the session's upload session id, which ChangeDirectory sets.
        /// </summary>
        public string GetCurrentPath()
        {

            return session.GetUploadSessionId();
        }

        /// <summary>
        /// Passes the value to SetUploadSessionId.
        /// </summary>
        public void ChangeDirectory(string value)
        {

            try
            {

                session.SetUploadSessionId(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the response-state flag of the TransferBase view.
        /// </summary>
        public bool IsConnected()
        {

            return ((TransferBase)session).GetResponseState();
        }

        /// <summary>
        /// Calls TransferBase.BoolToBit with the flag and keeps no result.
        /// </summary>
        public void SetKeepAlive(bool value)
        {

            try
            {

                ((TransferBase)session).BoolToBit(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Adds a query parameter sent with every request. Failures surface as CryptoException.
        /// </summary>
        public void ConnectWithCredentials(string user, string password)
        {

            try
            {

                // Unlike AddVariable, this goes through session.AddQueryParam rather than adding a
                // SortKey to GetQueryParams() directly.
                session.AddQueryParam(user, password);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the string from the SecurityProvider view's ApplyConfig, with PgpException
        /// converted as elsewhere.
        /// </summary>
        public string ResolvePath(string value)
        {

            try
            {

                return ((SecurityProvider)session).ApplyConfig(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes both strings to CopyResource and returns its string result.
        /// </summary>
        public string RunCommandWithArgs(string command, string arguments)
        {

            try
            {

                return session.CopyResource(command, arguments);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls CreateFolder with the value and returns the string it gives back.
        /// </summary>
        public string RunCommand(string value)
        {

            try
            {

                return session.CreateFolder(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls CreateLink with the value and returns its string.
        /// </summary>
        public string RunScript(string value)
        {

            try
            {

                return session.CreateLink(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls DeleteResource with the value.
        /// </summary>
        public void DeleteRemoteFile(string value)
        {

            try
            {

                session.DeleteResource(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls session.DownloadFile with the value. Nothing is returned.
        /// </summary>
        public void RemoveDirectory(string value)
        {

            try
            {

                session.DownloadFile(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls RequestAccountInfo. The account getters at the top read session.GetAccountInfo().
        /// </summary>
        public void Synchronize()
        {

            try
            {

                session.RequestAccountInfo();
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls GetResourceInfo with the value and keeps no result.
        /// </summary>
        public void CreateDirectory(string value)
        {

            try
            {

                session.GetResourceInfo(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls GetSharedLinkInfo with the value and keeps no result.
        /// </summary>
        public void MoveItem(string value)
        {

            try
            {

                session.GetSharedLinkInfo(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls session.Interrupt. A PgpException becomes CryptoException.
        /// </summary>
        public void Flush()
        {

            try
            {

                session.Interrupt();
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls ListChanges with the value.
        /// </summary>
        public void UploadFile(string value)
        {

            try
            {

                session.ListChanges(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls ListResources with the value.
        /// </summary>
        public void DownloadFile(string value)
        {

            try
            {

                session.ListResources(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls ListRevisions with the value.
        /// </summary>
        public void AppendToFile(string value)
        {

            try
            {

                session.ListRevisions(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls ListSharedLinks with the value.
        /// </summary>
        public void ListDirectory(string value)
        {

            try
            {

                session.ListSharedLinks(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes source and destination to MoveResource in that order.
        /// </summary>
        public void RenameItem(string source, string destination)
        {

            try
            {

                session.MoveResource(source, destination);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls session.Reset. A PgpException becomes CryptoException as elsewhere.
        /// </summary>
        public void Rtorlelix()
        {

            try
            {

                session.Reset();
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the string from RestoreResource(path, argument).
        /// </summary>
        public string ReadRemoteText(string path, string argument)
        {

            try
            {

                return session.RestoreResource(path, argument);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls session.Search with the value.
        /// </summary>
        public void LockItem(string value)
        {

            try
            {

                session.Search(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls AddRequestHeader with both strings rather than going through the header list
        /// accessors above.
        /// </summary>
        public void WriteRemoteText(string path, string text)
        {

            try
            {

                session.AddRequestHeader(path, text);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes the three strings to SendCustomRequest in the order given.
        /// </summary>
        public void CopyItem(string source, string destination, string options)
        {

            try
            {

                session.SendCustomRequest(source, destination, options);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Casts the stream to ByteStream2 and passes it to SetUploadSource2. A failed cast throws
        /// InvalidCastException, which the PgpException catch does not wrap.
        /// </summary>
        public void UploadStream(System.IO.Stream stream)
        {

            try
            {

                session.SetUploadSource2((ByteStream2)stream);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Same cast as UploadStream, but the stream goes to SetDownloadTarget. A failed cast also
        /// reaches the caller unwrapped.
        /// </summary>
        public void DownloadStream(System.IO.Stream stream)
        {

            try
            {

                session.SetDownloadTarget((ByteStream2)stream);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls session.UploadFile with the value and returns its string.
        /// </summary>
        public string GetRemoteText(string value)
        {

            try
            {

                return session.UploadFile(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes the int to WaitForChanges and returns its bool. PgpException becomes
        /// CryptoException.
        /// </summary>
        public bool IsReadable(int value)
        {

            try
            {

                return session.WaitForChanges(value);
            }

            catch (PgpException e)
            {

                throw new CryptoException(e);
            }
        }

        // event
        public virtual void ForwardCount(int code)
        {

            // Forwards to OnStart only when a receiver is set. Each forwarding method is virtual,
            // so a subclass can override it to handle the event itself.
            if (callbacks != null)
                callbacks.OnStart(code);
        }

        /// <summary>
        /// Relays code and message to OnWarning, or does nothing while callbacks is null.
        /// </summary>
        public virtual void WriteTokenCode(int code, string message)
        {

            if (callbacks != null)
                callbacks.OnWarning(code, message);
        }

        /// <summary>
        /// The flags array reaches OnPacketReceived as the same reference, not a copy.
        /// </summary>
        public virtual void ReportBits(int code, int count, bool[] flags)
        {

            if (callbacks != null)
                callbacks.OnPacketReceived(code, count, flags);
        }

        /// <summary>
        /// Relays name and value to OnNameResolved.
        /// </summary>
        public virtual void ReportPair(string name, string value)
        {

            if (callbacks != null)
                callbacks.OnNameResolved(name, value);
        }

        /// <summary>
        /// Relays code, name and value to OnFailure in the same order.
        /// </summary>
        public virtual void ForwardTriple(int code, string name, string value)
        {

            if (callbacks != null)
                callbacks.OnFailure(code, name, value);
        }

        /// <summary>
        /// Position and total are longs and percent is an int. All of them pass to OnProgress
        /// unchanged.
        /// </summary>
        public virtual void ForwardRange(int code, long position, long total, int percent)
        {

            if (callbacks != null)
                callbacks.OnProgress(code, position, total, percent);
        }

        /// <summary>
        /// Passes all ten values to OnResponse in the same order.
        /// </summary>
        public virtual void NotifyTransfer(string name, string path, string owner, int kind, string date, long size, int count, string type, string id, bool flag)
        {

            if (callbacks != null)
                callbacks.OnResponse(name, path, owner, kind, date, size, count, type, id, flag);
        }

        /// <summary>
        /// Passes all seven values to OnRecordParsed in the same order.
        /// </summary>
        public virtual void NotifyEntry(string name, string value, string owner, string type, int kind, int count, string id)
        {

            if (callbacks != null)
                callbacks.OnRecordParsed(name, value, owner, type, kind, count, id);
        }

        /// <summary>
        /// The data and flags arrays are handed over as they are, without the cloning the
        /// certificate setters use.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string name, string type, string id, bool[] flags)
        {

            if (callbacks != null)
                callbacks.OnDataReceived(data, name, type, id, flags);
        }

        /// <summary>
        /// Relays the message to OnNotice.
        /// </summary>
        public virtual void ForwardMessage(string message)
        {

            if (callbacks != null)
                callbacks.OnNotice(message);
        }

        /// <summary>
        /// Relays the code to OnComplete.
        /// </summary>
        public virtual void ForwardLimit(int code)
        {

            if (callbacks != null)
                callbacks.OnComplete(code);
        }

        /// <summary>
        /// Position is a long and length an int. The data array goes to OnBytesReceived without
        /// copying.
        /// </summary>
        public virtual void ForwardChunk(int code, long position, int length, byte[] data)
        {

            if (callbacks != null)
                callbacks.OnBytesReceived(code, position, length, data);
        }




    }
}
