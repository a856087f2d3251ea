/*
 * Exposes one BoxApiClient through flat get and set members. Most members read or write one value
 * on the client, or on an object the client returns: GetLocalPath, GetProxySettings,
 * GetProxySettings2, the trusted, server and remote certificates, or one of several indexed
 * collections. Integer codes appear twice, once as the raw int and once as an upper-case name,
 * with a switch translating each way. Every Set, certificate Clear or Reset, and operation method
 * turns a PgpException into a CryptoException, while plain getters and the collection add, remove
 * and clear members let exceptions pass unchanged. The constructor builds the client with this
 * object as its first argument and applies defaults, and the relay methods at the end forward
 * calls to an optional IFileReader sink.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Apart from the two fields below, this class keeps no state of its own, so every getter reads
    /// live from the client at call time and nothing is cached here.
    /// </summary>
    internal class ConnectionProfile : IStampedWriter, IDataWriter, IBaseWriter2, IDisposable
    {
        #region Constants

        //enum constants
        public const int FileContent = 0;
        /// <summary>
        /// FileContent and FileThumbnail are 0 and 1. Besides naming the download types, they are
        /// the case labels for 0 and 1 in the access level, status, proxy type, auth method,
        /// keep-alive and store type switches, so changing either value would shift every one of
        /// those mappings.
        /// </summary>
        public const int FileThumbnail = 1;
        /// <summary>
        /// The cipher constants run from 0 to 12 without gaps, in the order GetCipher and SetCipher
        /// use, so the constructor's SetEncryptionAlgorithm(0) matches Aes in this numbering.
        /// </summary>
        public const int Aes = 0;
        public const int Blowfish = 1;
        public const int Cast = 2;
        public const int Des = 3;
        public const int Idea = 4;
        public const int Rc2 = 5;
        public const int Rc4 = 6;
        public const int Tea = 7;
        public const int TripleDes = 8;
        public const int Twofish = 9;
        public const int Rijndael = 10;
        public const int ChaCha = 11;
        public const int XSalsa20 = 12;

        #endregion

        /// <summary>
        /// The wrapped client is created once in the constructor and set to null by Dispose.
        /// Members cast it to TransferBase, SecureTcpClient, SecurityProvider or HttpRequestClient
        /// wherever the member they need is reached through one of those types.
        /// </summary>
        private BoxApiClient client;
        /// <summary>
        /// Receiver for the relay methods at the end of the class. It may be null, in which case
        /// each relay does nothing, and SetEventSink can replace it at any time.
        /// </summary>
        private IFileReader eventSink;

        /// <summary>
        /// Chains to the one-argument constructor with a null owner, so nothing is relayed until
        /// SetEventSink supplies a sink.
        /// </summary>
        public ConnectionProfile() : this(null)
        {
        }

        /// <summary>
        /// Passes a null context, which the three-argument constructor replaces with this object.
        /// </summary>
        public ConnectionProfile(IFileReader owner) : this(owner, null)
        {
        }

        /// <summary>
        /// The sink is stored before the client is built, so it is in place even if client setup
        /// stops early.
        /// </summary>
        public ConnectionProfile(IFileReader owner, object context)
        {
            eventSink = owner;
            // A PgpException raised while creating or configuring the client is caught below and
            // not rethrown. In that case the default calls after the one that threw are not
            // applied.
            try
            {
                // The client receives this object as its first argument, and as its second too
                // unless a context was given. For example, new ConnectionProfile(sink) passes this
                // twice, while new ConnectionProfile(sink, ctx) passes this and ctx.
                client = new BoxApiClient(this, (context == null) ? this : context);

                // Default values
                client.SetAuthorizationHeader("");
                ((TransferBase)client).SetEncryptionAlgorithm(0);
                ((TransferBase)client).ApplyConfig("");
                // The last two defaults turn overwrite off, which IsHeaderEnabled reads back
                // through GetOverwrite, and set the timeout to 60 through the same setter
                // SetTimeoutSeconds uses. The calls before them set an empty authorization header
                // and config text and select encryption algorithm 0.
                client.SetOverwrite(false);
                client.SetTimeoutSeconds(60);
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        /// <remarks>
        /// Be sure to call this when you are finished with an Activator object.
        /// </remarks>
        public void Dispose()
        {
            // The null check makes a second Dispose call a no-op: the first call disposes the
            // client and clears the field, and any later call finds null and returns.
            if (client != null)
            {
                client.Dispose();
                // After this, the members other than SetEventSink and the relays would dereference
                // a null client, so they are not usable once Dispose has run.
                client = null;
            }
        }

        /// <summary>
        /// Replaces the sink used by the relay methods. Passing null stops relaying and leaves the
        /// client untouched.
        /// </summary>
        public void SetEventSink(IFileReader sink)
        {
            eventSink = sink;
        }

        /// <summary>
        /// This getter and those after it down to GetRemoteDirectory each call GetLocalPath again
        /// and return one field of the result, here its Address. None of those fields has a setter
        /// in this class.
        /// </summary>
        public string GetUserName()
        {
            return client.GetLocalPath().GetAddress();
        }

        /// <summary>
        /// Returns the Created value of the GetLocalPath object.
        /// </summary>
        public string GetPassword()
        {
            return client.GetLocalPath().GetCreated();
        }

        /// <summary>
        /// Returns the Login value of the GetLocalPath object.
        /// </summary>
        public string GetHost()
        {
            return client.GetLocalPath().GetLogin();
        }

        /// <summary>
        /// Returns the EnterpriseId value of the GetLocalPath object.
        /// </summary>
        public string GetProxyHost()
        {
            return client.GetLocalPath().GetEnterpriseId();
        }

        /// <summary>
        /// Returns the Note value of the GetLocalPath object.
        /// </summary>
        public string GetProxyUser()
        {
            return client.GetLocalPath().GetNote();
        }

        /// <summary>
        /// Returns the Modified value of the GetLocalPath object.
        /// </summary>
        public string GetProxyPassword()
        {
            return client.GetLocalPath().GetModified();
        }

        /// <summary>
        /// Returns the Name value of the GetLocalPath object.
        /// </summary>
        public string GetCertificatePath()
        {
            return client.GetLocalPath().GetName();
        }

        /// <summary>
        /// Returns the Phone value of the GetLocalPath object.
        /// </summary>
        public string GetComment()
        {
            return client.GetLocalPath().GetPhone();
        }

        /// <summary>
        /// Returns the raw Role integer with no range check. GetAccessLevel translates it and
        /// throws for codes it does not know, while this getter returns any value as is.
        /// </summary>
        public int GetAccessLevelValue()
        {
            return client.GetLocalPath().GetRole();
        }

        public string GetAccessLevel()
        {
            try
            {
                // Role 0 gives USER, 1 gives COADMIN and 2 gives ADMIN. For example, a role of 2
                // returns ADMIN, and a role of 3 falls to the default branch.
                int value = this.GetAccessLevelValue();
                switch (value)
                {
                    case FileContent:
                        return "USER";
                    case FileThumbnail:
                        return "COADMIN";
                    case 2:
                        return "ADMIN";
                    default:
                        // The PgpException is thrown inside the try so that the catch below turns
                        // it into a CryptoException. A role of 7 therefore reaches the caller as a
                        // CryptoException wrapping the message that the value '7' is invalid.
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                // Because GetAccessLevelValue is also inside the try, a PgpException from the
                // client and one from the translation both reach callers as CryptoException.
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the raw Status integer from the GetLocalPath object, with no range check.
        /// </summary>
        public int GetStatusValue()
        {
            return client.GetLocalPath().GetStatus();
        }

        public string GetStatus()
        {
            try
            {
                // Status 0 to 3 maps to ACTIVE, INACTIVE, NO_DELETE_OR_EDIT and
                // NO_DELETE_EDIT_OR_UPLOAD. There is no SetStatus, so these names are output only.
                int value = this.GetStatusValue();
                switch (value)
                {
                    case FileContent:
                        return "ACTIVE";
                    case FileThumbnail:
                        return "INACTIVE";
                    case 2:
                        return "NO_DELETE_OR_EDIT";
                    case 3:
                        return "NO_DELETE_EDIT_OR_UPLOAD";
                    default:
                        // Values outside 0 to 3, such as -1 or 4, end here and surface as
                        // CryptoException.
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the Tags value of the GetLocalPath object.
        /// </summary>
        public string GetOwner()
        {
            return client.GetLocalPath().GetTags();
        }

        /// <summary>
        /// Returns SpaceAmount from the GetLocalPath object as a long, with no narrowing to int
        /// here.
        /// </summary>
        public long GetLocalDirectory()
        {
            return client.GetLocalPath().GetSpaceAmount();
        }

        /// <summary>
        /// Returns SpaceUsed from the same object. This class does no arithmetic between the two
        /// space values.
        /// </summary>
        public long GetRemoteDirectory()
        {
            return client.GetLocalPath().GetSpaceUsed();
        }

        /// <summary>
        /// Returns client.GetAuthorization as is, with no translation or wrapping.
        /// </summary>
        public string GetSessionKey()
        {
            return client.GetAuthorization();
        }

        public void SetTitle(string value)
        {
            try
            {
                // Writes through SetAuthorizationHeader, the same call the constructor makes with
                // an empty string as the default.
                client.SetAuthorizationHeader(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetMaxRetries()
        {
            // Calls StartTimeoutClock through a SecureTcpClient cast and returns its integer.
            // There is no matching setter here.
            return ((SecureTcpClient)client).StartTimeoutClock();
        }

        public int GetTypeValue()
        {
            // Returns the raw type code from GetRecordFile. GetType translates it, and
            // SetTypeValue writes through SetDownloadType.
            return client.GetRecordFile();
        }

        /// <summary>
        /// Declared with new, so it hides object.GetType only where the static type is
        /// ConnectionProfile. Called through an object or interface reference, the runtime Type
        /// method runs instead.
        /// </summary>
        public new string GetType()
        {
            try
            {
                // Only 0 and 1 are known: 0 gives FILE_CONTENT, 1 gives FILE_THUMBNAIL, and any
                // other code becomes a CryptoException.
                int value = this.GetTypeValue();
                switch (value)
                {
                    case FileContent:
                        return "FILE_CONTENT";
                    case FileThumbnail:
                        return "FILE_THUMBNAIL";
                    default:
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Passes the integer straight to SetDownloadType with no range check in this class.
        /// SetType is the member that limits input to the two names.
        /// </summary>
        public void SetTypeValue(int value)
        {
            try
            {
                client.SetDownloadType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetType(string value)
        {
            try
            {
                // A null name is rejected first because ToUpper on null would throw a
                // NullReferenceException, which the PgpException catch would not convert.
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Upper-casing makes the match case-insensitive: file_content and File_Content
                // both set 0, and file_thumbnail sets 1.
                switch (value.ToUpper())
                {
                    case "FILE_CONTENT":
                        this.SetTypeValue(FileContent);
                        break;
                    case "FILE_THUMBNAIL":
                        this.SetTypeValue(FileThumbnail);
                        break;
                    default:
                        // Unknown names, including an empty string, land here and leave the
                        // current type unchanged, since no setter has been called yet.
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Reads the algorithm number through the TransferBase cast, the same view the constructor
        /// uses to set it to 0.
        /// </summary>
        public int GetCipherValue()
        {
            return ((TransferBase)client).GetEncryptionAlgorithm();
        }

        public string GetCipher()
        {
            try
            {
                // Maps 0 to 12 onto the cipher names in the order of the constants above. For
                // example, 8 returns TRIPLE_DES and 11 returns CHA_CHA, while 13 throws.
                int value = this.GetCipherValue();
                switch (value)
                {
                    case Aes:
                        return "AES";
                    case Blowfish:
                        return "BLOWFISH";
                    case Cast:
                        return "CAST";
                    case Des:
                        return "DES";
                    case Idea:
                        return "IDEA";
                    case Rc2:
                        return "RC2";
                    case Rc4:
                        return "RC4";
                    case Tea:
                        return "TEA";
                    case TripleDes:
                        return "TRIPLE_DES";
                    case Twofish:
                        return "TWOFISH";
                    case Rijndael:
                        return "RIJNDAEL";
                    case ChaCha:
                        return "CHA_CHA";
                    case XSalsa20:
                        return "XSALSA_20";
                    default:
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Sets the algorithm number through TransferBase without checking it against 0 to 12. Only
        /// SetCipher limits input to the known names.
        /// </summary>
        public void SetCipherValue(int value)
        {
            try
            {
                ((TransferBase)client).SetEncryptionAlgorithm(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetCipher(string value)
        {
            try
            {
                // Null is refused before ToUpper for the same reason as in SetType, so the caller
                // sees a CryptoException rather than a NullReferenceException.
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // Names match after upper-casing and must include the underscores shown. For
                // example, triple_des sets 8, while TRIPLEDES matches no case and is rejected.
                switch (value.ToUpper())
                {
                    case "AES":
                        this.SetCipherValue(Aes);
                        break;
                    case "BLOWFISH":
                        this.SetCipherValue(Blowfish);
                        break;
                    case "CAST":
                        this.SetCipherValue(Cast);
                        break;
                    case "DES":
                        this.SetCipherValue(Des);
                        break;
                    case "IDEA":
                        this.SetCipherValue(Idea);
                        break;
                    case "RC2":
                        this.SetCipherValue(Rc2);
                        break;
                    case "RC4":
                        this.SetCipherValue(Rc4);
                        break;
                    case "TEA":
                        this.SetCipherValue(Tea);
                        break;
                    case "TRIPLE_DES":
                        this.SetCipherValue(TripleDes);
                        break;
                    case "TWOFISH":
                        this.SetCipherValue(Twofish);
                        break;
                    case "RIJNDAEL":
                        this.SetCipherValue(Rijndael);
                        break;
                    case "CHA_CHA":
                        this.SetCipherValue(ChaCha);
                        break;
                    case "XSALSA_20":
                        this.SetCipherValue(XSalsa20);
                        break;
                    default:
                        // A rejected name leaves the algorithm as it was, because the throw
                        // happens before any call to SetCipherValue.
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// This reads the value through GetEncodingName, which SetDescription writes
        /// through SetEncoding.
        /// </summary>
        public string GetDescription()
        {
            return ((SecurityProvider)client).GetEncodingName();
        }

        public void SetDescription(string value)
        {
            try
            {
                // SetPayloadText reads the encoding name at the moment it runs, so the order of
                // this call and that one decides which encoding the payload bytes use.
                client.SetEncoding(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }


        /// <summary>
        /// Casting null to FirewallSettings decides which SetProxySettings overload receives it.
        /// ClearExtra sends its null to the ProxySettings overload instead.
        /// </summary>
        public void ClearCertificate()
        {
            try
            {
                client.SetProxySettings((FirewallSettings)null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Installs a new FirewallSettings through the same overload ClearCertificate uses, instead
        /// of clearing the slot.
        /// </summary>
        public void ResetCertificate()
        {
            try
            {
                client.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns AutoDetect from the object GetProxySettings returns. The enabled, proxy type,
        /// account, target, port and realm members each call GetProxySettings again and read or set
        /// one member of the result.
        /// </summary>
        public bool IsEnabled()
        {
            return client.GetProxySettings().IsAutoDetect();
        }

        public void SetEnabled(bool value)
        {
            try
            {
                // The setters in this group call a setter on the returned object rather than
                // handing a new object to the client.
                client.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetProxyTypeValue()
        {
            // Returns the raw firewall type code, with no translation.
            return client.GetProxySettings().GetFirewallType();
        }

        public string GetProxyType()
        {
            try
            {
                // The known codes are 0, 1, 2, 3 and 10, for NONE, TUNNEL, SOCKS4, SOCKS5 and
                // SOCKS4A. Codes 4 to 9 and any other value are rejected.
                int value = this.GetProxyTypeValue();
                switch (value)
                {
                    case FileContent:
                        return "NONE";
                    case FileThumbnail:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    case 10:
                        return "SOCKS4A";
                    default:
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetProxyTypeValue(int value)
        {
            try
            {
                // Accepts any integer, including the gap values 4 to 9 that GetProxyType would
                // later reject.
                client.GetProxySettings().SetFirewallType(value);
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
                // Matching is case-insensitive, so socks4a sets 10 and Socks5 sets 3. NONE sets 0
                // through the FileContent constant.
                switch (value.ToUpper())
                {
                    case "NONE":
                        this.SetProxyTypeValue(FileContent);
                        break;
                    case "TUNNEL":
                        this.SetProxyTypeValue(FileThumbnail);
                        break;
                    case "SOCKS4":
                        this.SetProxyTypeValue(2);
                        break;
                    case "SOCKS5":
                        this.SetProxyTypeValue(3);
                        break;
                    case "SOCKS4A":
                        this.SetProxyTypeValue(10);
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

        public string GetProxyAccount()
        {
            // Returns the Host member of the GetProxySettings object. SetProxyAccount writes the
            // same member.
            return client.GetProxySettings().GetHost();
        }

        public void SetProxyAccount(string value)
        {
            try
            {
                client.GetProxySettings().SetHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetProxyTarget()
        {
            // Reads the Password member of the GetProxySettings object. SetProxyTarget writes the
            // same member.
            return client.GetProxySettings().GetPassword();
        }

        public void SetProxyTarget(string value)
        {
            try
            {
                client.GetProxySettings().SetPassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetProxyPort()
        {
            // The port is passed through as an int in both directions, with no range check here.
            return client.GetProxySettings().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                client.GetProxySettings().SetPort(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetProxyRealm()
        {
            // Reads the User member of the GetProxySettings object. SetProxyRealm writes the same
            // member.
            return client.GetProxySettings().GetUser();
        }

        public void SetProxyRealm(string value)
        {
            try
            {
                client.GetProxySettings().SetUser(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public bool IsReadOnly()
        {
            // Returns IsIdle through the HttpRequestClient cast. There is no setter.
            return ((HttpRequestClient)client).IsIdle();
        }

        public string GetFileName()
        {
            // Returns the string from client.IsWindowsPlatform. SetFileName writes through
            // ApplyConfig instead, so the two members reach different client members.
            return client.IsWindowsPlatform();
        }

        /// <summary>
        /// Uses the TransferBase view of ApplyConfig, the same call the constructor makes with an
        /// empty string. The public ApplyConfig below calls it through SecurityProvider and returns
        /// its string.
        /// </summary>
        public void SetFileName(string value)
        {
            try
            {
                ((TransferBase)client).ApplyConfig(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetBaseDirectory()
        {
            // Returns GetLocalHost. SetBaseDirectory writes through SetLocalHost.
            return client.GetLocalHost();
        }

        public void SetBaseDirectory(string value)
        {
            try
            {
                client.SetLocalHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The item members act on the collection AttachCurrentThread returns, fetched again on
        /// every call. The index goes straight to that collection with no check here, and neither
        /// removal nor clear wraps exceptions.
        /// </summary>
        public void RemoveItemAt(int index)
        {
            client.AttachCurrentThread().RemoveAt(index);
        }

        public void ClearItems()
        {
            client.AttachCurrentThread().Clear();
        }

        /// <summary>
        /// AddItem is the only member here that adds to this collection, and it adds a new
        /// FieldMatcher each time, so the FieldMatcher casts in the item accessors hold for entries
        /// added this way.
        /// </summary>
        public void AddItem()
        {
            client.AttachCurrentThread().Add(new FieldMatcher());
        }

        /// <summary>
        /// Returns the count of the collection. Valid indexes for the item accessors run from 0 to
        /// this value minus one, for example 0 to 2 for a count of 3.
        /// </summary>
        public int GetItemCount()
        {
            return client.AttachCurrentThread().Count;
        }

        /// <summary>
        /// Casts the entry to FieldMatcher and returns its value filter. An entry of another type
        /// would fail the cast.
        /// </summary>
        public string GetItemValue(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetValueFilter();
        }

        /// <summary>
        /// Only the setters wrap PgpException. A failing cast raises InvalidCastException, which is
        /// not caught here.
        /// </summary>
        public void SetItemValue(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetValueFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the name filter of the entry, which SetItemName writes.
        /// </summary>
        public string GetItemName(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetNameFilter();
        }

        public void SetItemName(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetNameFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the Stage integer of the entry. SetItemFlags writes any integer without
        /// translation.
        /// </summary>
        public int GetItemFlags(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetStage();
        }

        public void SetItemFlags(int index, int value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetStage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the group filter of the entry, which SetItemTitle writes.
        /// </summary>
        public string GetItemTitle(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetGroupFilter();
        }

        public void SetItemTitle(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetGroupFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the owner filter of the entry, which SetItemPath writes.
        /// </summary>
        public string GetItemPath(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetOwnerFilter();
        }

        public void SetItemPath(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetOwnerFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the kind filter of the entry, which SetItemNote writes.
        /// </summary>
        public string GetItemNote(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetKindFilter();
        }

        public void SetItemNote(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetKindFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the region filter of the entry, which SetItemLabel writes.
        /// </summary>
        public string GetItemLabel(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetRegionFilter();
        }

        public void SetItemLabel(int index, string value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetRegionFilter(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Returns the Mode integer of the entry. SetItemSize writes it with no range check here.
        /// </summary>
        public int GetItemSize(int index)
        {
            return ((FieldMatcher)client.AttachCurrentThread()[index]).GetMode();
        }

        public void SetItemSize(int index, int value)
        {
            try
            {
                ((FieldMatcher)client.AttachCurrentThread()[index]).SetMode(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetHeaderText()
        {
            // Returns GetOtherHeaders. SetHeaderText writes through SetOtherHeaders.
            return client.GetOtherHeaders();
        }

        public void SetHeaderText(string value)
        {
            try
            {
                client.SetOtherHeaders(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// This getter reads through GetOverwrite via the TransferBase cast.
        /// SetHeaderEnabled writes through SetOverwrite, which the constructor first sets to false.
        /// </summary>
        public bool IsHeaderEnabled()
        {
            return ((TransferBase)client).GetOverwrite();
        }

        public void SetHeaderEnabled(bool value)
        {
            try
            {
                // Calls SetOverwrite directly on the client, while the getter above reads through
                // the TransferBase cast.
                client.SetOverwrite(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The param members index the GetRequestHeaders collection, fetched again on each call.
        /// Nothing in this class adds or removes entries, so its size comes from the client alone.
        /// </summary>
        public int GetParamCount()
        {
            return client.GetRequestHeaders().Count;
        }

        public string GetParamValue(int index)
        {
            // Entries are cast to TextAccumulator. The value is the entry's Prefix, which
            // SetParamValue writes.
            return ((TextAccumulator)client.GetRequestHeaders()[index]).GetPrefix();
        }

        public void SetParamValue(int index, string value)
        {
            try
            {
                ((TextAccumulator)client.GetRequestHeaders()[index]).SetPrefix(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetParamName(int index)
        {
            // The name is the entry's Content member, which SetParamName writes.
            return ((TextAccumulator)client.GetRequestHeaders()[index]).GetContent();
        }

        public void SetParamName(int index, string value)
        {
            try
            {
                ((TextAccumulator)client.GetRequestHeaders()[index]).SetContent(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void ClearExtra()
        {
            try
            {
                // The ProxySettings cast selects a different SetProxySettings overload from the
                // one ClearCertificate uses.
                client.SetProxySettings((ProxySettings)null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void ResetExtra()
        {
            try
            {
                // Installs a default ProxySettings. SetExtra builds one from host and port, and
                // SetExtraFull adds user and password.
                client.SetProxySettings(new ProxySettings());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtra(string host, int port)
        {
            try
            {
                // Builds a new ProxySettings on every call rather than updating one, so nothing
                // from an earlier object is carried into it.
                client.SetProxySettings(new ProxySettings(host, port));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraFull(string host, int port, string user, string password)
        {
            try
            {
                client.SetProxySettings(new ProxySettings(host, port, user, password));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetAuthMethodValue()
        {
            // The auth members read and write the object GetProxySettings2 returns, fetched again
            // on each call. This one returns its SchemeIndex.
            return client.GetProxySettings2().GetSchemeIndex();
        }

        public string GetAuthMethod()
        {
            try
            {
                // SchemeIndex 0 to 5 maps to BASIC, DIGEST, PROPRIETARY, NONE, NTLM and NEGOTIATE.
                // NONE is 3 here but 0 in the proxy type mapping.
                int value = this.GetAuthMethodValue();
                switch (value)
                {
                    case FileContent:
                        return "BASIC";
                    case FileThumbnail:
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
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetAuthMethodValue(int value)
        {
            try
            {
                client.GetProxySettings2().SetSchemeIndex(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetAuthMethod(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // After upper-casing, negotiate sets 5 and none sets 3. Any name outside the six
                // is rejected before SetAuthMethodValue runs.
                switch (value.ToUpper())
                {
                    case "BASIC":
                        this.SetAuthMethodValue(FileContent);
                        break;
                    case "DIGEST":
                        this.SetAuthMethodValue(FileThumbnail);
                        break;
                    case "PROPRIETARY":
                        this.SetAuthMethodValue(2);
                        break;
                    case "NONE":
                        this.SetAuthMethodValue(3);
                        break;
                    case "NTLM":
                        this.SetAuthMethodValue(4);
                        break;
                    case "NEGOTIATE":
                        this.SetAuthMethodValue(5);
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

        public bool IsAuthEnabled()
        {
            // Returns AutoDetect of the GetProxySettings2 object, which SetAuthEnabled sets.
            return client.GetProxySettings2().IsAutoDetect();
        }

        public void SetAuthEnabled(bool value)
        {
            try
            {
                client.GetProxySettings2().SetAutoDetect(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetAuthUser()
        {
            // Returns the Password member of the GetProxySettings2 object, which SetAuthUser
            // writes.
            return client.GetProxySettings2().GetPassword();
        }

        public void SetAuthUser(string value)
        {
            try
            {
                client.GetProxySettings2().SetPassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetAuthRetries()
        {
            // Returns the Port member of the GetProxySettings2 object. SetAuthRetries writes any
            // integer to it.
            return client.GetProxySettings2().GetPort();
        }

        public void SetAuthRetries(int value)
        {
            try
            {
                client.GetProxySettings2().SetPort(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetAuthPassword()
        {
            // Returns the Host member of the GetProxySettings2 object, which SetAuthPassword
            // writes.
            return client.GetProxySettings2().GetHost();
        }

        public void SetAuthPassword(string value)
        {
            try
            {
                client.GetProxySettings2().SetHost(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetKeepAliveValue()
        {
            // Returns the raw AuthType code from GetProxySettings2.
            return client.GetProxySettings2().GetAuthType();
        }

        public string GetKeepAlive()
        {
            try
            {
                // AuthType 0 to 3 maps to AUTOMATIC, ALWAYS, NEVER and TUNNEL. For example, 2
                // gives NEVER and 4 throws.
                int value = this.GetKeepAliveValue();
                switch (value)
                {
                    case FileContent:
                        return "AUTOMATIC";
                    case FileThumbnail:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetKeepAliveValue(int value)
        {
            try
            {
                client.GetProxySettings2().SetAuthType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetKeepAlive(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // After upper-casing, always sets 1 and tunnel sets 3. Any other name is rejected
                // before SetKeepAliveValue runs.
                switch (value.ToUpper())
                {
                    case "AUTOMATIC":
                        this.SetKeepAliveValue(FileContent);
                        break;
                    case "ALWAYS":
                        this.SetKeepAliveValue(FileThumbnail);
                        break;
                    case "NEVER":
                        this.SetKeepAliveValue(2);
                        break;
                    case "TUNNEL":
                        this.SetKeepAliveValue(3);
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

        public string GetAuthDomain()
        {
            // Returns the UserName of the GetProxySettings2 object, which SetAuthDomain writes.
            return client.GetProxySettings2().GetUserName();
        }

        public void SetAuthDomain(string value)
        {
            try
            {
                client.GetProxySettings2().SetUserName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The pair members act on the collection IsLegacyPlatformSecurity returns, fetched again
        /// on every call. Removal and clear are not wrapped.
        /// </summary>
        public void RemovePairAt(int index)
        {
            client.IsLegacyPlatformSecurity().RemoveAt(index);
        }

        public void ClearPairs()
        {
            client.IsLegacyPlatformSecurity().Clear();
        }

        public void AddPair()
        {
            // AddPair and AddPairWith are the only members here that add to this collection, each
            // adding a SortKey, so the casts in the pair accessors hold for entries added this
            // way. AddPair uses the parameterless constructor, and AddPairWith supplies name and
            // value.
            client.IsLegacyPlatformSecurity().Add(new SortKey());
        }

        public void AddPairWith(string name, string value)
        {
            client.IsLegacyPlatformSecurity().Add(new SortKey(name, value));
        }

        public int GetPairCount()
        {
            return client.IsLegacyPlatformSecurity().Count;
        }

        public string GetPairName(int index)
        {
            // Returns the SortKey's KeyPart, which SetPairName writes.
            return ((SortKey)client.IsLegacyPlatformSecurity()[index]).GetKeyPart();
        }

        public void SetPairName(int index, string value)
        {
            try
            {
                ((SortKey)client.IsLegacyPlatformSecurity()[index]).SetKeyPart(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetPairValue(int index)
        {
            // Returns the SortKey's ValuePart, which SetPairValue writes.
            return ((SortKey)client.IsLegacyPlatformSecurity()[index]).GetValuePart();
        }

        public void SetPairValue(int index, string value)
        {
            try
            {
                ((SortKey)client.IsLegacyPlatformSecurity()[index]).SetValuePart(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }


        public byte[] GetPayload()
        {
            // Returns the array from client.GetAbsoluteTimeout. This class does not clone it,
            // unlike the certificate setters, which clone their input.
            return client.GetAbsoluteTimeout();
        }

        public void SetPayload(byte[] value)
        {
            try
            {
                // Hands the caller's array to SetResourceData without a Clone, unlike the
                // certificate members.
                client.SetResourceData(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetPayloadRange(byte[] buffer, int offset, int length)
        {
            try
            {
                // The array handed to SetResourceData comes from StringHelper.CopyRange over
                // buffer, offset and length, so bounds handling rests with that helper.
                client.SetResourceData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetPayloadText(string value)
        {
            try
            {
                // TextEncoder.GetBytes turns the text into bytes using the name
                // client.GetEncodingName returns at this moment, so the same string can yield
                // different bytes after the encoding changes.
                client.SetResourceData(TextEncoder.GetBytes(value, client.GetEncodingName()));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContentText()
        {
            // Returns the string from client.UpdateDelayClock. SetContentPath writes through
            // SetRangeSpec instead.
            return client.UpdateDelayClock();
        }

        public void SetContentPath(string value)
        {
            try
            {
                client.SetRangeSpec(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The contact members act on the GetPostDataAfterNegotiate collection, fetched again on
        /// each call. Removal and clear are not wrapped.
        /// </summary>
        public void RemoveContactAt(int index)
        {
            client.GetPostDataAfterNegotiate().RemoveAt(index);
        }

        public void ClearContacts()
        {
            client.GetPostDataAfterNegotiate().Clear();
        }

        public void AddContact()
        {
            // AddContact is the only member here that adds to this collection, each time a new
            // ContactRecord, so the casts in the contact accessors hold for entries added this
            // way.
            client.GetPostDataAfterNegotiate().Add(new ContactRecord());
        }

        public int GetContactCount()
        {
            // Returns the number of contacts. Indexes for the contact accessors run from 0 to this
            // value minus one.
            return client.GetPostDataAfterNegotiate().Count;
        }

        public string GetContactEmail(int index)
        {
            // Email has no setter here. Of the contact fields, only Address, Zip, Fax, Pager,
            // Weight and Suffix can be written through this class.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetEmail();
        }

        public string GetContactPhone(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetPhone();
        }

        public string GetContactAddress(int index)
        {
            // Returns Address, one of the writable contact fields, set through SetContactAddress.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetAddress();
        }

        public void SetContactAddress(int index, string value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetAddress(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContactCity(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetCity();
        }

        public string GetContactCountry(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetCountry();
        }

        public string GetContactZip(int index)
        {
            // Returns Zip, which SetContactZip writes.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetZip();
        }

        public void SetContactZip(int index, string value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetZip(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContactWeb(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetWeb();
        }

        public string GetContactNote(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetNote();
        }

        public string GetContactFax(int index)
        {
            // Returns Fax, which SetContactFax writes.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetFax();
        }

        public void SetContactFax(int index, string value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetFax(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContactMobile(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetMobile();
        }

        public string GetContactPager(int index)
        {
            // Returns Pager, which SetContactPager writes.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetPager();
        }

        public void SetContactPager(int index, string value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetPager(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContactLabel(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetLabel();
        }

        public int GetContactOrder(int index)
        {
            // Returns Order as an int. It is read-only here.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetOrder();
        }

        public bool IsContactHidden(int index)
        {
            // Returns the Hidden flag. It is read-only here.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetHidden();
        }

        public long GetContactCreated(int index)
        {
            // Returns Created as a long. It has no setter.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetCreated();
        }

        public int GetContactWeight(int index)
        {
            // Returns Weight, an int that SetContactWeight writes with no range check here.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetWeight();
        }

        public void SetContactWeight(int index, int value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetWeight(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetContactSuffix(int index)
        {
            // Returns Suffix, which SetContactSuffix writes.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetSuffix();
        }

        public void SetContactSuffix(int index, string value)
        {
            try
            {
                ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).SetSuffix(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public bool IsContactLocked(int index)
        {
            // Returns the Locked flag. It is read-only here.
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetLocked();
        }

        public string GetContactCode(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetCode();
        }

        public int GetContactRank(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetRank();
        }

        public string GetContactKey(int index)
        {
            return ((ContactRecord)client.GetPostDataAfterNegotiate()[index]).GetKey();
        }

        public string GetText()
        {
            // Returns the string from client.GetResponseState. SetText writes through
            // SetEncryptionIV, a different member.
            return client.GetResponseState();
        }

        public void SetText(string value)
        {
            try
            {
                client.SetEncryptionIV(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetSource()
        {
            // Returns the string from client.GetIntValue. SetSource writes through
            // SetSearchCursor.
            return client.GetIntValue();
        }

        public void SetSource(string value)
        {
            try
            {
                client.SetSearchCursor(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }


        /// <summary>
        /// This sets the certificate slot held through SetTrustedCertificate to null.
        /// </summary>
        public void ClearSource()
        {
            try
            {
                client.SetTrustedCertificate(null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void ResetSource()
        {
            try
            {
                // Installs a new default CertificateManager2. The SetSource overloads below each
                // build one from their arguments and replace the whole slot.
                client.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceText(string value)
        {
            try
            {
                // Builds the certificate from a single string.
                client.SetTrustedCertificate(new CertificateManager2(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceBytes(byte[] value)
        {
            try
            {
                // The array is cloned first, so later edits to the caller's array do not reach the
                // array CertificateManager2 receives. Null is passed on as null.
                client.SetTrustedCertificate(new CertificateManager2((value != null) ? (byte[])value.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceDetails(int storeType, string store, string password, string subject)
        {
            try
            {
                // Store type, store, password and subject go unchanged to CertificateManager2. The
                // store type translators below use codes such as 2 for PFXFILE and 99 for AUTO.
                client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceFull(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                // Works like SetSourceDetails, with a fifth string passed through unchanged.
                client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceBlob(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                // Only the byte array is cloned. The strings are passed as they are, since .NET
                // strings cannot be changed.
                client.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceBlobHead(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                // Here the store itself is given as bytes and is cloned, with the subject passed
                // as a string.
                client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, subject));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceBlobFull(int storeType, byte[] storeData, string password, string subject, string extra)
        {
            try
            {
                client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, subject, extra));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetSourceBlobPair(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                // Both arrays are cloned separately, each keeping null as null, so either can be
                // omitted without Clone throwing.
                client.SetTrustedCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, (encoded != null) ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// The client certificate members act on the object returned by GetTrustedCertificate. A
        /// member that writes changes that object in place rather than replacing it.
        /// </summary>
        public string GetClientCertNotAfter()
        {
            return client.GetTrustedCertificate().GetNotAfter();
        }

        public byte[] GetClientCertPublicBytes()
        {
            return client.GetTrustedCertificate().GetPublicBytes();
        }

        public void SetClientCertKeyData(byte[] value)
        {
            try
            {
                // The key bytes are cloned before SetKeyData, so later changes to the caller's
                // array do not reach the certificate object.
                client.GetTrustedCertificate().SetKeyData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetClientCertKeyDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                // In the range variant, StringHelper.CopyRange produces the array from buffer,
                // offset and length instead of a Clone.
                client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetClientCertKeyDataText(string value)
        {
            try
            {
                // In the text variant, StringHelper.GetBytes turns the string into key bytes.
                // Unlike SetPayloadText, it does not consult the client's encoding name.
                client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetClientCertNotBefore()
        {
            return client.GetTrustedCertificate().GetNotBefore();
        }

        public string GetClientCertExtKeyUsage()
        {
            return client.GetTrustedCertificate().GetExtKeyUsage();
        }

        public void SetClientCertExtKeyUsage(string value)
        {
            try
            {
                client.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetClientCertFingerprint()
        {
            // Returns GetMd5Fingerprint of the trusted certificate. There is no setter.
            return client.GetTrustedCertificate().GetMd5Fingerprint();
        }

        public string GetClientCertCommonName()
        {
            return client.GetTrustedCertificate().GetCommonName();
        }

        public string GetClientCertPrivateKeyExport()
        {
            return client.GetTrustedCertificate().GetPrivateKeyExport();
        }

        public bool HasClientCertPrivateKey()
        {
            // Returns HasPrivateKey as a bool. The export getters around it return key material as
            // strings.
            return client.GetTrustedCertificate().HasPrivateKey();
        }

        public string GetClientCertPrivateKeyInfo()
        {
            return client.GetTrustedCertificate().GetPrivateKeyInfo();
        }

        public string GetClientCertPrivateKeyXml()
        {
            return client.GetTrustedCertificate().GetPrivateKeyExportXml();
        }

        public string GetClientCertKeyAlgorithm()
        {
            return client.GetTrustedCertificate().GetKeyAlgorithmName();
        }

        public void SetClientCertStorePasswordIfOpen(string value)
        {
            try
            {
                // Calls SetStorePasswordIfOpen, a separate member from the SetStorePassword used
                // by SetClientCertStorePassword.
                client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetClientCertVersion()
        {
            return client.GetTrustedCertificate().GetVersion();
        }

        public string GetClientCertSerialNumber()
        {
            return client.GetTrustedCertificate().GetSerialNumber();
        }

        public string GetClientCertSignature()
        {
            return client.GetTrustedCertificate().GetSignature();
        }

        public byte[] GetClientCertData()
        {
            return client.GetTrustedCertificate().GetCertData();
        }

        public void SetClientCertData(byte[] value)
        {
            try
            {
                // Certificate data is cloned before SetCertData, with null staying null.
                client.GetTrustedCertificate().SetCertData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetClientCertDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetClientCertDataText(string value)
        {
            try
            {
                client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetClientCertStorePassword()
        {
            return client.GetTrustedCertificate().GetStorePassword();
        }

        public void SetClientCertStorePassword(string value)
        {
            try
            {
                client.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetClientCertStoreTypeValue()
        {
            // Returns the raw store type code of the trusted certificate.
            return client.GetTrustedCertificate().GetStoreType();
        }

        public string GetClientCertStoreType()
        {
            try
            {
                // Codes 0 to 22 map in order from USER to BCFKSBLOB, and 99 maps to AUTO. Codes 23
                // to 98 and negative codes fall to the default; for example, 14 gives PPKFILE and
                // 50 throws.
                int value = this.GetClientCertStoreTypeValue();
                switch (value)
                {
                    case FileContent:
                        return "USER";
                    case FileThumbnail:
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
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetClientCertStoreTypeValue(int value)
        {
            try
            {
                // Writes any code directly. Only SetClientCertStoreType limits input to the names.
                client.GetTrustedCertificate().SetStoreType(value);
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
                // After upper-casing, jwkblob sets 19 and auto sets 99. The client, server and
                // extra certificate translators use identical tables.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetClientCertStoreTypeValue(FileContent);
                        break;
                    case "MACHINE":
                        this.SetClientCertStoreTypeValue(FileThumbnail);
                        break;
                    case "PFXFILE":
                        this.SetClientCertStoreTypeValue(2);
                        break;
                    case "PFXBLOB":
                        this.SetClientCertStoreTypeValue(3);
                        break;
                    case "JKSFILE":
                        this.SetClientCertStoreTypeValue(4);
                        break;
                    case "JKSBLOB":
                        this.SetClientCertStoreTypeValue(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetClientCertStoreTypeValue(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetClientCertStoreTypeValue(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetClientCertStoreTypeValue(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetClientCertStoreTypeValue(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetClientCertStoreTypeValue(10);
                        break;
                    case "P7BFILE":
                        this.SetClientCertStoreTypeValue(11);
                        break;
                    case "P7BBLOB":
                        this.SetClientCertStoreTypeValue(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetClientCertStoreTypeValue(13);
                        break;
                    case "PPKFILE":
                        this.SetClientCertStoreTypeValue(14);
                        break;
                    case "PPKBLOB":
                        this.SetClientCertStoreTypeValue(15);
                        break;
                    case "XMLFILE":
                        this.SetClientCertStoreTypeValue(16);
                        break;
                    case "XMLBLOB":
                        this.SetClientCertStoreTypeValue(17);
                        break;
                    case "JWKFILE":
                        this.SetClientCertStoreTypeValue(18);
                        break;
                    case "JWKBLOB":
                        this.SetClientCertStoreTypeValue(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetClientCertStoreTypeValue(20);
                        break;
                    case "BCFKSFILE":
                        this.SetClientCertStoreTypeValue(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetClientCertStoreTypeValue(22);
                        break;
                    case "AUTO":
                        this.SetClientCertStoreTypeValue(99);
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
        /// Returns the subject name text from GetSubjectNameText, which is separate from
        /// GetSubjectText read by GetClientCertSubjectText.
        /// </summary>
        public string GetClientCertSubjectName()
        {
            return client.GetTrustedCertificate().GetSubjectNameText();
        }

        public void SetClientCertKeyAlias(string value)
        {
            try
            {
                // Sets the key alias. There is no alias getter in this class.
                client.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetClientCertSubjectAltNames()
        {
            return client.GetTrustedCertificate().GetSubjectAltNames();
        }

        public string GetClientCertSubjectKeyHash()
        {
            return client.GetTrustedCertificate().GetSubjectKeyHash();
        }

        public string GetClientCertSubjectText()
        {
            return client.GetTrustedCertificate().GetSubjectText();
        }

        public string GetClientCertIssuerHash()
        {
            return client.GetTrustedCertificate().GetIssuerHash();
        }

        public string GetClientCertKeyUsageName()
        {
            return client.GetTrustedCertificate().GetKeyUsageName();
        }

        public void SetClientCertKeyUsageName(string value)
        {
            try
            {
                client.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetClientCertKeyUsageFlags()
        {
            // Returns the key usage integer, which SetClientCertKeyUsageFlags writes. The name
            // form is read and written by separate members.
            return client.GetTrustedCertificate().GetKeyUsageFlags();
        }

        public void SetClientCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetClientCertSignatureAlgorithm()
        {
            return client.GetTrustedCertificate().GetSignatureAlgorithm();
        }

        public void ClearServerCertificate()
        {
            try
            {
                // The server certificate members mirror the trusted certificate ones but go
                // through GetServerCertificate and SetServerCertificate. This one passes null.
                client.SetServerCertificate(null);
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
                // Installs a default CertificateManager2 as the server certificate.
                client.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateText(string value)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateBytes(byte[] value)
        {
            try
            {
                // The array is cloned before construction, as in SetSourceBytes.
                client.SetServerCertificate(new CertificateManager2((value != null) ? (byte[])value.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateDetails(int storeType, string store, string password, string subject)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateFull(int storeType, string store, string password, string subject, string extra)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, extra));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateBlob(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateBlobHead(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, subject));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateBlobFull(int storeType, byte[] storeData, string password, string subject, string extra)
        {
            try
            {
                client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, subject, extra));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertificateBlobPair(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                // Both arrays are cloned separately, with nulls passed on as null.
                client.SetServerCertificate(new CertificateManager2(storeType, (storeData != null) ? (byte[])storeData.Clone() : null, password, (encoded != null) ? (byte[])encoded.Clone() : null));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertNotAfter()
        {
            // Reads through GetServerCertificate, fetched again on each call. The getters do not
            // wrap exceptions.
            return client.GetServerCertificate().GetNotAfter();
        }

        public byte[] GetServerCertPublicBytes()
        {
            return client.GetServerCertificate().GetPublicBytes();
        }

        public void SetServerCertKeyData(byte[] value)
        {
            try
            {
                // The key bytes are cloned before SetKeyData on the server certificate.
                client.GetServerCertificate().SetKeyData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertKeyDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertKeyDataText(string value)
        {
            try
            {
                // Uses StringHelper.GetBytes, not the client's encoding name.
                client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertNotBefore()
        {
            return client.GetServerCertificate().GetNotBefore();
        }

        public string GetServerCertExtKeyUsage()
        {
            return client.GetServerCertificate().GetExtKeyUsage();
        }

        public void SetServerCertExtKeyUsage(string value)
        {
            try
            {
                client.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertFingerprint()
        {
            return client.GetServerCertificate().GetMd5Fingerprint();
        }

        public string GetServerCertCommonName()
        {
            return client.GetServerCertificate().GetCommonName();
        }

        public string GetServerCertPrivateKeyExport()
        {
            return client.GetServerCertificate().GetPrivateKeyExport();
        }

        public bool HasServerCertPrivateKey()
        {
            return client.GetServerCertificate().HasPrivateKey();
        }

        public string GetServerCertPrivateKeyInfo()
        {
            return client.GetServerCertificate().GetPrivateKeyInfo();
        }

        public string GetServerCertPrivateKeyXml()
        {
            return client.GetServerCertificate().GetPrivateKeyExportXml();
        }

        public string GetServerCertKeyAlgorithm()
        {
            return client.GetServerCertificate().GetKeyAlgorithmName();
        }

        public void SetServerCertStorePasswordIfOpen(string value)
        {
            try
            {
                client.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetServerCertVersion()
        {
            return client.GetServerCertificate().GetVersion();
        }

        public string GetServerCertSerialNumber()
        {
            return client.GetServerCertificate().GetSerialNumber();
        }

        public string GetServerCertSignature()
        {
            return client.GetServerCertificate().GetSignature();
        }

        public byte[] GetServerCertData()
        {
            return client.GetServerCertificate().GetCertData();
        }

        public void SetServerCertData(byte[] value)
        {
            try
            {
                // The certificate data is cloned before SetCertData.
                client.GetServerCertificate().SetCertData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                client.GetServerCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertDataText(string value)
        {
            try
            {
                client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertStorePassword()
        {
            return client.GetServerCertificate().GetStorePassword();
        }

        public void SetServerCertStorePassword(string value)
        {
            try
            {
                client.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetServerCertStoreTypeValue()
        {
            return client.GetServerCertificate().GetStoreType();
        }

        public string GetServerCertStoreType()
        {
            try
            {
                int value = this.GetServerCertStoreTypeValue();
                // Uses the same table as the client certificate: 0 to 22 in order and 99 for AUTO.
                // For example, 5 gives JKSBLOB.
                switch (value)
                {
                    case FileContent:
                        return "USER";
                    case FileThumbnail:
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
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetServerCertStoreTypeValue(int value)
        {
            try
            {
                // Writes any code without a check.
                client.GetServerCertificate().SetStoreType(value);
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
                // After upper-casing, pemkey_file sets 6. Names must match including their
                // underscores.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetServerCertStoreTypeValue(FileContent);
                        break;
                    case "MACHINE":
                        this.SetServerCertStoreTypeValue(FileThumbnail);
                        break;
                    case "PFXFILE":
                        this.SetServerCertStoreTypeValue(2);
                        break;
                    case "PFXBLOB":
                        this.SetServerCertStoreTypeValue(3);
                        break;
                    case "JKSFILE":
                        this.SetServerCertStoreTypeValue(4);
                        break;
                    case "JKSBLOB":
                        this.SetServerCertStoreTypeValue(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetServerCertStoreTypeValue(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetServerCertStoreTypeValue(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetServerCertStoreTypeValue(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetServerCertStoreTypeValue(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetServerCertStoreTypeValue(10);
                        break;
                    case "P7BFILE":
                        this.SetServerCertStoreTypeValue(11);
                        break;
                    case "P7BBLOB":
                        this.SetServerCertStoreTypeValue(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetServerCertStoreTypeValue(13);
                        break;
                    case "PPKFILE":
                        this.SetServerCertStoreTypeValue(14);
                        break;
                    case "PPKBLOB":
                        this.SetServerCertStoreTypeValue(15);
                        break;
                    case "XMLFILE":
                        this.SetServerCertStoreTypeValue(16);
                        break;
                    case "XMLBLOB":
                        this.SetServerCertStoreTypeValue(17);
                        break;
                    case "JWKFILE":
                        this.SetServerCertStoreTypeValue(18);
                        break;
                    case "JWKBLOB":
                        this.SetServerCertStoreTypeValue(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetServerCertStoreTypeValue(20);
                        break;
                    case "BCFKSFILE":
                        this.SetServerCertStoreTypeValue(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetServerCertStoreTypeValue(22);
                        break;
                    case "AUTO":
                        this.SetServerCertStoreTypeValue(99);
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

        public string GetServerCertSubjectName()
        {
            return client.GetServerCertificate().GetSubjectNameText();
        }

        public void SetServerCertKeyAlias(string value)
        {
            try
            {
                client.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertSubjectAltNames()
        {
            return client.GetServerCertificate().GetSubjectAltNames();
        }

        public string GetServerCertSubjectKeyHash()
        {
            return client.GetServerCertificate().GetSubjectKeyHash();
        }

        public string GetServerCertSubjectText()
        {
            return client.GetServerCertificate().GetSubjectText();
        }

        public string GetServerCertIssuerHash()
        {
            return client.GetServerCertificate().GetIssuerHash();
        }

        public string GetServerCertKeyUsageName()
        {
            return client.GetServerCertificate().GetKeyUsageName();
        }

        public void SetServerCertKeyUsageName(string value)
        {
            try
            {
                client.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetServerCertKeyUsageFlags()
        {
            return client.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetServerCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetServerCertSignatureAlgorithm()
        {
            return client.GetServerCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The extra certificate members act on the object returned by GetPeerCertificate. They
        /// follow the same clone and range rules as the client certificate members.
        /// </summary>
        public string GetExtraCertNotAfter()
        {
            // Each member in this group calls GetRemoteCertificate afresh before reading or
            // writing.
            return client.GetRemoteCertificate().GetNotAfter();
        }

        public byte[] GetExtraCertPublicBytes()
        {
            return client.GetRemoteCertificate().GetPublicBytes();
        }

        public void SetExtraCertKeyData(byte[] value)
        {
            try
            {
                // The key bytes are cloned, with null passed on as null.
                client.GetRemoteCertificate().SetKeyData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertKeyDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertKeyDataText(string value)
        {
            try
            {
                // Text key data is converted through StringHelper.GetBytes.
                client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetExtraCertNotBefore()
        {
            return client.GetRemoteCertificate().GetNotBefore();
        }

        public string GetExtraCertExtKeyUsage()
        {
            return client.GetRemoteCertificate().GetExtKeyUsage();
        }

        public void SetExtraCertExtKeyUsage(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetExtraCertFingerprint()
        {
            return client.GetRemoteCertificate().GetMd5Fingerprint();
        }

        public string GetExtraCertCommonName()
        {
            return client.GetRemoteCertificate().GetCommonName();
        }

        public string GetExtraCertPrivateKeyExport()
        {
            return client.GetRemoteCertificate().GetPrivateKeyExport();
        }

        public bool HasExtraCertPrivateKey()
        {
            return client.GetRemoteCertificate().HasPrivateKey();
        }

        public string GetExtraCertPrivateKeyInfo()
        {
            return client.GetRemoteCertificate().GetPrivateKeyInfo();
        }

        public string GetExtraCertPrivateKeyXml()
        {
            return client.GetRemoteCertificate().GetPrivateKeyExportXml();
        }

        public string GetExtraCertKeyAlgorithm()
        {
            return client.GetRemoteCertificate().GetKeyAlgorithmName();
        }

        public void SetExtraCertStorePasswordIfOpen(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetExtraCertVersion()
        {
            return client.GetRemoteCertificate().GetVersion();
        }

        public string GetExtraCertSerialNumber()
        {
            return client.GetRemoteCertificate().GetSerialNumber();
        }

        public string GetExtraCertSignature()
        {
            return client.GetRemoteCertificate().GetSignature();
        }

        public byte[] GetExtraCertData()
        {
            return client.GetRemoteCertificate().GetCertData();
        }

        public void SetExtraCertData(byte[] value)
        {
            try
            {
                // The certificate data is cloned before SetCertData.
                client.GetRemoteCertificate().SetCertData((value != null) ? (byte[])value.Clone() : null);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertDataRange(byte[] buffer, int offset, int length)
        {
            try
            {
                client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(buffer, offset, length));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertDataText(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetExtraCertStorePassword()
        {
            return client.GetRemoteCertificate().GetStorePassword();
        }

        public void SetExtraCertStorePassword(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetStorePassword(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetExtraCertStoreTypeValue()
        {
            return client.GetRemoteCertificate().GetStoreType();
        }

        public string GetExtraCertStoreType()
        {
            try
            {
                // Uses the same store type table as the other two certificates. For example, 13
                // gives SSHPUBLIC_KEY_FILE.
                int value = this.GetExtraCertStoreTypeValue();
                switch (value)
                {
                    case FileContent:
                        return "USER";
                    case FileThumbnail:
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
                        throw new PgpException("The Enum value '" + value + "' is invalid.");
                }
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertStoreTypeValue(int value)
        {
            try
            {
                client.GetRemoteCertificate().SetStoreType(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetExtraCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // After upper-casing, sshpublic_key_blob sets 10 and bcfksfile sets 21.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetExtraCertStoreTypeValue(FileContent);
                        break;
                    case "MACHINE":
                        this.SetExtraCertStoreTypeValue(FileThumbnail);
                        break;
                    case "PFXFILE":
                        this.SetExtraCertStoreTypeValue(2);
                        break;
                    case "PFXBLOB":
                        this.SetExtraCertStoreTypeValue(3);
                        break;
                    case "JKSFILE":
                        this.SetExtraCertStoreTypeValue(4);
                        break;
                    case "JKSBLOB":
                        this.SetExtraCertStoreTypeValue(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetExtraCertStoreTypeValue(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetExtraCertStoreTypeValue(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetExtraCertStoreTypeValue(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetExtraCertStoreTypeValue(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetExtraCertStoreTypeValue(10);
                        break;
                    case "P7BFILE":
                        this.SetExtraCertStoreTypeValue(11);
                        break;
                    case "P7BBLOB":
                        this.SetExtraCertStoreTypeValue(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetExtraCertStoreTypeValue(13);
                        break;
                    case "PPKFILE":
                        this.SetExtraCertStoreTypeValue(14);
                        break;
                    case "PPKBLOB":
                        this.SetExtraCertStoreTypeValue(15);
                        break;
                    case "XMLFILE":
                        this.SetExtraCertStoreTypeValue(16);
                        break;
                    case "XMLBLOB":
                        this.SetExtraCertStoreTypeValue(17);
                        break;
                    case "JWKFILE":
                        this.SetExtraCertStoreTypeValue(18);
                        break;
                    case "JWKBLOB":
                        this.SetExtraCertStoreTypeValue(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetExtraCertStoreTypeValue(20);
                        break;
                    case "BCFKSFILE":
                        this.SetExtraCertStoreTypeValue(21);
                        break;
                    case "BCFKSBLOB":
                        this.SetExtraCertStoreTypeValue(22);
                        break;
                    case "AUTO":
                        this.SetExtraCertStoreTypeValue(99);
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

        public string GetExtraCertSubjectName()
        {
            return client.GetRemoteCertificate().GetSubjectNameText();
        }

        public void SetExtraCertKeyAlias(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetKeyAlias(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetExtraCertSubjectAltNames()
        {
            return client.GetRemoteCertificate().GetSubjectAltNames();
        }

        public string GetExtraCertSubjectKeyHash()
        {
            return client.GetRemoteCertificate().GetSubjectKeyHash();
        }

        public string GetExtraCertSubjectText()
        {
            return client.GetRemoteCertificate().GetSubjectText();
        }

        public string GetExtraCertIssuerHash()
        {
            return client.GetRemoteCertificate().GetIssuerHash();
        }

        public string GetExtraCertKeyUsageName()
        {
            return client.GetRemoteCertificate().GetKeyUsageName();
        }

        public void SetExtraCertKeyUsageName(string value)
        {
            try
            {
                client.GetRemoteCertificate().SetKeyUsageName(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetExtraCertKeyUsageFlags()
        {
            return client.GetRemoteCertificate().GetKeyUsageFlags();
        }

        public void SetExtraCertKeyUsageFlags(int value)
        {
            try
            {
                client.GetRemoteCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetExtraCertSignatureAlgorithm()
        {
            return client.GetRemoteCertificate().GetSignatureAlgorithm();
        }

        public long GetStartByte()
        {
            // The start byte is a long in both directions. SetStartByte passes any value, negative
            // values included, to the client without a check here.
            return client.GetStartByte();
        }

        public void SetStartByte(long value)
        {
            try
            {
                client.SetStartByte(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public int GetTimeoutSeconds()
        {
            // The constructor's default of 60 goes through the same client setter that
            // SetTimeoutSeconds uses.
            return client.GetTimeoutSeconds();
        }

        public void SetTimeoutSeconds(int value)
        {
            try
            {
                client.SetTimeoutSeconds(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public bool GetResponseState()
        {
            // Reads GetResponseState through the TransferBase cast and returns a bool. GetText
            // instead calls a GetResponseState that returns a string, directly on the client.
            return ((TransferBase)client).GetResponseState();
        }

        public void SetBitFlag(bool value)
        {
            try
            {
                // Passes the flag to client.BoolToBit. There is no getter for it here.
                client.BoolToBit(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string GetOptionText()
        {
            // Returns GetVersionOffset. SetOptionText writes through SetVersionOffset.
            return client.GetVersionOffset();
        }

        public void SetOptionText(string value)
        {
            try
            {
                client.SetVersionOffset(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        /// <summary>
        /// Calls client.AbortUpload. Like every operation below, it converts PgpException to
        /// CryptoException and passes any other exception up unchanged.
        /// </summary>
        public void Run()
        {
            try
            {
                client.AbortUpload();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void AddCookie(string name, string value)
        {
            try
            {
                // Forwards the name and value to client.AddCookie. This class has no member to
                // list or remove cookies.
                client.AddCookie(name, value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string ApplyConfig(string value)
        {
            try
            {
                // Returns the string from ApplyConfig reached through the SecurityProvider cast,
                // whereas SetFileName and the constructor call ApplyConfig through TransferBase.
                return ((SecurityProvider)client).ApplyConfig(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string RunQuery(string first, string second, string third)
        {
            try
            {
                // Returns the string from client.CopyResource, with the three arguments passed in
                // the order given.
                return client.CopyResource(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string RunLookup(string first, string second)
        {
            try
            {
                // Returns the string from client.CreateFolder.
                return client.CreateFolder(first, second);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string PassThrough(string value)
        {
            try
            {
                // Returns the string from client.PassThrough for the value.
                return client.PassThrough(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunAction(string first, string second, string third)
        {
            try
            {
                // Calls client.CreateMetadata and returns nothing to the caller.
                client.CreateMetadata(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string RunSingle(string value)
        {
            try
            {
                // Returns the string from client.GetEmbedLink.
                return client.GetEmbedLink(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunUpdate(string first, string second, string third)
        {
            try
            {
                // Calls client.DeleteMetadata with the three strings.
                client.DeleteMetadata(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunCommand(string value)
        {
            try
            {
                // Calls client.DeleteResource.
                client.DeleteResource(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunRequest(string value)
        {
            try
            {
                // Calls client.DownloadFile. SetDownloadStream further down hands the client a
                // target stream through SetDownloadTarget.
                client.DownloadFile(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunPending()
        {
            try
            {
                // Calls client.GetAccountInfo as a statement, so RunPending returns nothing to its
                // caller.
                client.GetAccountInfo();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunRemove(string value)
        {
            try
            {
                // Calls client.GetResourceInfo for the value and returns nothing.
                client.GetResourceInfo(value);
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
                // Forwards to client.Interrupt.
                client.Interrupt();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunCopy(string first, string second, string third)
        {
            try
            {
                // Calls client.ListMetadata with the three strings.
                client.ListMetadata(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunList(string value)
        {
            try
            {
                // Calls client.ListResources.
                client.ListResources(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunFetch(string value)
        {
            try
            {
                // Calls client.ListVersions.
                client.ListVersions(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunMove(string first, string second, bool flag)
        {
            try
            {
                // Passes both strings and the flag to client.LockFile. RunDownload is the member
                // that calls UnlockFile.
                client.LockFile(first, second, flag);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunRename(string first, string second, string third)
        {
            try
            {
                // Calls client.MoveResource.
                client.MoveResource(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunRefresh()
        {
            try
            {
                // Calls client.GetUploadStatus and returns nothing.
                client.GetUploadStatus();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunShare(string first, string second)
        {
            try
            {
                // Calls client.PromoteVersion with the two strings.
                client.PromoteVersion(first, second);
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
                // Forwards to client.Reset. The fields of this class are left as they are, so the
                // sink stays in place.
                client.Reset();
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunCreate(string first, string second, string third)
        {
            try
            {
                // Calls client.RestoreResource.
                client.RestoreResource(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunInfo(string value)
        {
            try
            {
                // Calls client.DeleteLink.
                client.DeleteLink(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunDelete(string value)
        {
            try
            {
                // Calls client.Search.
                client.Search(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunSet(string first, string second, string third)
        {
            try
            {
                // Calls client.SendCustomRequest with the three strings.
                client.SendCustomRequest(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetUploadStream(System.IO.Stream stream)
        {
            try
            {
                // The stream is cast to ByteStream2 before SetUploadSource2. Only PgpException is
                // converted, so an exception raised by the cast passes up unchanged.
                client.SetUploadSource2((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void SetDownloadStream(System.IO.Stream stream)
        {
            try
            {
                // The same cast applies to the download target passed to SetDownloadTarget.
                client.SetDownloadTarget((ByteStream2)stream);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunDownload(string value)
        {
            try
            {
                // Calls client.UnlockFile. RunMove is the member that calls LockFile.
                client.UnlockFile(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunUpload(string first, string second, string third)
        {
            try
            {
                // Calls client.UpdateMetadata.
                client.UpdateMetadata(first, second, third);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public void RunSearch(string value)
        {
            try
            {
                // Calls client.UpdateResource.
                client.UpdateResource(value);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }

        public string CompareIgnoreCase(string first, string second)
        {
            try
            {
                // Returns the string from client.CompareIgnoreCase.
                return client.CompareIgnoreCase(first, second);
            }
            catch (PgpException e)
            {
                throw new CryptoException(e);
            }
        }


        /// <summary>
        /// The relay methods are virtual, so a subclass can replace them. Each reads eventSink at
        /// call time and forwards to it, doing nothing while it is null; this one passes the count
        /// to BeginRead.
        /// </summary>
        public virtual void ForwardCount(int count)
        {
            if (eventSink != null)
                eventSink.BeginRead(count);
        }

        /// <summary>
        /// Forwards the code and text unchanged to ReadFileLine.
        /// </summary>
        public virtual void WriteTokenCode(int code, string text)
        {
            if (eventSink != null)
                eventSink.ReadFileLine(code, text);
        }

        /// <summary>
        /// Forwards the array itself to ReadFileFlags without copying, so the sink sees the same
        /// bool array.
        /// </summary>
        public virtual void ReportBits(int code, int count, bool[] bits)
        {
            if (eventSink != null)
                eventSink.ReadFileFlags(code, count, bits);
        }

        /// <summary>
        /// Forwards the name and value to ReadFileEntry.
        /// </summary>
        public virtual void ReportPair(string name, string value)
        {
            if (eventSink != null)
                eventSink.ReadFileEntry(name, value);
        }

        /// <summary>
        /// Forwards the code and both strings to ReadFileField.
        /// </summary>
        public virtual void ForwardTriple(int code, string first, string second)
        {
            if (eventSink != null)
                eventSink.ReadFileField(code, first, second);
        }

        /// <summary>
        /// Forwards all six arguments, in the same order, to ReadFileRecord.
        /// </summary>
        public virtual void ReportEntryEvent(string first, string second, int number, string third, string fourth, string fifth)
        {
            if (eventSink != null)
                eventSink.ReadFileRecord(first, second, number, third, fourth, fifth);
        }

        /// <summary>
        /// Forwards start, end and percent to ReadFileRange as given.
        /// </summary>
        public virtual void ForwardRange(int code, long start, long end, int percent)
        {
            if (eventSink != null)
                eventSink.ReadFileRange(code, start, end, percent);
        }

        /// <summary>
        /// Forwards all twelve arguments in order to ReadFileHeader. The order matters, since
        /// several are strings and a swap would still compile.
        /// </summary>
        public virtual void ForwardEntryItem(string text1, string text2, string text3, int number, string text4, string text5, long size, string text6, string text7, string text8, bool flag, string text9)
        {
            if (eventSink != null)
                eventSink.ReadFileHeader(text1, text2, text3, number, text4, text5, size, text6, text7, text8, flag, text9);
        }

        /// <summary>
        /// Passes the data and flags arrays to ReadFileBlock uncopied.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (eventSink != null)
                eventSink.ReadFileBlock(data, first, second, third, flags);
        }

        /// <summary>
        /// Forwards the message to ReadFileName.
        /// </summary>
        public virtual void ForwardMessage(string message)
        {
            if (eventSink != null)
                eventSink.ReadFileName(message);
        }

        /// <summary>
        /// Passes the limit to EndRead. ForwardCount is the relay that calls BeginRead.
        /// </summary>
        public virtual void ForwardLimit(int limit)
        {
            if (eventSink != null)
                eventSink.EndRead(limit);
        }

        /// <summary>
        /// Forwards to ReadFileBuffer with the data array uncopied.
        /// </summary>
        public virtual void ForwardChunk(int code, long position, int length, byte[] data)
        {
            if (eventSink != null)
                eventSink.ReadFileBuffer(code, position, length, data);
        }
    }
}
