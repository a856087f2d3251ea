/*
 * Wraps one inner OaepCipher object, held in client, behind a flat API of get/set pairs, integer
 * codes with string-name converters, and action methods. The constructor creates client, passing
 * this instance (or a given owner), and seeds its defaults. After that, nearly every member
 * forwards one call to client, to its proxy settings, or to one of four certificate holders: the
 * Cert, SignerCert, SslAcceptServerCert and SslCert groups. Setters and actions turn a
 * PgpException into a CryptoException that wraps it, while plain getters let exceptions through
 * unchanged. The virtual On... and Forward... members relay callbacks to an optional ILogWriter.
 * Dispose nulls client, so any member called after it dereferences null.
 */
using System;
using System.IO;
using System.Collections;

namespace Ixvazo
{

    /// <summary>
    /// Combines MailClientBase with IRowSender, IBaseWriter2 and IDisposable. The constructor hands
    /// this instance to OaepCipher as its first argument, which gives client a reference back to
    /// this object and its virtual callback members at the end of the class. Integer codes travel
    /// to client unchanged. The Name members only translate between those codes and upper-case
    /// strings, and throw for codes outside their tables.
    /// </summary>
    internal class MailClient : MailClientBase, IRowSender, IBaseWriter2, IDisposable
    {
            /// <summary>
            /// Codes taken by SetAuthMechanism and read back by GetAuthMechanism.
            /// GetAuthMechanismName and SetAuthMechanismName use 0 to 7 in this same order, for
            /// example 3 and APOP, or 7 and XOAUTH2. The constructor starts at 0 through
            /// SetState2(0).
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
            /// Codes passed unchanged to client.SetPriority and read back by GetPriority. The
            /// constructor stores 0, and GetPriorityName and SetPriorityName hold the name table
            /// used for 0 to 3.
            /// </summary>
            public const int PriorityUnspecified = 0;
            public const int PriorityHigh = 1;
            public const int PriorityNormal = 2;
            public const int PriorityLow = 3;
            /// <summary>
            /// Codes passed unchanged to client.SetImportance. The constructor stores 0, and
            /// GetImportanceName and SetImportanceName hold the name table for 0 to 3.
            /// </summary>
            public const int ImportanceUnspecified = 0;
            public const int ImportanceNormal = 1;
            public const int ImportanceUrgent = 2;
            public const int ImportanceNonUrgent = 3;
            /// <summary>
            /// Codes for SetSensitivity. The name converters map them in this order: 0 UNSPECIFIED,
            /// 1 PERSONAL, 2 PRIVATE, 3 COMPANY_CONFIDENTIAL. The constructor starts at 0.
            /// </summary>
            public const int SensitivityUnspecified = 0;
            public const int SensitivityPersonal = 1;
            public const int SensitivityPrivate = 2;
            public const int SensitivityCompanyConfidential = 3;
            /// <summary>
            /// Codes for SetSslStartMode, which forwards them to client.SetConnectionMode.
            /// GetSslStartModeName maps them in this order: AUTOMATIC, IMPLICIT, EXPLICIT, NONE.
            /// The constructor stores 3, so a new instance starts in SslNone.
            /// </summary>
            public const int SslAutomatic = 0;
            public const int SslImplicit = 1;
            public const int SslExplicit = 2;
            public const int SslNone = 3;
        
            /// <summary>
            /// The single inner object that does the real work. It is created in the constructor
            /// and set to null by Dispose. Some members cast it to FileTransfer, MailSender or
            /// SecurityProvider, so it must be of all those types or those casts throw
            /// InvalidCastException. The casts make a call bind to the member of that type, which
            /// is why, for example, the FileTransfer GetState returns an int while
            /// client.GetState() returns the certificate holder.
            /// </summary>
            private OaepCipher client;

            
            /// <summary>
            /// Chains to the logging constructor with a null ILogWriter, so every callback at the
            /// end of the class drops its event until SetLogWriter supplies a writer.
            /// </summary>
            public MailClient()
            	: this((ILogWriter) null)
            {
            	
            }

            
            /// <summary>
            /// Chains with a null owner, which the main constructor replaces with this instance
            /// before handing it to OaepCipher.
            /// </summary>
            public MailClient(ILogWriter logWriter)
            	: this(logWriter, null)
            {
            	
            }

            
            /// <summary>
            /// Builds client and seeds its defaults in a fixed order. Most of the setters called
            /// here are the same ones the public Set... members use, so these calls define the
            /// starting value of those properties.
            /// </summary>
            public MailClient(ILogWriter logWriter, Object owner)
            {
            	// Assigned before client exists, so any callback the new OaepCipher makes during
            	// setup already sees the writer. The field initializer at the bottom of the class
            	// runs before this body, so it cannot undo this assignment.
            	this.logWriter = logWriter;
            	
                // A PgpException from any step stops setup at that step and is swallowed, so
                // construction does not throw it. If the OaepCipher constructor itself throws,
                // client stays null. If a later step throws, the defaults after it are never
                // applied.
                try
                {
                    // The owner argument falls back to this instance when null. Example: new
                    // MailClient(w) passes (this, this), while new MailClient(w, o) passes (this,
                    // o).
                    client = new OaepCipher(this, owner == null ? this : owner);
                    // SetState2 is what SetAuthMechanism calls, so the mechanism starts at 0
                    // (AuthUserPassword, name USER_PASSWORD).
                    client.SetState2(0);
                    // Seeds the recipient and header fields with empty strings through the same
                    // setters that SetBcc, SetCc, SetDeliveryNotificationTo, SetFrom and the other
                    // address setters use.
                    client.SetBccAddresses("");
                    client.SetCcAddresses("");
                    client.SetReturnReceiptTo("");
                    // SetThreadCulture is the call SetEncryptingAlgorithm makes, so this seeds the
                    // encrypting algorithm setting with the string 3DES.
                    client.SetThreadCulture("3DES");
                    client.SetSender("");
                    // Importance, priority and sensitivity all start at code 0, the value each
                    // name getter reports as UNSPECIFIED.
                    client.SetImportance(0);
                    // SetRequirePss is the call SetIncludeCertificate makes, so including the
                    // certificate starts enabled.
                    client.SetRequirePss(true);
                    // SetPlatformSecurityApi is the call SetIncludeChain makes, so including the
                    // chain starts disabled.
                    client.SetPlatformSecurityApi(false);
                    // SetServerAddress is what SetMailServer calls, so no mail server is set until
                    // a caller supplies one.
                    client.SetServerAddress("");
                    client.SetMessageText("");
                    client.SetPriority(0);
                    client.SetDispositionNotificationTo("");
                    client.SetReplyTo("");
                    client.SetReturnPath("");
                    client.SetToAddresses("");
                    client.SetSensitivity(0);
                    // ApplyConfig on client is the call SetSignatureAlgorithm makes, so the
                    // signature algorithm setting starts as SHA256.
                    client.ApplyConfig("SHA256");
                    // Mode 3 is SslNone in the constants above; SetSslStartMode writes through the
                    // same call.
                    client.SetConnectionMode(3);
                    client.SetSubject("");
                    // SetTimeout writes through the same call, so GetTimeout reports 60 seconds
                    // until it is changed.
                    client.SetTimeoutSeconds(60);
                }
                catch (PgpException)
                {
                }
            }

            /// <summary>
            /// Releases client once. The null check makes a second Dispose do nothing. Afterwards
            /// every other member that touches client throws NullReferenceException, which the
            /// PgpException handlers do not convert.
            /// </summary>
            public void Dispose()
            {
                if (client != null)
                {
                    // Disposes client before dropping the reference, so the inner object's
                    // resources are released here rather than left to finalization.
                    client.Dispose();
                    client = null;
                }
            }
            
            /// <summary>
            /// Can replace the writer or clear it with null at any time. Each callback tests
            /// logWriter on every call, so the change takes effect with the next event.
            /// </summary>
            public void SetLogWriter(ILogWriter value)
            {
                logWriter = value;
            }
            
            /// <summary>
            /// Reads the flag that SetAllowExtensions writes; both go through the UseEhlo pair on
            /// client.
            /// </summary>
            public bool GetAllowExtensions()
            {
                return client.GetUseEhlo();
            }
            
            /// <summary>
            /// Setter pattern used throughout the class: forward the value, and if the inner call
            /// throws PgpException, throw a CryptoException that carries it. Exceptions of any
            /// other type pass through unchanged.
            /// </summary>
            public void SetAllowExtensions(bool value)
            {
                try
                {
                    client.SetUseEhlo(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }


            /// <summary>
            /// The cast to FileTransfer selects its int-returning GetState. The Cert members
            /// instead call client.GetState() directly, which returns the certificate holder. The
            /// value read here is the one SetAuthMechanism writes with SetState2.
            /// </summary>
            public int GetAuthMechanism()
            {
                return ((FileTransfer) client).GetState();
            }
            
            /// <summary>
            /// Translates the stored code with the table 0 to 7. Example: a stored 5 returns
            /// SASLDIGEST_MD5. A code outside the table throws PgpException, and the catch below
            /// turns it into CryptoException.
            /// </summary>
            public String GetAuthMechanismName()
            {
                try
                {
                    int current = GetAuthMechanism();
                    switch (current)
                    {
                        case 0: return "USER_PASSWORD";
                        case 1: return "CRAMMD5";
                        case 2: return "NTLM";
                        case 3: return "APOP";
                        case 4: return "SASLPLAIN";
                        case 5: return "SASLDIGEST_MD5";
                        case 6: return "KERBEROS";
                        case 7: return "XOAUTH2";
                        // An unknown code is reported with its number in the message, for example
                        // The Enum value '9' is invalid, and the caller receives it wrapped in
                        // CryptoException.
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// No range check is made here; any int goes to SetState2, and only the name getter
            /// enforces the 0 to 7 table when reading back.
            /// </summary>
            public void SetAuthMechanism(int value)
            {
                try
                {
                    client.SetState2(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Maps a mechanism name to its code and stores it through SetAuthMechanism. The
            /// explicit null test makes a null input fail as a wrapped PgpException. Without it,
            /// value.ToUpper() would throw NullReferenceException, which the catch would not
            /// convert.
            /// </summary>
            public void SetAuthMechanismName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    // Matching ignores case because the input is upper-cased first; ToUpper
                    // follows the current culture. Example: xoauth2 becomes XOAUTH2 and stores 7.
                    // sasl-plain matches nothing and throws.
                    switch (value.ToUpper())
                    {
                        case "USER_PASSWORD": SetAuthMechanism(0); break;
                        case "CRAMMD5": SetAuthMechanism(1); break;
                        case "NTLM": SetAuthMechanism(2); break;
                        case "APOP": SetAuthMechanism(3); break;
                        case "SASLPLAIN": SetAuthMechanism(4); break;
                        case "SASLDIGEST_MD5": SetAuthMechanism(5); break;
                        case "KERBEROS": SetAuthMechanism(6); break;
                        case "XOAUTH2": SetAuthMechanism(7); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the Bcc list string from client as stored; nothing here splits or validates
            /// addresses.
            /// </summary>
            public String GetBcc()
            {
                return client.GetBccAddresses();
            }
            
            /// <summary>
            /// Passes the string straight to SetBccAddresses; the constructor seeded the empty
            /// string here.
            /// </summary>
            public void SetBcc(String value)
            {
                try
                {
                    client.SetBccAddresses(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Cc is read and written through the CcAddresses pair on client, the same way Bcc is.
            /// </summary>
            public String GetCc()
            {
                return client.GetCcAddresses();
            }
            
            public void SetCc(String value)
            {
                try
                {
                    client.SetCcAddresses(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Puts null in the Cert slot through SetKey. The cast to CertificateManager2 gives the
            /// null literal a type so the call binds to the SetKey taking that class.
            /// </summary>
            public void ClearCert()
            {
                try
                {
                    client.SetKey((CertificateManager2) null);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Puts a CertificateManager2 built with no arguments in the Cert slot, in place of
            /// whatever certificate was there.
            /// </summary>
            public void ResetCert()
            {
                try
                {
                    client.SetKey(new CertificateManager2());
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
                    
            /// <summary>
            /// Builds the Cert holder from an encoded string and installs it with SetKey; any parse
            /// failure that shows up as PgpException reaches the caller as CryptoException.
            /// </summary>
            public void SetCertEncoded(String value)
            {
                try
                {
                    client.SetKey(new CertificateManager2(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Clones the caller's array before building the holder, so later writes to the
            /// caller's array do not touch the bytes given to CertificateManager2. A null array
            /// stays null and is passed on as such.
            /// </summary>
            public void SetCertEncodedBytes(byte[] value)
            {
                try
                {
                    client.SetKey(new CertificateManager2((byte[]) (value == null ? null : value.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Selects a certificate from a store by type code, store name, password and subject.
            /// The type codes are the ones GetCertStoreTypeName lists, for example 2 for PFXFILE or
            /// 99 for AUTO.
            /// </summary>
            public void SetCertFromStore(int storeType, String store, String storePassword, String subject)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, store, storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Same lookup as SetCertFromStore with an extra configuration string passed to the
            /// CertificateManager2 constructor.
            /// </summary>
            public void SetCertFromStoreWithConfig(int storeType, String store, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, store, storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Identifies the certificate by encoded bytes instead of a subject. The bytes are
            /// cloned first, and null stays null.
            /// </summary>
            public void SetCertFromStoreEncoded(int storeType, String store, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, store, storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Gives the store itself as bytes, cloned before use, while the certificate is picked
            /// by subject.
            /// </summary>
            public void SetCertFromStoreBlob(int storeType, byte[] storeBlob, String storePassword, String subject)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Store blob plus subject plus configuration string. Only the blob is cloned, because
            /// the strings are immutable.
            /// </summary>
            public void SetCertFromStoreBlobWithConfig(int storeType, byte[] storeBlob, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Both the store blob and the encoded certificate bytes are cloned independently
            /// before the holder is built.
            /// </summary>
            public void SetCertFromStoreBlobEncoded(int storeType, byte[] storeBlob, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetKey(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// All Cert read members call client.GetState() anew on each call, so they report on
            /// whichever holder the last SetKey call installed.
            /// </summary>
            public String GetCertNotAfter()
            {
                return client.GetState().GetNotAfter();
            }
            
            /// <summary>
            /// Returns the holder's public-key bytes without the Clone used on the way in, so the
            /// caller gets whatever array the holder hands out.
            /// </summary>
            public byte[] GetCertPublicBytes()
            {
                return client.GetState().GetPublicBytes();
            }
            
            /// <summary>
            /// Sets raw key data on the current Cert holder from a clone of the array, leaving the
            /// caller's array separate.
            /// </summary>
            public void SetCertKeyData(byte[] value)
            {
                try
                {
                    client.GetState().SetKeyData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// The bytes passed on are those built by StringHelper.CopyRange from data, offset and
            /// length. That helper, not this method, decides what happens when the range falls
            /// outside data.
            /// </summary>
            public void SetCertKeyDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetState().SetKeyData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Converts the text to bytes with StringHelper.GetBytes before storing it as key data,
            /// so the stored form depends on that helper's encoding.
            /// </summary>
            public void SetCertKeyDataText(String value)
            {
                try
                {
                    client.GetState().SetKeyData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Validity start of the current Cert holder as a string; its format comes from the
            /// holder.
            /// </summary>
            public String GetCertNotBefore()
            {
                return client.GetState().GetNotBefore();
            }
            
            public String GetCertExtKeyUsage()
            {
                return client.GetState().GetExtKeyUsage();
            }
            
            /// <summary>
            /// Writes the extended key usage string onto the current Cert holder.
            /// </summary>
            public void SetCertExtKeyUsage(String value)
            {
                try
                {
                    client.GetState().SetExtKeyUsage(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Reads the holder's GetMd5Fingerprint, so the fingerprint reported here is the one
            /// that method produces.
            /// </summary>
            public String GetCertFingerprint()
            {
                return client.GetState().GetMd5Fingerprint();
            }
            
            public String GetCertCommonName()
            {
                return client.GetState().GetCommonName();
            }
            
            /// <summary>
            /// Returns the private key export string from the current Cert holder.
            /// </summary>
            public String GetCertPrivateKeyExport()
            {
                return client.GetState().GetPrivateKeyExport();
            }
            
            /// <summary>
            /// True when the current Cert holder reports a private key.
            /// </summary>
            public bool GetCertHasPrivateKey()
            {
                return client.GetState().HasPrivateKey();
            }
            
            public String GetCertPrivateKeyInfo()
            {
                return client.GetState().GetPrivateKeyInfo();
            }
            
            public String GetCertPrivateKeyExportXml()
            {
                return client.GetState().GetPrivateKeyExportXml();
            }
            
            public String GetCertKeyAlgorithm()
            {
                return client.GetState().GetKeyAlgorithmName();
            }
            
            /// <summary>
            /// Forwards to SetStorePasswordIfOpen on the holder. The condition implied by the name
            /// is handled there, not in this method.
            /// </summary>
            public void SetCertStorePasswordIfOpen(String value)
            {
                try
                {
                    client.GetState().SetStorePasswordIfOpen(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Certificate version number from the current Cert holder.
            /// </summary>
            public int GetCertVersion()
            {
                return client.GetState().GetVersion();
            }
            
            public String GetCertSerialNumber()
            {
                return client.GetState().GetSerialNumber();
            }
            
            public String GetCertSignature()
            {
                return client.GetState().GetSignature();
            }
            
            /// <summary>
            /// Returns the certificate bytes as the holder provides them; they are not cloned here.
            /// </summary>
            public byte[] GetCertData()
            {
                return client.GetState().GetCertData();
            }
            
            /// <summary>
            /// Replaces the certificate bytes on the current Cert holder with a clone of the
            /// caller's array.
            /// </summary>
            public void SetCertData(byte[] value)
            {
                try
                {
                    client.GetState().SetCertData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Like SetCertData, but the bytes come from StringHelper.CopyRange(data, offset,
            /// length).
            /// </summary>
            public void SetCertDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetState().SetCertData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Converts text with StringHelper.GetBytes, then stores the result as certificate
            /// bytes.
            /// </summary>
            public void SetCertDataText(String value)
            {
                try
                {
                    client.GetState().SetCertData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the store password held by the Cert holder as a plain string.
            /// </summary>
            public String GetCertStorePassword()
            {
                return client.GetState().GetStorePassword();
            }
            
            /// <summary>
            /// Sets the password on the holder already in place; it does not reload the certificate
            /// here.
            /// </summary>
            public void SetCertStorePassword(String value)
            {
                try
                {
                    client.GetState().SetStorePassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Store type code of the current Cert holder; the name members translate it.
            /// </summary>
            public int GetCertStoreType()
            {
                return client.GetState().GetStoreType();
            }
            
            /// <summary>
            /// Translates the store type with a table that is contiguous from 0 to 22 and then
            /// jumps to 99 for AUTO. Any value from 23 to 98, or any negative value, throws and
            /// comes out as CryptoException. Example: 13 returns SSHPUBLIC_KEY_FILE.
            /// </summary>
            public String GetCertStoreTypeName()
            {
                try
                {
                    int current = GetCertStoreType();
                    switch (current)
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
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes any int to SetStoreType; only the name getter applies the table above.
            /// </summary>
            public void SetCertStoreType(int value)
            {
                try
                {
                    client.GetState().SetStoreType(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name, then stores its code through SetCertStoreType, which does its
            /// own wrapping. Example: pemkey_file becomes PEMKEY_FILE and stores 6. auto stores 99.
            /// A null or unknown name throws PgpException, which the catch wraps.
            /// </summary>
            public void SetCertStoreTypeName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "USER": SetCertStoreType(0); break;
                        case "MACHINE": SetCertStoreType(1); break;
                        case "PFXFILE": SetCertStoreType(2); break;
                        case "PFXBLOB": SetCertStoreType(3); break;
                        case "JKSFILE": SetCertStoreType(4); break;
                        case "JKSBLOB": SetCertStoreType(5); break;
                        case "PEMKEY_FILE": SetCertStoreType(6); break;
                        case "PEMKEY_BLOB": SetCertStoreType(7); break;
                        case "PUBLIC_KEY_FILE": SetCertStoreType(8); break;
                        case "PUBLIC_KEY_BLOB": SetCertStoreType(9); break;
                        case "SSHPUBLIC_KEY_BLOB": SetCertStoreType(10); break;
                        case "P7BFILE": SetCertStoreType(11); break;
                        case "P7BBLOB": SetCertStoreType(12); break;
                        case "SSHPUBLIC_KEY_FILE": SetCertStoreType(13); break;
                        case "PPKFILE": SetCertStoreType(14); break;
                        case "PPKBLOB": SetCertStoreType(15); break;
                        case "XMLFILE": SetCertStoreType(16); break;
                        case "XMLBLOB": SetCertStoreType(17); break;
                        case "JWKFILE": SetCertStoreType(18); break;
                        case "JWKBLOB": SetCertStoreType(19); break;
                        case "SECURITY_KEY": SetCertStoreType(20); break;
                        case "BCFKSFILE": SetCertStoreType(21); break;
                        case "BCFKSBLOB": SetCertStoreType(22); break;
                        case "AUTO": SetCertStoreType(99); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Subject name text of the current Cert holder, read through GetSubjectNameText.
            /// </summary>
            public String GetCertSubjectName()
            {
                return client.GetState().GetSubjectNameText();
            }
            
            /// <summary>
            /// Sets the key alias on the current Cert holder; choosing the key within a store by
            /// alias is left to the holder.
            /// </summary>
            public void SetCertKeyAlias(String value)
            {
                try
                {
                    client.GetState().SetKeyAlias(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Subject alternative names string as the Cert holder reports it.
            /// </summary>
            public String GetCertSubjectAltNames()
            {
                return client.GetState().GetSubjectAltNames();
            }
            
            /// <summary>
            /// Subject key hash string from the Cert holder.
            /// </summary>
            public String GetCertSubjectKeyHash()
            {
                return client.GetState().GetSubjectKeyHash();
            }
            
            public String GetCertSubjectText()
            {
                return client.GetState().GetSubjectText();
            }
            
            /// <summary>
            /// Issuer hash string from the Cert holder.
            /// </summary>
            public String GetCertIssuerHash()
            {
                return client.GetState().GetIssuerHash();
            }
            
            /// <summary>
            /// Key usage as a name string from the holder; GetCertKeyUsageFlags gives the integer
            /// form.
            /// </summary>
            public String GetCertKeyUsageName()
            {
                return client.GetState().GetKeyUsageName();
            }
            
            /// <summary>
            /// Writes key usage by name on the Cert holder.
            /// </summary>
            public void SetCertKeyUsageName(String value)
            {
                try
                {
                    client.GetState().SetKeyUsageName(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Key usage as an integer flag value; interpreting the bits is left to the holder.
            /// </summary>
            public int GetCertKeyUsageFlags()
            {
                return client.GetState().GetKeyUsageFlags();
            }
            
            /// <summary>
            /// Writes the key usage flags unchanged to the Cert holder.
            /// </summary>
            public void SetCertKeyUsageFlags(int value)
            {
                try
                {
                    client.GetState().SetKeyUsageFlags(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Signature algorithm name of the certificate in the Cert slot. This is separate from
            /// GetSignatureAlgorithm, which reads client.GetLocalPath.
            /// </summary>
            public String GetCertSignatureAlgorithm()
            {
                return client.GetState().GetSignatureAlgorithm();
            }

            /// <summary>
            /// Sends the string through client.SendRaw exactly as given. This method adds no line
            /// ending or formatting.
            /// </summary>
            public void SendCommand(String value)
            {
                try
                {
                    client.SendRaw(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            

            /// <summary>
            /// Connection state as client reports it; not wrapped, since nothing here catches.
            /// </summary>
            public bool IsConnected()
            {
                return client.IsConnected();
            }
            
            /// <summary>
            /// Passes true or false to ConnectInternal, so the same member both opens and closes
            /// the connection depending on the value.
            /// </summary>
            public void SetConnected(bool value)
            {
                try
                {
                    client.ConnectInternal(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The delivery notification address is held in client's ReturnReceiptTo field, which
            /// the constructor seeded with the empty string.
            /// </summary>
            public String GetDeliveryNotificationTo()
            {
                return client.GetReturnReceiptTo();
            }
            
            /// <summary>
            /// Writes the delivery notification address into ReturnReceiptTo.
            /// </summary>
            public void SetDeliveryNotificationTo(String value)
            {
                try
                {
                    client.SetReturnReceiptTo(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Read through AttachCurrentThread while SetEncryptingAlgorithm writes through
            /// SetThreadCulture. The constructor seeded 3DES through that setter.
            /// </summary>
            public String GetEncryptingAlgorithm()
            {
                return client.AttachCurrentThread();
            }
            
            /// <summary>
            /// Stores the algorithm name unchanged; any rejection surfaces from SetThreadCulture as
            /// a wrapped PgpException.
            /// </summary>
            public void SetEncryptingAlgorithm(String value)
            {
                try
                {
                    client.SetThreadCulture(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Sets the proxy settings to null. The firewall getters and setters below all call
            /// GetProxySettings() each time, so they act on whatever object is installed then.
            /// </summary>
            public void ClearFirewall()
            {
                try
                {
                    client.SetProxySettings(null);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Installs a new FirewallSettings built with no arguments, replacing any proxy
            /// configuration.
            /// </summary>
            public void ResetFirewall()
            {
                try
                {
                    client.SetProxySettings(new FirewallSettings());
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Auto-detect flag of the proxy settings object currently on client.
            /// </summary>
            public bool GetFirewallAutoDetect()
            {
                return client.GetProxySettings().IsAutoDetect();
            }
            
            /// <summary>
            /// Writes the auto-detect flag on the current proxy settings object.
            /// </summary>
            public void SetFirewallAutoDetect(bool value)
            {
                try
                {
                    client.GetProxySettings().SetAutoDetect(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Proxy type code; GetFirewallTypeName translates it.
            /// </summary>
            public int GetFirewallType()
            {
                return client.GetProxySettings().GetFirewallType();
            }
            
            /// <summary>
            /// Table with 0 to 3 and then 10 for SOCKS4A, so codes 4 to 9 are reported as invalid.
            /// Example: 3 returns SOCKS5, while 5 throws and comes out as CryptoException.
            /// </summary>
            public String GetFirewallTypeName()
            {
                try
                {
                    int current = GetFirewallType();
                    switch (current)
                    {
                        case 0: return "NONE";
                        case 1: return "TUNNEL";
                        case 2: return "SOCKS4";
                        case 3: return "SOCKS5";
                        case 10: return "SOCKS4A";
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Any int goes to SetFirewallType unchecked; only the name members use the table.
            /// </summary>
            public void SetFirewallType(int value)
            {
                try
                {
                    client.GetProxySettings().SetFirewallType(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: socks4a becomes SOCKS4A and
            /// stores 10, not 4. A null input fails through the explicit test rather than through
            /// ToUpper.
            /// </summary>
            public void SetFirewallTypeName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "NONE": SetFirewallType(0); break;
                        case "TUNNEL": SetFirewallType(1); break;
                        case "SOCKS4": SetFirewallType(2); break;
                        case "SOCKS5": SetFirewallType(3); break;
                        case "SOCKS4A": SetFirewallType(10); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Proxy host string from the current proxy settings.
            /// </summary>
            public String GetFirewallHost()
            {
                return client.GetProxySettings().GetHost();
            }
            
            /// <summary>
            /// Writes the proxy host on the current settings object.
            /// </summary>
            public void SetFirewallHost(String value)
            {
                try
                {
                    client.GetProxySettings().SetHost(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the proxy password as stored, as a plain string.
            /// </summary>
            public String GetFirewallPassword()
            {
                return client.GetProxySettings().GetPassword();
            }
            
            /// <summary>
            /// Writes the proxy password on the current settings object.
            /// </summary>
            public void SetFirewallPassword(String value)
            {
                try
                {
                    client.GetProxySettings().SetPassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Proxy port number as held by the settings object.
            /// </summary>
            public int GetFirewallPort()
            {
                return client.GetProxySettings().GetPort();
            }
            
            /// <summary>
            /// Passes the port unchanged; any range rule is applied by SetPort, not here.
            /// </summary>
            public void SetFirewallPort(int value)
            {
                try
                {
                    client.GetProxySettings().SetPort(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Proxy user name from the current settings.
            /// </summary>
            public String GetFirewallUser()
            {
                return client.GetProxySettings().GetUser();
            }
            
            /// <summary>
            /// Writes the proxy user name on the current settings object.
            /// </summary>
            public void SetFirewallUser(String value)
            {
                try
                {
                    client.GetProxySettings().SetUser(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The From address is client's Sender field.
            /// </summary>
            public String GetFrom()
            {
                return client.GetSender();
            }
            
            /// <summary>
            /// Stores the From address through SetSender, which the constructor seeded with the
            /// empty string.
            /// </summary>
            public void SetFrom(String value)
            {
                try
                {
                    client.SetSender(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Idle state as reported by client.
            /// </summary>
            public bool IsIdle()
            {
                return client.IsIdle();
            }
            
            /// <summary>
            /// Importance code stored on client; the constructor seeded 0.
            /// </summary>
            public int GetImportance()
            {
                return client.GetImportance();
            }
            
            /// <summary>
            /// Translates importance with the table 0 UNSPECIFIED, 1 HIGH, 2 NORMAL, 3 LOW. Any
            /// other stored code throws and is wrapped as CryptoException.
            /// </summary>
            public String GetImportanceName()
            {
                try
                {
                    int current = GetImportance();
                    switch (current)
                    {
                        case 0: return "UNSPECIFIED";
                        case 1: return "HIGH";
                        case 2: return "NORMAL";
                        case 3: return "LOW";
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Stores any int through client.SetImportance with no range check here.
            /// </summary>
            public void SetImportance(int value)
            {
                try
                {
                    client.SetImportance(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores the matching code. Example: low becomes LOW and
            /// stores 3, and normal stores 2. Null or an unknown name throws a wrapped
            /// PgpException.
            /// </summary>
            public void SetImportanceName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "UNSPECIFIED": SetImportance(0); break;
                        case "HIGH": SetImportance(1); break;
                        case "NORMAL": SetImportance(2); break;
                        case "LOW": SetImportance(3); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Read through GetDataStream while SetIncludeCertificate writes through SetRequirePss,
            /// which the constructor seeded with true.
            /// </summary>
            public bool GetIncludeCertificate()
            {
                return client.GetDataStream();
            }
            
            /// <summary>
            /// Writes the include-certificate flag through SetRequirePss.
            /// </summary>
            public void SetIncludeCertificate(bool value)
            {
                try
                {
                    client.SetRequirePss(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Read through the bool-returning GetRecordFile on client. SetIncludeChain writes
            /// through SetPlatformSecurityApi, seeded false.
            /// </summary>
            public bool GetIncludeChain()
            {
                return client.GetRecordFile();
            }
            
            /// <summary>
            /// Writes the include-chain flag through SetPlatformSecurityApi.
            /// </summary>
            public void SetIncludeChain(bool value)
            {
                try
                {
                    client.SetPlatformSecurityApi(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The FileTransfer cast binds to its string-returning GetRecordFile, which is a
            /// different member from the bool-returning one GetIncludeChain reaches directly.
            /// </summary>
            public String GetLastReply()
            {
                return ((FileTransfer) client).GetRecordFile();
            }
            
            /// <summary>
            /// Local host name stored on client.
            /// </summary>
            public String GetLocalHost()
            {
                return client.GetLocalHost();
            }
            
            /// <summary>
            /// Writes the local host string unchanged.
            /// </summary>
            public void SetLocalHost(String value)
            {
                try
                {
                    client.SetLocalHost(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The mail port is read through GetConnectionState and written through SetMode.
            /// </summary>
            public int GetMailPort()
            {
                return client.GetConnectionState();
            }
            
            /// <summary>
            /// Passes the port number to SetMode with no range check here.
            /// </summary>
            public void SetMailPort(int value)
            {
                try
                {
                    client.SetMode(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Read through GetDomain while SetMailServer writes through SetServerAddress, which
            /// the constructor seeded with the empty string.
            /// </summary>
            public String GetMailServer()
            {
                return client.GetDomain();
            }
            
            /// <summary>
            /// Stores the server address string unchanged.
            /// </summary>
            public void SetMailServer(String value)
            {
                try
                {
                    client.SetServerAddress(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the message bytes client holds, without cloning.
            /// </summary>
            public byte[] GetMessage()
            {
                return client.GetMessageBytes();
            }
            
            /// <summary>
            /// Hands the caller's array to SetMessageBytes without the Clone the certificate
            /// setters make before storing.
            /// </summary>
            public void SetMessage(byte[] value)
            {
                try
                {
                    client.SetMessageBytes(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Stores the bytes produced by StringHelper.CopyRange(data, offset, length) as the
            /// message.
            /// </summary>
            public void SetMessageRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.SetMessageBytes(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Encodes the text with the encoding client names at this moment. Changing the
            /// encoding afterwards does not re-encode bytes already stored by this call.
            /// </summary>
            public void SetMessageString(String value)
            {
                try
                {
                    client.SetMessageBytes(TextEncoder.GetBytes(value, client.GetEncodingName()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Date header string as stored on client.
            /// </summary>
            public String GetMessageDate()
            {
                return client.GetDateHeader();
            }
            
            /// <summary>
            /// Writes the date header string unchanged; no date parsing happens here.
            /// </summary>
            public void SetMessageDate(String value)
            {
                try
                {
                    client.SetDateHeader(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Number of header entries in the collection from GetConfiguration(); valid indexes
            /// for the header accessors below run from 0 to this count minus 1.
            /// </summary>
            public int GetMessageHeaderCount()
            {
                return client.GetConfiguration().Count;
            }
            
            /// <summary>
            /// Casts the entry at index to TextAccumulator and returns its prefix as the header
            /// field name. The index is not checked here, so an out-of-range index fails in the
            /// collection's indexer, and that exception is not wrapped.
            /// </summary>
            public String GetMessageHeaderField(int index)
            {
                return ((TextAccumulator) client.GetConfiguration()[index]).GetPrefix();
            }
            
            /// <summary>
            /// Renames the header at index through SetPrefix; only a PgpException from that call is
            /// wrapped.
            /// </summary>
            public void SetMessageHeaderField(int index, String value)
            {
                try
                {
                    ((TextAccumulator) client.GetConfiguration()[index]).SetPrefix(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the value part of the header at index through GetContent.
            /// </summary>
            public String GetMessageHeaderValue(int index)
            {
                return ((TextAccumulator) client.GetConfiguration()[index]).GetContent();
            }
            
            /// <summary>
            /// Replaces the value part of the header at index through SetContent.
            /// </summary>
            public void SetMessageHeaderValue(int index, String value)
            {
                try
                {
                    ((TextAccumulator) client.GetConfiguration()[index]).SetContent(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Builds the headers text through the MailSender view of client, whose IsReady returns
            /// a String.
            /// </summary>
            public String GetMessageHeadersString()
            {
                return ((MailSender)client).IsReady();
            }

            /// <summary>
            /// Message ID as stored on client.
            /// </summary>
            public String GetMessageId()
            {
                return client.GetMessageId();
            }
            
            /// <summary>
            /// Writes the message ID unchanged.
            /// </summary>
            public void SetMessageId(String value)
            {
                try
                {
                    client.SetMessageId(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Removes the recipient entry at index. This member has no try block, so any exception
            /// from the list reaches the caller as is.
            /// </summary>
            public void RemoveRecipient(int index)
            {
                client.GetRecipientList().RemoveAt(index);
            }
            
            /// <summary>
            /// Empties the recipient list; indexes held by callers no longer refer to any entry.
            /// </summary>
            public void ClearRecipients()
            {
                client.GetRecipientList().Clear();
            }
            
            /// <summary>
            /// Appends a NamedReference built with no arguments, to be filled in later through the
            /// SetRecipient members by its index.
            /// </summary>
            public void AddRecipient()
            {
                client.GetRecipientList().Add(new NamedReference());
            }
            
            /// <summary>
            /// Appends a recipient built from the address alone.
            /// </summary>
            public void AddRecipient(String address)
            {
                client.GetRecipientList().Add(new NamedReference(address));
            }
            
            /// <summary>
            /// Appends a recipient built from the address and an integer kind, which is passed to
            /// NamedReference unchanged.
            /// </summary>
            public void AddRecipient(String address, int kind)
            {
                client.GetRecipientList().Add(new NamedReference(address, kind));
            }
            
            /// <summary>
            /// Count of recipient entries; valid indexes for the accessors below run from 0 to this
            /// count minus 1.
            /// </summary>
            public int GetRecipientCount()
            {
                return client.GetRecipientList().Count;
            }
            
            /// <summary>
            /// Casts the entry at index to NamedReference and returns its address; the index is not
            /// checked here.
            /// </summary>
            public String GetRecipientAddress(int index)
            {
                return ((NamedReference) client.GetRecipientList()[index]).GetAddress();
            }
            
            /// <summary>
            /// Replaces the address of the recipient at index; only PgpException is wrapped.
            /// </summary>
            public void SetRecipientAddress(int index, String value)
            {
                try
                {
                    ((NamedReference) client.GetRecipientList()[index]).SetAddress(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Label of the recipient at index.
            /// </summary>
            public String GetRecipientLabel(int index)
            {
                return ((NamedReference) client.GetRecipientList()[index]).GetLabel();
            }
            
            /// <summary>
            /// Writes the label of the recipient at index.
            /// </summary>
            public void SetRecipientLabel(int index, String value)
            {
                try
                {
                    ((NamedReference) client.GetRecipientList()[index]).SetLabel(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Comment of the recipient at index.
            /// </summary>
            public String GetRecipientComment(int index)
            {
                return ((NamedReference) client.GetRecipientList()[index]).GetComment();
            }
            
            /// <summary>
            /// Writes the comment of the recipient at index.
            /// </summary>
            public void SetRecipientComment(int index, String value)
            {
                try
                {
                    ((NamedReference) client.GetRecipientList()[index]).SetComment(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Kind code of the recipient at index, the same integer that AddRecipient(address,
            /// kind) stores.
            /// </summary>
            public int GetRecipientKind(int index)
            {
                return ((NamedReference) client.GetRecipientList()[index]).GetKind();
            }
            
            /// <summary>
            /// Writes the kind code of the recipient at index unchanged.
            /// </summary>
            public void SetRecipientKind(int index, int value)
            {
                try
                {
                    ((NamedReference) client.GetRecipientList()[index]).SetKind(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Message text as held by client, seeded with the empty string by the constructor.
            /// </summary>
            public String GetMessageText()
            {
                return client.GetMessageText();
            }
            
            /// <summary>
            /// Stores the message text through SetMessageText; SetMessageString instead encodes
            /// text into the message bytes.
            /// </summary>
            public void SetMessageText(String value)
            {
                try
                {
                    client.SetMessageText(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Other headers are client's ExtraHeaders field.
            /// </summary>
            public String GetOtherHeaders()
            {
                return client.GetExtraHeaders();
            }
            
            /// <summary>
            /// Stores the extra headers string unchanged; it is not parsed into the indexed header
            /// collection here.
            /// </summary>
            public void SetOtherHeaders(String value)
            {
                try
                {
                    client.SetExtraHeaders(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Returns the login password as a plain string.
            /// </summary>
            public String GetPassword()
            {
                return client.GetPassword();
            }
            
            /// <summary>
            /// Writes the login password unchanged.
            /// </summary>
            public void SetPassword(String value)
            {
                try
                {
                    client.SetPassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Priority code stored on client; the constructor seeded 0.
            /// </summary>
            public int GetPriority()
            {
                return client.GetPriority();
            }
            
            /// <summary>
            /// Translates priority with the table 0 UNSPECIFIED, 1 NORMAL, 2 URGENT, 3 NON_URGENT.
            /// Any other code throws and is wrapped.
            /// </summary>
            public String GetPriorityName()
            {
                try
                {
                    int current = GetPriority();
                    switch (current)
                    {
                        case 0: return "UNSPECIFIED";
                        case 1: return "NORMAL";
                        case 2: return "URGENT";
                        case 3: return "NON_URGENT";
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Stores any int through client.SetPriority with no range check here.
            /// </summary>
            public void SetPriority(int value)
            {
                try
                {
                    client.SetPriority(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: non_urgent becomes NON_URGENT and
            /// stores 3, while non-urgent with a hyphen matches nothing and throws.
            /// </summary>
            public void SetPriorityName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "UNSPECIFIED": SetPriority(0); break;
                        case "NORMAL": SetPriority(1); break;
                        case "URGENT": SetPriority(2); break;
                        case "NON_URGENT": SetPriority(3); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The read receipt address is client's DispositionNotificationTo field.
            /// </summary>
            public String GetReadReceiptTo()
            {
                return client.GetDispositionNotificationTo();
            }
            
            /// <summary>
            /// Writes the read receipt address through SetDispositionNotificationTo.
            /// </summary>
            public void SetReadReceiptTo(String value)
            {
                try
                {
                    client.SetDispositionNotificationTo(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Reply-To address string as stored on client.
            /// </summary>
            public String GetReplyTo()
            {
                return client.GetReplyTo();
            }
            
            /// <summary>
            /// Writes the Reply-To string unchanged.
            /// </summary>
            public void SetReplyTo(String value)
            {
                try
                {
                    client.SetReplyTo(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Return path string as stored on client.
            /// </summary>
            public String GetReturnPath()
            {
                return client.GetReturnPath();
            }
            
            /// <summary>
            /// Writes the return path unchanged.
            /// </summary>
            public void SetReturnPath(String value)
            {
                try
                {
                    client.SetReturnPath(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The SendTo list is client's ToAddresses field, separate from the indexed recipient
            /// list above.
            /// </summary>
            public String GetSendTo()
            {
                return client.GetToAddresses();
            }
            
            /// <summary>
            /// Writes the To addresses string through SetToAddresses.
            /// </summary>
            public void SetSendTo(String value)
            {
                try
                {
                    client.SetToAddresses(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Sensitivity code stored on client.
            /// </summary>
            public int GetSensitivity()
            {
                return client.GetSensitivity();
            }
            
            /// <summary>
            /// Translates sensitivity with the table 0 UNSPECIFIED, 1 PERSONAL, 2 PRIVATE, 3
            /// COMPANY_CONFIDENTIAL. Other codes throw and are wrapped.
            /// </summary>
            public String GetSensitivityName()
            {
                try
                {
                    int current = GetSensitivity();
                    switch (current)
                    {
                        case 0: return "UNSPECIFIED";
                        case 1: return "PERSONAL";
                        case 2: return "PRIVATE";
                        case 3: return "COMPANY_CONFIDENTIAL";
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Stores any int through client.SetSensitivity unchecked.
            /// </summary>
            public void SetSensitivity(int value)
            {
                try
                {
                    client.SetSensitivity(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: company_confidential stores 3,
            /// and private stores 2.
            /// </summary>
            public void SetSensitivityName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "UNSPECIFIED": SetSensitivity(0); break;
                        case "PERSONAL": SetSensitivity(1); break;
                        case "PRIVATE": SetSensitivity(2); break;
                        case "COMPANY_CONFIDENTIAL": SetSensitivity(3); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Read through GetLocalPath while SetSignatureAlgorithm writes through
            /// client.ApplyConfig, which the constructor seeded with SHA256.
            /// </summary>
            public String GetSignatureAlgorithm()
            {
                return client.GetLocalPath();
            }
            
            /// <summary>
            /// Passes the algorithm string to client.ApplyConfig. Config instead calls the
            /// SecurityProvider view of ApplyConfig and returns its result.
            /// </summary>
            public void SetSignatureAlgorithm(String value)
            {
                try
                {
                    client.ApplyConfig(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Puts null in the signer slot held through SetTrustedCertificate. The SignerCert
            /// members below read that slot through GetTrustedCertificate on each call.
            /// </summary>
            public void ClearSignerCert()
            {
                try
                {
                    client.SetTrustedCertificate(null);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Puts a CertificateManager2 built with no arguments in the signer slot.
            /// </summary>
            public void ResetSignerCert()
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2());
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
                    
            /// <summary>
            /// Builds the signer holder from an encoded string.
            /// </summary>
            public void SetSignerCertEncoded(String value)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Clones the encoded bytes before building the signer holder; null stays null.
            /// </summary>
            public void SetSignerCertEncodedBytes(byte[] value)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2((byte[]) (value == null ? null : value.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Loads the signer certificate from a store by type, name, password and subject, using
            /// the same codes as GetSignerCertStoreTypeName.
            /// </summary>
            public void SetSignerCertFromStore(int storeType, String store, String storePassword, String subject)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Store lookup for the signer with an extra configuration string.
            /// </summary>
            public void SetSignerCertFromStoreWithConfig(int storeType, String store, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer store lookup by cloned encoded bytes instead of subject.
            /// </summary>
            public void SetSignerCertFromStoreEncoded(int storeType, String store, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, store, storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer store given as a cloned byte blob and selected by subject.
            /// </summary>
            public void SetSignerCertFromStoreBlob(int storeType, byte[] storeBlob, String storePassword, String subject)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer blob store plus subject and configuration; only the blob is cloned.
            /// </summary>
            public void SetSignerCertFromStoreBlobWithConfig(int storeType, byte[] storeBlob, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer blob store and encoded bytes, each cloned before use.
            /// </summary>
            public void SetSignerCertFromStoreBlobEncoded(int storeType, byte[] storeBlob, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetTrustedCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The SignerCert readers all go through GetTrustedCertificate(), so they report on the
            /// holder installed by the last SetTrustedCertificate call.
            /// </summary>
            public String GetSignerCertNotAfter()
            {
                return client.GetTrustedCertificate().GetNotAfter();
            }
            
            /// <summary>
            /// Public-key bytes of the signer certificate, not cloned here.
            /// </summary>
            public byte[] GetSignerCertPublicBytes()
            {
                return client.GetTrustedCertificate().GetPublicBytes();
            }
            
            /// <summary>
            /// Sets key data on the signer holder from a clone of the caller's array.
            /// </summary>
            public void SetSignerCertKeyData(byte[] value)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer key data from StringHelper.CopyRange(data, offset, length).
            /// </summary>
            public void SetSignerCertKeyDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer key data converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSignerCertKeyDataText(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Validity start of the signer certificate as a string.
            /// </summary>
            public String GetSignerCertNotBefore()
            {
                return client.GetTrustedCertificate().GetNotBefore();
            }
            
            public String GetSignerCertExtKeyUsage()
            {
                return client.GetTrustedCertificate().GetExtKeyUsage();
            }
            
            /// <summary>
            /// Writes extended key usage on the signer holder.
            /// </summary>
            public void SetSignerCertExtKeyUsage(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetExtKeyUsage(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// MD5-based fingerprint string of the signer certificate, from GetMd5Fingerprint.
            /// </summary>
            public String GetSignerCertFingerprint()
            {
                return client.GetTrustedCertificate().GetMd5Fingerprint();
            }
            
            public String GetSignerCertCommonName()
            {
                return client.GetTrustedCertificate().GetCommonName();
            }
            
            /// <summary>
            /// Private key export string of the signer holder.
            /// </summary>
            public String GetSignerCertPrivateKeyExport()
            {
                return client.GetTrustedCertificate().GetPrivateKeyExport();
            }
            
            /// <summary>
            /// True when the signer holder reports a private key.
            /// </summary>
            public bool GetSignerCertHasPrivateKey()
            {
                return client.GetTrustedCertificate().HasPrivateKey();
            }
            
            public String GetSignerCertPrivateKeyInfo()
            {
                return client.GetTrustedCertificate().GetPrivateKeyInfo();
            }
            
            public String GetSignerCertPrivateKeyExportXml()
            {
                return client.GetTrustedCertificate().GetPrivateKeyExportXml();
            }
            
            public String GetSignerCertKeyAlgorithm()
            {
                return client.GetTrustedCertificate().GetKeyAlgorithmName();
            }
            
            /// <summary>
            /// Forwards to SetStorePasswordIfOpen on the signer holder, which decides whether the
            /// password applies.
            /// </summary>
            public void SetSignerCertStorePasswordIfOpen(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetStorePasswordIfOpen(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Version number of the signer certificate.
            /// </summary>
            public int GetSignerCertVersion()
            {
                return client.GetTrustedCertificate().GetVersion();
            }
            
            public String GetSignerCertSerialNumber()
            {
                return client.GetTrustedCertificate().GetSerialNumber();
            }
            
            public String GetSignerCertSignature()
            {
                return client.GetTrustedCertificate().GetSignature();
            }
            
            /// <summary>
            /// Signer certificate bytes as the holder returns them, not cloned.
            /// </summary>
            public byte[] GetSignerCertData()
            {
                return client.GetTrustedCertificate().GetCertData();
            }
            
            /// <summary>
            /// Replaces the signer certificate bytes with a clone of the caller's array.
            /// </summary>
            public void SetSignerCertData(byte[] value)
            {
                try
                {
                    client.GetTrustedCertificate().SetCertData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer certificate bytes from StringHelper.CopyRange.
            /// </summary>
            public void SetSignerCertDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Signer certificate bytes converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSignerCertDataText(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Store password of the signer holder as a plain string.
            /// </summary>
            public String GetSignerCertStorePassword()
            {
                return client.GetTrustedCertificate().GetStorePassword();
            }
            
            /// <summary>
            /// Sets the store password on the signer holder already in place.
            /// </summary>
            public void SetSignerCertStorePassword(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetStorePassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Store type code of the signer holder.
            /// </summary>
            public int GetSignerCertStoreType()
            {
                return client.GetTrustedCertificate().GetStoreType();
            }
            
            /// <summary>
            /// Same table as the Cert store type, 0 to 22 and then 99 for AUTO, applied to the
            /// signer holder's code. Example: 11 returns P7BFILE, while 50 throws and is wrapped.
            /// </summary>
            public String GetSignerCertStoreTypeName()
            {
                try
                {
                    int current = GetSignerCertStoreType();
                    switch (current)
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
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes any int to the signer holder's SetStoreType.
            /// </summary>
            public void SetSignerCertStoreType(int value)
            {
                try
                {
                    client.GetTrustedCertificate().SetStoreType(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code on the signer holder. Example: jwkblob
            /// becomes JWKBLOB and stores 19.
            /// </summary>
            public void SetSignerCertStoreTypeName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "USER": SetSignerCertStoreType(0); break;
                        case "MACHINE": SetSignerCertStoreType(1); break;
                        case "PFXFILE": SetSignerCertStoreType(2); break;
                        case "PFXBLOB": SetSignerCertStoreType(3); break;
                        case "JKSFILE": SetSignerCertStoreType(4); break;
                        case "JKSBLOB": SetSignerCertStoreType(5); break;
                        case "PEMKEY_FILE": SetSignerCertStoreType(6); break;
                        case "PEMKEY_BLOB": SetSignerCertStoreType(7); break;
                        case "PUBLIC_KEY_FILE": SetSignerCertStoreType(8); break;
                        case "PUBLIC_KEY_BLOB": SetSignerCertStoreType(9); break;
                        case "SSHPUBLIC_KEY_BLOB": SetSignerCertStoreType(10); break;
                        case "P7BFILE": SetSignerCertStoreType(11); break;
                        case "P7BBLOB": SetSignerCertStoreType(12); break;
                        case "SSHPUBLIC_KEY_FILE": SetSignerCertStoreType(13); break;
                        case "PPKFILE": SetSignerCertStoreType(14); break;
                        case "PPKBLOB": SetSignerCertStoreType(15); break;
                        case "XMLFILE": SetSignerCertStoreType(16); break;
                        case "XMLBLOB": SetSignerCertStoreType(17); break;
                        case "JWKFILE": SetSignerCertStoreType(18); break;
                        case "JWKBLOB": SetSignerCertStoreType(19); break;
                        case "SECURITY_KEY": SetSignerCertStoreType(20); break;
                        case "BCFKSFILE": SetSignerCertStoreType(21); break;
                        case "BCFKSBLOB": SetSignerCertStoreType(22); break;
                        case "AUTO": SetSignerCertStoreType(99); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Subject name text of the signer certificate.
            /// </summary>
            public String GetSignerCertSubjectName()
            {
                return client.GetTrustedCertificate().GetSubjectNameText();
            }
            
            /// <summary>
            /// Sets the key alias on the signer holder.
            /// </summary>
            public void SetSignerCertKeyAlias(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyAlias(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Subject alternative names of the signer certificate.
            /// </summary>
            public String GetSignerCertSubjectAltNames()
            {
                return client.GetTrustedCertificate().GetSubjectAltNames();
            }
            
            /// <summary>
            /// Subject key hash of the signer certificate.
            /// </summary>
            public String GetSignerCertSubjectKeyHash()
            {
                return client.GetTrustedCertificate().GetSubjectKeyHash();
            }
            
            public String GetSignerCertSubjectText()
            {
                return client.GetTrustedCertificate().GetSubjectText();
            }
            
            /// <summary>
            /// Issuer hash of the signer certificate.
            /// </summary>
            public String GetSignerCertIssuerHash()
            {
                return client.GetTrustedCertificate().GetIssuerHash();
            }
            
            /// <summary>
            /// Key usage name of the signer certificate.
            /// </summary>
            public String GetSignerCertKeyUsageName()
            {
                return client.GetTrustedCertificate().GetKeyUsageName();
            }
            
            /// <summary>
            /// Writes the key usage name on the signer holder.
            /// </summary>
            public void SetSignerCertKeyUsageName(String value)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyUsageName(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Key usage flags of the signer certificate as an integer.
            /// </summary>
            public int GetSignerCertKeyUsageFlags()
            {
                return client.GetTrustedCertificate().GetKeyUsageFlags();
            }
            
            /// <summary>
            /// Writes the key usage flags unchanged on the signer holder.
            /// </summary>
            public void SetSignerCertKeyUsageFlags(int value)
            {
                try
                {
                    client.GetTrustedCertificate().SetKeyUsageFlags(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Signature algorithm name of the certificate in the signer slot.
            /// </summary>
            public String GetSignerCertSignatureAlgorithm()
            {
                return client.GetTrustedCertificate().GetSignatureAlgorithm();
            }

            /// <summary>
            /// Puts null in the slot set through SetServerCertificate. The SslAcceptServerCert
            /// readers go through GetServerCertificate on each call.
            /// </summary>
            public void ClearSslAcceptServerCert()
            {
                try
                {
                    client.SetServerCertificate(null);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Puts a CertificateManager2 built with no arguments in the accepted server
            /// certificate slot.
            /// </summary>
            public void ResetSslAcceptServerCert()
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2());
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
                    
            /// <summary>
            /// Builds the accepted server certificate holder from an encoded string.
            /// </summary>
            public void SetSslAcceptServerCertEncoded(String value)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Clones the encoded bytes before building the accepted server certificate holder;
            /// null stays null.
            /// </summary>
            public void SetSslAcceptServerCertEncodedBytes(byte[] value)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2((byte[]) (value == null ? null : value.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Loads the accepted server certificate from a store by type code, name, password and
            /// subject.
            /// </summary>
            public void SetSslAcceptServerCertFromStore(int storeType, String store, String storePassword, String subject)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Store lookup with an added configuration string for the accepted server certificate.
            /// </summary>
            public void SetSslAcceptServerCertFromStoreWithConfig(int storeType, String store, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Store lookup by cloned encoded bytes for the accepted server certificate.
            /// </summary>
            public void SetSslAcceptServerCertFromStoreEncoded(int storeType, String store, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, store, storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Blob store, cloned, with subject selection for the accepted server certificate.
            /// </summary>
            public void SetSslAcceptServerCertFromStoreBlob(int storeType, byte[] storeBlob, String storePassword, String subject)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Blob store plus subject and configuration; only the blob is cloned.
            /// </summary>
            public void SetSslAcceptServerCertFromStoreBlobWithConfig(int storeType, byte[] storeBlob, String storePassword, String subject, String configuration)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, subject, configuration));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Blob store and encoded bytes, both cloned, for the accepted server certificate.
            /// </summary>
            public void SetSslAcceptServerCertFromStoreBlobEncoded(int storeType, byte[] storeBlob, String storePassword, byte[] encoded)
            {
                try
                {
                    client.SetServerCertificate(new CertificateManager2(storeType, (byte[]) (storeBlob == null ? null : storeBlob.Clone()), storePassword, (byte[]) (encoded == null ? null : encoded.Clone())));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Validity end of the accepted server certificate, from the holder
            /// GetServerCertificate returns.
            /// </summary>
            public String GetSslAcceptServerCertNotAfter()
            {
                return client.GetServerCertificate().GetNotAfter();
            }
            
            /// <summary>
            /// Public-key bytes of the accepted server certificate, not cloned.
            /// </summary>
            public byte[] GetSslAcceptServerCertPublicBytes()
            {
                return client.GetServerCertificate().GetPublicBytes();
            }
            
            /// <summary>
            /// Sets key data on the accepted server certificate holder from a clone.
            /// </summary>
            public void SetSslAcceptServerCertKeyData(byte[] value)
            {
                try
                {
                    client.GetServerCertificate().SetKeyData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Key data for that holder from StringHelper.CopyRange.
            /// </summary>
            public void SetSslAcceptServerCertKeyDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Key data for that holder converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSslAcceptServerCertKeyDataText(String value)
            {
                try
                {
                    client.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Validity start of the accepted server certificate.
            /// </summary>
            public String GetSslAcceptServerCertNotBefore()
            {
                return client.GetServerCertificate().GetNotBefore();
            }
            
            public String GetSslAcceptServerCertExtKeyUsage()
            {
                return client.GetServerCertificate().GetExtKeyUsage();
            }
            
            /// <summary>
            /// Writes extended key usage on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertExtKeyUsage(String value)
            {
                try
                {
                    client.GetServerCertificate().SetExtKeyUsage(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Fingerprint of the accepted server certificate from GetMd5Fingerprint.
            /// </summary>
            public String GetSslAcceptServerCertFingerprint()
            {
                return client.GetServerCertificate().GetMd5Fingerprint();
            }
            
            public String GetSslAcceptServerCertCommonName()
            {
                return client.GetServerCertificate().GetCommonName();
            }
            
            public String GetSslAcceptServerCertPrivateKeyExport()
            {
                return client.GetServerCertificate().GetPrivateKeyExport();
            }
            
            /// <summary>
            /// Whether the accepted server certificate holder reports a private key.
            /// </summary>
            public bool GetSslAcceptServerCertHasPrivateKey()
            {
                return client.GetServerCertificate().HasPrivateKey();
            }
            
            public String GetSslAcceptServerCertPrivateKeyInfo()
            {
                return client.GetServerCertificate().GetPrivateKeyInfo();
            }
            
            public String GetSslAcceptServerCertPrivateKeyExportXml()
            {
                return client.GetServerCertificate().GetPrivateKeyExportXml();
            }
            
            public String GetSslAcceptServerCertKeyAlgorithm()
            {
                return client.GetServerCertificate().GetKeyAlgorithmName();
            }
            
            /// <summary>
            /// Forwards to SetStorePasswordIfOpen on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertStorePasswordIfOpen(String value)
            {
                try
                {
                    client.GetServerCertificate().SetStorePasswordIfOpen(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public int GetSslAcceptServerCertVersion()
            {
                return client.GetServerCertificate().GetVersion();
            }
            
            public String GetSslAcceptServerCertSerialNumber()
            {
                return client.GetServerCertificate().GetSerialNumber();
            }
            
            public String GetSslAcceptServerCertSignature()
            {
                return client.GetServerCertificate().GetSignature();
            }
            
            /// <summary>
            /// Certificate bytes of the accepted server certificate, not cloned.
            /// </summary>
            public byte[] GetSslAcceptServerCertData()
            {
                return client.GetServerCertificate().GetCertData();
            }
            
            /// <summary>
            /// Replaces those certificate bytes with a clone of the caller's array.
            /// </summary>
            public void SetSslAcceptServerCertData(byte[] value)
            {
                try
                {
                    client.GetServerCertificate().SetCertData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Certificate bytes from StringHelper.CopyRange(data, offset, length).
            /// </summary>
            public void SetSslAcceptServerCertDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Certificate bytes converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSslAcceptServerCertDataText(String value)
            {
                try
                {
                    client.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslAcceptServerCertStorePassword()
            {
                return client.GetServerCertificate().GetStorePassword();
            }
            
            /// <summary>
            /// Sets the store password on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertStorePassword(String value)
            {
                try
                {
                    client.GetServerCertificate().SetStorePassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Store type code of the accepted server certificate holder.
            /// </summary>
            public int GetSslAcceptServerCertStoreType()
            {
                return client.GetServerCertificate().GetStoreType();
            }
            
            /// <summary>
            /// Same 0 to 22 plus 99 table as the other store type getters, applied to this holder.
            /// Example: 99 returns AUTO.
            /// </summary>
            public String GetSslAcceptServerCertStoreTypeName()
            {
                try
                {
                    int current = GetSslAcceptServerCertStoreType();
                    switch (current)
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
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes any int to SetStoreType on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertStoreType(int value)
            {
                try
                {
                    client.GetServerCertificate().SetStoreType(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: machine becomes MACHINE and
            /// stores 1.
            /// </summary>
            public void SetSslAcceptServerCertStoreTypeName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "USER": SetSslAcceptServerCertStoreType(0); break;
                        case "MACHINE": SetSslAcceptServerCertStoreType(1); break;
                        case "PFXFILE": SetSslAcceptServerCertStoreType(2); break;
                        case "PFXBLOB": SetSslAcceptServerCertStoreType(3); break;
                        case "JKSFILE": SetSslAcceptServerCertStoreType(4); break;
                        case "JKSBLOB": SetSslAcceptServerCertStoreType(5); break;
                        case "PEMKEY_FILE": SetSslAcceptServerCertStoreType(6); break;
                        case "PEMKEY_BLOB": SetSslAcceptServerCertStoreType(7); break;
                        case "PUBLIC_KEY_FILE": SetSslAcceptServerCertStoreType(8); break;
                        case "PUBLIC_KEY_BLOB": SetSslAcceptServerCertStoreType(9); break;
                        case "SSHPUBLIC_KEY_BLOB": SetSslAcceptServerCertStoreType(10); break;
                        case "P7BFILE": SetSslAcceptServerCertStoreType(11); break;
                        case "P7BBLOB": SetSslAcceptServerCertStoreType(12); break;
                        case "SSHPUBLIC_KEY_FILE": SetSslAcceptServerCertStoreType(13); break;
                        case "PPKFILE": SetSslAcceptServerCertStoreType(14); break;
                        case "PPKBLOB": SetSslAcceptServerCertStoreType(15); break;
                        case "XMLFILE": SetSslAcceptServerCertStoreType(16); break;
                        case "XMLBLOB": SetSslAcceptServerCertStoreType(17); break;
                        case "JWKFILE": SetSslAcceptServerCertStoreType(18); break;
                        case "JWKBLOB": SetSslAcceptServerCertStoreType(19); break;
                        case "SECURITY_KEY": SetSslAcceptServerCertStoreType(20); break;
                        case "BCFKSFILE": SetSslAcceptServerCertStoreType(21); break;
                        case "BCFKSBLOB": SetSslAcceptServerCertStoreType(22); break;
                        case "AUTO": SetSslAcceptServerCertStoreType(99); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslAcceptServerCertSubjectName()
            {
                return client.GetServerCertificate().GetSubjectNameText();
            }
            
            /// <summary>
            /// Sets the key alias on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertKeyAlias(String value)
            {
                try
                {
                    client.GetServerCertificate().SetKeyAlias(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslAcceptServerCertSubjectAltNames()
            {
                return client.GetServerCertificate().GetSubjectAltNames();
            }
            
            public String GetSslAcceptServerCertSubjectKeyHash()
            {
                return client.GetServerCertificate().GetSubjectKeyHash();
            }
            
            public String GetSslAcceptServerCertSubjectText()
            {
                return client.GetServerCertificate().GetSubjectText();
            }
            
            public String GetSslAcceptServerCertIssuerHash()
            {
                return client.GetServerCertificate().GetIssuerHash();
            }
            
            public String GetSslAcceptServerCertKeyUsageName()
            {
                return client.GetServerCertificate().GetKeyUsageName();
            }
            
            /// <summary>
            /// Writes the key usage name on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertKeyUsageName(String value)
            {
                try
                {
                    client.GetServerCertificate().SetKeyUsageName(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public int GetSslAcceptServerCertKeyUsageFlags()
            {
                return client.GetServerCertificate().GetKeyUsageFlags();
            }
            
            /// <summary>
            /// Writes the key usage flags unchanged on the accepted server certificate holder.
            /// </summary>
            public void SetSslAcceptServerCertKeyUsageFlags(int value)
            {
                try
                {
                    client.GetServerCertificate().SetKeyUsageFlags(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslAcceptServerCertSignatureAlgorithm()
            {
                return client.GetServerCertificate().GetSignatureAlgorithm();
            }
            
            /// <summary>
            /// Read through IsConnectionModeSet. This on/off flag is a different setting from the
            /// start mode code read by GetSslStartMode.
            /// </summary>
            public bool IsSslEnabled()
            {
                return client.IsConnectionModeSet();
            }
            
            /// <summary>
            /// Writes the flag through SetConnectionModeEnabled; it does not change the code stored
            /// by SetSslStartMode.
            /// </summary>
            public void SetSslEnabled(bool value)
            {
                try
                {
                    client.SetConnectionModeEnabled(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The SslCert group reads the holder from GetRemoteCertificate. This class has no
            /// Clear, Reset or whole-certificate setter for it, only setters for fields on that
            /// holder.
            /// </summary>
            public String GetSslCertNotAfter()
            {
                return client.GetRemoteCertificate().GetNotAfter();
            }
            
            /// <summary>
            /// Public-key bytes of the remote certificate, not cloned.
            /// </summary>
            public byte[] GetSslCertPublicBytes()
            {
                return client.GetRemoteCertificate().GetPublicBytes();
            }
            
            /// <summary>
            /// Sets key data on the remote certificate holder from a clone of the caller's array.
            /// </summary>
            public void SetSslCertKeyData(byte[] value)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Remote certificate key data from StringHelper.CopyRange.
            /// </summary>
            public void SetSslCertKeyDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Remote certificate key data converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSslCertKeyDataText(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslCertNotBefore()
            {
                return client.GetRemoteCertificate().GetNotBefore();
            }
            
            public String GetSslCertExtKeyUsage()
            {
                return client.GetRemoteCertificate().GetExtKeyUsage();
            }
            
            /// <summary>
            /// Writes extended key usage on the remote certificate holder.
            /// </summary>
            public void SetSslCertExtKeyUsage(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetExtKeyUsage(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Fingerprint of the remote certificate, from GetMd5Fingerprint.
            /// </summary>
            public String GetSslCertFingerprint()
            {
                return client.GetRemoteCertificate().GetMd5Fingerprint();
            }
            
            public String GetSslCertCommonName()
            {
                return client.GetRemoteCertificate().GetCommonName();
            }
            
            public String GetSslCertPrivateKeyExport()
            {
                return client.GetRemoteCertificate().GetPrivateKeyExport();
            }
            
            /// <summary>
            /// Whether the remote certificate holder reports a private key.
            /// </summary>
            public bool GetSslCertHasPrivateKey()
            {
                return client.GetRemoteCertificate().HasPrivateKey();
            }
            
            public String GetSslCertPrivateKeyInfo()
            {
                return client.GetRemoteCertificate().GetPrivateKeyInfo();
            }
            
            public String GetSslCertPrivateKeyExportXml()
            {
                return client.GetRemoteCertificate().GetPrivateKeyExportXml();
            }
            
            public String GetSslCertKeyAlgorithm()
            {
                return client.GetRemoteCertificate().GetKeyAlgorithmName();
            }
            
            /// <summary>
            /// Forwards to SetStorePasswordIfOpen on the remote certificate holder.
            /// </summary>
            public void SetSslCertStorePasswordIfOpen(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetStorePasswordIfOpen(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public int GetSslCertVersion()
            {
                return client.GetRemoteCertificate().GetVersion();
            }
            
            public String GetSslCertSerialNumber()
            {
                return client.GetRemoteCertificate().GetSerialNumber();
            }
            
            public String GetSslCertSignature()
            {
                return client.GetRemoteCertificate().GetSignature();
            }
            
            /// <summary>
            /// Remote certificate bytes, not cloned.
            /// </summary>
            public byte[] GetSslCertData()
            {
                return client.GetRemoteCertificate().GetCertData();
            }
            
            /// <summary>
            /// Replaces the remote certificate bytes with a clone of the caller's array.
            /// </summary>
            public void SetSslCertData(byte[] value)
            {
                try
                {
                    client.GetRemoteCertificate().SetCertData((byte[]) (value == null ? null : value.Clone()));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Remote certificate bytes from StringHelper.CopyRange.
            /// </summary>
            public void SetSslCertDataRange(byte[] data, int offset, int length)
            {
                try
                {
                    client.GetRemoteCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Remote certificate bytes converted from text by StringHelper.GetBytes.
            /// </summary>
            public void SetSslCertDataText(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetCertData(StringHelper.GetBytes(value));
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslCertStorePassword()
            {
                return client.GetRemoteCertificate().GetStorePassword();
            }
            
            /// <summary>
            /// Sets the store password on the remote certificate holder.
            /// </summary>
            public void SetSslCertStorePassword(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetStorePassword(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Store type code of the remote certificate holder.
            /// </summary>
            public int GetSslCertStoreType()
            {
                return client.GetRemoteCertificate().GetStoreType();
            }
            
            /// <summary>
            /// Same 0 to 22 plus 99 store type table, here for the remote certificate. Example: 20
            /// returns SECURITY_KEY.
            /// </summary>
            public String GetSslCertStoreTypeName()
            {
                try
                {
                    int current = GetSslCertStoreType();
                    switch (current)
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
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes any int to SetStoreType on the remote certificate holder.
            /// </summary>
            public void SetSslCertStoreType(int value)
            {
                try
                {
                    client.GetRemoteCertificate().SetStoreType(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: bcfksblob becomes BCFKSBLOB and
            /// stores 22.
            /// </summary>
            public void SetSslCertStoreTypeName(String value)
            {
                try
                {
                    if (value == null)
                    {
                        throw new PgpException("The Enum string value can't be null.");
                    }
                    switch (value.ToUpper())
                    {
                        case "USER": SetSslCertStoreType(0); break;
                        case "MACHINE": SetSslCertStoreType(1); break;
                        case "PFXFILE": SetSslCertStoreType(2); break;
                        case "PFXBLOB": SetSslCertStoreType(3); break;
                        case "JKSFILE": SetSslCertStoreType(4); break;
                        case "JKSBLOB": SetSslCertStoreType(5); break;
                        case "PEMKEY_FILE": SetSslCertStoreType(6); break;
                        case "PEMKEY_BLOB": SetSslCertStoreType(7); break;
                        case "PUBLIC_KEY_FILE": SetSslCertStoreType(8); break;
                        case "PUBLIC_KEY_BLOB": SetSslCertStoreType(9); break;
                        case "SSHPUBLIC_KEY_BLOB": SetSslCertStoreType(10); break;
                        case "P7BFILE": SetSslCertStoreType(11); break;
                        case "P7BBLOB": SetSslCertStoreType(12); break;
                        case "SSHPUBLIC_KEY_FILE": SetSslCertStoreType(13); break;
                        case "PPKFILE": SetSslCertStoreType(14); break;
                        case "PPKBLOB": SetSslCertStoreType(15); break;
                        case "XMLFILE": SetSslCertStoreType(16); break;
                        case "XMLBLOB": SetSslCertStoreType(17); break;
                        case "JWKFILE": SetSslCertStoreType(18); break;
                        case "JWKBLOB": SetSslCertStoreType(19); break;
                        case "SECURITY_KEY": SetSslCertStoreType(20); break;
                        case "BCFKSFILE": SetSslCertStoreType(21); break;
                        case "BCFKSBLOB": SetSslCertStoreType(22); break;
                        case "AUTO": SetSslCertStoreType(99); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslCertSubjectName()
            {
                return client.GetRemoteCertificate().GetSubjectNameText();
            }
            
            /// <summary>
            /// Sets the key alias on the remote certificate holder.
            /// </summary>
            public void SetSslCertKeyAlias(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyAlias(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslCertSubjectAltNames()
            {
                return client.GetRemoteCertificate().GetSubjectAltNames();
            }
            
            public String GetSslCertSubjectKeyHash()
            {
                return client.GetRemoteCertificate().GetSubjectKeyHash();
            }
            
            public String GetSslCertSubjectText()
            {
                return client.GetRemoteCertificate().GetSubjectText();
            }
            
            public String GetSslCertIssuerHash()
            {
                return client.GetRemoteCertificate().GetIssuerHash();
            }
            
            public String GetSslCertKeyUsageName()
            {
                return client.GetRemoteCertificate().GetKeyUsageName();
            }
            
            /// <summary>
            /// Writes the key usage name on the remote certificate holder.
            /// </summary>
            public void SetSslCertKeyUsageName(String value)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyUsageName(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public int GetSslCertKeyUsageFlags()
            {
                return client.GetRemoteCertificate().GetKeyUsageFlags();
            }
            
            /// <summary>
            /// Writes the key usage flags unchanged on the remote certificate holder.
            /// </summary>
            public void SetSslCertKeyUsageFlags(int value)
            {
                try
                {
                    client.GetRemoteCertificate().SetKeyUsageFlags(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            public String GetSslCertSignatureAlgorithm()
            {
                return client.GetRemoteCertificate().GetSignatureAlgorithm();
            }
            
            /// <summary>
            /// Start mode code read through GetConnectionMode; the constructor seeded 3 (SslNone).
            /// </summary>
            public int GetSslStartMode()
            {
                return client.GetConnectionMode();
            }
            
            /// <summary>
            /// Translates the code with the table 0 AUTOMATIC, 1 IMPLICIT, 2 EXPLICIT, 3 NONE,
            /// which matches the Ssl constants. Other codes throw and are wrapped.
            /// </summary>
            public String GetSslStartModeName()
            {
                try
                {
                    int current = GetSslStartMode();
                    switch (current)
                    {
                        case 0: return "AUTOMATIC";
                        case 1: return "IMPLICIT";
                        case 2: return "EXPLICIT";
                        case 3: return "NONE";
                        default: throw new PgpException("The Enum value '" + current + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Stores any int through SetConnectionMode unchecked.
            /// </summary>
            public void SetSslStartMode(int value)
            {
                try
                {
                    client.SetConnectionMode(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Upper-cases the name and stores its code. Example: explicit becomes EXPLICIT and
            /// stores 2, the same as SslExplicit.
            /// </summary>
            public void SetSslStartModeName(String value)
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
                            SetSslStartMode(0); break;
                        case "IMPLICIT":
                            SetSslStartMode(1); break;
                        case "EXPLICIT":
                            SetSslStartMode(2); break;
                        case "NONE":
                            SetSslStartMode(3); break;
                        default: throw new PgpException("The Enum string value '" + value + "' is invalid.");
                    }
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Subject line as stored on client, seeded with the empty string.
            /// </summary>
            public String GetSubject()
            {
                return client.GetSubject();
            }
            
            /// <summary>
            /// Writes the subject line unchanged.
            /// </summary>
            public void SetSubject(String value)
            {
                try
                {
                    client.SetSubject(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Timeout in seconds read through GetTimeoutSeconds; the constructor seeded 60.
            /// </summary>
            public int GetTimeout()
            {
                return client.GetTimeoutSeconds();
            }
            
            /// <summary>
            /// Passes the value to SetTimeoutSeconds with no range check here, so zero or negative
            /// values are left to client.
            /// </summary>
            public void SetTimeout(int value)
            {
                try
                {
                    client.SetTimeoutSeconds(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Login user name read through GetUserName.
            /// </summary>
            public String GetUser()
            {
                return client.GetUserName();
            }
            
            /// <summary>
            /// Writes the login user name unchanged.
            /// </summary>
            public void SetUser(String value)
            {
                try
                {
                    client.SetUserName(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Hands the caller's array to client.SetData without cloning it.
            /// </summary>
            public void SetData(byte[] value)
            {
                try
                {
                    client.SetData(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Uses the SecurityProvider view of ApplyConfig and returns its string result.
            /// SetSignatureAlgorithm calls ApplyConfig directly on client and discards any result.
            /// </summary>
            public String Config(String value)
            {
                try
                {
                    return ((SecurityProvider)client).ApplyConfig(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Starts the connection by calling client.IsWindowsPlatform(). Any return value is
            /// discarded, and only a PgpException is wrapped.
            /// </summary>
            public void Connect()
            {
                try
                {
                    client.IsWindowsPlatform();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Forwards to client.Disconnect, wrapping PgpException.
            /// </summary>
            public void Disconnect()
            {
                try
                {
                    client.Disconnect();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls client.PauseBriefly so pending work can run; this class itself does not loop
            /// or wait.
            /// </summary>
            public void DoEvents()
            {
                try
                {
                    client.PauseBriefly();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls client.CleanSession. SendSigned reaches CleanSession through the MailSender
            /// view instead.
            /// </summary>
            public void Encrypt()
            {
                try
                {
                    client.CleanSession();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes the value to the MailSender view's ApplyConfig and discards any result;
            /// OnExpand is the callback that relays responses to the log writer.
            /// </summary>
            public void Expand(String value)
            {
                try
                {
                    ((MailSender)client).ApplyConfig(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Forwards to client.Interrupt, wrapping PgpException.
            /// </summary>
            public void Interrupt()
            {
                try
                {
                    client.Interrupt();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes the string to client.SendQueuedFiles.
            /// </summary>
            public void ProcessQueue(String value)
            {
                try
                {
                    client.SendQueuedFiles(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Queues through MailSender.QueueMessage and returns the string it produces.
            /// </summary>
            public String Queue(String value)
            {
                try
                {
                    return ((MailSender)client).QueueMessage(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Forwards to client.Reset. The logging writer and the constructor defaults are not
            /// reapplied by this class.
            /// </summary>
            public void Reset()
            {
                try
                {
                    client.Reset();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls GetState through the MailSender view and discards its result. That is a
            /// different member from the certificate-holder GetState the Cert group uses.
            /// </summary>
            public void ResetHeaders()
            {
                try
                {
                    ((MailSender)client).GetState();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Forwards to client.Send, wrapping PgpException.
            /// </summary>
            public void Send()
            {
                try
                {
                    client.Send();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls client.GetSyncLock and discards any result.
            /// </summary>
            public void SendEncrypted()
            {
                try
                {
                    client.GetSyncLock();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls CleanSession through the MailSender view of client.
            /// </summary>
            public void SendSigned()
            {
                try
                {
                    ((MailSender)client).CleanSession();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls client.IsPlatformSecurityEnabled and discards any result.
            /// </summary>
            public void SendSignedAndEncrypted()
            {
                try
                {
                    client.IsPlatformSecurityEnabled();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// The cast requires the stream to be a ByteStream2. Any other Stream throws
            /// InvalidCastException, which is not wrapped, while null passes through the cast
            /// unchanged.
            /// </summary>
            public void SetMessageStream(Stream value)
            {
                try
                {
                    client.SetMessageSource((ByteStream2)value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Calls client.Address and discards any result.
            /// </summary>
            public void Sign()
            {
                try
                {
                    client.Address();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }

            /// <summary>
            /// Calls client.IsReady directly, without the MailSender cast that
            /// GetMessageHeadersString uses, and discards any result.
            /// </summary>
            public void SignAndEncrypt()
            {
                try
                {
                    client.IsReady();
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Passes the address string to client.VerifyAddress.
            /// </summary>
            public void VerifyAddress(String value)
            {
                try
                {
                    client.VerifyAddress(value);
                }
                catch (PgpException ex)
                {
                    throw new CryptoException(ex);
                }
            }
            
            /// <summary>
            /// Callback pattern for this group: each member is virtual, so a subclass can replace
            /// it. The base version forwards its arguments unchanged to one ILogWriter method, or
            /// does nothing while logWriter is null.
            /// </summary>
            public virtual void OnConnectionStatus(String connectionEvent, int statusCode, String description)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogEntry(connectionEvent, statusCode, description);
                }
            }
            
            /// <summary>
            /// The end of a transfer is forwarded as WriteLogCode(direction).
            /// </summary>
            public virtual void OnEndTransfer(int direction)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogCode(direction);
                }
            }
            
            /// <summary>
            /// The error code and text go to WriteLogText.
            /// </summary>
            public virtual void OnError(int errorCode, String description)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogText(errorCode, description);
                }
            }
            
            /// <summary>
            /// The response string goes to WriteLogName.
            /// </summary>
            public virtual void OnExpand(String response)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogName(response);
                }
            }
            
            /// <summary>
            /// Each protocol line and its direction go to WriteLogLabel.
            /// </summary>
            public virtual void OnProtocolTrail(int direction, String message)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogLabel(direction, message);
                }
            }
            
            /// <summary>
            /// Passes the same accept array reference to WriteLogBlock, so any element the writer
            /// sets is visible to the caller after return. With no writer the array is left
            /// untouched.
            /// </summary>
            public virtual void ForwardBlob(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogBlock(certEncoded, certSubject, certIssuer, status, accept);
                }
            }
            
            /// <summary>
            /// The message string goes to WriteLogTitle.
            /// </summary>
            public virtual void ForwardMessage(String message)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogTitle(message);
                }
            }
            
            /// <summary>
            /// The start of a transfer is forwarded as WriteLogLevel(direction).
            /// </summary>
            public virtual void OnStartTransfer(int direction)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogLevel(direction);
                }
            }
            
            /// <summary>
            /// Progress goes to WriteLogRecord with the byte count as a long and the percent as an
            /// int.
            /// </summary>
            public virtual void OnTransfer(int direction, long bytesTransferred, int percentDone)
            {
                if (logWriter != null)
                {
                    logWriter.WriteLogRecord(direction, bytesTransferred, percentDone);
                }
            }
            
            
            /// <summary>
            /// Optional sink for every callback above. It is set by the constructor or
            /// SetLogWriter, and each callback checks it for null before use.
            /// </summary>
            private ILogWriter logWriter = null;
    }
}
