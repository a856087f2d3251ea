/*
 * Wraps one OftpSession2 in a flat API with one method per property. The constructor builds the
 * session, passing this instance as the first argument and the given owner, or this instance when
 * none is given, and then applies a fixed set of starting values. Getters forward to the session,
 * or to one of its certificate objects (configuration, recipient, trusted, server, or an indexed
 * entry of the certificate store). Most setters do the same inside a try block that rethrows any
 * PgpException as a CryptoException wrapping it. Integer codes have paired name members that
 * translate through fixed switch tables. The Write* and Forward* methods relay callbacks to an
 * optional IFrameWriter2 listener.
 */
using System;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Holds a single OftpSession2 for its whole life and exposes its settings one member at a
    /// time. Certificate objects come in four single slots, filled through
    /// SendEmpty/SendText/SendBytes/SendRequest, SetSessionTrailer, SetSessionFilter and
    /// SetServerCertificate, plus an indexed list managed by the *TrustedCertificate members. Reads
    /// and writes on a slot dereference whatever object the session's matching getter returns, with
    /// no null check, so that object must exist before any of them is used.
    /// </summary>
    internal class SecureClient3 : IMessageStoreWriter, IBaseWriter2, IDisposable
    {
        public SecureClient3() : this(null)
        {
        }

        /// <summary>
        /// Passes a null owner on, which makes the three-argument constructor hand this instance to
        /// the session as its owner.
        /// </summary>
        public SecureClient3(IFrameWriter2 listener) : this(listener, null)
        {
        }

        /// <summary>
        /// Stores the listener, creates the session and applies the starting values, in that order.
        /// </summary>
        public SecureClient3(IFrameWriter2 listener, object owner)
        {
            // The listener is assigned before the try block, so it is kept even if building or
            // configuring the session fails.
            this.listener = listener;
            // Any PgpException in this block is swallowed, and the setters after the failing one
            // are skipped, leaving the session partly configured. If the OftpSession2 constructor
            // itself throws, session stays null and every later member that touches it throws
            // NullReferenceException. Other exception types are not caught and escape the
            // constructor.
            try
            {
                // The session receives this instance as its first argument. For the owner, a null
                // argument is replaced by this instance, so new SecureClient3(listener, null) and
                // new SecureClient3(listener) give the session the same owner.
                this.session = new OftpSession2(this, (owner != null) ? owner : this);
                // The starting values go through the same session calls the public setters use:
                // SetSessionKey (GetLength), SetSessionPath, SetSessionUser, SetSessionName,
                // SetSessionTimeout, SetSessionBuffered, SetSessionKeyHint, SetSessionAlias,
                // SetSessionTag, SetSessionRegion, SetTimeoutSeconds, SetOftpVersion and
                // SetFileDateTime. Most strings start empty; the lines after this one note the
                // values that differ.
                this.session.GetLength("");
                this.session.SetDestination("");
                this.session.SetSsid("");
                // The one non-empty string start value; SetSessionName later writes through this
                // same ParseIntLenient call.
                this.session.ParseIntLenient("./");
                // Zero start value for the setting that SetSessionTimeout also writes through
                // SetMaxRecordSize.
                this.session.SetMaxRecordSize(0);
                // False start value for the setting that SetSessionBuffered writes through
                // SetOverwrite.
                this.session.SetOverwrite(false);
                this.session.SetRemoteHost("");
                this.session.SetExpectedPassword("");
                this.session.SetSfid("");
                this.session.SetExpectedSsid("");
                // Sixty is the start value for the setting that SetTimeoutSeconds writes.
                this.session.SetTimeoutSeconds(60);
                // Code 3 is the one that OftpVersionName and SetOftpVersionName pair with
                // "VER_20".
                this.session.SetOftpVersion(3);
                this.session.SetFileDateTime("");
            }
            catch (PgpException)
            {
            }
        }

        public void Dispose()
        {
            if (this.session != null)
            {
                this.session.Dispose();
                this.session = null;
            }
        }

        /// <summary>
        /// Replaces the callback target at any time. Passing null turns every relay method into a
        /// no-op, and the relays read the field on each call, so the change applies from the next
        /// callback.
        /// </summary>
        public void SetListener(IFrameWriter2 listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Hands null to session.SetCertificate, the same call that SendEmpty, SendText, SendBytes
        /// and the SendRequest overloads make with a new CertificateManager2. A PgpException from
        /// the session is rethrown as CryptoException with the original as its inner exception; the
        /// setters in this class follow the same pattern.
        /// </summary>
        public void ResetState()
        {
            try
            {
                this.session.SetCertificate(null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments, rather than the null that
        /// ResetState passes.
        /// </summary>
        public void SendEmpty()
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Builds the certificate object from the string as given. Strings are immutable, so no
        /// copy is needed, unlike in the byte overloads.
        /// </summary>
        public void SendText(string encoded)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(encoded));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The array is cloned before use, so later changes the caller makes to its own array
        /// cannot reach the stored certificate. A null argument is passed on as null instead of
        /// throwing here.
        /// </summary>
        public void SendBytes(byte[] encoded)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The SendRequest overloads differ only in which CertificateManager2 constructor they
        /// reach. The store comes as a string or as bytes, followed by a subject string, a subject
        /// plus an options string, or encoded bytes. String arguments go in unchanged, and every
        /// byte array is cloned, with null staying null.
        /// </summary>
        public void SendRequest(int storeType, string store, string password, string subject)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Same as the four-argument string form, plus an options string handed unchanged to the
        /// constructor.
        /// </summary>
        public void SendRequest(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, store, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Encoded bytes take the place of the subject; that array is copied before the constructor
        /// sees it.
        /// </summary>
        public void SendRequest(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The store bytes are cloned, so the caller may reuse its buffer after the call returns.
        /// </summary>
        public void SendRequest(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Store bytes cloned as in the overload above, with the subject and options strings passed
        /// unchanged.
        /// </summary>
        public void SendRequest(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Each array is cloned independently, and each null check applies only to its own
        /// argument, so either may be null without affecting the other.
        /// </summary>
        public void SendRequest(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The Source* getters read from session.GetConfiguration() and, unlike the setters, have
        /// no try block. A PgpException raised by them reaches the caller unwrapped, and a null
        /// configuration object gives NullReferenceException.
        /// </summary>
        public string SourceValueText()
        {
            return this.session.GetConfiguration().GetNotAfter();
        }

        /// <summary>
        /// Returns whatever array GetPublicBytes hands back; no copy is made here, unlike in the
        /// setters, which clone what they store.
        /// </summary>
        public byte[] SourceValueBytes()
        {
            return this.session.GetConfiguration().GetPublicBytes();
        }

        /// <summary>
        /// Clones value before SetKeyData, so the stored key data does not share the caller's
        /// array; null is passed as null.
        /// </summary>
        public void SetSourceValueBytes(byte[] value)
        {
            try
            {
                this.session.GetConfiguration().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passes data, offset and length to StringHelper.CopyRange and stores its result as key
        /// data. This method checks neither the range nor null itself. Whatever CopyRange throws,
        /// other than PgpException, passes through unwrapped.
        /// </summary>
        public void SetSourceValueSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetConfiguration().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The string is converted to bytes by StringHelper.GetLatin1Bytes and stored as key data.
        /// </summary>
        public void SetSourceValueText(string value)
        {
            try
            {
                // Both the conversion and the store sit inside the try block, so a PgpException
                // from either one surfaces as CryptoException.
                this.session.GetConfiguration().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetNotBefore from the configuration object; SourceValueText reads GetNotAfter from
        /// the same object.
        /// </summary>
        public string SourceLabel()
        {
            return this.session.GetConfiguration().GetNotBefore();
        }

        /// <summary>
        /// SourceTitle and SetSourceTitle form a read/write pair on GetExtKeyUsage and
        /// SetExtKeyUsage of the configuration object.
        /// </summary>
        public string SourceTitle()
        {
            return this.session.GetConfiguration().GetExtKeyUsage();
        }

        public void SetSourceTitle(string value)
        {
            try
            {
                this.session.GetConfiguration().SetExtKeyUsage(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns the configuration object's GetMd5Fingerprint string; this class has no setter
        /// for it.
        /// </summary>
        public string SourceOwner()
        {
            return this.session.GetConfiguration().GetMd5Fingerprint();
        }

        /// <summary>
        /// Reads GetCommonName. Like the other read-only Source* members, it has no matching setter
        /// in this class.
        /// </summary>
        public string SourceComment()
        {
            return this.session.GetConfiguration().GetCommonName();
        }

        /// <summary>
        /// Returns GetPrivateKeyExport from the configuration object, unwrapped.
        /// </summary>
        public string SourceLocation()
        {
            return this.session.GetConfiguration().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey of the configuration object as a bool.
        /// </summary>
        public bool SourceIsEnabled()
        {
            return this.session.GetConfiguration().HasPrivateKey();
        }

        /// <summary>
        /// Returns GetPrivateKeyInfo from the configuration object.
        /// </summary>
        public string SourceIssuer()
        {
            return this.session.GetConfiguration().GetPrivateKeyInfo();
        }

        /// <summary>
        /// Returns GetPrivateKeyExportXml from the configuration object.
        /// </summary>
        public string SourceSubject()
        {
            return this.session.GetConfiguration().GetPrivateKeyExportXml();
        }

        /// <summary>
        /// Reads GetKeyAlgorithmName, while the setter below writes through a different call,
        /// SetStorePasswordIfOpen.
        /// </summary>
        public string SourcePassword()
        {
            return this.session.GetConfiguration().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Goes through SetStorePasswordIfOpen, whereas SetSourceEncoding uses SetStorePassword;
        /// the two setters reach different methods of the same object.
        /// </summary>
        public void SetSourcePassword(string value)
        {
            try
            {
                this.session.GetConfiguration().SetStorePasswordIfOpen(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns the configuration object's GetVersion as an int.
        /// </summary>
        public int SourceRevision()
        {
            return this.session.GetConfiguration().GetVersion();
        }

        /// <summary>
        /// Returns GetSerialNumber of the configuration object.
        /// </summary>
        public string SourceThumbprint()
        {
            return this.session.GetConfiguration().GetSerialNumber();
        }

        /// <summary>
        /// Returns GetSignature of the configuration object.
        /// </summary>
        public string SourceSerial()
        {
            return this.session.GetConfiguration().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData of the configuration object without copying it.
        /// </summary>
        public byte[] SourceRawData()
        {
            return this.session.GetConfiguration().GetCertData();
        }

        /// <summary>
        /// Clones value before SetCertData, with null staying null. This is the certificate-data
        /// counterpart of SetSourceValueBytes, which writes key data.
        /// </summary>
        public void SetSourceRawData(byte[] value)
        {
            try
            {
                this.session.GetConfiguration().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Hands the slice to StringHelper.CopyRange and stores the result as certificate data; no
        /// range check happens in this method.
        /// </summary>
        public void SetSourceRawSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetConfiguration().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes and stores the bytes as certificate data;
        /// either step's PgpException is wrapped.
        /// </summary>
        public void SetSourceRawText(string value)
        {
            try
            {
                this.session.GetConfiguration().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetStorePassword of the configuration object.
        /// </summary>
        public string SourceEncoding()
        {
            return this.session.GetConfiguration().GetStorePassword();
        }

        /// <summary>
        /// Calls SetStorePassword directly, not the IfOpen variant that SetSourcePassword uses.
        /// </summary>
        public void SetSourceEncoding(string value)
        {
            try
            {
                this.session.GetConfiguration().SetStorePassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw store-type code; SourceFormatName translates it into a name.
        /// </summary>
        public int SourceFormat()
        {
            return this.session.GetConfiguration().GetStoreType();
        }

        /// <summary>
        /// Maps the store-type code to a name through a fixed table: codes 0 to 22 run in order
        /// from "USER" to "BCFKSBLOB", and 99 gives "AUTO". For example, code 2 gives "PFXFILE".
        /// Any other code, such as 23 or -1, throws a PgpException that the catch turns into
        /// CryptoException, so unknown codes reach callers as CryptoException.
        /// </summary>
        public string SourceFormatName()
        {
            string result;
            try
            {
                // Because the read through SourceFormat happens inside the try, a PgpException
                // from the getter itself is also wrapped here, unlike a direct call to
                // SourceFormat.
                int format = this.SourceFormat();
                switch (format)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    case 18:
                        result = "JWKFILE";
                        break;
                    case 19:
                        result = "JWKBLOB";
                        break;
                    case 20:
                        result = "SECURITY_KEY";
                        break;
                    case 21:
                        result = "BCFKSFILE";
                        break;
                    case 22:
                        result = "BCFKSBLOB";
                        break;
                    case 99:
                        result = "AUTO";
                        break;
                    default:
                        // For example, a stored code of 50 lands here with the message "The Enum
                        // value '50' is invalid."
                        throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            // Reached only after a case has assigned result, since the default case throws.
            return result;
        }

        /// <summary>
        /// This class does not check the int. A code outside the name table is stored if the
        /// configuration object accepts it, and SourceFormatName would then throw for it.
        /// </summary>
        public void SetSourceFormat(int value)
        {
            try
            {
                this.session.GetConfiguration().SetStoreType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Parses a store-type name into its code and stores it through SetSourceFormat. Null is
        /// rejected with its own message; other strings are upper-cased first, so matching ignores
        /// case.
        /// </summary>
        public void SetSourceFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // For example, "pemkey_blob" becomes "PEMKEY_BLOB" and selects code 7, while "pfx"
                // matches no case and reaches the default.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetSourceFormat(0);
                        return;
                    case "MACHINE":
                        this.SetSourceFormat(1);
                        return;
                    case "PFXFILE":
                        this.SetSourceFormat(2);
                        return;
                    case "PFXBLOB":
                        this.SetSourceFormat(3);
                        return;
                    case "JKSFILE":
                        this.SetSourceFormat(4);
                        return;
                    case "JKSBLOB":
                        this.SetSourceFormat(5);
                        return;
                    case "PEMKEY_FILE":
                        this.SetSourceFormat(6);
                        return;
                    case "PEMKEY_BLOB":
                        this.SetSourceFormat(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        this.SetSourceFormat(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        this.SetSourceFormat(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetSourceFormat(10);
                        return;
                    case "P7BFILE":
                        this.SetSourceFormat(11);
                        return;
                    case "P7BBLOB":
                        this.SetSourceFormat(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetSourceFormat(13);
                        return;
                    case "PPKFILE":
                        this.SetSourceFormat(14);
                        return;
                    case "PPKBLOB":
                        this.SetSourceFormat(15);
                        return;
                    case "XMLFILE":
                        this.SetSourceFormat(16);
                        return;
                    case "XMLBLOB":
                        this.SetSourceFormat(17);
                        return;
                    case "JWKFILE":
                        this.SetSourceFormat(18);
                        return;
                    case "JWKBLOB":
                        this.SetSourceFormat(19);
                        return;
                    case "SECURITY_KEY":
                        this.SetSourceFormat(20);
                        return;
                    case "BCFKSFILE":
                        this.SetSourceFormat(21);
                        return;
                    case "BCFKSBLOB":
                        this.SetSourceFormat(22);
                        return;
                    case "AUTO":
                        // The name "AUTO" maps to 99, outside the run from 0 to 22.
                        this.SetSourceFormat(99);
                        return;
                    default:
                        // The message quotes value as the caller gave it, not the upper-cased form
                        // used for matching.
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetSourceAlgorithm writes through SetKeyAlias; the two
        /// members reach different accessors.
        /// </summary>
        public string SourceAlgorithm()
        {
            return this.session.GetConfiguration().GetSubjectNameText();
        }

        /// <summary>
        /// Stores value through SetKeyAlias on the configuration object, with PgpException wrapped.
        /// </summary>
        public void SetSourceAlgorithm(string value)
        {
            try
            {
                this.session.GetConfiguration().SetKeyAlias(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetSubjectAltNames; read-only here.
        /// </summary>
        public string SourceKeyName()
        {
            return this.session.GetConfiguration().GetSubjectAltNames();
        }

        /// <summary>
        /// Returns GetSubjectKeyHash; read-only here.
        /// </summary>
        public string SourceKeyLabel()
        {
            return this.session.GetConfiguration().GetSubjectKeyHash();
        }

        /// <summary>
        /// Returns GetSubjectText; read-only here.
        /// </summary>
        public string SourceKeyFile()
        {
            return this.session.GetConfiguration().GetSubjectText();
        }

        /// <summary>
        /// Returns GetIssuerHash; read-only here.
        /// </summary>
        public string SourceKeyHash()
        {
            return this.session.GetConfiguration().GetIssuerHash();
        }

        /// <summary>
        /// SourceKeyId and SetSourceKeyId read and write the configuration object's key usage name.
        /// </summary>
        public string SourceKeyId()
        {
            return this.session.GetConfiguration().GetKeyUsageName();
        }

        public void SetSourceKeyId(string value)
        {
            try
            {
                this.session.GetConfiguration().SetKeyUsageName(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns the int from GetKeyUsageFlags; SetSourceKeySize writes it through
        /// SetKeyUsageFlags.
        /// </summary>
        public int SourceKeySize()
        {
            return this.session.GetConfiguration().GetKeyUsageFlags();
        }

        /// <summary>
        /// The int goes to SetKeyUsageFlags with no check in this class.
        /// </summary>
        public void SetSourceKeySize(int value)
        {
            try
            {
                this.session.GetConfiguration().SetKeyUsageFlags(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetSignatureAlgorithm; read-only here.
        /// </summary>
        public string SourceKeyCurve()
        {
            return this.session.GetConfiguration().GetSignatureAlgorithm();
        }

        /// <summary>
        /// From here to SetSessionBuffered, the Session* members act on the session itself rather
        /// than on a certificate. SessionKey reads GetRecordFile.
        /// </summary>
        public string SessionKey()
        {
            return this.session.GetRecordFile();
        }

        /// <summary>
        /// Writes through session.GetLength(value), the same call the constructor makes with an
        /// empty string; a PgpException is rethrown as CryptoException.
        /// </summary>
        public void SetSessionKey(string value)
        {
            try
            {
                this.session.GetLength(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetDataStream. SetSessionPath writes through SetDestination, which the constructor
        /// called with an empty string.
        /// </summary>
        public string SessionPath()
        {
            return this.session.GetDataStream();
        }

        /// <summary>
        /// Passes value unchanged to SetDestination.
        /// </summary>
        public void SetSessionPath(string value)
        {
            try
            {
                this.session.SetDestination(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads IsPlatformSecurityEnabled as a string; SetSessionUser writes through SetSsid.
        /// </summary>
        public string SessionUser()
        {
            return this.session.IsPlatformSecurityEnabled();
        }

        /// <summary>
        /// Passes value to SetSsid, whose start value from the constructor is an empty string.
        /// </summary>
        public void SetSessionUser(string value)
        {
            try
            {
                this.session.SetSsid(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetCompressFiles; SetSessionFlag writes through SetCompressFiles.
        /// </summary>
        public bool SessionFlag()
        {
            return this.session.GetCompressFiles();
        }

        public void SetSessionFlag(bool value)
        {
            try
            {
                this.session.SetCompressFiles(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reports session.IsConnected().
        /// </summary>
        public bool SessionActive()
        {
            return this.session.IsConnected();
        }

        /// <summary>
        /// Passes the bool straight to session.ConnectInternal. True and false go through the same
        /// call, and this class keeps no connection state of its own.
        /// </summary>
        public void SetSessionActive(bool value)
        {
            try
            {
                this.session.ConnectInternal(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads IsWindowsPlatform; SetSessionName writes through ParseIntLenient, which the
        /// constructor called with "./".
        /// </summary>
        public string SessionName()
        {
            return this.session.IsWindowsPlatform();
        }

        /// <summary>
        /// Passes value unchanged to ParseIntLenient.
        /// </summary>
        public void SetSessionName(string value)
        {
            try
            {
                this.session.ParseIntLenient(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw mode code from GetCharsetModeValue, which SessionCipher translates.
        /// </summary>
        public int SessionMode()
        {
            return this.session.GetCharsetModeValue();
        }

        /// <summary>
        /// Translates the mode code: 0 gives "3DES", 1 gives "AES", and any other code, for example
        /// 2, throws a PgpException that is rethrown as CryptoException.
        /// </summary>
        public string SessionCipher()
        {
            string result;
            try
            {
                int mode = this.SessionMode();
                switch (mode)
                {
                    case 0:
                        result = "3DES";
                        break;
                    case 1:
                        result = "AES";
                        break;
                    default:
                        throw new PgpException("The Enum value '" + mode.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            return result;
        }

        /// <summary>
        /// Stores the int through session.SetDelay with no range check here; SetSessionCipher calls
        /// this with 0 or 1.
        /// </summary>
        public void SetSessionMode(int value)
        {
            try
            {
                this.session.SetDelay(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Null is rejected. Otherwise the name is upper-cased, so "aes" and "AES" both select 1
        /// and "3des" selects 0. Any other string throws, wrapped as CryptoException.
        /// </summary>
        public void SetSessionCipher(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "3DES":
                        this.SetSessionMode(0);
                        return;
                    case "AES":
                        this.SetSessionMode(1);
                        return;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Hands null to SetProxySettings. The Proxy* members below dereference GetProxySettings()
        /// without a null check, so a settings object has to be present when they run.
        /// </summary>
        public void ClearSessionSecurity()
        {
            try
            {
                this.session.SetProxySettings(null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passes a new FirewallSettings built with no arguments to SetProxySettings.
        /// </summary>
        public void ResetSessionSecurity()
        {
            try
            {
                this.session.SetProxySettings(new FirewallSettings());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// ProxyEnabled and SetProxyEnabled read and write the settings object's auto-detect flag.
        /// </summary>
        public bool ProxyEnabled()
        {
            return this.session.GetProxySettings().IsAutoDetect();
        }

        public void SetProxyEnabled(bool value)
        {
            try
            {
                this.session.GetProxySettings().SetAutoDetect(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw firewall type code; ProxyKindName translates it.
        /// </summary>
        public int ProxyKind()
        {
            return this.session.GetProxySettings().GetFirewallType();
        }

        /// <summary>
        /// Codes 0 to 3 map to "NONE", "TUNNEL", "SOCKS4" and "SOCKS5", and 10 maps to "SOCKS4A".
        /// Codes 4 to 9 and any other value throw, wrapped as CryptoException. For example, 10
        /// gives "SOCKS4A" while 4 fails.
        /// </summary>
        public string ProxyKindName()
        {
            string result;
            try
            {
                int kind = this.ProxyKind();
                switch (kind)
                {
                    case 0:
                        result = "NONE";
                        break;
                    case 1:
                        result = "TUNNEL";
                        break;
                    case 2:
                        result = "SOCKS4";
                        break;
                    case 3:
                        result = "SOCKS5";
                        break;
                    case 10:
                        result = "SOCKS4A";
                        break;
                    default:
                        throw new PgpException("The Enum value '" + kind.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            return result;
        }

        /// <summary>
        /// Stores the int through SetFirewallType with no check here, so codes the name table lacks
        /// are not stopped in this class.
        /// </summary>
        public void SetProxyKind(int value)
        {
            try
            {
                this.session.GetProxySettings().SetFirewallType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Null is rejected, and upper-casing lets "socks4a" select 10. An unknown name throws with
        /// the caller's spelling in the message.
        /// </summary>
        public void SetProxyKindName(string value)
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
                        this.SetProxyKind(0);
                        return;
                    case "TUNNEL":
                        this.SetProxyKind(1);
                        return;
                    case "SOCKS4":
                        this.SetProxyKind(2);
                        return;
                    case "SOCKS5":
                        this.SetProxyKind(3);
                        return;
                    case "SOCKS4A":
                        this.SetProxyKind(10);
                        return;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// ProxyHost and SetProxyHost read and write the settings object's host.
        /// </summary>
        public string ProxyHost()
        {
            return this.session.GetProxySettings().GetHost();
        }

        public void SetProxyHost(string value)
        {
            try
            {
                this.session.GetProxySettings().SetHost(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetPassword of the proxy settings; SetProxyUser writes through SetPassword.
        /// </summary>
        public string ProxyUser()
        {
            return this.session.GetProxySettings().GetPassword();
        }

        public void SetProxyUser(string value)
        {
            try
            {
                this.session.GetProxySettings().SetPassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// ProxyPort and SetProxyPort read and write the port; the int is passed on with no range
        /// check in this class.
        /// </summary>
        public int ProxyPort()
        {
            return this.session.GetProxySettings().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try
            {
                this.session.GetProxySettings().SetPort(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetUser of the proxy settings; SetProxyPassword writes through SetUser.
        /// </summary>
        public string ProxyPassword()
        {
            return this.session.GetProxySettings().GetUser();
        }

        public void SetProxyPassword(string value)
        {
            try
            {
                this.session.GetProxySettings().SetUser(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetLocalHost; SetSessionTimeoutText writes through SetLocalHost.
        /// </summary>
        public string SessionTimeoutText()
        {
            return this.session.GetLocalHost();
        }

        public void SetSessionTimeoutText(string value)
        {
            try
            {
                this.session.SetLocalHost(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetMaxRecordSize. SetSessionTimeout writes through SetMaxRecordSize, which the
        /// constructor called with 0.
        /// </summary>
        public int SessionTimeout()
        {
            return this.session.GetMaxRecordSize();
        }

        public void SetSessionTimeout(int value)
        {
            try
            {
                this.session.SetMaxRecordSize(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetOverwrite. SetSessionBuffered writes through SetOverwrite, which the
        /// constructor called with false.
        /// </summary>
        public bool SessionBuffered()
        {
            return this.session.GetOverwrite();
        }

        public void SetSessionBuffered(bool value)
        {
            try
            {
                this.session.SetOverwrite(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The SessionTrailer members manage the session's recipient certificate slot and mirror
        /// the SendRequest family: null clears it, no arguments installs a blank object, and each
        /// other overload picks a CertificateManager2 constructor. The Target* members work on the
        /// object that GetRecipientCertificate returns.
        /// </summary>
        public void ClearSessionTrailer()
        {
            try
            {
                this.session.SetRecipientCertificate(null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments in the recipient slot.
        /// </summary>
        public void ResetSessionTrailer()
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The string goes to the constructor unchanged.
        /// </summary>
        public void SetSessionTrailer(string encoded)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(encoded));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Clones the bytes before building the certificate; null stays null.
        /// </summary>
        public void SetSessionTrailer(byte[] encoded)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The store, password and subject strings are passed unchanged.
        /// </summary>
        public void SetSessionTrailer(int storeType, string store, string password, string subject)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Adds an options string, also passed unchanged.
        /// </summary>
        public void SetSessionTrailer(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, store, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Encoded bytes are cloned before they reach the constructor.
        /// </summary>
        public void SetSessionTrailer(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Store bytes are cloned, and the strings are passed as given.
        /// </summary>
        public void SetSessionTrailer(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Store bytes are cloned, and the subject and options strings are passed as given.
        /// </summary>
        public void SetSessionTrailer(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Both arrays are cloned separately, each keeping null as null.
        /// </summary>
        public void SetSessionTrailer(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetRecipientCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The Target* getters dereference GetRecipientCertificate() directly and are not wrapped,
        /// so a PgpException or NullReferenceException reaches the caller as is.
        /// </summary>
        public string TargetValueText()
        {
            return this.session.GetRecipientCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes of the recipient object without copying.
        /// </summary>
        public byte[] TargetValueBytes()
        {
            return this.session.GetRecipientCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones value before SetKeyData on the recipient object.
        /// </summary>
        public void SetTargetValueBytes(byte[] value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passes the range to StringHelper.CopyRange; there is no range or null check here.
        /// </summary>
        public void SetTargetValueSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// StringHelper.GetBytes converts value before it is stored as key data.
        /// </summary>
        public void SetTargetValueText(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetNotBefore of the recipient object; TargetValueText returns GetNotAfter.
        /// </summary>
        public string TargetLabel()
        {
            return this.session.GetRecipientCertificate().GetNotBefore();
        }

        /// <summary>
        /// TargetTitle and SetTargetTitle read and write the recipient object's extended key usage.
        /// </summary>
        public string TargetTitle()
        {
            return this.session.GetRecipientCertificate().GetExtKeyUsage();
        }

        public void SetTargetTitle(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetMd5Fingerprint of the recipient object; read-only here.
        /// </summary>
        public string TargetOwner()
        {
            return this.session.GetRecipientCertificate().GetMd5Fingerprint();
        }

        public string TargetComment()
        {
            return this.session.GetRecipientCertificate().GetCommonName();
        }

        public string TargetLocation()
        {
            return this.session.GetRecipientCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey of the recipient object.
        /// </summary>
        public bool TargetIsEnabled()
        {
            return this.session.GetRecipientCertificate().HasPrivateKey();
        }

        public string TargetIssuer()
        {
            return this.session.GetRecipientCertificate().GetPrivateKeyInfo();
        }

        public string TargetSubject()
        {
            return this.session.GetRecipientCertificate().GetPrivateKeyExportXml();
        }

        public string TargetPassword()
        {
            return this.session.GetRecipientCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, while SetTargetEncoding uses SetStorePassword.
        /// </summary>
        public void SetTargetPassword(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetVersion of the recipient object.
        /// </summary>
        public int TargetRevision()
        {
            return this.session.GetRecipientCertificate().GetVersion();
        }

        public string TargetThumbprint()
        {
            return this.session.GetRecipientCertificate().GetSerialNumber();
        }

        public string TargetSerial()
        {
            return this.session.GetRecipientCertificate().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData of the recipient object without copying.
        /// </summary>
        public byte[] TargetRawData()
        {
            return this.session.GetRecipientCertificate().GetCertData();
        }

        /// <summary>
        /// Clones value before SetCertData; null stays null.
        /// </summary>
        public void SetTargetRawData(byte[] value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Stores the result of StringHelper.CopyRange as certificate data, with no checks here.
        /// </summary>
        public void SetTargetRawSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetRecipientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes and stores it as certificate data.
        /// </summary>
        public void SetTargetRawText(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetStorePassword of the recipient object.
        /// </summary>
        public string TargetEncoding()
        {
            return this.session.GetRecipientCertificate().GetStorePassword();
        }

        /// <summary>
        /// Calls SetStorePassword directly, not the IfOpen variant.
        /// </summary>
        public void SetTargetEncoding(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetStorePassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw store-type code of the recipient object; TargetFormatName translates it.
        /// </summary>
        public int TargetFormat()
        {
            return this.session.GetRecipientCertificate().GetStoreType();
        }

        /// <summary>
        /// Uses the same store-type table as SourceFormatName. For example, code 5 gives "JKSBLOB"
        /// and 99 gives "AUTO", while 23 to 98 and negative codes throw and are wrapped.
        /// </summary>
        public string TargetFormatName()
        {
            string result;
            try
            {
                int format = this.TargetFormat();
                switch (format)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    case 18:
                        result = "JWKFILE";
                        break;
                    case 19:
                        result = "JWKBLOB";
                        break;
                    case 20:
                        result = "SECURITY_KEY";
                        break;
                    case 21:
                        result = "BCFKSFILE";
                        break;
                    case 22:
                        result = "BCFKSBLOB";
                        break;
                    case 99:
                        result = "AUTO";
                        break;
                    default:
                        throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            return result;
        }

        /// <summary>
        /// Stores the int through SetStoreType with no check in this class.
        /// </summary>
        public void SetTargetFormat(int value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetStoreType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Null is rejected, and the name is upper-cased before matching, as in
        /// SetSourceFormatName.
        /// </summary>
        public void SetTargetFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // For example, "jwkfile" selects 18 and "Auto" selects 99.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetTargetFormat(0);
                        return;
                    case "MACHINE":
                        this.SetTargetFormat(1);
                        return;
                    case "PFXFILE":
                        this.SetTargetFormat(2);
                        return;
                    case "PFXBLOB":
                        this.SetTargetFormat(3);
                        return;
                    case "JKSFILE":
                        this.SetTargetFormat(4);
                        return;
                    case "JKSBLOB":
                        this.SetTargetFormat(5);
                        return;
                    case "PEMKEY_FILE":
                        this.SetTargetFormat(6);
                        return;
                    case "PEMKEY_BLOB":
                        this.SetTargetFormat(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        this.SetTargetFormat(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        this.SetTargetFormat(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetTargetFormat(10);
                        return;
                    case "P7BFILE":
                        this.SetTargetFormat(11);
                        return;
                    case "P7BBLOB":
                        this.SetTargetFormat(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetTargetFormat(13);
                        return;
                    case "PPKFILE":
                        this.SetTargetFormat(14);
                        return;
                    case "PPKBLOB":
                        this.SetTargetFormat(15);
                        return;
                    case "XMLFILE":
                        this.SetTargetFormat(16);
                        return;
                    case "XMLBLOB":
                        this.SetTargetFormat(17);
                        return;
                    case "JWKFILE":
                        this.SetTargetFormat(18);
                        return;
                    case "JWKBLOB":
                        this.SetTargetFormat(19);
                        return;
                    case "SECURITY_KEY":
                        this.SetTargetFormat(20);
                        return;
                    case "BCFKSFILE":
                        this.SetTargetFormat(21);
                        return;
                    case "BCFKSBLOB":
                        this.SetTargetFormat(22);
                        return;
                    case "AUTO":
                        this.SetTargetFormat(99);
                        return;
                    default:
                        // The message keeps the caller's original spelling.
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetTargetAlgorithm writes through SetKeyAlias.
        /// </summary>
        public string TargetAlgorithm()
        {
            return this.session.GetRecipientCertificate().GetSubjectNameText();
        }

        public void SetTargetAlgorithm(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyAlias(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetSubjectAltNames; read-only here.
        /// </summary>
        public string TargetKeyName()
        {
            return this.session.GetRecipientCertificate().GetSubjectAltNames();
        }

        public string TargetKeyLabel()
        {
            return this.session.GetRecipientCertificate().GetSubjectKeyHash();
        }

        public string TargetKeyFile()
        {
            return this.session.GetRecipientCertificate().GetSubjectText();
        }

        public string TargetKeyHash()
        {
            return this.session.GetRecipientCertificate().GetIssuerHash();
        }

        /// <summary>
        /// TargetKeyId and SetTargetKeyId read and write the recipient object's key usage name.
        /// </summary>
        public string TargetKeyId()
        {
            return this.session.GetRecipientCertificate().GetKeyUsageName();
        }

        public void SetTargetKeyId(string value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyUsageName(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// TargetKeySize and SetTargetKeySize read and write the key usage flags as an int.
        /// </summary>
        public int TargetKeySize()
        {
            return this.session.GetRecipientCertificate().GetKeyUsageFlags();
        }

        public void SetTargetKeySize(int value)
        {
            try
            {
                this.session.GetRecipientCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetSignatureAlgorithm; read-only here.
        /// </summary>
        public string TargetKeyCurve()
        {
            return this.session.GetRecipientCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads GetRemoteHost. SetSessionKeyHint writes through SetRemoteHost, which the
        /// constructor called with an empty string.
        /// </summary>
        public string SessionKeyHint()
        {
            return this.session.GetRemoteHost();
        }

        public void SetSessionKeyHint(string value)
        {
            try
            {
                this.session.SetRemoteHost(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Remote port pair. The int is passed on with no range check in this class, so 0 or 70000
        /// reach SetRemotePort as given.
        /// </summary>
        public int SessionIndex()
        {
            return this.session.GetRemotePort();
        }

        public void SetSessionIndex(int value)
        {
            try
            {
                this.session.SetRemotePort(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSecureAuthentication; SetSessionLocked writes through SetSecureAuthentication.
        /// </summary>
        public bool SessionLocked()
        {
            return this.session.GetSecureAuthentication();
        }

        public void SetSessionLocked(bool value)
        {
            try
            {
                this.session.SetSecureAuthentication(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetExpectedPassword. SetSessionAlias writes through SetExpectedPassword, which the
        /// constructor called with an empty string.
        /// </summary>
        public string SessionAlias()
        {
            return this.session.GetExpectedPassword();
        }

        public void SetSessionAlias(string value)
        {
            try
            {
                this.session.SetExpectedPassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSfid. SetSessionTag writes through SetSfid, which the constructor called with
        /// an empty string.
        /// </summary>
        public string SessionTag()
        {
            return this.session.GetSfid();
        }

        public void SetSessionTag(string value)
        {
            try
            {
                this.session.SetSfid(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetExpectedSsid. SetSessionRegion writes through SetExpectedSsid, which the
        /// constructor called with an empty string.
        /// </summary>
        public string SessionRegion()
        {
            return this.session.GetExpectedSsid();
        }

        public void SetSessionRegion(string value)
        {
            try
            {
                this.session.SetExpectedSsid(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSignReceipt; SetSessionVerified writes through SetSignReceipt.
        /// </summary>
        public bool SessionVerified()
        {
            return this.session.GetSignReceipt();
        }

        public void SetSessionVerified(bool value)
        {
            try
            {
                this.session.SetSignReceipt(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passing null to SetTrustedCertificate clears the session certificate that the Filter*
        /// members read through GetTrustedCertificate().
        /// </summary>
        public void ClearSessionFilter()
        {
            try
            {
                this.session.SetTrustedCertificate(null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Installs an empty certificate through SetTrustedCertificate so its fields can be filled
        /// in one at a time through SetFilter*.
        /// </summary>
        public void ResetSessionFilter()
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Builds the trusted-slot certificate from the string unchanged.
        /// </summary>
        public void SetSessionFilter(string encoded)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(encoded));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Clones the bytes first; null stays null.
        /// </summary>
        public void SetSessionFilter(byte[] encoded)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The remaining SetSessionFilter overloads match the SendRequest family argument for
        /// argument, with every byte array cloned and null kept as null.
        /// </summary>
        public void SetSessionFilter(int storeType, string store, string password, string subject)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetSessionFilter(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetSessionFilter(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetSessionFilter(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetSessionFilter(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetSessionFilter(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetTrustedCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The Filter* members act on session.GetTrustedCertificate(). The only certificate seen
        /// here being installed is the one passed to SetTrustedCertificate. Each member
        /// dereferences GetTrustedCertificate() directly, so a cleared certificate gives a
        /// NullReferenceException.
        /// </summary>
        public string FilterValueText()
        {
            return this.session.GetTrustedCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes without copying.
        /// </summary>
        public byte[] FilterValueBytes()
        {
            return this.session.GetTrustedCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones value before SetKeyData.
        /// </summary>
        public void SetFilterValueBytes(byte[] value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passes the range to StringHelper.CopyRange with no checks here.
        /// </summary>
        public void SetFilterValueSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes before storing it as key data.
        /// </summary>
        public void SetFilterValueText(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetNotBefore; FilterValueText returns GetNotAfter.
        /// </summary>
        public string FilterLabel()
        {
            return this.session.GetTrustedCertificate().GetNotBefore();
        }

        public string FilterTitle()
        {
            return this.session.GetTrustedCertificate().GetExtKeyUsage();
        }

        public void SetFilterTitle(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetMd5Fingerprint; read-only here.
        /// </summary>
        public string FilterOwner()
        {
            return this.session.GetTrustedCertificate().GetMd5Fingerprint();
        }

        public string FilterComment()
        {
            return this.session.GetTrustedCertificate().GetCommonName();
        }

        public string FilterLocation()
        {
            return this.session.GetTrustedCertificate().GetPrivateKeyExport();
        }

        /// <summary>
        /// Reports HasPrivateKey of the trusted object.
        /// </summary>
        public bool FilterIsEnabled()
        {
            return this.session.GetTrustedCertificate().HasPrivateKey();
        }

        public string FilterIssuer()
        {
            return this.session.GetTrustedCertificate().GetPrivateKeyInfo();
        }

        public string FilterSubject()
        {
            return this.session.GetTrustedCertificate().GetPrivateKeyExportXml();
        }

        public string FilterPassword()
        {
            return this.session.GetTrustedCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, while SetFilterEncoding uses SetStorePassword.
        /// </summary>
        public void SetFilterPassword(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public int FilterRevision()
        {
            return this.session.GetTrustedCertificate().GetVersion();
        }

        public string FilterThumbprint()
        {
            return this.session.GetTrustedCertificate().GetSerialNumber();
        }

        public string FilterSerial()
        {
            return this.session.GetTrustedCertificate().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData without copying.
        /// </summary>
        public byte[] FilterRawData()
        {
            return this.session.GetTrustedCertificate().GetCertData();
        }

        /// <summary>
        /// Clones value before SetCertData.
        /// </summary>
        public void SetFilterRawData(byte[] value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Stores the result of StringHelper.CopyRange as certificate data.
        /// </summary>
        public void SetFilterRawSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetTrustedCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes and stores it as certificate data.
        /// </summary>
        public void SetFilterRawText(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string FilterEncoding()
        {
            return this.session.GetTrustedCertificate().GetStorePassword();
        }

        /// <summary>
        /// Calls SetStorePassword directly.
        /// </summary>
        public void SetFilterEncoding(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetStorePassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw store-type code of the trusted object.
        /// </summary>
        public int FilterFormat()
        {
            return this.session.GetTrustedCertificate().GetStoreType();
        }

        /// <summary>
        /// This is the third copy of the store-type table; code 13, for example, gives
        /// "SSHPUBLIC_KEY_FILE". The Source, Target, Filter and Server name tables and their
        /// parsers should change together when a code is added.
        /// </summary>
        public string FilterFormatName()
        {
            string result;
            try
            {
                int format = this.FilterFormat();
                switch (format)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    case 18:
                        result = "JWKFILE";
                        break;
                    case 19:
                        result = "JWKBLOB";
                        break;
                    case 20:
                        result = "SECURITY_KEY";
                        break;
                    case 21:
                        result = "BCFKSFILE";
                        break;
                    case 22:
                        result = "BCFKSBLOB";
                        break;
                    case 99:
                        result = "AUTO";
                        break;
                    default:
                        throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            return result;
        }

        /// <summary>
        /// Stores the int through SetStoreType with no check here.
        /// </summary>
        public void SetFilterFormat(int value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetStoreType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Null is rejected, and other names are upper-cased before matching.
        /// </summary>
        public void SetFilterFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // For example, "xmlblob" selects 17, while an empty string matches nothing and
                // throws, wrapped as CryptoException.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetFilterFormat(0);
                        return;
                    case "MACHINE":
                        this.SetFilterFormat(1);
                        return;
                    case "PFXFILE":
                        this.SetFilterFormat(2);
                        return;
                    case "PFXBLOB":
                        this.SetFilterFormat(3);
                        return;
                    case "JKSFILE":
                        this.SetFilterFormat(4);
                        return;
                    case "JKSBLOB":
                        this.SetFilterFormat(5);
                        return;
                    case "PEMKEY_FILE":
                        this.SetFilterFormat(6);
                        return;
                    case "PEMKEY_BLOB":
                        this.SetFilterFormat(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        this.SetFilterFormat(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        this.SetFilterFormat(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetFilterFormat(10);
                        return;
                    case "P7BFILE":
                        this.SetFilterFormat(11);
                        return;
                    case "P7BBLOB":
                        this.SetFilterFormat(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetFilterFormat(13);
                        return;
                    case "PPKFILE":
                        this.SetFilterFormat(14);
                        return;
                    case "PPKBLOB":
                        this.SetFilterFormat(15);
                        return;
                    case "XMLFILE":
                        this.SetFilterFormat(16);
                        return;
                    case "XMLBLOB":
                        this.SetFilterFormat(17);
                        return;
                    case "JWKFILE":
                        this.SetFilterFormat(18);
                        return;
                    case "JWKBLOB":
                        this.SetFilterFormat(19);
                        return;
                    case "SECURITY_KEY":
                        this.SetFilterFormat(20);
                        return;
                    case "BCFKSFILE":
                        this.SetFilterFormat(21);
                        return;
                    case "BCFKSBLOB":
                        this.SetFilterFormat(22);
                        return;
                    case "AUTO":
                        this.SetFilterFormat(99);
                        return;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetFilterAlgorithm writes through SetKeyAlias.
        /// </summary>
        public string FilterAlgorithm()
        {
            return this.session.GetTrustedCertificate().GetSubjectNameText();
        }

        public void SetFilterAlgorithm(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyAlias(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string FilterKeyName()
        {
            return this.session.GetTrustedCertificate().GetSubjectAltNames();
        }

        public string FilterKeyLabel()
        {
            return this.session.GetTrustedCertificate().GetSubjectKeyHash();
        }

        public string FilterKeyFile()
        {
            return this.session.GetTrustedCertificate().GetSubjectText();
        }

        public string FilterKeyHash()
        {
            return this.session.GetTrustedCertificate().GetIssuerHash();
        }

        public string FilterKeyId()
        {
            return this.session.GetTrustedCertificate().GetKeyUsageName();
        }

        public void SetFilterKeyId(string value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyUsageName(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// FilterKeySize and SetFilterKeySize read and write the key usage flags.
        /// </summary>
        public int FilterKeySize()
        {
            return this.session.GetTrustedCertificate().GetKeyUsageFlags();
        }

        public void SetFilterKeySize(int value)
        {
            try
            {
                this.session.GetTrustedCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns GetSignatureAlgorithm; read-only here.
        /// </summary>
        public string FilterKeyCurve()
        {
            return this.session.GetTrustedCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// The ServerCertificate members manage the session's server certificate slot in the same
        /// way as the other slots: null clears it, no arguments installs a blank object, and the
        /// other overloads pick a CertificateManager2 constructor. The Server* members work on the
        /// object that GetServerCertificate returns.
        /// </summary>
        public void ClearServerCertificate()
        {
            try
            {
                this.session.SetServerCertificate(null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Installs a CertificateManager2 built with no arguments.
        /// </summary>
        public void ResetServerCertificate()
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The string goes to the constructor unchanged.
        /// </summary>
        public void SetServerCertificate(string encoded)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(encoded));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Clones the bytes; null stays null.
        /// </summary>
        public void SetServerCertificate(byte[] encoded)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The overloads from here on match SendRequest argument for argument, cloning every byte
        /// array.
        /// </summary>
        public void SetServerCertificate(int storeType, string store, string password, string subject)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerCertificate(int storeType, string store, string password, string subject, string options)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerCertificate(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerCertificate(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerCertificate(int storeType, byte[] store, string password, string subject, string options)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerCertificate(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.session.SetServerCertificate(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// The Server* getters dereference GetServerCertificate() directly and are not wrapped.
        /// </summary>
        public string ServerValueText()
        {
            return this.session.GetServerCertificate().GetNotAfter();
        }

        /// <summary>
        /// Returns GetPublicBytes without copying.
        /// </summary>
        public byte[] ServerValueBytes()
        {
            return this.session.GetServerCertificate().GetPublicBytes();
        }

        /// <summary>
        /// Clones value before SetKeyData.
        /// </summary>
        public void SetServerValueBytes(byte[] value)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Stores the result of StringHelper.CopyRange as key data, with no checks here.
        /// </summary>
        public void SetServerValueSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes before storing it.
        /// </summary>
        public void SetServerValueText(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string ServerLabel()
        {
            return this.session.GetServerCertificate().GetNotBefore();
        }

        public string ServerTitle()
        {
            return this.session.GetServerCertificate().GetExtKeyUsage();
        }

        public void SetServerTitle(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetExtKeyUsage(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string ServerOwner()
        {
            return this.session.GetServerCertificate().GetMd5Fingerprint();
        }

        public string ServerComment()
        {
            return this.session.GetServerCertificate().GetCommonName();
        }

        public string ServerLocation()
        {
            return this.session.GetServerCertificate().GetPrivateKeyExport();
        }

        public bool ServerIsEnabled()
        {
            return this.session.GetServerCertificate().HasPrivateKey();
        }

        public string ServerIssuer()
        {
            return this.session.GetServerCertificate().GetPrivateKeyInfo();
        }

        public string ServerSubject()
        {
            return this.session.GetServerCertificate().GetPrivateKeyExportXml();
        }

        public string ServerPassword()
        {
            return this.session.GetServerCertificate().GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, while SetServerEncoding uses SetStorePassword.
        /// </summary>
        public void SetServerPassword(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetStorePasswordIfOpen(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public int ServerRevision()
        {
            return this.session.GetServerCertificate().GetVersion();
        }

        public string ServerThumbprint()
        {
            return this.session.GetServerCertificate().GetSerialNumber();
        }

        public string ServerSerial()
        {
            return this.session.GetServerCertificate().GetSignature();
        }

        /// <summary>
        /// Returns GetCertData without copying.
        /// </summary>
        public byte[] ServerRawData()
        {
            return this.session.GetServerCertificate().GetCertData();
        }

        /// <summary>
        /// Clones value before SetCertData.
        /// </summary>
        public void SetServerRawData(byte[] value)
        {
            try
            {
                this.session.GetServerCertificate().SetCertData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerRawSegment(byte[] data, int offset, int length)
        {
            try
            {
                this.session.GetServerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetServerRawText(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string ServerEncoding()
        {
            return this.session.GetServerCertificate().GetStorePassword();
        }

        /// <summary>
        /// Calls SetStorePassword directly.
        /// </summary>
        public void SetServerEncoding(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetStorePassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Raw store-type code of the server object.
        /// </summary>
        public int ServerFormat()
        {
            return this.session.GetServerCertificate().GetStoreType();
        }

        /// <summary>
        /// Same table as the other FormatName members; code 0 gives "USER" and 1 gives "MACHINE".
        /// </summary>
        public string ServerFormatName()
        {
            string result;
            try
            {
                int format = this.ServerFormat();
                switch (format)
                {
                    case 0:
                        result = "USER";
                        break;
                    case 1:
                        result = "MACHINE";
                        break;
                    case 2:
                        result = "PFXFILE";
                        break;
                    case 3:
                        result = "PFXBLOB";
                        break;
                    case 4:
                        result = "JKSFILE";
                        break;
                    case 5:
                        result = "JKSBLOB";
                        break;
                    case 6:
                        result = "PEMKEY_FILE";
                        break;
                    case 7:
                        result = "PEMKEY_BLOB";
                        break;
                    case 8:
                        result = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        result = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        result = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        result = "P7BFILE";
                        break;
                    case 12:
                        result = "P7BBLOB";
                        break;
                    case 13:
                        result = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        result = "PPKFILE";
                        break;
                    case 15:
                        result = "PPKBLOB";
                        break;
                    case 16:
                        result = "XMLFILE";
                        break;
                    case 17:
                        result = "XMLBLOB";
                        break;
                    case 18:
                        result = "JWKFILE";
                        break;
                    case 19:
                        result = "JWKBLOB";
                        break;
                    case 20:
                        result = "SECURITY_KEY";
                        break;
                    case 21:
                        result = "BCFKSFILE";
                        break;
                    case 22:
                        result = "BCFKSBLOB";
                        break;
                    case 99:
                        result = "AUTO";
                        break;
                    default:
                        throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
            return result;
        }

        /// <summary>
        /// Stores the int through SetStoreType with no check here.
        /// </summary>
        public void SetServerFormat(int value)
        {
            try
            {
                this.session.GetServerCertificate().SetStoreType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Null is rejected, and the name is upper-cased, so matching ignores case.
        /// </summary>
        public void SetServerFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                // For example, "bcfksfile" selects 21.
                switch (value.ToUpper())
                {
                    case "USER":
                        this.SetServerFormat(0);
                        return;
                    case "MACHINE":
                        this.SetServerFormat(1);
                        return;
                    case "PFXFILE":
                        this.SetServerFormat(2);
                        return;
                    case "PFXBLOB":
                        this.SetServerFormat(3);
                        return;
                    case "JKSFILE":
                        this.SetServerFormat(4);
                        return;
                    case "JKSBLOB":
                        this.SetServerFormat(5);
                        return;
                    case "PEMKEY_FILE":
                        this.SetServerFormat(6);
                        return;
                    case "PEMKEY_BLOB":
                        this.SetServerFormat(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        this.SetServerFormat(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        this.SetServerFormat(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        this.SetServerFormat(10);
                        return;
                    case "P7BFILE":
                        this.SetServerFormat(11);
                        return;
                    case "P7BBLOB":
                        this.SetServerFormat(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        this.SetServerFormat(13);
                        return;
                    case "PPKFILE":
                        this.SetServerFormat(14);
                        return;
                    case "PPKBLOB":
                        this.SetServerFormat(15);
                        return;
                    case "XMLFILE":
                        this.SetServerFormat(16);
                        return;
                    case "XMLBLOB":
                        this.SetServerFormat(17);
                        return;
                    case "JWKFILE":
                        this.SetServerFormat(18);
                        return;
                    case "JWKBLOB":
                        this.SetServerFormat(19);
                        return;
                    case "SECURITY_KEY":
                        this.SetServerFormat(20);
                        return;
                    case "BCFKSFILE":
                        this.SetServerFormat(21);
                        return;
                    case "BCFKSBLOB":
                        this.SetServerFormat(22);
                        return;
                    case "AUTO":
                        this.SetServerFormat(99);
                        return;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Reads GetSubjectNameText, while SetServerAlgorithm writes through SetKeyAlias.
        /// </summary>
        public string ServerAlgorithm()
        {
            return this.session.GetServerCertificate().GetSubjectNameText();
        }

        public void SetServerAlgorithm(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyAlias(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string ServerKeyName()
        {
            return this.session.GetServerCertificate().GetSubjectAltNames();
        }

        public string ServerKeyLabel()
        {
            return this.session.GetServerCertificate().GetSubjectKeyHash();
        }

        public string ServerKeyFile()
        {
            return this.session.GetServerCertificate().GetSubjectText();
        }

        public string ServerKeyHash()
        {
            return this.session.GetServerCertificate().GetIssuerHash();
        }

        public string ServerKeyId()
        {
            return this.session.GetServerCertificate().GetKeyUsageName();
        }

        public void SetServerKeyId(string value)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyUsageName(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// ServerKeySize and SetServerKeySize read and write the key usage flags.
        /// </summary>
        public int ServerKeySize()
        {
            return this.session.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetServerKeySize(int value)
        {
            try
            {
                this.session.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string ServerKeyCurve()
        {
            return this.session.GetServerCertificate().GetSignatureAlgorithm();
        }

        /// <summary>
        /// Reads GetTimeoutSeconds; the constructor called SetTimeoutSeconds with 60.
        /// </summary>
        public int TimeoutSeconds()
        {
            return this.session.GetTimeoutSeconds();
        }

        /// <summary>
        /// The int goes to session.SetTimeoutSeconds with no range check here.
        /// </summary>
        public void SetTimeoutSeconds(int value)
        {
            try
            {
                this.session.SetTimeoutSeconds(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Removes the entry at index from the certificate store. None of the store-editing members
        /// has a try block, so their exceptions, including any PgpException from a
        /// CertificateManager2 constructor, reach the caller unwrapped.
        /// </summary>
        public void RemoveTrustedCertificate(int index)
        {
            this.session.GetCertificateStore().RemoveAt(index);
        }

        /// <summary>
        /// Empties the whole store in one call.
        /// </summary>
        public void ClearTrustedCertificates()
        {
            this.session.GetCertificateStore().Clear();
        }

        /// <summary>
        /// Appends a blank CertificateManager2, which the SetTrusted* members can then fill in by
        /// index.
        /// </summary>
        public void AddTrustedCertificate()
        {
            this.session.GetCertificateStore().Add(new CertificateManager2());
        }

        /// <summary>
        /// Appends a certificate built from the string; a failure in the constructor is not
        /// wrapped.
        /// </summary>
        public void AddTrustedCertificate(string encoded)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(encoded));
        }

        /// <summary>
        /// Clones the bytes before building the entry; null stays null.
        /// </summary>
        public void AddTrustedCertificate(byte[] encoded)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2((encoded != null) ? ((byte[])encoded.Clone()) : null));
        }

        /// <summary>
        /// The overloads from here on mirror SendRequest, appending the new entry instead of
        /// filling a slot.
        /// </summary>
        public void AddTrustedCertificate(int storeType, string store, string password, string subject)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, store, password, subject));
        }

        public void AddTrustedCertificate(int storeType, string store, string password, string subject, string options)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, store, password, subject, options));
        }

        public void AddTrustedCertificate(int storeType, string store, string password, byte[] encoded)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, store, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
        }

        /// <summary>
        /// Store bytes are cloned before the entry is built.
        /// </summary>
        public void AddTrustedCertificate(int storeType, byte[] store, string password, string subject)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject));
        }

        public void AddTrustedCertificate(int storeType, byte[] store, string password, string subject, string options)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, subject, options));
        }

        /// <summary>
        /// Both arrays are cloned separately before the entry is built.
        /// </summary>
        public void AddTrustedCertificate(int storeType, byte[] store, string password, byte[] encoded)
        {
            this.session.GetCertificateStore().Add(new CertificateManager2(storeType, (store != null) ? ((byte[])store.Clone()) : null, password, (encoded != null) ? ((byte[])encoded.Clone()) : null));
        }

        /// <summary>
        /// Count of the store; indices accepted by the Trusted* members run from 0 to this value
        /// minus one.
        /// </summary>
        public int TrustedCertificateCount()
        {
            return session.GetCertificateStore().Count;
        }

        /// <summary>
        /// Each Trusted* member fetches the entry by index and casts it to CertificateManager2, so
        /// an entry of another type would fail with InvalidCastException. The getters are
        /// unwrapped; the setters wrap only PgpException.
        /// </summary>
        public string TrustedValueText(int index)
        {
            return ((CertificateManager2)this.session.GetCertificateStore()[index]).GetNotAfter();
        }

        public byte[] TrustedValueBytes(int index)
        {
            return ((CertificateManager2)this.session.GetCertificateStore()[index]).GetPublicBytes();
        }

        /// <summary>
        /// Decodes the entry's public bytes to text with TextEncoder.GetString, using the encoding
        /// name the session reports. The call sits inside a try, so a PgpException surfaces as
        /// CryptoException.
        /// </summary>
        public string TrustedValueEncoded(int index)
        {
            try
            {
                return TextEncoder.GetString(((CertificateManager2)this.session.GetCertificateStore()[index]).GetPublicBytes(), this.session.GetEncodingName());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Clones value and stores it as the entry's key data.
        /// </summary>
        public void SetTrustedValueBytes(int index, byte[] value)
        {
            try
            {
                ((CertificateManager2)this.session.GetCertificateStore()[index]).SetKeyData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Stores the result of StringHelper.CopyRange as the entry's key data.
        /// </summary>
        public void SetTrustedValueSegment(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateManager2)this.session.GetCertificateStore()[index]).SetKeyData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Converts value with StringHelper.GetBytes before storing it on the entry.
        /// </summary>
        public void SetTrustedValueText(int index, string value)
        {
            try
            {
                ((CertificateManager2)this.session.GetCertificateStore()[index]).SetKeyData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string TrustedLabel(int index)
        {
            return ((CertificateManager2)this.session.GetCertificateStore()[index]).GetNotBefore();
        }

        public string TrustedTitle(int index)
        {
            return ((CertificateManager2)this.session.GetCertificateStore()[index]).GetExtKeyUsage();
        }

        public void SetTrustedTitle(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetExtKeyUsage(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string TrustedOwner(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetMd5Fingerprint();
        }

        public string TrustedComment(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetCommonName();
        }

        public string TrustedLocation(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetPrivateKeyExport();
        }

        public bool TrustedIsEnabled(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).HasPrivateKey();
        }

        public string TrustedIssuer(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetPrivateKeyInfo();
        }

        public string TrustedSubject(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetPrivateKeyExportXml();
        }

        public string TrustedPassword(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetKeyAlgorithmName();
        }

        /// <summary>
        /// Uses SetStorePasswordIfOpen, while SetTrustedEncoding uses SetStorePassword.
        /// </summary>
        public void SetTrustedPassword(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetStorePasswordIfOpen(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public int TrustedRevision(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetVersion();
        }

        public string TrustedThumbprint(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSerialNumber();
        }

        public string TrustedSerial(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSignature();
        }

        /// <summary>
        /// Returns the entry's GetCertData without copying.
        /// </summary>
        public byte[] TrustedRawData(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetCertData();
        }

        /// <summary>
        /// Decodes like TrustedValueEncoded, but from GetCertData rather than GetPublicBytes.
        /// </summary>
        public string TrustedRawText(int index)
        {
            try
            {
                return TextEncoder.GetString(((CertificateManager2)session.GetCertificateStore()[index]).GetCertData(), session.GetEncodingName());
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetTrustedRawData(int index, byte[] value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetCertData((value != null) ? ((byte[])value.Clone()) : null);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetTrustedRawSegment(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetCertData(StringHelper.CopyRange(data, offset, length));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public void SetTrustedRawText(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetCertData(StringHelper.GetBytes(value));
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string TrustedEncoding(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetStorePassword();
        }

        /// <summary>
        /// Calls SetStorePassword on the entry directly.
        /// </summary>
        public void SetTrustedEncoding(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetStorePassword(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public int TrustedFormat(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetStoreType();
        }

        /// <summary>
        /// Stores the raw store-type code on the entry with no range check in this class.
        /// </summary>
        public void SetTrustedFormat(int index, int value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetStoreType(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string TrustedAlgorithm(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSubjectNameText();
        }

        public void SetTrustedAlgorithm(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetKeyAlias(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public string TrustedKeyName(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSubjectAltNames();
        }

        public string TrustedKeyLabel(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSubjectKeyHash();
        }

        public string TrustedKeyFile(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSubjectText();
        }

        public string TrustedKeyHash(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetIssuerHash();
        }

        public string TrustedKeyId(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetKeyUsageName();
        }

        public void SetTrustedKeyId(int index, string value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetKeyUsageName(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        public int TrustedKeySize(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetKeyUsageFlags();
        }

        /// <summary>
        /// Stores the int through SetKeyUsageFlags on the entry.
        /// </summary>
        public void SetTrustedKeySize(int index, int value)
        {
            try
            {
                ((CertificateManager2)session.GetCertificateStore()[index]).SetKeyUsageFlags(value);
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Returns the entry's GetSignatureAlgorithm.
        /// </summary>
        public string TrustedKeyCurve(int index)
        {
            return ((CertificateManager2)session.GetCertificateStore()[index]).GetSignatureAlgorithm();
        }

        /// <summary>
        /// Forwards session.IsConnectionOpen, a different call from the IsConnected that
        /// SessionActive reads.
        /// </summary>
        public bool IsConnectionOpen()
        {
            return this.session.IsConnectionOpen();
        }

        /// <summary>
        /// Passes the bool to session.SetSecureSession, with PgpException wrapped.
        /// </summary>
        public void SetSecureSession(bool value)
        {
            try
            {
                this.session.SetSecureSession(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Raw code from GetOftpVersion.
        /// </summary>
        public int OftpVersion()
        {
            return session.GetOftpVersion();
        }

        /// <summary>
        /// Codes 0 to 3 map to "VER_12", "VER_13", "VER_14" and "VER_20". Any other code throws,
        /// wrapped as CryptoException.
        /// </summary>
        public string OftpVersionName()
        {
            try
            {
                int version = OftpVersion();
                switch (version)
                {
                    case 0:
                        return "VER_12";
                    case 1:
                        return "VER_13";
                    case 2:
                        return "VER_14";
                    case 3:
                        return "VER_20";
                    default:
                        throw new PgpException("The Enum value '" + version.ToString() + "' is invalid.");
                }
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Passes the int to session.SetOftpVersion with no check here.
        /// </summary>
        public void SetOftpVersion(int value)
        {
            try
            {
                this.session.SetOftpVersion(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Null is rejected, and "ver_14" upper-cases to "VER_14" and selects 2. On a match the
        /// switch breaks and leaves the try, so exactly one SetOftpVersion call is made.
        /// </summary>
        public void SetOftpVersionName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "VER_12":
                        SetOftpVersion(0);
                        break;
                    case "VER_13":
                        SetOftpVersion(1);
                        break;
                    case "VER_14":
                        SetOftpVersion(2);
                        break;
                    case "VER_20":
                        SetOftpVersion(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Reads GetFileDateTime; the constructor called SetFileDateTime with an empty string.
        /// </summary>
        public string FileDateTime()
        {
            return session.GetFileDateTime();
        }

        /// <summary>
        /// Passes value unchanged to SetFileDateTime.
        /// </summary>
        public void SetFileDateTime(string value)
        {
            try
            {
                this.session.SetFileDateTime(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Raw code from GetSfidFormat, which SfidFormatName translates.
        /// </summary>
        public int SfidFormat()
        {
            return session.GetSfidFormat();
        }

        /// <summary>
        /// 0 gives "UNSTRUCTURED", 1 "TEXT", 2 "FIXED" and 3 "VARIABLE"; other codes throw,
        /// wrapped.
        /// </summary>
        public string SfidFormatName()
        {
            try
            {
                int format = SfidFormat();
                switch (format)
                {
                    case 0:
                        return "UNSTRUCTURED";
                    case 1:
                        return "TEXT";
                    case 2:
                        return "FIXED";
                    case 3:
                        return "VARIABLE";
                    default:
                        throw new PgpException("The Enum value '" + format.ToString() + "' is invalid.");
                }
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Passes the int to SetSfidFormat with no check here.
        /// </summary>
        public void SetSfidFormat(int value)
        {
            try
            {
                this.session.SetSfidFormat(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Null is rejected, and other names are upper-cased, so "fixed" selects 2.
        /// </summary>
        public void SetSfidFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new PgpException("The Enum string value can't be null.");
                }
                switch (value.ToUpper())
                {
                    case "UNSTRUCTURED":
                        SetSfidFormat(0);
                        break;
                    case "TEXT":
                        SetSfidFormat(1);
                        break;
                    case "FIXED":
                        SetSfidFormat(2);
                        break;
                    case "VARIABLE":
                        SetSfidFormat(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Raw code from GetVirtualFileSecurityLevel.
        /// </summary>
        public int VirtualFileSecurityLevel()
        {
            return session.GetVirtualFileSecurityLevel();
        }

        /// <summary>
        /// 0 gives "NONE", 1 "ENCRYPTED", 2 "SIGNED" and 3 "ENCRYPTED_AND_SIGNED"; other codes
        /// throw, wrapped.
        /// </summary>
        public string VirtualFileSecurityLevelName()
        {
            try
            {
                int level = VirtualFileSecurityLevel();
                switch (level)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "ENCRYPTED";
                    case 2:
                        return "SIGNED";
                    case 3:
                        return "ENCRYPTED_AND_SIGNED";
                    default:
                        throw new PgpException("The Enum value '" + level.ToString() + "' is invalid.");
                }
            }
            catch (PgpException inner)
            {
                throw new CryptoException(inner);
            }
        }

        /// <summary>
        /// Passes the int to SetVirtualFileSecurityLevel with no check here.
        /// </summary>
        public void SetVirtualFileSecurityLevel(int value)
        {
            try
            {
                this.session.SetVirtualFileSecurityLevel(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Null is rejected; for example, "signed" upper-cases to "SIGNED" and selects 2.
        /// </summary>
        public void SetVirtualFileSecurityLevelName(string value)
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
                        SetVirtualFileSecurityLevel(0);
                        break;
                    case "ENCRYPTED":
                        SetVirtualFileSecurityLevel(1);
                        break;
                    case "SIGNED":
                        SetVirtualFileSecurityLevel(2);
                        break;
                    case "ENCRYPTED_AND_SIGNED":
                        SetVirtualFileSecurityLevel(3);
                        break;
                    default:
                        throw new PgpException("The Enum string value '" + value + "' is invalid.");
                }
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// From here on, the methods trigger session actions rather than set values. Each delegates
        /// once and rewraps PgpException as CryptoException, leaving other exceptions as they are.
        /// </summary>
        public void ChangeDirection()
        {
            try
            {
                this.session.ChangeDirection();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Returns the string from session.ApplyConfig(value) unchanged.
        /// </summary>
        public string ComputeSessionHash(string value)
        {
            try
            {
                return session.ApplyConfig(value);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.PauseBriefly.
        /// </summary>
        public void Pause()
        {
            try
            {
                this.session.PauseBriefly();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Passes the file name and mode to QueueFileEncoded unchanged; mode is not checked here.
        /// </summary>
        public void QueueFile(string fileName, int mode)
        {
            try
            {
                this.session.QueueFileEncoded(fileName, mode);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.SaveTrustedCerts.
        /// </summary>
        public void SaveTrustedCerts()
        {
            try
            {
                this.session.SaveTrustedCerts();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.Interrupt.
        /// </summary>
        public void Interrupt()
        {
            try
            {
                this.session.Interrupt();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.FinishSession.
        /// </summary>
        public void FinishSession()
        {
            try
            {
                this.session.FinishSession();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.StartSession.
        /// </summary>
        public void StartSession()
        {
            try
            {
                this.session.StartSession();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.RunSessionLoop.
        /// </summary>
        public void RunSessionLoop()
        {
            try
            {
                this.session.RunSessionLoop();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Delegates to session.Reset; the session object itself stays the same.
        /// </summary>
        public void Reset()
        {
            try
            {
                this.session.Reset();
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// All nine arguments go to the session in the same order, with the int in sixth place.
        /// </summary>
        public void SetOutgoingErpDetails(string first, string second, string third, string fourth, string fifth, int number, string sixth, string seventh, string eighth)
        {
            try
            {
                this.session.SetOutgoingErpDetails(first, second, third, fourth, fifth, number, sixth, seventh, eighth);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Calls the session's CompareOrdinal for its effect; any value it may return is not passed
        /// back.
        /// </summary>
        public void CompareOrdinal(string first, string second)
        {
            try
            {
                this.session.CompareOrdinal(first, second);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Casts stream to ByteStream2 before passing it to SetOutgoingStream. Any other Stream
        /// type fails with InvalidCastException, which the catch does not handle, so it reaches the
        /// caller unwrapped. Null passes the cast and goes on as null.
        /// </summary>
        public void ImportStream(Stream stream)
        {
            try
            {
                this.session.SetOutgoingStream((ByteStream2)stream);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// Same cast rule as ImportStream, but the stream goes to SetIncomingStream.
        /// </summary>
        public void ExportStream(Stream stream)
        {
            try
            {
                this.session.SetIncomingStream((ByteStream2)stream);
            }
            catch (PgpException fve)
            {
                throw new CryptoException(fve);
            }
        }

        /// <summary>
        /// The relay methods below each forward their arguments unchanged and in order to one
        /// IFrameWriter2 callback, here OnFormData, and return silently when no listener is set.
        /// They are virtual, so a subclass can override them to handle the data itself.
        /// </summary>
        public virtual void WriteStoredGroup(string first, string second, string third, string fourth, bool[] flags, string[] names, bool[] states, int[] counts, string[] values)
        {
            if (this.listener != null)
            {
                this.listener.OnFormData(first, second, third, fourth, flags, names, states, counts, values);
            }
        }

        /// <summary>
        /// Forwards to OnSetCount.
        /// </summary>
        public virtual void WriteStoredNumber(string text, int number)
        {
            if (this.listener != null)
            {
                this.listener.OnSetCount(text, number);
            }
        }

        /// <summary>
        /// Forwards all ten arguments to OnEnvelope.
        /// </summary>
        public virtual void WriteStoredMessage(string first, string second, string third, string fourth, string fifth, int number, string sixth, string[] items, string seventh, int code)
        {
            if (this.listener != null)
            {
                this.listener.OnEnvelope(first, second, third, fourth, fifth, number, sixth, items, seventh, code);
            }
        }

        /// <summary>
        /// Forwards all eleven arguments to OnRecord.
        /// </summary>
        public virtual void WriteStoredDetail(int code, string first, string second, string third, string fourth, string fifth, int number, string sixth, long size, string seventh, bool[] flags)
        {
            if (this.listener != null)
            {
                this.listener.OnRecord(code, first, second, third, fourth, fifth, number, sixth, size, seventh, flags);
            }
        }

        /// <summary>
        /// Forwards to OnStatus.
        /// </summary>
        public virtual void WriteStoredCode(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.OnStatus(code, text);
            }
        }

        /// <summary>
        /// Forwards to OnChunk. The array is passed without copying, so the listener sees the
        /// caller's buffer.
        /// </summary>
        public virtual void WriteStoredBlock(int code, byte[] data, int length, string text)
        {
            if (this.listener != null)
            {
                this.listener.OnChunk(code, data, length, text);
            }
        }

        /// <summary>
        /// Forwards to OnBlob, passing the array as is.
        /// </summary>
        public virtual void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (this.listener != null)
            {
                this.listener.OnBlob(data, first, second, third, flags);
            }
        }

        /// <summary>
        /// Forwards to OnText.
        /// </summary>
        public virtual void ForwardMessage(string message)
        {
            if (this.listener != null)
            {
                this.listener.OnText(message);
            }
        }

        /// <summary>
        /// Forwards to OnBatch.
        /// </summary>
        public virtual void WriteStoredList(int code, string[] items, string first, string second, string third, string fourth)
        {
            if (this.listener != null)
            {
                this.listener.OnBatch(code, items, first, second, third, fourth);
            }
        }

        /// <summary>
        /// Forwards to OnSummary, passing the array as is.
        /// </summary>
        public virtual void WriteStoredBuffer(int code, string first, string second, string third, string fourth, string fifth, long size, byte[] data)
        {
            if (this.listener != null)
            {
                this.listener.OnSummary(code, first, second, third, fourth, fifth, size, data);
            }
        }

        /// <summary>
        /// Public int constants in four groups, each numbered from 0: Off/On, Unset through
        /// Complete, Default through Relaxed, and First through Fourth. Being const, their values
        /// are compiled into callers, so changing one requires rebuilding them.
        /// </summary>
        public const int Off = 0;

        public const int On = 1;

        public const int Unset = 0;

        public const int Set = 1;

        public const int Pending = 2;

        public const int Complete = 3;

        public const int Default = 0;

        public const int Custom = 1;

        public const int Strict = 2;

        public const int Relaxed = 3;

        public const int First = 0;

        public const int Second = 1;

        public const int Third = 2;

        public const int Fourth = 3;

        /// <summary>
        /// Created in the constructor and set to null only by Dispose. Every member except
        /// SetListener and the relay methods dereferences it.
        /// </summary>
        private OftpSession2 session;

        /// <summary>
        /// Optional callback target, set only by the constructor and SetListener; when it is null,
        /// the relay methods do nothing.
        /// </summary>
        private IFrameWriter2 listener;
    }
}
