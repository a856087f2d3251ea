/*
 * Defines the numeric codes and names shared by the JWS code, the JOSE header model used both to
 * build header JSON for signing and to record parsed header parameters, and small stream and token
 * helpers. JwsHeader2 keeps each registered parameter in its own buffer and collects unrecognized
 * ones as name/value/type entries. It also keeps PEM certificates taken from an x5c array.
 * ToString turns this state into JSON with subclass-supplied algorithm fields first, and
 * AppendEncodedHeader yields the header segment that is signed. Certificates added as references
 * double as trusted roots when an x5c chain is validated. JwsUtil splits compact tokens at dots,
 * drains streams into buffers and loads EC keys from certificates.
 */
using System;
using Ixvazo;

namespace Ixvazo
{
    // Local constants.
    internal sealed class JwsConstants
    {
        /// <summary>
        /// Codes 101 to 117 form one series, and the 2xx, 3xx and 401 values form others. The
        /// processor throws several of these values as integer literals (113, 201 to 208, 401), so
        /// editing a constant here does not change what those throws report.
        /// </summary>
        public const int ErrorCodeBase = 101;
        public const int InputFileNotFound = 102;
        public const int SignerCertNotFound = 103;
        public const int SymmetricKeyNotFound = 104;
        public const int NullInputData = 105;
        public const int InvalidSerializationType = 106;
        public const int InvalidJoseHeader = 107;
        public const int InvalidProtectedHeader = 108;
        public const int InvalidUnprotectedHeader = 109;
        public const int InvalidPayload = 110;
        public const int InvalidSignature = 111;
        public const int VerificationError = 112;
        public const int DataInputError = 113;
        public const int DataOutputError = 114;
        public const int InputFileError = 115;
        public const int OutputFileError = 116;
        public const int InternalError = 117;
        public const int ErrorInvalidSerialization = 201;
        public const int ErrorSignatureInvalid = 202;
        public const int ErrorKeyMissing = 203;
        public const int ErrorKeyTooShort = 204;
        public const int ErrorCertificateMissing = 205;
        public const int ErrorUnsupported = 206;
        public const int ErrorOutputExists = 207;
        public const int ErrorWriteFailed = 208;
        public const int ErrorIoFailed = 301;
        public const int HttpsFailed = 302;
        public const int ReadFailed = 303;
        public const int ErrorCertificateChain = 401;

        /// <summary>
        /// Consecutive values 0 and 1, so an audience mode is a single choice rather than a set of
        /// bits.
        /// </summary>
        public const int AudienceExactMatch = 0;
        public const int AudiencePartialMatch = 1;

        /// <summary>
        /// Another small consecutive series starting at 0; these are not bit positions and are not
        /// meant to be OR-ed.
        /// </summary>
        public const int Reserved = 0;
        public const int Number = 1;
        public const int HashUrlEncoded = 2;

        // Registered claim names.
        public const string DefaultMarker = "DEF";
        /// <summary>
        /// Claim names as they appear on the wire; JSON member names are case-sensitive, so these
        /// must stay exactly as written.
        /// </summary>
        public const string IssuerClaim = "iss";
        public const string SubjectClaim = "sub";
        public const string AudienceClaim = "aud";
        public const string ExpiryClaim = "exp";
        public const string NotBeforeClaim = "nbf";
        public const string IssuedAtClaim = "iat";
        public const string JwtIdClaim = "jti";

        /// <summary>
        /// Validation options are bit flags. 0 means none is set, and 1, 2, 4 and 8 each occupy
        /// their own bit, so they can be combined: AllowHash | IgnoreExpiry gives 6, and
        /// IgnoreExpiry | IgnoreNotBefore gives 12.
        /// </summary>
        public const int StrictParameterCheck = 0;
        public const int AllowUnlistedParameter = 1;
        public const int AllowHash = 2;
        public const int IgnoreExpiry = 4;
        public const int IgnoreNotBefore = 8;
        public JwsConstants()
        {
        }
    }

    // A JSON Web Signature (JWS) represents content that is secured with message authentication
    // integrity controls. A JWS includes three parts: a JOSE Header, a JWS Payload, and a JWS
    // Signature. JWS compact serialization is represented using the concatenation of base64url
    // encodings of its parts in that order (delimited by dots) and JWS JSON serialization is
    // represented using a JSON object syntax.

    internal abstract class JwsHeader2 : AtomBase
    {
        /// <summary>
        /// Set through SetCertificateReference; ClearFields sets it back to null, so Reset drops
        /// it.
        /// </summary>
        protected internal CertificateManager2 certificateReference;
        /// <summary>
        /// Each subclass adds its algorithm-specific parameters to the list. ToString calls this
        /// before adding any other field, so those parameters come first in the JSON.
        /// </summary>
        protected internal abstract void WriteAlgorithmFields(ObjectList fields);
        /// <summary>
        /// An empty buffer means the parameter is absent: ToString writes only those whose length
        /// is greater than zero.
        /// </summary>
        private TextBuffer contentType = new TextBuffer();
        private TextBuffer critical = new TextBuffer();
        private TextBuffer jwk = new TextBuffer();
        private TextBuffer jku = new TextBuffer();
        private TextBuffer keyId = new TextBuffer();
        private TextBuffer headerType = new TextBuffer();
        private TextBuffer x5c = new TextBuffer();
        private TextBuffer x5t = new TextBuffer();
        private TextBuffer x5tS256 = new TextBuffer();
        private TextBuffer x5u = new TextBuffer();
        private TextBuffer iv = new TextBuffer();
        private TextBuffer tag = new TextBuffer();
        /// <summary>
        /// The header segment exactly as received. When non-empty, it takes precedence over every
        /// other field in both ToString and AppendEncodedHeader.
        /// </summary>
        private TextBuffer rawHeader = new TextBuffer();
        /// <summary>
        /// Unregistered parameters stored as CredentialPair entries: the name is the first value,
        /// the value is the second, and the value type is the iteration count. ToString appends
        /// them after the registered parameters.
        /// </summary>
        private ObjectList headerEntries = new ObjectList();
        /// <summary>
        /// Both stacks are read by CheckCriticalHeaders and emptied by ClearFields.
        /// </summary>
        private ValueStack requiredNames = new ValueStack();
        private ValueStack knownNames = new ValueStack();
        /// <summary>
        /// Filled by ReadX5c in array order, so index 0 holds the first certificate of the array.
        /// </summary>
        private ValueStack x5cChain = new ValueStack();     // PEM encoded certificates from x5c.
        /// <summary>
        /// Holds certificate references added through AddKeyReference and AddCertificateReference.
        /// ReadX5c passes this list to VerifyCertificateChain as the trusted set. ClearFields does
        /// not touch it, so it survives Reset.
        /// </summary>
        private ObjectList customHeaders = new ObjectList();

        public JwsHeader2()
        {
            ClearFields();
        }

        public void SetContentType(string value)
        {
            contentType.SetText(value);
        }
        public string GetContentType()
        {
            return contentType.GetText();
        }

        public void SetCritical(string value)
        {
            critical.SetText(value);
        }
        public string GetCritical()
        {
            return critical.GetText();
        }
        public void SetJwk(string value)
        {
            jwk.SetText(value);
        }
        public string GetJwk()
        {
            return jwk.GetText();
        }

        public void SetJku(string value)
        {
            jku.SetText(value);
        }
        public string GetJku()
        {
            return jku.GetText();
        }

        public void SetKeyId(string value)
        {
            keyId.SetText(value);
        }
        public string GetKeyId()
        {
            return keyId.GetText();
        }

        public void SetHeaderType(string value)
        {
            headerType.SetText(value);
        }
        public string GetHeaderType()
        {
            return headerType.GetText();
        }

        public void SetX5c(string value)
        {
            x5c.SetText(value);
        }
        public string GetX5c()
        {
            return x5c.GetText();
        }

        public void SetX5t(string value)
        {
            x5t.SetText(value);
        }
        public string GetX5t()
        {
            return x5t.GetText();
        }
        /// <summary>
        /// Takes hex text rather than the final header value: SetBase64UrlFromHex decodes the hex
        /// and re-encodes the bytes before storing them in x5t.
        /// </summary>
        public void SetX5tAndCopy(string value)
        {
            SetBase64UrlFromHex(value, x5t);
        }

        public void SetX5tS256(string value)
        {
            x5tS256.SetText(value);
        }
        /// <summary>
        /// Same conversion as SetX5tAndCopy, stored into x5tS256; plain SetX5tS256 stores the text
        /// unchanged.
        /// </summary>
        public void SetX5tS256AndCopy(string value)
        {
            SetBase64UrlFromHex(value, x5tS256);
        }
        public string GetX5tS256()
        {
            return x5tS256.GetText();
        }
        public void SetX5u(string value)
        {
            x5u.SetText(value);
        }
        public string GetX5u()
        {
            return x5u.GetText();
        }

        /// <summary>
        /// Stored as raw bytes; ToString encodes them only when writing the iv member.
        /// </summary>
        public void SetIv(byte[] value)
        {
            iv.SetBytes(value);
        }
        public byte[] GetIv()
        {
            return iv.GetBytes();
        }

        public void SetTag(byte[] value)
        {
            tag.SetBytes(value);
        }
        public byte[] GetTag()
        {
            return tag.GetBytes();
        }

        public void SetRawHeader(string value)
        {
            rawHeader.SetText(value);
        }
        public string GetRawHeader()
        {
            return rawHeader.GetText();
        }

        /// <summary>
        /// Returns the live stack rather than a copy, so callers see later ReadX5c refills and
        /// ClearFields clears.
        /// </summary>
        public ValueStack GetX5cChain()
        {
            return x5cChain;
        }
        public void AddX5cEntry(string value)
        {
            x5cChain.PushString(value);
        }
        public void ClearX5cChain()
        {
            x5cChain.Clear();
        }

        public ObjectList GetCustomHeaders()
        {
            return customHeaders;
        }
        /// <summary>
        /// Replaces the list reference itself, so the caller's list becomes the header's and later
        /// changes on either side are shared. SetHeaderEntries, by contrast, copies elements.
        /// </summary>
        public void SetCustomHeaders(ObjectList value)
        {
            customHeaders = value;
        }
        /// <summary>
        /// Wraps the text in a certificate object with encoding type 9, an empty password and
        /// subject "*". It is appended to the list that serves as trusted roots during x5c
        /// validation.
        /// </summary>
        public void AddKeyReference(string value)
        {
            CertificateManager2 x509 = new CertificateManager2(9, value, "", "*");
            customHeaders.Add(x509);
        }

        /// <summary>
        /// Like AddKeyReference, but the caller chooses the encoding type, store password and
        /// subject.
        /// </summary>
        internal void AddCertificateReference(string value, int encodedType, string storePassword, string subject)
        {
            CertificateManager2 x509 = new CertificateManager2(encodedType, value, storePassword, subject);
            customHeaders.Add(x509);
        }

        public void SetCertificateReference(CertificateManager2 value)
        {
            certificateReference = value;
        }
        /// <summary>
        /// Subclasses may override this. The base version clears registered fields, entries, the
        /// x5c chain and both name stacks, but keeps customHeaders.
        /// </summary>
        public virtual void Reset()
        {
            ClearFields();
        }
        /// <summary>
        /// Appends without checking for an existing entry of the same name, so adding a name twice
        /// produces two JSON members.
        /// </summary>
        public void AddHeaderEntry(string name, string value, int valueType)
        {
            AddHeader(headerEntries, name, value, valueType);
        }
        public ObjectList GetHeaderEntries()
        {
            return headerEntries;
        }
        /// <summary>
        /// Clears first and then copies the element references one by one. The header owns its
        /// list, while the entry objects are shared with the source.
        /// </summary>
        public void SetHeaderEntries(ObjectList entries)
        {
            headerEntries.Clear();

            for (int i = 0; i < entries.GetCount(); i++)
            {
                headerEntries.Add(entries.Get(i));
            }
        }
        /// <summary>
        /// Returns true when the required stack is empty. Otherwise every required name must appear
        /// in the known stack, and the first missing one gives false; for example, required {"x"}
        /// with an empty known stack fails. The verify methods in the processor call this before
        /// computing anything.
        /// </summary>
        public bool CheckCriticalHeaders()
        {
            if (requiredNames.Count() > 0)
            {
                for (int i = 0; i < requiredNames.Count(); i++)
                {
                    if (knownNames.IndexOf(requiredNames.ItemAsText(i)) < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override string ToString() // Returns the JOSE header as JSON text.
        {
            TextBuffer result = new TextBuffer();

            // A parsed header is returned from its original text, passed through CompressString,
            // rather than rebuilt from the individual fields.
            if (this.rawHeader.GetLength() > 0)
            {
                XmlSignatureHelper.CompressString(this.rawHeader.GetText(), result);
                return result.GetText();
            }

            // Members are emitted in a fixed order: algorithm fields, then typ, cty, crit, kid,
            // jku, jwk, x5u, x5t, x5t#S256, x5c, iv, tag, and finally headerEntries in insertion
            // order. crit and x5c use value type 1; the other registered members use 2.
            ObjectList fields = new ObjectList();
            WriteAlgorithmFields(fields);


            if (this.headerType.GetLength() > 0)
            {
                AddHeader(fields, "typ", this.headerType.GetText(), 2);
            }
            if (this.contentType.GetLength() > 0)
            {
                AddHeader(fields, "cty", this.contentType.GetText(), 2);
            }
            if (this.critical.GetLength() > 0)
            {
                AddHeader(fields, "crit", this.critical.GetText(), 1);
            }
            if (this.keyId.GetLength() > 0)
            {
                AddHeader(fields, "kid", this.keyId.GetText(), 2);
            }
            if (this.jku.GetLength() > 0)
            {
                AddHeader(fields, "jku", this.jku.GetText(), 2);
            }
            if (this.jwk.GetLength() > 0)
            {
                AddHeader(fields, "jwk", this.jwk.GetText(), 2);
            }
            if (this.x5u.GetLength() > 0)
            {
                AddHeader(fields, "x5u", this.x5u.GetText(), 2);
            }
            if (this.x5t.GetLength() > 0)
            {
                AddHeader(fields, "x5t", this.x5t.GetText(), 2);
            }
            if (this.x5tS256.GetLength() > 0)
            {
                AddHeader(fields, "x5t#S256", this.x5tS256.GetText(), 2);
            }
            if (this.x5c.GetLength() > 0)
            {
                AddHeader(fields, "x5c", this.x5c.GetText(), 1);
            }

            // iv and tag are encoded here with DecompressBytes, the same helper that turns payload
            // and signature bytes into segment text.
            if (this.iv.GetLength() > 0)
            {
                TextBuffer encodedIv = new TextBuffer();
                XmlSignatureHelper.DecompressBytes(this.iv.GetBytes(), 0, this.iv.GetLength(), encodedIv);
                AddHeader(fields, "iv", encodedIv.GetText(), 2);
            }
            if (this.tag.GetLength() > 0)
            {
                TextBuffer encodedTag = new TextBuffer();
                XmlSignatureHelper.DecompressBytes(this.tag.GetBytes(), 0, this.tag.GetLength(), encodedTag);
                AddHeader(fields, "tag", encodedTag.GetText(), 2);
            }

            // Each entry's stored value type is passed through unchanged, so a parameter parsed
            // with one type is written back with the same type.
            for (int i = 0; i < headerEntries.GetCount(); i++)
            {
                CredentialPair entry = (CredentialPair)headerEntries.Get(i);
                AddHeader(fields, entry.GetFirstValue(), entry.GetSecondValue(), entry.GetIterationCount());
            }

            // Properties are written in list order, so a name present twice in the list yields two
            // members in the object.
            JsonWriter json = new JsonWriter(this, this);
            json.WriteStartObject();
            for (int i = 0; i < fields.GetCount(); i++)
            {
                CredentialPair entry = (CredentialPair)fields.Get(i);
                json.WritePropertyWithValue(entry.GetFirstValue(), entry.GetSecondValue(), entry.GetIterationCount()); // name, value, value type.
            }

            json.WriteEndObject();

            result.SetText(json.GetOutputText());

            return result.GetText();

        }

        /// <summary>
        /// Produces the header segment used in the signing input and in every serialization. A
        /// parsed header contributes its raw segment verbatim, so verification recomputes over
        /// exactly the received text rather than re-serialized JSON that might differ. Otherwise
        /// the JSON from ToString is run through DecodeCompressedString.
        /// </summary>
        public void AppendEncodedHeader(TextBuffer output)
        {
            if (this.rawHeader.GetLength() > 0)
            {
                output.AppendFirstChars(this.rawHeader.GetText(), this.rawHeader.GetLength());
            }
            else
            {
                XmlSignatureHelper.DecodeCompressedString(this.ToString(), output);
            }
        }

        /// <summary>
        /// Walks the x5c array element by element. Each element's text, as returned by
        /// GetErrorMessage after the lookup, is wrapped between BEGIN and END CERTIFICATE lines
        /// using '\n' separators and pushed onto the chain. The chain can then be validated.
        /// </summary>
        public void ReadX5c(JsonWriter json, bool validateChain, int securityFlags)
        {
            TextBuffer originalPath = new TextBuffer();
            TextBuffer path = new TextBuffer();
            TextBuffer pem = new TextBuffer();

            string s = "-----BEGIN CERTIFICATE-----";
            string e = "-----END CERTIFICATE-----";

            int i = 1;

            // The caller's filter path is saved because the walk switches it to /json/x5c; it is
            // put back after the walk and any validation.
            originalPath.SetText(json.GetFilterPath());

            json.SetFilterPath("/json/x5c");
            // The first lookup uses the absolute element path; later lookups use relative paths
            // built from i.
            bool gettingOn = json.IsKnownName("/json/x5c/[1]");

            // Cleared before the walk, so reading a header with x5c a second time does not
            // accumulate entries.
            this.x5cChain.Clear();

            while (gettingOn)
            {
                pem.SetText(s);
                pem.Append('\n');
                pem.Add(json.GetErrorMessage());
                pem.Append('\n');
                pem.Add(e);

                this.x5cChain.PushString(pem.GetText());

                // i is incremented before it is appended, so the lookups go ../[2], ../[3] and so
                // on, stopping at the first unknown index; a three-element array yields three PEM
                // entries.
                path.SetText("../[");
                path.Append(i = i + 1);
                path.Append(']');

                gettingOn = json.IsKnownName(path.GetText());
            }

            // Validation runs only when requested and the array was non-empty. The first entry
            // becomes the certificate to check (encoding type 7), the whole stack is the chain,
            // and customHeaders supplies the trusted roots.
            if (validateChain && this.x5cChain.Count() > 0)
            {
                VerifyCertificateChain(new CertificateManager2(7, this.x5cChain.ItemAsText(0), "", "*"), this.x5cChain, this.customHeaders, securityFlags);
            }

            json.SetFilterPath(originalPath.GetText());
        }

        /// <summary>
        /// Shared by the header and the processor, so every list of header parameters uses this one
        /// entry layout that ToString reads back.
        /// </summary>
        public static void AddHeader(ObjectList list, string name, string value, int valueType)
        {
            CredentialPair entry = new CredentialPair();
            entry.SetFirstValue(name);
            entry.SetSecondValue(value);
            entry.SetIterationCount(valueType);
            list.Add(entry);
        }

        /// <summary>
        /// Writes the PEM stack as a JSON array of strings: BEGIN/END markers and CRLF pairs are
        /// removed and the rest is trimmed. An empty stack writes nothing at all, not "[]". Two
        /// entries with bodies A and B give ["A","B"], with a comma only between items.
        /// </summary>
        public static void WriteCertificateArray(ValueStack certificates, TextBuffer output)
        {
            if (certificates.Count() == 0)
            {
                return;
            }

            TextBuffer v = new TextBuffer();

            output.Append('[');

            for (int i = 0; i < certificates.Count(); i++)
            {
                if (i > 0)
                {
                    output.Append(',');
                }

                output.Append('"');
                v.SetText(certificates.ItemAsText(i));
                v.Replace("-----BEGIN CERTIFICATE-----", "");
                v.Replace("-----END CERTIFICATE-----", "");
                v.Replace("\r\n", "");
                v.Trim();
                output.Add(v.GetText());

                output.Append('"');
            }
            output.Append(']');
        }

        /// <summary>
        /// Validates the certificate against the trusted list, then checks the certificate's
        /// validity period. Any failure throws PgpException 401.
        /// </summary>
        public static void VerifyCertificateChain(CertificateManager2 certificate, ValueStack chain, ObjectList trusted, int flags)
        {
            int validationFlags = flags;

            // When trusted roots are supplied, the bit with value 16 is cleared; -17 has every bit
            // set except that one. For example, 16 becomes 0 and 48 becomes 32. The processor's
            // default securityFlags is 16.
            if (trusted.GetCount() > 0)
            {
                validationFlags &= -17;
            }
            CertificateManager2 chainCertificate = certificate;
            ObjectList paramList = null;

            // With more than one entry, all entries are joined with CRLF into a single type 9
            // object named by the given certificate's subject. A single-entry chain uses the given
            // certificate object directly.
            if (chain.Count() > 1)
            {
                string text = "";
                for (int j = 0; j < chain.Count(); j++)
                {
                    text = text + chain.ItemAsText(j) + "\r\n";
                }
                chainCertificate = new CertificateManager2(9, text, "", certificate.GetSubjectNameText(), "UseInternalSecurityAPI=True");
            }

            // Without trusted certificates, the validator receives null rather than an empty list.
            if (trusted.GetCount() > 0)
            {
                paramList = trusted;
            }

            CertificateChainBuilder validator = new CertificateChainBuilder();
            validator.SetTrustedCertificates(paramList); // Root certificates.
            int status = validator.ValidateWithFlags(chainCertificate, "", validationFlags);
            if (status != 0)
            {
                // A non-zero status is turned into text; when that text is empty, the message ends
                // with a period instead of a colon and detail.
                string b = CertificateEncoding.BuildChainStatusMessage(status);
                throw new PgpException(401, "Failed to verify the certificate chain" + (StringHelper.IsEmpty(b) ? "." : ": " + b));
            }

            // Now check expiration.
            int t_cmp = certificate.CompareValidity();

            // Reached only after chain validation has passed, and checks the given certificate,
            // not the joined chain object. A positive result means expired, a negative one means
            // not yet valid, and zero passes.
            if (t_cmp > 0)
            {
                throw new PgpException(401, "The certificate has expired.");
            }
            if (t_cmp < 0)
            {
                throw new PgpException(401, "The certificate is not yet valid.");
            }



        }

        /// <summary>
        /// Empties every buffer and stack and drops the certificate reference. customHeaders is not
        /// touched, so trusted roots survive.
        /// </summary>
        private void ClearFields()
        {

            contentType.Clear();
            critical.Clear();
            jwk.Clear();
            jku.Clear();
            keyId.Clear();
            headerType.Clear();
            x5c.Clear();
            x5t.Clear();
            x5tS256.Clear();
            x5u.Clear();
            iv.Clear();
            tag.Clear();
            rawHeader.Clear();
            headerEntries.Clear();
            x5cChain.Clear();
            requiredNames.Clear();
            knownNames.Clear();
            certificateReference = null;

        }

        /// <summary>
        /// The target is cleared before it is filled from the hex-decoded bytes, so no earlier
        /// value remains mixed in.
        /// </summary>
        private void SetBase64UrlFromHex(string hex, TextBuffer target)
        {
            TextBuffer v = new TextBuffer();
            target.Clear();
            XmlSignatureHelper.DecodeHex(hex, v);
            XmlSignatureHelper.DecompressBytes(v.GetBytes(), 0, v.GetLength(), target);
        }

    }

    internal sealed class JwsUtil
    {
        /// <summary>
        /// Matches the buffer CopyStream allocates: 4096 * 32 = 131072 bytes, which CopyStream
        /// writes as a literal rather than using this constant.
        /// </summary>
        public const int BufferSize = 4096 * 32; // 128K buffer.
        public JwsUtil()
        {
        }

        /// <summary>
        /// Pushes the tokens in order: "h.p.s" gives three entries and "h.p" gives two, the two
        /// counts ParseSerialization treats as compact form.
        /// </summary>
        public static void SplitSegments(string a, ValueStack b)
        {
            StringTokenizer cSSTokenizer = new StringTokenizer();
            cSSTokenizer.Initialize(a, ".");
            cSSTokenizer.SetSkipDelimiters(false);
            while (cSSTokenizer.HasMoreTokens())
            {
                b.PushString(cSSTokenizer.NextToken());
            }

        }

        /// <summary>
        /// Loops while qk(buffer) returns a positive count and appends exactly that many bytes each
        /// time, so reusing the buffer never copies stale bytes. An IOException becomes
        /// PgpException 113, the value of DataInputError.
        /// </summary>
        public static void CopyStream(ByteStream2 a, TextBuffer b)
        {
            int bytesRead = 0;
            byte[] buffer = new byte[4096 * 32];
            try
            {
                while ((bytesRead = a.qk(buffer)) > 0)
                {
                    b.Append(buffer, bytesRead);
                }
            }
            catch (System.IO.IOException e)
            {
                throw new PgpException(113, "An I/O exception has occurred: " + PgpException.GetMessage(e));
            }
        }

        /// <summary>
        /// The key is loaded through EccTransform and wrapped with LoadKeyParams(key, true).
        /// Exceptions propagate to the caller; LoadKey in the processor maps a PgpException to code
        /// 205.
        /// </summary>
        public static EcKeyPair ReadCertificate(CertificateManager2 a)
        {
            EcKeyPair keyPair = new EcKeyPair();
            CertificateKey key = EccTransform.LoadKeyFromCertificate(a);
            keyPair.LoadKeyParams(key, true);
            return keyPair;
        }

    }

}
