/*
 * Decrypts a CMS enveloped-data message that arrives in pieces and passes the plaintext to an
 * IBlockWriter2. ProcessInput unwraps PEM or sniffed Base64 and feeds a ContentInfo parser that
 * has this object as its sink, keeping unconsumed bytes for the next call. Write buffers up to 64
 * KB and, on its first call, runs InitializeDecryptor. That method reads the parsed EnvelopedData,
 * picks the RecipientInfo matching a configured or supplied certificate, decrypts the content key
 * with a candidate's private key and builds a symmetric decryptor. DecryptBlocks always holds back
 * the last block, so Finish, called after all input, can run TransformFinalBlock to strip PKCS7
 * padding.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class EnvelopedDataDecryptor : IBufferSink
    {
        /// <summary>
        /// Number of leading bytes gathered before deciding whether the input is Base64 text.
        /// </summary>
        private const int DetectionLength = 512;

        private IBlockWriter2 writer;

        private ContentInfo contentInfo = null;

        private byte[] pendingInput = new byte[0];

        /// <summary>
        /// Maps distinguished-name attribute OIDs to the short labels the constructor fills in.
        /// </summary>
        protected internal Hashtable subjectOidNames = new Hashtable();

        private ObjectList certificates = new ObjectList();

        private ICryptoTransform decryptor = null;

        private int pendingBlockLength = 0;

        /// <summary>
        /// Held-back tail of the ciphertext, one cipher input block long; only its first
        /// pendingBlockLength bytes are valid.
        /// </summary>
        private byte[] pendingBlock = null;

        private int bufferedLength = 0;

        private byte[] buffer = new byte[65536];

        /// <summary>
        /// Padding name derived from the chosen recipient's key-encryption OID, returned by
        /// GetKeyEncryptionOid.
        /// </summary>
        private string keyEncryptionPadding = null;

        private string recipientCert = null;

        private string contentAlgorithmOid = null;

        /// <summary>
        /// True until the Base64 decision is made. PEM body input also clears it, because a Base64
        /// decoder is then created directly.
        /// </summary>
        private bool detectBase64 = true;

        /// <summary>
        /// Set when the content key could not be decrypted and a random key was used instead;
        /// Finish then tolerates a final-block failure.
        /// </summary>
        private bool fallbackKeyUsed = false;

        private bool requireOaep = false;

        private int keyBits = 0;

        private Base64Decoder base64Decoder = null;

        private PemBlockReader pemReader = new PemBlockReader();

        /// <summary>
        /// Collects the first 512 bytes for Base64 sniffing; it is set to null once they have been
        /// examined.
        /// </summary>
        private ByteBuffer2 detectionBuffer = new ByteBuffer2();

        private string alternateRecipientCert = "";

        /// <summary>
        /// Allows a random content key when non-OAEP key decryption fails; changed through
        /// SetUseRecipientConfig.
        /// </summary>
        private bool randomKeyOnFailure = true;

        private ByteBuffer2 blockBuffer = new ByteBuffer2();

        private IBlockWriter blockWriter;

        private IStreamBuffer logger;

        /// <summary>
        /// The supplied certificate becomes the first candidate and must have a private key,
        /// otherwise code 222 is raised. Code 201 is raised only when neither a recipient
        /// certificate nor an alternate one is configured and the certificate also has no serial
        /// number.
        /// </summary>
        internal EnvelopedDataDecryptor(IBlockWriter eventSink, IBlockWriter2 output, CertificateManager2 certificate, string recipientCertValue, string alternateRecipientCertValue)
        {
            blockWriter = eventSink;
            writer = output;
            certificates.Clear();
            certificates.Add(certificate);
            contentInfo = new ContentInfo(this);
            recipientCert = recipientCertValue;
            alternateRecipientCert = alternateRecipientCertValue;
            randomKeyOnFailure = true;
            fallbackKeyUsed = false;
            DictionaryHelper.SetValue(subjectOidNames, "1.2.840.113549.1.9.1", "E");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.3", "CN");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.6", "C");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.7", "L");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.8", "S");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.9", "STREET");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.10", "O");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.11", "OU");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.12", "T");
            DictionaryHelper.SetValue(subjectOidNames, "2.5.4.17", "PostalCode");
            if (certificate == null || !certificate.HasPrivateKey())
            {
                throw new PgpException(ErrorCodes.ErrorCode222, "No digital id was specified.");
            }

            string serial = certificate.GetSerialNumber();
            if (recipientCertValue == null || recipientCertValue.Length == 0)
            {
                if (alternateRecipientCertValue == null || alternateRecipientCertValue.Length == 0)
                {
                    if (serial == null || serial.Length == 0)
                    {
                        throw new PgpException(ErrorCodes.ErrorCode201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
                    }
                }
            }
        }

        /// <summary>
        /// Appends a further candidate. findRecipInfoMatch searches candidates in the order they
        /// were added, and the configured-certificate paths use the last candidate's private key.
        /// </summary>
        public void AddRecipient(CertificateManager2 certificate)
        {
            certificates.Add(certificate);
        }

        public string GetContentAlgorithmOid()
        {
            return contentAlgorithmOid;
        }

        public string GetKeyEncryptionOid()
        {
            return keyEncryptionPadding;
        }

        /// <summary>
        /// Also clears fallbackKeyUsed, so the new setting applies cleanly to the next decryption.
        /// </summary>
        public void SetUseRecipientConfig(bool value)
        {
            randomKeyOnFailure = value;
            fallbackKeyUsed = false;
        }

        public bool WasFallbackKeyUsed()
        {
            return fallbackKeyUsed;
        }

        public void SetRequireOaep(bool value)
        {
            requireOaep = value;
        }

        public void SetLogger(IStreamBuffer value)
        {
            logger = value;
        }

        public int GetKeyBits()
        {
            return keyBits;
        }

        /// <summary>
        /// Returns how many bytes of the combined input (pending plus new) the ContentInfo parser
        /// consumed. Returns 0 while input is still held for PEM or Base64 detection.
        /// </summary>
        public int ProcessInput(byte[] data, int offset, int count)
        {
            if (pemReader.Feed(data, offset, count))
            {
                data = pemReader.GetOutputBuffer();
                offset = pemReader.GetOutputOffset();
                count = pemReader.GetOutputLength();
                if (count == 0)
                {
                    return 0;
                }

                if (pemReader.IsInBody())
                {
                    Log(logger, 1, "INFO", "Input message PEM encoded");
                }

                if (base64Decoder == null && pemReader.IsInBody())
                {
                    detectBase64 = false;
                    base64Decoder = new Base64Decoder();
                }
            }

            if (detectBase64)
            {
                if (detectionBuffer != null)
                {
                    // Until 512 bytes have arrived, every call returns 0 with the data held here;
                    // Finish flushes a shorter message.
                    detectionBuffer.Append(data, offset, offset + count);
                    if (detectionBuffer.GetLength() < DetectionLength)
                    {
                        return 0;
                    }

                    data = detectionBuffer.ToByteArray();
                    offset = 0;
                    count = data.Length;
                    detectionBuffer = null;
                }

                // LooksLikeText runs once on the first 512 or more bytes and decides Base64
                // decoding for the whole message. Input it does not flag is passed on unchanged.
                if (SmimeMessageFilter.LooksLikeText(data, offset, count))
                {
                    Log(logger, 1, "INFO", "Input message Base64 encoded");
                    base64Decoder = new Base64Decoder();
                }

                detectBase64 = false;
            }

            if (base64Decoder != null)
            {
                data = base64Decoder.Decode(data, offset, count);
                offset = 0;
                count = data.Length;
            }

            byte[] combined = new byte[pendingInput.Length + count];
            SystemUtils.CopyElements(pendingInput, 0, combined, 0, pendingInput.Length);
            SystemUtils.CopyElements(data, offset, combined, pendingInput.Length, count);
            // Unconsumed bytes are kept and prepended next time, so the parser may stop in the
            // middle of a structure. Example: 12 pending bytes plus 500 new, with 480 consumed,
            // keeps 32.
            int result = contentInfo.DecodeFrom(combined, 0);
            pendingInput = new byte[combined.Length - result];
            SystemUtils.CopyElements(combined, result, pendingInput, 0, combined.Length - result);

            return result;
        }

        public void Write(byte[] array, int offset, int count)
        {
            // The decryptor needs the parsed EnvelopedData header from contentInfo.Body, so it is
            // built on the first Write rather than in the constructor.
            if (decryptor == null)
            {
                InitializeDecryptor();
            }

            // Because the test is >=, a write that would exactly fill the 65536-byte buffer is
            // decrypted at once together with the held bytes. Smaller writes are only appended.
            if (bufferedLength + count >= buffer.Length)
            {
                byte[] combined = new byte[bufferedLength + count];
                SystemUtils.CopyElements(buffer, 0, combined, 0, bufferedLength);
                SystemUtils.CopyElements(array, offset, combined, bufferedLength, count);
                DecryptBlocks(combined, 0, combined.Length);
                bufferedLength = 0;
            }
            else
            {
                SystemUtils.CopyElements(array, offset, buffer, bufferedLength, count);
                bufferedLength += count;
            }
        }

        private static bool IssuerMatches(string issuer, IssuerAndSerialNumber issuerAndSerial)
        {
            // Both names pass through NormalizeDistinguishedName before an exact, case-sensitive
            // string comparison.
            string expected = CertificateEncoding.NormalizeDistinguishedName(CertificateEncoding.ToDistinguishedName(issuerAndSerial.IssuerName.Rdns));
            string actual = CertificateEncoding.NormalizeDistinguishedName(issuer);

            return expected.Equals(actual);
        }

        private void InitializeDecryptor()
        {
            Log(logger, 1, "DECRYPT", "Initializing decryptor");
            string certIssuer = "";
            byte[] certSerial = null;
            byte[] certKeyId = null;
            try
            {
                // A configured RecipientCert takes precedence over the alternate one. Each
                // supplies the issuer, serial and subject key id to look for, while the private
                // key still comes from the candidate list.
                if (recipientCert != null && recipientCert.Length > 0)
                {
                    CertificateManager2 configured = new CertificateManager2(7, recipientCert, "", "*");
                    certIssuer = configured.GetCommonName();
                    certSerial = StringHelper.HexToBytes(configured.GetSerialNumber());
                    certKeyId = configured.GetSubjectKeyId();
                }
                else if (alternateRecipientCert != null && alternateRecipientCert.Length > 0)
                {
                    CertificateManager2 configured = new CertificateManager2(6, alternateRecipientCert, "", "*");
                    certIssuer = configured.GetCommonName();
                    certSerial = StringHelper.HexToBytes(configured.GetSerialNumber());
                    certKeyId = configured.GetSubjectKeyId();
                }
                else
                {
                    // Without configuration, code 201 is raised only when every candidate lacks
                    // both a serial number and a subject key id; one usable value on any candidate
                    // is enough.
                    bool noSerials = true;
                    bool noKeyIds = true;
                    for (int i = 0; i < certificates.GetCount(); i++)
                    {
                        CertificateManager2 candidate = (CertificateManager2)certificates.Get(i);
                        if (noSerials)
                        {
                            noSerials = StringHelper.IsEmpty(candidate.GetSerialNumber());
                        }

                        if (noKeyIds)
                        {
                            noKeyIds = candidate.GetSubjectKeyId() == null || candidate.GetSubjectKeyId().Length == 0;
                        }
                    }

                    if (noSerials && noKeyIds)
                    {
                        throw new PgpException(ErrorCodes.ErrorCode201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
                    }
                }

                // Body.Value must already be EnvelopedData, and its inner content type must be the
                // one accepted OID; otherwise code 193.
                if (!(contentInfo.Body.Value is EnvelopedData))
                {
                    throw new PgpException(ErrorCodes.ErrorCode193, "Data is not encrypted data!");
                }

                EnvelopedData envelopedData = (EnvelopedData)contentInfo.Body.Value;
                LogRecipients(logger, envelopedData, "DECRYPT");
                if (!envelopedData.EncryptedContent.ContentType.objectId.Equals("1.2.840.113549.1.7.1"))
                {
                    throw new PgpException(ErrorCodes.ErrorCode193, "Unrecognized encrypted content type.");
                }

                contentAlgorithmOid = envelopedData.EncryptedContent.EncryptionAlgorithm.Algorithm.objectId;
                // Only seven content-encryption OIDs are accepted: the three under the
                // 2.16.840.1.101.3.4.1 arc plus four others. Anything else is code 194.
                if (!contentAlgorithmOid.Equals("1.2.840.113549.3.7") && !contentAlgorithmOid.Equals("1.2.840.113549.3.2") && !contentAlgorithmOid.Equals("1.2.840.113549.3.4") && !contentAlgorithmOid.Equals("1.3.14.3.2.7") && !contentAlgorithmOid.Equals("2.16.840.1.101.3.4.1.2") && !contentAlgorithmOid.Equals("2.16.840.1.101.3.4.1.22") && !contentAlgorithmOid.Equals("2.16.840.1.101.3.4.1.42"))
                {
                    throw new PgpException(ErrorCodes.ErrorCode194, "Unrecognized encryption algorithm.");
                }

                Asn1Sequence parameters = envelopedData.EncryptedContent.EncryptionAlgorithm.Parameters;
                byte[] iv = null;
                // The IV depends on the algorithm. For the OIDs later mapped to 3des, des and aes,
                // the parameters' content is the IV. For rc2, the encoded parameters are decoded
                // and their Iv field is used. For rc4, the IV stays null.
                if (!contentAlgorithmOid.Equals("1.2.840.113549.3.7") && !contentAlgorithmOid.Equals("1.3.14.3.2.7") && !contentAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal))
                {
                    if (contentAlgorithmOid.Equals("1.2.840.113549.3.2"))
                    {
                        byte[] encodedParameters = parameters.GetEncoded();
                        Rc2Parameters rc2Parameters = new Rc2Parameters();
                        rc2Parameters.DecodeComplete(encodedParameters);
                        iv = rc2Parameters.Iv.content;
                        rc2Parameters.GetKeyBits();
                    }
                }
                else
                {
                    iv = parameters.content;
                }

                // The aes OIDs need a 16-byte IV, and every other algorithm except rc4 needs 8
                // bytes; a wrong length is code 192.
                if (contentAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal) && iv.Length != 16)
                {
                    throw new PgpException(ErrorCodes.ErrorCode192, "Length of initialization vector must be 16.");
                }

                if (!contentAlgorithmOid.Equals("1.2.840.113549.3.4") && !contentAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal) && iv.Length != 8)
                {
                    throw new PgpException(ErrorCodes.ErrorCode192, "Length of initialization vector must be 8.");
                }

                if (envelopedData.RecipientInfos.ChildCount() == 0)
                {
                    throw new PgpException(ErrorCodes.ErrorCode192, "No RecipientInfos specified!");
                }

                RecipientInfo recipient = null;
                int recipientIndex = -1;
                int certificateIndex = -1;
                string unmatched = "";
                // Scans the RecipientInfos in order and stops at the first accepted one. A
                // RecipientInfo is accepted when the configured serial and its issuer both match,
                // when the configured subject key id matches, or when findRecipInfoMatch finds a
                // candidate for it.
                for (int j = 0; j < envelopedData.RecipientInfos.ChildCount(); j++)
                {
                    RecipientInfo info = (RecipientInfo)envelopedData.RecipientInfos.GetChild(j);
                    byte[] rawSerial = info.IssuerAndSerial.SerialNumber.content;
                    byte[] keyId = info.SubjectKeyId.content;
                    // The raw serial is read as a positive big integer and re-encoded. It then
                    // compares by value through AreIntegerBytesEqual and prints as uppercase hex
                    // in events and errors.
                    byte[] serial = new BigIntegerValue(1, rawSerial).ToByteArray();
                    string serialHex = StringHelper.ToHex(serial).ToUpper(CultureInfo.InvariantCulture);
                    string issuer = CertificateEncoding.ToDistinguishedName(info.IssuerAndSerial.IssuerName.Rdns);
                    // A one-element array, so findRecipInfoMatch can hand back the matched
                    // certificate's issuer text.
                    string[] matchedIssuer = new string[1] { "" };
                    bool serialMatched = false;
                    bool issuerMatched = false;
                    bool keyIdMatched = false;
                    bool certificateMatched = false;
                    // A configured serial match records this index even when the issuer differs,
                    // and certificateIndex points at the last candidate. The last such index is
                    // the fallback used after the loop.
                    if (certSerial != null && CertificateEncoding.AreIntegerBytesEqual(serial, certSerial))
                    {
                        serialMatched = true;
                        issuerMatched = IssuerMatches(certIssuer, ((RecipientInfo)envelopedData.RecipientInfos.GetChild(j)).IssuerAndSerial);
                        recipientIndex = j;
                        certificateIndex = certificates.GetCount() - 1;
                        if (issuerMatched)
                        {
                            matchedIssuer[0] = certIssuer;
                        }
                    }
                    else if (certKeyId != null && certKeyId.Length != 0 && BytesEqual(keyId, certKeyId))
                    {
                        keyIdMatched = true;
                        recipientIndex = j;
                        certificateIndex = certificates.GetCount() - 1;
                    }
                    else
                    {
                        // When the configured values do not match, the candidate list is searched.
                        // On success, certIssuer and certSerial switch to that candidate's values
                        // for the issuer check and the logs below.
                        int match = findRecipInfoMatch(((RecipientInfo)envelopedData.RecipientInfos.GetChild(j)).IssuerAndSerial, keyId, certificates, matchedIssuer);
                        if (match >= 0)
                        {
                            certificateIndex = match;
                            certificateMatched = true;
                            recipientIndex = j;
                            certIssuer = ((CertificateManager2)certificates.Get(certificateIndex)).GetCommonName();
                            certSerial = StringHelper.HexToBytes(((CertificateManager2)certificates.Get(certificateIndex)).GetSerialNumber());
                        }
                    }

                    if (blockWriter != null)
                    {
                        // Every RecipientInfo examined, up to and including the accepted one, is
                        // reported to the event sink. The matched issuer text is used when one was
                        // found.
                        blockWriter.WriteBlockEntry((matchedIssuer[0].Length > 0) ? matchedIssuer[0] : issuer, serialHex, StringHelper.ToHex(keyId).ToUpper(CultureInfo.InvariantCulture), contentAlgorithmOid);
                    }

                    if (!certificateMatched && !serialMatched && !keyIdMatched)
                    {
                        int match = findRecipInfoMatch(((RecipientInfo)envelopedData.RecipientInfos.GetChild(j)).IssuerAndSerial, keyId, certificates, matchedIssuer);
                        if (match >= 0)
                        {
                            certificateIndex = match;
                            certificateMatched = true;
                            recipientIndex = j;
                            certIssuer = ((CertificateManager2)certificates.Get(certificateIndex)).GetCommonName();
                            certSerial = StringHelper.HexToBytes(((CertificateManager2)certificates.Get(certificateIndex)).GetSerialNumber());
                        }
                    }

                    // If no issuer text has been matched yet, certIssuer is compared with this
                    // recipient's issuer; this is how a key-id match also gets an issuer for
                    // logging.
                    if (StringHelper.IsEmpty(matchedIssuer[0]))
                    {
                        issuerMatched = IssuerMatches(certIssuer, ((RecipientInfo)envelopedData.RecipientInfos.GetChild(j)).IssuerAndSerial);
                        if (issuerMatched)
                        {
                            matchedIssuer[0] = certIssuer;
                        }
                    }

                    if ((serialMatched & issuerMatched) || keyIdMatched || certificateMatched)
                    {
                        recipient = (RecipientInfo)envelopedData.RecipientInfos.GetChild(j);
                        break;
                    }

                    // Adds a line for each rejected recipient to the detailed error sent to the
                    // event sink.
                    unmatched = unmatched + "\r\nRecipient SerialNumber: " + serialHex + ";  ";
                    unmatched = unmatched + "Recipient Issuer: " + ((matchedIssuer[0].Length > 0) ? matchedIssuer[0] : issuer);
                }

                // Falls back to the last RecipientInfo whose serial matched the configured one but
                // whose issuer did not.
                if (recipient == null && recipientIndex != -1)
                {
                    recipient = (RecipientInfo)envelopedData.RecipientInfos.GetChild(recipientIndex);
                }

                // The full recipient list goes only to WriteTokenCode. The thrown exception
                // carries a shorter message, and both use code 201.
                if (recipient == null)
                {
                    string message = "This certificate cannot be used to decrypt this message. The message can be decrypted with one of the following certificates:" + unmatched;
                    if (blockWriter != null)
                    {
                        blockWriter.WriteTokenCode(ErrorCodes.ErrorCode201, message);
                    }

                    throw new PgpException(ErrorCodes.ErrorCode201, "This certificate cannot be used to decrypt this message. Check the error event for more detailed information.");
                }

                Log(logger, 1, "DECRYPT", "RecipientInfo " + recipientIndex + " Matched");
                Log(logger, 1, "DECRYPT", "Matched Issuer      : " + CertificateEncoding.NormalizeDistinguishedName(certIssuer));
                Log(logger, 1, "DECRYPT", "Matched SerialNumber: " + StringHelper.ToHex(certSerial));
                Log(logger, 1, "DECRYPT", "Encryption algorithm: " + contentAlgorithmOid + " (" + CertificateEncoding.OidToName(contentAlgorithmOid) + ")");
                Log(logger, 3, "DECRYPT", "EncryptedKey        : (" + recipient.EncryptedKey.content.Length + " bytes) " + StringHelper.ToHex(recipient.EncryptedKey.content));
                byte[] ciphertext = recipient.EncryptedKey.content;
                // certificateIndex was set by whichever path matched, so this is the candidate
                // whose private key decrypts the content key.
                CertificateManager2 certificate = (CertificateManager2)certificates.Get(certificateIndex);
                byte[] secretKey = null;
                keyEncryptionPadding = Oids.GetEncryptionPaddingName(recipient.KeyEncryptionAlgorithm.Algorithm.objectId);
                bool bISRSAESOAEP;
                // One key-encryption OID selects plain RSA (bISRSAESOAEP false) and one selects
                // RSAES-OAEP; any other OID is code 194.
                if (!recipient.KeyEncryptionAlgorithm.Algorithm.objectId.Equals("1.2.840.113549.1.1.1"))
                {
                    if (!recipient.KeyEncryptionAlgorithm.Algorithm.objectId.Equals("1.2.840.113549.1.1.7"))
                    {
                        throw new PgpException(ErrorCodes.ErrorCode194, "Unrecognized secret key encryption algorithm (OID: " + recipient.KeyEncryptionAlgorithm.Algorithm.objectId + "). Please use RSA.");
                    }

                    bISRSAESOAEP = true;
                }
                else
                {
                    bISRSAESOAEP = false;
                }

                object privateKey = null;
                // Key algorithm id 3 takes the EC parameter path; every other id uses RSA or DSA
                // parameters.
                if (certificate.GetKeyAlgorithmId() == 3)
                {
                    privateKey = CertificateEncoding.ToEcParametersObject(certificate);
                }
                else
                {
                    privateKey = CertificateEncoding.ToRsaOrDsaParameters(certificate);
                }

                byte[] label = null;
                string sOAEPOaepHashAlg = null;
                string sOAEPMgf1HashAlg = null;
                // The OAEP hash, the MGF1 hash and the label each stay null when their tagged
                // field is absent, and a zero-length label is passed as null.
                if (bISRSAESOAEP)
                {
                    TaggedAlgorithmBlock oaepParameters = (TaggedAlgorithmBlock)recipient.KeyEncryptionAlgorithm.Parameters;
                    if (oaepParameters != null)
                    {
                        if (oaepParameters.TaggedAlgorithm0 != null)
                        {
                            sOAEPOaepHashAlg = Oids.GetHashName(oaepParameters.TaggedAlgorithm0.Algorithm.objectId);
                        }

                        if (oaepParameters.TaggedValue1 != null)
                        {
                            sOAEPMgf1HashAlg = Oids.GetHashName(oaepParameters.TaggedValue1.MaskHashAlgorithm.Oid.objectId);
                        }

                        if (oaepParameters.TaggedAlgorithm2 != null && oaepParameters.TaggedAlgorithm2.Parameters != null && oaepParameters.TaggedAlgorithm2.Parameters.content != null && oaepParameters.TaggedAlgorithm2.Parameters.content.Length != 0)
                        {
                            label = oaepParameters.TaggedAlgorithm2.Parameters.content;
                        }
                    }
                }
                else if (requireOaep)
                {
                    // When requireOaep is set, a non-OAEP recipient is rejected with code 192
                    // before any key decryption is attempted.
                    throw new PgpException(ErrorCodes.ErrorCode192, "S/MIME message was not encrypted with RSAES-OAEP.");
                }

                try
                {
                    secretKey = CryptoUtilities.DecryptWithKeyAdvanced(privateKey, ciphertext, bISRSAESOAEP, label, sOAEPOaepHashAlg, sOAEPMgf1HashAlg);
                    // keyBits is the decrypted key size; for example, a 24-byte key gives 192.
                    keyBits = secretKey.Length * 8;
                    Log(logger, 3, "DECRYPT", "Decrypted secret key: (" + secretKey.Length + " bytes)");
                }
                catch (Exception keyDecryptException)
                {
                    // This applies only to non-OAEP keys with randomKeyOnFailure set. A random key
                    // of the content cipher's size replaces the failed one; for example, 256 bits
                    // gives 32 random bytes, and decryption continues with it. A negative key size
                    // rethrows the original exception.
                    if (!bISRSAESOAEP && randomKeyOnFailure)
                    {
                        int cipherKeyBits = Oids.GetCipherKeyBits(contentAlgorithmOid);
                        if (cipherKeyBits < 0)
                        {
                            throw keyDecryptException;
                        }

                        secretKey = new byte[cipherKeyBits / 8];
                        CryptoUtilities.FillRandomBytes(secretKey);
                        fallbackKeyUsed = true;
                    }
                    else
                    {
                        throw keyDecryptException;
                    }
                }

                SymmetricAlgorithm symmetricAlgorithm = null;
                // Maps the accepted OIDs to algorithm names. Every aes OID uses the same "aes"
                // name, and the key length comes from secretKey.
                if (contentAlgorithmOid.Equals("1.2.840.113549.3.7"))
                {
                    symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("3des");
                }
                else if (contentAlgorithmOid.Equals("1.2.840.113549.3.2"))
                {
                    symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("rc2");
                }
                else if (contentAlgorithmOid.Equals("1.3.14.3.2.7"))
                {
                    symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("des");
                }
                else if (contentAlgorithmOid.Equals("1.2.840.113549.3.4"))
                {
                    symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("rc4");
                }
                else if (contentAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal))
                {
                    symmetricAlgorithm = CryptoUtilities.CreateSymmetricAlgorithm("aes");
                }

                // PKCS7 padding is removed only by TransformFinalBlock in Finish; pendingBlock is
                // sized to one input block.
                CryptoUtilities.SetPaddingMode(symmetricAlgorithm, PaddingMode.PKCS7);
                decryptor = symmetricAlgorithm.CreateDecryptor(secretKey, iv);
                pendingBlock = new byte[decryptor.InputBlockSize];
            }
            catch (Exception exception)
            {
                // Every failure in this method surfaces as EncodingException code 192, including
                // PgpExceptions with their own code. For a PgpException, the original code is
                // appended to the message.
                string message = "Unable to decrypt message: " + PgpException.GetMessage(exception);
                if (exception is PgpException)
                {
                    message = message + " (Code " + ((PgpException)exception).GetErrorCode() + ")";
                }

                throw new EncodingException(exception, ErrorCodes.ErrorCode192, message);
            }
        }

        /// <summary>
        /// Returns the index of the first candidate whose serial (compared as an integer) and
        /// issuer both match, or whose non-empty subject key id equals subjKeyId. Returns -1 when
        /// none matches or the list is empty. Only the serial path writes the issuer into
        /// matchIssuer[0].
        /// </summary>
        private int findRecipInfoMatch(IssuerAndSerialNumber issAndSerial, byte[] subjKeyId, ObjectList ids, string[] matchIssuer)
        {
            int result = -1;
            if (ids == null || ids.GetCount() == 0)
            {
                return -1;
            }

            byte[] bytes = new BigIntegerValue(1, issAndSerial.SerialNumber.content).ToByteArray();
            for (int i = 0; i < ids.GetCount(); i++)
            {
                CertificateManager2 certificate = (CertificateManager2)ids.Get(i);
                string serial = certificate.GetSerialNumber();
                // Odd-length hex gets a leading zero so HexToBytes sees whole bytes; for example,
                // "ABC" becomes "0ABC", which is two bytes.
                serial = ((serial.Length % 2 == 1) ? ("0" + serial) : serial);
                if (!StringHelper.IsEmpty(serial))
                {
                    byte[] serialBytes = StringHelper.HexToBytes(serial);
                    if (CertificateEncoding.AreIntegerBytesEqual(bytes, serialBytes) && IssuerMatches(certificate.GetCommonName(), issAndSerial))
                    {
                        result = i;
                        matchIssuer[0] = certificate.GetCommonName();
                        break;
                    }
                }

                byte[] keyId = certificate.GetSubjectKeyId();
                if (keyId != null && keyId.Length != 0 && BytesEqual(subjKeyId, keyId))
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        public static void LogRecipients(IStreamBuffer logger, EnvelopedData ed, string logHeader)
        {
            // Skips everything unless the logger is set, enabled and at status 2 or above;
            // encrypted key bytes additionally need status 3.
            if (logger == null || logger.GetStatus() < 2 || !logger.GetEnabled())
            {
                return;
            }

            Log(logger, 2, logHeader, "RecipientInfo count: " + ed.RecipientInfos.ChildCount());
            for (int i = 0; i < ed.RecipientInfos.ChildCount(); i++)
            {
                RecipientInfo info = (RecipientInfo)ed.RecipientInfos.GetChild(i);
                Log(logger, 2, logHeader, "-----BEGIN RecipientInfo " + i + "-----");
                Log(logger, 2, logHeader, "CMSVersion      : " + info.Version.Value);
                // Recipients with a non-empty subject key id are logged by key id, the others by
                // issuer and serial.
                if (info.SubjectKeyId.content.Length != 0)
                {
                    Log(logger, 2, logHeader, "SubjectKeyIdentifier   : " + StringHelper.ToHex(info.SubjectKeyId.content));
                }
                else
                {
                    Log(logger, 2, logHeader, "Issuer          : " + CertificateEncoding.ToDistinguishedName(info.IssuerAndSerial.IssuerName.Rdns));
                    Log(logger, 2, logHeader, "SerialNumber    : " + StringHelper.ToHex(info.IssuerAndSerial.SerialNumber.content));
                }

                Log(logger, 2, logHeader, "KeyEncryptionAlg: " + info.KeyEncryptionAlgorithm.Algorithm.objectId + " (" + CertificateEncoding.OidToName(info.KeyEncryptionAlgorithm.Algorithm.objectId) + ")");
                Log(logger, 3, logHeader, "EncryptedKey    : (" + info.EncryptedKey.content.Length + " bytes) " + StringHelper.ToHex(info.EncryptedKey.content));
                Log(logger, 2, logHeader, "-----END RecipientInfo " + i + "-----");
            }

            Log(logger, 2, logHeader, "ContentEncryptionAlg: " + ed.EncryptedContent.EncryptionAlgorithm.Algorithm.objectId + " (" + CertificateEncoding.OidToName(ed.EncryptedContent.EncryptionAlgorithm.Algorithm.objectId) + ") ");
        }

        /// <summary>
        /// Must follow all ProcessInput calls. Flushes any pending PEM block and a detection buffer
        /// shorter than 512 bytes, then decrypts what Write buffered. A ContentInfo that is still
        /// incomplete then raises code 447.
        /// </summary>
        public void Finish()
        {
            byte[] block = pemReader.TakeDecodedBlock();
            if (block != null)
            {
                ProcessInput(block, 0, block.Length);
            }

            if (detectBase64 && detectionBuffer != null && detectionBuffer.GetLength() > 0)
            {
                byte[] detected = detectionBuffer.ToByteArray();
                detectionBuffer = null;
                ProcessInput(detected, 0, detected.Length);
            }

            if (bufferedLength > 0)
            {
                DecryptBlocks(buffer, 0, bufferedLength);
            }

            if (!contentInfo.complete)
            {
                throw new EncodingException(447, "No more data.");
            }

            byte[] output = SecurityProvider.EmptyBytes;
            try
            {
                // The held-back last block goes through TransformFinalBlock, which removes PKCS7
                // padding; its output is written below with the last flag true.
                output = decryptor.TransformFinalBlock(pendingBlock, 0, pendingBlockLength);
            }
            catch (Exception)
            {
                // After a random fallback key, the failure is swallowed and an empty final block
                // is written; otherwise it becomes code 192.
                if (!fallbackKeyUsed)
                {
                    throw new EncodingException(ErrorCodes.ErrorCode192, "Could not decode message.");
                }
            }

            writer.ProcessEncryptedData(output, 0, output.Length, true);
        }

        private void DecryptBlocks(byte[] array, int offset, int count)
        {
            // Joins the held block with the new data and holds back the tail again: the remainder
            // modulo the block size, or a whole block when the length divides evenly. Example with
            // 16-byte blocks: 16 held plus 84 new makes 100, so 4 are held and 96 decrypted. With
            // 96 in total, 16 are held and 80 decrypted.
            blockBuffer.Clear();
            blockBuffer.Append(pendingBlock, 0, pendingBlockLength);
            blockBuffer.Append(array, offset, offset + count);
            pendingBlockLength = blockBuffer.GetLength() % decryptor.InputBlockSize;
            pendingBlockLength = ((pendingBlockLength > 0) ? pendingBlockLength : decryptor.InputBlockSize);
            int length = blockBuffer.GetLength() - pendingBlockLength;
            SystemUtils.CopyElements(blockBuffer.ToByteArray(), length, pendingBlock, 0, pendingBlockLength);
            byte[] output = new byte[length];
            int written = 0;
            try
            {
                // TransformBlock errors become code 220; the plaintext is passed on with last
                // false.
                written = decryptor.TransformBlock(blockBuffer.ToByteArray(), 0, length, output, 0);
            }
            catch (Exception ex)
            {
                throw new EncodingException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + PgpException.GetMessage(ex));
            }

            writer.ProcessEncryptedData(output, 0, written, false);
        }

        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise the lengths and every byte must
        /// match.
        /// </summary>
        public static bool BytesEqual(byte[] a, byte[] b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Emits a message only when the logger is set, enabled and at a status of at least
        /// throttle. For example, status 2 passes levels 1 and 2 but not 3.
        /// </summary>
        private static void Log(IStreamBuffer logger, int throttle, string logHeader, string message)
        {
            if (logger != null && logger.GetStatus() >= throttle && logger.GetEnabled())
            {
                logger.Report(throttle, message, logHeader);
            }
        }
    }
}
