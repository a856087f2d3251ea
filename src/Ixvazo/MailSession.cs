/*
 * Wraps one SignedDataBuilder in a flat set of get, set, list and action methods for a mail
 * session. Most setters and actions turn a PgpException into a CryptoException, while getters and
 * list add or remove calls pass results and errors through unchanged. The constructor seeds the
 * builder through the same client setters that the public setters use, so those seeded values are
 * what a new session reports. Four certificate objects (signing, verification, decryption and
 * remote) each get a parallel family of accessors, and three lists (attachments, certificates and
 * recipients) are edited by index. Integer options have Name twins that map numeric codes to
 * upper-case strings and back, and callbacks at the end relay events to an optional
 * IMailEventSink.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// Builds on MailClientBase2 and implements IItemWriter, IBaseWriter2 and IDisposable. Apart
    /// from the constants, the class holds only the client reference and the event sink, and every
    /// operation other than the event relays forwards to client.
    /// </summary>
    internal class MailSession : MailClientBase2, IItemWriter, IBaseWriter2, IDisposable
    {
        /// <summary>
        /// Authentication codes 0 to 7. GetAuthenticationTypeName and SetAuthenticationTypeName map
        /// these same numbers to USER_PASSWORD through XOAUTH2, and the constructor starts the
        /// session at 0.
        /// </summary>
        public const int AuthUserPassword = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthApop = 3;
        public const int AuthSaslPlain = 4;
        public const int AuthSaslDigestMd5 = 5;
        public const int AuthKerberos = 6;
        public const int AuthXOAuth2 = 7;
        /// <summary>
        /// Codes read and written by GetSecurityMode and SetSecurityMode, matching the names
        /// AUTOMATIC, IMPLICIT, EXPLICIT and NONE in that order. The constructor stores 3, so a new
        /// session reports NONE until it is changed.
        /// </summary>
        public const int SslAutomatic = 0;
        public const int SslImplicit = 1;
        public const int SslExplicit = 2;
        public const int SslNone = 3;
        /// <summary>
        /// Sensitivity codes 0 to 3, in the same order as the names in GetSensitivityName and
        /// SetSensitivityName. The constructor starts at 0, which reads back as UNSPECIFIED.
        /// </summary>
        public const int SensitivityUnspecified = 0;
        public const int SensitivityPersonal = 1;
        public const int SensitivityPrivate = 2;
        public const int SensitivityCompanyConfidential = 3;
        /// <summary>
        /// Priority codes for GetPriority and SetPriority, which store them through
        /// client.GetImportance and client.SetImportance. NORMAL is 2 in this set but 1 in the
        /// importance set below, so the two sets of numbers must not be mixed.
        /// </summary>
        public const int PriorityUnspecified = 0;
        public const int PriorityHigh = 1;
        public const int PriorityNormal = 2;
        public const int PriorityLow = 3;
        /// <summary>
        /// Importance codes for GetImportance and SetImportance, which store them through
        /// client.GetPriority and client.SetPriority. The numbers overlap with the priority codes
        /// but carry different names: a stored 1 reads as NORMAL here and as HIGH in
        /// GetPriorityName.
        /// </summary>
        public const int ImportanceUnspecified = 0;
        public const int ImportanceNormal = 1;
        public const int ImportanceUrgent = 2;
        public const int ImportanceNonUrgent = 3;

        /// <summary>
        /// The single SignedDataBuilder that every forwarding member uses. It becomes null after
        /// Dispose. It also stays null if its own construction throws a PgpException, because the
        /// constructor swallows that exception. In either case every member except Dispose,
        /// SetEventSink and the event relays fails with NullReferenceException.
        /// </summary>
        private SignedDataBuilder client;
        /// <summary>
        /// Receiver for relayed events. Null is allowed and makes every relay a no-op, and
        /// SetEventSink can replace it at any time.
        /// </summary>
        private IMailEventSink eventSink;

        /// <summary>
        /// Creates a session with no event sink. Through the constructor chain, the builder's owner
        /// becomes this session.
        /// </summary>
        public MailSession() : this(null)
        {
        }


        /// <summary>
        /// Chains to the full constructor with a null owner. The full constructor then substitutes
        /// this instance for the null owner.
        /// </summary>
        public MailSession(IMailEventSink eventSink) : this(eventSink, null)
        {
        }


        /// <summary>
        /// Creates the builder, passing this session as its first argument and the owner as its
        /// second, or this when owner is null. It then seeds the builder's defaults.
        /// </summary>
        public MailSession(IMailEventSink eventSink, object owner)
        {
            // The sink is stored before the try block, so it is in place even when everything
            // after it fails.
            this.eventSink = eventSink;
            // Any PgpException in this block is swallowed and the object still constructs.
            // Defaults after the failing call are not applied, and if the SignedDataBuilder
            // constructor itself threw, client stays null.
            try {
                client = new SignedDataBuilder(this, owner == null ? this : owner);
                // Each call below goes through the same client setter that a public setter uses,
                // so together they define a fresh session's state. This call backs
                // SetAuthenticationType and starts at code 0 (USER_PASSWORD).
                client.SetState2(0);
                ((MailSender)client).SetBccAddresses("");
                // Empty starting value for the slot that SetUserName writes and GetUserName reads.
                client.SetCcAddresses("");
                // Empty starting value for the slot that SetLocalDomain writes and GetServerBanner
                // reads.
                client.SetReturnReceiptTo("");
                // Goes through the setter that SetRemoteDomain uses. Apart from the string given
                // to ApplyConfig below, this is the only non-empty string among these defaults.
                client.SetThreadCulture("3DES");
                // Empty starting value for the slot that SetLogPath writes and GetLogPath reads.
                client.SetSender("");
                // Backs SetPriority: it starts at 0, which GetPriorityName reads back as
                // UNSPECIFIED.
                client.SetImportance(0);
                // Backs SetDeliveryReceipt and starts it at true.
                client.SetRequirePss(true);
                // Backs SetReadReceiptRequested and starts it at false.
                client.SetPlatformSecurityApi(false);
                ((MailSender)client).SetServerAddress("");
                // Empty starting value for the setter that SetReplyTo uses.
                client.SetServerCaKey("");
                // Empty starting value for the slot that SetSender writes and GetSender reads.
                client.SetMessageText("");
                // Backs SetDraft and starts it at true, which is what IsDraft reads back through
                // GetHtmlStreamMode.
                client.SetHtmlStreamMode(true);
                // Backs SetImportance, whose client setter is SetPriority. The value 0 reads back
                // as UNSPECIFIED in GetImportanceName.
                client.SetPriority(0);
                // Empty start for the slot that SetReferences and GetReferences use.
                client.SetDispositionNotificationTo("");
                // Empty start for the slot that SetComments and GetComments use.
                client.SetReplyTo("");
                // Empty start for the slot that SetKeywords and GetKeywords use.
                client.SetToAddresses("");
                // Backs SetSensitivity, starting at 0 (UNSPECIFIED).
                client.SetSensitivity(0);
                // The same client call that SetContentType makes, applied here with a fixed string
                // as the starting content type.
                client.ApplyConfig("SHA256");
                // Backs SetSecurityMode. The value 3 is SslNone, so GetSecurityModeName returns
                // NONE on a new session.
                client.SetConnectionMode(3);
                // Empty start for the slot that SetCharset writes and GetCharset reads.
                client.SetSubject("");
                // Backs SetCompressionLevel, so GetCompressionLevel on a new session returns 60.
                client.SetTimeoutSeconds(60);
            }
            catch (PgpException)
            {
            }

        }


        /// <summary>
        /// Releases the builder at most once. After disposal, every member that forwards to client
        /// dereferences null and throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            // The null check also covers a session whose builder was never created because
            // construction failed.
            if(client != null)
            {
                client.Dispose();
                // Clearing the field makes a second Dispose call a harmless no-op instead of
                // disposing the builder twice.
                client = null;
            }

        }


        /// <summary>
        /// Replaces the event receiver without touching client. Passing null silences all relays
        /// from then on, and relays already running use whichever sink they read.
        /// </summary>
        public void SetEventSink(IMailEventSink eventSink)
        {
            this.eventSink = eventSink;
        }


        /// <summary>
        /// Removes the attachment at index. Bounds checking belongs to the list that GetAttachments
        /// returns, and its exception is not converted to CryptoException.
        /// </summary>
        public void RemoveAttachmentAt(int index)
        {
            client.GetAttachments().RemoveAt(index);
        }


        public void ClearAttachments()
        {
            // Empties the attachment list, after which any index a caller still holds no longer
            // refers to an attachment.
            client.GetAttachments().Clear();
        }


        /// <summary>
        /// Adds a blank MailAttachment for the caller to fill through the indexed setters such as
        /// SetAttachmentFile, SetAttachmentName and SetAttachmentStream.
        /// </summary>
        public void AddEmptyAttachment()
        {
            client.GetAttachments().Add(new MailAttachment());
        }


        /// <summary>
        /// Adds an attachment built from a file name alone. When and whether the file is read is
        /// left to MailAttachment.
        /// </summary>
        public void AddAttachmentFile(string fileName)
        {
            client.GetAttachments().Add(new MailAttachment(fileName));
        }


        /// <summary>
        /// Adds an attachment from a file name plus a separate name string, both passed unchanged
        /// to the MailAttachment constructor.
        /// </summary>
        public void AddAttachmentWithName(string fileName, string name)
        {
            client.GetAttachments().Add(new MailAttachment(fileName, name));
        }


        /// <summary>
        /// The Stream is cast to ByteStream2, so only a ByteStream2 or null is accepted. Any other
        /// Stream throws InvalidCastException, which is not wrapped.
        /// </summary>
        public void AddAttachmentStream(string name, System.IO.Stream stream)
        {
            client.GetAttachments().Add(new MailAttachment(name, (ByteStream2)stream));
        }


        /// <summary>
        /// Same as AddAttachmentStream with a content type string as a third argument. The same
        /// ByteStream2 cast rule applies.
        /// </summary>
        public void AddAttachmentStreamWithType(string name, System.IO.Stream stream, string contentType)
        {
            client.GetAttachments().Add(new MailAttachment(name, (ByteStream2)stream, contentType));
        }


        /// <summary>
        /// Size of the attachment list. Valid indexes for every indexed attachment member run from
        /// 0 to this count minus one.
        /// </summary>
        public int GetAttachmentCount()
        {
            return client.GetAttachments().Count;
        }


        /// <summary>
        /// Each indexed attachment member casts the list item to MailAttachment, which is the only
        /// item type this class adds. An invalid index fails in the list's indexer before the cast.
        /// </summary>
        public string GetAttachmentName(int index)
        {
            return ((MailAttachment)client.GetAttachments()[index]).GetAttachmentName();
        }


        /// <summary>
        /// Renames the attachment through SetContentName. Only a PgpException is converted; an
        /// index or cast error inside the try passes through unchanged.
        /// </summary>
        public void SetAttachmentName(int index, string name)
        {
            try {
                ((MailAttachment)client.GetAttachments()[index]).SetContentName(name);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the item's GetContentTypeInfo result cast to Stream. A value that is not a
        /// Stream would throw InvalidCastException here.
        /// </summary>
        public System.IO.Stream GetAttachmentStream(int index)
        {
            return (System.IO.Stream)((MailAttachment)client.GetAttachments()[index]).GetContentTypeInfo();
        }


        /// <summary>
        /// Replaces the attachment's stream through SetContentTypeObject. As when adding, the
        /// argument must be a ByteStream2 or null.
        /// </summary>
        public void SetAttachmentStream(int index, System.IO.Stream stream)
        {
            try {
                ((MailAttachment)client.GetAttachments()[index]).SetContentTypeObject((ByteStream2)stream);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// File name of the attachment, read through MailAttachment.GetFieldName.
        /// </summary>
        public string GetAttachmentFile(int index)
        {
            return ((MailAttachment)client.GetAttachments()[index]).GetFieldName();
        }


        /// <summary>
        /// Writes the file name through SetFieldName, the member that GetAttachmentFile reads.
        /// </summary>
        public void SetAttachmentFile(int index, string fileName)
        {
            try {
                ((MailAttachment)client.GetAttachments()[index]).SetFieldName(fileName);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Numeric authentication code. The cast to FileTransfer selects the int-returning GetState
        /// as that type declares it, distinct from the string-returning client.GetState that
        /// GetLocalDomain calls.
        /// </summary>
        public int GetAuthenticationType()
        {
            return ((FileTransfer)client).GetState();
        }


        /// <summary>
        /// Turns the stored code into its name. An unknown code throws PgpException inside the try,
        /// so the caller receives it wrapped in CryptoException.
        /// </summary>
        public string GetAuthenticationTypeName()
        {
            try {
                int authMethod = GetAuthenticationType();
                // For example, a stored code of 5 returns SASLDIGEST_MD5, while 8 or -1 reaches
                // the default branch and becomes the wrapped error.
                switch(authMethod) {
                    case 0:
                        return "USER_PASSWORD";
                    case 1:
                        return "CRAMMD5";
                    case 2:
                        return "NTLM";
                    case 3:
                        return "APOP";
                    case 4:
                        return "SASLPLAIN";
                    case 5:
                        return "SASLDIGEST_MD5";
                    case 6:
                        return "KERBEROS";
                    case 7:
                        return "XOAUTH2";
                    default:
                        throw new PgpException("The Enum value '" + authMethod.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code through client.SetState2. This method does no range check, so any limit
        /// on the value is up to SetState2.
        /// </summary>
        public void SetAuthenticationType(int val)
        {
            try {
                client.SetState2(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Case-insensitive inverse of GetAuthenticationTypeName: the input is upper-cased, matched
        /// against the same eight names and routed through SetAuthenticationType.
        /// </summary>
        public void SetAuthenticationTypeName(string stringValue)
        {
            try {
                // Null is rejected explicitly because ToUpper below would otherwise throw
                // NullReferenceException, which the catch would not convert.
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                // ToUpper follows the current culture. For example, xoauth2 becomes XOAUTH2 and
                // stores 7, while an unlisted string reaches the default branch and surfaces as
                // CryptoException.
                switch(stringValue.ToUpper()) {
                    case "USER_PASSWORD":
                        this.SetAuthenticationType(0);
                        break;
                    case "CRAMMD5":
                        this.SetAuthenticationType(1);
                        break;
                    case "NTLM":
                        this.SetAuthenticationType(2);
                        break;
                    case "APOP":
                        this.SetAuthenticationType(3);
                        break;
                    case "SASLPLAIN":
                        this.SetAuthenticationType(4);
                        break;
                    case "SASLDIGEST_MD5":
                        this.SetAuthenticationType(5);
                        break;
                    case "KERBEROS":
                        this.SetAuthenticationType(6);
                        break;
                    case "XOAUTH2":
                        this.SetAuthenticationType(7);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the slot that SetHost writes through the BccAddresses accessors. The setter goes
        /// through a MailSender cast, and the constructor starts the slot empty.
        /// </summary>
        public string GetHost()
        {
            return client.GetBccAddresses();
        }


        /// <summary>
        /// The MailSender cast binds to SetBccAddresses as MailSender declares it, which can differ
        /// from a SignedDataBuilder member of the same name, so keep the cast when editing.
        /// </summary>
        public void SetHost(string host)
        {
            try {
                ((MailSender)client).SetBccAddresses(host);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetCcAddresses, the slot that SetUserName writes and the constructor
        /// empties.
        /// </summary>
        public string GetUserName()
        {
            return client.GetCcAddresses();
        }


        /// <summary>
        /// Writes client.SetCcAddresses. Any validation of the string is up to client.
        /// </summary>
        public void SetUserName(string userName)
        {
            try {
                client.SetCcAddresses(userName);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes null to client.SetCertificate, dropping whatever CertificateManager2 the other
        /// methods in this group installed.
        /// </summary>
        public void ClearPassword()
        {
            try {
                client.SetCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Installs a default-constructed CertificateManager2 through client.SetCertificate, giving
        /// the signing accessors an object to edit field by field.
        /// </summary>
        public void SetEmptyPassword()
        {
            try {
                client.SetCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Builds a CertificateManager2 from the single string argument and installs it. Any
        /// failure reading the argument surfaces as CryptoException only if it is raised as
        /// PgpException.
        /// </summary>
        public void SetPassword(string fileName)
        {
            try {
                client.SetCertificate(new CertificateManager2(fileName));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Copies the array before handing it on, so later changes to the caller's array do not
        /// reach the certificate. A null array stays null rather than failing.
        /// </summary>
        public void SetPasswordBytes(byte[] keyBytes)
        {
            try {
                client.SetCertificate(new CertificateManager2(keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Four-argument form: type is passed unchanged as the first constructor argument, followed
        /// by the file name and two password strings.
        /// </summary>
        public void SetSigningKeyFile(int type, string fileName, string password, string keyPassword)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, fileName, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Same as SetSigningKeyFile with an extra alias string for CertificateManager2.
        /// </summary>
        public void SetSigningKeyFileWithPassword(int type, string fileName, string password, string keyPassword, string alias)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, fileName, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The fourth constructor argument here is a byte array, cloned with the same
        /// null-preserving rule as SetPasswordBytes.
        /// </summary>
        public void SetSigningKeyBytes(int type, string fileName, string password, byte[] keyBytes)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, fileName, password, keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Key material comes from a byte array instead of a file. Only the array is copied; the
        /// two strings pass as given.
        /// </summary>
        public void SetSigningKeyBytesWithFile(int type, byte[] keyBytes, string password, string keyPassword)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Byte-array form with an alias. The alias and passwords are passed through, and the array
        /// is cloned.
        /// </summary>
        public void SetSigningKeyBytesWithFilePassword(int type, byte[] keyBytes, string password, string keyPassword, string alias)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Both arrays are cloned independently, and each stays null when its argument is null.
        /// </summary>
        public void SetSigningKeyBytesPair(int type, byte[] keyBytes, string password, byte[] tempKeyBytes)
        {
            try {
                client.SetCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, tempKeyBytes != null ? (byte[])tempKeyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The signing key getters read the object that client.GetSynchronizeEvents returns, and
        /// none of them is wrapped. This one returns that object's GetNotAfter value.
        /// </summary>
        public string GetSigningKeyText()
        {
            return client.GetSynchronizeEvents().GetNotAfter();
        }


        /// <summary>
        /// Returns GetPublicBytes as given. Unlike the setters here, no Clone is made on the way
        /// out, so whether the caller gets a copy depends on the certificate object.
        /// </summary>
        public byte[] GetSigningKeyBytes()
        {
            return client.GetSynchronizeEvents().GetPublicBytes();
        }


        /// <summary>
        /// Stores a cloned copy of data as key data, keeping null as null.
        /// </summary>
        public void SetSigningKeyData(byte[] data)
        {
            try {
                client.GetSynchronizeEvents().SetKeyData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the part of data chosen by srcIndex and length. StringHelper.CopyRange builds
        /// that array and owns any range checking.
        /// </summary>
        public void SetSigningKeyDataRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetSynchronizeEvents().SetKeyData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Converts text with StringHelper.GetBytes before storing it as key data. No encoding is
        /// chosen in this method.
        /// </summary>
        public void SetSigningKeyDataText(string text)
        {
            try {
                client.GetSynchronizeEvents().SetKeyData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the signing object's GetNotBefore value.
        /// </summary>
        public string GetSigningKeyFingerprint()
        {
            return client.GetSynchronizeEvents().GetNotBefore();
        }


        /// <summary>
        /// Returns GetExtKeyUsage, the member that SetSigningKeyAlias writes.
        /// </summary>
        public string GetSigningKeyName()
        {
            return client.GetSynchronizeEvents().GetExtKeyUsage();
        }


        /// <summary>
        /// Writes through SetExtKeyUsage, so GetSigningKeyName reads the value back.
        /// </summary>
        public void SetSigningKeyAlias(string value)
        {
            try {
                client.GetSynchronizeEvents().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the signing object's GetMd5Fingerprint value.
        /// </summary>
        public string GetSigningKeyIssuer()
        {
            return client.GetSynchronizeEvents().GetMd5Fingerprint();
        }


        /// <summary>
        /// Returns the signing object's GetCommonName value.
        /// </summary>
        public string GetSigningKeyPath()
        {
            return client.GetSynchronizeEvents().GetCommonName();
        }


        /// <summary>
        /// Returns the signing object's GetPrivateKeyExport value.
        /// </summary>
        public string GetSigningKeyFormat()
        {
            return client.GetSynchronizeEvents().GetPrivateKeyExport();
        }


        /// <summary>
        /// True exactly when the signing object's HasPrivateKey returns true.
        /// </summary>
        public bool IsSigningKeyExportable()
        {
            return client.GetSynchronizeEvents().HasPrivateKey();
        }


        /// <summary>
        /// Returns the signing object's GetPrivateKeyInfo value.
        /// </summary>
        public string GetSigningKeyContainer()
        {
            return client.GetSynchronizeEvents().GetPrivateKeyInfo();
        }


        /// <summary>
        /// Returns the signing object's GetPrivateKeyExportXml value.
        /// </summary>
        public string GetSigningKeySerial()
        {
            return client.GetSynchronizeEvents().GetPrivateKeyExportXml();
        }


        /// <summary>
        /// Returns the signing object's GetKeyAlgorithmName value.
        /// </summary>
        public string GetSigningKeySubject()
        {
            return client.GetSynchronizeEvents().GetKeyAlgorithmName();
        }


        /// <summary>
        /// Writes through SetStorePasswordIfOpen, whose condition is decided inside the certificate
        /// object. SetSigningKeyCommonName uses the unconditional SetStorePassword instead.
        /// </summary>
        public void SetSigningKeyIssuer(string value)
        {
            try {
                client.GetSynchronizeEvents().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer taken from the signing object's GetVersion.
        /// </summary>
        public int GetSigningKeyBits()
        {
            return client.GetSynchronizeEvents().GetVersion();
        }


        /// <summary>
        /// Returns the signing object's GetSerialNumber value.
        /// </summary>
        public string GetSigningKeyUsage()
        {
            return client.GetSynchronizeEvents().GetSerialNumber();
        }


        /// <summary>
        /// Returns the signing object's GetSignature value.
        /// </summary>
        public string GetSigningKeyThumbprint()
        {
            return client.GetSynchronizeEvents().GetSignature();
        }


        /// <summary>
        /// Raw certificate bytes from GetCertData. They pair with the three SetSigningKeyRaw
        /// methods, which write SetCertData.
        /// </summary>
        public byte[] GetSigningKeyRaw()
        {
            return client.GetSynchronizeEvents().GetCertData();
        }


        /// <summary>
        /// Stores a cloned copy through SetCertData, with null passed through as null.
        /// </summary>
        public void SetSigningKeyRaw(byte[] data)
        {
            try {
                client.GetSynchronizeEvents().SetCertData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice through SetCertData, as SetSigningKeyDataRange does for key
        /// data.
        /// </summary>
        public void SetSigningKeyRawRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetSynchronizeEvents().SetCertData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Converts the text with StringHelper.GetBytes, then stores it through SetCertData.
        /// </summary>
        public void SetSigningKeyRawText(string text)
        {
            try {
                client.GetSynchronizeEvents().SetCertData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetStorePassword, the member that SetSigningKeyCommonName writes.
        /// </summary>
        public string GetSigningKeyCommonName()
        {
            return client.GetSynchronizeEvents().GetStorePassword();
        }


        /// <summary>
        /// Writes through SetStorePassword with no condition attached.
        /// </summary>
        public void SetSigningKeyCommonName(string value)
        {
            try {
                client.GetSynchronizeEvents().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Numeric store type code of the signing object, which GetSigningKeyFormatName translates.
        /// </summary>
        public int GetSigningKeyFormatType()
        {
            return client.GetSynchronizeEvents().GetStoreType();
        }


        /// <summary>
        /// Only codes 0 to 22 and 99 have names. Codes 23 to 98 and negative values reach the
        /// default branch and surface as CryptoException.
        /// </summary>
        public string GetSigningKeyFormatName()
        {
            try {
                int formatType = GetSigningKeyFormatType();
                // For example, code 3 returns PFXBLOB, 13 returns SSHPUBLIC_KEY_FILE and 99
                // returns AUTO.
                switch(formatType) {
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
                        throw new PgpException("The Enum value '" + formatType.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code through SetStoreType. This method does not check it against the name
        /// table, so a code stored here may later make GetSigningKeyFormatName throw.
        /// </summary>
        public void SetSigningKeyFormatType(int val)
        {
            try {
                client.GetSynchronizeEvents().SetStoreType(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Upper-cases the input, maps it through the same table and calls SetSigningKeyFormatType.
        /// </summary>
        public void SetSigningKeyFormatName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                // For example, pemkey_file becomes PEMKEY_FILE and stores 6, and auto stores 99.
                // Null is rejected above for the same ToUpper reason as in
                // SetAuthenticationTypeName.
                switch(stringValue.ToUpper()) {
                    case "USER":
                        SetSigningKeyFormatType(0);
                        break;
                    case "MACHINE":
                        SetSigningKeyFormatType(1);
                        break;
                    case "PFXFILE":
                        SetSigningKeyFormatType(2);
                        break;
                    case "PFXBLOB":
                        SetSigningKeyFormatType(3);
                        break;
                    case "JKSFILE":
                        SetSigningKeyFormatType(4);
                        break;
                    case "JKSBLOB":
                        SetSigningKeyFormatType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetSigningKeyFormatType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetSigningKeyFormatType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetSigningKeyFormatType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetSigningKeyFormatType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetSigningKeyFormatType(10);
                        break;
                    case "P7BFILE":
                        SetSigningKeyFormatType(11);
                        break;
                    case "P7BBLOB":
                        SetSigningKeyFormatType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetSigningKeyFormatType(13);
                        break;
                    case "PPKFILE":
                        SetSigningKeyFormatType(14);
                        break;
                    case "PPKBLOB":
                        SetSigningKeyFormatType(15);
                        break;
                    case "XMLFILE":
                        SetSigningKeyFormatType(16);
                        break;
                    case "XMLBLOB":
                        SetSigningKeyFormatType(17);
                        break;
                    case "JWKFILE":
                        SetSigningKeyFormatType(18);
                        break;
                    case "JWKBLOB":
                        SetSigningKeyFormatType(19);
                        break;
                    case "SECURITY_KEY":
                        SetSigningKeyFormatType(20);
                        break;
                    case "BCFKSFILE":
                        SetSigningKeyFormatType(21);
                        break;
                    case "BCFKSBLOB":
                        SetSigningKeyFormatType(22);
                        break;
                    case "AUTO":
                        SetSigningKeyFormatType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetSubjectNameText. SetSigningKeyLocation writes through SetKeyAlias, a
        /// differently named member.
        /// </summary>
        public string GetSigningKeyLocation()
        {
            return client.GetSynchronizeEvents().GetSubjectNameText();
        }


        /// <summary>
        /// Writes the value through the signing object's SetKeyAlias.
        /// </summary>
        public void SetSigningKeyLocation(string value)
        {
            try {
                client.GetSynchronizeEvents().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the signing object's GetSubjectAltNames value.
        /// </summary>
        public string GetSigningKeyKind()
        {
            return client.GetSynchronizeEvents().GetSubjectAltNames();
        }


        /// <summary>
        /// Returns the signing object's GetSubjectKeyHash value.
        /// </summary>
        public string GetSigningKeyHash()
        {
            return client.GetSynchronizeEvents().GetSubjectKeyHash();
        }


        /// <summary>
        /// Returns the signing object's GetSubjectText value.
        /// </summary>
        public string GetSigningKeyFriendlyName()
        {
            return client.GetSynchronizeEvents().GetSubjectText();
        }


        /// <summary>
        /// Returns the signing object's GetIssuerHash value.
        /// </summary>
        public string GetSigningKeyProvider()
        {
            return client.GetSynchronizeEvents().GetIssuerHash();
        }


        /// <summary>
        /// Returns GetKeyUsageName, the member that SetSigningKeyVendor writes.
        /// </summary>
        public string GetSigningKeyVendor()
        {
            return client.GetSynchronizeEvents().GetKeyUsageName();
        }


        /// <summary>
        /// Writes SetKeyUsageName, so GetSigningKeyVendor reads the value back.
        /// </summary>
        public void SetSigningKeyVendor(string value)
        {
            try {
                client.GetSynchronizeEvents().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer usage flags from GetKeyUsageFlags.
        /// </summary>
        public int GetSigningKeyStrength()
        {
            return client.GetSynchronizeEvents().GetKeyUsageFlags();
        }


        /// <summary>
        /// Stores the flags unchanged through SetKeyUsageFlags. No bit check is done here.
        /// </summary>
        public void SetSigningKeyStrength(int value)
        {
            try {
                client.GetSynchronizeEvents().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the signing object's GetSignatureAlgorithm value.
        /// </summary>
        public string GetSigningKeyDescription()
        {
            return client.GetSynchronizeEvents().GetSignatureAlgorithm();
        }


        /// <summary>
        /// Forwards the string to client.SendRaw. This is not the client.SetTrustedCertificate call
        /// that the Signature group below makes.
        /// </summary>
        public void SetTrustedCertificate(string value)
        {
            try {
                client.SendRaw(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Connection state as client reports it. The call is not wrapped.
        /// </summary>
        public bool IsConnected()
        {
            return client.IsConnected();
        }


        /// <summary>
        /// Forwards the flag to client.ConnectInternal. Only a PgpException is converted.
        /// </summary>
        public void SetKeepAlive(bool value)
        {
            try {
                client.ConnectInternal(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetReturnReceiptTo, the slot that SetLocalDomain writes and the constructor
        /// empties.
        /// </summary>
        public string GetServerBanner()
        {
            return client.GetReturnReceiptTo();
        }


        /// <summary>
        /// Writes client.SetReturnReceiptTo, the slot that GetServerBanner reads.
        /// </summary>
        public void SetLocalDomain(string value)
        {
            try {
                client.SetReturnReceiptTo(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls the string-returning GetState on client directly. The FileTransfer and MailSender
        /// casts elsewhere reach other GetState members.
        /// </summary>
        public string GetLocalDomain()
        {
            return client.GetState();
        }


        /// <summary>
        /// Writes through SetThreadCulture, the setter that the constructor seeds with a fixed
        /// string.
        /// </summary>
        public void SetRemoteDomain(string value)
        {
            try {
                client.SetThreadCulture(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes null to client.SetProxySettings. What the proxy accessors then see depends on
        /// what GetProxySettings returns.
        /// </summary>
        public void ClearSignatureOptions()
        {
            try {
                client.SetProxySettings(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Installs a fresh FirewallSettings, which the proxy getters and setters below then read
        /// and edit.
        /// </summary>
        public void AddSignatureOptions()
        {
            try {
                client.SetProxySettings(new FirewallSettings());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads IsAutoDetect from the object that GetProxySettings returns.
        /// </summary>
        public bool IsProxyEnabled()
        {
            return client.GetProxySettings().IsAutoDetect();
        }


        /// <summary>
        /// Writes SetAutoDetect on the proxy settings object.
        /// </summary>
        public void SetProxyEnabled(bool value)
        {
            try {
                client.GetProxySettings().SetAutoDetect(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Firewall type code; the name table below covers 0 to 3 and 10.
        /// </summary>
        public int GetProxyType()
        {
            return client.GetProxySettings().GetFirewallType();
        }


        /// <summary>
        /// Codes 4 to 9 have no name and come back as CryptoException. For example, 10 returns
        /// SOCKS4A and 2 returns SOCKS4.
        /// </summary>
        public string GetProxyTypeName()
        {
            try {
                int proxyType = GetProxyType();
                switch(proxyType) {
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
                        throw new PgpException("The Enum value '" + proxyType.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the type through SetFirewallType without checking it against the name table.
        /// </summary>
        public void SetProxyType(int val)
        {
            try {
                client.GetProxySettings().SetFirewallType(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Case-insensitive inverse of GetProxyTypeName, with null rejected before ToUpper.
        /// </summary>
        public void SetProxyTypeName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                // For example, socks5 becomes SOCKS5 and stores 3, and socks4a stores 10.
                switch(stringValue.ToUpper()) {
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
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the proxy host from the settings object.
        /// </summary>
        public string GetProxyHost()
        {
            return client.GetProxySettings().GetHost();
        }


        /// <summary>
        /// Writes the proxy host through SetHost.
        /// </summary>
        public void SetProxyHost(string proxyHost)
        {
            try {
                client.GetProxySettings().SetHost(proxyHost);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the settings object's GetPassword, the member that SetProxyUserName writes through
        /// SetPassword.
        /// </summary>
        public string GetProxyUserName()
        {
            return client.GetProxySettings().GetPassword();
        }


        /// <summary>
        /// Writes through the settings object's SetPassword.
        /// </summary>
        public void SetProxyUserName(string proxyUserName)
        {
            try {
                client.GetProxySettings().SetPassword(proxyUserName);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the proxy port as the settings object stores it.
        /// </summary>
        public int GetProxyPort()
        {
            return client.GetProxySettings().GetPort();
        }


        /// <summary>
        /// Stores the port unchanged; any range check is left to FirewallSettings.
        /// </summary>
        public void SetProxyPort(int proxyPort)
        {
            try {
                client.GetProxySettings().SetPort(proxyPort);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the settings object's GetUser, the member that SetProxyPassword writes through
        /// SetUser.
        /// </summary>
        public string GetProxyPassword()
        {
            return client.GetProxySettings().GetUser();
        }


        /// <summary>
        /// Writes through the settings object's SetUser.
        /// </summary>
        public void SetProxyPassword(string proxyPassword)
        {
            try {
                client.GetProxySettings().SetUser(proxyPassword);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetSender, written by SetLogPath and emptied by the constructor.
        /// </summary>
        public string GetLogPath()
        {
            return client.GetSender();
        }


        /// <summary>
        /// Writes client.SetSender.
        /// </summary>
        public void SetLogPath(string path)
        {
            try {
                client.SetSender(path);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetHtmlFilePath. SetLogFileName writes through client.SetUserName without a
        /// cast, which binds differently from the MailSender-cast SetUserName in
        /// SetTransferEncoding.
        /// </summary>
        public string GetLogFileName()
        {
            return client.GetHtmlFilePath();
        }


        /// <summary>
        /// Calls SetUserName on client's own type. Adding a MailSender cast here would change which
        /// member is called.
        /// </summary>
        public void SetLogFileName(string fileName)
        {
            try {
                client.SetUserName(fileName);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns client.IsIdle.
        /// </summary>
        public bool IsLogging()
        {
            return client.IsIdle();
        }


        /// <summary>
        /// The certificate list is the one that client.GetDelay returns, holding ByteContent items.
        /// As with attachments, add, clear and remove calls are not wrapped.
        /// </summary>
        public void RemoveCertificateAt(int index)
        {
            client.GetDelay().RemoveAt(index);
        }


        /// <summary>
        /// Empties the certificate list, which invalidates any index a caller holds.
        /// </summary>
        public void ClearCertificates()
        {
            client.GetDelay().Clear();
        }


        /// <summary>
        /// Adds a blank ByteContent for the indexed setters to fill.
        /// </summary>
        public void AddEmptyCertificate()
        {
            client.GetDelay().Add(new ByteContent());
        }


        /// <summary>
        /// Adds a ByteContent built from a file name.
        /// </summary>
        public void AddCertificateFile(string fileName)
        {
            client.GetDelay().Add(new ByteContent(fileName));
        }


        /// <summary>
        /// Count of the certificate list, and the exclusive upper bound for every indexed
        /// certificate member.
        /// </summary>
        public int GetCertificateCount()
        {
            return client.GetDelay().Count;
        }


        /// <summary>
        /// Returns the item's bytes from GetBytes without copying them here.
        /// </summary>
        public byte[] GetCertificateData(int index)
        {
            return ((ByteContent)client.GetDelay()[index]).GetBytes();
        }


        /// <summary>
        /// Decodes the same bytes with TextEncoder, using client's current encoding name, so the
        /// text depends on that setting at the time of the call.
        /// </summary>
        public string GetCertificateText(int index)
        {
            try {
                return TextEncoder.GetString(((ByteContent)client.GetDelay()[index]).GetBytes(), client.GetEncodingName());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a cloned copy of value, with null kept as null.
        /// </summary>
        public void SetCertificateData(int index, byte[] value)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetBytes(value != null ? (byte[])value.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice of value.
        /// </summary>
        public void SetCertificateDataRange(int index, byte[] value, int srcIndex, int length)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetBytes(StringHelper.CopyRange(value, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Encodes with StringHelper.GetBytes, which takes no encoding name, while
        /// GetCertificateText decodes with client.GetEncodingName. Text round-trips unchanged only
        /// when the two encodings agree.
        /// </summary>
        public void SetCertificateText(int index, string value)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetBytes(StringHelper.GetBytes(value));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the item's GetString value.
        /// </summary>
        public string GetCertificateSubject(int index)
        {
            return ((ByteContent)client.GetDelay()[index]).GetString();
        }


        /// <summary>
        /// Writes through the item's SetString, the member that GetCertificateSubject reads.
        /// </summary>
        public void SetCertificateSubject(int index, string value)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetString(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the item's GetContentId value.
        /// </summary>
        public string GetCertificateIssuer(int index)
        {
            return ((ByteContent)client.GetDelay()[index]).GetContentId();
        }


        /// <summary>
        /// Writes through SetContentId, the member that GetCertificateIssuer reads.
        /// </summary>
        public void SetCertificateIssuer(int index, string value)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetContentId(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the item's GetRawString value.
        /// </summary>
        public string GetCertificateName(int index)
        {
            return ((ByteContent)client.GetDelay()[index]).GetRawString();
        }


        /// <summary>
        /// Writes through SetRawString, the member that GetCertificateName reads.
        /// </summary>
        public void SetCertificateName(int index, string value)
        {
            try {
                ((ByteContent)client.GetDelay()[index]).SetRawString(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetImportance, which the constructor sets to 0.
        /// </summary>
        public int GetPriority()
        {
            return client.GetImportance();
        }


        /// <summary>
        /// For example, a stored 1 returns HIGH and 3 returns LOW. Anything outside 0 to 3 is
        /// reported as CryptoException.
        /// </summary>
        public string GetPriorityName()
        {
            try {
                int priority = GetPriority();
                switch(priority) {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "HIGH";
                    case 2:
                        return "NORMAL";
                    case 3:
                        return "LOW";
                    default:
                        throw new PgpException("The Enum value '" + priority.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code through client.SetImportance without a range check.
        /// </summary>
        public void SetPriority(int val)
        {
            try {
                client.SetImportance(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// For example, normal becomes NORMAL and stores 2, whereas the same word passed to
        /// SetImportanceName stores 1.
        /// </summary>
        public void SetPriorityName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "UNSPECIFIED":
                        SetPriority(0);
                        break;
                    case "HIGH":
                        SetPriority(1);
                        break;
                    case "NORMAL":
                        SetPriority(2);
                        break;
                    case "LOW":
                        SetPriority(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.CleanSession. The setter writes client.SetRequirePss, which the constructor
        /// sets to true.
        /// </summary>
        public bool IsDeliveryReceipt()
        {
            return client.CleanSession();
        }


        /// <summary>
        /// Writes client.SetRequirePss.
        /// </summary>
        public void SetDeliveryReceipt(bool val)
        {
            try {
                client.SetRequirePss(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.IsWindowsPlatform. The setter writes SetPlatformSecurityApi, which starts
        /// at false.
        /// </summary>
        public bool IsReadReceiptRequested()
        {
            return client.IsWindowsPlatform();
        }


        /// <summary>
        /// Writes client.SetPlatformSecurityApi.
        /// </summary>
        public void SetReadReceiptRequested(bool val)
        {
            try {
                client.SetPlatformSecurityApi(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Read-only here: the FileTransfer cast selects GetRecordFile as that type declares it,
        /// and no member of this class writes the value.
        /// </summary>
        public string GetMessageId()
        {
            return ((FileTransfer)client).GetRecordFile();
        }


        /// <summary>
        /// Reads client.GetLocalHost, the slot that SetSubject writes.
        /// </summary>
        public string GetSubject()
        {
            return client.GetLocalHost();
        }


        /// <summary>
        /// Writes client.SetLocalHost.
        /// </summary>
        public void SetSubject(string subject)
        {
            try {
                client.SetLocalHost(subject);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetConnectionState. SetBodyFormat writes through MailSender.SetMode.
        /// </summary>
        public int GetBodyFormat()
        {
            return client.GetConnectionState();
        }


        /// <summary>
        /// Passes the format code unchanged; this class defines no constants for its values.
        /// </summary>
        public void SetBodyFormat(int format)
        {
            try {
                ((MailSender)client).SetMode(format);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetDomain. SetBody writes through MailSender.SetServerAddress, which the
        /// constructor seeds empty.
        /// </summary>
        public string GetBody()
        {
            return client.GetDomain();
        }


        /// <summary>
        /// Keep the MailSender cast, which fixes the SetServerAddress member being called.
        /// </summary>
        public void SetBody(string body)
        {
            try {
                ((MailSender)client).SetServerAddress(body);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetDateHeader, the slot that SetHtmlBody writes.
        /// </summary>
        public string GetHtmlBody()
        {
            return client.GetDateHeader();
        }


        /// <summary>
        /// Writes client.SetDateHeader.
        /// </summary>
        public void SetHtmlBody(string htmlBody)
        {
            try {
                client.SetDateHeader(htmlBody);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.OpenRecordFile. SetReplyTo writes client.SetServerCaKey, which the
        /// constructor empties.
        /// </summary>
        public string GetReplyTo()
        {
            return client.OpenRecordFile();
        }


        /// <summary>
        /// Writes client.SetServerCaKey.
        /// </summary>
        public void SetReplyTo(string replyTo)
        {
            try {
                client.SetServerCaKey(replyTo);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetMessageId, written by SetFrom.
        /// </summary>
        public string GetFrom()
        {
            return client.GetMessageId();
        }


        /// <summary>
        /// Writes client.SetMessageId.
        /// </summary>
        public void SetFrom(string from)
        {
            try {
                client.SetMessageId(from);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The recipient list from client.GetRecipientList holds NamedReference items. Removal and
        /// addition are not wrapped.
        /// </summary>
        public void RemoveRecipientAt(int index)
        {
            client.GetRecipientList().RemoveAt(index);
        }


        /// <summary>
        /// Clears every recipient, which invalidates any index a caller holds.
        /// </summary>
        public void ClearRecipients()
        {
            client.GetRecipientList().Clear();
        }


        /// <summary>
        /// Adds a blank NamedReference to be filled through the indexed recipient setters.
        /// </summary>
        public void AddEmptyRecipient()
        {
            client.GetRecipientList().Add(new NamedReference());
        }


        /// <summary>
        /// Adds a NamedReference built from an address alone.
        /// </summary>
        public void AddRecipient(string address)
        {
            client.GetRecipientList().Add(new NamedReference(address));
        }


        /// <summary>
        /// Passes kind unchanged into NamedReference; this class defines no constants for its
        /// values.
        /// </summary>
        public void AddRecipientWithKind(string address, int kind)
        {
            client.GetRecipientList().Add(new NamedReference(address, kind));
        }


        /// <summary>
        /// Count of the recipient list, and the exclusive upper bound for every indexed recipient
        /// member.
        /// </summary>
        public int GetRecipientCount()
        {
            return client.GetRecipientList().Count;
        }


        /// <summary>
        /// Reads the recipient's GetAddress value.
        /// </summary>
        public string GetRecipientAddress(int index)
        {
            return ((NamedReference)client.GetRecipientList()[index]).GetAddress();
        }


        /// <summary>
        /// Writes SetAddress on the indexed item. Only a PgpException is converted.
        /// </summary>
        public void SetRecipientAddress(int index, string value)
        {
            try {
                ((NamedReference)client.GetRecipientList()[index]).SetAddress(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the recipient's GetLabel value.
        /// </summary>
        public string GetRecipientName(int index)
        {
            return ((NamedReference)client.GetRecipientList()[index]).GetLabel();
        }


        /// <summary>
        /// Writes SetLabel, the member that GetRecipientName reads.
        /// </summary>
        public void SetRecipientName(int index, string value)
        {
            try {
                ((NamedReference)client.GetRecipientList()[index]).SetLabel(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the recipient's GetComment value.
        /// </summary>
        public string GetRecipientRole(int index)
        {
            return ((NamedReference)client.GetRecipientList()[index]).GetComment();
        }


        /// <summary>
        /// Writes SetComment, the member that GetRecipientRole reads.
        /// </summary>
        public void SetRecipientRole(int index, string value)
        {
            try {
                ((NamedReference)client.GetRecipientList()[index]).SetComment(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads the recipient's GetKind value.
        /// </summary>
        public int GetRecipientKind(int index)
        {
            return ((NamedReference)client.GetRecipientList()[index]).GetKind();
        }


        /// <summary>
        /// Writes SetKind with the value unchanged.
        /// </summary>
        public void SetRecipientKind(int index, int value)
        {
            try {
                ((NamedReference)client.GetRecipientList()[index]).SetKind(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetMessageText, written by SetSender and emptied at construction.
        /// </summary>
        public string GetSender()
        {
            return client.GetMessageText();
        }


        /// <summary>
        /// Writes client.SetMessageText.
        /// </summary>
        public void SetSender(string sender)
        {
            try {
                client.SetMessageText(sender);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetExtraHeaders, written by SetReturnPath.
        /// </summary>
        public string GetReturnPath()
        {
            return client.GetExtraHeaders();
        }


        /// <summary>
        /// Writes client.SetExtraHeaders.
        /// </summary>
        public void SetReturnPath(string returnPath)
        {
            try {
                client.SetExtraHeaders(returnPath);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetHtmlStreamMode, which the constructor sets to true through the same setter that
        /// SetDraft uses.
        /// </summary>
        public bool IsDraft()
        {
            return client.GetHtmlStreamMode();
        }


        /// <summary>
        /// Writes client.SetHtmlStreamMode.
        /// </summary>
        public void SetDraft(bool val)
        {
            try {
                client.SetHtmlStreamMode(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetPassword. SetInReplyTo writes through the MailSender cast.
        /// </summary>
        public string GetInReplyTo()
        {
            return client.GetPassword();
        }


        /// <summary>
        /// Keep the MailSender cast, which fixes the SetPassword member being called.
        /// </summary>
        public void SetInReplyTo(string inReplyTo)
        {
            try {
                ((MailSender)client).SetPassword(inReplyTo);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetPriority, so importance and priority use client's members crosswise.
        /// </summary>
        public int GetImportance()
        {
            return client.GetPriority();
        }


        /// <summary>
        /// For example, a stored 2 returns URGENT and 3 returns NON_URGENT. Anything outside 0 to 3
        /// becomes CryptoException.
        /// </summary>
        public string GetImportanceName()
        {
            try {
                int importance = GetImportance();
                switch(importance) {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "NORMAL";
                    case 2:
                        return "URGENT";
                    case 3:
                        return "NON_URGENT";
                    default:
                        throw new PgpException("The Enum value '" + importance.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code through client.SetPriority without a range check.
        /// </summary>
        public void SetImportance(int val)
        {
            try {
                client.SetPriority(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// For example, non_urgent becomes NON_URGENT and stores 3, and an unlisted string surfaces
        /// as CryptoException.
        /// </summary>
        public void SetImportanceName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "UNSPECIFIED":
                        this.SetImportance(0);
                        break;
                    case "NORMAL":
                        this.SetImportance(1);
                        break;
                    case "URGENT":
                        this.SetImportance(2);
                        break;
                    case "NON_URGENT":
                        this.SetImportance(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetDispositionNotificationTo, written by SetReferences.
        /// </summary>
        public string GetReferences()
        {
            return client.GetDispositionNotificationTo();
        }


        /// <summary>
        /// Writes client.SetDispositionNotificationTo.
        /// </summary>
        public void SetReferences(string references)
        {
            try {
                client.SetDispositionNotificationTo(references);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetReplyTo, written by SetComments.
        /// </summary>
        public string GetComments()
        {
            return client.GetReplyTo();
        }


        /// <summary>
        /// Writes client.SetReplyTo.
        /// </summary>
        public void SetComments(string comments)
        {
            try {
                client.SetReplyTo(comments);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetToAddresses, written by SetKeywords.
        /// </summary>
        public string GetKeywords()
        {
            return client.GetToAddresses();
        }


        /// <summary>
        /// Writes client.SetToAddresses.
        /// </summary>
        public void SetKeywords(string keywords)
        {
            try {
                client.SetToAddresses(keywords);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes through client.GetSensitivity, which starts at 0.
        /// </summary>
        public int GetSensitivity()
        {
            return client.GetSensitivity();
        }


        /// <summary>
        /// For example, a stored 3 returns COMPANY_CONFIDENTIAL. Values outside 0 to 3 are reported
        /// as CryptoException.
        /// </summary>
        public string GetSensitivityName()
        {
            try {
                int sensitivity = GetSensitivity();
                switch(sensitivity) {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "PERSONAL";
                    case 2:
                        return "PRIVATE";
                    case 3:
                        return "COMPANY_CONFIDENTIAL";
                    default:
                        throw new PgpException("The Enum value '" + sensitivity.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code through client.SetSensitivity without a range check.
        /// </summary>
        public void SetSensitivity(int val)
        {
            try {
                client.SetSensitivity(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Case-insensitive inverse of GetSensitivityName; for example, private stores 2.
        /// </summary>
        public void SetSensitivityName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "UNSPECIFIED":
                        SetSensitivity(0);
                        break;
                    case "PERSONAL":
                        SetSensitivity(1);
                        break;
                    case "PRIVATE":
                        SetSensitivity(2);
                        break;
                    case "COMPANY_CONFIDENTIAL":
                        SetSensitivity(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetSyncLock. SetContentType writes through client.ApplyConfig, which the
        /// constructor also calls.
        /// </summary>
        public string GetContentType()
        {
            return client.GetSyncLock();
        }


        /// <summary>
        /// Calls the void-style ApplyConfig on client, not the string-returning SecurityProvider
        /// one that ResolveAddress uses.
        /// </summary>
        public void SetContentType(string contentType)
        {
            try {
                client.ApplyConfig(contentType);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The Signature group mirrors the Password group but installs into
        /// client.SetTrustedCertificate. Passing null clears that certificate.
        /// </summary>
        public void ClearSignature()
        {
            try {
                client.SetTrustedCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Installs a default-constructed CertificateManager2 as the trusted certificate.
        /// </summary>
        public void SetEmptySignature()
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Builds the trusted certificate from the single string argument.
        /// </summary>
        public void SetSignatureText(string fileName)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(fileName));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Clones the array before building the certificate, with null kept as null.
        /// </summary>
        public void SetSignatureRaw(byte[] keyBytes)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes type, file name and two passwords unchanged to CertificateManager2.
        /// </summary>
        public void SetSignatureFile(int type, string fileName, string password, string keyPassword)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, fileName, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Same as SetSignatureFile with an extra alias string.
        /// </summary>
        public void SetSignatureFileWithPassword(int type, string fileName, string password, string keyPassword, string alias)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, fileName, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The fourth argument is a byte array and is cloned.
        /// </summary>
        public void SetSignatureBytesFile(int type, string fileName, string password, byte[] keyBytes)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, fileName, password, keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Builds the certificate from cloned key bytes plus two password strings.
        /// </summary>
        public void SetSignatureFileBytes(int type, byte[] keyBytes, string password, string keyPassword)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Byte-array form with an alias; only the array is copied.
        /// </summary>
        public void SetSignatureFileBytesWithPassword(int type, byte[] keyBytes, string password, string keyPassword, string alias)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Both arrays are cloned independently before construction.
        /// </summary>
        public void SetSignaturePair(int type, byte[] keyBytes, string password, byte[] tempKeyBytes)
        {
            try {
                client.SetTrustedCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, tempKeyBytes != null ? (byte[])tempKeyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The verification key getters read the object that client.GetTrustedCertificate returns
        /// and follow the same member layout as the signing group. This one returns GetNotAfter.
        /// </summary>
        public string GetVerificationKeyText()
        {
            return client.GetTrustedCertificate().GetNotAfter();
        }


        /// <summary>
        /// Returns GetPublicBytes without copying it here.
        /// </summary>
        public byte[] GetVerificationKeyBytes()
        {
            return client.GetTrustedCertificate().GetPublicBytes();
        }


        /// <summary>
        /// Stores a cloned copy as key data.
        /// </summary>
        public void SetVerificationKeyData(byte[] data)
        {
            try {
                client.GetTrustedCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice as key data.
        /// </summary>
        public void SetVerificationKeyDataRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text as key data.
        /// </summary>
        public void SetVerificationKeyDataText(string text)
        {
            try {
                client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the verification object's GetNotBefore value.
        /// </summary>
        public string GetVerificationKeyFingerprint()
        {
            return client.GetTrustedCertificate().GetNotBefore();
        }


        /// <summary>
        /// Returns GetExtKeyUsage, written by SetVerificationKeyAlias.
        /// </summary>
        public string GetVerificationKeyName()
        {
            return client.GetTrustedCertificate().GetExtKeyUsage();
        }


        /// <summary>
        /// Writes SetExtKeyUsage on the verification object.
        /// </summary>
        public void SetVerificationKeyAlias(string value)
        {
            try {
                client.GetTrustedCertificate().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the verification object's GetMd5Fingerprint value.
        /// </summary>
        public string GetVerificationKeyIssuer()
        {
            return client.GetTrustedCertificate().GetMd5Fingerprint();
        }


        /// <summary>
        /// Returns the verification object's GetCommonName value.
        /// </summary>
        public string GetVerificationKeyPath()
        {
            return client.GetTrustedCertificate().GetCommonName();
        }


        /// <summary>
        /// Returns the verification object's GetPrivateKeyExport value.
        /// </summary>
        public string GetVerificationKeyFormat()
        {
            return client.GetTrustedCertificate().GetPrivateKeyExport();
        }


        /// <summary>
        /// Mirrors HasPrivateKey of the verification object.
        /// </summary>
        public bool IsVerificationKeyExportable()
        {
            return client.GetTrustedCertificate().HasPrivateKey();
        }


        /// <summary>
        /// Returns the verification object's GetPrivateKeyInfo value.
        /// </summary>
        public string GetVerificationKeyContainer()
        {
            return client.GetTrustedCertificate().GetPrivateKeyInfo();
        }


        /// <summary>
        /// Returns the verification object's GetPrivateKeyExportXml value.
        /// </summary>
        public string GetVerificationKeySerial()
        {
            return client.GetTrustedCertificate().GetPrivateKeyExportXml();
        }


        /// <summary>
        /// Returns the verification object's GetKeyAlgorithmName value.
        /// </summary>
        public string GetVerificationKeySubject()
        {
            return client.GetTrustedCertificate().GetKeyAlgorithmName();
        }


        /// <summary>
        /// Writes through the conditional SetStorePasswordIfOpen.
        /// </summary>
        public void SetVerificationKeyIssuer(string value)
        {
            try {
                client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer taken from the verification object's GetVersion.
        /// </summary>
        public int GetVerificationKeyBits()
        {
            return client.GetTrustedCertificate().GetVersion();
        }


        /// <summary>
        /// Returns the verification object's GetSerialNumber value.
        /// </summary>
        public string GetVerificationKeyUsage()
        {
            return client.GetTrustedCertificate().GetSerialNumber();
        }


        /// <summary>
        /// Returns the verification object's GetSignature value.
        /// </summary>
        public string GetVerificationKeyThumbprint()
        {
            return client.GetTrustedCertificate().GetSignature();
        }


        /// <summary>
        /// Raw certificate bytes from GetCertData.
        /// </summary>
        public byte[] GetVerificationKeyRaw()
        {
            return client.GetTrustedCertificate().GetCertData();
        }


        /// <summary>
        /// Stores a cloned copy through SetCertData.
        /// </summary>
        public void SetVerificationKeyRaw(byte[] data)
        {
            try {
                client.GetTrustedCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice through SetCertData.
        /// </summary>
        public void SetVerificationKeyRawRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text through SetCertData.
        /// </summary>
        public void SetVerificationKeyRawText(string text)
        {
            try {
                client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetStorePassword, written unconditionally by SetVerificationKeyCommonName.
        /// </summary>
        public string GetVerificationKeyCommonName()
        {
            return client.GetTrustedCertificate().GetStorePassword();
        }


        /// <summary>
        /// Writes SetStorePassword on the verification object.
        /// </summary>
        public void SetVerificationKeyCommonName(string value)
        {
            try {
                client.GetTrustedCertificate().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Store type code of the verification object.
        /// </summary>
        public int GetVerificationKeyFormatType()
        {
            return client.GetTrustedCertificate().GetStoreType();
        }


        /// <summary>
        /// Same table as the signing group, 0 to 22 plus 99. The four copies in this class must be
        /// kept in step when a code is added.
        /// </summary>
        public string GetVerificationKeyFormatName()
        {
            try {
                int formatType = GetVerificationKeyFormatType();
                switch(formatType) {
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
                        throw new PgpException("The Enum value '" + formatType.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code without checking it against the table.
        /// </summary>
        public void SetVerificationKeyFormatType(int val)
        {
            try {
                client.GetTrustedCertificate().SetStoreType(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Upper-cases the input and stores the matching code; for example, jksfile stores 4.
        /// </summary>
        public void SetVerificationKeyFormatName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "USER":
                        SetVerificationKeyFormatType(0);
                        break;
                    case "MACHINE":
                        SetVerificationKeyFormatType(1);
                        break;
                    case "PFXFILE":
                        SetVerificationKeyFormatType(2);
                        break;
                    case "PFXBLOB":
                        SetVerificationKeyFormatType(3);
                        break;
                    case "JKSFILE":
                        SetVerificationKeyFormatType(4);
                        break;
                    case "JKSBLOB":
                        SetVerificationKeyFormatType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetVerificationKeyFormatType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetVerificationKeyFormatType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetVerificationKeyFormatType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetVerificationKeyFormatType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetVerificationKeyFormatType(10);
                        break;
                    case "P7BFILE":
                        SetVerificationKeyFormatType(11);
                        break;
                    case "P7BBLOB":
                        SetVerificationKeyFormatType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetVerificationKeyFormatType(13);
                        break;
                    case "PPKFILE":
                        SetVerificationKeyFormatType(14);
                        break;
                    case "PPKBLOB":
                        SetVerificationKeyFormatType(15);
                        break;
                    case "XMLFILE":
                        SetVerificationKeyFormatType(16);
                        break;
                    case "XMLBLOB":
                        SetVerificationKeyFormatType(17);
                        break;
                    case "JWKFILE":
                        SetVerificationKeyFormatType(18);
                        break;
                    case "JWKBLOB":
                        SetVerificationKeyFormatType(19);
                        break;
                    case "SECURITY_KEY":
                        SetVerificationKeyFormatType(20);
                        break;
                    case "BCFKSFILE":
                        SetVerificationKeyFormatType(21);
                        break;
                    case "BCFKSBLOB":
                        SetVerificationKeyFormatType(22);
                        break;
                    case "AUTO":
                        SetVerificationKeyFormatType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetSubjectNameText. The setter below writes SetKeyAlias.
        /// </summary>
        public string GetVerificationKeyLocation()
        {
            return client.GetTrustedCertificate().GetSubjectNameText();
        }


        /// <summary>
        /// Writes SetKeyAlias on the verification object.
        /// </summary>
        public void SetVerificationKeyLocation(string value)
        {
            try {
                client.GetTrustedCertificate().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the verification object's GetSubjectAltNames value.
        /// </summary>
        public string GetVerificationKeyKind()
        {
            return client.GetTrustedCertificate().GetSubjectAltNames();
        }


        /// <summary>
        /// Returns the verification object's GetSubjectKeyHash value.
        /// </summary>
        public string GetVerificationKeyHash()
        {
            return client.GetTrustedCertificate().GetSubjectKeyHash();
        }


        /// <summary>
        /// Returns the verification object's GetSubjectText value.
        /// </summary>
        public string GetVerificationKeyFriendlyName()
        {
            return client.GetTrustedCertificate().GetSubjectText();
        }


        /// <summary>
        /// Returns the verification object's GetIssuerHash value.
        /// </summary>
        public string GetVerificationKeyProvider()
        {
            return client.GetTrustedCertificate().GetIssuerHash();
        }


        /// <summary>
        /// Returns GetKeyUsageName, written by SetVerificationKeyVendor.
        /// </summary>
        public string GetVerificationKeyVendor()
        {
            return client.GetTrustedCertificate().GetKeyUsageName();
        }


        /// <summary>
        /// Writes SetKeyUsageName on the verification object.
        /// </summary>
        public void SetVerificationKeyVendor(string value)
        {
            try {
                client.GetTrustedCertificate().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer usage flags from GetKeyUsageFlags.
        /// </summary>
        public int GetVerificationKeyStrength()
        {
            return client.GetTrustedCertificate().GetKeyUsageFlags();
        }


        /// <summary>
        /// Stores the flags unchanged.
        /// </summary>
        public void SetVerificationKeyStrength(int value)
        {
            try {
                client.GetTrustedCertificate().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the verification object's GetSignatureAlgorithm value.
        /// </summary>
        public string GetVerificationKeyDescription()
        {
            return client.GetTrustedCertificate().GetSignatureAlgorithm();
        }


        /// <summary>
        /// The Encryption group installs into client.SetServerCertificate, and the DecryptionKey
        /// getters read client.GetServerCertificate. Passing null here clears the certificate.
        /// </summary>
        public void ClearEncryption()
        {
            try {
                client.SetServerCertificate(null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Installs a default-constructed CertificateManager2 as the server certificate.
        /// </summary>
        public void SetEmptyEncryption()
        {
            try {
                client.SetServerCertificate(new CertificateManager2());
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Builds the server certificate from the single string argument.
        /// </summary>
        public void SetEncryptionText(string fileName)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(fileName));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Clones the array before construction, with null kept as null.
        /// </summary>
        public void SetEncryptionBytes(byte[] keyBytes)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes type, file name and two passwords unchanged.
        /// </summary>
        public void SetEncryptionFile(int type, string fileName, string password, string keyPassword)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, fileName, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Same as SetEncryptionFile with an alias string.
        /// </summary>
        public void SetEncryptionFileWithPassword(int type, string fileName, string password, string keyPassword, string alias)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, fileName, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The fourth argument is a byte array and is cloned.
        /// </summary>
        public void SetEncryptionBytesFile(int type, string fileName, string password, byte[] keyBytes)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, fileName, password, keyBytes != null ? (byte[])keyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Builds the certificate from cloned key bytes and two strings.
        /// </summary>
        public void SetEncryptionFileBytes(int type, byte[] keyBytes, string password, string keyPassword)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Byte-array form with an alias; only the array is copied.
        /// </summary>
        public void SetEncryptionFileBytesWithPassword(int type, byte[] keyBytes, string password, string keyPassword, string alias)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, keyPassword, alias));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Both arrays are cloned independently before construction.
        /// </summary>
        public void SetEncryptionPair(int type, byte[] keyBytes, string password, byte[] tempKeyBytes)
        {
            try {
                client.SetServerCertificate(new CertificateManager2(type, keyBytes != null ? (byte[])keyBytes.Clone() : null, password, tempKeyBytes != null ? (byte[])tempKeyBytes.Clone() : null));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Decryption key getters read client.GetServerCertificate with the same member layout as
        /// the other groups. This one returns GetNotAfter.
        /// </summary>
        public string GetDecryptionKeyText()
        {
            return client.GetServerCertificate().GetNotAfter();
        }


        /// <summary>
        /// Returns GetPublicBytes without copying it here.
        /// </summary>
        public byte[] GetDecryptionKeyBytes()
        {
            return client.GetServerCertificate().GetPublicBytes();
        }


        /// <summary>
        /// Stores a cloned copy as key data.
        /// </summary>
        public void SetDecryptionKeyData(byte[] data)
        {
            try {
                client.GetServerCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice as key data.
        /// </summary>
        public void SetDecryptionKeyDataRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text as key data.
        /// </summary>
        public void SetDecryptionKeyDataText(string text)
        {
            try {
                client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetNotBefore of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyFingerprint()
        {
            return client.GetServerCertificate().GetNotBefore();
        }


        /// <summary>
        /// Returns GetExtKeyUsage, written by SetDecryptionKeyAlias.
        /// </summary>
        public string GetDecryptionKeyName()
        {
            return client.GetServerCertificate().GetExtKeyUsage();
        }


        /// <summary>
        /// Writes SetExtKeyUsage on the server certificate object.
        /// </summary>
        public void SetDecryptionKeyAlias(string value)
        {
            try {
                client.GetServerCertificate().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetMd5Fingerprint of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyIssuer()
        {
            return client.GetServerCertificate().GetMd5Fingerprint();
        }


        /// <summary>
        /// Returns GetCommonName of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyPath()
        {
            return client.GetServerCertificate().GetCommonName();
        }


        /// <summary>
        /// Returns GetPrivateKeyExport of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyFormat()
        {
            return client.GetServerCertificate().GetPrivateKeyExport();
        }


        /// <summary>
        /// Mirrors HasPrivateKey of the server certificate object.
        /// </summary>
        public bool IsDecryptionKeyExportable()
        {
            return client.GetServerCertificate().HasPrivateKey();
        }


        /// <summary>
        /// Returns GetPrivateKeyInfo of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyContainer()
        {
            return client.GetServerCertificate().GetPrivateKeyInfo();
        }


        /// <summary>
        /// Returns GetPrivateKeyExportXml of the server certificate object.
        /// </summary>
        public string GetDecryptionKeySerial()
        {
            return client.GetServerCertificate().GetPrivateKeyExportXml();
        }


        /// <summary>
        /// Returns GetKeyAlgorithmName of the server certificate object.
        /// </summary>
        public string GetDecryptionKeySubject()
        {
            return client.GetServerCertificate().GetKeyAlgorithmName();
        }


        /// <summary>
        /// Writes through the conditional SetStorePasswordIfOpen.
        /// </summary>
        public void SetDecryptionKeyIssuer(string value)
        {
            try {
                client.GetServerCertificate().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer taken from GetVersion.
        /// </summary>
        public int GetDecryptionKeyBits()
        {
            return client.GetServerCertificate().GetVersion();
        }


        /// <summary>
        /// Returns GetSerialNumber of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyUsage()
        {
            return client.GetServerCertificate().GetSerialNumber();
        }


        /// <summary>
        /// Returns GetSignature of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyThumbprint()
        {
            return client.GetServerCertificate().GetSignature();
        }


        /// <summary>
        /// Raw certificate bytes from GetCertData.
        /// </summary>
        public byte[] GetDecryptionKeyRaw()
        {
            return client.GetServerCertificate().GetCertData();
        }


        /// <summary>
        /// Stores a cloned copy through SetCertData.
        /// </summary>
        public void SetDecryptionKeyRaw(byte[] data)
        {
            try {
                client.GetServerCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice through SetCertData.
        /// </summary>
        public void SetDecryptionKeyRawRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text through SetCertData.
        /// </summary>
        public void SetDecryptionKeyRawText(string text)
        {
            try {
                client.GetServerCertificate().SetCertData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetStorePassword, written by SetDecryptionKeyCommonName.
        /// </summary>
        public string GetDecryptionKeyCommonName()
        {
            return client.GetServerCertificate().GetStorePassword();
        }


        /// <summary>
        /// Writes SetStorePassword unconditionally.
        /// </summary>
        public void SetDecryptionKeyCommonName(string value)
        {
            try {
                client.GetServerCertificate().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Store type code of the server certificate object.
        /// </summary>
        public int GetDecryptionKeyFormatType()
        {
            return client.GetServerCertificate().GetStoreType();
        }


        /// <summary>
        /// Same 0 to 22 plus 99 table as the other groups; other codes become CryptoException.
        /// </summary>
        public string GetDecryptionKeyFormatName()
        {
            try {
                int formatType = GetDecryptionKeyFormatType();
                switch(formatType) {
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
                        throw new PgpException("The Enum value '" + formatType.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code without checking it against the table.
        /// </summary>
        public void SetDecryptionKeyFormatType(int val)
        {
            try {
                client.GetServerCertificate().SetStoreType(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Upper-cases the input and stores the matching code; for example, security_key stores 20.
        /// </summary>
        public void SetDecryptionKeyFormatName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "USER":
                        SetDecryptionKeyFormatType(0);
                        break;
                    case "MACHINE":
                        SetDecryptionKeyFormatType(1);
                        break;
                    case "PFXFILE":
                        SetDecryptionKeyFormatType(2);
                        break;
                    case "PFXBLOB":
                        SetDecryptionKeyFormatType(3);
                        break;
                    case "JKSFILE":
                        SetDecryptionKeyFormatType(4);
                        break;
                    case "JKSBLOB":
                        SetDecryptionKeyFormatType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetDecryptionKeyFormatType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetDecryptionKeyFormatType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetDecryptionKeyFormatType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetDecryptionKeyFormatType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetDecryptionKeyFormatType(10);
                        break;
                    case "P7BFILE":
                        SetDecryptionKeyFormatType(11);
                        break;
                    case "P7BBLOB":
                        SetDecryptionKeyFormatType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetDecryptionKeyFormatType(13);
                        break;
                    case "PPKFILE":
                        SetDecryptionKeyFormatType(14);
                        break;
                    case "PPKBLOB":
                        SetDecryptionKeyFormatType(15);
                        break;
                    case "XMLFILE":
                        SetDecryptionKeyFormatType(16);
                        break;
                    case "XMLBLOB":
                        SetDecryptionKeyFormatType(17);
                        break;
                    case "JWKFILE":
                        SetDecryptionKeyFormatType(18);
                        break;
                    case "JWKBLOB":
                        SetDecryptionKeyFormatType(19);
                        break;
                    case "SECURITY_KEY":
                        SetDecryptionKeyFormatType(20);
                        break;
                    case "BCFKSFILE":
                        SetDecryptionKeyFormatType(21);
                        break;
                    case "BCFKSBLOB":
                        SetDecryptionKeyFormatType(22);
                        break;
                    case "AUTO":
                        SetDecryptionKeyFormatType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetSubjectNameText. The setter below writes SetKeyAlias.
        /// </summary>
        public string GetDecryptionKeyLocation()
        {
            return client.GetServerCertificate().GetSubjectNameText();
        }


        /// <summary>
        /// Writes SetKeyAlias on the server certificate object.
        /// </summary>
        public void SetDecryptionKeyLocation(string value)
        {
            try {
                client.GetServerCertificate().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetSubjectAltNames of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyKind()
        {
            return client.GetServerCertificate().GetSubjectAltNames();
        }


        /// <summary>
        /// Returns GetSubjectKeyHash of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyHash()
        {
            return client.GetServerCertificate().GetSubjectKeyHash();
        }


        /// <summary>
        /// Returns GetSubjectText of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyFriendlyName()
        {
            return client.GetServerCertificate().GetSubjectText();
        }


        /// <summary>
        /// Returns GetIssuerHash of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyProvider()
        {
            return client.GetServerCertificate().GetIssuerHash();
        }


        /// <summary>
        /// Returns GetKeyUsageName, written by SetDecryptionKeyVendor.
        /// </summary>
        public string GetDecryptionKeyVendor()
        {
            return client.GetServerCertificate().GetKeyUsageName();
        }


        /// <summary>
        /// Writes SetKeyUsageName on the server certificate object.
        /// </summary>
        public void SetDecryptionKeyVendor(string value)
        {
            try {
                client.GetServerCertificate().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer usage flags from GetKeyUsageFlags.
        /// </summary>
        public int GetDecryptionKeyStrength()
        {
            return client.GetServerCertificate().GetKeyUsageFlags();
        }


        /// <summary>
        /// Stores the flags unchanged.
        /// </summary>
        public void SetDecryptionKeyStrength(int value)
        {
            try {
                client.GetServerCertificate().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetSignatureAlgorithm of the server certificate object.
        /// </summary>
        public string GetDecryptionKeyDescription()
        {
            return client.GetServerCertificate().GetSignatureAlgorithm();
        }


        /// <summary>
        /// Reads client.IsConnectionModeSet. SetSignMessage writes SetConnectionModeEnabled.
        /// </summary>
        public bool IsSignMessage()
        {
            return client.IsConnectionModeSet();
        }


        /// <summary>
        /// Writes client.SetConnectionModeEnabled. Only a PgpException is converted.
        /// </summary>
        public void SetSignMessage(bool val)
        {
            try {
                client.SetConnectionModeEnabled(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The CertificateKey members edit the object that client.GetRemoteCertificate returns. No
        /// member of this class replaces that object, only its fields. This one returns
        /// GetNotAfter.
        /// </summary>
        public string GetCertificateKeyText()
        {
            return client.GetRemoteCertificate().GetNotAfter();
        }


        /// <summary>
        /// Returns GetPublicBytes of the remote object without copying it here.
        /// </summary>
        public byte[] GetCertificateKeyBytes()
        {
            return client.GetRemoteCertificate().GetPublicBytes();
        }


        /// <summary>
        /// Stores a cloned copy as key data.
        /// </summary>
        public void SetCertificateKeyData(byte[] data)
        {
            try {
                client.GetRemoteCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice as key data.
        /// </summary>
        public void SetCertificateKeyDataRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text as key data.
        /// </summary>
        public void SetCertificateKeyDataText(string text)
        {
            try {
                client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetNotBefore of the remote object.
        /// </summary>
        public string GetCertificateKeyFingerprint()
        {
            return client.GetRemoteCertificate().GetNotBefore();
        }


        /// <summary>
        /// Returns GetExtKeyUsage, written by SetCertificateKeyAlias.
        /// </summary>
        public string GetCertificateKeyName()
        {
            return client.GetRemoteCertificate().GetExtKeyUsage();
        }


        /// <summary>
        /// Writes SetExtKeyUsage on the remote object.
        /// </summary>
        public void SetCertificateKeyAlias(string value)
        {
            try {
                client.GetRemoteCertificate().SetExtKeyUsage(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetMd5Fingerprint of the remote object.
        /// </summary>
        public string GetCertificateKeyIssuer()
        {
            return client.GetRemoteCertificate().GetMd5Fingerprint();
        }


        /// <summary>
        /// Returns GetCommonName of the remote object.
        /// </summary>
        public string GetCertificateKeyPath()
        {
            return client.GetRemoteCertificate().GetCommonName();
        }


        /// <summary>
        /// Returns GetPrivateKeyExport of the remote object.
        /// </summary>
        public string GetCertificateKeyFormat()
        {
            return client.GetRemoteCertificate().GetPrivateKeyExport();
        }


        /// <summary>
        /// Mirrors HasPrivateKey of the remote object.
        /// </summary>
        public bool IsCertificateKeyExportable()
        {
            return client.GetRemoteCertificate().HasPrivateKey();
        }


        /// <summary>
        /// Returns GetPrivateKeyInfo of the remote object.
        /// </summary>
        public string GetCertificateKeyContainer()
        {
            return client.GetRemoteCertificate().GetPrivateKeyInfo();
        }


        /// <summary>
        /// Returns GetPrivateKeyExportXml of the remote object.
        /// </summary>
        public string GetCertificateKeySerial()
        {
            return client.GetRemoteCertificate().GetPrivateKeyExportXml();
        }


        /// <summary>
        /// Returns GetKeyAlgorithmName of the remote object.
        /// </summary>
        public string GetCertificateKeySubject()
        {
            return client.GetRemoteCertificate().GetKeyAlgorithmName();
        }


        /// <summary>
        /// Writes through the conditional SetStorePasswordIfOpen.
        /// </summary>
        public void SetCertificateKeyIssuer(string value)
        {
            try {
                client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer taken from GetVersion.
        /// </summary>
        public int GetCertificateKeyBits()
        {
            return client.GetRemoteCertificate().GetVersion();
        }


        /// <summary>
        /// Returns GetSerialNumber of the remote object.
        /// </summary>
        public string GetCertificateKeyUsage()
        {
            return client.GetRemoteCertificate().GetSerialNumber();
        }


        /// <summary>
        /// Returns GetSignature of the remote object.
        /// </summary>
        public string GetCertificateKeyThumbprint()
        {
            return client.GetRemoteCertificate().GetSignature();
        }


        /// <summary>
        /// Raw certificate bytes from GetCertData.
        /// </summary>
        public byte[] GetCertificateKeyRaw()
        {
            return client.GetRemoteCertificate().GetCertData();
        }


        /// <summary>
        /// Stores a cloned copy through SetCertData.
        /// </summary>
        public void SetCertificateKeyRaw(byte[] data)
        {
            try {
                client.GetRemoteCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores a CopyRange slice through SetCertData.
        /// </summary>
        public void SetCertificateKeyRawRange(byte[] data, int srcIndex, int length)
        {
            try {
                client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, srcIndex, length));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores StringHelper.GetBytes of the text through SetCertData.
        /// </summary>
        public void SetCertificateKeyRawText(string text)
        {
            try {
                client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(text));
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetStorePassword, written by SetCertificateKeyCommonName.
        /// </summary>
        public string GetCertificateKeyCommonName()
        {
            return client.GetRemoteCertificate().GetStorePassword();
        }


        /// <summary>
        /// Writes SetStorePassword unconditionally.
        /// </summary>
        public void SetCertificateKeyCommonName(string value)
        {
            try {
                client.GetRemoteCertificate().SetStorePassword(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Store type code of the remote object.
        /// </summary>
        public int GetCertificateKeyFormatType()
        {
            return client.GetRemoteCertificate().GetStoreType();
        }


        /// <summary>
        /// Same 0 to 22 plus 99 table; other codes become CryptoException.
        /// </summary>
        public string GetCertificateKeyFormatName()
        {
            try {
                int formatType = GetCertificateKeyFormatType();
                switch(formatType) {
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
                        throw new PgpException("The Enum value '" + formatType.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the code without checking it against the table.
        /// </summary>
        public void SetCertificateKeyFormatType(int val)
        {
            try {
                client.GetRemoteCertificate().SetStoreType(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Upper-cases the input and stores the matching code; for example, p7bblob stores 12.
        /// </summary>
        public void SetCertificateKeyFormatName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "USER":
                        SetCertificateKeyFormatType(0);
                        break;
                    case "MACHINE":
                        SetCertificateKeyFormatType(1);
                        break;
                    case "PFXFILE":
                        SetCertificateKeyFormatType(2);
                        break;
                    case "PFXBLOB":
                        SetCertificateKeyFormatType(3);
                        break;
                    case "JKSFILE":
                        SetCertificateKeyFormatType(4);
                        break;
                    case "JKSBLOB":
                        SetCertificateKeyFormatType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetCertificateKeyFormatType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetCertificateKeyFormatType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetCertificateKeyFormatType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetCertificateKeyFormatType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetCertificateKeyFormatType(10);
                        break;
                    case "P7BFILE":
                        SetCertificateKeyFormatType(11);
                        break;
                    case "P7BBLOB":
                        SetCertificateKeyFormatType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetCertificateKeyFormatType(13);
                        break;
                    case "PPKFILE":
                        SetCertificateKeyFormatType(14);
                        break;
                    case "PPKBLOB":
                        SetCertificateKeyFormatType(15);
                        break;
                    case "XMLFILE":
                        SetCertificateKeyFormatType(16);
                        break;
                    case "XMLBLOB":
                        SetCertificateKeyFormatType(17);
                        break;
                    case "JWKFILE":
                        SetCertificateKeyFormatType(18);
                        break;
                    case "JWKBLOB":
                        SetCertificateKeyFormatType(19);
                        break;
                    case "SECURITY_KEY":
                        SetCertificateKeyFormatType(20);
                        break;
                    case "BCFKSFILE":
                        SetCertificateKeyFormatType(21);
                        break;
                    case "BCFKSBLOB":
                        SetCertificateKeyFormatType(22);
                        break;
                    case "AUTO":
                        SetCertificateKeyFormatType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads GetSubjectNameText. The setter below writes SetKeyAlias.
        /// </summary>
        public string GetCertificateKeyLocation()
        {
            return client.GetRemoteCertificate().GetSubjectNameText();
        }


        /// <summary>
        /// Writes SetKeyAlias on the remote object.
        /// </summary>
        public void SetCertificateKeyLocation(string value)
        {
            try {
                client.GetRemoteCertificate().SetKeyAlias(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetSubjectAltNames of the remote object.
        /// </summary>
        public string GetCertificateKeyKind()
        {
            return client.GetRemoteCertificate().GetSubjectAltNames();
        }


        /// <summary>
        /// Returns GetSubjectKeyHash of the remote object.
        /// </summary>
        public string GetCertificateKeyHash()
        {
            return client.GetRemoteCertificate().GetSubjectKeyHash();
        }


        /// <summary>
        /// Returns GetSubjectText of the remote object.
        /// </summary>
        public string GetCertificateKeyFriendlyName()
        {
            return client.GetRemoteCertificate().GetSubjectText();
        }


        /// <summary>
        /// Returns GetIssuerHash of the remote object.
        /// </summary>
        public string GetCertificateKeyProvider()
        {
            return client.GetRemoteCertificate().GetIssuerHash();
        }


        /// <summary>
        /// Returns GetKeyUsageName, written by SetCertificateKeyVendor.
        /// </summary>
        public string GetCertificateKeyVendor()
        {
            return client.GetRemoteCertificate().GetKeyUsageName();
        }


        /// <summary>
        /// Writes SetKeyUsageName on the remote object.
        /// </summary>
        public void SetCertificateKeyVendor(string value)
        {
            try {
                client.GetRemoteCertificate().SetKeyUsageName(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Integer usage flags from GetKeyUsageFlags.
        /// </summary>
        public int GetCertificateKeyStrength()
        {
            return client.GetRemoteCertificate().GetKeyUsageFlags();
        }


        /// <summary>
        /// Stores the flags unchanged.
        /// </summary>
        public void SetCertificateKeyStrength(int value)
        {
            try {
                client.GetRemoteCertificate().SetKeyUsageFlags(value);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns GetSignatureAlgorithm of the remote object.
        /// </summary>
        public string GetCertificateKeyDescription()
        {
            return client.GetRemoteCertificate().GetSignatureAlgorithm();
        }


        /// <summary>
        /// Reads client.GetConnectionMode, which is 3 right after construction.
        /// </summary>
        public int GetSecurityMode()
        {
            return client.GetConnectionMode();
        }


        /// <summary>
        /// A new session returns NONE. A code outside 0 to 3 becomes CryptoException.
        /// </summary>
        public string GetSecurityModeName()
        {
            try {
                int securityMode = GetSecurityMode();
                switch(securityMode) {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "IMPLICIT";
                    case 2:
                        return "EXPLICIT";
                    case 3:
                        return "NONE";
                    default:
                        throw new PgpException("The Enum value '" + securityMode.ToString() + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Stores the mode through client.SetConnectionMode, the call the constructor makes with 3.
        /// </summary>
        public void SetSecurityMode(int val)
        {
            try {
                client.SetConnectionMode(val);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Case-insensitive inverse of GetSecurityModeName; for example, explicit stores 2 and none
        /// stores 3.
        /// </summary>
        public void SetSecurityModeName(string stringValue)
        {
            try {
                if(stringValue == null)
                    throw new PgpException("The Enum string value can't be null.");

                switch(stringValue.ToUpper()) {
                    case "AUTOMATIC":
                        SetSecurityMode(0);
                        break;
                    case "IMPLICIT":
                        SetSecurityMode(1);
                        break;
                    case "EXPLICIT":
                        SetSecurityMode(2);
                        break;
                    case "NONE":
                        SetSecurityMode(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + stringValue + "' is invalid.");
                }
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetSubject, written by SetCharset and empty at start.
        /// </summary>
        public string GetCharset()
        {
            return client.GetSubject();
        }


        /// <summary>
        /// Writes client.SetSubject.
        /// </summary>
        public void SetCharset(string charset)
        {
            try {
                client.SetSubject(charset);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetTimeoutSeconds, which is 60 after construction.
        /// </summary>
        public int GetCompressionLevel()
        {
            return client.GetTimeoutSeconds();
        }


        /// <summary>
        /// Stores the level through client.SetTimeoutSeconds without a range check here.
        /// </summary>
        public void SetCompressionLevel(int level)
        {
            try {
                client.SetTimeoutSeconds(level);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Reads client.GetUserName. SetTransferEncoding writes through the MailSender cast.
        /// </summary>
        public string GetTransferEncoding()
        {
            return client.GetUserName();
        }


        /// <summary>
        /// Keep the MailSender cast: without it the call would bind to the same SetUserName that
        /// SetLogFileName uses.
        /// </summary>
        public void SetTransferEncoding(string encoding)
        {
            try {
                ((MailSender)client).SetUserName(encoding);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Forwards the string to client.AddAttachment.
        /// </summary>
        public void SetLocale(string locale)
        {
            try {
                client.AddAttachment(locale);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes the array to client.SetContent without the Clone used elsewhere, so the caller
        /// and client share it unless SetContent copies it.
        /// </summary>
        public void SetRawData(byte[] data)
        {
            try {
                client.SetContent(data);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The SecurityProvider cast selects the string-returning ApplyConfig, unlike the call in
        /// SetContentType, and its result is returned to the caller.
        /// </summary>
        public string ResolveAddress(string address)
        {
            try {
                return ((SecurityProvider)client).ApplyConfig(address);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls MailSender.IsWindowsPlatform and keeps no result. Only a PgpException is turned
        /// into CryptoException.
        /// </summary>
        public void ResetSession()
        {
            try {
                ((MailSender)client).IsWindowsPlatform();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.Disconnect. Each action method below makes one client call and converts
        /// only a PgpException, so its behavior is entirely client's.
        /// </summary>
        public void Connect()
        {
            try {
                client.Disconnect();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.PauseBriefly.
        /// </summary>
        public void Login()
        {
            try {
                client.PauseBriefly();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.GetConfiguration and keeps nothing it returns.
        /// </summary>
        public void Logout()
        {
            try {
                client.GetConfiguration();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.Interrupt.
        /// </summary>
        public void Send()
        {
            try {
                client.Interrupt();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Passes the string to MailSender.SendQueuedFiles through the cast.
        /// </summary>
        public void SendCommand(string command)
        {
            try {
                ((MailSender)client).SendQueuedFiles(command);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Returns the string from MailSender.QueueMessage for the given command.
        /// </summary>
        public string ExecuteCommand(string command)
        {
            try {
                return ((MailSender)client).QueueMessage(command);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.Reset.
        /// </summary>
        public void Receive()
        {
            try {
                client.Reset();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls the MailSender GetState through the cast and keeps nothing it returns.
        /// </summary>
        public void Close()
        {
            try {
                ((MailSender)client).GetState();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.Send.
        /// </summary>
        public void Quit()
        {
            try {
                client.Send();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Casts the stream to ByteStream2 for SetMessageSource. Any other Stream type throws
        /// InvalidCastException, which is not wrapped.
        /// </summary>
        public void SendStream(System.IO.Stream stream)
        {
            try {
                client.SetMessageSource((ByteStream2)stream);
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.IsReady and keeps nothing it returns.
        /// </summary>
        public void Open()
        {
            try {
                client.IsReady();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// Calls client.GetDataStream and keeps nothing it returns.
        /// </summary>
        public void Start()
        {
            try {
                client.GetDataStream();
            } catch (PgpException ex) {
                throw new CryptoException(ex);
            }
        }


        /// <summary>
        /// The relays are public virtual, so a subclass can override them to intercept events. Each
        /// forwards to a differently named sink method, and only when a sink is set.
        /// </summary>
        public virtual void OnLogMessage(string message, int level, string source)
        {
            if(eventSink != null) {
                eventSink.OnServerMessage(message, level, source);
            }

        }


        /// <summary>
        /// Forwards the percent value to OnServerStatus unchanged.
        /// </summary>
        public virtual void OnProgressChanged(int percent)
        {
            if(eventSink != null) {
                eventSink.OnServerStatus(percent);
            }

        }


        /// <summary>
        /// Passes the code and text to OnServerPrompt.
        /// </summary>
        public virtual void OnServerResponse(int code, string text)
        {
            if(eventSink != null) {
                eventSink.OnServerPrompt(code, text);
            }

        }


        /// <summary>
        /// Passes the code and text to OnServerNotice.
        /// </summary>
        public virtual void OnServerError(int code, string text)
        {
            if(eventSink != null) {
                eventSink.OnServerNotice(code, text);
            }

        }


        /// <summary>
        /// The cancel argument is an array, so any element the sink writes is visible to the caller
        /// after the relay returns. The data array is passed without copying.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] cancel)
        {
            if(eventSink != null) {
                eventSink.OnServerKey(data, first, second, third, cancel);
            }

        }


        /// <summary>
        /// Forwards the message to OnServerBanner.
        /// </summary>
        public virtual void ForwardMessage(string message)
        {
            if(eventSink != null) {
                eventSink.OnServerBanner(message);
            }

        }


        /// <summary>
        /// Forwards the code to OnServerClose.
        /// </summary>
        public virtual void OnResponseCode(int code)
        {
            if(eventSink != null) {
                eventSink.OnServerClose(code);
            }

        }


        /// <summary>
        /// Forwards direction, the byte count and the percent done to OnServerWindow unchanged.
        /// </summary>
        public virtual void OnBytesTransferred(int direction, long bytesTransferred, int percentDone)
        {
            if(eventSink != null) {
                eventSink.OnServerWindow(direction, bytesTransferred, percentDone);
            }

        }
    }
}
