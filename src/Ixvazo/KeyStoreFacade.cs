/*
 * Wraps one CertificateManager behind a flat API of getters, setters and operations. State lives
 * at two levels: the manager itself (serialized store bytes, its password, store type, export
 * format and private-key export flag) and the certificate it currently holds, which the Import and
 * Create methods replace wholesale and the SetKey methods change field by field. A list of
 * RecordedData entries, reached through GetCertificateChain, is edited and read by index. Most
 * mutators and operations catch PgpException and rethrow it wrapped in CryptoException, while
 * plain getters and the list edits let exceptions pass unchanged. Notifications raised on this
 * object go to an optional IStreamWriter sink and are dropped when none is set.
 */
using System;

namespace Ixvazo
{
    internal class KeyStoreFacade : IBlockSink, System.IDisposable
    {
        /// <summary>
        /// Store-type codes taken by SetKeyType and SetSerializedType and named by the two TypeName
        /// methods; codes 0 to 22 are contiguous, and Auto stands apart.
        /// </summary>
        public const int User = 0;

        public const int Machine = 1;

        public const int PfxFile = 2;

        public const int PfxBlob = 3;

        public const int JksFile = 4;

        public const int JksBlob = 5;

        public const int PemKeyFile = 6;

        public const int PemKeyBlob = 7;

        public const int PublicKeyFile = 8;

        public const int PublicKeyBlob = 9;

        public const int SshPublicKeyBlob = 10;

        public const int P7bFile = 11;

        public const int P7bBlob = 12;

        public const int SshPublicKeyFile = 13;

        public const int PpkFile = 14;

        public const int PpkBlob = 15;

        public const int XmlFile = 16;

        public const int XmlBlob = 17;

        public const int JwkFile = 18;

        public const int JwkBlob = 19;

        public const int SecurityKey = 20;

        public const int BcfksFile = 21;

        public const int BcfksBlob = 22;

        /// <summary>
        /// Auto is 99, not 23, so a range test such as type &lt;= 22 does not include it; both name
        /// tables list it as a separate case.
        /// </summary>
        public const int Auto = 99;

        /// <summary>
        /// Created once in the constructor and set to null by Dispose; every other member uses it
        /// without a null check.
        /// </summary>
        private CertificateManager certificateManager;

        /// <summary>
        /// Receiver for the Raise methods; may be null, in which case those notifications are
        /// dropped. Replaceable at any time through SetCallbackSink.
        /// </summary>
        private IStreamWriter callbackSink;

        /// <summary>
        /// Builds a facade with no sink, so raised notifications go nowhere until SetCallbackSink
        /// supplies one.
        /// </summary>
        public KeyStoreFacade()
            : this((IStreamWriter) null)
        {
        }

        public KeyStoreFacade(IStreamWriter sink)
            : this(sink, (object) null)
        {
        }

        /// <summary>
        /// The manager receives this instance as its first argument, and also as its owner unless a
        /// separate owner object is passed.
        /// </summary>
        public KeyStoreFacade(IStreamWriter sink, object owner)
        {
            callbackSink = sink;

            // A PgpException anywhere in this block is swallowed, so construction does not fail on
            // it; if the CertificateManager constructor itself throws, certificateManager stays
            // null and later calls throw NullReferenceException.
            try
            {
                certificateManager = new CertificateManager((object) this, owner == null ? this : owner);
                // Initial store data is the byte form of the literal "MY", loaded through the same
                // LoadCertificateData call that SetSerializedKeys and its variants use.
                certificateManager.LoadCertificateData(StringHelper.GetBytes("MY"));
                // The manager-level password starts as the empty string; GetSerializedName and
                // SetSerializedLabel read and replace it.
                certificateManager.SetPassword("");
                // Manager store type 0 is the User code, which GetSerializedTypeName names "USER".
                certificateManager.SetStoreType(0);
                // The export format name starts as "PFX", set through the same PassThrough call
                // that SetSignatureName uses.
                certificateManager.PassThrough("PFX");
                // The private-key export flag starts true; HasSignature reads it and
                // SetSignatureFlag changes it.
                certificateManager.SetExportPrivateKey(true);
            }
            catch (PgpException)
            {
            }
        }

        /// <summary>
        /// Disposes the manager once and nulls the field, so a second Dispose does nothing; any
        /// other member called afterwards dereferences null and throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            if (certificateManager != null)
            {
                certificateManager.Dispose();
                certificateManager = null;
            }
        }

        /// <summary>
        /// Later notifications go to the new sink; passing null stops forwarding without affecting
        /// the manager.
        /// </summary>
        public void SetCallbackSink(IStreamWriter sink)
        {
            callbackSink = sink;
        }

        /// <summary>
        /// Clears the manager's current certificate by setting it to null.
        /// </summary>
        public void ResetKey()
        {
            try
            {
                certificateManager.SetCertificate((CertificateManager2) null);
            }
            catch (PgpException ex)
            {
                // Wrapping passes the original PgpException into the CryptoException constructor;
                // each mutator in this class repeats this catch-and-wrap pattern.
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Installs a freshly constructed default CertificateManager2, replacing whatever
        /// certificate was current.
        /// </summary>
        public void CreateEmptyKey()
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Replaces the current certificate with one built from the text; a PgpException from that
        /// construction surfaces as CryptoException and the manager's SetCertificate is not
        /// reached.
        /// </summary>
        public void ImportKeyText(string text)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The array is cloned before use, so changes the caller makes to data afterwards do not
        /// reach the certificate; a null array passes through as null.
        /// </summary>
        public void ImportKeyBytes(byte[] data)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(data != null ? (byte[]) data.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The Import...Parts, ImportKeySecuredParts and ImportKeyBlob... methods all build a
        /// CertificateManager2 from a store-type code (one of the constants above), a store, a
        /// password and a subject, and differ only in which of store and subject are strings or
        /// byte arrays and whether a configuration string is added.
        /// </summary>
        public void ImportKeyParts(int storeType, string store, string password, string subject)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ImportKeySecuredParts(int storeType, string store, string password, string subject, string configuration)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store, password, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Only the subject array is cloned here, since the store arrives as a string.
        /// </summary>
        public void ImportKeyBinaryParts(int storeType, string store, string password, byte[] subject)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store, password, subject != null ? (byte[]) subject.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The store array is cloned and the subject stays a string; null store is passed on as
        /// null.
        /// </summary>
        public void ImportKeyBlobParts(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void ImportKeyBlobSecured(int storeType, byte[] store, string password, string subject, string configuration)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password, subject, configuration));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently, and either may be null.
        /// </summary>
        public void ImportKeyBlobPair(int storeType, byte[] store, string password, byte[] subject)
        {
            try
            {
                certificateManager.SetCertificate(new CertificateManager2(storeType, store != null ? (byte[]) store.Clone() : null, password,
                    subject != null ? (byte[]) subject.Clone() : null));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Getters from here on read the current certificate with no try/catch, so any PgpException
        /// they raise reaches the caller unwrapped rather than as CryptoException.
        /// </summary>
        public string GetKeyName()
        {
            return certificateManager.GetCertificate().GetNotAfter();
        }

        /// <summary>
        /// The facade does not clone the returned array, although its setters clone the arrays they
        /// receive.
        /// </summary>
        public byte[] GetKeyBytes()
        {
            return certificateManager.GetCertificate().GetPublicBytes();
        }

        /// <summary>
        /// SetKeyBytes, SetKeySegment and SetKeyText all end in SetKeyData, differing only in input
        /// form: a cloned array, a StringHelper.CopyRange of the array, or the text converted by
        /// StringHelper.GetBytes.
        /// </summary>
        public void SetKeyBytes(byte[] data)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyData(data != null ? (byte[]) data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The facade itself does not check offset and length against data.Length before handing
        /// them to StringHelper.CopyRange.
        /// </summary>
        public void SetKeySegment(byte[] data, int offset, int length)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Converts with StringHelper.GetBytes, not with the manager's encoding name that
        /// SetSerializedText and GetKeyTextAt use.
        /// </summary>
        public void SetKeyText(string text)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyData(StringHelper.GetBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyComment()
        {
            return certificateManager.GetCertificate().GetNotBefore();
        }

        public string GetKeyIssuer()
        {
            return certificateManager.GetCertificate().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes value through SetExtKeyUsage; GetKeyIssuer reads the same certificate member back
        /// through GetExtKeyUsage.
        /// </summary>
        public void SetKeyPassword(string value)
        {
            try
            {
                certificateManager.GetCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each of the following getters returns one certificate value unchanged, with no
        /// conversion or caching in the facade.
        /// </summary>
        public string GetKeyHash()
        {
            return certificateManager.GetCertificate().GetMd5Fingerprint();
        }

        public string GetKeyPublicPart()
        {
            return certificateManager.GetCertificate().GetCommonName();
        }

        public string GetKeyFingerprint()
        {
            return certificateManager.GetCertificate().GetPrivateKeyExport();
        }

        public bool IsKeyExportable()
        {
            return certificateManager.GetCertificate().HasPrivateKey();
        }

        public string GetKeyUsage()
        {
            return certificateManager.GetCertificate().GetPrivateKeyInfo();
        }

        public string GetKeySubject()
        {
            return certificateManager.GetCertificate().GetPrivateKeyExportXml();
        }

        public string GetKeyAlias()
        {
            return certificateManager.GetCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen, a different certificate call from the
        /// SetStorePassword used by SetKeyEncoded.
        /// </summary>
        public void SetKeyLabel(string value)
        {
            try
            {
                certificateManager.GetCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Returns the certificate's GetVersion result as an int, unconverted.
        /// </summary>
        public int GetKeyLength()
        {
            return certificateManager.GetCertificate().GetVersion();
        }

        public string GetKeyId()
        {
            return certificateManager.GetCertificate().GetSerialNumber();
        }

        public string GetKeyCurve()
        {
            return certificateManager.GetCertificate().GetSignature();
        }

        /// <summary>
        /// GetKeyRaw, SetKeyRaw, SetKeyRawSegment and SetKeyEncodedText all work on the
        /// certificate's CertData, with the same clone, CopyRange and GetBytes input handling as
        /// the SetKeyData trio above.
        /// </summary>
        public byte[] GetKeyRaw()
        {
            // The array is returned without a clone, unlike the input side, which clones in
            // SetKeyRaw.
            return certificateManager.GetCertificate().GetCertData();
        }

        public void SetKeyRaw(byte[] data)
        {
            try
            {
                certificateManager.GetCertificate().SetCertData(data != null ? (byte[]) data.Clone() : null);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyRawSegment(byte[] data, int offset, int length)
        {
            try
            {
                certificateManager.GetCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyEncodedText(string text)
        {
            try
            {
                certificateManager.GetCertificate().SetCertData(StringHelper.GetBytes(text));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// GetKeyEncoded and SetKeyEncoded read and write the certificate's store password through
        /// GetStorePassword and SetStorePassword.
        /// </summary>
        public string GetKeyEncoded()
        {
            return certificateManager.GetCertificate().GetStorePassword();
        }

        public void SetKeyEncoded(string value)
        {
            try
            {
                certificateManager.GetCertificate().SetStorePassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Store type of the current certificate, kept apart from the manager's own store type read
        /// by GetSerializedType.
        /// </summary>
        public int GetKeyType()
        {
            return certificateManager.GetCertificate().GetStoreType();
        }

        /// <summary>
        /// Maps the certificate's store-type code to the upper-case name that SetKeyTypeName
        /// accepts, so names round-trip; for example 13 gives "SSHPUBLIC_KEY_FILE" and 99 gives
        /// "AUTO".
        /// </summary>
        public string GetKeyTypeName()
        {
            try
            {
                // Read inside the try, so a PgpException from GetKeyType is wrapped here as well.
                int type = GetKeyType();

                switch (type)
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
                        // An unlisted code such as 23 lands here; the PgpException is caught just
                        // below and rethrown as CryptoException.
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The code is passed on as given; no check against the constants happens in the facade.
        /// </summary>
        public void SetKeyType(int type)
        {
            try
            {
                certificateManager.GetCertificate().SetStoreType(type);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Inverse of GetKeyTypeName: the name is upper-cased with String.ToUpper, which uses the
        /// current culture, so "pfxfile" selects code 2; null or unknown names raise PgpException,
        /// rethrown as CryptoException.
        /// </summary>
        public void SetKeyTypeName(string name)
        {
            try
            {
                // Checked first because name.ToUpper() on null would throw NullReferenceException,
                // which the PgpException catch would not wrap.
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // Some cases pass a named constant and others the literal, with the same result,
                // for example SshPublicKeyFile is 13; adding a code means updating the constants,
                // both Get...TypeName tables and both Set...TypeName tables together.
                switch (name.ToUpper())
                {
                    case "USER":
                        this.SetKeyType(0);
                        break;
                    case "MACHINE":
                        this.SetKeyType(1);
                        break;
                    case "PFXFILE":
                        this.SetKeyType(2);
                        break;
                    case "PFXBLOB":
                        this.SetKeyType(3);
                        break;
                    case "JKSFILE":
                        this.SetKeyType(4);
                        break;
                    case "JKSBLOB":
                        this.SetKeyType(5);
                        break;
                    case "PEMKEY_FILE":
                        this.SetKeyType(6);
                        break;
                    case "PEMKEY_BLOB":
                        this.SetKeyType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        this.SetKeyType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        this.SetKeyType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetKeyType(10);
                        break;
                    case "P7BFILE":
                        this.SetKeyType(11);
                        break;
                    case "P7BBLOB":
                        this.SetKeyType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetKeyType(SshPublicKeyFile);
                        break;
                    case "PPKFILE":
                        this.SetKeyType(14);
                        break;
                    case "PPKBLOB":
                        this.SetKeyType(15);
                        break;
                    case "XMLFILE":
                        this.SetKeyType(KeyStoreFacade.XmlFile);
                        break;
                    case "XMLBLOB":
                        this.SetKeyType(17);
                        break;
                    case "JWKFILE":
                        this.SetKeyType(18);
                        break;
                    case "JWKBLOB":
                        this.SetKeyType(19);
                        break;
                    case "SECURITY_KEY":
                        this.SetKeyType(SecurityKey);
                        break;
                    case "BCFKSFILE":
                        this.SetKeyType(BcfksFile);
                        break;
                    case "BCFKSBLOB":
                        this.SetKeyType(22);
                        break;
                    case "AUTO":
                        this.SetKeyType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// GetKeyEncoding reads GetSubjectNameText while SetKeyEncoding writes SetKeyAlias, so a
        /// value set here is not necessarily what GetKeyEncoding returns next.
        /// </summary>
        public string GetKeyEncoding()
        {
            return certificateManager.GetCertificate().GetSubjectNameText();
        }

        public void SetKeyEncoding(string value)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyAlias(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyProvider()
        {
            return certificateManager.GetCertificate().GetSubjectAltNames();
        }

        public string GetKeyKind()
        {
            return certificateManager.GetCertificate().GetSubjectKeyHash();
        }

        public string GetKeyFormatName()
        {
            return certificateManager.GetCertificate().GetSubjectText();
        }

        public string GetKeyPath()
        {
            return certificateManager.GetCertificate().GetIssuerHash();
        }

        public string GetKeyPassword()
        {
            return certificateManager.GetCertificate().GetKeyUsageName();
        }

        /// <summary>
        /// Writes the certificate's key-usage name, which GetKeyPassword reads back through
        /// GetKeyUsageName.
        /// </summary>
        public void SetKeyPath(string value)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyUsageName(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// GetKeyStrength and SetKeyStrength read and write the certificate's key-usage flags as a
        /// plain int with no range check in the facade.
        /// </summary>
        public int GetKeyStrength()
        {
            return certificateManager.GetCertificate().GetKeyUsageFlags();
        }

        public void SetKeyStrength(int value)
        {
            try
            {
                certificateManager.GetCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyOwner()
        {
            return certificateManager.GetCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The index must lie in 0 to GetKeyCount() - 1; the facade does no check and no wrapping,
        /// so the list's own exception reaches the caller.
        /// </summary>
        public void RemoveKeyAt(int index)
        {
            certificateManager.GetCertificateChain().RemoveAt(index);
        }

        /// <summary>
        /// Empties the entry list returned by GetCertificateChain; GetKeyCount returns 0
        /// afterwards.
        /// </summary>
        public void ClearKeys()
        {
            certificateManager.GetCertificateChain().Clear();
        }

        /// <summary>
        /// Appends a RecordedData built from the name, a clone of data and the flag; the indexed
        /// getters below read it back through GetEnabled, GetText and GetData.
        /// </summary>
        public void AddKey(string name, byte[] data, bool enabled)
        {
            certificateManager.GetCertificateChain().Add((object) new RecordedData(name, data != null ? (byte[]) data.Clone() : null, enabled));
        }

        public int GetKeyCount()
        {
            return certificateManager.GetCertificateChain().Count;
        }

        /// <summary>
        /// Each indexed getter casts the element to RecordedData, so an element of any other type
        /// would throw InvalidCastException.
        /// </summary>
        public bool IsKeyPrivateAt(int index)
        {
            return ((RecordedData) certificateManager.GetCertificateChain()[index]).GetEnabled();
        }

        public string GetKeyNameAt(int index)
        {
            return ((RecordedData) certificateManager.GetCertificateChain()[index]).GetText();
        }

        public byte[] GetKeyBytesAt(int index)
        {
            // The array comes back without a clone, though AddKey cloned it on the way in.
            return ((RecordedData) certificateManager.GetCertificateChain()[index]).GetData();
        }

        /// <summary>
        /// Decodes the entry's bytes with the manager's encoding name, the same one
        /// SetSerializedText uses to encode, so text stored that way decodes back under the same
        /// encoding.
        /// </summary>
        public string GetKeyTextAt(int index)
        {
            try
            {
                return TextEncoder.GetString(((RecordedData) certificateManager.GetCertificateChain()[index]).GetData(), certificateManager.GetEncodingName());
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Serialized form of the whole store as held by the manager; the SetSerialized... setters
        /// load bytes back through LoadCertificateData, the call the constructor used for its
        /// initial data.
        /// </summary>
        public byte[] GetSerializedKeys()
        {
            return certificateManager.GetCertificateBytes();
        }

        public void SetSerializedKeys(byte[] data)
        {
            try
            {
                certificateManager.LoadCertificateData(data);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Loads only the StringHelper.CopyRange of data given by offset and length, with no bounds
        /// check in the facade.
        /// </summary>
        public void SetSerializedSegment(byte[] data, int offset, int length)
        {
            try
            {
                certificateManager.LoadCertificateData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Encodes text with the manager's encoding name before loading, mirroring GetKeyTextAt on
        /// the read side.
        /// </summary>
        public void SetSerializedText(string text)
        {
            try
            {
                certificateManager.LoadCertificateData(TextEncoder.GetBytes(text, certificateManager.GetEncodingName()));
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// GetSerializedName and SetSerializedLabel read and write the manager-level password,
        /// which the constructor set to the empty string.
        /// </summary>
        public string GetSerializedName()
        {
            return certificateManager.GetPassword();
        }

        public void SetSerializedLabel(string value)
        {
            try
            {
                certificateManager.SetPassword(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Manager-level store type, set to 0 by the constructor and independent of the
        /// certificate's type read by GetKeyType.
        /// </summary>
        public int GetSerializedType()
        {
            return certificateManager.GetStoreType();
        }

        /// <summary>
        /// Same code-to-name table as GetKeyTypeName, applied to the manager's store type; 0 gives
        /// "USER" and an unknown code throws PgpException, rethrown as CryptoException.
        /// </summary>
        public string GetSerializedTypeName()
        {
            try
            {
                int type = GetSerializedType();

                switch (type)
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
                        throw new PgpException("The Enum value '" + type.ToString() + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetSerializedType(int type)
        {
            try
            {
                certificateManager.SetStoreType(type);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Mirror of SetKeyTypeName for the manager-level type, with the same null check and
        /// culture-dependent ToUpper; names map to codes exactly as in that method.
        /// </summary>
        public void SetSerializedTypeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (name.ToUpper())
                {
                    case "USER":
                        SetSerializedType(0);
                        break;
                    case "MACHINE":
                        SetSerializedType(1);
                        break;
                    case "PFXFILE":
                        SetSerializedType(2);
                        break;
                    case "PFXBLOB":
                        SetSerializedType(3);
                        break;
                    case "JKSFILE":
                        SetSerializedType(4);
                        break;
                    case "JKSBLOB":
                        SetSerializedType(5);
                        break;
                    case "PEMKEY_FILE":
                        SetSerializedType(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetSerializedType(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetSerializedType(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetSerializedType(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetSerializedType(10);
                        break;
                    case "P7BFILE":
                        SetSerializedType(11);
                        break;
                    case "P7BBLOB":
                        SetSerializedType(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetSerializedType(SshPublicKeyFile);
                        break;
                    case "PPKFILE":
                        SetSerializedType(14);
                        break;
                    case "PPKBLOB":
                        SetSerializedType(15);
                        break;
                    case "XMLFILE":
                        SetSerializedType(KeyStoreFacade.XmlFile);
                        break;
                    case "XMLBLOB":
                        SetSerializedType(17);
                        break;
                    case "JWKFILE":
                        SetSerializedType(18);
                        break;
                    case "JWKBLOB":
                        SetSerializedType(19);
                        break;
                    case "SECURITY_KEY":
                        SetSerializedType(SecurityKey);
                        break;
                    case "BCFKSFILE":
                        SetSerializedType(BcfksFile);
                        break;
                    case "BCFKSBLOB":
                        SetSerializedType(22);
                        break;
                    case "AUTO":
                        SetSerializedType(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + name + "' is invalid.");
                }
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Export side: the manager's exported bytes and its export format name, the latter set to
        /// "PFX" by the constructor and changed through SetSignatureName.
        /// </summary>
        public byte[] GetSignature()
        {
            return certificateManager.GetExportedBytes();
        }

        public string GetSignatureText()
        {
            return certificateManager.GetExportFormat();
        }

        public void SetSignatureName(string value)
        {
            try
            {
                certificateManager.PassThrough(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Reads the private-key export flag, set to true by the constructor.
        /// </summary>
        public bool HasSignature()
        {
            return certificateManager.GetExportPrivateKey();
        }

        public void SetSignatureFlag(bool value)
        {
            try
            {
                certificateManager.SetExportPrivateKey(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The cast requires the manager to be a SecurityProvider, otherwise InvalidCastException
        /// is thrown and not wrapped; ApplyConfig's string is returned as is.
        /// </summary>
        public string LookupKeyValue(string configuration)
        {
            try
            {
                return ((SecurityProvider) certificateManager).ApplyConfig(configuration);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// The remaining operations each forward their arguments to one CertificateManager call and
        /// rethrow a PgpException as CryptoException; the facade adds no checks, so null or empty
        /// arguments reach the manager unchanged.
        /// </summary>
        public void SetNamedValue(string name, int value)
        {
            try
            {
                certificateManager.CreateCertificate(name, value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyPassphrase(string value)
        {
            try
            {
                certificateManager.GenerateKey(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Calls ResetCertificate, a different manager call from the Reset used by FlushState.
        /// </summary>
        public void ResetState()
        {
            try
            {
                certificateManager.ResetCertificate();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyScope(string value)
        {
            try
            {
                certificateManager.ThrowUnsupportedImport(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyPair(string first, string second)
        {
            try
            {
                certificateManager.CompareIgnoreCase(first, second);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyPair(string first, string second)
        {
            try
            {
                return certificateManager.CreateCsr(first, second);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyTriple(string first, string second, string third)
        {
            try
            {
                certificateManager.ImportCertificate(first, second, third);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// data is handed on without a clone, unlike the Import methods, which clone their arrays.
        /// </summary>
        public void SetKeyBlobNamed(byte[] data, string name)
        {
            try
            {
                certificateManager.ImportSignedCsr(data, name);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyNamedInt(string name, int value)
        {
            try
            {
                certificateManager.IssueCertificate(name, value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyNameSpace()
        {
            try
            {
                return certificateManager.ThrowUnsupportedList();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyProfile()
        {
            try
            {
                return certificateManager.ThrowUnsupportedExport();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyDigest()
        {
            try
            {
                return certificateManager.ThrowUnsupportedDelete();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyChecksum()
        {
            try
            {
                return certificateManager.ListCertificates();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyChecksum(string name)
        {
            try
            {
                certificateManager.LoadCertificateByName(name);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyValueFor(string name)
        {
            try
            {
                return certificateManager.LoadPfxCertificate(name);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Calls the manager's Reset, distinct from ResetCertificate used by ResetState.
        /// </summary>
        public void FlushState()
        {
            try
            {
                certificateManager.Reset();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public void SetKeyMode(string value)
        {
            try
            {
                certificateManager.SaveCertificate(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        public string GetKeyStatus()
        {
            try
            {
                return certificateManager.DescribeCertificateChain();
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// data reaches SignCsr without a clone.
        /// </summary>
        public string ReadKeyText(byte[] data, int value)
        {
            try
            {
                return certificateManager.SignCsr(data, value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
        }

        /// <summary>
        /// Each Raise method forwards its arguments unchanged to the matching IStreamWriter call
        /// when a sink is set and otherwise does nothing; they are virtual so a subclass can handle
        /// notifications before or instead of the sink.
        /// </summary>
        public virtual void RaiseBlockReceived(byte[] data, string name, string text, string detail, int first, int second)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteChunk(data, name, text, detail, first, second);
            }
        }

        public virtual void RaiseDataFlagged(byte[] data, string name, string text, string detail, bool flag)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteFlagged(data, name, text, detail, flag);
            }
        }

        public virtual void RaiseStatusText(int code, string text)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteCode(code, text);
            }
        }

        public virtual void RaiseRecordAdded(string name, int first, string text, int second)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteRange(name, first, text, second);
            }
        }

        public virtual void RaiseItemAdded(int code, string name, string text)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteLabel(code, name, text);
            }
        }

        /// <summary>
        /// The message string goes to WriteName, the only single-argument handler on the sink.
        /// </summary>
        public virtual void RaiseMessage(string message)
        {
            if (callbackSink != null)
            {
                callbackSink.WriteName(message);
            }
        }
    }
}
