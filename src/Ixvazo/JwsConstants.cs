using System;
using Ixvazo;

namespace Ixvazo
{
    // Local constants.
    internal sealed class JwsConstants
    {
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

        public const int AudienceExactMatch = 0;
        public const int AudiencePartialMatch = 1;

        public const int Reserved = 0;
        public const int Number = 1;
        public const int HashUrlEncoded = 2;

        // Registered claim names.
        public const string DefaultMarker = "DEF";
        public const string IssuerClaim = "iss";
        public const string SubjectClaim = "sub";
        public const string AudienceClaim = "aud";
        public const string ExpiryClaim = "exp";
        public const string NotBeforeClaim = "nbf";
        public const string IssuedAtClaim = "iat";
        public const string JwtIdClaim = "jti";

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
        protected internal CertificateManager2 certificateReference;
        protected internal abstract void WriteAlgorithmFields(ObjectList fields);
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
        private TextBuffer rawHeader = new TextBuffer();
        private ObjectList headerEntries = new ObjectList();
        private ValueStack requiredNames = new ValueStack();
        private ValueStack knownNames = new ValueStack();
        private ValueStack x5cChain = new ValueStack();     // PEM encoded certificates from x5c.
        private ObjectList customHeaders = new ObjectList();

        public JwsHeader2()
        {
            ClearFields();
        }

        public void SetContentType(string value)
        {
            contentType.SetContent(value);
        }
        public string GetContentType()
        {
            return contentType.ToText();
        }

        public void SetCritical(string value)
        {
            critical.SetContent(value);
        }
        public string GetCritical()
        {
            return critical.ToText();
        }
        public void SetJwk(string value)
        {
            jwk.SetContent(value);
        }
        public string GetJwk()
        {
            return jwk.ToText();
        }

        public void SetJku(string value)
        {
            jku.SetContent(value);
        }
        public string GetJku()
        {
            return jku.ToText();
        }

        public void SetKeyId(string value)
        {
            keyId.SetContent(value);
        }
        public string GetKeyId()
        {
            return keyId.ToText();
        }

        public void SetHeaderType(string value)
        {
            headerType.SetContent(value);
        }
        public string GetHeaderType()
        {
            return headerType.ToText();
        }

        public void SetX5c(string value)
        {
            x5c.SetContent(value);
        }
        public string GetX5c()
        {
            return x5c.ToText();
        }

        public void SetX5t(string value)
        {
            x5t.SetContent(value);
        }
        public string GetX5t()
        {
            return x5t.ToText();
        }
        public void SetX5tAndCopy(string value)
        {
            SetBase64UrlFromHex(value, x5t);
        }

        public void SetX5tS256(string value)
        {
            x5tS256.SetContent(value);
        }
        public void SetX5tS256AndCopy(string value)
        {
            SetBase64UrlFromHex(value, x5tS256);
        }
        public string GetX5tS256()
        {
            return x5tS256.ToText();
        }
        public void SetX5u(string value)
        {
            x5u.SetContent(value);
        }
        public string GetX5u()
        {
            return x5u.ToText();
        }

        public void SetIv(byte[] value)
        {
            iv.SetContent(value);
        }
        public byte[] GetIv()
        {
            return iv.ToByteArray();
        }

        public void SetTag(byte[] value)
        {
            tag.SetContent(value);
        }
        public byte[] GetTag()
        {
            return tag.ToByteArray();
        }

        public void SetRawHeader(string value)
        {
            rawHeader.SetContent(value);
        }
        public string GetRawHeader()
        {
            return rawHeader.ToText();
        }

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
        public void SetCustomHeaders(ObjectList value)
        {
            customHeaders = value;
        }
        public void AddKeyReference(string value)
        {
            CertificateManager2 x509 = new CertificateManager2(9, value, "", "*");
            customHeaders.Add(x509);
        }

        internal void AddCertificateReference(string value, int encodedType, string storePassword, string subject)
        {
            CertificateManager2 x509 = new CertificateManager2(encodedType, value, storePassword, subject);
            customHeaders.Add(x509);
        }

        public void SetCertificateReference(CertificateManager2 value)
        {
            certificateReference = value;
        }
        public virtual void Reset()
        {
            ClearFields();
        }
        public void AddHeaderEntry(string name, string value, int valueType)
        {
            AddHeader(headerEntries, name, value, valueType);
        }
        public ObjectList GetHeaderEntries()
        {
            return headerEntries;
        }
        public void SetHeaderEntries(ObjectList entries)
        {
            headerEntries.Clear();

            for (int i = 0; i < entries.GetCount(); i++)
            {
                headerEntries.Add(entries.Get(i));
            }
        }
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

            if (this.rawHeader.ByteCount() > 0)
            {
                XmlSignatureHelper.CompressString(this.rawHeader.ToText(), result);
                return result.ToText();
            }

            ObjectList fields = new ObjectList();
            WriteAlgorithmFields(fields);


            if (this.headerType.ByteCount() > 0)
            {
                AddHeader(fields, "typ", this.headerType.ToText(), 2);
            }
            if (this.contentType.ByteCount() > 0)
            {
                AddHeader(fields, "cty", this.contentType.ToText(), 2);
            }
            if (this.critical.ByteCount() > 0)
            {
                AddHeader(fields, "crit", this.critical.ToText(), 1);
            }
            if (this.keyId.ByteCount() > 0)
            {
                AddHeader(fields, "kid", this.keyId.ToText(), 2);
            }
            if (this.jku.ByteCount() > 0)
            {
                AddHeader(fields, "jku", this.jku.ToText(), 2);
            }
            if (this.jwk.ByteCount() > 0)
            {
                AddHeader(fields, "jwk", this.jwk.ToText(), 2);
            }
            if (this.x5u.ByteCount() > 0)
            {
                AddHeader(fields, "x5u", this.x5u.ToText(), 2);
            }
            if (this.x5t.ByteCount() > 0)
            {
                AddHeader(fields, "x5t", this.x5t.ToText(), 2);
            }
            if (this.x5tS256.ByteCount() > 0)
            {
                AddHeader(fields, "x5t#S256", this.x5tS256.ToText(), 2);
            }
            if (this.x5c.ByteCount() > 0)
            {
                AddHeader(fields, "x5c", this.x5c.ToText(), 1);
            }

            if (this.iv.ByteCount() > 0)
            {
                TextBuffer encodedIv = new TextBuffer();
                XmlSignatureHelper.DecompressBytes(this.iv.ToByteArray(), 0, this.iv.ByteCount(), encodedIv);
                AddHeader(fields, "iv", encodedIv.ToText(), 2);
            }
            if (this.tag.ByteCount() > 0)
            {
                TextBuffer encodedTag = new TextBuffer();
                XmlSignatureHelper.DecompressBytes(this.tag.ToByteArray(), 0, this.tag.ByteCount(), encodedTag);
                AddHeader(fields, "tag", encodedTag.ToText(), 2);
            }

            for (int i = 0; i < headerEntries.GetCount(); i++)
            {
                CredentialPair entry = (CredentialPair)headerEntries.Get(i);
                AddHeader(fields, entry.GetFirstValue(), entry.GetSecondValue(), entry.GetIterationCount());
            }

            JsonWriter json = new JsonWriter(this, this);
            json.WriteStartObject();
            for (int i = 0; i < fields.GetCount(); i++)
            {
                CredentialPair entry = (CredentialPair)fields.Get(i);
                json.WritePropertyWithValue(entry.GetFirstValue(), entry.GetSecondValue(), entry.GetIterationCount()); // name, value, value type.
            }

            json.WriteEndObject();

            result.SetContent(json.GetOutputText());

            return result.ToText();

        }

        public void AppendEncodedHeader(TextBuffer output)
        {
            if (this.rawHeader.ByteCount() > 0)
            {
                output.AppendFirstChars(this.rawHeader.ToText(), this.rawHeader.ByteCount());
            }
            else
            {
                XmlSignatureHelper.DecodeCompressedString(this.ToString(), output);
            }
        }

        public void ReadX5c(JsonWriter json, bool validateChain, int securityFlags)
        {
            TextBuffer originalPath = new TextBuffer();
            TextBuffer path = new TextBuffer();
            TextBuffer pem = new TextBuffer();

            string s = "-----BEGIN CERTIFICATE-----";
            string e = "-----END CERTIFICATE-----";

            int i = 1;

            originalPath.SetContent(json.GetFilterPath());

            json.SetFilterPath("/json/x5c");
            bool gettingOn = json.IsKnownName("/json/x5c/[1]");

            this.x5cChain.Clear();

            while (gettingOn)
            {
                pem.SetContent(s);
                pem.AddChar('\n');
                pem.Add(json.GetErrorMessage());
                pem.AddChar('\n');
                pem.Add(e);

                this.x5cChain.PushString(pem.ToText());

                path.SetContent("../[");
                path.AddInt(i = i + 1);
                path.AddChar(']');

                gettingOn = json.IsKnownName(path.ToText());
            }

            if (validateChain && this.x5cChain.Count() > 0)
            {
                VerifyCertificateChain(new CertificateManager2(7, this.x5cChain.ItemAsText(0), "", "*"), this.x5cChain, this.customHeaders, securityFlags);
            }

            json.SetFilterPath(originalPath.ToText());
        }

        public static void AddHeader(ObjectList list, string name, string value, int valueType)
        {
            CredentialPair entry = new CredentialPair();
            entry.SetFirstValue(name);
            entry.SetSecondValue(value);
            entry.SetIterationCount(valueType);
            list.Add(entry);
        }

        public static void WriteCertificateArray(ValueStack certificates, TextBuffer output)
        {
            if (certificates.Count() == 0)
            {
                return;
            }

            TextBuffer v = new TextBuffer();

            output.AddChar('[');

            for (int i = 0; i < certificates.Count(); i++)
            {
                if (i > 0)
                {
                    output.AddChar(',');
                }

                output.AddChar('"');
                v.SetContent(certificates.ItemAsText(i));
                v.ReplaceAll("-----BEGIN CERTIFICATE-----", "");
                v.ReplaceAll("-----END CERTIFICATE-----", "");
                v.ReplaceAll("\r\n", "");
                v.TrimWhiteSpace();
                output.Add(v.ToText());

                output.AddChar('"');
            }
            output.AddChar(']');
        }

        public static void VerifyCertificateChain(CertificateManager2 certificate, ValueStack chain, ObjectList trusted, int flags)
        {
            int validationFlags = flags;

            if (trusted.GetCount() > 0)
            {
                validationFlags &= -17;
            }
            CertificateManager2 chainCertificate = certificate;
            ObjectList paramList = null;

            if (chain.Count() > 1)
            {
                string text = "";
                for (int j = 0; j < chain.Count(); j++)
                {
                    text = text + chain.ItemAsText(j) + "\r\n";
                }
                chainCertificate = new CertificateManager2(9, text, "", certificate.GetSubjectNameText(), "UseInternalSecurityAPI=True");
            }

            if (trusted.GetCount() > 0)
            {
                paramList = trusted;
            }

            CertificateChainBuilder validator = new CertificateChainBuilder();
            validator.SetTrustedCertificates(paramList); // Root certificates.
            int status = validator.ValidateWithFlags(chainCertificate, "", validationFlags);
            if (status != 0)
            {
                string b = CertificateEncoding.BuildChainStatusMessage(status);
                throw new PgpException(401, "Failed to verify the certificate chain" + (StringHelper.IsEmptyOrNull(b) ? "." : ": " + b));
            }

            // Now check expiration.
            int t_cmp = certificate.CompareValidity();

            if (t_cmp > 0)
            {
                throw new PgpException(401, "The certificate has expired.");
            }
            if (t_cmp < 0)
            {
                throw new PgpException(401, "The certificate is not yet valid.");
            }



        }

        private void ClearFields()
        {

            contentType.ClearContent();
            critical.ClearContent();
            jwk.ClearContent();
            jku.ClearContent();
            keyId.ClearContent();
            headerType.ClearContent();
            x5c.ClearContent();
            x5t.ClearContent();
            x5tS256.ClearContent();
            x5u.ClearContent();
            iv.ClearContent();
            tag.ClearContent();
            rawHeader.ClearContent();
            headerEntries.Clear();
            x5cChain.Clear();
            requiredNames.Clear();
            knownNames.Clear();
            certificateReference = null;

        }

        private void SetBase64UrlFromHex(string hex, TextBuffer target)
        {
            TextBuffer v = new TextBuffer();
            target.ClearContent();
            XmlSignatureHelper.DecodeHex(hex, v);
            XmlSignatureHelper.DecompressBytes(v.ToByteArray(), 0, v.ByteCount(), target);
        }

    }

    internal sealed class JwsUtil
    {
        public const int BufferSize = 4096 * 32; // 128K buffer.
        public JwsUtil()
        {
        }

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

        public static void CopyStream(ByteStream2 a, TextBuffer b)
        {
            int bytesRead = 0;
            byte[] buffer = new byte[4096 * 32];
            try
            {
                while ((bytesRead = a.qk(buffer)) > 0)
                {
                    b.AddBytes(buffer, bytesRead);
                }
            }
            catch (System.IO.IOException e)
            {
                throw new PgpException(113, "An I/O exception has occurred: " + PgpException.GetExceptionMessage(e));
            }
        }

        public static EcKeyPair ReadCertificate(CertificateManager2 a)
        {
            EcKeyPair keyPair = new EcKeyPair();
            CertificateKey key = EccTransform.LoadKeyFromCertificate(a);
            keyPair.LoadKeyParams(key, true);
            return keyPair;
        }

    }

}
