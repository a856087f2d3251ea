/*
 * Presents a flat set of getters, setters and actions over one GraphDriveClient held in _obj, so
 * that nearly every member reads or writes a single client member or a member of an object the
 * client returns, such as proxy settings, certificate managers or item lists. The constructor
 * builds that client with this wrapper as its first argument and then applies defaults. Most
 * setters and actions rethrow a PgpException as CryptoException, while plain getters and the list
 * add, clear and remove helpers let exceptions pass through unchanged. Integer settings have
 * paired name methods that translate through fixed switch tables and reject unknown values. The
 * virtual relay methods at the end pass each notification to the optional IColumnWriter sink and
 * do nothing when none is set. After Dispose, members that reach the client dereference a null
 * field.
 */
using System;

namespace Ixvazo
{

    /// <summary>
    /// Keeps no settings of its own apart from the sink: each exposed value lives in the
    /// GraphDriveClient or in objects that client hands back. A getter therefore reflects the
    /// client's state at the moment of the call rather than a cached copy, and several members of
    /// this class can read or write the same client member.
    /// </summary>
    internal class SshClient3 : IMetaWriter, IDataWriter, IBaseWriter2, IDisposable
    {

        /// <summary>
        /// Cipher codes 0 to 12. GetCipherAlgorithmName and SetCipherAlgorithmName repeat these
        /// numbers as literals rather than using the constant names, so any change here has to be
        /// mirrored in both switch tables. Example: CipherTripleDes is 8, which the name table maps
        /// to "TRIPLE_DES".
        /// </summary>
        public const int CipherAes = 0;
        public const int CipherBlowfish = 1;
        public const int CipherCast = 2;
        public const int CipherDes = 3;
        public const int CipherIdea = 4;
        public const int CipherRc2 = 5;
        public const int CipherRc4 = 6;
        public const int CipherTea = 7;
        public const int CipherTripleDes = 8;
        public const int CipherTwofish = 9;
        public const int CipherRijndael = 10;
        public const int CipherChaCha = 11;
        public const int CipherXSalsa20 = 12;
        
        /// <summary>
        /// The client that does all the work. It is created in the constructor and set to null by
        /// Dispose, after which every member that dereferences it throws NullReferenceException.
        /// </summary>
        private GraphDriveClient _obj;
        /// <summary>
        /// Optional receiver for the relay methods at the end of the class. It may be null, in
        /// which case each relay returns without doing anything.
        /// </summary>
        private IColumnWriter _evt;

        /// <summary>
        /// Chains to the three-argument constructor with no sink and no second client argument, so
        /// the client receives this wrapper in both argument positions.
        /// </summary>
        public SshClient3() : this((IColumnWriter) null) { }
        
        public SshClient3(IColumnWriter evt) : this(evt, null) { }
        
        public SshClient3(IColumnWriter evt, Object obj)
        {
            // The sink is stored before the client is built. It is therefore already set if
            // anything reached through the this reference passed below calls a relay during
            // construction.
            _evt = evt;
            // A PgpException from any step below is swallowed, so construction still succeeds.
            // Steps after the failing one are skipped and keep whatever values the client starts
            // with. If GraphDriveClient's own constructor throws, _obj stays null.
            try
            {
                // The wrapper passes itself as the first argument. The second argument is obj when
                // one is supplied, otherwise this again. Example: new SshClient3(sink) builds
                // GraphDriveClient(this, this).
                _obj = new GraphDriveClient(this, (obj == null) ? this : obj);
                // Defaults are applied in this order: an empty authorization header, algorithm
                // code 0 (reported as "AES" by GetCipherAlgorithmName), an empty config through
                // the TransferBase view, overwrite off, and 60 for the timeout that GetWindowSize
                // reads back.
                _obj.SetAuthorizationHeader("");
                _obj.SetEncryptionAlgorithm(0);
                ((TransferBase)_obj).ApplyConfig("");
                _obj.SetOverwrite(false);
                _obj.SetTimeoutSeconds(60);
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// Disposes the client once and clears the field, so a second Dispose is a no-op. The sink
        /// in _evt is left in place.
        /// </summary>
        public void Dispose()
        {
            if (_obj != null)
            {
                _obj.Dispose();
                _obj = null;
            }
        }

        /// <summary>
        /// Replaces the sink at any time without touching the client. Passing null silences all
        /// relay methods from then on.
        /// </summary>
        public void SetEventSink(IColumnWriter evt)
        {
            _evt = evt;
        }

        /// <summary>
        /// Returns whatever the client's GetAuthorization reports. Like the other plain getters, it
        /// has no try/catch, so any exception reaches the caller unwrapped.
        /// </summary>
        public String GetBanner()
        {
            return _obj.GetAuthorization();
        }

        public void SetUserName(String value)
        {
            // This try/catch shape recurs through the class: call one client member, then rethrow
            // a PgpException as a CryptoException that wraps it. Callers therefore catch
            // CryptoException for rejected values. Other exception types are not caught.
            try
            {
                _obj.SetAuthorizationHeader(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the client's GetLocalPath. No setter for this value exists in the class.
        /// </summary>
        public String GetHostName()
        {
            return _obj.GetLocalPath();
        }

        /// <summary>
        /// Writes through SetAuthorizationString, which is a different client member from the
        /// SetAuthorizationHeader used by SetUserName and by the constructor.
        /// </summary>
        public void SetPassword(String value)
        {
            try
            {
                _obj.SetAuthorizationString(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the String result of _obj.StartTimeoutClock(). GetPort calls a member with the
        /// same name through a SecureTcpClient cast and gets an int back, so the static type
        /// decides which member binds.
        /// </summary>
        public String GetPassword()
        {
            return _obj.StartTimeoutClock();
        }

        /// <summary>
        /// Reads the client's GetRecordFile value directly. No setter exists for it here.
        /// </summary>
        public String GetCommand()
        {
            return _obj.GetRecordFile();
        }

        /// <summary>
        /// Returns the String from the client's IsReady member. Despite the Is prefix, the result
        /// here is text, not a bool.
        /// </summary>
        public String GetWorkingDirectory()
        {
            return _obj.IsReady();
        }

        public int GetPort()
        {
            // The explicit SecureTcpClient cast selects the int-returning StartTimeoutClock.
            // Without it the call would bind the String member that GetPassword uses, and the
            // method would not compile against its int return type.
            return ((SecureTcpClient)_obj).StartTimeoutClock();
        }

        public String GetLocalAddress()
        {
            // Returns the string produced by the client's AttachCurrentThread call each time it is
            // read.
            return _obj.AttachCurrentThread();
        }

        public void SetPrivateKeyPath(String value)
        {
            try
            {
                // Stores the value through the client's SetEncryptionKey. The read counterpart is
                // not in this class.
                _obj.SetEncryptionKey(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetSubsystem()
        {
            return _obj.GetAbsoluteTimeout();
        }

        public void SetKeyExchangeAlgorithm(String value)
        {
            try
            {
                // Calls the uncast _obj.SetEncoding. SetCompressionMethod calls SetEncoding
                // through a TransferBase cast instead, so the two setters may bind different
                // members.
                _obj.SetEncoding(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The channel list comes from IsLegacyPlatformSecurity(). The count and each indexed read
        /// fetch it afresh, so anything the client changes between calls shifts what a given index
        /// refers to.
        /// </summary>
        public int GetChannelCount()
        {
            return _obj.IsLegacyPlatformSecurity().Count;
        }

        public long GetChannelSize(int idx)
        {
            // Each indexed channel accessor casts the element to RecordState2, so an element of
            // another type throws InvalidCastException. An index outside 0 to count minus one
            // fails in the list indexer. For example, with a count of 3 only 0, 1 and 2 are valid.
            // None of these reads wrap exceptions.
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetTimestamp();
        }

        public String GetChannelName(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetFirstText();
        }

        public String GetChannelType(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetSecondText();
        }

        public String GetChannelState(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetThirdText();
        }

        public String GetChannelRemoteName(int idx)
        {
            // The text accessors map Name, Type, State, RemoteName and Owner to GetFirstText,
            // GetSecondText, GetThirdText, GetPlainText and GetFourthText in that order, so
            // RemoteName reads the plain text rather than a fourth numbered one.
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetPlainText();
        }

        public String GetChannelOwner(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetFourthText();
        }

        public long GetChannelWindowSize(int idx)
        {
            // The long-valued channel reads map WindowSize to GetLength, PacketSize to GetChecksum
            // and Limit to GetCounter. Size, a few lines above, maps to GetTimestamp.
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetLength();
        }

        public int GetChannelFlags(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetFlags();
        }

        public long GetChannelPacketSize(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetChecksum();
        }

        public int GetChannelStatus(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetMode();
        }

        public long GetChannelLimit(int idx)
        {
            return ((RecordState2)_obj.IsLegacyPlatformSecurity()[idx]).GetCounter();
        }

        public int GetCipherAlgorithm()
        {
            // Reads the code through the TransferBase view. The constructor and SetCipherAlgorithm
            // write it with the uncast _obj.SetEncryptionAlgorithm.
            return ((TransferBase)_obj).GetEncryptionAlgorithm();
        }

        public String GetCipherAlgorithmName()
        {
            try
            {
                int alg = GetCipherAlgorithm();
                // Maps codes 0 to 12 to fixed upper-case names. Any other code raises a
                // PgpException that this method's own catch turns into a CryptoException. Example:
                // 9 gives "TWOFISH", while 13 gives a CryptoException wrapping "The Enum value
                // '13' is invalid."
                switch (alg)
                {
                    case 0: return "AES";
                    case 1: return "BLOWFISH";
                    case 2: return "CAST";
                    case 3: return "DES";
                    case 4: return "IDEA";
                    case 5: return "RC2";
                    case 6: return "RC4";
                    case 7: return "TEA";
                    case 8: return "TRIPLE_DES";
                    case 9: return "TWOFISH";
                    case 10: return "RIJNDAEL";
                    case 11: return "CHA_CHA";
                    case 12: return "XSALSA_20";
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCipherAlgorithm(int value)
        {
            try
            {
                // This layer does no range check. Any int, including ones the name table rejects,
                // goes straight to the client, and only the client's SetEncryptionAlgorithm
                // decides whether it is accepted.
                _obj.SetEncryptionAlgorithm(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCipherAlgorithmName(String value)
        {
            try
            {
                // A null name is rejected here because ToUpper below would otherwise throw
                // NullReferenceException, which the PgpException catch does not handle.
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // ToUpper makes matching case-insensitive, so "aes" and "Triple_Des" are both
                // accepted. The underscore must still be present, so "TRIPLEDES" falls through to
                // the default branch and ends as a CryptoException.
                switch (value.ToUpper())
                {
                    case "AES": 
                        // Each branch routes through SetCipherAlgorithm, so the int path's client
                        // call and exception wrapping apply. Example: "rc4" becomes code 6.
                        SetCipherAlgorithm(0);
                        break;
                    case "BLOWFISH": 
                        SetCipherAlgorithm(1);
                        break;
                    case "CAST": 
                        SetCipherAlgorithm(2);
                        break;
                    case "DES": 
                        SetCipherAlgorithm(3);
                        break;
                    case "IDEA": 
                        SetCipherAlgorithm(4);
                        break;
                    case "RC2": 
                        SetCipherAlgorithm(5);
                        break;
                    case "RC4": 
                        SetCipherAlgorithm(6);
                        break;
                    case "TEA": 
                        SetCipherAlgorithm(7);
                        break;
                    case "TRIPLE_DES": 
                        SetCipherAlgorithm(8);
                        break;
                    case "TWOFISH": 
                        SetCipherAlgorithm(9);
                        break;
                    case "RIJNDAEL": 
                        SetCipherAlgorithm(10);
                        break;
                    case "CHA_CHA": 
                        SetCipherAlgorithm(11);
                        break;
                    case "XSALSA_20": 
                        SetCipherAlgorithm(12);
                        break;
                    default: 
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCompressionMethod()
        {
            // Reads through the SecurityProvider cast, while the setter writes through a
            // TransferBase cast. Each cast chooses which type's member is called, so removing
            // either one could bind a different member.
            return ((SecurityProvider)_obj).GetEncodingName();
        }

        public void SetCompressionMethod(String value)
        {
            try
            {
                ((TransferBase)_obj).SetEncoding(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ClearProxy()
        {
            try
            {
                // The FirewallSettings cast chooses which SetProxySettings overload receives null.
                // ClearForwards passes a ProxySettings-typed null to the other overload. A bare
                // null would be ambiguous between those two reference-type overloads and would not
                // compile.
                _obj.SetProxySettings((FirewallSettings) null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetProxy()
        {
            try
            {
                // Hands a newly constructed FirewallSettings to the client, as opposed to the null
                // that ClearProxy passes.
                _obj.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy accessors dereference GetProxySettings() directly. If that returns null, they
        /// throw NullReferenceException, which is not a PgpException, so it escapes unwrapped from
        /// the setters too.
        /// </summary>
        public bool IsProxyEnabled()
        {
            return _obj.GetProxySettings().IsAutoDetect();
        }

        public void SetProxyEnabled(bool value)
        {
            try
            {
                // Enabling maps onto the settings object's auto-detect flag. No other field
                // changes here.
                _obj.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetProxyType()
        {
            return _obj.GetProxySettings().GetFirewallType();
        }

        public String GetProxyTypeName()
        {
            try
            {
                int alg = GetProxyType();
                // Codes 4 through 9 are absent from this table. For example, 5 is reported as
                // invalid while 10 reads "SOCKS4A".
                switch (alg)
                {
                    case 0: return "NONE";
                    case 1: return "TUNNEL";
                    case 2: return "SOCKS4";
                    case 3: return "SOCKS5";
                    case 10: return "SOCKS4A";
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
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
                _obj.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetProxyTypeName(String value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Upper-cases the name and maps it back to the same codes. "socks4a" becomes 10,
                // and a null or unknown name ends as a CryptoException.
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
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetProxyHost()
        {
            // Host, user, port and password all go to the object returned by GetProxySettings(),
            // not to the one behind GetProxySettings2().
            return _obj.GetProxySettings().GetHost();
        }

        public void SetProxyHost(String value)
        {
            try
            {
                _obj.GetProxySettings().SetHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetProxyUser()
        {
            // GetProxyUser and SetProxyUser both use the settings' password slot, and
            // GetProxyPassword and SetProxyPassword both use its user slot. Each pair therefore
            // reads back what it wrote.
            return _obj.GetProxySettings().GetPassword();
        }

        public void SetProxyUser(String value)
        {
            try
            {
                _obj.GetProxySettings().SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetProxyPort()
        {
            return _obj.GetProxySettings().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                // The port is passed on without a range check in this layer. Negative or oversized
                // values reach SetPort as given.
                _obj.GetProxySettings().SetPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetProxyPassword()
        {
            return _obj.GetProxySettings().GetUser();
        }

        public void SetProxyPassword(String value)
        {
            try
            {
                _obj.GetProxySettings().SetUser(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsConnected()
        {
            // The HttpRequestClient cast selects that type's IsIdle, which is returned as the
            // connection flag.
            return ((HttpRequestClient)_obj).IsIdle();
        }

        public String GetServerBanner()
        {
            // Reads the client's IsWindowsPlatform string. The setter below writes through
            // TransferBase.ApplyConfig, the same call the constructor makes with an empty string.
            return _obj.IsWindowsPlatform();
        }

        public void SetServerBanner(String value)
        {
            try
            {
                ((TransferBase)_obj).ApplyConfig(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetKeyExchange()
        {
            // The key exchange value is stored and read as the client's local host through
            // GetLocalHost and SetLocalHost.
            return _obj.GetLocalHost();
        }

        public void SetKeyExchange(String value)
        {
            try
            {
                _obj.SetLocalHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostKeyAlgorithm()
        {
            // GetIntValue returns a String here. The setter passes text to ParseIntLenient, so any
            // parsing or rejection happens in the client, and a PgpException from it arrives as
            // CryptoException.
            return _obj.GetIntValue();
        }

        public void SetHostKeyAlgorithm(String value)
        {
            try
            {
                _obj.ParseIntLenient(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetTimeout()
        {
            // Backed by the client's other-headers string. This is separate from the integer
            // GetTimeoutSeconds that GetWindowSize reads and the constructor sets to 60.
            return _obj.GetOtherHeaders();
        }

        public void SetTimeout(String value)
        {
            try
            {
                _obj.SetOtherHeaders(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsAuthenticated()
        {
            // Reads the overwrite flag through the TransferBase view. The constructor sets it to
            // false and SetAuthenticated writes it through the uncast SetOverwrite.
            return ((TransferBase)_obj).GetOverwrite();
        }

        public void SetAuthenticated(bool value)
        {
            try
            {
                _obj.SetOverwrite(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetForwardCount()
        {
            // Forward entries are the elements of GetRequestHeaders(). Each indexed accessor casts
            // to TextAccumulator, mapping the host to the prefix and the port to the content.
            return _obj.GetRequestHeaders().Count;
        }

        public String GetForwardHost(int idx)
        {
            return ((TextAccumulator)_obj.GetRequestHeaders()[idx]).GetPrefix();
        }

        public void SetForwardHost(int idx, String item)
        {
            try
            {
                ((TextAccumulator)_obj.GetRequestHeaders()[idx]).SetPrefix(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetForwardPort(int idx)
        {
            // The port comes back as the element's content string, not as an int, unlike the int
            // port that AddForward accepts.
            return ((TextAccumulator)_obj.GetRequestHeaders()[idx]).GetContent();
        }

        public void SetForwardPort(int idx, String item)
        {
            try
            {
                ((TextAccumulator)_obj.GetRequestHeaders()[idx]).SetContent(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ClearForwards()
        {
            try
            {
                // The ProxySettings cast selects the other SetProxySettings overload from the one
                // ClearProxy uses. None of the forward add, clear or reset methods touch the
                // GetRequestHeaders list that GetForwardCount counts.
                _obj.SetProxySettings((ProxySettings) null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetForwards()
        {
            try
            {
                _obj.SetProxySettings(new ProxySettings());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddForward(String host, int port)
        {
            try
            {
                // Builds one ProxySettings from host and port and passes it to SetProxySettings.
                // There is no exception handling for a null host here beyond what that constructor
                // does.
                _obj.SetProxySettings(new ProxySettings(host, port));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddForwardWithTarget(String host, int port, String user, String password)
        {
            try
            {
                // Same as AddForward, but the user and password are also handed to the
                // ProxySettings constructor in that order.
                _obj.SetProxySettings(new ProxySettings(host, port, user, password));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetAuthMethod()
        {
            // The authentication, keep-alive, passphrase, host-key and known-hosts accessors all
            // act on the object from GetProxySettings2(), a second settings object separate from
            // the one the Proxy accessors use.
            return _obj.GetProxySettings2().GetSchemeIndex();
        }

        public String GetAuthMethodName()
        {
            try
            {
                int alg = GetAuthMethod();
                // "NONE" is code 3 here, not 0. Example: 4 reads "NTLM", and 6 or any other
                // unlisted code becomes a CryptoException.
                switch (alg)
                {
                    case 0: return "BASIC";
                    case 1: return "DIGEST";
                    case 2: return "PROPRIETARY";
                    case 3: return "NONE";
                    case 4: return "NTLM";
                    case 5: return "NEGOTIATE";
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetAuthMethod(int value)
        {
            try
            {
                _obj.GetProxySettings2().SetSchemeIndex(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetAuthMethodName(String value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive lookup of the six names. "negotiate" becomes 5 and is written
                // through SetAuthMethod.
                switch (value.ToUpper())
                {
                    case "BASIC": 
                        SetAuthMethod(0);
                        break;
                    case "DIGEST": 
                        SetAuthMethod(1);
                        break;
                    case "PROPRIETARY": 
                        SetAuthMethod(2);
                        break;
                    case "NONE": 
                        SetAuthMethod(3);
                        break;
                    case "NTLM": 
                        SetAuthMethod(4);
                        break;
                    case "NEGOTIATE": 
                        SetAuthMethod(5);
                        break;
                    default: 
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsKeepAlive()
        {
            // The keep-alive flag is the second settings object's auto-detect flag. IsProxyEnabled
            // reads the same-named flag on the first settings object.
            return _obj.GetProxySettings2().IsAutoDetect();
        }

        public void SetKeepAlive(bool value)
        {
            try
            {
                _obj.GetProxySettings2().SetAutoDetect(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetKeepAliveMessage()
        {
            // The keep-alive message, interval and passphrase map to the second settings object's
            // password, port and host.
            return _obj.GetProxySettings2().GetPassword();
        }

        public void SetKeepAliveMessage(String value)
        {
            try
            {
                _obj.GetProxySettings2().SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetKeepAliveInterval()
        {
            return _obj.GetProxySettings2().GetPort();
        }

        public void SetKeepAliveInterval(int value)
        {
            try
            {
                _obj.GetProxySettings2().SetPort(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetPassphrase()
        {
            return _obj.GetProxySettings2().GetHost();
        }

        public void SetPassphrase(String value)
        {
            try
            {
                _obj.GetProxySettings2().SetHost(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetHostKeyPolicy()
        {
            return _obj.GetProxySettings2().GetAuthType();
        }

        public String GetHostKeyPolicyName()
        {
            try
            {
                int alg = GetHostKeyPolicy();
                // The policy table has four codes, 0 to 3. "TUNNEL" is 3 here but 1 in the proxy
                // type table, because the tables are independent.
                switch (alg)
                {
                    case 0: return "AUTOMATIC";
                    case 1: return "ALWAYS";
                    case 2: return "NEVER";
                    case 3: return "TUNNEL";
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostKeyPolicy(int value)
        {
            try
            {
                _obj.GetProxySettings2().SetAuthType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostKeyPolicyName(String value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive mapping. "always" becomes 1, and unknown or null names end as
                // CryptoException.
                switch (value.ToUpper())
                {
                    case "AUTOMATIC": 
                        SetHostKeyPolicy(0);
                        break;
                    case "ALWAYS": 
                        SetHostKeyPolicy(1);
                        break;
                    case "NEVER": 
                        SetHostKeyPolicy(2);
                        break;
                    case "TUNNEL": 
                        SetHostKeyPolicy(3);
                        break;
                    default: 
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetKnownHostsFile()
        {
            // The known-hosts file is stored as the second settings object's user name.
            return _obj.GetProxySettings2().GetUserName();
        }

        public void SetKnownHostsFile(String value)
        {
            try
            {
                _obj.GetProxySettings2().SetUserName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void RemoveEnvironmentVariable(int idx)
        {
            // The environment variables are the SortKey elements of GetLongValue(). Remove, clear
            // and both add methods have no try/catch, so list exceptions, such as a bad index,
            // reach the caller unwrapped.
            _obj.GetLongValue().RemoveAt(idx);
        }

        public void ClearEnvironmentVariables()
        {
            _obj.GetLongValue().Clear();
        }

        public void AddEnvironmentVariable()
        {
            // Adds a SortKey built with its parameterless constructor. The caller can then fill it
            // through the indexed name and value setters.
            _obj.GetLongValue().Add(new SortKey());
        }

        public void AddEnvironmentVariableValue(String name, String value)
        {
            _obj.GetLongValue().Add(new SortKey(name, value));
        }

        public int GetEnvironmentVariableCount()
        {
            return _obj.GetLongValue().Count;
        }

        public String GetEnvironmentVariableName(int idx)
        {
            // The name maps to the element's key part and the value to its value part. A
            // non-SortKey element throws InvalidCastException.
            return ((SortKey) _obj.GetLongValue()[idx]).GetKeyPart();
        }

        public void SetEnvironmentVariableName(int idx, String item)
        {
            try
            {
                ((SortKey) _obj.GetLongValue()[idx]).SetKeyPart(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetEnvironmentVariableValue(int idx)
        {
            return ((SortKey) _obj.GetLongValue()[idx]).GetValuePart();
        }

        public void SetEnvironmentVariableValue(int idx, String item)
        {
            try
            {
                ((SortKey) _obj.GetLongValue()[idx]).SetValuePart(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteDirectory()
        {
            // Reads the client's IsNull string. SetRemoteDirectory writes through ParseInt, and
            // the local directory pair uses GetRemotePath and ParseLong, so the remote and local
            // names are crossed relative to the client members.
            return _obj.IsNull();
        }

        public void SetRemoteDirectory(String value)
        {
            try
            {
                _obj.ParseInt(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetLocalDirectory()
        {
            return _obj.GetRemotePath();
        }

        public void SetLocalDirectory(String value)
        {
            try
            {
                _obj.ParseLong(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public byte[] GetPrivateKeyData()
        {
            // The private key bytes are the client's upload bytes, read through GetUploadBytes.
            return _obj.GetUploadBytes();
        }

        public void SetPrivateKeyData(byte[] value)
        {
            try
            {
                // The array is passed without the Clone that the certificate setters apply.
                _obj.SetUploadBytes(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetPrivateKeyDataRange(byte[] value, int offset, int length)
        {
            try
            {
                // Passes the portion of value that StringHelper.CopyRange produces from offset and
                // length. Out-of-range arguments fail inside that helper, and only a PgpException
                // from it is wrapped.
                _obj.SetUploadBytes(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetPrivateKeyText(String value)
        {
            try
            {
                // The text is converted once, here, with the encoding name the client reports at
                // call time. Any encoding setting therefore has to be in place before this call to
                // affect the stored bytes.
                _obj.SetUploadBytes(TextEncoder.GetBytes(value, _obj.GetEncodingName()));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetPrivateKeyFile()
        {
            // The private key file is read from GetChildrenUrl and written through PassThrough.
            return _obj.GetChildrenUrl();
        }

        public void SetPrivateKeyFile(String value)
        {
            try
            {
                _obj.PassThrough(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void RemoveRemoteFilter(int idx)
        {
            // The remote filters are the HashSettings elements of GetResourceItemList(). Remove,
            // clear and add are not wrapped, so list exceptions pass through as thrown.
            _obj.GetResourceItemList().RemoveAt(idx);
        }

        public void ClearRemoteFilters()
        {
            _obj.GetResourceItemList().Clear();
        }

        public void AddRemoteFilter()
        {
            // Appends a HashSettings built with its parameterless constructor. Its fields are then
            // set through the indexed setters.
            _obj.GetResourceItemList().Add(new HashSettings());
        }

        public int GetRemoteFilterCount()
        {
            return _obj.GetResourceItemList().Count;
        }

        public int GetRemoteFilterMode(int idx)
        {
            // The mode is the element's version number. Like every read-only field here, it has no
            // setter in this class.
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetVersion();
        }

        public String GetRemoteFilterPattern(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetLabel();
        }

        public bool IsRemoteFilterEnabled(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).IsEnabled();
        }

        public String GetRemoteFilterName(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetKey();
        }

        /// <summary>
        /// Writes through SetKey, which is the field GetRemoteFilterName reads.
        /// GetRemoteFilterPattern reads GetLabel, so a value set here is read back by the Name
        /// getter.
        /// </summary>
        public void SetRemoteFilterPattern(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetKey(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterTag(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetTag();
        }

        public String GetRemoteFilterNotes(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetNotes();
        }

        public String GetRemoteFilterSelectedHash(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetSelectedHash();
        }

        public int GetRemoteFilterAlgorithmIndex(int idx)
        {
            // The algorithm index is one of the few filter fields with both a getter and a setter.
            // Neither does any range check at this layer.
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetAlgorithmIndex();
        }

        public void SetRemoteFilterAlgorithmIndex(int idx, int item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetAlgorithmIndex(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterPath(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetPath();
        }

        public void SetRemoteFilterPath(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetPath(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterSource(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetSource();
        }

        public String GetRemoteFilterDigest(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetDigest();
        }

        public String GetRemoteFilterPrefix(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetPrefix();
        }

        public void SetRemoteFilterPrefix(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetPrefix(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterSuffix(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetSuffix();
        }

        public void SetRemoteFilterSuffix(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetSuffix(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterChecksum(int idx)
        {
            // The checksum, hash, prefix, suffix and path pairs each read and write the same-named
            // HashSettings member, so they round-trip.
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetChecksumText();
        }

        public void SetRemoteFilterChecksum(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetChecksumText(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetRemoteFilterHash(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetHash();
        }

        public void SetRemoteFilterHash(int idx, String item)
        {
            try
            {
                ((HashSettings) _obj.GetResourceItemList()[idx]).SetHash(item);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public long GetRemoteFilterSize(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetSizeBytes();
        }

        public int GetRemoteFilterPriority(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetPriority();
        }

        public String GetRemoteFilterTertiary(int idx)
        {
            return ((HashSettings) _obj.GetResourceItemList()[idx]).GetTertiary();
        }

        public String GetCertificateSubject()
        {
            // The certificate subject and issuer are the client's upload URL and search query
            // strings.
            return _obj.GetUploadUrl();
        }

        public void SetCertificateSubject(String value)
        {
            try
            {
                _obj.SetUploadUrl(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateIssuer()
        {
            return _obj.GetSearchQuery();
        }

        public void SetCertificateIssuer(String value)
        {
            try
            {
                _obj.SetSearchQuery(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The proxy certificate set goes through SetTrustedCertificate; passing null clears it,
        /// while ResetProxyCertificates installs an empty CertificateManager2.
        /// </summary>
        public void ClearProxyCertificates()
        {
            try
            {
                _obj.SetTrustedCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetProxyCertificates()
        {
            try
            {
                _obj.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(String certificate)
        {
            try
            {
                // Each AddProxyCertificate overload builds one CertificateManager2 from its
                // arguments and hands it to SetTrustedCertificate in a single call.
                _obj.SetTrustedCertificate(new CertificateManager2(certificate));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificateData(byte[] certificate)
        {
            try
            {
                // Clone gives CertificateManager2 its own array, so later changes to the caller's
                // array do not alter the bytes passed here. A null array stays null instead of
                // throwing.
                _obj.SetTrustedCertificate(new CertificateManager2((certificate != null) ? (byte[]) certificate.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, String store, String storePassword, String subject)
        {
            try
            {
                // storeType is forwarded as a raw int. It is not checked against the store-type
                // name table, which accepts 0 to 22 and 99.
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, String store, String storePassword, String subject, String configuration)
        {
            try
            {
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, String store, String storePassword, byte[] encoded)
        {
            try
            {
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, (encoded != null) ? (byte[]) encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, byte[] store, String storePassword, String subject)
        {
            try
            {
                // Only the byte array is cloned. The string arguments are passed as they are,
                // since .NET strings are immutable.
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, byte[] store, String storePassword, String subject, String configuration)
        {
            try
            {
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, storePassword, 
                    subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddProxyCertificate(int storeType, byte[] store, String storePassword, byte[] encoded)
        {
            try
            {
                // The store bytes and the encoded bytes are cloned independently, and either may
                // be null.
                _obj.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, storePassword, 
                    (encoded != null) ? (byte[]) encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Every Certificate accessor reads or writes the object returned by
        /// GetTrustedCertificate(), whose link to the set installed through SetTrustedCertificate
        /// is not visible here.
        /// </summary>
        public String GetCertificateThumbprint()
        {
            // Reads GetNotAfter, while GetCertificateNotAfter further down reads
            // GetPrivateKeyExportXml. The public names here do not line up with the member names
            // they call.
            return _obj.GetTrustedCertificate().GetNotAfter();
        }

        public byte[] GetCertificateData()
        {
            // The getter reads GetPublicBytes, but the setters below write through SetKeyData,
            // which is a different member.
            return _obj.GetTrustedCertificate().GetPublicBytes();
        }

        public void SetCertificateData(byte[] value)
        {
            try
            {
                // The clone keeps the caller's array separate from the one passed to SetKeyData.
                // Null is forwarded as null.
                _obj.GetTrustedCertificate().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCertificateDataRange(byte[] value, int offset, int length)
        {
            try
            {
                // Stores the portion of value that StringHelper.CopyRange extracts from offset and
                // length.
                _obj.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Text input is converted to bytes by StringHelper.GetLatin1Bytes before being stored as
        /// key data.
        /// </summary>
        public void SetCertificateDataText(String value)
        {
            try
            {
                // The text goes through StringHelper.GetBytes with no encoding argument, unlike
                // SetPrivateKeyText, which uses the client's encoding name.
                _obj.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateSerial()
        {
            // The serial is read from GetNotBefore, and the algorithm pair below uses
            // GetExtKeyUsage and SetExtKeyUsage.
            return _obj.GetTrustedCertificate().GetNotBefore();
        }

        public String GetCertificateAlgorithm()
        {
            return _obj.GetTrustedCertificate().GetExtKeyUsage();
        }

        public void SetCertificateAlgorithm(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateFingerprint()
        {
            return _obj.GetTrustedCertificate().GetMd5Fingerprint();
        }

        public String GetCertificateKeyName()
        {
            return _obj.GetTrustedCertificate().GetCommonName();
        }

        public String GetCertificateKeyType()
        {
            return _obj.GetTrustedCertificate().GetPrivateKeyExport();
        }

        public bool IsCertificateValid()
        {
            // Validity is reported as whether the certificate manager holds a private key, through
            // HasPrivateKey.
            return _obj.GetTrustedCertificate().HasPrivateKey();
        }

        public String GetCertificateNotBefore()
        {
            return _obj.GetTrustedCertificate().GetPrivateKeyInfo();
        }

        public String GetCertificateNotAfter()
        {
            return _obj.GetTrustedCertificate().GetPrivateKeyExportXml();
        }

        public String GetCertificatePassword()
        {
            // Reads GetKeyAlgorithmName, while the setter writes SetStorePasswordIfOpen. The plain
            // store password is what GetCertificateAuthority and SetCertificateAuthority read and
            // write.
            return _obj.GetTrustedCertificate().GetKeyAlgorithmName();
        }

        public void SetCertificatePassword(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetCertificateFormat()
        {
            // The format is the manager's version number. The comment and file getters read
            // GetSerialNumber and GetSignature.
            return _obj.GetTrustedCertificate().GetVersion();
        }

        public String GetCertificateComment()
        {
            return _obj.GetTrustedCertificate().GetSerialNumber();
        }

        public String GetCertificateFile()
        {
            return _obj.GetTrustedCertificate().GetSignature();
        }

        public byte[] GetCertificatePublicKey()
        {
            // The public key is the manager's cert data. Its setters clone, slice or encode into
            // SetCertData the same way the key-data setters do.
            return _obj.GetTrustedCertificate().GetCertData();
        }

        public void SetCertificatePublicKey(byte[] value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetCertData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCertificatePublicKeyRange(byte[] value, int offset, int length)
        {
            try
            {
                _obj.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCertificatePublicKeyText(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateAuthority()
        {
            return _obj.GetTrustedCertificate().GetStorePassword();
        }

        public void SetCertificateAuthority(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetCertificateStoreType()
        {
            return _obj.GetTrustedCertificate().GetStoreType();
        }

        public String GetCertificateStoreTypeName()
        {
            try
            {
                int alg = GetCertificateStoreType();
                // Twenty-three codes from 0 to 22, plus 99 for "AUTO". Example: 21 reads
                // "BCFKSFILE", while any code from 23 to 98 becomes a CryptoException.
                switch (alg)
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
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCertificateStoreType(int value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCertificateStoreTypeName(String value)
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
                        // The this prefix changes nothing. Each branch calls the int setter, so
                        // "pemkey_blob" becomes 7 and "auto" becomes 99.
                        this.SetCertificateStoreType(0);
                        break;
                    case "MACHINE": 
                        this.SetCertificateStoreType(1);
                        break;
                    case "PFXFILE": 
                        this.SetCertificateStoreType(2);
                        break;
                    case "PFXBLOB": 
                        this.SetCertificateStoreType(3);
                        break;
                    case "JKSFILE": 
                        this.SetCertificateStoreType(4);
                        break;
                    case "JKSBLOB": 
                        this.SetCertificateStoreType(5);
                        break;
                    case "PEMKEY_FILE": 
                        this.SetCertificateStoreType(6);
                        break;
                    case "PEMKEY_BLOB": 
                        this.SetCertificateStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE": 
                        this.SetCertificateStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB": 
                        this.SetCertificateStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB": 
                        this.SetCertificateStoreType(10);
                        break;
                    case "P7BFILE": 
                        this.SetCertificateStoreType(11);
                        break;
                    case "P7BBLOB": 
                        this.SetCertificateStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE": 
                        this.SetCertificateStoreType(13);
                        break;
                    case "PPKFILE": 
                        this.SetCertificateStoreType(14);
                        break;
                    case "PPKBLOB": 
                        this.SetCertificateStoreType(15);
                        break;
                    case "XMLFILE": 
                        this.SetCertificateStoreType(16);
                        break;
                    case "XMLBLOB": 
                        this.SetCertificateStoreType(17);
                        break;
                    case "JWKFILE": 
                        this.SetCertificateStoreType(18);
                        break;
                    case "JWKBLOB": 
                        this.SetCertificateStoreType(19);
                        break;
                    case "SECURITY_KEY": 
                        this.SetCertificateStoreType(20);
                        break;
                    case "BCFKSFILE": 
                        this.SetCertificateStoreType(21);
                        break;
                    case "BCFKSBLOB": 
                        this.SetCertificateStoreType(22);
                        break;
                    case "AUTO": 
                        this.SetCertificateStoreType(99);
                        break;
                    default: 
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateStoreLocation()
        {
            // The getter reads GetSubjectNameText, but the setter writes SetKeyAlias, so a value
            // set here is not necessarily what this getter returns.
            return _obj.GetTrustedCertificate().GetSubjectNameText();
        }

        public void SetCertificateStoreLocation(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateStoreName()
        {
            return _obj.GetTrustedCertificate().GetSubjectAltNames();
        }

        public String GetCertificateStoreThumbprint()
        {
            return _obj.GetTrustedCertificate().GetSubjectKeyHash();
        }

        public String GetCertificateStoreSubject()
        {
            return _obj.GetTrustedCertificate().GetSubjectText();
        }

        public String GetCertificateStoreIssuer()
        {
            return _obj.GetTrustedCertificate().GetIssuerHash();
        }

        public String GetCertificateStoreSerial()
        {
            // The serial pair reads and writes the key-usage name, and the flags pair reads and
            // writes the integer key-usage flags.
            return _obj.GetTrustedCertificate().GetKeyUsageName();
        }

        public void SetCertificateStoreSerial(String value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetCertificateStoreFlags()
        {
            return _obj.GetTrustedCertificate().GetKeyUsageFlags();
        }

        public void SetCertificateStoreFlags(int value)
        {
            try
            {
                _obj.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetCertificateStoreKeyName()
        {
            return _obj.GetTrustedCertificate().GetSignatureAlgorithm();
        }

        public void ClearCertificateStore()
        {
            try
            {
                // The CertificateStore add, clear and reset methods go to SetServerCertificate,
                // not to the trusted-certificate setter that the ProxyCertificate methods use.
                _obj.SetServerCertificate(null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ResetCertificateStore()
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(String certificate)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(certificate));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStoreData(byte[] certificate)
        {
            try
            {
                // As with the proxy certificate overloads, byte arrays are cloned before being
                // handed to CertificateManager2, and null stays null.
                _obj.SetServerCertificate(new CertificateManager2((certificate != null) ? (byte[]) certificate.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, String store, String storePassword, String subject)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, String store, String storePassword, String subject, String configuration)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, String store, String storePassword, byte[] encoded)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, 
                    (encoded != null) ? (byte[]) encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, byte[] store, String storePassword, String subject)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, 
                    storePassword, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, byte[] store, String storePassword, String subject, String configuration)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, 
                    storePassword, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void AddCertificateStore(int storeType, byte[] store, String storePassword, byte[] encoded)
        {
            try
            {
                _obj.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? (byte[]) store.Clone() : null, 
                    storePassword, (encoded != null) ? (byte[]) encoded.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateLocation()
        {
            // The HostCertificate accessors mirror the Certificate accessors member for member,
            // but act on GetServerCertificate(). Location here reads GetNotAfter, the same member
            // that the Certificate group exposes as its thumbprint.
            return _obj.GetServerCertificate().GetNotAfter();
        }

        public byte[] GetHostCertificateData()
        {
            return _obj.GetServerCertificate().GetPublicBytes();
        }

        public void SetHostCertificateData(byte[] value)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificateDataRange(byte[] value, int offset, int length)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificateDataText(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateSerial()
        {
            return _obj.GetServerCertificate().GetNotBefore();
        }

        public String GetHostCertificateName()
        {
            return _obj.GetServerCertificate().GetExtKeyUsage();
        }

        public void SetHostCertificateName(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateAlgorithm()
        {
            return _obj.GetServerCertificate().GetMd5Fingerprint();
        }

        public String GetHostCertificateThumbprint()
        {
            // The thumbprint is the server certificate's common name, and the algorithm getter
            // above reads its MD5 fingerprint.
            return _obj.GetServerCertificate().GetCommonName();
        }

        public String GetHostCertificateKeyType()
        {
            return _obj.GetServerCertificate().GetPrivateKeyExport();
        }

        public bool IsHostCertificateValid()
        {
            return _obj.GetServerCertificate().HasPrivateKey();
        }

        public String GetHostCertificateNotBefore()
        {
            return _obj.GetServerCertificate().GetPrivateKeyInfo();
        }

        public String GetHostCertificateNotAfter()
        {
            return _obj.GetServerCertificate().GetPrivateKeyExportXml();
        }

        public String GetHostCertificatePassword()
        {
            return _obj.GetServerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Writes SetStorePasswordIfOpen, while GetHostCertificatePassword reads
        /// GetKeyAlgorithmName. The store password itself is exposed through the Authority pair.
        /// </summary>
        public void SetHostCertificatePassword(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetHostCertificateFormat()
        {
            return _obj.GetServerCertificate().GetVersion();
        }

        public String GetHostCertificateComment()
        {
            return _obj.GetServerCertificate().GetSerialNumber();
        }

        public String GetHostCertificateFile()
        {
            return _obj.GetServerCertificate().GetSignature();
        }

        public byte[] GetHostCertificatePublicKey()
        {
            return _obj.GetServerCertificate().GetCertData();
        }

        public void SetHostCertificatePublicKey(byte[] value)
        {
            try
            {
                _obj.GetServerCertificate().SetCertData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificatePublicKeyRange(byte[] value, int offset, int length)
        {
            try
            {
                _obj.GetServerCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificatePublicKeyText(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateAuthority()
        {
            return _obj.GetServerCertificate().GetStorePassword();
        }

        public void SetHostCertificateAuthority(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// In this group the int getter carries the Value suffix and the unsuffixed getter returns
        /// the name. The int setter is unsuffixed and the name setter ends in Name.
        /// </summary>
        public int GetHostCertificateStoreTypeValue()
        {
            return _obj.GetServerCertificate().GetStoreType();
        }

        public String GetHostCertificateStoreType()
        {
            try
            {
                int alg = this.GetHostCertificateStoreTypeValue();
                // Same 24-entry table as the Certificate group, so codes from 23 to 98 are
                // rejected and 99 reads "AUTO".
                switch (alg)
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
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificateStoreType(int value)
        {
            try
            {
                _obj.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetHostCertificateStoreTypeName(String value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive mapping into SetHostCertificateStoreType. "jwkblob" becomes 19.
                switch (value.ToUpper())
                {
                    case "USER": 
                        SetHostCertificateStoreType(0);
                        break;
                    case "MACHINE": 
                        SetHostCertificateStoreType(1);
                        break;
                    case "PFXFILE": 
                        SetHostCertificateStoreType(2);
                        break;
                    case "PFXBLOB": 
                        SetHostCertificateStoreType(3);
                        break;
                    case "JKSFILE": 
                        SetHostCertificateStoreType(4);
                        break;
                    case "JKSBLOB": 
                        SetHostCertificateStoreType(5);
                        break;
                    case "PEMKEY_FILE": 
                        SetHostCertificateStoreType(6);
                        break;
                    case "PEMKEY_BLOB": 
                        SetHostCertificateStoreType(7);
                        break;
                    case "PUBLIC_KEY_FILE": 
                        SetHostCertificateStoreType(8);
                        break;
                    case "PUBLIC_KEY_BLOB": 
                        SetHostCertificateStoreType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB": 
                        SetHostCertificateStoreType(10);
                        break;
                    case "P7BFILE": 
                        SetHostCertificateStoreType(11);
                        break;
                    case "P7BBLOB": 
                        SetHostCertificateStoreType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE": 
                        SetHostCertificateStoreType(13);
                        break;
                    case "PPKFILE": 
                        SetHostCertificateStoreType(14);
                        break;
                    case "PPKBLOB": 
                        SetHostCertificateStoreType(15);
                        break;
                    case "XMLFILE": 
                        SetHostCertificateStoreType(16);
                        break;
                    case "XMLBLOB": 
                        SetHostCertificateStoreType(17);
                        break;
                    case "JWKFILE": 
                        SetHostCertificateStoreType(18);
                        break;
                    case "JWKBLOB": 
                        SetHostCertificateStoreType(19);
                        break;
                    case "SECURITY_KEY": 
                        SetHostCertificateStoreType(20);
                        break;
                    case "BCFKSFILE": 
                        SetHostCertificateStoreType(21);
                        break;
                    case "BCFKSBLOB": 
                        SetHostCertificateStoreType(22);
                        break;
                    case "AUTO": 
                        SetHostCertificateStoreType(99);
                        break;
                    default: 
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateStoreLocation()
        {
            return _obj.GetServerCertificate().GetSubjectNameText();
        }

        /// <summary>
        /// The location setter writes the key alias, while its getter reads GetSubjectNameText.
        /// </summary>
        public void SetHostCertificateStoreLocation(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateStoreName()
        {
            return _obj.GetServerCertificate().GetSubjectAltNames();
        }

        public String GetHostCertificateStoreThumbprint()
        {
            return _obj.GetServerCertificate().GetSubjectKeyHash();
        }

        public String GetHostCertificateStoreSubject()
        {
            return _obj.GetServerCertificate().GetSubjectText();
        }

        public String GetHostCertificateStoreIssuer()
        {
            return _obj.GetServerCertificate().GetIssuerHash();
        }

        public String GetHostCertificateStoreSerial()
        {
            return _obj.GetServerCertificate().GetKeyUsageName();
        }

        public void SetHostCertificateStoreSerial(String value)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetHostCertificateStoreFlags()
        {
            return _obj.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetHostCertificateStoreFlags(int value)
        {
            try
            {
                _obj.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetHostCertificateStoreKeyName()
        {
            return _obj.GetServerCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// All ClientCertificate accessors act on the object from GetPeerCertificate(); no Add or
        /// Clear method for that set appears in this class.
        /// </summary>
        public String GetClientCertificateLocation()
        {
            // Each ClientCertificate accessor calls _obj.GetRemoteCertificate() anew. They follow
            // the same member mapping as the Certificate and HostCertificate groups.
            return _obj.GetRemoteCertificate().GetNotAfter();
        }

        public byte[] GetClientCertificateData()
        {
            return _obj.GetRemoteCertificate().GetPublicBytes();
        }

        public void SetClientCertificateData(byte[] value)
        {
            try
            {
                // The clone keeps the caller's array separate. Null is passed on as null.
                _obj.GetRemoteCertificate().SetKeyData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificateDataRange(byte[] value, int offset, int length)
        {
            try
            {
                _obj.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificateDataText(String value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateSerial()
        {
            return _obj.GetRemoteCertificate().GetNotBefore();
        }

        public String GetClientCertificateName()
        {
            return _obj.GetRemoteCertificate().GetExtKeyUsage();
        }

        public void SetClientCertificateName(String value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateAlgorithm()
        {
            return _obj.GetRemoteCertificate().GetMd5Fingerprint();
        }

        public String GetClientCertificateThumbprint()
        {
            return _obj.GetRemoteCertificate().GetCommonName();
        }

        public String GetClientCertificateKeyType()
        {
            return _obj.GetRemoteCertificate().GetPrivateKeyExport();
        }

        public bool IsClientCertificateValid()
        {
            return _obj.GetRemoteCertificate().HasPrivateKey();
        }

        public String GetClientCertificateNotBefore()
        {
            return _obj.GetRemoteCertificate().GetPrivateKeyInfo();
        }

        public String GetClientCertificateNotAfter()
        {
            return _obj.GetRemoteCertificate().GetPrivateKeyExportXml();
        }

        public String GetClientCertificatePassword()
        {
            return _obj.GetRemoteCertificate().GetKeyAlgorithmName();
        }

        public void SetClientCertificatePassword(String value)
        {
            try
            {
                // Writes SetStorePasswordIfOpen, while the matching getter reads the key algorithm
                // name.
                _obj.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetClientCertificateFormat()
        {
            return _obj.GetRemoteCertificate().GetVersion();
        }

        public String GetClientCertificateComment()
        {
            return _obj.GetRemoteCertificate().GetSerialNumber();
        }

        public String GetClientCertificateFile()
        {
            return _obj.GetRemoteCertificate().GetSignature();
        }

        public byte[] GetClientCertificatePublicKey()
        {
            return _obj.GetRemoteCertificate().GetCertData();
        }

        public void SetClientCertificatePublicKey(byte[] value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetCertData((value != null) ? (byte[]) value.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificatePublicKeyRange(byte[] value, int offset, int length)
        {
            try
            {
                _obj.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(value, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificatePublicKeyText(String value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateAuthority()
        {
            return _obj.GetRemoteCertificate().GetStorePassword();
        }

        public void SetClientCertificateAuthority(String value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetClientCertificateStoreTypeValue()
        {
            return _obj.GetRemoteCertificate().GetStoreType();
        }

        public String GetClientCertificateStoreType()
        {
            try
            {
                // Uses the same 24-entry store-type table as the other two certificate groups.
                int alg = this.GetClientCertificateStoreTypeValue();
                switch (alg)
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
                    default: throw new PgpException("The Enum value '" + alg.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificateStoreType(int value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetClientCertificateStoreTypeName(String value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Case-insensitive mapping into SetClientCertificateStoreType. A null or unknown
                // name ends as CryptoException.
                switch (value.ToUpper())
                {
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
                        throw new PgpException(
                            "The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateStoreLocation()
        {
            return _obj.GetRemoteCertificate().GetSubjectNameText();
        }

        public void SetClientCertificateStoreLocation(String value)
        {
            try
            {
                // The location setter writes the key alias, while its getter reads
                // GetSubjectNameText.
                _obj.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateStoreName()
        {
            return _obj.GetRemoteCertificate().GetSubjectAltNames();
        }

        public String GetClientCertificateStoreThumbprint()
        {
            return _obj.GetRemoteCertificate().GetSubjectKeyHash();
        }

        public String GetClientCertificateStoreSubject()
        {
            return _obj.GetRemoteCertificate().GetSubjectText();
        }

        public String GetClientCertificateStoreIssuer()
        {
            return _obj.GetRemoteCertificate().GetIssuerHash();
        }

        public String GetClientCertificateStoreSerial()
        {
            return _obj.GetRemoteCertificate().GetKeyUsageName();
        }

        public void SetClientCertificateStoreSerial(String value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetClientCertificateStoreFlags()
        {
            return _obj.GetRemoteCertificate().GetKeyUsageFlags();
        }

        public void SetClientCertificateStoreFlags(int value)
        {
            try
            {
                _obj.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String GetClientCertificateStoreKeyName()
        {
            return _obj.GetRemoteCertificate().GetSignatureAlgorithm();
        }

        public long GetPacketSize()
        {
            // The packet size is the client's start byte, a long, and is passed both ways
            // unchanged.
            return _obj.GetStartByte();
        }

        public void SetPacketSize(long value)
        {
            try
            {
                _obj.SetStartByte(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public int GetWindowSize()
        {
            // The window size is the client's timeout in seconds, which the constructor sets to
            // 60.
            return _obj.GetTimeoutSeconds();
        }

        public void SetWindowSize(int value)
        {
            try
            {
                _obj.SetTimeoutSeconds(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public bool IsCompressionEnabled()
        {
            // Both directions go through the TransferBase view: the getter reads GetResponseState
            // and the setter calls BoolToBit.
            return ((TransferBase)_obj).GetResponseState();
        }

        public void SetCompressionEnabled(bool value)
        {
            try
            {
                ((TransferBase)_obj).BoolToBit(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Cancel()
        {
            try
            {
                // Each action method from here on makes one client call inside the usual
                // PgpException-to-CryptoException wrapper.
                _obj.CancelUploadSession();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void RunCommand(String name, String value)
        {
            try
            {
                // Passes name and value to the client's AddCookie in that order.
                _obj.AddCookie(name, value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String SendEncryptedText(String text)
        {
            try
            {
                // The SecurityProvider cast selects an ApplyConfig that returns a string. The
                // constructor and SetServerBanner use TransferBase's ApplyConfig, which returns
                // nothing.
                return ((SecurityProvider)_obj).ApplyConfig(text);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SendFile(String source, String destination)
        {
            try
            {
                // Forwards source and destination in order to RenameOrMoveItem.
                _obj.RenameOrMoveItem(source, destination);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String ReceiveText(String name)
        {
            try
            {
                // Returns the string that CreateFolder produces for the given name.
                return _obj.CreateFolder(name);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String ReceiveData(bool value)
        {
            try
            {
                // Returns the string that CreateSharingLink produces for the flag.
                return _obj.CreateSharingLink(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Connect()
        {
            try
            {
                // Connect triggers the client's DeleteItem.
                _obj.DeleteItem();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                // Disconnect triggers the client's DownloadFile.
                _obj.DownloadFile();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Authenticate()
        {
            try
            {
                // Authenticate triggers the client's ResetDeltaToLatest.
                _obj.ResetDeltaToLatest();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void OpenChannel()
        {
            try
            {
                // The result of GetDriveRoot is discarded, so only its side effects and exceptions
                // matter here. OpenShell treats GetItemResource the same way.
                _obj.GetDriveRoot();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void OpenShell()
        {
            try
            {
                _obj.GetItemResource();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Flush()
        {
            try
            {
                // Flush calls the client's Interrupt.
                _obj.Interrupt();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Reset()
        {
            try
            {
                // Reset calls the client's ListDeltaChanges and does not restore any settings of
                // this wrapper.
                _obj.ListDeltaChanges();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void CloseChannel()
        {
            try
            {
                // CloseChannel calls the client's ListDrives.
                _obj.ListDrives();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Rekey()
        {
            try
            {
                // Rekey calls the client's ListChildrenOrShared.
                _obj.ListChildrenOrShared();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetEnvironment(String value)
        {
            try
            {
                // Passes the value to the client's MoveItem.
                _obj.MoveItem(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void StartKeepAlive()
        {
            try
            {
                // StartKeepAlive calls RefreshCopyStatus and StopKeepAlive calls ResumeUpload.
                // Neither touches the keep-alive flag on the second settings object.
                _obj.RefreshCopyStatus();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void StopKeepAlive()
        {
            try
            {
                _obj.ResumeUpload();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void Wait()
        {
            try
            {
                // Calls the client's own Reset, not this class's Reset, which runs
                // ListDeltaChanges instead.
                _obj.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetFilter(String value)
        {
            try
            {
                // GetRemoteFileSize is called for its side effects, and its result is discarded.
                _obj.GetRemoteFileSize(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetCredentials(String method, String url, String body)
        {
            try
            {
                // Forwards method, url and body in that order to SendRequest.
                _obj.SendRequest(method, url, body);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The stream is cast to ByteStream2, so any other Stream type throws InvalidCastException.
        /// That exception is not a PgpException and escapes unwrapped. A null stream passes the
        /// cast as null.
        /// </summary>
        public void SendStream(System.IO.Stream stream)
        {
            try
            {
                ((TransferBase)_obj).SetUploadSource2((ByteStream2) stream);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ReceiveStream(System.IO.Stream stream)
        {
            try
            {
                // The same ByteStream2 cast rule applies for the download target.
                _obj.SetDownloadTarget((ByteStream2) stream);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void StartSession()
        {
            try
            {
                // StartSession calls the client's FetchItemContent.
                _obj.FetchItemContent();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public String ReadLine(String value)
        {
            try
            {
                // Returns the string that UploadFileByName produces for the given value.
                return _obj.UploadFileByName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each relay method forwards its arguments unchanged to one IColumnWriter member and
        /// returns quietly when no sink is set. Because the relays are virtual, a subclass can
        /// intercept notifications instead of supplying a sink. This one calls HandltorleLixionInfo
        /// with all six arguments in order.
        /// </summary>
        public virtual void OnConnectionInfo(String source, String type, String original, int level, String description, String message)
        {
            if (_evt != null)
            {
                _evt.HandltorleLixionInfo(source, type, original, level, description, message);
            }
        }

        /// <summary>
        /// Forwards the status code to OnStatusChanged.
        /// </summary>
        public virtual void ForwardCount(int status)
        {
            if (_evt != null)
            {
                _evt.OnStatusChanged(status);
            }
        }

        /// <summary>
        /// Forwards the code and text to OnItemRenamed.
        /// </summary>
        public virtual void WriteTokenCode(int code, String text)
        {
            if (_evt != null)
            {
                _evt.OnItemRenamed(code, text);
            }
        }

        /// <summary>
        /// The flags array is passed as the same object, so any elements the handler sets are
        /// visible to whoever called ReportBits once it returns.
        /// </summary>
        public virtual void ReportBits(int first, int second, bool[] flags)
        {
            if (_evt != null)
            {
                _evt.OnFlagsUpdated(first, second, flags);
            }
        }

        /// <summary>
        /// Forwards the name and value to OnKeyValueReceived.
        /// </summary>
        public virtual void ReportPair(String name, String value)
        {
            if (_evt != null)
            {
                _evt.OnKeyValueReceived(name, value);
            }
        }

        /// <summary>
        /// Forwards the code and both strings to OnMessageReceived.
        /// </summary>
        public virtual void ForwardTriple(int code, String first, String second)
        {
            if (_evt != null)
            {
                _evt.OnMessageReceived(code, first, second);
            }
        }

        /// <summary>
        /// The percent is passed as given. It is not recomputed here from bytesTransferred and
        /// total, so a caller sending 50 of 200 bytes with percent 30 delivers 30.
        /// </summary>
        public virtual void ForwardRange(int direction, long bytesTransferred, long total, int percent)
        {
            if (_evt != null)
            {
                _evt.OnRangeReported(direction, bytesTransferred, total, percent);
            }
        }

        /// <summary>
        /// All ten arguments are forwarded in order to OnTransferCompleted.
        /// </summary>
        public virtual void OnAuthenticationEvent(String subject, String issuer, String sp, String memId,
             int position, String serialNumber, String validFrom, long validFromMs, String validTo, bool isValid)
        {
            if (_evt != null)
            {
                _evt.OnTransferCompleted(subject, issuer, sp, memId, position, serialNumber, validFrom, validFromMs, validTo, isValid);
            }
        }

        /// <summary>
        /// The cert and accept arrays go to OnDataBlockReceived as the same objects, with no Clone.
        /// A handler that sets accept[0] changes the array the caller inspects after this returns.
        /// </summary>
        public virtual void ForwardBlob(byte[] cert, String subject, String issuer, String status,
             bool[] accept)
        {
            if (_evt != null)
            {
                _evt.OnDataBlockReceived(cert, subject, issuer, status, accept);
            }
        }

        /// <summary>
        /// Forwards the text to OnErrorReported.
        /// </summary>
        public virtual void ForwardMessage(String text)
        {
            if (_evt != null)
            {
                _evt.OnErrorReported(text);
            }
        }

        /// <summary>
        /// Forwards the code to OnCodeReceived.
        /// </summary>
        public virtual void ForwardLimit(int code)
        {
            if (_evt != null)
            {
                _evt.OnCodeReceived(code);
            }
        }

        /// <summary>
        /// The length is forwarded separately from data and is not checked against data.Length
        /// here.
        /// </summary>
        public virtual void ForwardChunk(int direction, long offset, int length, byte[] data)
        {
            if (_evt != null)
            {
                _evt.OnBufferReceived(direction, offset, length, data);
            }
        }
    }
}
