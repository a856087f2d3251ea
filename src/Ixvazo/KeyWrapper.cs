/*
 * Wraps one RsaOperation behind flat getter, setter and action methods, and turns each
 * PgpException raised in a setter or action into a CryptoException. The operation is reached
 * through three certificate slots (key, recipient, signer) and three RSA key slots (primary,
 * recipient, signer). The Primary/Secondary, Root/Quaternary and Senary groups read and edit the
 * certificates, and the Tertiary, Quinary and Octonary groups edit the key components. A caller
 * fills a slot with one of its input setters, adjusts fields on that slot, sets hash, data, file
 * or stream inputs, then runs an action such as Sign, Verify, EncryptData or DecryptData. Text and
 * metric notifications come back through the two IOffsetReader methods at the end, which forward
 * them to an optional listener.
 */
namespace Ixvazo
{
        using System;
        using System.IO;

/// <summary>
/// Implements IOffsetReader through ReadOffsetText and ReadOffsetValue, and IDisposable through
/// Dispose. Every member works on the single operation field with no locking, so calls from several
/// threads would all reach the same RsaOperation state.
/// </summary>
internal class KeyWrapper : IOffsetReader, IDisposable
{
    /// <summary>
    /// Hash algorithm ids for SetHashAlgorithmId. They follow the switch in GetHashAlgorithmName,
    /// so HashSha384 (3) reads back as "SHA384". The constructor sets 2, which is HashSha256.
    /// </summary>
    public const int HashSha1 = 0;
    public const int HashSha224 = 1;
    public const int HashSha256 = 2;
    public const int HashSha384 = 3;
    public const int HashSha512 = 4;
    public const int HashRipemd160 = 5;
    public const int HashMd2 = 6;
    public const int HashMd5 = 7;
    /// <summary>
    /// HashMd5Sha1 (8) is the highest id the name switches know; GetHashAlgorithmName throws for
    /// any id outside 0 to 8.
    /// </summary>
    public const int HashMd5Sha1 = 8;

    /// <summary>
    /// The one backing RsaOperation. It is created in the constructor and disposed and set to null
    /// in Dispose. Every other member dereferences it without a null check, so they all need the
    /// constructor to have succeeded and Dispose not to have run.
    /// </summary>
    private RsaOperation operation = null;

    /// <summary>
    /// Optional target for the two IOffsetReader callbacks. While it is null, those callbacks do
    /// nothing. SetListener can replace it at any time.
    /// </summary>
    private IOffsetSender listener = null;

    /// <summary>
    /// Builds a wrapper with no listener. Through the constructor chain, the wrapper itself is also
    /// passed to RsaOperation as the owner.
    /// </summary>
    public KeyWrapper()
        : this(null)
    {
    }

    /// <summary>
    /// Chains with a null owner, which makes the three-argument constructor pass this as the owner.
    /// </summary>
    public KeyWrapper(IOffsetSender listener)
        : this(listener, null)
    {
    }

    /// <summary>
    /// Main constructor. It stores the listener, creates the RsaOperation, then writes a fixed set
    /// of defaults to it before any caller setter runs.
    /// </summary>
    public KeyWrapper(IOffsetSender listener, object owner)
        : base()
    {
        // Assigned before RsaOperation is created, so the forwarding callbacks already have their
        // target if they are reached while the defaults below are being applied.
        this.listener = listener;
        // A PgpException from any step in this block is swallowed, so construction never fails on
        // one. Defaults after the failing call are then left unapplied, and if the RsaOperation
        // constructor itself threw, operation stays null.
        try
        {
            // The wrapper passes itself as the first argument. When owner is null it is passed a
            // second time as the owner, so new KeyWrapper(listener) hands this in twice.
            operation = new RsaOperation(this, (owner == null) ? this : owner);
            // Hash id 2 is HashSha256 in the constants above, so GetHashAlgorithmName returns
            // "SHA256" until a caller changes it.
            operation.SetHashAlgorithmId(2);
            // Signature, hash value and data buffer start as zero-length arrays, and the input and
            // output file names start as empty strings, rather than null.
            operation.SetSignature(new byte[0]);
            operation.SetHashValue(new byte[0]);
            operation.SetInputFile("");
            operation.SetDataBuffer(new byte[0]);
            operation.SetOutputFile("");
            // The four flags start false: overwrite output, the BoolToBit flag that
            // SetOctonaryValid also writes, OAEP and PSS.
            operation.SetOverwriteOutput(false);
            operation.BoolToBit(false);
            operation.SetUseOaep(false);
            operation.SetUsePss(false);
        }
        catch (PgpException)
        {
        }
    }

    /// <summary>
    /// Releases the operation once. Setting the field to null makes a second Dispose a no-op. After
    /// it, any other member dereferences null and throws NullReferenceException.
    /// </summary>
    public void Dispose()
    {
        if (operation != null)
        {
            operation.Dispose();
            operation = null;
        }
    }

    /// <summary>
    /// Replaces the notification target. The next callback uses the new value, and passing null
    /// silences both callbacks.
    /// </summary>
    public void SetListener(IOffsetSender listener)
    {
        this.listener = listener;
    }

    /// <summary>
    /// Clears the key certificate slot by passing null. Every Primary and Secondary accessor below
    /// works on whatever GetKeyCertificate returns, so one of the input setters should run before
    /// them.
    /// </summary>
    public void ResetInput()
    {
        try
        {
            // A failure here surfaces as CryptoException wrapping the original PgpException, the
            // same pattern every setter and action in this class follows.
            operation.SetKeyCertificate(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Installs a new default CertificateManager2 instead of null, so the Primary and Secondary
    /// field setters have an object to write into.
    /// </summary>
    public void SetEmptyInput()
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Builds the key certificate from a single string and replaces any certificate already in the
    /// slot.
    /// </summary>
    public void SetInputText(string text)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clones the array so later edits to the caller's buffer do not reach the stored certificate.
    /// A null array is passed through as null, not cloned.
    /// </summary>
    public void SetInputBytes(byte[] value)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2((value == null) ? null : (byte[])value.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// storeType should be one of the codes listed in GetStoreTypeName, such as 2, which it names
    /// PFXFILE. Here store is a string; the Blob overloads take it as bytes.
    /// </summary>
    public void SetInputParts(int storeType, string store, string password, string subject)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, store, password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Same as SetInputParts, with a fifth config string passed on to CertificateManager2
    /// unchanged.
    /// </summary>
    public void SetInputPartsFull(int storeType, string store, string password, string subject, string config)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, store, password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The fourth argument is a byte array, cloned and passed where SetInputParts passes a subject
    /// string. store, password and storeType are passed through as they are.
    /// </summary>
    public void SetInputPartsBytes(int storeType, string store, string password, byte[] encoded)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, store, password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The store is given as bytes and cloned before construction, so the caller may reuse its
    /// buffer afterwards. A null store is passed as null.
    /// </summary>
    public void SetInputBlobParts(int storeType, byte[] store, string password, string subject)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Blob store plus a config string. Only the store array is cloned, since the other arguments
    /// are strings or an int.
    /// </summary>
    public void SetInputBlobPartsFull(int storeType, byte[] store, string password, string subject, string config)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clones the store bytes and the encoded bytes separately. Either may be null without the
    /// other being affected.
    /// </summary>
    public void SetInputBlobBytes(int storeType, byte[] store, string password, byte[] encoded)
    {
        try
        {
            operation.SetKeyCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetNotAfter from the key certificate. Getters have no try block, so a PgpException
    /// raised here reaches the caller unwrapped, not as CryptoException.
    /// </summary>
    public string GetPrimaryText()
    {
        return operation.GetKeyCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns GetPublicBytes as it comes back from the certificate. Unlike the setters, no Clone
    /// is applied here.
    /// </summary>
    public byte[] GetPrimaryBytes()
    {
        return operation.GetKeyCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Writes through SetKeyData with a cloned copy. The matching getter above reads
    /// GetPublicBytes, a different certificate member.
    /// </summary>
    public void SetPrimaryBytes(byte[] value)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Sends only the part of data chosen by offset and length to SetKeyData, through
    /// StringHelper.CopyRange. This method does no bounds check of its own.
    /// </summary>
    public void SetPrimaryBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Converts text with StringHelper.ToBytes, which takes no encoding name. The hash setters
    /// further down encode with operation.GetEncodingName instead.
    /// </summary>
    public void SetPrimaryText(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetNotBefore on the key certificate. There is no matching setter.
    /// </summary>
    public string GetPrimaryInfo()
    {
        return operation.GetKeyCertificate().GetNotBefore();
    }

    /// <summary>
    /// Reads GetExtKeyUsage. SetPrimaryName writes the same member through SetExtKeyUsage.
    /// </summary>
    public string GetPrimaryName()
    {
        return operation.GetKeyCertificate().GetExtKeyUsage();
    }

    /// <summary>
    /// Replaces the extended key usage text on the key certificate currently in the slot.
    /// </summary>
    public void SetPrimaryName(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetExtKeyUsage(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the certificate's GetMd5Fingerprint string.
    /// </summary>
    public string GetPrimaryFingerprint()
    {
        return operation.GetKeyCertificate().GetMd5Fingerprint();
    }

    /// <summary>
    /// Returns GetCommonName from the key certificate.
    /// </summary>
    public string GetPrimarySubject()
    {
        return operation.GetKeyCertificate().GetCommonName();
    }

    /// <summary>
    /// Returns GetPrivateKeyExport from the key certificate.
    /// </summary>
    public string GetPrimaryIssuer()
    {
        return operation.GetKeyCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// True or false exactly as HasPrivateKey reports for the key certificate.
    /// </summary>
    public bool IsPrimaryValid()
    {
        return operation.GetKeyCertificate().HasPrivateKey();
    }

    /// <summary>
    /// Returns GetPrivateKeyInfo. SetPrimaryAlgorithm writes a different member.
    /// </summary>
    public string GetPrimaryAlgorithm()
    {
        return operation.GetKeyCertificate().GetPrivateKeyInfo();
    }

    /// <summary>
    /// Returns GetPrivateKeyExportXml from the key certificate.
    /// </summary>
    public string GetPrimaryThumbprint()
    {
        return operation.GetKeyCertificate().GetPrivateKeyExportXml();
    }

    /// <summary>
    /// Returns GetKeyAlgorithmName from the key certificate.
    /// </summary>
    public string GetPrimarySerial()
    {
        return operation.GetKeyCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Calls SetStorePasswordIfOpen, not a setter for the value GetPrimaryAlgorithm reads.
    /// </summary>
    public void SetPrimaryAlgorithm(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetStorePasswordIfOpen(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the integer from GetVersion.
    /// </summary>
    public int GetPrimaryLength()
    {
        return operation.GetKeyCertificate().GetVersion();
    }

    /// <summary>
    /// Returns GetSerialNumber as a string.
    /// </summary>
    public string GetPrimaryFormat()
    {
        return operation.GetKeyCertificate().GetSerialNumber();
    }

    /// <summary>
    /// Returns the certificate's GetSignature string. This is separate from the operation-level
    /// signature bytes used by the hash input methods.
    /// </summary>
    public string GetPrimaryUsage()
    {
        return operation.GetKeyCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData without copying it. SetPrimaryData and its Range and Text forms write
    /// the same member.
    /// </summary>
    public byte[] GetPrimaryData()
    {
        return operation.GetKeyCertificate().GetCertData();
    }

    /// <summary>
    /// Clones the array before SetCertData, so the stored certificate data is separate from the
    /// caller's buffer. Null is passed as null.
    /// </summary>
    public void SetPrimaryData(byte[] value)
    {
        try
        {
            operation.GetKeyCertificate().SetCertData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Range form of SetPrimaryData. StringHelper.CopyRange produces the array handed to
    /// SetCertData.
    /// </summary>
    public void SetPrimaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetKeyCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text form of SetPrimaryData. The bytes come from StringHelper.ToBytes, with no encoding
    /// argument.
    /// </summary>
    public void SetPrimaryDataText(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetCertData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetStorePassword. SetPrimaryContainer writes the same member.
    /// </summary>
    public string GetPrimaryContainer()
    {
        return operation.GetKeyCertificate().GetStorePassword();
    }

    /// <summary>
    /// Sets the store password on the key certificate. It is separate from SetPrimaryAlgorithm,
    /// which calls SetStorePasswordIfOpen.
    /// </summary>
    public void SetPrimaryContainer(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetStorePassword(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Raw store type code. GetStoreTypeName turns it into a name.
    /// </summary>
    public int GetStoreType()
    {
        return operation.GetKeyCertificate().GetStoreType();
    }

    /// <summary>
    /// Maps the code to a name, for example 3 to "PFXBLOB" and 99 to "AUTO". Codes 23 to 98 and
    /// negative codes throw PgpException, which the catch turns into CryptoException.
    /// </summary>
    public string GetStoreTypeName()
    {
        try
        {
            int storeType = GetStoreType();
            // The table is contiguous from 0 to 22, with 99 as the only value outside that run.
            switch (storeType)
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
                default:
                    throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the integer straight on. This method checks no range; any check belongs to
    /// CertificateManager2.
    /// </summary>
    public void SetStoreType(int value)
    {
        try
        {
            operation.GetKeyCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reverse of GetStoreTypeName. A null name throws, and the name is upper-cased so
    /// "pemkey_file" matches "PEMKEY_FILE" and stores 6.
    /// </summary>
    public void SetStoreTypeName(string name)
    {
        try
        {
            if (name == null)
            {
                throw new PgpException("The Enum string value can't be null.");
            }
            // ToUpper makes the match case-insensitive. The case labels must stay upper-case, or
            // they can never match.
            switch (name.ToUpper())
            {
                // SetStoreType has its own try block, so its failures already reach this point as
                // CryptoException. This catch then handles only the null and unknown-name errors
                // raised here.
                case "USER": SetStoreType(0); break;
                case "MACHINE": SetStoreType(1); break;
                case "PFXFILE": SetStoreType(2); break;
                case "PFXBLOB": SetStoreType(3); break;
                case "JKSFILE": SetStoreType(4); break;
                case "JKSBLOB": SetStoreType(5); break;
                case "PEMKEY_FILE": SetStoreType(6); break;
                case "PEMKEY_BLOB": SetStoreType(7); break;
                case "PUBLIC_KEY_FILE": SetStoreType(8); break;
                case "PUBLIC_KEY_BLOB": SetStoreType(9); break;
                case "SSHPUBLIC_KEY_BLOB": SetStoreType(10); break;
                case "P7BFILE": SetStoreType(11); break;
                case "P7BBLOB": SetStoreType(12); break;
                case "SSHPUBLIC_KEY_FILE": SetStoreType(13); break;
                case "PPKFILE": SetStoreType(14); break;
                case "PPKBLOB": SetStoreType(15); break;
                case "XMLFILE": SetStoreType(16); break;
                case "XMLBLOB": SetStoreType(17); break;
                case "JWKFILE": SetStoreType(18); break;
                case "JWKBLOB": SetStoreType(19); break;
                case "SECURITY_KEY": SetStoreType(20); break;
                case "BCFKSFILE": SetStoreType(21); break;
                case "BCFKSBLOB": SetStoreType(22); break;
                case "AUTO": SetStoreType(99); break;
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
    /// Reads GetSubjectNameText. SetSecondaryInfo writes SetKeyAlias, not the subject name text.
    /// </summary>
    public string GetSecondaryInfo()
    {
        return operation.GetKeyCertificate().GetSubjectNameText();
    }

    /// <summary>
    /// Sets the key alias on the key certificate.
    /// </summary>
    public void SetSecondaryInfo(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyAlias(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSubjectAltNames. There is no setter.
    /// </summary>
    public string GetSecondaryName()
    {
        return operation.GetKeyCertificate().GetSubjectAltNames();
    }

    /// <summary>
    /// Returns GetSubjectKeyHash from the key certificate.
    /// </summary>
    public string GetSecondaryFingerprint()
    {
        return operation.GetKeyCertificate().GetSubjectKeyHash();
    }

    /// <summary>
    /// Returns GetSubjectText from the key certificate.
    /// </summary>
    public string GetSecondarySubject()
    {
        return operation.GetKeyCertificate().GetSubjectText();
    }

    /// <summary>
    /// Returns GetIssuerHash from the key certificate.
    /// </summary>
    public string GetSecondaryIssuer()
    {
        return operation.GetKeyCertificate().GetIssuerHash();
    }

    /// <summary>
    /// Reads GetKeyUsageName. SetSecondaryAlgorithm writes the same member.
    /// </summary>
    public string GetSecondaryAlgorithm()
    {
        return operation.GetKeyCertificate().GetKeyUsageName();
    }

    /// <summary>
    /// Writes the key usage name on the key certificate.
    /// </summary>
    public void SetSecondaryAlgorithm(string text)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyUsageName(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetKeyUsageFlags as an int. SetSecondaryLength writes it back unchanged.
    /// </summary>
    public int GetSecondaryLength()
    {
        return operation.GetKeyCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the flag value to SetKeyUsageFlags with no masking or check here.
    /// </summary>
    public void SetSecondaryLength(int value)
    {
        try
        {
            operation.GetKeyCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSignatureAlgorithm from the key certificate.
    /// </summary>
    public string GetSecondaryFormat()
    {
        return operation.GetKeyCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Raw hash id. The HashSha1 to HashMd5Sha1 constants name the values 0 to 8.
    /// </summary>
    public int GetHashAlgorithmId()
    {
        return operation.GetHashAlgorithmId();
    }

    /// <summary>
    /// Maps the id to a name, for example 4 to "SHA512". Any id outside 0 to 8 throws PgpException,
    /// which is rethrown as CryptoException.
    /// </summary>
    public string GetHashAlgorithmName()
    {
        try
        {
            int algorithm = GetHashAlgorithmId();
            switch (algorithm)
            {
                case 0: return "SHA1";
                case 1: return "SHA224";
                case 2: return "SHA256";
                case 3: return "SHA384";
                case 4: return "SHA512";
                case 5: return "RIPEMD160";
                case 6: return "MD2";
                case 7: return "MD5";
                case 8: return "MD5SHA1";
                default:
                    throw new PgpException("The Enum value '" + algorithm.ToString() + "' is invalid.");
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Stores the id with no range check here. An id that RsaOperation accepts but the name table
    /// lacks would make GetHashAlgorithmName throw.
    /// </summary>
    public void SetHashAlgorithmId(int value)
    {
        try
        {
            operation.SetHashAlgorithmId(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Null is rejected, and the name is upper-cased first, so "ripemd160" selects 5. The nested
    /// SetHashAlgorithmId wraps its own failures.
    /// </summary>
    public void SetHashAlgorithmName(string name)
    {
        try
        {
            if (name == null)
            {
                throw new PgpException("The Enum string value can't be null.");
            }
            switch (name.ToUpper())
            {
                case "SHA1": SetHashAlgorithmId(0); break;
                case "SHA224": SetHashAlgorithmId(1); break;
                case "SHA256": SetHashAlgorithmId(2); break;
                case "SHA384": SetHashAlgorithmId(3); break;
                case "SHA512": SetHashAlgorithmId(4); break;
                case "RIPEMD160": SetHashAlgorithmId(5); break;
                case "MD2": SetHashAlgorithmId(6); break;
                case "MD5": SetHashAlgorithmId(7); break;
                case "MD5SHA1": SetHashAlgorithmId(8); break;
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
    /// Returns operation.GetSignature. SetHashInput and its variants write the same member through
    /// SetSignature.
    /// </summary>
    public byte[] GetHashInput()
    {
        return operation.GetSignature();
    }

    /// <summary>
    /// Passes the caller's array reference with no Clone in this method, unlike the key and
    /// certificate setters.
    /// </summary>
    public void SetHashInput(byte[] value)
    {
        try
        {
            operation.SetSignature(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Sends the CopyRange slice of data to SetSignature.
    /// </summary>
    public void SetHashInputRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.SetSignature(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Encodes with the operation's current encoding name, so the same text can give different
    /// bytes after that encoding setting changes.
    /// </summary>
    public void SetHashInputText(string text)
    {
        try
        {
            operation.SetSignature(TextEncoder.GetBytes(text, operation.GetEncodingName()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads operation.GetSyncLock. SetHashOutput and its variants write through SetHashValue.
    /// </summary>
    public byte[] GetHashOutput()
    {
        return operation.GetSyncLock();
    }

    /// <summary>
    /// Hands the array to SetHashValue without cloning it here.
    /// </summary>
    public void SetHashOutput(byte[] value)
    {
        try
        {
            operation.SetHashValue(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Range form. CopyRange supplies the bytes given to SetHashValue.
    /// </summary>
    public void SetHashOutputRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.SetHashValue(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Encodes with operation.GetEncodingName, like SetHashInputText.
    /// </summary>
    public void SetHashOutputText(string text)
    {
        try
        {
            operation.SetHashValue(TextEncoder.GetBytes(text, operation.GetEncodingName()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetInputFile. The constructor sets it to an empty string.
    /// </summary>
    public string GetHashName()
    {
        return operation.GetInputFile();
    }

    /// <summary>
    /// Stores the input file name as given. Nothing here checks that the path exists.
    /// </summary>
    public void SetHashName(string text)
    {
        try
        {
            operation.SetInputFile(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetDataBuffer. The constructor starts it as a zero-length array.
    /// </summary>
    public byte[] GetHashDigest()
    {
        return operation.GetDataBuffer();
    }

    /// <summary>
    /// Passes the caller's array to SetDataBuffer without cloning it here.
    /// </summary>
    public void SetHashDigest(byte[] value)
    {
        try
        {
            operation.SetDataBuffer(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice of data becomes the data buffer.
    /// </summary>
    public void SetHashDigestRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.SetDataBuffer(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Encodes with the operation's encoding name, unlike the key and certificate text setters,
    /// which use StringHelper.ToBytes.
    /// </summary>
    public void SetHashDigestText(string text)
    {
        try
        {
            operation.SetDataBuffer(TextEncoder.GetBytes(text, operation.GetEncodingName()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clears the primary key slot with null. Every Tertiary accessor works on whatever
    /// GetPrimaryKey returns.
    /// </summary>
    public void ResetSignatureInput()
    {
        try
        {
            operation.SetPrimaryKey(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Puts a default RsaKeyParameters in the primary slot, so the Tertiary component setters have
    /// an object to fill one field at a time.
    /// </summary>
    public void SetEmptySignatureInput()
    {
        try
        {
            operation.SetPrimaryKey(new RsaKeyParameters());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Builds the primary key from two cloned arrays in the order given. Either array may be null.
    /// </summary>
    public void SetSignatureInputPair(byte[] first, byte[] second)
    {
        try
        {
            operation.SetPrimaryKey(new RsaKeyParameters((first == null) ? null : (byte[])first.Clone(), (second == null) ? null : (byte[])second.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Six-array form. part1 to part6 are cloned and passed by position, so argument order must
    /// match RsaKeyParameters' constructor.
    /// </summary>
    public void SetSignatureInputSix(byte[] part1, byte[] part2, byte[] part3, byte[] part4, byte[] part5, byte[] part6)
    {
        try
        {
            operation.SetPrimaryKey(new RsaKeyParameters((part1 == null) ? null : (byte[])part1.Clone(), (part2 == null) ? null : (byte[])part2.Clone(), (part3 == null) ? null : (byte[])part3.Clone(), (part4 == null) ? null : (byte[])part4.Clone(), (part5 == null) ? null : (byte[])part5.Clone(), (part6 == null) ? null : (byte[])part6.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The Tertiary group maps onto the primary key: Data is the private exponent, Output is
    /// Exponent1, Digest is Exponent2, Key is the exponent, Iv is the coefficient, Tag is the
    /// modulus, Nonce is Prime1 and Blob is Prime2. Label and Name move private and public key
    /// text. Each byte component has a cloning setter and a Range and a Text variant.
    /// </summary>
    public byte[] GetTertiaryData()
    {
        return operation.GetPrimaryKey().GetPrivateExponent();
    }

    /// <summary>
    /// Clones the array into SetPrivateExponent on the existing key object. It edits the object in
    /// the slot rather than replacing it.
    /// </summary>
    public void SetTertiaryData(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetPrivateExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice of data becomes the private exponent.
    /// </summary>
    public void SetTertiaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetPrivateExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Bytes from StringHelper.ToBytes become the private exponent.
    /// </summary>
    public void SetTertiaryDataText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetPrivateExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetExponent1 as the key holds it.
    /// </summary>
    public byte[] GetTertiaryOutput()
    {
        return operation.GetPrimaryKey().GetExponent1();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent1. Null is passed as null.
    /// </summary>
    public void SetTertiaryOutput(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent1.
    /// </summary>
    public void SetTertiaryOutputRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text is converted by StringHelper.ToBytes for Exponent1.
    /// </summary>
    public void SetTertiaryOutputText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetExponent2 from the primary key.
    /// </summary>
    public byte[] GetTertiaryDigest()
    {
        return operation.GetPrimaryKey().GetExponent2();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent2.
    /// </summary>
    public void SetTertiaryDigest(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent2.
    /// </summary>
    public void SetTertiaryDigestRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text converted by StringHelper.ToBytes goes to Exponent2.
    /// </summary>
    public void SetTertiaryDigestText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetExponent, the exponent field of the primary key.
    /// </summary>
    public byte[] GetTertiaryKey()
    {
        return operation.GetPrimaryKey().GetExponent();
    }

    /// <summary>
    /// Clones the exponent bytes before storing them on the primary key.
    /// </summary>
    public void SetTertiaryKey(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the exponent.
    /// </summary>
    public void SetTertiaryKeyRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output is stored as the exponent.
    /// </summary>
    public void SetTertiaryKeyText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetCoefficient from the primary key.
    /// </summary>
    public byte[] GetTertiaryIv()
    {
        return operation.GetPrimaryKey().GetCoefficient();
    }

    /// <summary>
    /// Clones before SetCoefficient, so the caller's array stays separate from the key.
    /// </summary>
    public void SetTertiaryIv(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetCoefficient((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the coefficient.
    /// </summary>
    public void SetTertiaryIvRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetCoefficient(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes from StringHelper.ToBytes become the coefficient.
    /// </summary>
    public void SetTertiaryIvText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetCoefficient(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetModulus from the primary key.
    /// </summary>
    public byte[] GetTertiaryTag()
    {
        return operation.GetPrimaryKey().GetModulus();
    }

    /// <summary>
    /// Clones the modulus bytes before storing them.
    /// </summary>
    public void SetTertiaryTag(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetModulus((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the modulus.
    /// </summary>
    public void SetTertiaryTagRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetModulus(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output is stored as the modulus.
    /// </summary>
    public void SetTertiaryTagText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetModulus(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetPrime1 from the primary key.
    /// </summary>
    public byte[] GetTertiaryNonce()
    {
        return operation.GetPrimaryKey().GetPrime1();
    }

    /// <summary>
    /// Cloned bytes go to SetPrime1.
    /// </summary>
    public void SetTertiaryNonce(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime1.
    /// </summary>
    public void SetTertiaryNonceRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text converted by StringHelper.ToBytes becomes Prime1.
    /// </summary>
    public void SetTertiaryNonceText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the primary key's private key as text from ExportPrivateKey. It needs a key object
    /// in the slot.
    /// </summary>
    public string GetTertiaryLabel()
    {
        return operation.GetPrimaryKey().ExportPrivateKey();
    }

    /// <summary>
    /// Imports text as a private key into the existing primary key object rather than replacing the
    /// slot. The getter reads it back through ExportPrivateKey.
    /// </summary>
    public void SetTertiaryLabel(string text)
    {
        try
        {
            operation.GetPrimaryKey().ImportPrivateKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the public key text from ExportPublicKey on the primary key.
    /// </summary>
    public string GetTertiaryName()
    {
        return operation.GetPrimaryKey().ExportPublicKey();
    }

    /// <summary>
    /// Imports public key text into the key object already in the slot. Like SetTertiaryLabel it
    /// does not replace the slot, so a key must have been set first.
    /// </summary>
    public void SetTertiaryName(string text)
    {
        try
        {
            operation.GetPrimaryKey().ImportPublicKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetPrime2 from the primary key.
    /// </summary>
    public byte[] GetTertiaryBlob()
    {
        return operation.GetPrimaryKey().GetPrime2();
    }

    /// <summary>
    /// Clones the bytes into SetPrime2.
    /// </summary>
    public void SetTertiaryBlob(byte[] value)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime2.
    /// </summary>
    public void SetTertiaryBlobRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output is stored as Prime2.
    /// </summary>
    public void SetTertiaryBlobText(string text)
    {
        try
        {
            operation.GetPrimaryKey().SetPrime2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetOutputFile, which the constructor sets to an empty string.
    /// </summary>
    public string GetRootInfo()
    {
        return operation.GetOutputFile();
    }

    /// <summary>
    /// Stores the output file name unchanged. IsRootValid and SetRootValid hold the overwrite flag
    /// that goes with it.
    /// </summary>
    public void SetRootInfo(string text)
    {
        try
        {
            operation.SetOutputFile(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Read-only result bytes from GetResultData. No setter exists for them.
    /// </summary>
    public byte[] GetRootData()
    {
        return operation.GetResultData();
    }

    /// <summary>
    /// Reads GetOverwriteOutput, which the constructor sets to false.
    /// </summary>
    public bool IsRootValid()
    {
        return operation.GetOverwriteOutput();
    }

    /// <summary>
    /// Sets the overwrite flag. It is false unless a caller turns it on.
    /// </summary>
    public void SetRootValid(bool value)
    {
        try
        {
            operation.SetOverwriteOutput(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clears the recipient certificate slot with null. The Quaternary certificate accessors all go
    /// through GetRecipientCertificate.
    /// </summary>
    public void ResetRootInput()
    {
        try
        {
            operation.SetRecipientCertificate(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Puts a default CertificateManager2 in the recipient slot.
    /// </summary>
    public void SetEmptyRootInput()
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Builds the recipient certificate from one string.
    /// </summary>
    public void SetRootInputText(string text)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clones the bytes before building the recipient certificate. Null is passed as null.
    /// </summary>
    public void SetRootInputBytes(byte[] value)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2((value == null) ? null : (byte[])value.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Recipient version of SetInputParts. storeType uses the same code table as
    /// GetQuaternaryStoreTypeName.
    /// </summary>
    public void SetRootInputParts(int storeType, string store, string password, string subject)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, store, password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Adds the config string as a fifth argument for the recipient certificate.
    /// </summary>
    public void SetRootInputPartsFull(int storeType, string store, string password, string subject, string config)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, store, password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The encoded bytes are cloned and take the place of the subject string.
    /// </summary>
    public void SetRootInputPartsBytes(int storeType, string store, string password, byte[] encoded)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, store, password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Store given as bytes is cloned before construction.
    /// </summary>
    public void SetRootInputBlobParts(int storeType, byte[] store, string password, string subject)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Cloned store bytes plus subject and config strings.
    /// </summary>
    public void SetRootInputBlobPartsFull(int storeType, byte[] store, string password, string subject, string config)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Store and encoded arrays are cloned separately. Either may be null.
    /// </summary>
    public void SetRootInputBlobBytes(int storeType, byte[] store, string password, byte[] encoded)
    {
        try
        {
            operation.SetRecipientCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The Quaternary certificate accessors mirror the Primary ones on the recipient certificate
    /// with the same member mapping. Here Text reads GetNotAfter.
    /// </summary>
    public string GetQuaternaryText()
    {
        return operation.GetRecipientCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns GetPublicBytes from the recipient certificate without copying.
    /// </summary>
    public byte[] GetQuaternaryBytes()
    {
        return operation.GetRecipientCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Writes SetKeyData with a clone. The getter above reads GetPublicBytes instead.
    /// </summary>
    public void SetQuaternaryBytes(byte[] value)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice goes to the recipient certificate's SetKeyData.
    /// </summary>
    public void SetQuaternaryBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text converted by StringHelper.ToBytes goes to SetKeyData.
    /// </summary>
    public void SetQuaternaryText(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetNotBefore from the recipient certificate.
    /// </summary>
    public string GetQuaternaryInfo()
    {
        return operation.GetRecipientCertificate().GetNotBefore();
    }

    /// <summary>
    /// Reads GetExtKeyUsage. SetQuaternaryName writes the same member.
    /// </summary>
    public string GetQuaternaryName()
    {
        return operation.GetRecipientCertificate().GetExtKeyUsage();
    }

    /// <summary>
    /// Writes the extended key usage text on the recipient certificate.
    /// </summary>
    public void SetQuaternaryName(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetExtKeyUsage(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the recipient certificate's MD5 fingerprint string.
    /// </summary>
    public string GetQuaternaryFingerprint()
    {
        return operation.GetRecipientCertificate().GetMd5Fingerprint();
    }

    /// <summary>
    /// Returns GetCommonName from the recipient certificate.
    /// </summary>
    public string GetQuaternarySubject()
    {
        return operation.GetRecipientCertificate().GetCommonName();
    }

    /// <summary>
    /// Returns GetPrivateKeyExport from the recipient certificate.
    /// </summary>
    public string GetQuaternaryIssuer()
    {
        return operation.GetRecipientCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// Returns HasPrivateKey for the recipient certificate.
    /// </summary>
    public bool IsQuaternaryValid()
    {
        return operation.GetRecipientCertificate().HasPrivateKey();
    }

    /// <summary>
    /// Returns GetPrivateKeyInfo. SetQuaternaryAlgorithm writes a different member.
    /// </summary>
    public string GetQuaternaryAlgorithm()
    {
        return operation.GetRecipientCertificate().GetPrivateKeyInfo();
    }

    /// <summary>
    /// Returns GetPrivateKeyExportXml from the recipient certificate.
    /// </summary>
    public string GetQuaternaryThumbprint()
    {
        return operation.GetRecipientCertificate().GetPrivateKeyExportXml();
    }

    /// <summary>
    /// Returns GetKeyAlgorithmName from the recipient certificate.
    /// </summary>
    public string GetQuaternarySerial()
    {
        return operation.GetRecipientCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Calls SetStorePasswordIfOpen on the recipient certificate.
    /// </summary>
    public void SetQuaternaryAlgorithm(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetStorePasswordIfOpen(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the GetVersion integer.
    /// </summary>
    public int GetQuaternaryLength()
    {
        return operation.GetRecipientCertificate().GetVersion();
    }

    /// <summary>
    /// Returns GetSerialNumber.
    /// </summary>
    public string GetQuaternaryFormat()
    {
        return operation.GetRecipientCertificate().GetSerialNumber();
    }

    /// <summary>
    /// Returns the recipient certificate's GetSignature string.
    /// </summary>
    public string GetQuaternaryUsage()
    {
        return operation.GetRecipientCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData without copying it.
    /// </summary>
    public byte[] GetQuaternaryData()
    {
        return operation.GetRecipientCertificate().GetCertData();
    }

    /// <summary>
    /// Clones before SetCertData on the recipient certificate.
    /// </summary>
    public void SetQuaternaryData(byte[] value)
    {
        try
        {
            operation.GetRecipientCertificate().SetCertData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice becomes the recipient certificate data.
    /// </summary>
    public void SetQuaternaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output becomes the recipient certificate data.
    /// </summary>
    public void SetQuaternaryDataText(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetCertData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetStorePassword. SetQuaternaryContainer writes the same member.
    /// </summary>
    public string GetQuaternaryContainer()
    {
        return operation.GetRecipientCertificate().GetStorePassword();
    }

    /// <summary>
    /// Sets the recipient store password.
    /// </summary>
    public void SetQuaternaryContainer(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetStorePassword(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Raw store code for the recipient certificate.
    /// </summary>
    public int GetQuaternaryStoreType()
    {
        return operation.GetRecipientCertificate().GetStoreType();
    }

    /// <summary>
    /// Same table as GetStoreTypeName, for example 0 gives "USER". Unknown codes end as
    /// CryptoException.
    /// </summary>
    public string GetQuaternaryStoreTypeName()
    {
        try
        {
            int storeType = GetQuaternaryStoreType();
            switch (storeType)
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
                default:
                    throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the code on with no check here.
    /// </summary>
    public void SetQuaternaryStoreType(int value)
    {
        try
        {
            operation.GetRecipientCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Case-insensitive name to code, for example "jwkblob" gives 19. A null or unknown name
    /// throws, and the nested setter wraps its own failures.
    /// </summary>
    public void SetQuaternaryStoreTypeName(string name)
    {
        try
        {
            if (name == null)
            {
                throw new PgpException("The Enum string value can't be null.");
            }
            switch (name.ToUpper())
            {
                case "USER": SetQuaternaryStoreType(0); break;
                case "MACHINE": SetQuaternaryStoreType(1); break;
                case "PFXFILE": SetQuaternaryStoreType(2); break;
                case "PFXBLOB": SetQuaternaryStoreType(3); break;
                case "JKSFILE": SetQuaternaryStoreType(4); break;
                case "JKSBLOB": SetQuaternaryStoreType(5); break;
                case "PEMKEY_FILE": SetQuaternaryStoreType(6); break;
                case "PEMKEY_BLOB": SetQuaternaryStoreType(7); break;
                case "PUBLIC_KEY_FILE": SetQuaternaryStoreType(8); break;
                case "PUBLIC_KEY_BLOB": SetQuaternaryStoreType(9); break;
                case "SSHPUBLIC_KEY_BLOB": SetQuaternaryStoreType(10); break;
                case "P7BFILE": SetQuaternaryStoreType(11); break;
                case "P7BBLOB": SetQuaternaryStoreType(12); break;
                case "SSHPUBLIC_KEY_FILE": SetQuaternaryStoreType(13); break;
                case "PPKFILE": SetQuaternaryStoreType(14); break;
                case "PPKBLOB": SetQuaternaryStoreType(15); break;
                case "XMLFILE": SetQuaternaryStoreType(16); break;
                case "XMLBLOB": SetQuaternaryStoreType(17); break;
                case "JWKFILE": SetQuaternaryStoreType(18); break;
                case "JWKBLOB": SetQuaternaryStoreType(19); break;
                case "SECURITY_KEY": SetQuaternaryStoreType(20); break;
                case "BCFKSFILE": SetQuaternaryStoreType(21); break;
                case "BCFKSBLOB": SetQuaternaryStoreType(22); break;
                case "AUTO": SetQuaternaryStoreType(99); break;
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
    /// Reads GetSubjectNameText. The paired setter writes SetKeyAlias.
    /// </summary>
    public string GetQuaternarySecondaryInfo()
    {
        return operation.GetRecipientCertificate().GetSubjectNameText();
    }

    /// <summary>
    /// Sets the key alias on the recipient certificate.
    /// </summary>
    public void SetQuaternarySecondaryInfo(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyAlias(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSubjectAltNames from the recipient certificate.
    /// </summary>
    public string GetQuaternarySecondaryName()
    {
        return operation.GetRecipientCertificate().GetSubjectAltNames();
    }

    /// <summary>
    /// Returns GetSubjectKeyHash from the recipient certificate.
    /// </summary>
    public string GetQuaternarySecondaryFingerprint()
    {
        return operation.GetRecipientCertificate().GetSubjectKeyHash();
    }

    /// <summary>
    /// Returns GetSubjectText from the recipient certificate.
    /// </summary>
    public string GetQuaternarySecondarySubject()
    {
        return operation.GetRecipientCertificate().GetSubjectText();
    }

    /// <summary>
    /// Returns GetIssuerHash from the recipient certificate.
    /// </summary>
    public string GetQuaternarySecondaryIssuer()
    {
        return operation.GetRecipientCertificate().GetIssuerHash();
    }

    /// <summary>
    /// Reads GetKeyUsageName, which the setter below also writes.
    /// </summary>
    public string GetQuaternarySecondaryAlgorithm()
    {
        return operation.GetRecipientCertificate().GetKeyUsageName();
    }

    /// <summary>
    /// Writes the key usage name on the recipient certificate.
    /// </summary>
    public void SetQuaternarySecondaryAlgorithm(string text)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyUsageName(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetKeyUsageFlags as an int.
    /// </summary>
    public int GetQuaternarySecondaryLength()
    {
        return operation.GetRecipientCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the flags through unchanged.
    /// </summary>
    public void SetQuaternarySecondaryLength(int value)
    {
        try
        {
            operation.GetRecipientCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSignatureAlgorithm from the recipient certificate.
    /// </summary>
    public string GetQuaternarySecondaryFormat()
    {
        return operation.GetRecipientCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Clears the recipient key slot. The Quinary accessors work on whatever GetRecipientKey
    /// returns.
    /// </summary>
    public void ResetQuaternaryInput()
    {
        try
        {
            operation.SetRecipientKey(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Puts a default RsaKeyParameters in the recipient key slot, ready for the Quinary setters.
    /// </summary>
    public void SetEmptyQuaternaryInput()
    {
        try
        {
            operation.SetRecipientKey(new RsaKeyParameters());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Two cloned arrays, in the given order, build the recipient key.
    /// </summary>
    public void SetQuaternaryInputPair(byte[] first, byte[] second)
    {
        try
        {
            operation.SetRecipientKey(new RsaKeyParameters((first == null) ? null : (byte[])first.Clone(), (second == null) ? null : (byte[])second.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Six cloned arrays are passed by position to RsaKeyParameters for the recipient key.
    /// </summary>
    public void SetQuaternaryInputSix(byte[] part1, byte[] part2, byte[] part3, byte[] part4, byte[] part5, byte[] part6)
    {
        try
        {
            operation.SetRecipientKey(new RsaKeyParameters((part1 == null) ? null : (byte[])part1.Clone(), (part2 == null) ? null : (byte[])part2.Clone(), (part3 == null) ? null : (byte[])part3.Clone(), (part4 == null) ? null : (byte[])part4.Clone(), (part5 == null) ? null : (byte[])part5.Clone(), (part6 == null) ? null : (byte[])part6.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The Quinary group has the same component mapping as Tertiary but on the recipient key. Data
    /// is the private exponent.
    /// </summary>
    public byte[] GetQuinaryData()
    {
        return operation.GetRecipientKey().GetPrivateExponent();
    }

    /// <summary>
    /// Clones into SetPrivateExponent on the existing recipient key object.
    /// </summary>
    public void SetQuinaryData(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetPrivateExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the private exponent.
    /// </summary>
    public void SetQuinaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetPrivateExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output is stored as the private exponent.
    /// </summary>
    public void SetQuinaryDataText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetPrivateExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Exponent1 from the recipient key.
    /// </summary>
    public byte[] GetQuinaryOutput()
    {
        return operation.GetRecipientKey().GetExponent1();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent1.
    /// </summary>
    public void SetQuinaryOutput(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetExponent1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent1.
    /// </summary>
    public void SetQuinaryOutputRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetExponent1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Exponent1.
    /// </summary>
    public void SetQuinaryOutputText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetExponent1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Exponent2 from the recipient key.
    /// </summary>
    public byte[] GetQuinaryDigest()
    {
        return operation.GetRecipientKey().GetExponent2();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent2.
    /// </summary>
    public void SetQuinaryDigest(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetExponent2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent2.
    /// </summary>
    public void SetQuinaryDigestRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetExponent2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Exponent2.
    /// </summary>
    public void SetQuinaryDigestText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetExponent2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the recipient key exponent.
    /// </summary>
    public byte[] GetQuinaryKey()
    {
        return operation.GetRecipientKey().GetExponent();
    }

    /// <summary>
    /// Clones the exponent before storing it.
    /// </summary>
    public void SetQuinaryKey(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the exponent.
    /// </summary>
    public void SetQuinaryKeyRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// StringHelper.ToBytes output is stored as the exponent.
    /// </summary>
    public void SetQuinaryKeyText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the recipient key coefficient.
    /// </summary>
    public byte[] GetQuinaryIv()
    {
        return operation.GetRecipientKey().GetCoefficient();
    }

    /// <summary>
    /// Clones before SetCoefficient.
    /// </summary>
    public void SetQuinaryIv(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetCoefficient((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the coefficient.
    /// </summary>
    public void SetQuinaryIvRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetCoefficient(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the coefficient.
    /// </summary>
    public void SetQuinaryIvText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetCoefficient(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the recipient key modulus.
    /// </summary>
    public byte[] GetQuinaryTag()
    {
        return operation.GetRecipientKey().GetModulus();
    }

    /// <summary>
    /// Clones the modulus before storing it.
    /// </summary>
    public void SetQuinaryTag(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetModulus((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the modulus.
    /// </summary>
    public void SetQuinaryTagRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetModulus(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the modulus.
    /// </summary>
    public void SetQuinaryTagText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetModulus(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Prime1 from the recipient key.
    /// </summary>
    public byte[] GetQuinaryNonce()
    {
        return operation.GetRecipientKey().GetPrime1();
    }

    /// <summary>
    /// Clones into SetPrime1.
    /// </summary>
    public void SetQuinaryNonce(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetPrime1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime1.
    /// </summary>
    public void SetQuinaryNonceRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetPrime1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Prime1.
    /// </summary>
    public void SetQuinaryNonceText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetPrime1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Exports the recipient private key as text.
    /// </summary>
    public string GetQuinaryLabel()
    {
        return operation.GetRecipientKey().ExportPrivateKey();
    }

    /// <summary>
    /// Imports private key text into the recipient key object already in the slot, rather than
    /// replacing it.
    /// </summary>
    public void SetQuinaryLabel(string text)
    {
        try
        {
            operation.GetRecipientKey().ImportPrivateKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Exports the recipient public key as text.
    /// </summary>
    public string GetQuinaryName()
    {
        return operation.GetRecipientKey().ExportPublicKey();
    }

    /// <summary>
    /// Imports public key text into the existing recipient key object.
    /// </summary>
    public void SetQuinaryName(string text)
    {
        try
        {
            operation.GetRecipientKey().ImportPublicKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Prime2 from the recipient key.
    /// </summary>
    public byte[] GetQuinaryBlob()
    {
        return operation.GetRecipientKey().GetPrime2();
    }

    /// <summary>
    /// Clones into SetPrime2.
    /// </summary>
    public void SetQuinaryBlob(byte[] value)
    {
        try
        {
            operation.GetRecipientKey().SetPrime2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime2.
    /// </summary>
    public void SetQuinaryBlobRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetRecipientKey().SetPrime2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Prime2.
    /// </summary>
    public void SetQuinaryBlobText(string text)
    {
        try
        {
            operation.GetRecipientKey().SetPrime2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clears the signer certificate slot. The Senary accessors all go through
    /// GetSignerCertificate.
    /// </summary>
    public void ResetSenaryInput()
    {
        try
        {
            operation.SetSignerCertificate(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Puts a default CertificateManager2 in the signer slot.
    /// </summary>
    public void SetEmptySenaryInput()
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Builds the signer certificate from one string.
    /// </summary>
    public void SetSenaryInputText(string text)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Clones the bytes before building the signer certificate.
    /// </summary>
    public void SetSenaryInputBytes(byte[] value)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2((value == null) ? null : (byte[])value.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Signer version of SetInputParts. It uses the same store codes.
    /// </summary>
    public void SetSenaryInputParts(int storeType, string store, string password, string subject)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Adds a config string for the signer certificate.
    /// </summary>
    public void SetSenaryInputPartsFull(int storeType, string store, string password, string subject, string config)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, store, password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Cloned encoded bytes take the place of the subject.
    /// </summary>
    public void SetSenaryInputPartsBytes(int storeType, string store, string password, byte[] encoded)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, store, password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Store bytes are cloned before construction.
    /// </summary>
    public void SetSenaryInputBlobParts(int storeType, byte[] store, string password, string subject)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Cloned store bytes plus subject and config.
    /// </summary>
    public void SetSenaryInputBlobPartsFull(int storeType, byte[] store, string password, string subject, string config)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, subject, config));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Store and encoded arrays are cloned separately.
    /// </summary>
    public void SetSenaryInputBlobBytes(int storeType, byte[] store, string password, byte[] encoded)
    {
        try
        {
            operation.SetSignerCertificate(new CertificateManager2(storeType, (store == null) ? null : (byte[])store.Clone(), password, (encoded == null) ? null : (byte[])encoded.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The Senary accessors mirror the Primary mapping on the signer certificate. Text reads
    /// GetNotAfter.
    /// </summary>
    public string GetSenaryText()
    {
        return operation.GetSignerCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns GetPublicBytes from the signer certificate without copying.
    /// </summary>
    public byte[] GetSenaryBytes()
    {
        return operation.GetSignerCertificate().GetPublicBytes();
    }

    /// <summary>
    /// Writes SetKeyData with a clone. The getter reads GetPublicBytes.
    /// </summary>
    public void SetSenaryBytes(byte[] value)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice goes to SetKeyData.
    /// </summary>
    public void SetSenaryBytesRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes from StringHelper.ToBytes go to SetKeyData.
    /// </summary>
    public void SetSenaryText(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetNotBefore from the signer certificate.
    /// </summary>
    public string GetSenaryInfo()
    {
        return operation.GetSignerCertificate().GetNotBefore();
    }

    /// <summary>
    /// Reads GetExtKeyUsage, which SetSenaryName writes.
    /// </summary>
    public string GetSenaryName()
    {
        return operation.GetSignerCertificate().GetExtKeyUsage();
    }

    /// <summary>
    /// Writes the extended key usage text on the signer certificate.
    /// </summary>
    public void SetSenaryName(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetExtKeyUsage(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the signer certificate's MD5 fingerprint string.
    /// </summary>
    public string GetSenaryFingerprint()
    {
        return operation.GetSignerCertificate().GetMd5Fingerprint();
    }

    /// <summary>
    /// Returns GetCommonName from the signer certificate.
    /// </summary>
    public string GetSenarySubject()
    {
        return operation.GetSignerCertificate().GetCommonName();
    }

    /// <summary>
    /// Returns GetPrivateKeyExport from the signer certificate.
    /// </summary>
    public string GetSenaryIssuer()
    {
        return operation.GetSignerCertificate().GetPrivateKeyExport();
    }

    /// <summary>
    /// Returns HasPrivateKey for the signer certificate.
    /// </summary>
    public bool IsSenaryValid()
    {
        return operation.GetSignerCertificate().HasPrivateKey();
    }

    /// <summary>
    /// Returns GetPrivateKeyInfo. SetSenaryAlgorithm writes another member.
    /// </summary>
    public string GetSenaryAlgorithm()
    {
        return operation.GetSignerCertificate().GetPrivateKeyInfo();
    }

    /// <summary>
    /// Returns GetPrivateKeyExportXml from the signer certificate.
    /// </summary>
    public string GetSenaryThumbprint()
    {
        return operation.GetSignerCertificate().GetPrivateKeyExportXml();
    }

    /// <summary>
    /// Returns GetKeyAlgorithmName from the signer certificate.
    /// </summary>
    public string GetSenarySerial()
    {
        return operation.GetSignerCertificate().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Calls SetStorePasswordIfOpen on the signer certificate.
    /// </summary>
    public void SetSenaryAlgorithm(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetStorePasswordIfOpen(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the GetVersion integer.
    /// </summary>
    public int GetSenaryLength()
    {
        return operation.GetSignerCertificate().GetVersion();
    }

    /// <summary>
    /// Returns GetSerialNumber.
    /// </summary>
    public string GetSenaryFormat()
    {
        return operation.GetSignerCertificate().GetSerialNumber();
    }

    /// <summary>
    /// Returns the signer certificate's GetSignature string.
    /// </summary>
    public string GetSenaryUsage()
    {
        return operation.GetSignerCertificate().GetSignature();
    }

    /// <summary>
    /// Returns GetCertData without copying it.
    /// </summary>
    public byte[] GetSenaryData()
    {
        return operation.GetSignerCertificate().GetCertData();
    }

    /// <summary>
    /// Clones before SetCertData.
    /// </summary>
    public void SetSenaryData(byte[] value)
    {
        try
        {
            operation.GetSignerCertificate().SetCertData((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice becomes the certificate data.
    /// </summary>
    public void SetSenaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes become the certificate data.
    /// </summary>
    public void SetSenaryDataText(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetCertData(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetStorePassword, paired with SetSenaryContainer.
    /// </summary>
    public string GetSenaryContainer()
    {
        return operation.GetSignerCertificate().GetStorePassword();
    }

    /// <summary>
    /// Sets the signer store password.
    /// </summary>
    public void SetSenaryContainer(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetStorePassword(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Raw store code for the signer certificate.
    /// </summary>
    public int GetSenaryStoreType()
    {
        return operation.GetSignerCertificate().GetStoreType();
    }

    /// <summary>
    /// Same code table again, for example 21 gives "BCFKSFILE". Unknown codes end as
    /// CryptoException.
    /// </summary>
    public string GetSenaryStoreTypeName()
    {
        try
        {
            int storeType = GetSenaryStoreType();
            switch (storeType)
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
                default:
                    throw new PgpException("The Enum value '" + storeType.ToString() + "' is invalid.");
            }
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Passes the code on with no check here.
    /// </summary>
    public void SetSenaryStoreType(int value)
    {
        try
        {
            operation.GetSignerCertificate().SetStoreType(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Case-insensitive name to code, for example "auto" gives 99. A null or unknown name throws.
    /// </summary>
    public void SetSenaryStoreTypeName(string name)
    {
        try
        {
            if (name == null)
            {
                throw new PgpException("The Enum string value can't be null.");
            }
            switch (name.ToUpper())
            {
                case "USER": SetSenaryStoreType(0); break;
                case "MACHINE": SetSenaryStoreType(1); break;
                case "PFXFILE": SetSenaryStoreType(2); break;
                case "PFXBLOB": SetSenaryStoreType(3); break;
                case "JKSFILE": SetSenaryStoreType(4); break;
                case "JKSBLOB": SetSenaryStoreType(5); break;
                case "PEMKEY_FILE": SetSenaryStoreType(6); break;
                case "PEMKEY_BLOB": SetSenaryStoreType(7); break;
                case "PUBLIC_KEY_FILE": SetSenaryStoreType(8); break;
                case "PUBLIC_KEY_BLOB": SetSenaryStoreType(9); break;
                case "SSHPUBLIC_KEY_BLOB": SetSenaryStoreType(10); break;
                case "P7BFILE": SetSenaryStoreType(11); break;
                case "P7BBLOB": SetSenaryStoreType(12); break;
                case "SSHPUBLIC_KEY_FILE": SetSenaryStoreType(13); break;
                case "PPKFILE": SetSenaryStoreType(14); break;
                case "PPKBLOB": SetSenaryStoreType(15); break;
                case "XMLFILE": SetSenaryStoreType(16); break;
                case "XMLBLOB": SetSenaryStoreType(17); break;
                case "JWKFILE": SetSenaryStoreType(18); break;
                case "JWKBLOB": SetSenaryStoreType(19); break;
                case "SECURITY_KEY": SetSenaryStoreType(20); break;
                case "BCFKSFILE": SetSenaryStoreType(21); break;
                case "BCFKSBLOB": SetSenaryStoreType(22); break;
                case "AUTO": SetSenaryStoreType(99); break;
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
    /// Reads GetSubjectNameText. The setter writes SetKeyAlias.
    /// </summary>
    public string GetSenarySecondaryInfo()
    {
        return operation.GetSignerCertificate().GetSubjectNameText();
    }

    /// <summary>
    /// Sets the key alias on the signer certificate.
    /// </summary>
    public void SetSenarySecondaryInfo(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyAlias(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSubjectAltNames from the signer certificate.
    /// </summary>
    public string GetSenarySecondaryName()
    {
        return operation.GetSignerCertificate().GetSubjectAltNames();
    }

    /// <summary>
    /// Returns GetSubjectKeyHash from the signer certificate.
    /// </summary>
    public string GetSenarySecondaryFingerprint()
    {
        return operation.GetSignerCertificate().GetSubjectKeyHash();
    }

    /// <summary>
    /// Returns GetSubjectText from the signer certificate.
    /// </summary>
    public string GetSenarySecondarySubject()
    {
        return operation.GetSignerCertificate().GetSubjectText();
    }

    /// <summary>
    /// Returns GetIssuerHash from the signer certificate.
    /// </summary>
    public string GetSenarySecondaryIssuer()
    {
        return operation.GetSignerCertificate().GetIssuerHash();
    }

    /// <summary>
    /// Reads GetKeyUsageName, which the next setter writes.
    /// </summary>
    public string GetSenarySecondaryAlgorithm()
    {
        return operation.GetSignerCertificate().GetKeyUsageName();
    }

    /// <summary>
    /// Writes the key usage name on the signer certificate.
    /// </summary>
    public void SetSenarySecondaryAlgorithm(string text)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyUsageName(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetKeyUsageFlags.
    /// </summary>
    public int GetSenarySecondaryLength()
    {
        return operation.GetSignerCertificate().GetKeyUsageFlags();
    }

    /// <summary>
    /// Passes the flags through unchanged.
    /// </summary>
    public void SetSenarySecondaryLength(int value)
    {
        try
        {
            operation.GetSignerCertificate().SetKeyUsageFlags(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns GetSignatureAlgorithm from the signer certificate.
    /// </summary>
    public string GetSenarySecondaryFormat()
    {
        return operation.GetSignerCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// Clears the signer key slot. The Octonary component accessors work on whatever GetSignerKey
    /// returns.
    /// </summary>
    public void ResetSeptenaryInput()
    {
        try
        {
            operation.SetSignerKey(null);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Puts a default RsaKeyParameters in the signer key slot.
    /// </summary>
    public void SetEmptySeptenaryInput()
    {
        try
        {
            operation.SetSignerKey(new RsaKeyParameters());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Two cloned arrays, in order, build the signer key.
    /// </summary>
    public void SetSeptenaryInputPair(byte[] first, byte[] second)
    {
        try
        {
            operation.SetSignerKey(new RsaKeyParameters((first == null) ? null : (byte[])first.Clone(), (second == null) ? null : (byte[])second.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Six cloned arrays are passed by position for the signer key.
    /// </summary>
    public void SetSeptenaryInputSix(byte[] part1, byte[] part2, byte[] part3, byte[] part4, byte[] part5, byte[] part6)
    {
        try
        {
            operation.SetSignerKey(new RsaKeyParameters((part1 == null) ? null : (byte[])part1.Clone(), (part2 == null) ? null : (byte[])part2.Clone(), (part3 == null) ? null : (byte[])part3.Clone(), (part4 == null) ? null : (byte[])part4.Clone(), (part5 == null) ? null : (byte[])part5.Clone(), (part6 == null) ? null : (byte[])part6.Clone()));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// The Octonary component accessors repeat the Tertiary mapping on the signer key. Data is the
    /// private exponent.
    /// </summary>
    public byte[] GetOctonaryData()
    {
        return operation.GetSignerKey().GetPrivateExponent();
    }

    /// <summary>
    /// Clones into SetPrivateExponent on the existing signer key object.
    /// </summary>
    public void SetOctonaryData(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetPrivateExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the private exponent.
    /// </summary>
    public void SetOctonaryDataRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetPrivateExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the private exponent.
    /// </summary>
    public void SetOctonaryDataText(string text)
    {
        try
        {
            operation.GetSignerKey().SetPrivateExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Exponent1 from the signer key.
    /// </summary>
    public byte[] GetOctonaryOutput()
    {
        return operation.GetSignerKey().GetExponent1();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent1.
    /// </summary>
    public void SetOctonaryOutput(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetExponent1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent1.
    /// </summary>
    public void SetOctonaryOutputRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetExponent1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Exponent1.
    /// </summary>
    public void SetOctonaryOutputText(string text)
    {
        try
        {
            operation.GetSignerKey().SetExponent1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Exponent2 from the signer key.
    /// </summary>
    public byte[] GetOctonaryDigest()
    {
        return operation.GetSignerKey().GetExponent2();
    }

    /// <summary>
    /// Cloned copy goes to SetExponent2.
    /// </summary>
    public void SetOctonaryDigest(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetExponent2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Exponent2.
    /// </summary>
    public void SetOctonaryDigestRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetExponent2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Exponent2.
    /// </summary>
    public void SetOctonaryDigestText(string text)
    {
        try
        {
            operation.GetSignerKey().SetExponent2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the signer key exponent.
    /// </summary>
    public byte[] GetOctonaryKey()
    {
        return operation.GetSignerKey().GetExponent();
    }

    /// <summary>
    /// Clones the exponent before storing it.
    /// </summary>
    public void SetOctonaryKey(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetExponent((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the exponent.
    /// </summary>
    public void SetOctonaryKeyRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetExponent(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the exponent.
    /// </summary>
    public void SetOctonaryKeyText(string text)
    {
        try
        {
            operation.GetSignerKey().SetExponent(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the signer key coefficient.
    /// </summary>
    public byte[] GetOctonaryIv()
    {
        return operation.GetSignerKey().GetCoefficient();
    }

    /// <summary>
    /// Clones before SetCoefficient.
    /// </summary>
    public void SetOctonaryIv(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetCoefficient((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the coefficient.
    /// </summary>
    public void SetOctonaryIvRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetCoefficient(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the coefficient.
    /// </summary>
    public void SetOctonaryIvText(string text)
    {
        try
        {
            operation.GetSignerKey().SetCoefficient(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns the signer key modulus.
    /// </summary>
    public byte[] GetOctonaryTag()
    {
        return operation.GetSignerKey().GetModulus();
    }

    /// <summary>
    /// Clones the modulus before storing it.
    /// </summary>
    public void SetOctonaryTag(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetModulus((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as the modulus.
    /// </summary>
    public void SetOctonaryTagRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetModulus(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as the modulus.
    /// </summary>
    public void SetOctonaryTagText(string text)
    {
        try
        {
            operation.GetSignerKey().SetModulus(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Prime1 from the signer key.
    /// </summary>
    public byte[] GetOctonaryNonce()
    {
        return operation.GetSignerKey().GetPrime1();
    }

    /// <summary>
    /// Clones into SetPrime1.
    /// </summary>
    public void SetOctonaryNonce(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetPrime1((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime1.
    /// </summary>
    public void SetOctonaryNonceRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetPrime1(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Prime1.
    /// </summary>
    public void SetOctonaryNonceText(string text)
    {
        try
        {
            operation.GetSignerKey().SetPrime1(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Exports the signer private key as text.
    /// </summary>
    public string GetOctonaryLabel()
    {
        return operation.GetSignerKey().ExportPrivateKey();
    }

    /// <summary>
    /// Imports private key text into the signer key object already in the slot.
    /// </summary>
    public void SetOctonaryLabel(string text)
    {
        try
        {
            operation.GetSignerKey().ImportPrivateKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Exports the signer public key as text.
    /// </summary>
    public string GetOctonaryName()
    {
        return operation.GetSignerKey().ExportPublicKey();
    }

    /// <summary>
    /// Imports public key text into the existing signer key object.
    /// </summary>
    public void SetOctonaryName(string text)
    {
        try
        {
            operation.GetSignerKey().ImportPublicKey(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Prime2 from the signer key.
    /// </summary>
    public byte[] GetOctonaryBlob()
    {
        return operation.GetSignerKey().GetPrime2();
    }

    /// <summary>
    /// Clones into SetPrime2.
    /// </summary>
    public void SetOctonaryBlob(byte[] value)
    {
        try
        {
            operation.GetSignerKey().SetPrime2((value == null) ? null : (byte[])value.Clone());
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// CopyRange slice is stored as Prime2.
    /// </summary>
    public void SetOctonaryBlobRange(byte[] data, int offset, int length)
    {
        try
        {
            operation.GetSignerKey().SetPrime2(StringHelper.CopyRange(data, offset, length));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Text bytes are stored as Prime2.
    /// </summary>
    public void SetOctonaryBlobText(string text)
    {
        try
        {
            operation.GetSignerKey().SetPrime2(StringHelper.ToBytes(text));
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads operation.GetUseDigest. SetOctonaryValid writes through BoolToBit, the call the
    /// constructor makes with false.
    /// </summary>
    public bool IsOctonaryValid()
    {
        return operation.GetUseDigest();
    }

    /// <summary>
    /// Passes the flag to BoolToBit, the same call the constructor uses to start it at false.
    /// </summary>
    public void SetOctonaryValid(bool value)
    {
        try
        {
            operation.BoolToBit(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads GetLastError, while SetOctonaryEnabled writes SetUseOaep. The constructor sets OAEP to
    /// false.
    /// </summary>
    public bool IsOctonaryEnabled()
    {
        return operation.GetLastError();
    }

    /// <summary>
    /// Turns OAEP on or off on the operation.
    /// </summary>
    public void SetOctonaryEnabled(bool value)
    {
        try
        {
            operation.SetUseOaep(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Reads IsLegacyPlatformSecurity. SetOctonaryLocked writes SetUsePss, which the constructor
    /// sets to false.
    /// </summary>
    public bool IsOctonaryLocked()
    {
        return operation.IsLegacyPlatformSecurity();
    }

    /// <summary>
    /// Turns PSS on or off on the operation.
    /// </summary>
    public void SetOctonaryLocked(bool value)
    {
        try
        {
            operation.SetUsePss(value);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Casts operation to SecurityProvider before calling ApplyConfig. If that cast fails, the
    /// InvalidCastException is not caught here, since only PgpException is wrapped.
    /// </summary>
    public string EncodeOctonaryText(string text)
    {
        try
        {
            return ((SecurityProvider)operation).ApplyConfig(text);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Runs GenerateKey on the operation. Any PgpException arrives as CryptoException.
    /// </summary>
    public void ResetOctonaryOutput()
    {
        try
        {
            operation.GenerateKey();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Runs EncryptData using whatever inputs, files, streams and keys the setters have placed on
    /// the operation.
    /// </summary>
    public void FinalizeOctonaryOutput()
    {
        try
        {
            operation.EncryptData();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Runs DecryptData on the operation's current state.
    /// </summary>
    public void FlushOctonary()
    {
        try
        {
            operation.DecryptData();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Calls Reset on the operation. The wrapper and its listener stay as they are.
    /// </summary>
    public void CloseOctonary()
    {
        try
        {
            operation.Reset();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Casts the stream to ByteStream2. A stream whose runtime type is not ByteStream2 throws
    /// InvalidCastException, which escapes unwrapped, while null passes the cast as null.
    /// </summary>
    public void SetOctonaryStream(Stream stream)
    {
        try
        {
            operation.SetInputStream((ByteStream2)stream);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Same cast rule as SetOctonaryStream, applied to the output stream.
    /// </summary>
    public void SetOctonaryOutputStream(Stream stream)
    {
        try
        {
            operation.SetOutputStream((ByteStream2)stream);
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Runs Sign on the operation. Any result is left on the operation, since this method returns
    /// nothing.
    /// </summary>
    public void ReadOctonaryStream()
    {
        try
        {
            operation.Sign();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Returns Verify's bool as given. A PgpException during verification is rethrown as
    /// CryptoException rather than reported as false.
    /// </summary>
    public bool TryReadOctonaryStream()
    {
        try
        {
            return operation.Verify();
        }
        catch (PgpException ex)
        {
            throw new CryptoException(ex);
        }
    }

    /// <summary>
    /// Virtual, so a subclass can intercept text notifications. By default it forwards code and
    /// text to listener.ProcessText and drops them when listener is null.
    /// </summary>
    public virtual void ReadOffsetText(int code, string text)
    {
        if (listener != null)
        {
            listener.ProcessText(code, text);
        }
    }

    /// <summary>
    /// Virtual forwarder for position and amount to listener.ProcessMetric. It does nothing while
    /// listener is null.
    /// </summary>
    public virtual void ReadOffsetValue(long position, int amount)
    {
        if (listener != null)
        {
            listener.ProcessMetric(position, amount);
        }
    }
}
}
