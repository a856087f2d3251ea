/*
 * Produces the body of a multipart/signed message, or just a detached signature, as a pull stream
 * over a MicCalculatingStream that yields the content and then its digest. FillBuffer walks the
 * states: it emits the boundary line, copies the content through in 64 KiB reads, then emits a
 * signature part with its MIME headers and the closing boundary. In signature-only mode it drains
 * the source and returns just the signature bytes. Signing goes through the static
 * CreateSignedData, which builds a CMS SignedData with one SignerInfo per certificate from
 * CreateSignerInfo and, optionally, the certificates themselves. The setters' values are read when
 * the signature is built, and SetStreaming also picks the starting state.
 */
using System;

namespace Ixvazo
{

    internal sealed class SigningStream : ByteStream2
    {
        /// <summary>
        /// There is no state 2; the default branch of FillBuffer returns no output for any value
        /// not listed.
        /// </summary>
        private const int StateBoundary = 0;
        private const int StateBody = 1;
        private const int StateSignature = 3;
        private const int StateDone = 4;
        private const int StateSignatureOnly = 5;

        private MicCalculatingStream source;
        /// <summary>
        /// Numeric hash choice mapped by GetDigestAlgorithm; with 0, no digest is fetched from the
        /// source before signing.
        /// </summary>
        private int hashAlgorithm;
        private bool binary;
        private bool signedAttributes;
        private bool includeCertificates;
        private bool wrapDigestInfo;
        private bool usePss;
        private int sidType;
        private bool signatureOnly;
        private int length;
        private byte[] buffer;
        private int position;
        private int state;
        private IStreamBuffer logger;
        private bool includeChain = true;
        /// <summary>
        /// Content type recorded in the encapsulated content info and in the content-type signed
        /// attribute; SetContentType replaces it.
        /// </summary>
        private string contentType = "1.2.840.113549.1.7.1";
        private string boundary = "";
        private ObjectList certificates = new ObjectList();
        private string capabilities = "";

        internal SigningStream(MicCalculatingStream pstrm, string boundary, bool binary, bool signedAttributes,
            bool includeCertificates, bool includeChain, int hashalg, ObjectList certs, bool wrapDigestInfo,
            bool usePss, int sidType)
        {
            this.source = pstrm;
            // Stored with the leading dashes, so the opening line is --boundary and the closing
            // one is --boundary--.
            this.boundary = "--" + boundary;
            this.binary = binary;
            this.signedAttributes = signedAttributes;
            this.includeCertificates = includeCertificates;
            this.includeChain = includeChain;
            this.hashAlgorithm = hashalg;
            this.certificates = certs;
            this.wrapDigestInfo = wrapDigestInfo;
            this.usePss = usePss;
            this.sidType = sidType;
        }

        /// <summary>
        /// Chooses the starting state; without this call the state is 0 and the full multipart
        /// output is produced.
        /// </summary>
        public void SetStreaming(bool signatureOnly)
        {
            this.signatureOnly = signatureOnly;
            if (this.signatureOnly)
            {
                this.state = StateSignatureOnly;
            }
            else
            {
                this.state = StateBoundary;
            }
        }

        public void SetContentType(string signatureAlgorithm)
        {
            this.contentType = signatureAlgorithm;
        }

        public void SetLogger(IStreamBuffer pg)
        {
            this.logger = pg;
        }

        public void SetSmimeCapabilities(string capabilities)
        {
            this.capabilities = capabilities;
        }

        public override int ReadByte()
        {
            if (this.position >= this.length)
                this.FillBuffer();
            // Length 0 after a refill happens only once the state machine has finished, and it
            // ends the stream.
            if (this.length == 0)
                return -1;
            return this.buffer[this.position++];
        }

        public override int Read(byte[] data)
        {
            return this.Read(data, 0, data.Length);
        }

        public override int Read(byte[] data, int offset, int length)
        {
            int bytesRead = 0;
            while (bytesRead < length)
            {
                if (this.position >= this.length)
                    this.FillBuffer();
                if (this.length <= 0)
                    break;
                int count = Math.Min(length - bytesRead, this.length - this.position);
                SystemUtils.CopyElements(this.buffer, this.position, data, offset + bytesRead, count);
                bytesRead += count;
                this.position += count;
            }
            return bytesRead;
        }

        public override int Available()
        {
            int avail = this.length - this.position + this.source.Available();
            if (avail <= 0)
                return 0;
            return avail;
        }

        public override void Close()
        {
            source.Close();
        }

        private void FillBuffer()
        {
            this.position = this.length = 0;
            // Body reads are handled before the switch so that the read that reaches the end of
            // the source falls straight into the signature branch in the same call, instead of
            // returning an empty chunk that readers would take as end of stream.
            if (this.state == StateBody)
            {
                this.buffer = new byte[65536];
                this.length = this.source.Read(this.buffer);
                if (this.length > 0)
                {
                    return;
                }
                this.state = StateSignature;
            }
            switch (this.state)
            {
                default:
                    return;
                case StateBoundary:
                    this.buffer = StringHelper.GetBytes(this.boundary + "\r\n");
                    this.length = this.buffer.Length;
                    this.state = StateBody;
                    break;
                case StateSignature:

                    ByteBuffer2 sb = new ByteBuffer2();


                    // The signature part starts on a new line after the content and carries its
                    // own part headers.
                    sb.Append(SecurityProvider.CrLfBytes);
                    sb.Append(this.boundary);

                    sb.Append(SecurityProvider.CrLfBytes);

                    sb.Append("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
                    sb.Append("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
                    if (this.binary)
                    {
                        sb.Append("Content-Transfer-Encoding: binary\r\n\r\n");
                    }
                    else
                    {
                        sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                    }
                    byte[] digest = null;
                    // The digest is fetched only after the body state has read the whole source,
                    // so it covers all of the content.
                    if (this.hashAlgorithm != 0)
                    {
                        digest = this.source.GetDigest();
                    }

                    byte[] signature = this.Sign(digest);
                    // Binary mode writes the encoded signature bytes directly; otherwise they are
                    // base64-encoded by StringHelper.EncodeBase64.
                    sb.Append(this.binary ? signature : StringHelper.EncodeBase64(signature, 0, signature.Length, true));
                    sb.Append(SecurityProvider.DoubleCrLfBytes);
                    sb.Append(this.boundary + "--");
                    sb.Append(SecurityProvider.CrLfBytes);
                    this.buffer = sb.ToByteArray();
                    this.length = this.buffer.Length;
                    this.state = StateDone;
                    Log(this.logger, 1, "Signing complete", "INFO");
                    break;
                case StateSignatureOnly:

                    // The bytes read are discarded; draining the source completes its digest
                    // before signing.
                    byte[] readBuffer = new byte[65536];
                    int readSize;
                    do
                    {
                        readSize = this.source.Read(readBuffer);
                    } while (readSize > 0);
                    byte[] mic = this.source.GetDigest();
                    byte[] signed = this.Sign(mic);
                    this.buffer = this.binary ? signed : StringHelper.EncodeBase64(signed, 0, signed.Length, true);
                    this.length = this.buffer.Length;
                    this.state = StateDone;
                    Log(this.logger, 1, "Signing complete", "INFO");
                    break;
            }
        }

        /// <summary>
        /// Signs with this instance's settings; content is the digest, which becomes the
        /// message-digest attribute or, without signed attributes, the value signed directly.
        /// </summary>
        public byte[] Sign(byte[] content)
        {
            return CreateSignedData(content, this.certificates, this.hashAlgorithm, this.signedAttributes, this.includeCertificates, this.includeChain, this.wrapDigestInfo, this.usePss, this.sidType, this.contentType, this.logger, this.capabilities);
        }


        /// <summary>
        /// Builds and encodes a ContentInfo holding SignedData with version 1 and a single digest
        /// algorithm; any failure that is not already a PgpException is wrapped with code 220.
        /// </summary>
        public static byte[] CreateSignedData(byte[] content, ObjectList certs, int hashAlgorithm, bool signedAttributes,
            bool includeCertificates, bool includeChain, bool wrapDigestInfo, bool usePss,
            int sidType, string contentType, IStreamBuffer pg, string capabilities)
        {
            try
            {
                // message hash algorithm
                AlgorithmIdentifier messageDigestAlgorithm = GetDigestAlgorithm(hashAlgorithm);

                // build content info structure
                SignedDataContent signedData = new SignedDataContent();

                // Add version
                signedData.Version.Value = 1;

                // Add message digest algorithm
                signedData.DigestAlgorithms.AddChild(messageDigestAlgorithm);
                Log(pg, 1, "Using signature hash algorithm: " + messageDigestAlgorithm.Oid.objectId + " (" + Oids.GetHashName(messageDigestAlgorithm.Oid.objectId) + ")", "SIGN");

                // build content info to be signed
                signedData.CertificateList.ContentType.objectId = contentType;
                // Only the content type is recorded here, with a NULL body whose header is turned
                // off; the content itself is never placed in this structure.
                signedData.CertificateList.Body.Value = new Asn1Null();
                signedData.CertificateList.Body.SetIncludeHeader(false);
                // The certificate field is encoded only when requested, and it is later replaced
                // by the collected set.
                signedData.Certificates.SetIncludeHeader(includeCertificates);

                // add certs to the collection
                CertificateChoiceSet certsToPublish = new CertificateChoiceSet();

                // One SignerInfo per certificate, in list order, all over the same content and
                // digest algorithm; an empty list gives SignedData with no signers.
                for (int i = 0; i < certs.GetCount(); ++i)
                {

                    CertificateManager2 cert = (CertificateManager2)certs.Get(i);
                    Log(pg, 1, "Signing with certificate \"" + CertificateEncoding.NormalizeDistinguishedName(cert.GetCommonName()) + "\"", "SIGN");
                    SignedCertificateBody issuerAndSerialNumber = ParseCertificate(cert);
                    SignerInfo signerInfo = CreateSignerInfo(content, messageDigestAlgorithm, signedAttributes, issuerAndSerialNumber, cert, wrapDigestInfo, usePss, sidType, contentType, capabilities);

                    signedData.SignerInfos.AddChild(signerInfo);
                    if (includeCertificates)
                    {
                        AddCertificateChain(certsToPublish, cert, issuerAndSerialNumber, includeChain);
                    }
                }

                if (includeCertificates)
                {
                    signedData.Certificates = certsToPublish;
                }

                SignedMessageVerifier.LogCertificates(pg, "SIGN", signedData);
                SignedMessageVerifier.LogSignerInfos(pg, "SIGN", signedData);

                ContentInfo contentInfo = new ContentInfo();
                contentInfo.ContentType.objectId = "1.2.840.113549.1.7.2";
                contentInfo.Body.Value = signedData;
                return contentInfo.GetEncoded();
            }
            catch (Exception ex)
            {
                if (!(ex is PgpException))
                {
                    throw new PgpException(ex, ErrorCodes.ErrorCode220, "Unable to prepare signature: " + PgpException.GetMessage(ex));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// content is the message digest. With signed attributes, the value actually signed is the
        /// digest of the encoded attribute set instead.
        /// </summary>
        public static SignerInfo CreateSignerInfo(byte[] content, AlgorithmIdentifier digestAlgorithm, bool signedAttributes,
            SignedCertificateBody issuerAndSerialNumber, CertificateManager2 cert, bool wrapDigestInfo, bool usePss,
            int sidType, string contentType, string capabilities)
        {
            // The SignerInfo, with the version number, IssuerAndSerialNumber, digestAlgorithm,
            // and push on the authenticatedAttributes.
            SignerInfo info = new SignerInfo();

            if (signedAttributes)
            {
                info.SignedAttrs.SetIncludeHeader(true);

                // add content-type attribute
                Attribute contentTypeAttribute = new Attribute();
                contentTypeAttribute.AttributeType.objectId = "1.2.840.113549.1.9.3";
                Asn1ObjectId contentTypes = new Asn1ObjectId();
                contentTypes.objectId = contentType;

                contentTypeAttribute.Values.AddChild(contentTypes);
                info.SignedAttrs.AddChild(contentTypeAttribute);

                // add signing-time attribute
                Attribute signingTimeAttribute = new Attribute();
                signingTimeAttribute.AttributeType.objectId = "1.2.840.113549.1.9.5";
                Asn1Time signingTime = new Asn1Time();

                // Each SignerInfo takes the time at which it is built.
                signingTime.UpdateToNow();

                signingTimeAttribute.Values.AddChild(signingTime);
                info.SignedAttrs.AddChild(signingTimeAttribute);

                // message-digest attribute
                Attribute hashAttribute = new Attribute();
                hashAttribute.AttributeType.objectId = "1.2.840.113549.1.9.4";
                Asn1OctetString hash = new Asn1OctetString();
                hash.content = content;
                hashAttribute.Values.AddChild(hash);
                info.SignedAttrs.AddChild(hashAttribute);

                // Add the S/MIME capabilities
                if (!StringHelper.IsEmpty(capabilities))
                {
                    // capabilities is a comma-separated list of OIDs, each with an optional
                    // -number suffix. For example, 1.2.3-128,1.2.4 gives two entries: the first
                    // with INTEGER 128 as parameters and the second with none. A non-numeric
                    // suffix makes int.Parse throw.
                    string[] sca = StringHelper.Split(capabilities, ",");
                    Attribute sca_attributes = new Attribute();
                    sca_attributes.AttributeType.objectId = "1.2.840.113549.1.9.15";

                    AlgorithmIdentifierSequence asnV = new AlgorithmIdentifierSequence();
                    for (int i = 0; i < sca.Length; i++)
                    {
                        string[] sca_fields = StringHelper.Split(sca[i], "-");
                        AlgorithmIdentifier2 attributeValues = new AlgorithmIdentifier2();
                        attributeValues.Oid.objectId = sca_fields[0];

                        // Does this attribute have content?
                        if (sca_fields.Length > 1 && !StringHelper.IsEmpty(sca_fields[1]))
                        {
                            Asn1Integer content_attribute = new Asn1Integer();
                            content_attribute.Value = int.Parse(sca_fields[1]);
                            attributeValues.Parameters = content_attribute;
                        }
                        else
                        {
                            attributeValues.Parameters.SetIncludeHeader(false);
                        }
                        asnV.AddChild(attributeValues);
                    }

                    sca_attributes.Values.AddChild(asnV);
                    info.SignedAttrs.AddChild(sca_attributes);
                }
                byte[] tbs = info.SignedAttrs.GetEncoded();

                tbs[0] = 0x31; // Correct for Implicit Content Specific's Set

                // From here on, content holds the digest of the attribute bytes, and that is what
                // gets signed.
                content = ComputeDigest(tbs, digestAlgorithm.Oid.objectId);
            }

            // -1 is passed unchanged to SignWithKey and to PssParameters.
            int keySize = -1;

            Object key = null;

            // Key algorithm id 1 loads RSA or DSA parameters and id 3 loads EC parameters; any
            // other id leaves key null.
            if (cert.GetKeyAlgorithmId() == 1)
            {
                key = CertificateEncoding.ToRsaOrDsaParameters(cert);
            }
            else if (cert.GetKeyAlgorithmId() == 3)
            {
                key = CertificateEncoding.ToEcParametersObject(cert);
            }

            byte[] signature = null;
            try
            {
                // The same hash name goes into both hash arguments of SignWithKey, and the flag
                // before wrapDigestInfo is true only for key id 3.
                var dTempString = Oids.GetHashName(digestAlgorithm.Oid.objectId);
                if (cert.GetKeyAlgorithmId() == 3)
                {
                    signature = CryptoUtilities.SignWithKey(key, content, dTempString, usePss, dTempString, keySize, true, wrapDigestInfo);
                }
                else
                {
                    signature = CryptoUtilities.SignWithKey(key, content, dTempString, usePss, dTempString, keySize, false, wrapDigestInfo);
                }
            }
            catch (CryptoException2 fce)
            {
                throw new PgpException(fce, ErrorCodes.ErrorCode220, "Unable to sign data");
            }

            // sidType 0 names the signer by issuer and serial number with version 1, and 1 by
            // subject key identifier with version 3, which fails if the certificate has none;
            // other values set neither the identifier nor the version here.
            if (sidType == 0)
            {
                info.Version.Value = 1;
                info.Sid.IssuerName = issuerAndSerialNumber.TbsCertificate.Issuer;
                info.Sid.IssuerName.RawBytes = issuerAndSerialNumber.TbsCertificate.Issuer.RawBytes;
                info.Sid.SerialNumber = issuerAndSerialNumber.TbsCertificate.SerialNumber;
                info.Sid.SerialNumber.RawValue = issuerAndSerialNumber.TbsCertificate.SerialNumber.content;
            }
            else if (sidType == 1)
            {
                // Encode SubjectKeyIdentifier for use as the SignerInfo sid entry.
                byte[] encodedKeyId = cert.GetSubjectKeyId();
                if (encodedKeyId == null || encodedKeyId.Length == 0)
                {
                    throw new PgpException(ErrorCodes.ErrorCode198,
                        "Certificate not contain SubjectKeyIdentifier extension");
                }
                info.Version.Value = 3;
                info.SubjectKeyIdentifier.content = encodedKeyId;
            }


            info.DigestAlgorithm = digestAlgorithm;

            // Key id 3 gets this fixed OID; otherwise PSS adds PssParameters with the digest OID
            // as both hash and mask hash, and non-PSS uses a single OID with no parameters added.
            if (cert.GetKeyAlgorithmId() == 3)
            {
                info.SignatureAlgorithm.Oid.objectId = "1.2.840.10045.2.1";
            }
            else
            {
                if (usePss)
                {
                    info.SignatureAlgorithm.Oid.objectId = "1.2.840.113549.1.1.10";
                    PssParameters dgst_alg = new PssParameters(digestAlgorithm.Oid.objectId, digestAlgorithm.Oid.objectId, keySize);
                    info.SignatureAlgorithm.Parameters = dgst_alg;
                }
                else
                {
                    info.SignatureAlgorithm.Oid.objectId = "1.2.840.113549.1.1.1";
                }
            }
            info.Signature.content = signature;
            return info;

        }


        /// <summary>
        /// Maps the numeric choice to a digest OID. By the names ComputeDigest gives those OIDs, 1
        /// is sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384 and 6 sha-512; any other value, 0
        /// included, throws.
        /// </summary>
        public static AlgorithmIdentifier GetDigestAlgorithm(int encryptType)
        {
            AlgorithmIdentifier messageDigestAlgorithm = new AlgorithmIdentifier();

            if (encryptType == 1)
            {
                messageDigestAlgorithm.Oid.objectId = "1.3.14.3.2.26";
            }
            else if (encryptType == 2)
            {
                messageDigestAlgorithm.Oid.objectId = "1.2.840.113549.2.5";
            }
            else if (encryptType == 4)
            {
                messageDigestAlgorithm.Oid.objectId = "2.16.840.1.101.3.4.2.1";
            }
            else if (encryptType == 5)
            {
                messageDigestAlgorithm.Oid.objectId = "2.16.840.1.101.3.4.2.2";
            }
            else if (encryptType == 6)
            {
                messageDigestAlgorithm.Oid.objectId = "2.16.840.1.101.3.4.2.3";
            }
            else if (encryptType == 3)
            {
                messageDigestAlgorithm.Oid.objectId = "2.16.840.1.101.3.4.2.4";
            }
            else
            {
                throw new PgpException(ErrorCodes.ErrorCode194, "Unrecognized hash algorithm.");
            }

            return messageDigestAlgorithm;
        }


        /// <summary>
        /// Decodes the certificate's raw bytes and keeps them in RawEncoding; any failure becomes
        /// code 10280 naming the common name and the serial number.
        /// </summary>
        public static SignedCertificateBody ParseCertificate(CertificateManager2 cert)
        {
            SignedCertificateBody issuerAndSerialNumber = new SignedCertificateBody();
            try
            {
                issuerAndSerialNumber.RawEncoding =
                        cert.GetRawCertBytes();
                issuerAndSerialNumber.DecodeComplete(
                    issuerAndSerialNumber.RawEncoding);
            }
            catch (Exception)
            {
                throw new PgpException(10280, "Unable to parse certificate.(Issuer=" + cert.GetCommonName() + ", SerialNum=" + cert.GetSerialNumber() + ")");
            }

            return issuerAndSerialNumber;
        }



        /// <summary>
        /// The signing certificate is always added. When includeRoot is true, the store chain
        /// follows from index 1 onward, so its first entry is skipped; each added entry is parsed
        /// with ParseCertificate. Callers pass includeChain as includeRoot.
        /// </summary>
        public static void AddCertificateChain(CertificateChoiceSet certs, CertificateManager2 cert, SignedCertificateBody issuer, bool includeRoot)
        {

            CertificateChoice signerCert = new CertificateChoice();
            signerCert.Certificate = issuer;
            certs.AddChild(signerCert);

            CertificateManager2[] certChain = includeRoot ? cert.GetChainFromStore() : null;
            if (certChain != null)
            {
                for (int i = 1; i < certChain.Length; ++i)
                {

                    CertificateChoice chainCert = new CertificateChoice();
                    SignedCertificateBody signerRoot = ParseCertificate(certChain[i]);
                    chainCert.Certificate = signerRoot;
                    certs.AddChild(chainCert);
                }
            }
        }

        /// <summary>
        /// Accepts only the six OIDs that GetDigestAlgorithm produces; an unknown OID throws code
        /// 220, and hashing failures are rethrown as PgpException.
        /// </summary>
        private static byte[] ComputeDigest(byte[] bytes, string m)
        {
            string nameAlg = "";
            if (m.Equals("1.2.840.113549.2.5"))
            {
                nameAlg = "md5";
            }
            else if (m.Equals("1.3.14.3.2.26"))
            {
                nameAlg = "sha1";
            }
            else if (m.Equals("2.16.840.1.101.3.4.2.1"))
            {
                nameAlg = "sha-256";
            }
            else if (m.Equals("2.16.840.1.101.3.4.2.2"))
            {
                nameAlg = "sha-384";
            }
            else if (m.Equals("2.16.840.1.101.3.4.2.3"))
            {
                nameAlg = "sha-512";
            }
            else if (m.Equals("2.16.840.1.101.3.4.2.4"))
            {
                nameAlg = "sha-224";
            }
            else
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unable to compute message digest.");
            }
            try
            {
                return HashComputer.ComputeHash2(nameAlg, bytes);
            }

            catch (CryptoException2 e)
            {
                throw new PgpException(e);
            }

        }

        /// <summary>
        /// Reports only when a logger is present and enabled and its status level is at least est.
        /// </summary>
        private static void Log(IStreamBuffer pg, int est, string message, string direction)
        {
            if (pg != null && pg.GetStatus() >= est && pg.GetEnabled())
            {
                pg.Report(est, message, direction);
            }
        }
    }

}
