/*
 * Unwraps a message layer by layer and writes the innermost content to an output stream. Input is
 * either pulled from a stream by ProcessMessage or pushed in chunks by WriteData. It flows through
 * ProcessEncryptedData, ProcessDecompressedData, ProcessVerifiedData and ProcessSignedContent in
 * that order; at each step, bytes go either to a decryptor, decompressor or verifier object built
 * with this filter, or straight on to the next method. Each layer's inner header block is split
 * off by ExtractHeaders into the shared currentHeaders field, which the next step inspects to
 * decide whether compression or a signature follows, and per-layer flags record which header block
 * has been found. After the last input, the helpers are finished in a fixed order, the optional
 * MIC digest is completed, and the results are copied into fields that the getters return.
 */
using System;
using System.Globalization;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// One instance handles one message. The helper objects, header flags and one-shot decoder
    /// checks are never reset, so reusing an instance would carry state into the next message.
    /// </summary>
    internal sealed class SmimeMessageFilter : ExpectSession, IBlockWriter2
    {
        /// <summary>
        /// Shorthand that turns off header auto-detection and both expectation checks.
        /// </summary>
        internal SmimeMessageFilter(IBlockWriter writer, object owner, ByteStream2 target) : this(writer, owner, target, false, false, false) { }
        /// <summary>
        /// Same as above, but lets the caller turn on detection of encrypted, compressed and signed
        /// content from the headers.
        /// </summary>
        internal SmimeMessageFilter(IBlockWriter writer, object owner, ByteStream2 target, bool detect) : this(writer, owner, target, detect, false, false) { }

        /// <summary>
        /// writer is handed on to the decryptor, the verifier and any MimePartStream. target is the
        /// stream the final content is written to.
        /// </summary>
        internal SmimeMessageFilter(IBlockWriter writer, object owner, ByteStream2 target, bool detect, bool expectEncryption, bool expectSignature) : base(owner)
        {
            blockWriter = writer;
            output = target;
            autoDetect = detect;
            encryptionExpected = expectEncryption;
            signatureExpected = expectSignature;
        }
        /// <summary>
        /// Thrown both for unexpected unencrypted content and for a missing signature, so callers
        /// cannot tell the two apart by code alone.
        /// </summary>
        public const int EncryptionExpectedError = 773;

        /// <summary>
        /// Returns the comma-separated list set by ApplyConfig. When that list is non-empty,
        /// CheckRequiredSignatureAlgorithms compares it with the verifier's hash algorithm after
        /// verification.
        /// </summary>
        public string IsPlatformSecurityEnabled() { return requiredSignatureAlgorithms; }
        public void ApplyConfig(string value) { requiredSignatureAlgorithms = value; }
        public bool StrictMode() { return strictMode; }
        /// <summary>
        /// Stores the flag that is passed to the SignedMessageVerifier constructor, so it only has
        /// an effect if set before verification begins.
        /// </summary>
        public void SetSynchronizeEvents(bool value) { strictMode = value; }
        /// <summary>
        /// Returns the Base64 text of digest when a digest algorithm is selected, and an empty
        /// array when none is.
        /// </summary>
        public byte[] IsWindowsPlatform()
        {
            if (digestAlgorithm == 0) { return new byte[0]; }
            else { return StringHelper.EncodeBase64(digest, false); }
        }
        /// <summary>
        /// The complement of IsWindowsPlatform: it returns Base64 of digest only when no digest
        /// algorithm is selected. In that case digest can only have been filled from the verifier.
        /// </summary>
        public byte[] GetActiveThread()
        {
            if (digestAlgorithm != 0) { return new byte[0]; }
            else { return StringHelper.EncodeBase64(digest, false); }
        }
        /// <summary>
        /// Must be set before the first layer starts, because CreateMicDigest reads it only when
        /// decryption or decompression begins. Values 1 to 6 select a hash; any other value gives
        /// no MIC.
        /// </summary>
        public void SetDigestAlgorithm(int value) { digestAlgorithm = value; }
        /// <summary>
        /// Before decryption starts, the certificate is only stored and later handed to the
        /// decryptor's constructor. Once a decryptor exists, the certificate must carry a private
        /// key and is added to it as a further recipient.
        /// </summary>
        public void SetSigningCertificate(CertificateManager2 value)
        {
            certificate = value;
            if (decryptor != null && value != null)
            {
                if (!value.HasPrivateKey()) { throw new PgpException(ErrorCodes.ErrorCode222, "No digital id was specified."); }
                decryptor.AddRecipient(value);


            }
        }
        /// <summary>
        /// Added to the decryptor as an extra recipient whenever one is created, whether by
        /// ProcessMessage or by WriteData.
        /// </summary>
        public void SetRolloverCertificate(CertificateManager2 value) { rolloverCertificate = value; }
        /// <summary>
        /// Returns the headers that announced compressed data, saved when decompression began.
        /// </summary>
        public string GetDelay() { return compressedHeaders; }

        /// <summary>
        /// These four getters return data only after ProcessSignedContent has swapped output for a
        /// MimePartStream; otherwise they return null or an empty string.
        /// </summary>
        public byte[] IsReady() { if (output is MimePartStream) { return ((MimePartStream)output).GetResultBytes(); } else { return null; } }
        public string GetContentName() { if (output is MimePartStream) { return ((MimePartStream)output).GetContentType(); } else { return ""; } }
        public string StartTimeoutClock() { if (output is MimePartStream) { return ((MimePartStream)output).GetFileName(); } else { return ""; } }
        public string UpdateDelayClock() { if (output is MimePartStream) { return ((MimePartStream)output).GetUniquePath(); } else { return ""; } }
        public void SetKeepDecodedContent(bool value) { keepDecodedContent = value; }
        public void SetOutputFileName(string value) { outputFileName = value; }
        public void SetLogger(IStreamBuffer value) { logger = value; }
        /// <summary>
        /// Must be set for WriteData to decrypt, because WriteData does not inspect headers to
        /// detect encryption.
        /// </summary>
        public void SetEncrypted(bool value) { isEncrypted = value; }
        /// <summary>
        /// When set, a layer whose extracted headers are empty is treated as compressed data.
        /// </summary>
        public void SetEmptyHeadersAllowed(bool value) { emptyHeadersAllowed = value; }
        public void BoolToBit(bool value) { extractOnly = value; }
        /// <summary>
        /// The stored value is passed unchanged to the verifier's SetVerifyChain when verification
        /// begins.
        /// </summary>
        public void SetSkipRevocationCheck(bool value) { verifyChain = value; }

        public string GetEncryptedHeaders() { return encryptedHeaders; }
        public string GetCharsetModeValue() { return contentAlgorithm; }
        /// <summary>
        /// Turns the content algorithm recorded after decryption into a readable cipher name, using
        /// the recorded key size for RC2.
        /// </summary>
        public string GetConfiguration() { return MapAlgorithmOid(contentAlgorithm, keyBits); }
        /// <summary>
        /// Returns a fixed name for the listed OIDs and the OID itself for anything else. The RC2
        /// OID is named only with a key size of 40, 64 or 128; with 56 it falls through and the OID
        /// is returned. The AES, triple-DES and DES OIDs are named regardless of the key size.
        /// </summary>
        public static string MapAlgorithmOid(string oid, int bits)
        {
            oid = oid.ToUpper(CultureInfo.InvariantCulture);
            if (oid.Equals("1.2.840.113549.3.2") && bits == 40) { return "RC2CBC40"; }
            if (oid.Equals("1.2.840.113549.3.2") && bits == 64) { return "RC2CBC64"; }
            if (oid.Equals("1.2.840.113549.3.2") && bits == 128) { return "RC2CBC128"; }
            if (oid.Equals("2.16.840.1.101.3.4.1.2")) { return "AESCBC128"; }
            if (oid.Equals("2.16.840.1.101.3.4.1.22")) { return "AESCBC192"; }
            if (oid.Equals("2.16.840.1.101.3.4.1.42")) { return "AESCBC256"; }
            if (oid.Equals("1.2.840.113549.3.7")) { return "3DES"; }
            if (oid.Equals("1.3.14.3.2.7")) { return "DES"; }
            return oid;
        }
        public string IsLegacyPlatformSecurity() { return keyEncryptionAlgorithm; }
        public string GetCurrentHeaders() { return currentHeaders; }
        public void SetAutoFlushInput(bool value) { autoFlushInput = value; }
        public void SetPendingContentOutput(bool value) { pendingContentOutput = value; }
        public void SetRecipientCert(string value) { recipientCert = value; }
        public void PassThrough(string value) { recipientCertFile = value; }
        public string ThrowPendingErrors() { return signedHeaders; }
        public string OpenRecordFile() { return capabilities; }
        public void SetIsSigned(bool value) { isSigned = value; }
        /// <summary>
        /// Returns null until verification has started.
        /// </summary>
        public CertificateManager2 GetVerifierSigningCertificate()
        {
            if (verifier == null) { return null; }
            return verifier.GetSignerCertificate();
        }
        /// <summary>
        /// The list goes to the verifier immediately if one exists; otherwise it is passed to the
        /// verifier's constructor when verification begins.
        /// </summary>
        public void SetRecipientCertificates(ObjectList value)
        {
            signerCertificates = value;
            if (verifier != null) { verifier.SetSignerCerts(value); }
        }
        /// <summary>
        /// Creates the list on first use, then pushes the whole list again so that an active
        /// verifier also sees the added certificate.
        /// </summary>
        public void AddRecipientCertificate(CertificateManager2 value)
        {

            if (signerCertificates == null)
            {
                signerCertificates = new ObjectList();
            }
            signerCertificates.Add(value);
            SetRecipientCertificates(signerCertificates);
        }
        public ObjectList GetVerifierSigners()
        {
            if (verifier == null) { return null; }
            return verifier.GetCertificates();
        }
        public string GetSignatureAlgorithm() { return signatureAlgorithm; }
        public string GetSignatureDigestAlgorithm() { return signatureDigestAlgorithm; }
        public string GetSignatureParameters() { return signatureParameters; }
        public ObjectList GetSignerCertificateList() { return signerCertificateList; }
        public bool IsStrictChain() { return strictChain; }
        public void SetStrictChain(bool value) { strictChain = value; }
        public void SetPreferStrongCipher(bool value) { preferStrongCipher = value; }
        public void SetIncludeCertsOnly(bool value) { includeCertsOnly = value; }
        public int GetMaxOutputSize() { return maxOutputSize; }
        /// <summary>
        /// Passed to the MimePartStream created for pending content output; changing it after that
        /// stream exists has no effect.
        /// </summary>
        public void SetMaxOutputSize(int value) { maxOutputSize = value; }
        public void SetUseStrongKeys(bool value) { useStrongKeys = value; }
        /// <summary>
        /// Holds the decryptor's WasFallbackKeyUsed result, which is copied only after the
        /// decryptor finishes; it is false before then.
        /// </summary>
        public bool HasValidEncryption() { return hasValidEncryption; }
        public void SetCertificateStore(ByteStream2 value) { certificateStore = value; }
        /// <summary>
        /// When set, ProcessMessage wraps the input in FramedReadStream if the outer headers
        /// announce chunked transfer encoding.
        /// </summary>
        public void SetDecodeChunked(bool value) { decodeChunked = value; }
        public void SetDecodeEncodings(bool value) { decodeEncodings = value; }
        /// <summary>
        /// Push-style entry point. Calls without last feed their data into the pipeline. A call
        /// with last set runs only the finishing sequence and does not read its data arguments.
        /// </summary>
        public void WriteData(byte[] data, int offset, int count, bool last)
        {

            if (!last)
            {
                if (isEncrypted)
                {

                    // The decryptor is created on the first encrypted chunk and reused for every
                    // later chunk.
                    if (decryptor == null)
                    {

                        decryptor = new EnvelopedDataDecryptor(blockWriter, this, certificate, recipientCert, recipientCertFile);
                        decryptor.SetUseRecipientConfig(useStrongKeys);
                        decryptor.SetRequireOaep(preferStrongCipher);
                        decryptor.SetLogger(logger);
                        if (rolloverCertificate != null)
                        {
                            decryptor.AddRecipient(rolloverCertificate);
                        }


                        LogText(".input", "==Decryptor==\r\n   Cert         : " + (certificate == null ? "Null" : "Issuer(" + certificate.GetCommonName() + ") SeriNum(" + certificate.GetSerialNumber() + ") Subject(" + certificate.GetSubjectNameText() + ")") + "\r\n   RecipientCert: " + recipientCert + "\r\n   RecipCertFile: " + recipientCertFile + "\r\n   RolloverCert : " + (rolloverCertificate == null ? "Null" : "Issuer(" + rolloverCertificate.GetCommonName() + ") SeriNum(" + rolloverCertificate.GetSerialNumber() + ") Subject(" + rolloverCertificate.GetSubjectNameText() + ")"));
                        currentHeaders = "";//Note: the headers have already been decrypted so clear them; if headers are encrypted they will be discovered later during the input processing
                        // Starts a fresh MIC hash for the content inside the encrypted layer.
                        CreateMicDigest();
                    }
                    decryptor.ProcessInput(data, offset, count);
                }
                else
                {
                    // This check runs on every unencrypted chunk, so the first such chunk throws.
                    if (encryptionExpected)//encryption was expected and not found
                    {
                        String message = "Encryption was expected, and an unencrypted message was received.";
                        throw new PgpException(EncryptionExpectedError, message);
                    }
                    ProcessEncryptedData(data, offset, count, false);
                }
            }


            // Helpers are finished in pipeline order, outermost first. The decompressor is
            // finished either before or after the verifier, depending on which layer it belongs
            // to.
            if (last)
            {

                if (decryptor != null)
                {

                    LogText(".debug", "\r\n===Start decryptor.finish()===\r\n");
                    decryptor.Finish();
                    LogText(".debug", "\r\n===End decryptor.finish()===\r\n");
                    LogInfo(logger, 1, "Finished decrypting");
                    // These results are read only after Finish, because they are copied from the
                    // decryptor at this point.
                    contentAlgorithm = decryptor.GetContentAlgorithmOid();
                    keyEncryptionAlgorithm = decryptor.GetKeyEncryptionOid();
                    hasValidEncryption = decryptor.WasFallbackKeyUsed();
                    keyBits = decryptor.GetKeyBits();

                }
                // Decompression that started before verification is the outer of the two layers,
                // so it is finished before the verifier.
                if (!decompressAfterVerify)
                {
                    if (decompressor != null)
                    {

                        decompressor.Finish();
                        LogInfo(logger, 1, "Finished decompressing");

                    }
                }
                if (verifier != null)
                {

                    verifier.Finish();
                    LogInfo(logger, 1, "Finished verifying");
                    signatureAlgorithm = verifier.GetHashAlgorithmName();
                    signerCertificateList = verifier.GetChainCertificates();
                    digest = verifier.GetDigest();
                    capabilities = verifier.GetCapabilities();
                    signatureDigestAlgorithm = verifier.GetSignatureAlgorithm();
                    signatureParameters = verifier.GetSigningTime();

                    // Runs only when a list of required algorithms was configured, and only after
                    // signatureAlgorithm has been set just above.
                    if (!StringHelper.IsEmpty(requiredSignatureAlgorithms)) { CheckRequiredSignatureAlgorithms(); }

                }
                // Decompression found inside signed content is the inner layer, so it is finished
                // after the verifier.
                if (decompressAfterVerify)
                {
                    if (decompressor != null)
                    {

                        decompressor.Finish();
                        LogInfo(logger, 1, "Finished decompressing");

                    }
                }
                // For signed messages no MIC is finished here, and digest keeps the value taken
                // from the verifier.
                if (!isSigned)
                {
                    FinishDigest();//Produce the digest of the MIC on clear content.
                }
                GetSyncLock();
                if (output != null)
                {
                    try
                    {

                        // Flush failures are reported with code 304, the same code used for write
                        // failures.
                        output.Flush();

                    }
                    catch (IOException flushError)
                    {
                        throw new PgpException(304, "Error writing data (" + PgpException.Describe(flushError, true) + ").");
                    }
                }
            }
        }
        /// <summary>
        /// Pull-style entry point: it takes the outer headers and reads the body to its end,
        /// driving the whole pipeline and the finishing sequence in one call.
        /// </summary>
        public void ProcessMessage(String headers, ByteStream2 input)
        {

            originalHeaders = headers;
            // The match needs a CRLF before and after the header and exactly one space after the
            // colon. A Transfer-Encoding line that is the very first header has no leading CRLF
            // and is not detected.
            if (decodeChunked && originalHeaders.ToLower(CultureInfo.InvariantCulture).Contains("\r\ntransfer-encoding: chunked\r\n"))
            {

                input = new FramedReadStream(input);

            }
            currentHeaders = headers;
            LogText(".input", "==Headers==\r\n" + headers);


            // Because && binds tighter than ||, this reads as: isEncrypted, or autoDetect together
            // with both the pkcs7-mime and enveloped-data markers in the headers.
            if (isEncrypted || autoDetect && currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("enveloped-data", StringComparison.Ordinal) != -1)
            {

                LogInfo(logger, 1, "Beginning decryption");
                encryptedHeaders = currentHeaders;//save headers for encapsulated content
                // Set so that ProcessEncryptedData extracts the header block of the decrypted
                // content.
                isEncrypted = true;

                decryptor = new EnvelopedDataDecryptor(blockWriter, this, certificate, recipientCert, recipientCertFile);
                decryptor.SetUseRecipientConfig(useStrongKeys);
                decryptor.SetRequireOaep(preferStrongCipher);
                decryptor.SetLogger(logger);
                if (rolloverCertificate != null)
                {
                    decryptor.AddRecipient(rolloverCertificate);
                }
                LogText(".input", "==Decryptor==\r\n   Cert         : " + (certificate == null ? "Null" : "Issuer(" + certificate.GetCommonName() + ") SeriNum(" + certificate.GetSerialNumber() + ") Subject(" + certificate.GetSubjectNameText() + ")") + "\r\n   RecipientCert: " + recipientCert + "\r\n   RecipCertFile: " + recipientCertFile + "\r\n   RolloverCert : " + (rolloverCertificate == null ? "Null" : "Issuer(" + rolloverCertificate.GetCommonName() + ") SeriNum(" + rolloverCertificate.GetSerialNumber() + ") Subject(" + rolloverCertificate.GetSubjectNameText() + ")"));
                currentHeaders = "";//Note: the headers have already been decrypted so clear them; if headers are encrypted they will be discovered later during the input processing
                CreateMicDigest();


            }
            else
            {
                if (encryptionExpected)//encryption was expected and not found
                {
                    string message = "Encryption was expected, and an unencrypted message was received.";
                    throw new PgpException(EncryptionExpectedError, message);
                }
            }
            LogText(".input", "\r\n\r\n==Input Content==\r\n");
            int read = 0;
            // Allocated once and reused. Each Read overwrites it, so only the first read bytes are
            // valid after each call.
            byte[] buffer = new byte[SecurityProvider.BufferSize];

            try
            {

                // Stops on a zero or negative count.
                while ((read = input.Read(buffer)) > 0)
                {

                    LogData(".input", buffer, 0, read);
                    LogText(".debug", "\r\n===Read " + read + " bytes===\r\n");
                    LogData(".debug", buffer, 0, read);

                    // Once decryption is active, every body byte goes to the decryptor instead of
                    // straight into the pipeline.
                    if (decryptor != null)
                    {
                        decryptor.ProcessInput(buffer, 0, read);
                    }
                    else
                    {
                        ProcessEncryptedData(buffer, 0, read, false);
                    }

                    WaitForTimeout(0);

                }

                // Same finishing sequence as WriteData with last set.
                if (decryptor != null)
                {

                    LogText(".debug", "\r\n===Start decryptor.finish()===\r\n");
                    decryptor.Finish();
                    LogText(".debug", "\r\n===End decryptor.finish()===\r\n");
                    LogInfo(logger, 1, "Finished decrypting");
                    contentAlgorithm = decryptor.GetContentAlgorithmOid();
                    keyEncryptionAlgorithm = decryptor.GetKeyEncryptionOid();
                    hasValidEncryption = decryptor.WasFallbackKeyUsed();
                    keyBits = decryptor.GetKeyBits();

                }
                if (!decompressAfterVerify)
                {
                    if (decompressor != null)
                    {

                        decompressor.Finish();
                        LogInfo(logger, 1, "Finished decompressing");

                    }
                }
                if (verifier != null)
                {

                    verifier.Finish();
                    LogInfo(logger, 1, "Finished verifying");
                    signatureAlgorithm = verifier.GetHashAlgorithmName();
                    signerCertificateList = verifier.GetChainCertificates();
                    digest = verifier.GetDigest();
                    capabilities = verifier.GetCapabilities();
                    signatureDigestAlgorithm = verifier.GetSignatureAlgorithm();
                    signatureParameters = verifier.GetSigningTime();

                    if (!StringHelper.IsEmpty(requiredSignatureAlgorithms)) { CheckRequiredSignatureAlgorithms(); }

                }
                if (decompressAfterVerify)
                {
                    if (decompressor != null)
                    {

                        decompressor.Finish();
                        LogInfo(logger, 1, "Finished decompressing");

                    }
                }
                if (!isSigned)
                {
                    FinishDigest();//Produce the digest of the MIC on clear content.
                }

                GetSyncLock();
                if (output != null)
                {
                    try
                    {

                        output.Flush();

                    }
                    catch (IOException flushError)
                    {
                        throw new PgpException(304, "Error writing data (" + PgpException.Describe(flushError, true) + ").");
                    }
                }

            }
            catch (IOException readError)
            {

                // An empty message is replaced with the exception's full text, so the PgpException
                // still carries a description.
                if (StringHelper.IsEmpty(readError.Message))
                {
                    throw new PgpException(readError, readError.ToString());
                }
                else
                {
                    throw new PgpException(readError);
                }

            }
        }
        /// <summary>
        /// First pipeline step. With no decryptor, the entry points call it with raw body bytes;
        /// the data is logged under .decrypt only when a decryptor exists.
        /// </summary>
        public void ProcessEncryptedData(byte[] data, int offset, int count, bool last)
        {

            if (decryptor != null)
            {
                LogData(".decrypt", data, offset, count);
            }
            // Until the decrypted content's header block is complete, bytes are held in
            // headerBuffer and the call returns without passing anything on.
            if (isEncrypted && !decryptedHeadersFound)
            {
                data = ExtractHeaders(data, offset, count, last);
                offset = 0;
                count = data.Length;
                if (!decryptedHeadersFound) { return; }//Did not find end of headers
                if (!StringHelper.IsEmpty(currentHeaders))
                {
                    LogInfo(logger, 2, "FoundDecryptedHeaders: \r\n-----\r\n" + currentHeaders + "\r\n-----");
                }
            }

            // Only a layer reaching this point before any decompressor or verifier exists can
            // start decompression here. Empty headers count as compressed when emptyHeadersAllowed
            // is set.
            if (decompressor == null && verifier == null)
            {
                if (currentHeaders.Length == 0 && emptyHeadersAllowed || currentHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
                {

                    compressedHeaders = currentHeaders;//save headers for encapsulated content
                    isCompressed = true;

                    decompressAfterVerify = false;
                    decompressor = new ContentDecoder(this, currentHeaders, decompressAfterVerify);

                    currentHeaders = "";//Note: the headers have already been decompressed so clear them; if headers are encrypted they will be discovered later during the input processing
                    // Restarts the MIC hash so that it covers only the decompressed content.
                    CreateMicDigest();
                    LogInfo(logger, 1, "Beginning decompression");
                }
            }
            // Bytes go to the decompressor only when it sits before verification; otherwise they
            // continue unchanged to the next step.
            if (!decompressAfterVerify && decompressor != null)
            {

                decompressor.Decode(data, offset, count);

            }
            else
            {
                ProcessDecompressedData(data, offset, count, last);
            }
        }
        /// <summary>
        /// Second pipeline step: it handles content decompressed before verification, or bytes
        /// passed straight through from the first step.
        /// </summary>
        public void ProcessDecompressedData(byte[] data, int offset, int count, bool last)
        {

            if (!decompressAfterVerify && decompressor != null)
            {
                LogData(".decompress", data, offset, count);
            }
            // Strips the decompressed content's header block once; until that block is complete,
            // the step keeps returning early.
            if (isCompressed && !decompressAfterVerify && !decompressedHeadersFound)
            {
                data = ExtractHeaders(data, offset, count, last);
                offset = 0;
                count = data.Length;
                if (!decompressedHeadersFound) { return; }//Did not find end of headers
                if (!StringHelper.IsEmpty(currentHeaders))
                {
                    LogInfo(logger, 1, "FoundDecompressedHeaders: \r\n-----\r\n" + currentHeaders + "\r\n-----");
                }
            }

            if (verifier == null)
            {
                // Starts verification when the caller marked the message as signed, or when
                // auto-detection finds multipart/signed or signed-data in the current layer's
                // headers.
                if (isSigned || autoDetect && (currentHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal) != -1 || currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-data", StringComparison.Ordinal) != -1))
                {

                    LogInfo(logger, 1, "Beginning verification");
                    signedHeaders = currentHeaders;//save headers for encapsulated content
                    isSigned = true;
                    // The verifier receives the signer certificates gathered so far and the
                    // current layer's headers; those headers are then cleared.
                    verifier = new SignedMessageVerifier(blockWriter, this, signerCertificates, currentHeaders, strictMode);
                    verifier.SetNormalizingLineEndings(strictChain);
                    verifier.SetRequirePss(includeCertsOnly);
                    verifier.SetDetachedContent(certificateStore);
                    verifier.SetLogger(logger);
                    verifier.SetExtractOnly(extractOnly);
                    verifier.SetVerifyChain(verifyChain);
                    currentHeaders = "";
                }
                else if (signatureExpected)//signed was expected and not found
                {
                    string message = "A signature was expected and not provided.";
                    throw new PgpException(EncryptionExpectedError, message);
                }
            }

            // With a verifier, bytes go to it; otherwise they skip verification entirely.
            if (verifier != null)
            {

                verifier.ProcessChunk(data, offset, count);

            }
            else
            {
                ProcessVerifiedData(data, offset, count, last);
            }

        }
        /// <summary>
        /// Third pipeline step: it takes verified content or passed-through bytes, strips the
        /// signed content's headers, and checks whether compressed data sits inside the signature.
        /// </summary>
        public void ProcessVerifiedData(byte[] data, int offset, int count, bool last)
        {

            if (verifier != null)
            {
                LogData(".verify", data, offset, count);
            }
            if (isSigned && !verifiedHeadersFound)
            {
                data = ExtractHeaders(data, offset, count, last);
                offset = 0;
                count = data.Length;
                if (!verifiedHeadersFound) { return; }//Did not find end of headers
                if (!StringHelper.IsEmpty(currentHeaders))
                {
                    LogInfo(logger, 2, "FoundVerifiedHeaders: \r\n-----\r\n" + currentHeaders + "\r\n-----");
                }
            }

            // Only decompression nested inside a signature is detected here: a verifier must exist
            // and no decompressor may have started earlier.
            if (decompressor == null && verifier != null && currentHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
            {

                compressedHeaders = currentHeaders;//save headers for encapsulated content
                isCompressed = true;

                // Marks decompression as the inner layer. This changes the routing in the second
                // and fourth steps and the finishing order.
                decompressAfterVerify = true;
                decompressor = new ContentDecoder(this, currentHeaders, decompressAfterVerify);

                currentHeaders = "";//Note: the headers have already been decompressed so clear them; if headers are encrypted they will be discovered later during the input processing
                CreateMicDigest();
                LogInfo(logger, 1, "Beginning decompression");
            }
            // Sends bytes to the inner decompressor; otherwise they go on as final content.
            if (decompressAfterVerify && decompressor != null)
            {

                decompressor.Decode(data, offset, count);

            }
            else
            {
                ProcessSignedContent(data, offset, count, last);
            }
        }
        /// <summary>
        /// Last pipeline step. It strips the headers of content decompressed after verification,
        /// feeds the MIC for unsigned messages, undoes Base64 or quoted-printable encoding, and
        /// writes the result to output.
        /// </summary>
        public void ProcessSignedContent(byte[] data, int offset, int count, bool last)
        {

            if (decompressAfterVerify && decompressor != null)
            {
                LogData(".decompress", data, offset, count);
            }
            // Headers of content decompressed after verification are extracted here, not in the
            // second step.
            if (decompressAfterVerify && !decompressedHeadersFound)
            {
                data = ExtractHeaders(data, offset, count, last);
                offset = 0;
                count = data.Length;
                if (!decompressedHeadersFound) { return; }//Did not find end of headers
            }

            // The MIC covers the header block followed by a blank line, digested once, and then
            // every content byte.
            if (!isSigned)
            {//digest the MIC

                if (digestAlgorithm != 0)//not Clear
                {

                    if (!micHeadersDigested)
                    {
                        DigestHeaderBytes(StringHelper.FromHexString(currentHeaders + "\r\n\r\n"));//MIC to be calculated across headers and content; headers only for additional content
                        micHeadersDigested = true;
                    }
                    data = StringHelper.CopyRange(data, offset, count);
                    offset = 0;
                    count = data.Length;
                    DigestBytes(data, offset, count);
                }
            }

            // Decided once, from the headers current when the first chunk reaches this point;
            // later header changes never create a decoder.
            if (checkBase64)
            {

                // Decoding is skipped when pending content output is requested or decodeEncodings
                // is off. The match needs exactly one space after the colon.
                if (currentHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64") && !pendingContentOutput && decodeEncodings)
                {

                    base64Decoder = new Base64Decoder();
                    LogInfo(logger, 2, "The encapsulated message is Base64 encoded");//verbose

                }
                checkBase64 = false;
            }
            // The decoder keeps partial groups between chunks, so a four-character group split
            // across chunks still decodes correctly.
            if (base64Decoder != null)
            {
                // This can yield zero bytes, in which case output.Write is still called with a
                // count of 0.
                data = base64Decoder.Decode(data, offset, count);
                offset = 0;
                count = data.Length;
            }

            if (checkQuotedPrintable)
            {

                if (currentHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable") && !pendingContentOutput && decodeEncodings)
                {

                    quotedPrintableDecoder = new QuotedPrintableDecoder();
                    LogInfo(logger, 2, "The encapsulated message is quoted-printable encoded");//verbose

                }
                checkQuotedPrintable = false;
            }
            // Applied after any Base64 decoding of the same chunk.
            if (quotedPrintableDecoder != null)
            {
                data = quotedPrintableDecoder.Decode(data, offset, count);
                offset = 0;
                count = data.Length;
            }

            // Replaces output on the first chunk only, wrapping the previous output. Because the
            // decoder checks above ran while this flag was still set, no transfer decoder is ever
            // created in this mode.
            if (pendingContentOutput)
            {
                pendingContentOutput = false;
                // A .dat log copy is attached only when a logger is set.
                ByteStream2 datLog = logger != null ? new TeeStream2(null, logger, ".dat") : null;
                output = new MimePartStream(outputFileName, currentHeaders, keepDecodedContent, datLog, output, blockWriter, originalHeaders, maxOutputSize);
            }

            try
            {

                output.Write(data, offset, count);

            }
            catch (IOException writeError)
            {

                throw new PgpException(304, "Error writing data (" + PgpException.Describe(writeError, true) + ").");

            }
        }

        /// <summary>
        /// Closes output, which may be the MimePartStream created for pending content; close
        /// failures use code 304.
        /// </summary>
        public void FlushOutput()
        {
            if (output != null)
            {

                try
                {

                    output.Close();

                }
                catch (IOException closeError)
                {

                    throw new PgpException(304, "Error writing data (" + PgpException.Describe(closeError, true) + ").");

                }
            }
        }
        /// <summary>
        /// Overwrites the shared header text that the detection checks and the transfer-decoding
        /// checks read.
        /// </summary>
        public void SetCurrentHeaders(string headers)
        {
            currentHeaders = headers;
        }

        /// <summary>
        /// Maps digestAlgorithm to a hash: 1 sha1, 2 md5 outside FIPS mode, 3 sha-224, 4 sha-256, 5
        /// sha-384, 6 sha-512. Any other value, or 2 in FIPS mode, leaves micHash unchanged. Each
        /// matching call replaces the previous hash, so the MIC restarts at every new layer.
        /// </summary>
        private void CreateMicDigest()
        {
            try
            {

                if (digestAlgorithm == 2 && !SecurityProvider.FipsMode)
                {
                    micHash = new HashComputer("md5");
                }
                if (digestAlgorithm == 1)
                {
                    micHash = new HashComputer("sha1");
                }
                if (digestAlgorithm == 4)
                {
                    micHash = new HashComputer("sha-256");
                }
                if (digestAlgorithm == 5)
                {
                    micHash = new HashComputer("sha-384");
                }
                if (digestAlgorithm == 6)
                {
                    micHash = new HashComputer("sha-512");
                }
                if (digestAlgorithm == 3)
                {
                    micHash = new HashComputer("sha-224");
                }
                if (micHash != null)
                {
                    micHash.InitializeHash();
                }

            }
            catch (Exception error)
            {

                // Any failure while creating or initialising the hash is reported as ErrorCode220.
                throw new PgpException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + PgpException.GetMessage(error));

            }
        }
        private void DigestHeaderBytes(byte[] data)
        {

            if (micHash != null)
            {
                micHash.AppendBytes(data);
            }
        }
        private void DigestBytes(byte[] data, int offset, int count)
        {
            if (micHash != null)
            {
                micHash.AppendBytes(data, offset, count);
            }
        }
        /// <summary>
        /// Leaves digest unchanged when no hash was started.
        /// </summary>
        private void FinishDigest()
        {
            if (micHash != null)
            {
                digest = micHash.FinishHash();
            }
        }

        /// <summary>
        /// Pure ASCII is converted with ToText. Other bytes are treated as UTF-8 only if
        /// re-encoding the decoded text with ToByteArray gives back exactly the same bytes;
        /// otherwise ToText is used.
        /// </summary>
        private static string DecodeHeaderText(byte[] data)
        {
            bool ascii = true;
            
            for (int index = 0; index < data.Length; index++)
            {
                if ((data[index] & 128) != 0)
                {
                    ascii = false;
                    break;
                }
            }

            if (!ascii)
            {
                string decoded = StringHelper.DecodeUtf8(data);
                byte[] encoded = StringHelper.ToByteArray(decoded);
                
                if (StringHelper.BytesEqual(data, encoded))
                {
                    return decoded;
                }
            }
           
            return StringHelper.ToText(data);
        }
        /// <summary>
        /// Accumulates chunks until a blank line closes the header block, then returns the body
        /// bytes that follow it, or an empty array while still waiting. It marks the current
        /// layer's headers as found even when it gives up, so later chunks pass straight through.
        /// </summary>
        private byte[] ExtractHeaders(byte[] data, int offset, int count, bool last)
        {

            if (headerBuffer == null)
            {
                headerBuffer = new ByteBuffer2();
            }
            headerBuffer.Append(data, offset, count);

            int headerEnd = headerBuffer.IndexOf(SecurityProvider.DoubleCrLfBytes);
            byte[] remainder = new byte[0];
            // A blank line at index 0 is not taken as a header end, so the buffer keeps waiting.
            if (headerEnd > 0)
            {
                // On success, currentHeaders becomes the header text and the four separator bytes
                // are skipped. On failure, the whole buffer, separator included, is passed on as
                // body and currentHeaders keeps its previous value.
                if (IsValidHeaderBlock(headerBuffer.Slice(0, headerEnd), true))
                {
                    currentHeaders = DecodeHeaderText(headerBuffer.Slice(0, headerEnd));

                    remainder = headerBuffer.SliceFrom(((headerEnd + 4)));
                }
                else
                {
                    //We found a \r\n\r\n in the data but it did not appear to be headers.
                    //We'll assume there were no headers and give up looking for them.
                    remainder = headerBuffer.ToByteArray();
                }
                // Cleared so that the next layer starts with an empty buffer.
                headerBuffer = null;
                MarkHeadersFound();
            }
            else if (last || (headerBuffer.GetLength() > 4096 && !IsValidHeaderBlock(headerBuffer.ToByteArray(), false)))
            {
                //We've waited long enough and not found headers, so there must be none.
                remainder = headerBuffer.ToByteArray();
                // Reached on the last chunk, or when more than 4096 bytes are buffered and the
                // first line is not a valid header. If the first line is valid, buffering
                // continues past 4096 bytes until a blank line or the last chunk.
                headerBuffer = null;
                MarkHeadersFound();
            }
            return remainder;
        }
        /// <summary>
        /// Sets the flag for whichever layer is extracting, testing layers in pipeline order; this
        /// relies on every outer layer's flag already being true. The final branch covers
        /// decompression after verification.
        /// </summary>
        private void MarkHeadersFound()
        {
            if (isEncrypted && !decryptedHeadersFound)
            {
                decryptedHeadersFound = true;
            }
            else if (isCompressed && !decompressAfterVerify && !decompressedHeadersFound)
            {
                decompressedHeadersFound = true;
            }
            else if (isSigned && !verifiedHeadersFound)
            {
                verifiedHeadersFound = true;
            }
            else
            {
                decompressedHeadersFound = true;
            }
        }
        /// <summary>
        /// With complete false, only the first line is checked, and data without any CRLF is
        /// rejected. The text must be ASCII or round-trip as UTF-8, must parse without error into
        /// at least one header, and must have names free of control characters and of values 127 to
        /// 255, except CR, LF and tab.
        /// </summary>
        public static bool IsValidHeaderBlock(byte[] data, bool complete)
        {

            if (!complete)
            {
                int lineEnd = ByteBuffer2.IndexOf(data, SecurityProvider.CrLfBytes);
                if (lineEnd < 0) { return false; }
                data = StringHelper.CopyRange(data, 0, lineEnd);
            }

            bool ascii = true;
            string text = "";
            
            for (int index = 0; index < data.Length; index++)
            {
                if ((data[index] & 128) != 0)
                {
                    ascii = false;
                    break;
                }
            }

            if (!ascii)
            {
                string decoded = StringHelper.DecodeUtf8(data);
                byte[] encoded = StringHelper.ToByteArray(decoded);
                if (StringHelper.BytesEqual(data, encoded))
                {
                    text = decoded;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                text = StringHelper.ToText(data);
            }

            ObjectList headers = new ObjectList();
            string[] error = new string[1];
            
            HeaderBlock.ParseLines(headers, text, error);
            if (error[0] != null || headers.GetCount() == 0)
            {
                return false;
            }

            for (int headerIndex = 0; headerIndex < headers.GetCount(); headerIndex++)
            {
                string name = ((TextAccumulator)headers.Get(headerIndex)).GetPrefix();
                for (int charIndex = 0; charIndex < name.Length; charIndex++)
                {
                    char current = name[charIndex];
                    // Characters above 255 pass this check, while 127 is rejected.
                    if (current < 32 || (current > 126 && current <= 255))
                    {
                        if ((current != 13 && current != 10 && current != 9))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reports only when the log's status is at least the level. For example, status 1 shows
        /// the level-1 "Beginning decryption" but not the level-2 header dumps.
        /// </summary>
        private static void LogInfo(IStreamBuffer log, int level, string message)
        {
            if (log != null && log.GetStatus() >= level && log.GetEnabled())
            {
                log.Report(level, message, "INFO");
            }
        }

        /// <summary>
        /// Writes the text to the log file named by tag, only when a logger is set and enabled.
        /// </summary>
        private void LogText(String tag, String text)
        {
            if (logger != null && logger.GetEnabled())
            {
                byte[] bytes = StringHelper.GetBytes(text);
                logger.WriteDatFile(tag, bytes, 0, bytes.Length);
            }
        }
        private void LogData(String tag, byte[] data, int offset, int count)
        {

            if (logger != null && logger.GetEnabled())
            {
                logger.WriteDatFile(tag, data, offset, count);
            }
        }
        public const int MaxPendingBytes = 4096;

        /// <summary>
        /// Splits the configured list on commas and passes if any entry maps to the same hash OID
        /// as the signature, ignoring case. Entries whose lookup throws are skipped; if nothing
        /// matches, ErrorCode194 is thrown.
        /// </summary>
        private void CheckRequiredSignatureAlgorithms()
        {
            // Make sure uses required signatures

            String[] required = StringHelper.Split(requiredSignatureAlgorithms, ",");
            if (required != null)
            {
                bool found = false;
                for (int index = 0; index < required.Length; index++)
                {
                    String algorithm = required[index];
                    try
                    {
                        if (StringHelper.EqualsIgnoreCase(Oids.GetHashOid(algorithm), Oids.GetHashOid(signatureAlgorithm)))
                        {
                            found = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                if (!found)
                {
                    throw new PgpException(ErrorCodes.ErrorCode194, "The required signature algorithms are: " + requiredSignatureAlgorithms + " , but the signature algorithms is: " + signatureAlgorithm);
                }
            }
        }


        // Check input data to see if it's object-id wrapping or content-type
        public static bool LooksLikeText(byte[] data, int offset, int count)
        {

            int limit = 5000;//Limit the search to the first 5000 characters

            if (count < 5000)
            {
                limit = count;
            }

            for (int index = offset; index < offset + limit; index++)
            {
                if ((data[index] < 43 && data[index] != ' ' && data[index] != '\r' && data[index] != '\n' && data[index] != '\t') || data[index] > 122)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// 0 means no MIC digest; values 1 to 6 are mapped in CreateMicDigest.
        /// </summary>
        private int digestAlgorithm = 0;
        public const string InputTag = ".input";
        private bool autoDetect = false;
        private bool isCompressed;
        private bool keepDecodedContent = true;
        private bool autoFlushInput = true;
        private bool useStrongKeys = true;
        private bool encryptionExpected;
        private bool signatureExpected;
        public static byte[] ColonBytes = new byte[] { 58 };
        /// <summary>
        /// Filled either by FinishDigest for unsigned content or from the verifier after
        /// verification.
        /// </summary>
        private byte[] digest = new byte[0];
        private string originalHeaders = "";
        private string compressedHeaders = "";
        /// <summary>
        /// Headers of the layer being processed. ExtractHeaders sets them, and they are cleared
        /// whenever a new layer begins.
        /// </summary>
        private string currentHeaders = "";
        private string encryptedHeaders = "";
        private string contentAlgorithm = "";
        private string keyEncryptionAlgorithm = "";
        private string outputFileName = "";
        private string recipientCert = "";
        private string recipientCertFile = "";
        private string signatureAlgorithm = "";
        private string signatureDigestAlgorithm = "";
        private string signedHeaders = "";
        private string capabilities = "";
        private string signatureParameters = "";
        private bool decodeEncodings = true;
        private bool isEncrypted = false;
        public const string DecryptTag = ".decrypt";
        public const string DecompressTag = ".decompress";
        /// <summary>
        /// False means decompression is the outer layer, handled in the second step. True means it
        /// was found inside signed content and runs in the fourth step.
        /// </summary>
        private bool decompressAfterVerify = false;
        /// <summary>
        /// Per-layer header flags set by MarkHeadersFound; each step keeps extracting headers until
        /// its flag is true.
        /// </summary>
        private bool decryptedHeadersFound = false;
        private bool decompressedHeadersFound = false;
        /// <summary>
        /// One-shot check, consumed by the first chunk that reaches ProcessSignedContent.
        /// </summary>
        private bool checkBase64 = true;
        public const string VerifyTag = ".verify";
        private bool checkQuotedPrintable = true;
        private bool verifiedHeadersFound = false;
        private bool micHeadersDigested = false;
        /// <summary>
        /// When set, the first content chunk replaces output with a MimePartStream.
        /// </summary>
        private bool pendingContentOutput = false;
        private bool isSigned = false;
        private bool hasValidEncryption = false;
        private bool emptyHeadersAllowed;
        private bool extractOnly;
        private bool verifyChain;
        public const string DebugTag = ".debug";
        /// <summary>
        /// Null between header extractions; ExtractHeaders creates it when needed.
        /// </summary>
        private ByteBuffer2 headerBuffer;
        private bool decodeChunked;
        /// <summary>
        /// May be replaced by a MimePartStream that wraps the stream given to the constructor.
        /// </summary>
        private ByteStream2 output;
        private CertificateManager2 certificate;
        private ObjectList signerCertificates;
        private CertificateManager2 rolloverCertificate;
        private ObjectList signerCertificateList;
        private HashComputer micHash;
        private EnvelopedDataDecryptor decryptor;
        private ContentDecoder decompressor;
        private SignedMessageVerifier verifier;
        private Base64Decoder base64Decoder;
        private QuotedPrintableDecoder quotedPrintableDecoder;
        public const int HighBitMask = 128;
        private bool strictChain;
        private bool preferStrongCipher;
        private bool includeCertsOnly;
        private IStreamBuffer logger;
        public const int StateNone = 0;
        public const int StateFirst = 1;
        public const int StateSecond = 2;
        public const int StateUnset = -1;
        private int maxOutputSize;
        private int keyBits;
        private IBlockWriter blockWriter;
        private ByteStream2 certificateStore;
        private String requiredSignatureAlgorithms = "";
        private bool strictMode = false;
    }
}
