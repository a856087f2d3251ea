/*
 * Exposes a JOSE token engine (JWS signing and JWE content and key encryption, going by the
 * algorithm name tables) through flat getter and setter methods. Most members forward to one
 * JoseEngine member, or to one of the three CertificateManager2 key slots the engine holds:
 * SigningKey, VerificationKey and EncryptionKey. Setters wrap a PgpException in a CryptoException,
 * while plain getters have no such wrapping. Integer algorithm and store-type codes can be set
 * directly or by case-insensitive name, through fixed switch tables that map in both directions.
 * The constructor creates the engine and writes default values into its settings, and Dispose
 * releases it, so no engine-backed member may be called afterwards. Events from the INameSink side
 * are passed to an optional INameWriter listener, which SetListener can replace at any time.
 */
using System;

namespace Ixvazo
{
    /// <summary>
    /// The JoseEngine constructor receives this object as its first argument, so the engine holds a
    /// reference back to the wrapper. The Notify methods at the end pass events on to the current
    /// listener.
    /// </summary>
    class JoseWrapper : INameSink, System.IDisposable
    {
        // Content encryption algorithm constants.
        public const int EncA128CbcHs256 = 0;
        /// <summary>
        /// The content encryption codes run from 0 to 5. They match the tables in
        /// ContentEncryptionName and SetContentEncryptionName, so EncA256Gcm (5) comes back as
        /// "A256GCM" and "a256gcm" sets 5.
        /// </summary>
        public const int EncA192CbcHs384 = 1;
        public const int EncA256CbcHs512 = 2;
        public const int EncA128Gcm = 3;
        public const int EncA192Gcm = 4;
        public const int EncA256Gcm = 5;

        // Key management algorithm constants.
        public const int KeyRsa15 = 0;
        /// <summary>
        /// The key management codes run from 0 to 16 without gaps. They match KeyAlgorithmName and
        /// SetKeyAlgorithmName: for example, KeyDir (6) maps to "DIR" and KeyPbes2Hs512A256Kw (16)
        /// maps to "PBES2_HS512_A256KW".
        /// </summary>
        public const int KeyRsaOaep = 1;
        public const int KeyRsaOaep256 = 2;
        public const int KeyA128Kw = 3;
        public const int KeyA192Kw = 4;
        public const int KeyA256Kw = 5;
        public const int KeyDir = 6;
        public const int KeyEcdhEs = 7;
        public const int KeyEcdhEsA128Kw = 8;
        public const int KeyEcdhEsA192Kw = 9;
        public const int KeyEcdhEsA256Kw = 10;
        public const int KeyA128GcmKw = 11;
        public const int KeyA192GcmKw = 12;
        public const int KeyA256GcmKw = 13;
        public const int KeyPbes2Hs256A128Kw = 14;
        public const int KeyPbes2Hs384A192Kw = 15;
        public const int KeyPbes2Hs512A256Kw = 16;

        // JWS algorithm constants.
        public const int SignHs256 = 0;
        /// <summary>
        /// The signing codes run from 0 to 13. They match SigningAlgorithmName and
        /// SetSigningAlgorithmName: SignNone is 12 and maps to "NONE", and SignEs256K is 13 and
        /// maps to "ES256K", although it is declared after the PS codes.
        /// </summary>
        public const int SignHs384 = 1;
        public const int SignHs512 = 2;
        public const int SignRs256 = 3;
        public const int SignRs384 = 4;
        public const int SignRs512 = 5;
        public const int SignEs256 = 6;
        public const int SignEs384 = 7;
        public const int SignEs512 = 8;
        public const int SignPs256 = 9;
        public const int SignPs384 = 10;
        public const int SignPs512 = 11;
        public const int SignNone = 12;
        public const int SignEs256K = 13;

        /// <summary>
        /// This is the listener for forwarded events. It may be null, and then every Notify method
        /// drops its event without error. The constructor sets it, and SetListener can replace it.
        /// </summary>
        INameWriter binding;
        /// <summary>
        /// This holds every token setting, the three key slots, and the header and parameter lists.
        /// Dispose sets it to null, after which any member that dereferences it throws
        /// NullReferenceException.
        /// </summary>
        private JoseEngine engine;

        /// <summary>
        /// Builds a wrapper with no listener, so events are dropped until SetListener supplies one.
        /// </summary>
        public JoseWrapper() : this(null)
        {
        }

        /// <summary>
        /// javaPeer is left null, so the engine receives this wrapper as both of its constructor
        /// arguments.
        /// </summary>
        public JoseWrapper(INameWriter binding) : this(binding, null)
        {
        }

        /// <summary>
        /// This constructor creates the engine, then puts a default value into each engine setting
        /// that has a public setter in this class. The defaults are written in a fixed order.
        /// </summary>
        public JoseWrapper(INameWriter binding, Object javaPeer)
        {
            this.binding = binding;
            // A PgpException from any call in this block is swallowed. Calls after the failing one
            // are then skipped, and their settings keep whatever the engine started with. If the
            // JoseEngine constructor itself throws PgpException, engine stays null.
            try {
                // When no peer is given, this wrapper fills both roles, as sink and as peer.
                engine = new JoseEngine(this, javaPeer == null ? this : javaPeer);
                // Each empty-string call here is what a public setter would do with an empty
                // string. Audience is used by SetContext, Expiration by SetAudience, IssuedAt by
                // SetNonce, SetEncoding by SetTag, TokenId by SetScope, ApplyConfig by SetKid and
                // GetLength by SetEngineType.
                engine.Audience("");
                engine.Expiration("");
                engine.IssuedAt("");
                engine.SetEncoding("");
                engine.TokenId("");
                engine.ApplyConfig("");
                engine.GetLength("");
                // Code 0 is the starting content encryption, which SetContentEncryption maps to
                // A128CBC_HS256. ProcessingFlags(0) sets key management to RSA1_5, and
                // EncryptionMode(0) sets signing to HS256.
                engine.ProcessingMode(0);
                engine.EncodedToken("");
                engine.ProcessingFlags(0);
                // The payload starts as a zero-length array rather than null. EncodedToken,
                // PassThrough and KeyId start as empty strings, as SetPurpose, SetLabel and
                // SetComment would set them.
                engine.Payload(new byte[0]);
                engine.PassThrough("");
                engine.KeyId("");
                engine.EncryptionMode(0);
            } catch (PgpException) {
                // ignore
            }
        }

        /// <summary>
        /// Disposes the engine once. A second call finds engine null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (engine != null)
            {
                engine.Dispose();
                // Clearing the reference makes repeated Dispose calls do nothing.
                engine = null;
            }
        }

        /// <summary>
        /// May be called at any time, including while the engine is working. Events raised after
        /// the assignment go to the new object, and passing null stops forwarding.
        /// </summary>
        public void SetListener(INameWriter obj)
        {
            binding = obj;
        }

        /// <summary>
        /// Primary members use the engine's SigningKey slot, Secondary members the VerificationKey
        /// slot, and Tertiary members the EncryptionKey slot. This one stores null in the signing
        /// slot.
        /// </summary>
        public void ResetPrimaryKey()
        {
            try {
                engine.SigningKey(null);
            } catch (PgpException je) {
                // This wrapping repeats in every setter: the PgpException becomes the inner
                // exception of a CryptoException, so callers catch a single type and can still
                // reach the original.
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Installs a new CertificateManager2 built with no arguments. Any values set earlier
        /// through the field setters belonged to the previous object, so they are not carried over.
        /// </summary>
        public void SetPrimaryKeyEmpty()
        {
            try {
                engine.SigningKey(new CertificateManager2());
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The string goes to the single-string CertificateManager2 constructor as given. Strings
        /// are immutable, so no copy is taken, unlike the byte overloads.
        /// </summary>
        public void SetPrimaryKeyFromText(string privateKey)
        {
            try {
                engine.SigningKey(new CertificateManager2(privateKey));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The array is cloned first, so later writes to the caller's buffer cannot reach the
        /// object built from it. A null array is passed on as null.
        /// </summary>
        public void SetPrimaryKeyFromBytes(byte[] privateKey)
        {
            try {
                engine.SigningKey(new CertificateManager2(privateKey != null ? (byte[])privateKey.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Store type code, store path or text, password and subject go straight to the
        /// four-argument constructor. The codes are those listed in PrimaryFormatName: 0 to 22,
        /// plus 99.
        /// </summary>
        public void SetPrimaryKeyFromParts(int cert_store_type, string cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Same inputs as SetPrimaryKeyFromParts, plus the encoded form as a string, which becomes
        /// the fifth constructor argument.
        /// </summary>
        public void SetPrimaryKeyFromPartsFull(int cert_store_type, string cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The encoded form arrives as bytes, and only that array is cloned. The store and password
        /// strings pass through unchanged.
        /// </summary>
        public void SetPrimaryKeyFromPartsBytes(int cert_store_type, string cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The store is supplied as bytes instead of a path or text. It is cloned before use,
        /// keeping null as null.
        /// </summary>
        public void SetPrimaryKeyFromDataParts(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Cloned store bytes are combined with a subject and an encoded string in the
        /// five-argument constructor.
        /// </summary>
        public void SetPrimaryKeyFromDataFull(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently, and each null argument stays null.
        /// </summary>
        public void SetPrimaryKeyFromDataBytes(int cert_store_type, byte[] cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.SigningKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }

        }

        /// <summary>
        /// Read-only getters like this one have no try block, so an exception from SigningKey() or
        /// from the certificate object reaches the caller unwrapped. This one returns the signing
        /// slot's GetNotAfter value.
        /// </summary>
        public string PrimaryId()
        {
            return engine.SigningKey().GetNotAfter();
        }

        /// <summary>
        /// The array is returned exactly as the certificate object provides it. Unlike the setters,
        /// this wrapper does not clone it.
        /// </summary>
        public byte[] PrimaryData()
        {
            return engine.SigningKey().GetPublicBytes();
        }

        /// <summary>
        /// Changes the object already in the signing slot rather than replacing it. The array is
        /// cloned first. This value is lost if a SetPrimaryKey method later installs a new object.
        /// </summary>
        public void SetPrimaryData(byte[] password)
        {
            try {
                engine.SigningKey().SetKeyData(password != null ? (byte[])password.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// StringHelper.CopyRange takes the part of the array given by offset and length. This
        /// wrapper does no bounds check of its own.
        /// </summary>
        public void SetPrimarySegment(byte[] password, int offset, int length)
        {
            try {
                engine.SigningKey().SetKeyData(StringHelper.CopyRange(password, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The string is turned into bytes through StringHelper.GetLatin1Bytes before it is stored.
        /// </summary>
        public void SetPrimaryText(string password)
        {
            // Converts the text with StringHelper.GetBytes, which gets no encoding argument.
            // SetSecretFromText instead passes the engine's encoding name.
            try {
                engine.SigningKey().SetKeyData(StringHelper.GetBytes(password));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetNotBefore from whatever object is currently in the signing slot.
        /// </summary>
        public string PrimaryKind()
        {
            return engine.SigningKey().GetNotBefore();
        }

        public string PrimaryLabel()
        {
            return engine.SigningKey().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes through SetExtKeyUsage on the current signing object. PrimaryLabel reads it back
        /// through GetExtKeyUsage as long as the slot is not replaced in between.
        /// </summary>
        public void SetPrimaryLabel(string signer)
        {
            try {
                engine.SigningKey().SetExtKeyUsage(signer);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetMd5Fingerprint, and PrimaryThumbprint next to it reads GetCommonName. Neither
        /// value has a setter in this class.
        /// </summary>
        public string PrimaryFingerprint()
        {
            return engine.SigningKey().GetMd5Fingerprint();
        }

        public string PrimaryThumbprint()
        {
            return engine.SigningKey().GetCommonName();
        }

        /// <summary>
        /// Returns GetPrivateKeyExport from the signing slot. PrimaryVersion below returns
        /// GetPrivateKeyExportXml from the same object.
        /// </summary>
        public string PrimaryCurve()
        {
            return engine.SigningKey().GetPrivateKeyExport();
        }

        /// <summary>
        /// True or false comes straight from HasPrivateKey on the current signing object.
        /// </summary>
        public bool PrimaryIsPrivate()
        {
            return engine.SigningKey().HasPrivateKey();
        }

        public string PrimaryOwner()
        {
            return engine.SigningKey().GetPrivateKeyInfo();
        }

        public string PrimaryVersion()
        {
            return engine.SigningKey().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// The read goes through GetKeyAlgorithmName, while SetPrimaryPassword writes through
        /// SetStorePasswordIfOpen, so a value written there is not what this method returns.
        /// </summary>
        public string PrimaryPassword()
        {
            return engine.SigningKey().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Forwards to SetStorePasswordIfOpen. Whether the value is kept depends on that method's
        /// own condition, not on anything checked here.
        /// </summary>
        public void SetPrimaryPassword(string keypairFingerprint)
        {
            try {
                engine.SigningKey().SetStorePasswordIfOpen(keypairFingerprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns the int from GetVersion. PrimarySalt and PrimaryNonce below return
        /// GetSerialNumber and GetSignature.
        /// </summary>
        public int PrimaryIterations()
        {
            return engine.SigningKey().GetVersion();
        }

        public string PrimarySalt()
        {
            return engine.SigningKey().GetSerialNumber();
        }

        public string PrimaryNonce()
        {
            return engine.SigningKey().GetSignature();
        }

        /// <summary>
        /// Returns the bytes held through GetCertData without copying them. The three SetPrimaryRaw
        /// variants below write that same data.
        /// </summary>
        public byte[] PrimaryRaw()
        {
            return engine.SigningKey().GetCertData();
        }

        /// <summary>
        /// The array is cloned before SetCertData, so later changes by the caller do not reach the
        /// stored certificate data.
        /// </summary>
        public void SetPrimaryRaw(byte[] charset)
        {
            try {
                engine.SigningKey().SetCertData(charset != null ? (byte[])charset.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Only the part given by offset and length is passed, as sliced by StringHelper.CopyRange.
        /// </summary>
        public void SetPrimaryRawSegment(byte[] data, int offset, int length)
        {
            try {
                engine.SigningKey().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Text is converted with StringHelper.GetBytes, the same conversion SetPrimaryText uses
        /// for key data.
        /// </summary>
        public void SetPrimaryRawText(string charset)
        {
            try {
                engine.SigningKey().SetCertData(StringHelper.GetBytes(charset));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetStorePassword. This is the value SetPrimaryKeyName writes through
        /// SetStorePassword, so the two form a read and write pair.
        /// </summary>
        public string PrimaryRawTextValue()
        {
            return engine.SigningKey().GetStorePassword();
        }

        public void SetPrimaryKeyName(string location)
        {
            try {
                engine.SigningKey().SetStorePassword(location);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns the raw code as stored. Codes that PrimaryFormatName cannot name come back here
        /// unchanged.
        /// </summary>
        public int PrimaryFormat()
        {
            return engine.SigningKey().GetStoreType();
        }

        /// <summary>
        /// Maps the stored code to its name: 0 is "USER", 3 is "PFXBLOB", 19 is "JWKBLOB" and 99 is
        /// "AUTO". Codes 23 to 98, and any negative code, reach the default branch.
        /// </summary>
        public string PrimaryFormatName()
        {
            try {
                int v = PrimaryFormat();

                switch (v) {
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
                        // The throw is inside the try, so the caller receives a CryptoException
                        // whose inner exception carries this message.
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// No range check is made here. Any int, including one PrimaryFormatName cannot name, is
        /// passed to SetStoreType.
        /// </summary>
        public void SetPrimaryFormat(int mode)
        {
            try {
                engine.SigningKey().SetStoreType(mode);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The name is upper-cased before matching, so "pemkey_file" and "PemKey_File" both select
        /// code 6. A null name is rejected before ToUpper would dereference it.
        /// </summary>
        public void SetPrimaryFormatName(string modeStr)
        {
            try {
                if (modeStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                // ToUpper uses the current culture. The labels compared against are the upper-case
                // names from the PrimaryFormatName table.
                switch (modeStr.ToUpper()) {
                    case "USER":
                        SetPrimaryFormat(0);
                        break;
                    case "MACHINE":
                        SetPrimaryFormat(1);
                        break;
                    case "PFXFILE":
                        SetPrimaryFormat(2);
                        break;
                    case "PFXBLOB":
                        SetPrimaryFormat(3);
                        break;
                    case "JKSFILE":
                        SetPrimaryFormat(4);
                        break;
                    case "JKSBLOB":
                        SetPrimaryFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        SetPrimaryFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetPrimaryFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetPrimaryFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetPrimaryFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetPrimaryFormat(10);
                        break;
                    case "P7BFILE":
                        SetPrimaryFormat(11);
                        break;
                    case "P7BBLOB":
                        SetPrimaryFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetPrimaryFormat(13);
                        break;
                    case "PPKFILE":
                        SetPrimaryFormat(14);
                        break;
                    case "PPKBLOB":
                        SetPrimaryFormat(15);
                        break;
                    case "XMLFILE":
                        SetPrimaryFormat(16);
                        break;
                    case "XMLBLOB":
                        SetPrimaryFormat(17);
                        break;
                    case "JWKFILE":
                        SetPrimaryFormat(18);
                        break;
                    case "JWKBLOB":
                        SetPrimaryFormat(19);
                        break;
                    case "SECURITY_KEY":
                        SetPrimaryFormat(20);
                        break;
                    case "BCFKSFILE":
                        SetPrimaryFormat(21);
                        break;
                    case "BCFKSBLOB":
                        SetPrimaryFormat(22);
                        break;
                    case "AUTO":
                        SetPrimaryFormat(99);
                        break;
                    default:
                        // Any name not listed ends here and is wrapped as a CryptoException, like
                        // the null case above.
                        throw new PgpException("The Enum string value '" + modeStr + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetPrimaryUsage writes through SetKeyAlias, so this pair
        /// does not round-trip a value.
        /// </summary>
        public string PrimaryUsage()
        {
            return engine.SigningKey().GetSubjectNameText();
        }

        /// <summary>
        /// Writes the key alias on the current signing object.
        /// </summary>
        public void SetPrimaryUsage(string certificateThumbprint)
        {
            try {
                engine.SigningKey().SetKeyAlias(certificateThumbprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns GetSubjectAltNames. PrimaryEncoding, PrimaryHash and PrimarySubject below return
        /// GetSubjectKeyHash, GetSubjectText and GetIssuerHash.
        /// </summary>
        public string PrimaryCertificate()
        {
            return engine.SigningKey().GetSubjectAltNames();
        }

        public string PrimaryEncoding()
        {
            return engine.SigningKey().GetSubjectKeyHash();
        }

        public string PrimaryHash()
        {
            return engine.SigningKey().GetSubjectText();
        }

        public string PrimarySubject()
        {
            return engine.SigningKey().GetIssuerHash();
        }

        /// <summary>
        /// Reads GetKeyUsageName. This is the value SetPrimaryCertificate writes, so PrimaryIssuer
        /// and SetPrimaryCertificate form a pair.
        /// </summary>
        public string PrimaryIssuer()
        {
            return engine.SigningKey().GetKeyUsageName();
        }

        /// <summary>
        /// Writes through SetKeyUsageName. PrimaryIssuer reads the value back.
        /// </summary>
        public void SetPrimaryCertificate(string password)
        {
            try {
                engine.SigningKey().SetKeyUsageName(password);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetKeyUsageFlags, the same flags SetPrimaryKeySize writes through
        /// SetKeyUsageFlags.
        /// </summary>
        public int PrimaryKeySize()
        {
            return engine.SigningKey().GetKeyUsageFlags();
        }

        public void SetPrimaryKeySize(int port)
        {
            try {
                engine.SigningKey().SetKeyUsageFlags(port);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns GetSignatureAlgorithm from the signing slot. This closes the Primary members,
        /// and the Secondary and Tertiary groups repeat the same pattern on other slots.
        /// </summary>
        public string PrimaryExpiry()
        {
            return engine.SigningKey().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Context and SetContext both go through engine.Audience, and the constructor sets it to
        /// an empty string.
        /// </summary>
        public string Context()
        {
            return engine.Audience();
        }

        public void SetContext(string preMasterSecretHex)
        {
            try {
                engine.Audience(preMasterSecretHex);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.IsWindowsPlatform, while SetAudience writes engine.Expiration, so the read
        /// and write go through different engine members.
        /// </summary>
        public string Audience()
        {
            return engine.IsWindowsPlatform();
        }

        /// <summary>
        /// Writes engine.Expiration, whose default is the empty string set in the constructor.
        /// </summary>
        public void SetAudience(string clientRandomHex)
        {
            try {
                engine.Expiration(clientRandomHex);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Nonce and SetNonce both use engine.IssuedAt, so a value written through SetNonce reads
        /// back here.
        /// </summary>
        public string Nonce()
        {
            return engine.IssuedAt();
        }

        public void SetNonce(string serverRandomHex)
        {
            try {
                engine.IssuedAt(serverRandomHex);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.GetSyncLock, while SetTag writes engine.SetEncoding, so the two are
        /// separate members.
        /// </summary>
        public string Tag()
        {
            return engine.GetSyncLock();
        }

        public void SetTag(string masterSecretHex)
        {
            try {
                engine.SetEncoding(masterSecretHex);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Scope and SetScope both use engine.TokenId.
        /// </summary>
        public string Scope()
        {
            return engine.TokenId();
        }

        public void SetScope(string keyBlockHex)
        {
            try {
                engine.TokenId(keyBlockHex);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.IsPlatformSecurityEnabled, while SetKid writes engine.ApplyConfig, so the
        /// read and write are not the same member.
        /// </summary>
        public string Kid()
        {
            return engine.IsPlatformSecurityEnabled();
        }

        /// <summary>
        /// Calls the engine's ApplyConfig directly. ProcessText reaches ApplyConfig through a
        /// SecurityProvider cast and gets a string back.
        /// </summary>
        public void SetKid(string id)
        {
            try {
                engine.ApplyConfig(id);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The index goes straight to the engine's ClaimList with no check here. Removing an entry
        /// moves the later entries down by one, so removing several in a loop works from the
        /// highest index down.
        /// </summary>
        public void RemoveCustomHeader(int index)
        {
            engine.ClaimList().RemoveAt(index);
        }

        /// <summary>
        /// Empties the claim list. The CustomHeader objects are dropped from the engine's list.
        /// </summary>
        public void ClearCustomHeaders()
        {
            engine.ClaimList().Clear();
        }

        /// <summary>
        /// Adds a CustomHeader built with no arguments. Its name, value and number can then be
        /// filled through the index-based setters.
        /// </summary>
        public void AddCustomHeader()
        {
            engine.ClaimList().Add(new CustomHeader());
        }

        public void AddCustomHeaderPair(string nameStr, string valueStr)
        {
            engine.ClaimList().Add(new CustomHeader(nameStr, valueStr));
        }

        /// <summary>
        /// The third argument becomes the header's value type, which CustomHeaderNumber reads back
        /// through ValueType.
        /// </summary>
        public void AddCustomHeaderTriple(string nameStr, string valueStr, int flags)
        {
            engine.ClaimList().Add(new CustomHeader(nameStr, valueStr, flags));
        }

        /// <summary>
        /// This is the upper bound for every index-based header method: valid indexes run from 0 to
        /// this count minus one.
        /// </summary>
        public int CustomHeaderCount()
        {
            return engine.ClaimList().Count;
        }

        /// <summary>
        /// The cast expects each list element to be a CustomHeader, which is all the Add methods in
        /// this class put in. This one returns its ValueType.
        /// </summary>
        public int CustomHeaderNumber(int index)
        {
            return ((CustomHeader)engine.ClaimList()[index]).ValueType();
        }

        /// <summary>
        /// Only a PgpException from the ValueType setter is wrapped. An index or cast failure
        /// reaches the caller unwrapped.
        /// </summary>
        public void SetCustomHeaderNumber(int index, int value)
        {
            try {
                ((CustomHeader)engine.ClaimList()[index]).ValueType(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns the Name of the header at the given index.
        /// </summary>
        public string CustomHeaderName(int index)
        {
            return ((CustomHeader)engine.ClaimList()[index]).Name();
        }

        public void SetCustomHeaderName(int index, string value)
        {
            try {
                ((CustomHeader)engine.ClaimList()[index]).Name(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string CustomHeaderValue(int index)
        {
            return ((CustomHeader)engine.ClaimList()[index]).Value();
        }

        /// <summary>
        /// Replaces the value of an existing header in place. The header's position in the list
        /// does not change.
        /// </summary>
        public void SetCustomHeaderValue(int index, string value)
        {
            try {
                ((CustomHeader)engine.ClaimList()[index]).Value(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.GetConfiguration, while SetEngineType writes through engine.GetLength, so
        /// the read and write go through different members.
        /// </summary>
        public string EngineType()
        {
            return engine.GetConfiguration();
        }

        public void SetEngineType(string kek)
        {
            try {
                engine.GetLength(kek);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.IsReady, while SetContentEncryption writes engine.ProcessingMode. The codes
        /// are the Enc constants at the top.
        /// </summary>
        public int ContentEncryption()
        {
            return engine.IsReady();
        }

        /// <summary>
        /// For example, 4 gives "A192GCM" and 0 gives "A128CBC_HS256". Any value outside 0 to 5
        /// raises a PgpException, which the catch wraps.
        /// </summary>
        public string ContentEncryptionName()
        {
            try {
                int v = ContentEncryption();

                switch (v) {
                    case 0:
                        return "A128CBC_HS256";
                    case 1:
                        return "A192CBC_HS384";
                    case 2:
                        return "A256CBC_HS512";
                    case 3:
                        return "A128GCM";
                    case 4:
                        return "A192GCM";
                    case 5:
                        return "A256GCM";
                    default:
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The code is passed to ProcessingMode without a range check. Checks, if any, happen in
        /// the engine.
        /// </summary>
        public void SetContentEncryption(int value)
        {
            try {
                engine.ProcessingMode(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The name is upper-cased before matching, so "a256gcm" selects 5 through
        /// SetContentEncryption. A null name is rejected before ToUpper runs.
        /// </summary>
        public void SetContentEncryptionName(string valueStr)
        {
            try {
                if (valueStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (valueStr.ToUpper()) {
                    case "A128CBC_HS256":
                        SetContentEncryption(0);
                        break;
                    case "A192CBC_HS384":
                        SetContentEncryption(1);
                        break;
                    case "A256CBC_HS512":
                        SetContentEncryption(2);
                        break;
                    case "A128GCM":
                        SetContentEncryption(3);
                        break;
                    case "A192GCM":
                        SetContentEncryption(4);
                        break;
                    case "A256GCM":
                        SetContentEncryption(5);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + valueStr + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Purpose and SetPurpose both use engine.EncodedToken, which starts empty.
        /// </summary>
        public string Purpose()
        {
            return engine.EncodedToken();
        }

        public void SetPurpose(string id)
        {
            try {
                engine.EncodedToken(id);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// KeyAlgorithm and SetKeyAlgorithm both use engine.ProcessingFlags, which the constructor
        /// sets to 0, or RSA1_5.
        /// </summary>
        public int KeyAlgorithm()
        {
            return engine.ProcessingFlags();
        }

        /// <summary>
        /// Maps 0 to 16 onto the key management names, for example 6 to "DIR" and 13 to
        /// "A256GCMKW". Other values are rejected and wrapped.
        /// </summary>
        public string KeyAlgorithmName()
        {
            try {
                int v = KeyAlgorithm();

                switch (v) {
                    case 0:
                        return "RSA1_5";
                    case 1:
                        return "RSA_OAEP";
                    case 2:
                        return "RSA_OAEP_256";
                    case 3:
                        return "A128KW";
                    case 4:
                        return "A192KW";
                    case 5:
                        return "A256KW";
                    case 6:
                        return "DIR";
                    case 7:
                        return "ECDH_ES";
                    case 8:
                        return "ECDH_ES_A128KW";
                    case 9:
                        return "ECDH_ES_A192KW";
                    case 10:
                        return "ECDH_ES_A256KW";
                    case 11:
                        return "A128GCMKW";
                    case 12:
                        return "A192GCMKW";
                    case 13:
                        return "A256GCMKW";
                    case 14:
                        return "PBES2_HS256_A128KW";
                    case 15:
                        return "PBES2_HS384_A192KW";
                    case 16:
                        return "PBES2_HS512_A256KW";
                    default:
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Any int goes to ProcessingFlags. There is no check here against the 0 to 16 range that
        /// KeyAlgorithmName accepts.
        /// </summary>
        public void SetKeyAlgorithm(int alg)
        {
            try {
                engine.ProcessingFlags(alg);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The name is matched after upper-casing, so "ecdh_es_a128kw" selects 8. A null name or
        /// any unlisted name becomes a wrapped PgpException.
        /// </summary>
        public void SetKeyAlgorithmName(string algStr)
        {
            try {
                if (algStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (algStr.ToUpper()) {
                    case "RSA1_5":
                        SetKeyAlgorithm(0);
                        break;
                    case "RSA_OAEP":
                        SetKeyAlgorithm(1);
                        break;
                    case "RSA_OAEP_256":
                        SetKeyAlgorithm(2);
                        break;
                    case "A128KW":
                        SetKeyAlgorithm(3);
                        break;
                    case "A192KW":
                        SetKeyAlgorithm(4);
                        break;
                    case "A256KW":
                        SetKeyAlgorithm(5);
                        break;
                    case "DIR":
                        SetKeyAlgorithm(6);
                        break;
                    case "ECDH_ES":
                        SetKeyAlgorithm(7);
                        break;
                    case "ECDH_ES_A128KW":
                        SetKeyAlgorithm(8);
                        break;
                    case "ECDH_ES_A192KW":
                        SetKeyAlgorithm(9);
                        break;
                    case "ECDH_ES_A256KW":
                        SetKeyAlgorithm(10);
                        break;
                    case "A128GCMKW":
                        SetKeyAlgorithm(11);
                        break;
                    case "A192GCMKW":
                        SetKeyAlgorithm(12);
                        break;
                    case "A256GCMKW":
                        SetKeyAlgorithm(13);
                        break;
                    case "PBES2_HS256_A128KW":
                        SetKeyAlgorithm(14);
                        break;
                    case "PBES2_HS384_A192KW":
                        SetKeyAlgorithm(15);
                        break;
                    case "PBES2_HS512_A256KW":
                        SetKeyAlgorithm(16);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + algStr + "' is invalid.");

                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The signature methods index into engine.Parameters, a list of CredentialPair objects.
        /// Removing an entry moves the later entries down by one.
        /// </summary>
        public void RemoveSignature(int index)
        {
            engine.Parameters().RemoveAt(index);
        }

        public void ClearSignatures()
        {
            engine.Parameters().Clear();
        }

        /// <summary>
        /// Adds a CredentialPair built with no arguments. Its fields are filled afterwards through
        /// the index setters.
        /// </summary>
        public void AddSignature()
        {
            engine.Parameters().Add(new CredentialPair());
        }

        public void AddSignaturePair(string nameStr, string valueStr)
        {
            engine.Parameters().Add(new CredentialPair(nameStr, valueStr));
        }

        /// <summary>
        /// The third argument becomes the pair's iteration count, which SignatureNumber reads back.
        /// </summary>
        public void AddSignatureTriple(string nameStr, string valueStr, int flags)
        {
            engine.Parameters().Add(new CredentialPair(nameStr, valueStr, flags));
        }

        public int SignatureCount()
        {
            return engine.Parameters().Count;
        }

        /// <summary>
        /// The cast assumes a CredentialPair at that index. The Add methods here only add that
        /// type. Returns GetIterationCount.
        /// </summary>
        public int SignatureNumber(int index)
        {
            return ((CredentialPair)engine.Parameters()[index]).GetIterationCount();
        }

        public void SetSignatureNumber(int index, int value)
        {
            try {
                ((CredentialPair)engine.Parameters()[index]).SetIterationCount(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns GetFirstValue of the pair, and SignatureValue below returns GetSecondValue.
        /// </summary>
        public string SignatureName(int index)
        {
            return ((CredentialPair)engine.Parameters()[index]).GetFirstValue();
        }

        public void SetSignatureName(int index, string value)
        {
            try {
                ((CredentialPair)engine.Parameters()[index]).SetFirstValue(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string SignatureValue(int index)
        {
            return ((CredentialPair)engine.Parameters()[index]).GetSecondValue();
        }

        /// <summary>
        /// Only a PgpException from SetSecondValue is wrapped. A bad index or a failed cast reaches
        /// the caller unchanged.
        /// </summary>
        public void SetSignatureValue(int index, string value)
        {
            try {
                ((CredentialPair)engine.Parameters()[index]).SetSecondValue(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns whatever engine.Payload holds. Straight after construction, that is the
        /// zero-length array the constructor stored.
        /// </summary>
        public byte[] Secret()
        {
            return engine.Payload();
        }

        /// <summary>
        /// Unlike the key setters, this wrapper does not clone the array before passing it to
        /// engine.Payload.
        /// </summary>
        public void SetSecret(byte[] value)
        {
            try {
                engine.Payload(value);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The payload becomes the part of the array given by offset and length, as returned by
        /// StringHelper.CopyRange.
        /// </summary>
        public void SetSecretSegment(byte[] value, int offset, int length)
        {
            try {
                engine.Payload(StringHelper.CopyRange(value, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The encoding name is read from the engine each time this is called, so the same text can
        /// give different payload bytes if that engine setting changes between calls.
        /// </summary>
        public void SetSecretFromText(string valueStr)
        {
            try {
                engine.Payload(TextEncoder.GetBytes(valueStr, engine.GetEncodingName()));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.Token, while SetLabel writes engine.PassThrough, so the getter and setter
        /// use different members.
        /// </summary>
        public string Label()
        {
            return engine.Token();
        }

        public void SetLabel(string cek)
        {
            try {
                engine.PassThrough(cek);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads engine.GetCharsetModeValue, while SetComment writes engine.KeyId.
        /// </summary>
        public string Comment()
        {
            return engine.GetCharsetModeValue();
        }

        public void SetComment(string iv)
        {
            try {
                engine.KeyId(iv);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Secondary members mirror the Primary ones, but act on the engine's VerificationKey slot.
        /// This one stores null there.
        /// </summary>
        public void ClearSecondaryKey()
        {
            try {
                engine.VerificationKey(null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Installs a new empty CertificateManager2 in the verification slot, replacing the object
        /// the Secondary field setters were changing.
        /// </summary>
        public void SetSecondaryKeyEmpty()
        {
            try {
                engine.VerificationKey(new CertificateManager2());
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The text goes to the single-string constructor unchanged.
        /// </summary>
        public void SetSecondaryKeyFromText(string privateKey)
        {
            try {
                engine.VerificationKey(new CertificateManager2(privateKey));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The array is cloned before the new verification object is built, and null stays null.
        /// </summary>
        public void SetSecondaryKeyFromBytes(byte[] privateKey)
        {
            try {
                engine.VerificationKey(new CertificateManager2(privateKey != null ? (byte[])privateKey.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Builds the verification object from a store type, store, password and subject, all
        /// passed as given.
        /// </summary>
        public void SetSecondaryKeyFromParts(int cert_store_type, string cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetSecondaryKeyFromPartsFull(int cert_store_type, string cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Only the encoded byte array is cloned. The strings pass through unchanged.
        /// </summary>
        public void SetSecondaryKeyFromPartsBytes(int cert_store_type, string cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The store bytes are cloned, and the other arguments go through as given.
        /// </summary>
        public void SetSecondaryKeyFromDataParts(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetSecondaryKeyFromDataFull(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Both byte arrays are cloned independently before construction.
        /// </summary>
        public void SetSecondaryKeyFromDataBytes(int cert_store_type, byte[] cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.VerificationKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }

        }

        /// <summary>
        /// Like the Primary getters, this has no try block, so exceptions from VerificationKey() or
        /// the certificate object are not wrapped.
        /// </summary>
        public string SecondaryId()
        {
            return engine.VerificationKey().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes from the verification object without copying it.
        /// </summary>
        public byte[] SecondaryData()
        {
            return engine.VerificationKey().GetPublicBytes();
        }

        /// <summary>
        /// Changes the object already in the verification slot. The data is lost if a
        /// SetSecondaryKey method later replaces that object.
        /// </summary>
        public void SetSecondaryData(byte[] password)
        {
            try {
                engine.VerificationKey().SetKeyData(password != null ? (byte[])password.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The range is sliced with StringHelper.CopyRange before SetKeyData.
        /// </summary>
        public void SetSecondarySegment(byte[] password, int offset, int length)
        {
            try {
                engine.VerificationKey().SetKeyData(StringHelper.CopyRange(password, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Uses StringHelper.GetBytes with no encoding argument, as SetPrimaryText does.
        /// </summary>
        public void SetSecondaryText(string password)
        {
            try {
                engine.VerificationKey().SetKeyData(StringHelper.GetBytes(password));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string SecondaryKind()
        {
            return engine.VerificationKey().GetNotBefore();
        }

        public string SecondaryLabel()
        {
            return engine.VerificationKey().GetExtKeyUsage();
        }

        /// <summary>
        /// Writes SetExtKeyUsage on the verification object, and SecondaryLabel reads it back.
        /// </summary>
        public void SetSecondaryLabel(string signer)
        {
            try {
                engine.VerificationKey().SetExtKeyUsage(signer);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string SecondaryFingerprint()
        {
            return engine.VerificationKey().GetMd5Fingerprint();
        }

        public string SecondaryThumbprint()
        {
            return engine.VerificationKey().GetCommonName();
        }

        public string SecondaryCurve()
        {
            return engine.VerificationKey().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey for the object in the verification slot.
        /// </summary>
        public bool SecondaryIsPrivate()
        {
            return engine.VerificationKey().HasPrivateKey();
        }

        public string SecondaryOwner()
        {
            return engine.VerificationKey().GetPrivateKeyInfo();
        }

        public string SecondaryVersion()
        {
            return engine.VerificationKey().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// Reads GetKeyAlgorithmName, while SetSecondaryPassword writes through
        /// SetStorePasswordIfOpen.
        /// </summary>
        public string SecondaryPassword()
        {
            return engine.VerificationKey().GetKeyAlgorithmName();
        }

        public void SetSecondaryPassword(string keypairFingerprint)
        {
            try {
                engine.VerificationKey().SetStorePasswordIfOpen(keypairFingerprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public int SecondaryIterations()
        {
            return engine.VerificationKey().GetVersion();
        }

        public string SecondarySalt()
        {
            return engine.VerificationKey().GetSerialNumber();
        }

        public string SecondaryNonce()
        {
            return engine.VerificationKey().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData as provided, without copying.
        /// </summary>
        public byte[] SecondaryRaw()
        {
            return engine.VerificationKey().GetCertData();
        }

        /// <summary>
        /// The array is cloned before SetCertData.
        /// </summary>
        public void SetSecondaryRaw(byte[] charset)
        {
            try {
                engine.VerificationKey().SetCertData(charset != null ? (byte[])charset.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetSecondaryRawSegment(byte[] data, int offset, int length)
        {
            try {
                engine.VerificationKey().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetSecondaryRawText(string charset)
        {
            try {
                engine.VerificationKey().SetCertData(StringHelper.GetBytes(charset));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetStorePassword, the value SetSecondaryKeyName writes through SetStorePassword.
        /// </summary>
        public string SecondaryRawTextValue()
        {
            return engine.VerificationKey().GetStorePassword();
        }

        public void SetSecondaryKeyName(string location)
        {
            try {
                engine.VerificationKey().SetStorePassword(location);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Returns the raw store code. It may be one SecondaryFormatName cannot name.
        /// </summary>
        public int SecondaryFormat()
        {
            return engine.VerificationKey().GetStoreType();
        }

        /// <summary>
        /// Same code-to-name table as PrimaryFormatName: 0 to 22, plus 99 for "AUTO". Any other
        /// code is wrapped as a CryptoException.
        /// </summary>
        public string SecondaryFormatName()
        {
            try {
                int v = SecondaryFormat();

                switch (v) {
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
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Any int goes to SetStoreType with no range check.
        /// </summary>
        public void SetSecondaryFormat(int mode)
        {
            try {
                engine.VerificationKey().SetStoreType(mode);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Matches after upper-casing, so "jwkfile" selects 18. A null name or any unlisted name is
        /// rejected and wrapped.
        /// </summary>
        public void SetSecondaryFormatName(string modeStr)
        {
            try {
                if (modeStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (modeStr.ToUpper()) {
                    case "USER":
                        SetSecondaryFormat(0);
                        break;
                    case "MACHINE":
                        SetSecondaryFormat(1);
                        break;
                    case "PFXFILE":
                        SetSecondaryFormat(2);
                        break;
                    case "PFXBLOB":
                        SetSecondaryFormat(3);
                        break;
                    case "JKSFILE":
                        SetSecondaryFormat(4);
                        break;
                    case "JKSBLOB":
                        SetSecondaryFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        SetSecondaryFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetSecondaryFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetSecondaryFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetSecondaryFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetSecondaryFormat(10);
                        break;
                    case "P7BFILE":
                        SetSecondaryFormat(11);
                        break;
                    case "P7BBLOB":
                        SetSecondaryFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetSecondaryFormat(13);
                        break;
                    case "PPKFILE":
                        SetSecondaryFormat(14);
                        break;
                    case "PPKBLOB":
                        SetSecondaryFormat(15);
                        break;
                    case "XMLFILE":
                        SetSecondaryFormat(16);
                        break;
                    case "XMLBLOB":
                        SetSecondaryFormat(17);
                        break;
                    case "JWKFILE":
                        SetSecondaryFormat(18);
                        break;
                    case "JWKBLOB":
                        SetSecondaryFormat(19);
                        break;
                    case "SECURITY_KEY":
                        SetSecondaryFormat(20);
                        break;
                    case "BCFKSFILE":
                        SetSecondaryFormat(21);
                        break;
                    case "BCFKSBLOB":
                        SetSecondaryFormat(22);
                        break;
                    case "AUTO":
                        SetSecondaryFormat(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + modeStr + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetSecondaryUsage writes SetKeyAlias.
        /// </summary>
        public string SecondaryUsage()
        {
            return engine.VerificationKey().GetSubjectNameText();
        }

        public void SetSecondaryUsage(string certificateThumbprint)
        {
            try {
                engine.VerificationKey().SetKeyAlias(certificateThumbprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string SecondaryCertificate()
        {
            return engine.VerificationKey().GetSubjectAltNames();
        }

        public string SecondaryEncoding()
        {
            return engine.VerificationKey().GetSubjectKeyHash();
        }

        public string SecondaryHash()
        {
            return engine.VerificationKey().GetSubjectText();
        }

        public string SecondarySubject()
        {
            return engine.VerificationKey().GetIssuerHash();
        }

        /// <summary>
        /// Reads GetKeyUsageName, the value SetSecondaryCertificate writes.
        /// </summary>
        public string SecondaryIssuer()
        {
            return engine.VerificationKey().GetKeyUsageName();
        }

        public void SetSecondaryCertificate(string password)
        {
            try {
                engine.VerificationKey().SetKeyUsageName(password);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads and writes pair up here: SetSecondaryKeySize writes the GetKeyUsageFlags value
        /// through SetKeyUsageFlags.
        /// </summary>
        public int SecondaryKeySize()
        {
            return engine.VerificationKey().GetKeyUsageFlags();
        }

        public void SetSecondaryKeySize(int port)
        {
            try {
                engine.VerificationKey().SetKeyUsageFlags(port);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string SecondaryExpiry()
        {
            return engine.VerificationKey().GetSignatureAlgorithm();
        }
        /// <summary>
        /// Tertiary members mirror the Primary ones, but act on the engine's EncryptionKey slot.
        /// This one stores null there.
        /// </summary>
        public void ClearTertiaryKey()
        {
            try {
                engine.EncryptionKey(null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// A new empty object replaces the current encryption slot object, along with any fields
        /// set on the old one.
        /// </summary>
        public void SetTertiaryKeyEmpty()
        {
            try {
                engine.EncryptionKey(new CertificateManager2());
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The string goes to the single-string constructor unchanged.
        /// </summary>
        public void SetTertiaryKeyFromText(string privateKey)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(privateKey));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The array is cloned before the encryption object is built, and null stays null.
        /// </summary>
        public void SetTertiaryKeyFromBytes(byte[] privateKey)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(privateKey != null ? (byte[])privateKey.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Store type, store, password and subject are passed as given to the four-argument
        /// constructor.
        /// </summary>
        public void SetTertiaryKeyFromParts(int cert_store_type, string cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetTertiaryKeyFromPartsFull(int cert_store_type, string cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Only the encoded bytes are cloned.
        /// </summary>
        public void SetTertiaryKeyFromPartsBytes(int cert_store_type, string cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetTertiaryKeyFromDataParts(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The store bytes are cloned, and the subject and encoded string pass through.
        /// </summary>
        public void SetTertiaryKeyFromDataFull(int cert_store_type, byte[] cert_store, string cert_password, string cert_subject, string cert_encoded)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_subject, cert_encoded));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Both arrays are cloned independently.
        /// </summary>
        public void SetTertiaryKeyFromDataBytes(int cert_store_type, byte[] cert_store, string cert_password, byte[] cert_encoded)
        {
            try {
                engine.EncryptionKey(new CertificateManager2(cert_store_type, cert_store != null ? (byte[])cert_store.Clone() : null, cert_password, cert_encoded != null ? (byte[])cert_encoded.Clone() : null));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }

        }

        /// <summary>
        /// Exceptions from EncryptionKey() or the certificate object are not wrapped here.
        /// </summary>
        public string TertiaryId()
        {
            return engine.EncryptionKey().GetNotAfter();
        }

        public byte[] TertiaryData()
        {
            return engine.EncryptionKey().GetPublicBytes();
        }

        /// <summary>
        /// Changes the current encryption object. A later SetTertiaryKey call replaces the object
        /// and drops this data.
        /// </summary>
        public void SetTertiaryData(byte[] password)
        {
            try {
                engine.EncryptionKey().SetKeyData(password != null ? (byte[])password.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The data for SetKeyData is the part of the array given by offset and length, as returned
        /// by StringHelper.CopyRange.
        /// </summary>
        public void SetTertiarySegment(byte[] password, int offset, int length)
        {
            try {
                engine.EncryptionKey().SetKeyData(StringHelper.CopyRange(password, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Converts with StringHelper.GetBytes, with no encoding argument.
        /// </summary>
        public void SetTertiaryText(string password)
        {
            try {
                engine.EncryptionKey().SetKeyData(StringHelper.GetBytes(password));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string TertiaryKind()
        {
            return engine.EncryptionKey().GetNotBefore();
        }

        public string TertiaryLabel()
        {
            return engine.EncryptionKey().GetExtKeyUsage();
        }

        public void SetTertiaryLabel(string signer)
        {
            try {
                engine.EncryptionKey().SetExtKeyUsage(signer);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string TertiaryFingerprint()
        {
            return engine.EncryptionKey().GetMd5Fingerprint();
        }

        public string TertiaryThumbprint()
        {
            return engine.EncryptionKey().GetCommonName();
        }

        public string TertiaryCurve()
        {
            return engine.EncryptionKey().GetPrivateKeyExport();
        }

        public bool TertiaryIsPrivate()
        {
            return engine.EncryptionKey().HasPrivateKey();
        }

        public string TertiaryOwner()
        {
            return engine.EncryptionKey().GetPrivateKeyInfo();
        }

        public string TertiaryVersion()
        {
            return engine.EncryptionKey().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// Reads GetKeyAlgorithmName, while SetTertiaryPassword writes SetStorePasswordIfOpen.
        /// </summary>
        public string TertiaryPassword()
        {
            return engine.EncryptionKey().GetKeyAlgorithmName();
        }

        public void SetTertiaryPassword(string keypairFingerprint)
        {
            try {
                engine.EncryptionKey().SetStorePasswordIfOpen(keypairFingerprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public int TertiaryIterations()
        {
            return engine.EncryptionKey().GetVersion();
        }

        public string TertiarySalt()
        {
            return engine.EncryptionKey().GetSerialNumber();
        }

        public string TertiaryNonce()
        {
            return engine.EncryptionKey().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData without copying.
        /// </summary>
        public byte[] TertiaryRaw()
        {
            return engine.EncryptionKey().GetCertData();
        }

        /// <summary>
        /// The array is cloned before SetCertData.
        /// </summary>
        public void SetTertiaryRaw(byte[] charset)
        {
            try {
                engine.EncryptionKey().SetCertData(charset != null ? (byte[])charset.Clone() : null);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetTertiaryRawSegment(byte[] data, int offset, int length)
        {
            try {
                engine.EncryptionKey().SetCertData(StringHelper.CopyRange(data, offset, length));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public void SetTertiaryRawText(string charset)
        {
            try {
                engine.EncryptionKey().SetCertData(StringHelper.GetBytes(charset));
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetStorePassword, the value SetTertiaryKeyName writes.
        /// </summary>
        public string TertiaryRawTextValue()
        {
            return engine.EncryptionKey().GetStorePassword();
        }

        public void SetTertiaryKeyName(string location)
        {
            try {
                engine.EncryptionKey().SetStorePassword(location);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public int TertiaryFormat()
        {
            return engine.EncryptionKey().GetStoreType();
        }

        /// <summary>
        /// Same table as PrimaryFormatName, so code 7 gives "PEMKEY_BLOB". Unlisted codes are
        /// wrapped as a CryptoException.
        /// </summary>
        public string TertiaryFormatName()
        {
            try {
                int v = TertiaryFormat();

                switch (v) {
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
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// No range check is made before SetStoreType.
        /// </summary>
        public void SetTertiaryFormat(int mode)
        {
            try {
                engine.EncryptionKey().SetStoreType(mode);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The name is upper-cased before matching, so "bcfksblob" selects 22. A null name or an
        /// unlisted name becomes a wrapped exception.
        /// </summary>
        public void SetTertiaryFormatName(string modeStr)
        {
            try {
                if (modeStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (modeStr.ToUpper()) {
                    case "USER":
                        SetTertiaryFormat(0);
                        break;
                    case "MACHINE":
                        SetTertiaryFormat(1);
                        break;
                    case "PFXFILE":
                        SetTertiaryFormat(2);
                        break;
                    case "PFXBLOB":
                        SetTertiaryFormat(3);
                        break;
                    case "JKSFILE":
                        SetTertiaryFormat(4);
                        break;
                    case "JKSBLOB":
                        SetTertiaryFormat(5);
                        break;
                    case "PEMKEY_FILE":
                        SetTertiaryFormat(6);
                        break;
                    case "PEMKEY_BLOB":
                        SetTertiaryFormat(7);
                        break;
                    case "PUBLIC_KEY_FILE":
                        SetTertiaryFormat(8);
                        break;
                    case "PUBLIC_KEY_BLOB":
                        SetTertiaryFormat(9);
                        break;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetTertiaryFormat(10);
                        break;
                    case "P7BFILE":
                        SetTertiaryFormat(11);
                        break;
                    case "P7BBLOB":
                        SetTertiaryFormat(12);
                        break;
                    case "SSHPUBLIC_KEY_FILE":
                        SetTertiaryFormat(13);
                        break;
                    case "PPKFILE":
                        SetTertiaryFormat(14);
                        break;
                    case "PPKBLOB":
                        SetTertiaryFormat(15);
                        break;
                    case "XMLFILE":
                        SetTertiaryFormat(16);
                        break;
                    case "XMLBLOB":
                        SetTertiaryFormat(17);
                        break;
                    case "JWKFILE":
                        SetTertiaryFormat(18);
                        break;
                    case "JWKBLOB":
                        SetTertiaryFormat(19);
                        break;
                    case "SECURITY_KEY":
                        SetTertiaryFormat(20);
                        break;
                    case "BCFKSFILE":
                        SetTertiaryFormat(21);
                        break;
                    case "BCFKSBLOB":
                        SetTertiaryFormat(22);
                        break;
                    case "AUTO":
                        SetTertiaryFormat(99);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + modeStr + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetTertiaryUsage writes SetKeyAlias.
        /// </summary>
        public string TertiaryUsage()
        {
            return engine.EncryptionKey().GetSubjectNameText();
        }

        public void SetTertiaryUsage(string certificateThumbprint)
        {
            try {
                engine.EncryptionKey().SetKeyAlias(certificateThumbprint);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string TertiaryCertificate()
        {
            return engine.EncryptionKey().GetSubjectAltNames();
        }

        public string TertiaryEncoding()
        {
            return engine.EncryptionKey().GetSubjectKeyHash();
        }

        public string TertiaryHash()
        {
            return engine.EncryptionKey().GetSubjectText();
        }

        public string TertiarySubject()
        {
            return engine.EncryptionKey().GetIssuerHash();
        }

        /// <summary>
        /// Reads GetKeyUsageName, the value SetTertiaryCertificate writes.
        /// </summary>
        public string TertiaryIssuer()
        {
            return engine.EncryptionKey().GetKeyUsageName();
        }

        public void SetTertiaryCertificate(string password)
        {
            try {
                engine.EncryptionKey().SetKeyUsageName(password);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Reads the flags that SetTertiaryKeySize writes through SetKeyUsageFlags.
        /// </summary>
        public int TertiaryKeySize()
        {
            return engine.EncryptionKey().GetKeyUsageFlags();
        }

        public void SetTertiaryKeySize(int port)
        {
            try {
                engine.EncryptionKey().SetKeyUsageFlags(port);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        public string TertiaryExpiry()
        {
            return engine.EncryptionKey().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads engine.IsLegacyPlatformSecurity, while SetSigningAlgorithm writes
        /// engine.EncryptionMode. The codes are the Sign constants at the top.
        /// </summary>
        public int SigningAlgorithm()
        {
            return engine.IsLegacyPlatformSecurity();
        }

        /// <summary>
        /// Maps 0 to 13 onto JWS names, for example 3 to "RS256", 12 to "NONE" and 13 to "ES256K".
        /// Any other value is wrapped as a CryptoException.
        /// </summary>
        public string SigningAlgorithmName()
        {
            try {
                int v = SigningAlgorithm();

                switch (v) {
                    case 0:
                        return "HS256";
                    case 1:
                        return "HS384";
                    case 2:
                        return "HS512";
                    case 3:
                        return "RS256";
                    case 4:
                        return "RS384";
                    case 5:
                        return "RS512";
                    case 6:
                        return "ES256";
                    case 7:
                        return "ES384";
                    case 8:
                        return "ES512";
                    case 9:
                        return "PS256";
                    case 10:
                        return "PS384";
                    case 11:
                        return "PS512";
                    case 12:
                        return "NONE";
                    case 13:
                        return "ES256K";
                    default:
                        throw new PgpException("The Enum value '" + v.ToString() + "' is invalid.");
                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The code goes to EncryptionMode without a range check, so values outside 0 to 13 are
        /// left to the engine.
        /// </summary>
        public void SetSigningAlgorithm(int alg)
        {
            try {
                engine.EncryptionMode(alg);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Upper-cases before matching, so "es256k" selects 13 and "none" selects 12. A null name
        /// or an unlisted name is rejected and wrapped.
        /// </summary>
        public void SetSigningAlgorithmName(string algStr)
        {
            try {
                if (algStr == null) {
                    throw new PgpException("The Enum string value can't be null.");
                }

                switch (algStr.ToUpper()) {
                    case "HS256":
                        SetSigningAlgorithm(0);
                        break;
                    case "HS384":
                        SetSigningAlgorithm(1);
                        break;
                    case "HS512":
                        SetSigningAlgorithm(2);
                        break;
                    case "RS256":
                        SetSigningAlgorithm(3);
                        break;
                    case "RS384":
                        SetSigningAlgorithm(4);
                        break;
                    case "RS512":
                        SetSigningAlgorithm(5);
                        break;
                    case "ES256":
                        SetSigningAlgorithm(6);
                        break;
                    case "ES384":
                        SetSigningAlgorithm(7);
                        break;
                    case "ES512":
                        SetSigningAlgorithm(8);
                        break;
                    case "PS256":
                        SetSigningAlgorithm(9);
                        break;
                    case "PS384":
                        SetSigningAlgorithm(10);
                        break;
                    case "PS512":
                        SetSigningAlgorithm(11);
                        break;
                    case "NONE":
                        SetSigningAlgorithm(12);
                        break;
                    case "ES256K":
                        SetSigningAlgorithm(13);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + algStr + "' is invalid.");

                }

            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Passes the three values to engine.AddClaim unchanged.
        /// </summary>
        public void AddEngineEntry(string dsa_x, string dsa_y, int curveId)
        {
            try {
                engine.AddClaim(dsa_x, dsa_y, curveId);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Despite the Set prefix, this forwards to engine.AddParameter with its three values as
        /// given.
        /// </summary>
        public void SetEngineEntry(string rsa_n, string rsa_e, int keyLen)
        {
            try {
                engine.AddParameter(rsa_n, rsa_e, keyLen);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The cast makes the call bind to ApplyConfig as declared on SecurityProvider, which
        /// returns a string, rather than the call SetKid makes. If the engine is not a
        /// SecurityProvider, the cast throws InvalidCastException, which is not wrapped.
        /// </summary>
        public string ProcessText(string privateKey)
        {
            try {
                return ((SecurityProvider)engine).ApplyConfig(privateKey);
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// The session methods take no arguments, so any input comes from state the engine holds.
        /// Each maps to one engine call; this one is CheckSignature.
        /// </summary>
        public void BeginSession()
        {
            try {
                engine.CheckSignature();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Forwards to engine.Sign.
        /// </summary>
        public void EndSession()
        {
            try {
                engine.Sign();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Forwards to engine.Process.
        /// </summary>
        public void CancelSession()
        {
            try {
                engine.Process();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Forwards to engine.ResetProcessing.
        /// </summary>
        public void ValidateSession()
        {
            try {
                engine.ResetProcessing();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Forwards to engine.Encrypt, wrapping a PgpException like the other session methods.
        /// </summary>
        public void RefreshSession()
        {
            try {
                engine.Encrypt();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }

        /// <summary>
        /// Forwards to engine.Decrypt.
        /// </summary>
        public void CloseSession()
        {
            try {
                engine.Decrypt();
            } catch (PgpException je) {
                throw new CryptoException(je);
            }
        }


        /// <summary>
        /// The engine holds this wrapper as its sink, so it can call these methods. Each Notify
        /// method passes its arguments to a differently named listener method: this one to OnError.
        /// They are virtual, so a subclass can handle events itself.
        /// </summary>
        public virtual void NotifyStatus(string hostname, string addr, int port)
        {
            // The listener is checked for null on every event, so events raised before SetListener
            // or after SetListener(null) are dropped without error.
            if (binding != null)
            {
                binding.OnError(hostname, addr, port);
            }
        }

        /// <summary>
        /// Passes the arguments to OnMessage, in the same order.
        /// </summary>
        public virtual void NotifyCode(int port, string type)
        {
            if (binding != null)
            {
                binding.OnMessage(port, type);
            }
        }

        /// <summary>
        /// Passes the arguments on to OnDiagnostic.
        /// </summary>
        public virtual void NotifyProgress(string hostname, string addr, int port)
        {
            if (binding != null)
            {
                binding.OnDiagnostic(hostname, addr, port);
            }
        }

        /// <summary>
        /// Passes the two strings to OnStatus.
        /// </summary>
        public virtual void NotifyDetail(string protocol, string host)
        {
            if (binding != null)
            {
                binding.OnStatus(protocol, host);
            }
        }

        /// <summary>
        /// Passes the two strings to OnProgress.
        /// </summary>
        public virtual void NotifyMessage(string str, string path)
        {
            if (binding != null)
            {
                binding.OnProgress(str, path);
            }
        }

    }
}
