/*
 * Runs JWS signing, verification and payload extraction over streams, files or in-memory bytes.
 * Each public entry point opens a source and a destination and reads the whole input. It then
 * works on a shared JweScratchState, whose Header holds the JOSE header, PrimaryBuffer the payload
 * and SecondaryBuffer the signature, and closes the streams in a finally block. Signing and
 * verifying both build their input as encoded header, dot, encoded payload, and choose the HMAC,
 * EC, RSA or none path from the header. Settings come from setters or ApplyConfigProperty, and an
 * optional callback hears about each parsed header member.
 */
using System;
using System.IO;
using Ixvazo;

namespace Ixvazo
{
    /// <summary>
    /// Configuration names not handled in ApplyConfigProperty are passed to SecurityProvider, and
    /// WriteTokenCode overrides its hook.
    /// </summary>
    internal class JwsProcessor : SecurityProvider
    {

        // The data buffer holds either input or output data.

        private bool overwrite = false; // Set to true if an existing output file can be overwritten.

        /// <summary>
        /// Set by SetAlgorithm together with the header's algorithm index. StrictValidation
        /// compares a parsed header against this value, and ClearState resets it to 0.
        /// </summary>
        private int algorithm = 0;

        CertificateManager2 certificate = null; // Signature certificate.

        /// <summary>
        /// closeInput and closeOutput are decided on each run by OpenStreams: true for streams it
        /// creates, otherwise copied from the ...AfterProcess settings.
        /// </summary>
        private bool closeInput = false; // Close the source stream after processing.

        private bool closeOutput = false; // Close the destination stream after processing.

        /// <summary>
        /// CloseStreams nulls a stream only when it closes it, so a caller stream that is not
        /// closed stays set for the next run. A stream OpenStreams created is closed and cleared.
        /// </summary>
        ByteStream2 inputStream = null; // Source stream.

        ByteStream2 outputStream = null; // Destination stream.

        /// <summary>
        /// Stays null unless the constructor's callbackRef implements ITitleReader; every notify
        /// method checks for null.
        /// </summary>
        protected internal ITitleReader callback;

        /// <summary>
        /// Working set shared by all operations. Sign, Verify and Reencode each mutate it, so
        /// values from one run remain visible to the next until ResetState.
        /// </summary>
        JweScratchState state = new JweScratchState();
        /// <summary>
        /// Payload bytes from SetPayload. OpenStreams reads from them when neither an input stream
        /// nor an input file is set.
        /// </summary>
        TextBuffer data = new TextBuffer();
        /// <summary>
        /// Receives the output bytes when the destination was an in-memory stream; CloseStreams
        /// copies them in, and GetSignatureBytes and GetSignatureText read them.
        /// </summary>
        TextBuffer serialized = new TextBuffer();
        TextBuffer inputFile = new TextBuffer();
        TextBuffer outputFile = new TextBuffer();
        /// <summary>
        /// Comma-separated algorithm names that StrictValidation accepts in addition to the
        /// configured algorithm.
        /// </summary>
        TextBuffer allowedAlgorithms = new TextBuffer();
        private bool closeInputStreamAfterProcess = false;
        private bool closeOutputStreamAfterProcess = false;
        /// <summary>
        /// The HMAC secret in its configured encoding; ConvertEncoding with keyEncoding produces
        /// the bytes actually used.
        /// </summary>
        ByteBuffer3 key = new ByteBuffer3();

        int keyEncoding = 0;
        int serializationType = 0;
        private bool strictValidation = false;
        private bool validateCertChain = false;
        private int securityFlags = 0;
        /// <summary>
        /// Copied into the header's entries when signing. Parsing a header clears it and refills it
        /// with every member read, so after a verify it holds the received header rather than
        /// entries added by AddCustomHeader.
        /// </summary>
        ObjectList customHeaders = new ObjectList(); // Certificates and parameters to add to the JOSE header.
        /// <summary>
        /// ClearState runs first and the defaults follow, so the defaults below are set only here.
        /// ResetState later clears payload, files, key, header state and certificate, but keeps
        /// serialization type, key encoding, security flags, stream-closing options, strict and
        /// chain validation, and the allowed list.
        /// </summary>
        public JwsProcessor(object callbackRef, object owner) : base(owner)
        {
            if (callbackRef is ITitleReader)
            {
                callback = (ITitleReader)callbackRef;
            }

            ClearState();

            serializationType = 0; // Compact serialization.
            keyEncoding = 0;

            // 16 is the bit that VerifyCertificateChain clears whenever trusted roots have been
            // added.
            securityFlags = 16;

            closeInputStreamAfterProcess = true;
            closeOutputStreamAfterProcess = true;

            strictValidation = false;

            validateCertChain = true;

            allowedAlgorithms.Clear();

        }

        public void SetPayload(byte[] value)
        {
            data.SetBytes(value);
        }
        public byte[] GetLastError()
        {
            return data.GetBytes();
        }
        public string GetInputFileName()
        {
            return inputFile.GetText();
        }

        /// <summary>
        /// Stores the input file path; OpenStreams opens it when no input stream is set.
        /// </summary>
        public void ParseIntLenient(string value)
        {
            inputFile.SetText(value);
        }
        public string GetOutputFileName()
        {
            return outputFile.GetText();
        }
        /// <summary>
        /// When set and no output stream is given, OpenStreams writes to this file instead of to
        /// memory.
        /// </summary>
        public void SetOutputFileName(string value)
        {
            outputFile.SetText(value);
        }
        public byte[] GetSignatureBytes()
        {
            return serialized.GetBytes();
        }
        public string GetSignatureText()
        {
            return serialized.GetText();
        }
        public string GetKeyId()
        {
            return ((JwsHeader2)state.Header).GetKeyId();
        }
        public void SetKeyId(string value)
        {
            state.Header.SetKeyId(value);
        }
        public int IsReady()
        {
            return state.Header.GetX5u();
        }
        /// <summary>
        /// Updates both the local value used by StrictValidation and the header's algorithm index,
        /// which selects the signing path and the hash.
        /// </summary>
        public void SetAlgorithm(int value)
        {
            algorithm = value;
            state.Header.SetAlgIndex(value);
        }
        public string GetCharsetModeValue()
        {
            return ((JwsHeader2)state.Header).GetX5c();
        }
        public void SetIncludeCertificateFormat(int value)
        {
            state.Header.SetFlags(value);
        }
        public int IsLegacyPlatformSecurity()
        {
            return state.Header.GetX5t();
        }
        public void SetIssuerCerts(string value)
        {
            state.Header.SetContentType(value);
        }
        public string GetIssuerCerts()
        {
            return state.Header.GetCertificateThumbprint();
        }
        public byte[] GetKeyBytes()
        {
            return key.GetBytes();
        }
        /// <summary>
        /// The bytes are interpreted by keyEncoding only when the key is used, so SetKeyBytes and
        /// SetKeyEncoding can be called in either order.
        /// </summary>
        public void SetKeyBytes(byte[] value)
        {
            key.SetData(value);
        }
        public bool GetOverwrite()
        {
            return overwrite;
        }
        public void SetOverwrite(bool value)
        {
            overwrite = value;
        }

        public int GetKeyEncoding()
        {
            return keyEncoding;
        }
        public void SetKeyEncoding(int value)
        {
            keyEncoding = value;
        }
        public Int32 GetSecurityFlags()
        {
            return securityFlags;
        }
        public void SetSecurityFlags(int value)
        {
            securityFlags = value;
        }

        public bool GetValidateCertChain()
        {
            return validateCertChain;
        }
        public void SetValidateCertChain(bool value)
        {
            validateCertChain = value;
        }
        public ObjectList GetCustomHeaders()
        {
            return customHeaders;
        }

        public ObjectList GetHeaderEntries()
        {
            return state.Header.GetCustomHeaders();
        }
        /// <summary>
        /// Passes the list to the header's SetCustomHeaders, which in JwsHeader2 keeps the
        /// reference and uses the list as trusted roots for x5c validation.
        /// </summary>
        public void SetHeaderEntries(ObjectList value)
        {
            state.Header.SetCustomHeaders(value);
        }
        /// <summary>
        /// Goes through the header's AddKeyReference, so the certificate joins the trusted-root
        /// list used when an x5c chain is validated.
        /// </summary>
        public void AddRootCertificate(string value)
        {
            state.Header.AddKeyReference(value);
        }

        public void AddCertificateReference(string value, int encodedType, string storePassword, string subject)
        {
            state.Header.AddCertificateReference(value, encodedType, storePassword, subject);
        }
        public void SetCertificate(CertificateManager2 value)
        {
            certificate = value;
        }
        public CertificateManager2 GetCertificate()
        {
            return certificate;
        }
        public void ResetState()
        {
            ClearState();
        }
        public void SignToStream()
        {
            Sign();
        }
        public void VerifyFromStream()
        {
            Verify();
        }
        /// <summary>
        /// Added to the processor list, which is copied into the header at signing time; parsing a
        /// token later clears this list.
        /// </summary>
        public void AddCustomHeader(string name, string value, int valueType)
        {
            JwsHeader2.AddHeader(customHeaders, name, value, valueType);
        }
        public void ReadFromStream()
        {
            Reencode();
        }
        public void SetInputStream(ByteStream2 value)
        {
            inputStream = value;
        }
        public void SetOutputStream(ByteStream2 value)
        {
            outputStream = value;
        }

        /// <summary>
        /// Each recognized name works as both getter and setter: without a value it returns the
        /// current setting as text, and with a value it stores it and returns an empty string.
        /// Unmatched names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("SerializationType"))
            {
                if (property.IsValueless())
                {
                    return serializationType.ToString() ?? "";
                }
                serializationType = property.GetIntValue();
            }
            else if (property.IsNamed("StrictValidation"))
            {
                if (property.IsValueless())
                {
                    return strictValidation.ToString() ?? "";
                }
                strictValidation = property.GetBooleanValue();
            }
            else if (property.IsNamed("AllowedSigningAlgorithms"))
            {
                if (property.IsValueless())
                {
                    return allowedAlgorithms.GetText();
                }
                allowedAlgorithms.SetText(property.GetRawValue());
            }
            else if (property.IsNamed("ValidateCertChain"))
            {
                if (property.IsValueless())
                {
                    return GetValidateCertChain().ToString() ?? "";
                }
                this.SetValidateCertChain(property.GetBooleanValue());
            }
            else
            {
                // RawHeader is read-only here: the valueless form returns the header JSON from
                // ToString, while a RawHeader with a value falls through to the base class.
                if (property.IsNamed("RawHeader") && property.IsValueless())
                {
                    return state.Header.ToString() ?? "";
                }

                if (property.IsNamed("CloseInputStreamAfterProcess"))
                {
                    if (property.IsValueless())
                    {
                        return closeInputStreamAfterProcess.ToString() ?? "";
                    }
                    closeInputStreamAfterProcess = property.GetBooleanValue();
                }
                else if (property.IsNamed("CloseOutputStreamAfterProcess"))
                {
                    if (property.IsValueless())
                    {
                        return this.closeOutputStreamAfterProcess.ToString() ?? "";
                    }
                    this.closeOutputStreamAfterProcess = property.GetBooleanValue();
                }
                else if (property.IsNamed("KeyEncoding"))
                {
                    if (property.IsValueless())
                    {
                        return keyEncoding.ToString() ?? "";
                    }
                    keyEncoding = property.GetIntValue();
                }
                else if (property.IsNamed("SSLSecurityFlags"))
                {
                    if (property.IsValueless())
                    {
                        return GetSecurityFlags().ToString() ?? "";
                    }
                    securityFlags = property.GetIntValue();
                }
                else if (!property.IsValueless() && property.IsNamed("AddRootCertificate"))
                {
                    // Set-only: each call adds one more root, and a valueless query falls through
                    // to the base class.
                    this.AddRootCertificate(property.GetRawValue());
                }
                else if (property.IsNamed("IssuerCerts"))
                {
                    if (property.IsValueless())
                    {
                        return this.GetIssuerCerts();
                    }
                    this.SetIssuerCerts(property.GetRawValue());
                }
                else if (property.IsNamed("IncludeCertificateFormat"))
                {
                    if (property.IsValueless())
                    {
                        return this.IsLegacyPlatformSecurity().ToString() ?? "";
                    }
                    this.SetIncludeCertificateFormat(property.GetIntValue());
                }
                else
                {
                    return base.ApplyConfigProperty(property);
                }
            }

            return "";

        }

        /// <summary>
        /// algorithm is zeroed here, so SetAlgorithm must be called again after ResetState for
        /// StrictValidation to compare against the intended value.
        /// </summary>
        private void ClearState()
        {
            data.Clear();
            serialized.Clear();
            inputFile.Clear();
            outputFile.Clear();

            state.Reset();
            key.Clear();

            customHeaders.Clear();

            algorithm = 0;
            overwrite = false;
            closeInput = false;
            closeOutput = false;
            certificate = null;

        }

        /// <summary>
        /// Input comes from a caller stream if set, otherwise the named file, otherwise the payload
        /// bytes. Output goes to a caller stream, the named file, or a memory stream. closeInput
        /// and closeOutput record which of these CloseStreams closes afterwards.
        /// </summary>
        private void OpenStreams()
        {

            // Checked only when output would go to a file: no output stream, a non-empty file
            // name, Overwrite false, and the helper's result for that name.
            if (outputStream == null && outputFile.GetLength() > 0 && !overwrite && XmlSignatureHelper.ParseBoolean(outputFile.GetText()))
            {
                throw new PgpException(207, "OutputFile already exists and Overwrite is False.");
            }

            // Both flags are reset before the decision, so a previous run's values do not carry
            // over.
            closeInput = closeOutput = false;

            if (inputStream == null) // Source stream setting.
            {
                closeInput = true;
                if (inputFile.GetLength() > 0)
                {
                    try
                    {
                        inputStream = new FileInputStream(inputFile.GetText());
                    }
                    catch (System.IO.FileNotFoundException e)
                    {
                        // A FileNotFoundException becomes code 305; other exceptions from opening
                        // the file propagate unchanged.
                        throw new PgpException(305, "An I/O exception has occurred: " + PgpException.GetMessage(e));
                    }
                }
                else
                {
                    // Input falls back to the bytes set by SetPayload.
                    inputStream = new ByteArrayDataSource(data.GetBytes());
                }
            }
            else
            {
                closeInput = closeInputStreamAfterProcess;
            }

            if (outputStream == null) // Destination stream setting.
            {
                closeOutput = true;
                if (outputFile.GetLength() > 0)
                {
                    try
                    {
                        outputStream = new FileOutputStream(outputFile.GetText());
                    }
                    catch (System.IO.FileNotFoundException f)
                    {
                        throw new PgpException(306, "An I/O exception has occurred: " + PgpException.GetMessage(f));
                    }
                }
                else
                {
                    // CloseStreams later copies this memory into serialized.
                    outputStream = new MemoryOutputStream(); // Output ends up in memory.
                    return;
                }
            }
            else
            {
                closeOutput = this.closeOutputStreamAfterProcess;
            }
        }

        /// <summary>
        /// Only closes what OpenStreams marked for closing; an IOException during closing becomes
        /// code 304.
        /// </summary>
        private void CloseStreams()
        {

            try
            {
                if (closeInput && inputStream != null)
                {
                    inputStream.ou();
                    inputStream = null;
                }

                if (closeOutput && outputStream != null)
                {
                    // The bytes must be copied before ou is called and the field is nulled,
                    // because afterwards this output is no longer reachable.
                    if (outputStream is MemoryOutputStream)
                    {
                        serialized.SetBytes(((MemoryOutputStream)outputStream).ToArray());
                    }

                    outputStream.ou();
                    outputStream = null;
                }
            }
            catch (IOException)
            {
                throw new PgpException(304, "Error writing data.");
            }
        }

        /// <summary>
        /// CloseStreams runs in finally, so caller streams and memory output are handled even when
        /// signing throws.
        /// </summary>
        private void Sign()
        {
            OpenStreams();

            try
            {
                state.PrimaryBuffer.Clear();
                JwsUtil.CopyStream(inputStream, state.PrimaryBuffer); // Read the payload.
                // The payload must already be in PrimaryBuffer, because the signing input is built
                // from it.
                PrepareSignature(state);

                this.WriteSerialization(state);
            }
            finally
            {
                CloseStreams();
            }

        }

        /// <summary>
        /// The payload is written only after ValidateSignature returns, because every failed check
        /// throws first; this method writes nothing for a bad signature.
        /// </summary>
        private void Verify()
        {
            OpenStreams();
            try
            {
                TextBuffer input = new TextBuffer();
                JwsUtil.CopyStream(inputStream, input);
                this.ParseSerialization(input.GetText(), state);
                // Relies on the header, payload and signature that ParseSerialization just left in
                // state.
                ValidateSignature(state);

                WritePayload();
            }
            finally
            {
                CloseStreams();
            }

        }

        /// <summary>
        /// The same parse as Verify but without ValidateSignature, so the payload is extracted
        /// regardless of the signature. A header with x5c can still trigger chain validation during
        /// parsing when ValidateCertChain is on.
        /// </summary>
        private void Reencode()
        {
            OpenStreams();
            try
            {
                TextBuffer input = new TextBuffer();
                JwsUtil.CopyStream(inputStream, input);
                this.ParseSerialization(input.GetText(), state);
                WritePayload();

            }
            finally
            {
                CloseStreams();
            }
        }

        /// <summary>
        /// Branch order matters: the header is tested for the HMAC case first, then EC, then the
        /// RSA family, then none. The first match picks the signer, and anything else throws 206.
        /// </summary>
        private void PrepareSignature(JweScratchState target)
        {
            target.Header.SetCertificateReference(certificate);

            // Processor-level custom headers become header entries here, so they appear in the
            // header JSON and are therefore signed.
            target.Header.SetHeaderEntries(customHeaders);

            if (target.Header.GetJku()) // Symmetric key.
            {
                if (key.GetLength() <= 0)
                {
                    throw new PgpException(203, "Key must be specified.");
                }
                ByteBuffer3 decodedKey = new ByteBuffer3();

                // A zero-length key has already thrown 203. The key is decoded into a fresh
                // buffer, leaving the stored key unchanged.
                XmlSignatureHelper.ConvertEncoding(key, keyEncoding, decodedKey);
                SignHmac(decodedKey.GetBytes(), target);
            }
            else if (target.Header.GetKeyId())
            {
                // Passing false makes LoadKey throw 205 when IsPublicKeyMissing reports true.
                EcKeyPair keyPair = LoadKey(certificate, false);
                if (keyPair.IsPublicKeyMissing())
                {
                    throw new PgpException(205, "Certificate must be specified.");
                }
                SignEcc(keyPair, target);
            }
            else if (target.Header.IsRsaFamily())
            {
                // RSA signing requires a certificate that carries a private key; a null
                // certificate fails the same test.
                if (certificate == null || !certificate.HasPrivateKey())
                {
                    throw new PgpException(205, "Certificate must be specified.");
                }
                SignRsa(certificate, target);
            }
            else if (target.Header.GetHeaderType()) // none
            {
                // No signature is computed.
            }
            else
            {
                throw new PgpException(206, "Unsupported JWS algorithm.");
            }

        }

        /// <summary>
        /// Optionally restricts the algorithm, then verifies using the same header tests and order
        /// as PrepareSignature. A verifier returning false becomes code 202.
        /// </summary>
        private void ValidateSignature(JweScratchState target)
        {

            bool verified = false;

            // Under StrictValidation, the token's algorithm index must equal the configured
            // algorithm, or its name must appear in AllowedSigningAlgorithms. For example, with a
            // different configured index and the list "HS256,RS256", a token with alg "RS256" is
            // accepted; the same token with an empty list gets 202.
            if (this.strictValidation)
            {
                bool allowed = target.Header.GetX5u() == this.algorithm;
                if (!allowed && this.allowedAlgorithms.GetLength() > 0)
                {
                    ValueStack names = new ValueStack();
                    string[] parts = StringHelper.Split(this.allowedAlgorithms.GetText(), ",");
                    for (int i = 0; i < parts.Length; i++)
                    {
                        names.PushString(parts[i]);
                    }
                    allowed = (names.IndexOf(target.Header.GetAlgName()) >= 0);
                }
                if (!allowed)
                {
                    throw new PgpException(202, "Failed to verify signature: invalid Algorithm.");
                }
            }
            if (target.Header.GetJku()) // Symmetric key.
            {
                if (this.key.GetLength() <= 0)
                {
                    throw new PgpException(203, "Key must be specified.");
                }
                ByteBuffer3 decodedKey = new ByteBuffer3();
                XmlSignatureHelper.ConvertEncoding(this.key, this.keyEncoding, decodedKey);
                verified = VerifyHmac(decodedKey.GetBytes(), target);
            }
            else if (target.Header.GetKeyId())
            {
                // The certificate may come from the caller or from the header's x5c, which
                // ParseProtectedHeader installs before this runs.
                if (!this.HasCertificate())
                {
                    throw new PgpException(205, "Certificate (or SignerCert) must be specified.");
                }
                bool final_true = true;
                // Passing true makes LoadKey skip its IsPublicKeyMissing check.
                verified = VerifyEcc(LoadKey(this.certificate, final_true), target);

            }
            else if (target.Header.IsRsaFamily())
            {
                if (!this.HasCertificate())
                {
                    throw new PgpException(205, "Certificate (or SignerCert) must be specified.");
                }
                verified = VerifyRsa(this.certificate, target);
            }

            else if (target.Header.GetHeaderType()) // none
            {
                // Under StrictValidation, a none token is still rejected unless none is the
                // configured or a listed algorithm.
                verified = true;
            }
            else
            {
                throw new PgpException(206, "Unsupported JWS algorithm.");
            }
            if (!verified)
            {
                throw new PgpException(202, "Failed to verify signature.");
            }


        }


        private void WriteSerialization(JweScratchState target) // Writes the compact, JSON or flattened JSON serialization.
        {
            TextBuffer output = new TextBuffer();

            // Compact form joins the encoded header, payload and signature with dots.
            if (this.serializationType == 0) // Compact serialization.
            {
                target.Header.AppendEncodedHeader(output);

                output.Append('.');
                XmlSignatureHelper.DecompressBytes(target.PrimaryBuffer.GetBytes(), 0, target.PrimaryBuffer.GetLength(), output); // Payload
                output.Append('.');
                XmlSignatureHelper.DecompressBytes(target.SecondaryBuffer.GetBytes(), 0, target.SecondaryBuffer.GetLength(), output); // Signature
            }
            else if (this.serializationType == 2 || this.serializationType == 1) // JSON or flattened JSON.
            {
                // Both JSON forms use the same encoded header, payload and signature text; they
                // differ only in where those values are placed.
                TextBuffer protectedHeader = new TextBuffer();
                TextBuffer signature = new TextBuffer();
                TextBuffer payload = new TextBuffer();

                target.Header.AppendEncodedHeader(protectedHeader);

                XmlSignatureHelper.DecompressBytes(target.SecondaryBuffer.GetBytes(), 0, target.SecondaryBuffer.GetLength(), signature);
                XmlSignatureHelper.DecompressBytes(target.PrimaryBuffer.GetBytes(), 0, target.PrimaryBuffer.GetLength(), payload);

                JsonWriter json = new JsonWriter(null, new object());
                json.WriteStartObject(); // "{"
                json.WritePropertyWithValue("payload", payload.GetText(), 2);

                if (this.serializationType == 1) // JSON serialization with a signatures array.
                {
                    JsonWriter signatures = new JsonWriter(null, new object());
                    signatures.WriteStartArray(); // "["
                    signatures.WriteStartObject(); // "{"
                    signatures.WritePropertyWithValue("protected", protectedHeader.GetText(), 2);
                    signatures.WritePropertyWithValue("signature", signature.GetText(), 2);
                    signatures.WriteEndObject(); // "}"
                    signatures.WriteEndArray(); // "]"

                    // The inner array comes from a separate writer and is passed as text with
                    // value type 6, whereas plain strings use type 2.
                    json.WritePropertyWithValue("signatures", signatures.GetOutputText(), 6);
                }
                else // Flattened JSON serialization.
                {
                    json.WritePropertyWithValue("protected", protectedHeader.GetText(), 2);
                    json.WritePropertyWithValue("signature", signature.GetText(), 2);
                }

                json.WriteEndObject(); // "}"

                output.Add(json.GetOutputText());
            }
            else
            {
                // Any other serializationType, including one set through the SerializationType
                // property, throws 206 before anything is written.
                throw new PgpException(206, "JSON Serialization is not supported.");
            }

            // The whole output is written in one call; an IOException becomes 208.
            try
            {
                outputStream.bJ(output.GetBytes(), 0, output.GetLength());
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex, 208, "Error writing data.");
            }

        }

        /// <summary>
        /// Detects the form from the text and sets serializationType to match, so a later Sign on
        /// the same instance uses the form of the last parsed input.
        /// </summary>
        private void ParseSerialization(string text, JweScratchState target)
        {
            if (this.GetLength(text) <= 0)
            {
                throw new PgpException(201, "Invalid serialized JWS value.");
            }

            ValueStack segments = new ValueStack();
            JwsUtil.SplitSegments(text, segments); // Split at ".".

            // Two segments mean there is no signature segment; only a three-segment token fills
            // SecondaryBuffer.
            if (segments.Count() == 2 || segments.Count() == 3) // Compact serialization.
            {
                this.serializationType = 0;
                this.ParseProtectedHeader(segments.ItemAsText(0), target.Header);
                target.PrimaryBuffer.Clear();
                XmlSignatureHelper.DecodeBase64UrlString(segments.ItemAsText(1), target.PrimaryBuffer);
                if (segments.Count() == 3)
                {
                    target.SecondaryBuffer.Clear();
                    XmlSignatureHelper.DecodeBase64UrlString(segments.ItemAsText(2), target.SecondaryBuffer);
                }
            }
            else
            {
                // Any other segment count is parsed as JSON. A PgpException from parsing becomes
                // 201; other exceptions propagate.
                JsonWriter json = new JsonWriter(this, this);

                json.ApplyConfig("StringProcessingOptions=1");
                json.SetUseMasterThread(true);
                json.SetInputText(text);
                try
                {
                    json.ProcessInput();
                }
                catch (PgpException)
                {
                    throw new PgpException(201, "Invalid serialized JWS value.");
                }
                bool flattened = false;
                bool general = false;
                // If both signature and signatures are present, the flattened form takes
                // precedence.
                flattened = json.IsKnownName("/json/signature");
                general = json.IsKnownName("/json/signatures");
                if (flattened | general)
                {
                    this.serializationType = (flattened ? 2 : 1);
                    json.SetFilterPath("/json/payload");
                    target.PrimaryBuffer.Clear();
                    // JSON payload and signature text go through CompressString, whereas compact
                    // segments go through DecodeBase64UrlString.
                    XmlSignatureHelper.CompressString(json.GetErrorMessage(), target.PrimaryBuffer);
                    // From the general form, only the first signatures entry ([1]) is read.
                    json.SetFilterPath(flattened ? "/json/signature" : "/json/signatures/[1]/signature");
                    target.SecondaryBuffer.Clear();
                    XmlSignatureHelper.CompressString(json.GetErrorMessage(), target.SecondaryBuffer);
                    if (json.IsKnownName(flattened ? "/json/protected" : "/json/signatures/[1]/protected"))
                    {
                        this.ParseProtectedHeader(json.GetErrorMessage(), target.Header);
                        return;
                    }
                }
                else
                {
                    throw new PgpException(206, "JSON deserialize is not supported.");
                }
            }
        }

        /// <summary>
        /// Rebuilds header state from one encoded header segment: clears the processor's custom
        /// headers, resets the header, and keeps the encoded text as the raw header for the signing
        /// input. It then decodes and parses the JSON and walks each top-level member.
        /// </summary>
        private void ParseProtectedHeader(string encoded, JwsHeader header)
        {

            bool eof;
            int count;
            string s;
            TextBuffer buf = new TextBuffer();

            this.customHeaders.Clear();
            header.Reset();
            header.SetRawHeader(encoded);

            XmlSignatureHelper.DecodeBase64UrlString(encoded, buf);


            JsonWriter json = new JsonWriter(null, new object());

            // The header JSON gets its own writer, separate from the one used for an outer JSON
            // serialization.
            json.SetInputText(buf.GetText());
            json.SetUseMasterThread(true);
            json.SetStringProcessingOptions(3);
            json.SetShowXText(true);
            json.ProcessInput();

            // Members are visited by position: [1] by absolute path, then ../[2], ../[3] and so on
            // until a position is unknown. A header with alg and kid gives two iterations.
            count = 1;
            TextBuffer temp = new TextBuffer();
            temp.SetText("/json/[1]");

            eof = json.IsKnownName(temp.GetText());
            while (eof)
            {
                TextBuffer name = new TextBuffer();
                name.SetText(json.GetAbsoluteTimeout()); // JSON key.

                s = json.GetErrorMessage();
                int value_type = json.OpenRecordFile();

                // Every member, registered or not, is recorded in customHeaders and reported to
                // the callback before it is interpreted, so the callback also sees a member that
                // then throws.
                JwsHeader2.AddHeader(this.customHeaders, name.GetText(), s, value_type);
                NotifyHeader(name.GetText(), s, value_type);

                // alg sets the algorithm name. If the header then reports GetX5c() as true, the
                // name is rejected with 206 and parsing stops.
                if (name.Equal("alg"))
                {
                    header.SetAlgName(s);
                    if (header.GetX5c())
                    {
                        TextBuffer message = new TextBuffer();
                        message.Add("Unsupported algorithm ");
                        message.Add(s);
                        throw new PgpException(206, message.GetText());
                    }

                }
                else if (name.Equal("cty"))
                {
                    ((JwsHeader2)header).SetContentType(s);
                }
                else if (name.Equal("crit"))
                {
                    header.SetCritical(s);
                }
                else if (name.Equal("jwk"))
                {
                    header.SetJwk(s);
                }
                else if (name.Equal("jku"))
                {
                    header.SetJku(s);
                }
                else if (name.Equal("kid"))
                {
                    header.SetKeyId(s);
                }
                else if (name.Equal("typ"))
                {
                    header.SetHeaderType(s);
                }
                else if (name.Equal("x5c"))
                {
                    // ReadX5c changes the JSON filter path while reading the array and restores
                    // the previous one before returning. It also validates the chain when
                    // ValidateCertChain is on.
                    header.ReadX5c(json, this.validateCertChain, this.securityFlags);
                    ((JwsHeader2)header).SetX5c(s);

                    string first = header.GetX5cChain().ItemAsText(0); // First entry of the chain.

                    // With ValidateCertChain on, the header's first certificate replaces any
                    // certificate the caller set; with it off, that certificate is used only when
                    // none was set.
                    if (this.GetLength(first) > 0 && (this.validateCertChain || this.certificate == null))
                    {
                        this.certificate = new CertificateManager2(7, first, "", "*");
                    }
                }
                else if (name.Equal("x5t"))
                {
                    header.SetX5t(s);
                }
                else if (name.Equal("x5t#S256"))
                {
                    header.SetX5tS256(s);
                }
                else if (name.Equal("x5u"))
                {
                    header.SetX5u(s);
                }
                else // Other JOSE header parameters.
                {
                    // Unrecognized members are kept in the header entries with their parsed value
                    // type.
                    header.AddHeaderEntry(name.GetText(), s, value_type);
                }

                count++;
                temp.SetText("../[");
                temp.Append(count);
                temp.Append(']');

                eof = json.IsKnownName(temp.GetText()); // Next JSON pair.
            }

            // After all members are read, the callback receives the key id and algorithm name
            // once.
            this.NotifyPayload(((JwsHeader2)header).GetKeyId(), header.GetAlgName());


        }

        /// <summary>
        /// Writes the payload bytes that parsing left in PrimaryBuffer; an IOException becomes 208.
        /// </summary>
        private void WritePayload()
        {
            try
            {
                outputStream.bJ(state.PrimaryBuffer.GetBytes(), 0, state.PrimaryBuffer.GetLength());

            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex, 208, "Error writing data.");
            }
        }

        private bool HasCertificate()
        {

            if (certificate == null)
            {
                return false;
            }
            else
            {
                return true;
            }


        }

        /// <summary>
        /// Builds the text that is signed and verified: the encoded header, a dot, then the payload
        /// bytes encoded with DecompressBytes. Header segment H and payload P give "H.P". Because
        /// it uses AppendEncodedHeader, a parsed token is checked over its original header text.
        /// </summary>
        private static void BuildSigningInput(JweScratchState source, TextBuffer output)
        {
            source.Header.AppendEncodedHeader(output);

            output.Append('.');
            XmlSignatureHelper.DecompressBytes(source.PrimaryBuffer.GetBytes(), 0, source.PrimaryBuffer.GetLength(), output);
        }

        private static byte[] ComputeHmac(JweScratchState source, byte[] secret) // Returns the signature.
        {
            TextBuffer input = new TextBuffer();

            JwsProcessor.BuildSigningInput(source, input);

            // The header's algorithm index picks the hash id: 0 gives 13, 1 gives 14, and any
            // other value gives 15. SignHmac uses the same split for its key-length minimum.
            int i = (source.Header.GetX5u());
            HashCalculator hash = new HashCalculator(null, new object());
            if (i == 0)
            {
                hash.SetHashId(13);
            }
            else if (i == 1)
            {
                hash.SetHashId(14);
            }
            else
            {
                hash.SetHashId(15);
            }

            hash.SetRawOutput(false);
            hash.SetKey(secret);

            return hash.TransformData(input.GetBytes(), true);
        }

        private static void SignHmac(byte[] secret, JweScratchState target)
        {

            // The minimum key size follows the same index split: 0 needs 256 bits (32 bytes), 1
            // needs 384 bits (48 bytes), and any other value needs 512 bits (64 bytes). A 20-byte
            // key with index 0 fails because 20 < 32, giving code 204 with "at least 256 bits".
            int bits = 256;
            int x = target.Header.GetX5u();
            if (x == 0)
            {
                bits = 256;
            }
            else if (x == 1)
            {
                bits = 384;
            }
            else
            {
                bits = 512;
            }

            if (secret.Length < bits / 8)
            {
                TextBuffer message = new TextBuffer();
                message.Add("The Key length must be at least ");
                message.Append(bits);
                message.Add(" bits.");
                throw new PgpException(204, message.GetText());
            }

            byte[] signature = ComputeHmac(target, secret);

            target.SecondaryBuffer.SetBytes(signature); // Into the signature value.

        }

        private static bool VerifyHmac(byte[] secret, JweScratchState target)
        {
            // crit is checked before any hashing; an unmet critical parameter counts as a failed
            // verification, which the caller reports as 202.
            if (!target.Header.CheckCriticalHeaders())
            {
                return false;
            }

            byte[] expected = ComputeHmac(target, secret);
            // Compares the received signature bytes with the freshly computed ones.
            return target.SecondaryBuffer.EqualTo(expected);
        }

        /// <summary>
        /// Maps the header's algorithm index to padding and hash: 3, 4 and 5 turn PSS off with hash
        /// ids 2, 3 and 4; 9, 10 and 11 turn PSS on with the same hash ids. Any other index throws
        /// 206.
        /// </summary>
        private static void ConfigureRsa(RsaOperation rsa, int alg)
        {
            int algorithmId = alg;


            rsa.BoolToBit(false);

            if (algorithmId == 3)
            {
                rsa.SetUsePss(false);
                rsa.SetHashAlgorithmId(2);

            }

            else if (algorithmId == 4)
            {
                rsa.SetUsePss(false);
                rsa.SetHashAlgorithmId(3);
            }
            else if (algorithmId == 5)
            {
                rsa.SetUsePss(false);
                rsa.SetHashAlgorithmId(4);
            }
            else if (algorithmId == 9) // PSS 256
            {
                rsa.SetUsePss(true);
                rsa.SetHashAlgorithmId(2);

            }
            else if (algorithmId == 10) // PSS 384
            {
                rsa.SetUsePss(true);
                rsa.SetHashAlgorithmId(3);

            }
            else if (algorithmId == 11) // PSS 512
            {
                rsa.SetUsePss(true);
                rsa.SetHashAlgorithmId(4);

            }
            else
            {
                throw new PgpException(206, "Unsupported Algorithm. Should not happen.");
            }
        }

        /// <summary>
        /// Signs the dotted input with the certificate's key, set through SetKeyCertificate, and
        /// stores the result in SecondaryBuffer, the slot WriteSerialization reads.
        /// </summary>
        static void SignRsa(CertificateManager2 signer, JweScratchState target)
        {
            TextBuffer input = new TextBuffer();

            JwsProcessor.BuildSigningInput(target, input);

            RsaOperation rsa = new RsaOperation(null, new object());

            rsa.SetKeyCertificate(signer);

            JwsProcessor.ConfigureRsa(rsa, target.Header.GetX5u());

            rsa.SetDataBuffer(input.GetBytes());

            rsa.Sign();

            target.SecondaryBuffer.SetBytes(rsa.GetSignature()); // Into the signature value.
        }

        /// <summary>
        /// Uses SetSignerCertificate, whereas signing uses SetKeyCertificate. The crit check comes
        /// first, as in the other verifiers.
        /// </summary>
        static bool VerifyRsa(CertificateManager2 signer, JweScratchState target)
        {

            if (!target.Header.CheckCriticalHeaders())
            {
                return false;
            }
            TextBuffer input = new TextBuffer();
            JwsProcessor.BuildSigningInput(target, input); // Header and payload joined by a dot.

            RsaOperation rsa = new RsaOperation(null, new object());
            rsa.SetSignerCertificate(signer);

            JwsProcessor.ConfigureRsa(rsa, target.Header.GetX5u());

            rsa.SetDataBuffer(input.GetBytes());

            rsa.SetSignature(target.SecondaryBuffer.GetBytes()); // Signature value to verify.

            return rsa.Verify();
        }

        /// <summary>
        /// Any PgpException from reading the key is replaced by 205 "Missing or invalid
        /// certificate". With publicOnly false, IsPublicKeyMissing returning true also throws 205.
        /// </summary>
        private static EcKeyPair LoadKey(CertificateManager2 source, bool publicOnly)
        {

            EcKeyPair keyPair = null;

            try { keyPair = JwsUtil.ReadCertificate(source); }
            catch (PgpException) { throw new PgpException(205, "Missing or invalid certificate."); }

            if (!publicOnly && keyPair.IsPublicKeyMissing())
            {
                throw new PgpException(205, "Certificate must have private key.");
            }

            return keyPair;

        }

        /// <summary>
        /// Indexes 6, 7 and 8 select key sizes 0, 1 and 2 with hash ids 2, 3 and 4; index 13
        /// selects key size 10 with hash id 2; any other index throws 206. SetOutputEncoded(false)
        /// is applied first in every case.
        /// </summary>
        private static void ConfigureEcc(EccTransform ecc, int alg)
        {

            ecc.SetOutputEncoded(false);


            if (alg == 6)
            {
                ecc.ApplyKeySize(0);
                ecc.SetHashAlgorithmId(2);

            }

            else if (alg == 7)
            {
                ecc.ApplyKeySize(1);
                ecc.SetHashAlgorithmId(3);
            }
            else if (alg == 8)
            {
                ecc.ApplyKeySize(2);
                ecc.SetHashAlgorithmId(4);

            }
            else if (alg == 13)
            {
                ecc.ApplyKeySize(10);
                ecc.SetHashAlgorithmId(2);

            }
            else
            {
                throw new PgpException(206, "Unsupported Algorithm. Should not happen.");
            }
        }

        /// <summary>
        /// Signs the dotted input with the key pair and stores the result in SecondaryBuffer, the
        /// slot WriteSerialization reads.
        /// </summary>
        private static void SignEcc(EcKeyPair keyPair, JweScratchState target)
        {
            TextBuffer input = new TextBuffer();
            JwsProcessor.BuildSigningInput(target, input);

            EccTransform ecc = new EccTransform(null, new object());
            JwsProcessor.ConfigureEcc(ecc, target.Header.GetX5u());


            ecc.SetKeyParams(keyPair); // Private key.
            ecc.SetInputData(input.GetBytes());

            ecc.ComputeSignature();


            target.SecondaryBuffer.SetBytes(ecc.GetSignatureValue()); // Into the signature value.
        }

        /// <summary>
        /// Same steps as VerifyRsa but through EccTransform: crit check, dotted input,
        /// configuration from the algorithm index, then verification against SecondaryBuffer.
        /// </summary>
        private static bool VerifyEcc(EcKeyPair keyPair, JweScratchState target)
        {
            if (!target.Header.CheckCriticalHeaders())
            {
                return false;
            }

            TextBuffer input = new TextBuffer();
            JwsProcessor.BuildSigningInput(target, input); // Header and payload joined by a dot.

            EccTransform ecc = new EccTransform(null, new object());
            JwsProcessor.ConfigureEcc(ecc, target.Header.GetX5u());

            ecc.SetSignerKeyParams(keyPair);

            ecc.SetInputData(input.GetBytes());
            ecc.SetSignatureValue(target.SecondaryBuffer.GetBytes()); // Signature value to verify.

            return ecc.VerifySignature();
        }


        /// <summary>
        /// Forwards the code and text to the callback when one is registered; otherwise they are
        /// dropped.
        /// </summary>
        public override void WriteTokenCode(int code, string text)
        {
            if (this.callback != null)
            {
                this.callback.ReadTitleCode(code, text);
            }

        }

        /// <summary>
        /// Called once at the end of ParseProtectedHeader with the parsed key id and algorithm
        /// name.
        /// </summary>
        public virtual void NotifyPayload(string keyId, string algorithmName)
        {
            if (this.callback != null)
            {
                this.callback.ReadTitlePair(keyId, algorithmName);
            }
        }

        /// <summary>
        /// Called for each header member during parsing, before the member is interpreted;
        /// subclasses may override this to observe members without a callback.
        /// </summary>
        public virtual void NotifyHeader(string name, string value, int valueType)
        {
            if (this.callback != null)
            {
                this.callback.ReadTitleEntry(name, value, valueType);
            }
        }

    }

}
