/*
 * Converts key material between in-memory key containers and text or byte formats: RSA and DSA PEM
 * in PKCS#1 form, PKCS#8 PEM (optionally password-encrypted), JSON Web Keys, SSH public-key lines,
 * two SSH private-key layouts and a version-2 user-key file protected by an HMAC. Most exporters
 * branch on the container's KeyType code and then on a curve id, append fields one by one to a
 * byte buffer, and finally wrap the buffer in PEM armor or base64. CreateKeyObject is the shared
 * bridge from a KeyContainer to a key object; the import helpers, the PKCS#1 re-export and the
 * OPENSSH PRIVATE KEY export all use it. ParseCsr reads a certificate signing request and checks
 * its signature against the request's own public key through GetPublicKeyParameters and
 * GetHashAlgorithmName. It then fills a CertificateManager2 and, on request, a text report built
 * with DescribePublicKey and FormatHex. ToPublicKey and ExportJwk write back into the container
 * they receive, so callers keep those changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// CertificateEncoding represents Encoder/Decoder module for PKI data.
    /// </summary>
    internal sealed partial class CertificateEncoding
    {
        /// <summary>
        /// Key-type codes compared against KeyContainer.KeyType. Every exporter and CreateKeyObject
        /// branch on these four values. A container holding any other code makes most methods
        /// throw, makes CreateKeyObject return null, and makes ExportPkcs1Pem return an empty
        /// string.
        /// </summary>
        private const int KeyTypeRsa = 1;
        private const int KeyTypeDsa = 2;
        private const int KeyTypeEc = 3;
        private const int KeyTypeEdDsa = 4;
        /// <summary>
        /// Curve ids. The first three are compared against the EC parameters' curve id to pick the
        /// nistp256, nistp384 or nistp521 names. The remaining ones are compared against the EdDSA
        /// parameters' curve id for Ed25519, Ed448, X25519 and X448 output.
        /// </summary>
        private const int CurveP256 = 0;
        private const int CurveP384 = 1;
        private const int CurveP521 = 2;
        private const int CurveEd25519 = 3;
        private const int CurveEd448 = 4;
        private const int CurveX25519 = 5;
        private const int CurveX448 = 6;

        /// <summary>
        /// Reads Certificate Sign Request.
        /// </summary>
        /// <param name="pem">binary CSR or file path of CSR.</param>
        /// <param name="info">input and output that human-readable information of CSR.</param>
        /// <returns>CertificateManager2.</returns>
        public static CertificateManager2 ParseCsr(string pem, string[] info)
        {
            // Each stage below wraps its own failure in a PgpException: reading the file, decoding
            // the ASN.1 and checking the signature. Because those exceptions propagate, the caller
            // never receives a partly filled manager.
            CertificateManager2 csr = null;
            byte[] pkcs10Bin, X509CsrCri;
            CertificateRequestAsn req;
            ObjectList attr;

            // The argument may be either a file path or the CSR text itself. If a file exists at
            // that path, its bytes converted to text replace the argument; otherwise the string is
            // parsed directly.
            if (new FilePath(pem).Exists())
            {
                try
                {
                    pem = StringHelper.ToText(ReadFileBytes2(pem));
                }
                catch (Exception ex)
                {
                    throw new PgpException(303, "Failed to open CSR file. (Error: " + PgpException.GetMessage(ex) + ")");
                }
            }

            // parse CSR ASN.1.
            pkcs10Bin = ReadPemPayload(pem, "NEW CERTIFICATE REQUEST");
            // The two PEM labels are tried in turn, starting with the one that contains NEW. If
            // neither armor is found, the whole text is passed through StringHelper.FromHexString
            // and the result is decoded as the request.
            if (pkcs10Bin == null)
            {
                pkcs10Bin = ReadPemPayload(pem, "CERTIFICATE REQUEST");
            }
            if (pkcs10Bin == null)
            {
                pkcs10Bin = StringHelper.FromHexString(pem);
            }
            req = new CertificateRequestAsn();
            try
            {
                // DecodeComplete fills the typed request object that supplies every later field. A
                // decode error stops here with code 0, and the original message is kept in the
                // text.
                req.DecodeComplete(pkcs10Bin);
            }
            catch (Exception ex)
            {
                throw new PgpException(0, "Failed to parse CSR ASN.1 data. (Error: " + PgpException.GetMessage(ex) + ")");
            }
            try
            {
                // The signature covers the request info exactly as it was received, so that region
                // is cut from the raw bytes rather than re-encoded from req. The content at offset
                // 0 of the outer element is read and one element is skipped inside it. The offset
                // reached then marks the end of the first element, and everything up to it is the
                // signed region.
                BerCodec tmp = new BerCodec(pkcs10Bin);
                byte[] certReqInfo = tmp.ReadBytesAt(0);
                tmp = new BerCodec(certReqInfo);
                tmp.SkipElements(1);
                X509CsrCri = StringHelper.CopyRange(certReqInfo, 0, tmp.GetOffset());
                // VerifyData receives four things: the boxed RSA or DSA parameters built from the
                // request's own public key, the signature bytes with leading zeros trimmed, the
                // sliced region, and a hash name looked up from the signature OID. An unknown OID
                // or an unsupported key type throws inside this block and is rewrapped by the
                // catch below.
                if (!CryptoUtilities.VerifyData(GetPublicKeyParameters(req.RequestInfo.SubjectPublicKeyInfo), CryptoUtilities.TrimLeadingZero(req.Signature.content),
                  X509CsrCri, GetHashAlgorithmName(req.SignatureAlgorithm.Algorithm.Value)))
                {
                    // A false result from VerifyData is turned into an exception so that it
                    // follows the same wrapping path as a parse error.
                    throw new Exception("Verify Failed.");
                }
            }
            catch (Exception ex)
            {
                throw new PgpException(0, "Failed to verify CSR signature. (Error: " + PgpException.GetMessage(ex) + ")");
            }

            // do parse.
            csr = new CertificateManager2(StringHelper.FromHexString(PublicKeyPem(req.RequestInfo.SubjectPublicKeyInfo)));
            csr.GetCertificate().SetSecure(true);
            csr.GetCertificate().SetSessionId(req.RequestInfo.Version.Value.ToString() ?? "");
            csr.GetCertificate().SetLanguage(GetSignatureAlgorithmName(req.SignatureAlgorithm.Algorithm.Value));
            csr.GetCertificate().SetResource(ToDistinguishedName(req.RequestInfo.Subject.Rdns));
            csr.GetCertificate().SetAuthMechanism(FormatDistinguishedName(req.RequestInfo.Subject.Rdns, true));
            // Attributes are parsed as certificate extensions and kept in attr, because the report
            // below formats the same list again.
            attr = ToExtensionList(ParseCertificateExtensions(req.RequestInfo.Attributes));
            csr.GetCertificate().SetCertificateStore(attr);

            // The report is produced only when the caller passes a non-null, non-empty array. It
            // is written to element 0 as an output slot, and any other elements are left
            // untouched.
            if (info != null && info.Length > 0)
            {
                // The key dump, the extension listings and the signature hex are concatenated into
                // the template now. Only the six numbered placeholders are filled afterwards, from
                // the parsed manager and the raw OIDs.
                string tmp = "Certificate Request:\n" +
                  "    Data:\n" +
                  "        Version: {0} (0x{1})\n" +
                  "        Subject: {2}\n" +
                  "        Subject Public Key Info:\n" +
                  "            Public Key Algorithm: {3}\n" +
                  "                Public-Key: ({4} bit)\n" +
                    DescribePublicKey(req.RequestInfo.SubjectPublicKeyInfo, "                ", AesBlockSize, "\n") +
                  "        Attributes:\n" +
                    FormatRequestedExtensions("        ", attr) +
                    FormatCertificateExtensions("        ", req.RequestInfo.Attributes) +
                  "    Signature Algorithm: {5}\n" +
                    FormatHex(req.Signature.content, "         ", ":", false, AesBlockSize, "\n");
                // The placeholders are filled by successive Replace calls. {0} and {1} show the
                // version twice, first as the stored text and then as its invariant string. {3}
                // and {5} each pair a display name with the dotted OID in parentheses.
                info[0] =
                  tmp.Replace("{0}", csr.GetCertificate().GetSessionId())
                    .Replace("{1}", StringHelper.ToInvariantString(req.RequestInfo.Version.Value))
                    .Replace("{2}", csr.GetSubjectNameText())
                    .Replace("{3}", csr.GetKeyAlgorithmName() + " (" + req.RequestInfo.SubjectPublicKeyInfo.Algorithm.Algorithm.Value + ")")
                    .Replace("{4}", csr.GetVersion().ToString() ?? "")
                    .Replace("{5}", csr.GetSignature() + " (" + req.SignatureAlgorithm.Algorithm.Value + ")");
            }

            return csr;
        }

        /// <summary>
        /// create hex format string from binary.
        /// </summary>
        /// <param name="buf">binary data.</param>
        /// <param name="row">row header.</param>
        /// <param name="delim">delimiter.</param>
        /// <param name="upper">upper or lower.</param>
        /// <param name="maxCol">column width.</param>
        /// <param name="rs">record separator.</param>
        /// <returns>hex format string.</returns>
        public static string FormatHex(byte[] buf,
          string row, string delim, bool upper, int maxCol, string rs)
        {
            // Each byte becomes two digits from the chosen table followed by delim, and the last
            // byte also gets a delim. The row text starts every line, rs separates lines, and one
            // more rs is always added at the end. Example: bytes AB 01 FF with a row of two
            // spaces, delim ":", maxCol 2, rs newline and lower case give "  ab:01:", a newline, "
            // ff:" and a newline.
            StringBuilder sb = new StringBuilder();
            int cnt = 0;
            char[] digits;

            if (upper)
            {
                digits = new char[] {
                    '0', '1', '2', '3', '4', '5', '6', '7',
                    '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
                };
            }
            else
            {
                digits = new char[] {
                    '0', '1', '2', '3', '4', '5', '6', '7',
                    '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'
                };
            }

            // An empty buffer skips the loop and returns just rs. With a non-empty buffer, a
            // maxCol of zero makes the modulo throw DivideByZeroException.
            while (cnt < buf.Length)
            {
                // A row header is written whenever the count is a multiple of maxCol, which is at
                // index 0 and at the start of each later line.
                if ((cnt % maxCol) == 0)
                {
                    sb.Append(row);
                }
                // The high nibble is shifted down to index the table and the low nibble is masked,
                // so byte 0xAB yields "a" and then "b" in lower case.
                sb.Append(digits[(buf[cnt] & 0xF0) >> 4]);
                sb.Append(digits[buf[cnt] & 0x0F]);
                sb.Append(delim);

                cnt++;

                // The separator is written only when more bytes follow. This keeps a full last
                // line from getting a second rs in addition to the one appended after the loop.
                if (((cnt % maxCol) == 0) && (cnt < buf.Length))
                {
                    sb.Append(rs);
                }
            }

            sb.Append(rs);

            return sb.ToString();
        }

        /// <summary>
        /// create string format from RSA public key or DSA public key.
        /// </summary>
        /// <param name="key">RSA public key or DSA public key.</param>
        /// <param name="row">row header.</param>
        /// <param name="maxCol">column width.</param>
        /// <param name="rs">record separator.</param>
        /// <returns>key format string.</returns>
        public static string DescribePublicKey(SubjectPublicKeyInfo key,
          string row, int maxCol, string rs)
        {
            // The branch is chosen by the runtime type of the decoded public key. An RSA key
            // structure prints its modulus and exponent; a bare integer is shown as a DSA public
            // value with its domain values; anything else is dumped as raw content.
            StringBuilder sb = new StringBuilder();

            if (key.PublicKey is RsaPublicKey)
            {
                try
                {
                    // Modulus lines are indented four spaces deeper than the row header. If any
                    // RSA field access throws, the text already appended stays and one error
                    // marker is added, so the report itself does not fail on a malformed key.
                    sb.Append(row + "Modulus:\n");
                    sb.Append(FormatHex(((RsaPublicKey)key.PublicKey).Modulus.content, row + "    ",
                        ":", false, maxCol, rs));
                    sb.Append(row + "Exponent: ");
                    // The exponent content is read as a positive big integer and converted to int.
                    // For example, content 01 00 01 prints 65537.
                    sb.Append(new BigIntegerValue(1,
                        ((RsaPublicKey)key.PublicKey).PublicExponent.content).IntValue().ToString() + " (0x");
                    sb.Append(StringHelper.ToInvariantString(new BigIntegerValue(1,
                        ((RsaPublicKey)key.PublicKey).PublicExponent.content).IntValue()));
                    sb.Append(")\n");
                }
                catch (Exception)
                {
                    sb.Append(row + "Error!!!");
                }
            }
            else if (key.PublicKey is Asn1BigInteger)
            {
                try
                {
                    // The DSA domain values P, Q and G are not held in the key itself but in the
                    // algorithm parameters. Those parameters are re-encoded and decoded as three
                    // integers, taken in order.
                    IntegerTriple dsa = new IntegerTriple();
                    dsa.DecodeComplete(key.Algorithm.Parameters.GetEncoded());

                    sb.Append(row + "pub:\n");
                    sb.Append(FormatHex(((Asn1BigInteger)key.PublicKey).content, row + "    ",
                      ":", false, maxCol, rs));
                    sb.Append(row + "P:\n");
                    sb.Append(FormatHex(dsa.First.content, row + "    ",
                      ":", false, maxCol, rs));
                    sb.Append(row + "Q:\n");
                    sb.Append(FormatHex(dsa.Second.content, row + "    ",
                      ":", false, maxCol, rs));
                    sb.Append(row + "G:\n");
                    sb.Append(FormatHex(dsa.Third.content, row + "    ",
                      ":", false, maxCol, rs));
                }
                catch (Exception)
                {
                    sb.Append(row + "Error!!!");
                }
            }
            else
            {
                // Other key types are dumped as raw content. This branch always uses AesBlockSize
                // columns and a newline separator, not the caller's maxCol and rs.
                sb.Append(row + "Data:\n");
                sb.Append(FormatHex(key.PublicKey.content, row + "    ",
                  ":", false, AesBlockSize, "\n"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// create RSAPublicKey or DSAPublicKey for .NET Framework.
        /// </summary>
        /// <param name="pki">SubjectPublicKeyInfo.</param>
        /// <returns>RSAPublicKey or DSAPublicKey for .NET Framework.</returns>
        public static object GetPublicKeyParameters(SubjectPublicKeyInfo pki)
        {
            // The return value is a boxed RSAParameters or DSAParameters struct, so callers must
            // test its type before unboxing. Any other key structure throws. Errors while reading
            // fields are rethrown as a PgpException with code 0, and the original exception is not
            // carried along.
            Asn1Sequence key = pki.PublicKey;
            object pubKey;

            if (key is RsaPublicKey)
            {
                try
                {
                    // Modulus and exponent are the integer content bytes exactly as stored in the
                    // structure; no trimming or padding is applied here.
                    pubKey = new RSAParameters()
                    {
                        Modulus = ((RsaPublicKey)key).Modulus.content,
                        Exponent = ((RsaPublicKey)key).PublicExponent.content
                    };
                }
                catch (Exception)
                {
                    throw new PgpException(0, "Failed to parse RSA public key.");
                }
            }
            else if (key is Asn1BigInteger)
            {
                try
                {
                    // As in DescribePublicKey, Y comes from the key itself, while P, Q and G come
                    // from the algorithm parameters decoded as an ordered triple.
                    IntegerTriple dsa = new IntegerTriple();
                    dsa.DecodeComplete(pki.Algorithm.Parameters.GetEncoded());
                    pubKey = new DSAParameters() {
                        Y = ((Asn1BigInteger)key).content,
                        P = dsa.First.content,
                        Q = dsa.Second.content,
                        G = dsa.Third.content
                    };
                }
                catch (Exception)
                {
                    throw new PgpException(0, "Failed to parse DSA public key.");
                }
            }
            else
            {
                throw new PgpException(0, "Failed to parse public key.");
            }

            return pubKey;
        }

        /// <summary>
        /// Maps a signature algorithm OID string to the hash name passed to VerifyData. Six OIDs
        /// are recognised: two give SHA1, two give SHA256, and one each gives SHA384 and SHA512.
        /// Matching uses exact ordinal equality, and anything else throws, so a CSR with another
        /// signature OID fails verification in ParseCsr. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public static string GetHashAlgorithmName(string textSig)
        {
            if (textSig.Equals("1.2.840.10040.4.3"))
            {
                return "SHA1";
            }
            else if (textSig.Equals("2.16.840.1.101.3.4.3.2"))
            {
                return "SHA256";
            }
            else if (textSig.Equals("1.2.840.113549.1.1.5"))
            {
                return "SHA1";
            }
            else if (textSig.Equals("1.2.840.113549.1.1.11"))
            {
                return "SHA256";
            }
            else if (textSig.Equals("1.2.840.113549.1.1.12"))
            {
                return "SHA384";
            }
            else if (textSig.Equals("1.2.840.113549.1.1.13"))
            {
                return "SHA512";
            }
            else
            {
                throw new PgpException(0, "Unknown signature Hash algorithm: " + textSig + ".");
            }
        }

        /// <summary>
        /// Wraps an unencrypted PKCS#8 key in a password-encrypted structure. It uses PBES2 with
        /// PBKDF2 (HMAC-SHA1, 2048 iterations, a random 8-byte salt) and DES-EDE3-CBC with a random
        /// 8-byte IV. The ASN.1 is built from the inside out: the PBKDF2 parameters, their
        /// algorithm identifier, the cipher identifier, the PBES2 identifier, and finally the outer
        /// sequence holding that identifier and the ciphertext.
        /// </summary>
        public static byte[] EncryptPkcs8Key(string password, byte[] plain)
        {
            int pbkdf2Iterations = 2048;
            string oidPbes2 = "1.2.840.113549.1.5.13";
            string oidPbkdf2 = "1.2.840.113549.1.5.12";
            string oidDesEde3 = "1.2.840.113549.3.7";

            byte[] skip8 = CryptoUtilities.GenerateRandomBytes(8);
            byte[] skip8e = CryptoUtilities.GenerateRandomBytes(8);
            // topSeq is reused as the working builder at three nesting levels. Each reassignment
            // starts a new buffer, so the order of writes and reassignments decides the nesting.
            BerCodec topSeq = new BerCodec();
            topSeq.WriteOctetString(skip8);
            topSeq.WriteInteger(pbkdf2Iterations);
            topSeq.SetSequenceTag();

            BerCodec pbkdf2OidAndParam = new BerCodec();
            pbkdf2OidAndParam.WriteObjectId(oidPbkdf2);
            pbkdf2OidAndParam.WriteBuffer(topSeq);
            pbkdf2OidAndParam.SetSequenceTag();

            // A new builder collects the two PBES2 parameters: the key-derivation identifier now,
            // and the cipher identifier after it.
            topSeq = new BerCodec();
            topSeq.WriteBuffer(pbkdf2OidAndParam);

            BerCodec desOidAndParam = new BerCodec();
            desOidAndParam.WriteObjectId(oidDesEde3);
            desOidAndParam.WriteOctetString(skip8e);
            desOidAndParam.SetSequenceTag();

            topSeq.WriteBuffer(desOidAndParam);
            topSeq.SetSequenceTag();

            BerCodec pbes2OidAndParam = new BerCodec();
            pbes2OidAndParam.WriteObjectId(oidPbes2);
            pbes2OidAndParam.WriteBuffer(topSeq);
            pbes2OidAndParam.SetSequenceTag();

            // The outermost builder holds the PBES2 identifier followed by the encrypted octet
            // string, and is then tagged as a sequence itself.
            topSeq = new BerCodec();
            topSeq.WriteBuffer(pbes2OidAndParam);

            // The salt, iteration count and IV encoded above are exactly the values passed here. A
            // reader re-derives the key from what the structure records, so changing one side
            // without the other breaks decryption.
            byte[] encPkcs8 = EncryptBlock(plain, password, "DES-EDE3-CBC",
              skip8, false, "hmacsha1", pbkdf2Iterations, skip8e);
            topSeq.WriteOctetString(encPkcs8);
            topSeq.SetSequenceTag();

            return topSeq.GetEncodedBytes();
        }

        /// <summary>
        /// Re-exports PEM private key text as an RSA or DSA PRIVATE KEY PEM. The text is loaded
        /// into a new container and turned into a key object with an empty password, and that
        /// object's big integers are copied into the framework parameter structs. Other key types
        /// give an empty string rather than an exception.
        /// </summary>
        public static string ExportPkcs1Pem(string pem, string password)
        {
            KeyContainer info = new KeyContainer();
            LoadPrivatePem(info, pem);

            if (info.KeyType == KeyTypeRsa)
            {
                RsaKey pub = (RsaKey)CreateKeyObject(info, "");
                RSAParameters parameters = new RSAParameters();
                // Each component is copied only if the key object holds it. CreateKeyObject leaves
                // a component unset when its source array was null or empty, so such components
                // end up null here.
                parameters.Exponent = (pub.PublicExponent == null ? null : pub.PublicExponent.ToByteArray());
                parameters.Modulus = (pub.Modulus == null ? null : pub.Modulus.ToByteArray());
                parameters.D = (pub.PrivateExponent == null ? null : pub.PrivateExponent.ToByteArray());
                parameters.DP = (pub.Exponent1 == null ? null : pub.Exponent1.ToByteArray());
                parameters.DQ = (pub.Exponent2 == null ? null : pub.Exponent2.ToByteArray());
                parameters.P = (pub.Prime1 == null ? null : pub.Prime1.ToByteArray());
                parameters.Q = (pub.Prime2 == null ? null : pub.Prime2.ToByteArray());
                parameters.InverseQ = (pub.Coefficient == null ? null : pub.Coefficient.ToByteArray());

                // With no password, the PEM text is returned as written. Otherwise the PEM is
                // decoded back to bytes under its own label and passed to EncryptPemBlock, which
                // keeps the same RSA PRIVATE KEY label.
                if (StringHelper.IsEmpty(password))
                {
                    return RsaPrivateKeyPem(parameters);
                }
                else
                {
                    return StringHelper.ToText(EncryptPemBlock(StringHelper.DecodePem(StringHelper.FromHexString(RsaPrivateKeyPem(parameters)),
                      "RSA PRIVATE KEY"), "RSA PRIVATE KEY", password));
                }
            }
            else if (info.KeyType == KeyTypeDsa)
            {
                DsaKey pub = (DsaKey)CreateKeyObject(info, "");
                DSAParameters parameters = new DSAParameters();
                parameters.P = (pub.Prime == null ? null : pub.Prime.ToByteArray());
                parameters.Q = (pub.Subprime == null ? null : pub.Subprime.ToByteArray());
                parameters.G = (pub.Generator == null ? null : pub.Generator.ToByteArray());
                parameters.X = (pub.PrivateValue == null ? null : pub.PrivateValue.ToByteArray());
                parameters.Y = (pub.PublicValue == null ? null : pub.PublicValue.ToByteArray());

                // The DSA path mirrors RSA. A password selects EncryptPemBlock under the DSA
                // PRIVATE KEY label; no password returns the plain PEM.
                if (StringHelper.IsEmpty(password))
                {
                    return DsaPrivateKeyPem(parameters);
                }
                else
                {
                    return StringHelper.ToText(EncryptPemBlock(StringHelper.DecodePem(StringHelper.FromHexString(DsaPrivateKeyPem(parameters)),
                      "DSA PRIVATE KEY"), "DSA PRIVATE KEY", password));
                }
            }
            else
            {
                return "";
            }
        }

        public static string ExportPkcs8Pem(string pem, string password)
        {
            // Only the PRIVATE KEY armor is read. The same bytes are then either re-armored under
            // that label, or encrypted by EncryptPkcs8Key and armored as ENCRYPTED PRIVATE KEY.
            byte[] privateKey = StringHelper.DecodePem(StringHelper.FromHexString(pem), "PRIVATE KEY");

            if (StringHelper.IsEmpty(password))
            {
                return StringHelper.ToText(StringHelper.PemEncode(privateKey, "PRIVATE KEY"));
            }
            else
            {
                return StringHelper.ToText(StringHelper.PemEncode(
                  EncryptPkcs8Key(password, privateKey), "ENCRYPTED PRIVATE KEY"));
            }
        }

        public static SubjectPublicKeyInfo ToPublicKey(KeyContainer privateKey)
        {
            // Builds the subject public key info by exporting the container's public PEM through
            // ExportPkcs8Unencrypted and decoding the PUBLIC KEY DER into key. The RSA and DSA
            // parameters are first normalized through ref on the container's own fields, so the
            // caller's container is changed, not a copy.
            SubjectPublicKeyInfo key = new SubjectPublicKeyInfo();

            if (privateKey.IsRsa())
            {
                CryptoUtilities.NormalizeRsaParameters(ref privateKey.RsaParameters);
            }
            if (privateKey.IsDsa())
            {
                CryptoUtilities.NormalizeDsaParameters(ref privateKey.DsaParameters);
            }

            byte[] pkcs8 = StringHelper.DecodePem(StringHelper.FromHexString(
                ExportPkcs8Unencrypted(privateKey)), "PUBLIC KEY");
            key.DecodeComplete(pkcs8);

            return key;
        }

        public static void SetPublicKeyPem(KeyContainer privateKey, SubjectPublicKeyInfo key)
        {
            // The public key info is encoded as PUBLIC KEY PEM text and handed, together with the
            // container, to LoadPemKey.
            string publicKey = StringHelper.GetString(StringHelper.PemEncode(key.GetEncoded(), "PUBLIC KEY"));
            LoadPemKey(privateKey, publicKey);
        }

        public static AsymmetricKeyBase ImportPemKey(string pem)
        {
            // Loads PEM text through the private-key loader and builds the key object with an
            // empty password. ImportPemKeyData below takes the same steps.
            KeyContainer privateKey = new KeyContainer();
            LoadPrivatePem(privateKey, pem);
            return CreateKeyObject(privateKey, "");
        }

        public static AsymmetricKeyBase ImportRawKey(string sshBlob)
        {
            // Same as ImportPemKey, except the input goes through LoadPublicPem. ImportRawKeyData
            // below repeats these steps.
            KeyContainer privateKey = new KeyContainer();
            LoadPublicPem(privateKey, sshBlob);
            return CreateKeyObject(privateKey, "");
        }

        public static AsymmetricKeyBase ImportPemKeyData(string pem)
        {
            KeyContainer publicKey = new KeyContainer();
            LoadPrivatePem(publicKey, pem);
            return CreateKeyObject(publicKey, "");
        }

        public static AsymmetricKeyBase ImportRawKeyData(string sshBlob)
        {
            KeyContainer publicKey = new KeyContainer();
            LoadPublicPem(publicKey, sshBlob);
            return CreateKeyObject(publicKey, "");
        }

        /// <summary>
        /// create key object from key container.
        /// </summary>
        /// <param name="k">key container.</param>
        /// <param name="password">password.</param>
        /// <returns>key object.</returns>
        public static AsymmetricKeyBase CreateKeyObject(KeyContainer k, string password)
        {
            // The result stays null for any KeyType code outside the four handled, so callers get
            // null rather than an exception.
            AsymmetricKeyBase result = null;

            if (k.KeyType == KeyTypeRsa)
            {
                RsaKey rsa = new RsaKey();
                // Each RSA component is converted as a positive big integer only when its array is
                // non-null and non-empty. Missing components stay unset, so the same path builds
                // both public-only and full private key objects.
                if (k.RsaParameters.Modulus != null && k.RsaParameters.Modulus.Length > 0)
                {
                    rsa.Modulus = new BigIntegerValue(1, k.RsaParameters.Modulus);
                }
                if (k.RsaParameters.Exponent != null && k.RsaParameters.Exponent.Length > 0)
                {
                    rsa.PublicExponent = new BigIntegerValue(1, k.RsaParameters.Exponent);
                }
                if (k.RsaParameters.D != null && k.RsaParameters.D.Length > 0)
                {
                    rsa.PrivateExponent = new BigIntegerValue(1, k.RsaParameters.D);
                }
                if (k.RsaParameters.P != null && k.RsaParameters.P.Length > 0)
                {
                    rsa.Prime1 = new BigIntegerValue(1, k.RsaParameters.P);
                }
                if (k.RsaParameters.Q != null && k.RsaParameters.Q.Length > 0)
                {
                    rsa.Prime2 = new BigIntegerValue(1, k.RsaParameters.Q);
                }
                if (k.RsaParameters.DP != null && k.RsaParameters.DP.Length > 0)
                {
                    rsa.Exponent1 = new BigIntegerValue(1, k.RsaParameters.DP);
                }
                if (k.RsaParameters.DQ != null && k.RsaParameters.DQ.Length > 0)
                {
                    rsa.Exponent2 = new BigIntegerValue(1, k.RsaParameters.DQ);
                }
                if (k.RsaParameters.InverseQ != null && k.RsaParameters.InverseQ.Length > 0)
                {
                    rsa.Coefficient = new BigIntegerValue(1, k.RsaParameters.InverseQ);
                }
                // Load is called last, with the caller's password, once every present component
                // has been assigned.
                rsa.Load(password);
                result = rsa;
            }
            else if (k.KeyType == KeyTypeEc)
            {
                EcKey ecdsa = new EcKey();
                // The public point and the curve id are set together, and only when both
                // coordinates are present. A container with only a private scalar therefore leaves
                // CurveId unassigned.
                if (k.EcParameters.publicX != null && k.EcParameters.publicY != null &&
                    k.EcParameters.publicX.Length > 0 && k.EcParameters.publicY.Length > 0)
                {
                    ecdsa.PublicX = new BigIntegerValue(1, k.EcParameters.publicX);
                    ecdsa.PublicY = new BigIntegerValue(1, k.EcParameters.publicY);
                    ecdsa.CurveId = k.EcParameters.curveId;
                }
                if (k.EcParameters.privateScalar != null && k.EcParameters.privateScalar.Length > 0)
                {
                    ecdsa.PrivateValue = new BigIntegerValue(1, k.EcParameters.privateScalar);
                }
                ecdsa.Load(password);
                result = ecdsa;
            }
            else if (k.KeyType == KeyTypeEdDsa)
            {
                // The EdDSA constructor receives the curve id, the raw public and private bytes,
                // and a comment read from the container properties under the key "comment". A
                // missing entry is passed as an empty string.
                string comment =
                    (string)DictionaryHelper.Get(k.Properties, "comment");

                result = new EdDsaKey(k.EdParameters.curveId, k.EdParameters.rawPublicKey, k.EdParameters.rawPrivateKey,
                    (comment == null ? "" : comment), password);
            }
            else if (k.KeyType == KeyTypeDsa)
            {
                // DSA follows the RSA pattern. Domain values, public Y and private X are each set
                // only when present, and Load then runs with the password.
                DsaKey dsa = new DsaKey();
                if (k.DsaParameters.P != null && k.DsaParameters.P.Length > 0)
                {
                    dsa.Prime = new BigIntegerValue(1, k.DsaParameters.P);
                }
                if (k.DsaParameters.Q != null && k.DsaParameters.Q.Length > 0)
                {
                    dsa.Subprime = new BigIntegerValue(1, k.DsaParameters.Q);
                }
                if (k.DsaParameters.G != null && k.DsaParameters.G.Length > 0)
                {
                    dsa.Generator = new BigIntegerValue(1, k.DsaParameters.G);
                }
                if (k.DsaParameters.Y != null && k.DsaParameters.Y.Length > 0)
                {
                    dsa.PublicValue = new BigIntegerValue(1, k.DsaParameters.Y);
                }
                if (k.DsaParameters.X != null && k.DsaParameters.X.Length > 0)
                {
                    dsa.PrivateValue = new BigIntegerValue(1, k.DsaParameters.X);
                }
                dsa.Load(password);
                result = dsa;
            }

            return result;
        }

        public static byte[] ExportPuttyKeyBytes(KeyContainer k, string psWord, string commentArg)
        {
            // Builds a version-2 user-key file as bytes: a key-type header, the encryption name, a
            // comment, the base64 public and private blobs with their line counts, and an
            // HMAC-SHA1 over the unencrypted data. A non-empty passphrase pads the private blob
            // and encrypts it with AES-256-CBC after the MAC is computed. psWord must not be null,
            // because its Length is read first.
            string keyType = "";
            string comment = commentArg;
            string mac = "";
            // The encryption name goes into both the header and the MAC input, so it is fixed here
            // from whether a passphrase is present.
            string encryptionType = (psWord.Length > 0 ? "aes256-cbc" : "none");
            ByteBuffer4 privateBlob = new ByteBuffer4();
            ByteBuffer4 publicBlob = new ByteBuffer4();
            SyndicationDate dtf = new SyndicationDate();

            if (k.KeyType == KeyTypeRsa)
            {
                keyType = "ssh-rsa";
                if (comment.Length == 0)
                {
                    // A blank comment is replaced by a default made of the key-type word followed
                    // by the current UTC date in yyyyMMdd form.
                    comment = "rsa-key-" + dtf.FormatUtc("yyyyMMdd");
                }
                // The public blob holds the type name followed by the public values, with the
                // exponent before the modulus as in ExportSshPublicKey. The private blob holds d,
                // p, q and the inverse of q, in that order.
                publicBlob.AppendString("ssh-rsa");
                publicBlob.AppendPrefixed(k.RsaParameters.Exponent);
                publicBlob.AppendPrefixed(k.RsaParameters.Modulus);
                privateBlob.AppendPrefixed(k.RsaParameters.D);
                privateBlob.AppendPrefixed(k.RsaParameters.P);
                privateBlob.AppendPrefixed(k.RsaParameters.Q);
                privateBlob.AppendPrefixed(k.RsaParameters.InverseQ);
            }
            else if (k.KeyType == KeyTypeDsa)
            {
                keyType = DssKeyName;
                if (comment.Length == 0)
                {
                    comment = "dsa-key-" + dtf.FormatUtc("yyyyMMdd");
                }
                publicBlob.AppendString(DssKeyName);
                publicBlob.AppendPrefixed(k.DsaParameters.P);
                publicBlob.AppendPrefixed(k.DsaParameters.Q);
                publicBlob.AppendPrefixed(k.DsaParameters.G);
                publicBlob.AppendPrefixed(k.DsaParameters.Y);
                // For DSA the public blob carries p, q, g and y, and the private blob carries only
                // x.
                privateBlob.AppendPrefixed(k.DsaParameters.X);
            }
            else if (k.KeyType == KeyTypeEc)
            {
                if (comment.Length == 0)
                {
                    comment = "ecdsa-key-" + dtf.FormatUtc("yyyyMMdd");
                }
                // Only the three NIST curve ids are accepted. The public blob carries the type
                // name, the curve name and the uncompressed point from EncodePoint(false).
                int hashType = k.EcParameters.curveId;
                if (hashType == CurveP256)
                {
                    keyType = EcdsaP256Name;
                    publicBlob.AppendString(EcdsaP256Name);
                    publicBlob.AppendString("nistp256");
                }
                else if (hashType == CurveP384)
                {
                    keyType = EcdsaP384Name;
                    publicBlob.AppendString(EcdsaP384Name);
                    publicBlob.AppendString("nistp384");
                }
                else if (hashType == CurveP521)
                {
                    keyType = "ecdsa-sha2-nistp521";
                    publicBlob.AppendString("ecdsa-sha2-nistp521");
                    publicBlob.AppendString("nistp521");
                }
                else
                {
                    throw new PgpException(283, "Unsupported algorithm.");
                }
                byte[] pub = k.EcParameters.EncodePoint(false);
                publicBlob.AppendPrefixed(pub);
                // The EC private scalar goes through AppendSizedBytes, whereas the EdDSA branch
                // writes an explicit 32-bit length followed by the raw bytes.
                privateBlob.AppendSizedBytes(k.EcParameters.privateScalar, 0, k.EcParameters.privateScalar.Length);
            }
            else if (k.KeyType == KeyTypeEdDsa)
            {
                byte[] pub = k.EdParameters.rawPublicKey;
                string alg;
                // Any curve id other than Ed25519 is labelled ed448 here, both in the algorithm
                // name and in the default comment.
                if (k.EdParameters.curveId == CurveEd25519)
                {
                    alg = "ssh-ed25519";
                }
                else
                {
                    alg = "ssh-ed448";
                }
                keyType = alg;
                if (comment.Length == 0)
                {
                    comment = ((
                        k.EdParameters.curveId == CurveEd25519 ?
                        "ed25519-key-" : "ed448-key-") + dtf.FormatUtc("yyyyMMdd"));
                }
                publicBlob.AppendString(alg);
                publicBlob.AppendPrefixed(pub);
                byte[] priv = k.EdParameters.rawPrivateKey;
                privateBlob.AppendInt32(priv.Length);
                privateBlob.AppendBytes(priv);
            }
            else
            {
                throw new PgpException("Unsupported key algorithm.");
            }

            // padding for AES.
            if (psWord.Length > 0)
            {
                // Padding rounds the private blob up to the next multiple of AesBlockSize. For
                // example, with a block size of 16, a 37-byte blob gets 48 - 37 = 11 bytes, and an
                // exact multiple gets none. The pad bytes are the leading bytes of a SHA1 hash of
                // the blob itself. Padding runs before the MAC step, so the MAC covers the padded
                // blob.
                int padding = ((privateBlob.GetLength() + AesBlockSize - 1) / AesBlockSize) * AesBlockSize - privateBlob.GetLength();
                if (padding > 0)
                {
                    try
                    {
                        byte[] paddingBlob = HashComputer.ComputeHash2("SHA1", privateBlob.ToArray());
                        privateBlob.AppendSegment(paddingBlob, 0, padding);
                    }
                    catch (CryptoException2 ex)
                    {
                        throw new PgpException(283, PgpException.GetMessage(ex));
                    }
                }
            }

            // create MAC.
            try
            {
                // The MAC key is the SHA1 of the fixed label text, with the passphrase appended
                // when there is one. A file written with a passphrase therefore verifies only
                // under that same passphrase.
                TextBuffer stringMacKey = new TextBuffer();
                stringMacKey.SetText("putty-private-key-file-mac-key");
                if (psWord.Length > 0)
                {
                    stringMacKey.Add(psWord);
                }

                // The MAC input repeats the three header fields and then both blobs, each written
                // with the buffer's string or prefixed-bytes writer. The private blob here is the
                // padded plaintext, not the ciphertext.
                ByteBuffer4 macSource = new ByteBuffer4();
                macSource.AppendString(keyType);
                macSource.AppendString(encryptionType);
                macSource.AppendString(comment);
                macSource.AppendPrefixed(publicBlob.ToArray());
                macSource.AppendPrefixed(privateBlob.ToArray());

                KeyedHashAlgorithm km = CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA1");
                km.Initialize();
                CryptoUtilities.SetHmacKey(km, HashComputer.ComputeHash2("SHA1", stringMacKey.GetBytes()));
                km.TransformFinalBlock(macSource.ToArray(), 0, macSource.GetLength());
                mac = StringHelper.ToHex(CryptoUtilities.GetHashValue(km));
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(283, PgpException.GetMessage(ex));
            }

            // encrypt AES.
            TextBuffer encPrivateBlob = new TextBuffer();

            if (psWord.Length > 0)
            {
                try
                {
                    // The 32-byte AES key is built from two SHA1 hashes. It takes all 20 bytes of
                    // SHA1 over a 32-bit counter 0 followed by the passphrase, then the first 12
                    // bytes of SHA1 over counter 1 followed by the passphrase. The IV is all
                    // zeros.
                    byte[] key = new byte[32];
                    byte[] iv = new byte[AesBlockSize];
                    byte[] plain = privateBlob.ToArray();

                    // encryptionType was set to aes256-cbc whenever a passphrase exists, so this
                    // branch runs in every encrypted case.
                    if (StringHelper.EqualsIgnoreCase(encryptionType, "aes256-cbc"))
                    {
                        SymmetricAlgorithm aes = CryptoUtilities.CreateSymmetricAlgorithm("aes");

                        // passphrase hashing.
                        ByteBuffer4 s1 = new ByteBuffer4();
                        s1.AppendInt32(0);
                        s1.AppendBytes(StringHelper.GetBytes(psWord));
                        byte[] buf1 = HashComputer.ComputeHash2("SHA1", s1.ToArray());
                        s1.Reset();
                        s1.AppendInt32(1);
                        s1.AppendBytes(StringHelper.GetBytes(psWord));
                        byte[] buf2 = HashComputer.ComputeHash2("SHA1", s1.ToArray());

                        // key and iv.
                        SystemUtils.CopyElements(buf1, 0, key, 0, 20);
                        SystemUtils.CopyElements(buf2, 0, key, 20, 12);
                        ArrayFiller.Fill<byte>(iv, 0);

                        // PuTTY default spec.
                        CryptoUtilities.SetCipherMode(aes, CipherMode.CBC);
                        // With PaddingMode.None, the cipher accepts only whole blocks in
                        // TransformFinalBlock. The padding to a multiple of AesBlockSize done
                        // earlier is what supplies them.
                        CryptoUtilities.SetPaddingMode(aes, PaddingMode.None);

                        // encrypt.
                        ICryptoTransform cryptoTranceform
                            = aes.CreateEncryptor(key, iv);
                        try
                        {
                            plain = cryptoTranceform.TransformFinalBlock(
                                plain, 0, plain.Length);
                            encPrivateBlob.SetBytes(plain);
                        }
                        catch (System.Exception ex)
                        {
                            throw new PgpException(283, PgpException.GetMessage(ex));
                        }
                    }
                }
                catch (CryptoException2 ex)
                {
                    throw new PgpException(271,
                        "Failed to encode PPK private key: "
                        + PgpException.GetMessage(ex));
                }
            }
            else
            {
                encPrivateBlob.SetBytes(privateBlob.ToArray());
            }

            // Both blobs are base64 encoded with 64-character lines. The trailing CRLF the encoder
            // leaves is trimmed, because the final text adds its own line break after each block.
            AuthEncodingStream pubB64 = new AuthEncodingStream(null, new object());
            AuthEncodingStream privB64 = new AuthEncodingStream(null, new object());
            pubB64.SetDecoded(publicBlob.ToArray(), 0, publicBlob.GetLength());
            pubB64.SetMode(1);
            pubB64.SetLineLength(64);
            pubB64.EncodeAll();
            privB64.SetDecoded(encPrivateBlob.GetBytes(), 0, encPrivateBlob.GetLength());
            privB64.SetMode(1);
            privB64.SetLineLength(64);
            privB64.EncodeAll();

            string pubText = StringHelper.GetString(pubB64.GetEncoded());
            if (pubText.EndsWith("\r\n", StringComparison.Ordinal))
            {
                pubText = StringHelper.Substring(pubText, 0, pubText.Length - 2);
            }
            string privText = StringHelper.GetString(privB64.GetEncoded());
            if (privText.EndsWith("\r\n", StringComparison.Ordinal))
            {
                privText = StringHelper.Substring(privText, 0, privText.Length - 2);
            }

            // Line counts are the byte length divided by 48 and rounded up, because 48 bytes
            // encode to one 64-character base64 line. For example, a 279-byte public blob gives
            // (279 + 47) / 48 = 6 lines. The private count uses the encrypted length.
            return StringHelper.FromHexString(
                "PuTTY-User-Key-File-2: " + keyType + "\r\n"
                + "Encryption: " + encryptionType + "\r\n"
                + "Comment: " + comment + "\r\n"
                + "Public-Lines: " + ((publicBlob.GetLength() + 47) / 48).ToString() + "\r\n"
                + pubText + "\r\n"
                + "Private-Lines: " + ((encPrivateBlob.GetLength() + 47) / 48).ToString() + "\r\n"
                + privText + "\r\n"
                + "Private-MAC: " + mac + "\r\n");
        }

        public static string ExportJwk(KeyContainer k, bool includePri)
        {
            // Appends JSON members in a fixed order: kty, then the public members, then the
            // private members when includePri is set, then custom members taken from the container
            // properties. Binary values are base64url encoded.
            TextBuffer jwk = new TextBuffer();

            jwk.Add("{");
            if (k.KeyType == KeyTypeRsa)
            {
                jwk.Add("\"kty\":\"RSA\"");

                // RSA integers have leading zero bytes trimmed before encoding, so n and e are
                // written in their minimal big-endian form.
                jwk.Add(",\"n\":\"" + StringHelper.ToBase64Url(
                  TrimLeadingZero(k.RsaParameters.Modulus)) + "\""); // n
                jwk.Add(",\"e\":\"" + StringHelper.ToBase64Url(
                  TrimLeadingZero(k.RsaParameters.Exponent)) + "\""); // e

                if (includePri)
                {
                    // With includePri, the container's RsaParameters is replaced by the result of
                    // ExportRsaPrivate before the private members are read. The caller keeps that
                    // change.
                    k.RsaParameters = k.ExportRsaPrivate();
                    jwk.Add(",\"d\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.D)) + "\""); // d
                    jwk.Add(",\"p\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.P)) + "\""); // p
                    jwk.Add(",\"q\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.Q)) + "\""); // q
                    jwk.Add(",\"dp\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.DP)) + "\""); // dp
                    jwk.Add(",\"dq\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.DQ)) + "\""); // dq
                    jwk.Add(",\"qi\":\"" + StringHelper.ToBase64Url(
                      TrimLeadingZero(k.RsaParameters.InverseQ)) + "\""); // qi
                }
            }
            else if (k.KeyType == KeyTypeEc)
            {
                jwk.Add("\"kty\":\"EC\"");

                if (k.EcParameters.curveId == 0)
                {
                    jwk.Add(""); // P256
                }
                else if (k.EcParameters.curveId == 1)
                {
                    jwk.Add(""); // P384
                }
                else if (k.EcParameters.curveId == CertificateKey.CurveP521)
                {
                    jwk.Add(""); // P521
                }
                else if (k.EcParameters.curveId == CertificateEncoding.Secp256k1CurveId)
                {
                    jwk.Add(",\"crv\":\"secp256k1\""); // K256
                }
                else
                {
                    throw new PgpException(283, "Unsupported algorithm.");
                }

                // EC coordinates are left-padded to the curve's key size, so a value whose leading
                // bytes are zero still encodes at full width. d is padded the same way but written
                // only when includePri is set.
                byte[] x = CertificateKey.PadLeft(k.EcParameters.publicX, k.EcParameters.GetKeySize());
                byte[] y = CertificateKey.PadLeft(k.EcParameters.publicY, k.EcParameters.GetKeySize());
                jwk.Add(",\"x\":\"" + StringHelper.ToBase64Url(x) + "\"");
                jwk.Add(",\"y\":\"" + StringHelper.ToBase64Url(y) + "\"");
                byte[] d = CertificateKey.PadLeft(k.EcParameters.privateScalar, k.EcParameters.GetKeySize());
                if (includePri)
                {
                    jwk.Add(",\"d\":\"" + StringHelper.ToBase64Url(d) + "\"");
                }
            }
            else if (k.KeyType == KeyTypeEdDsa)
            {
                jwk.Add("\"kty\":\"OKP\"");
                if (k.EdParameters.curveId == CurveEd25519)
                {
                    jwk.Add(",\"crv\":\"Ed25519\"");
                }
                else if (k.EdParameters.curveId == CurveEd448)
                {
                    jwk.Add(",\"crv\":\"Ed448\"");
                }
                else if (k.EdParameters.curveId == CurveX25519)
                {
                    jwk.Add(",\"crv\":\"X25519\"");
                }
                else if (k.EdParameters.curveId == CurveX448)
                {
                    jwk.Add(""); // X448
                }
                else
                {
                    throw new PgpException(283, "Unsupported algorithm.");
                }

                // OKP keys carry the raw public bytes as x and the raw private bytes as d, with no
                // trimming or padding.
                jwk.Add(",\"x\":\"" + StringHelper.ToBase64Url(k.EdParameters.rawPublicKey) + "\"");
                if (includePri)
                {
                    jwk.Add(",\"d\":\"" + StringHelper.ToBase64Url(k.EdParameters.rawPrivateKey) + "\"");
                }
            }
            else
            {
                throw new PgpException(288, "Unsupported key algorithm.");
            }

            // JSON Web Key Parameters (custom)
            if (k.Properties != null && DictionaryHelper.GetCount(k.Properties) > 0)
            {
                // Custom members come from container properties whose names begin with JWK_. A
                // type number is parsed from the name text at index 4, and the member name is the
                // part from index 6 onward.
                IEnumerator elems = DictionaryHelper.GetKeys(k.Properties);
                while (elems.MoveNext())
                {
                    string stringPropName = ((string)elems.Current);
                    if (stringPropName.StartsWith("JWK_", StringComparison.Ordinal))
                    {
                        int propType = (int)StringHelper.ParseLong(StringHelper.Substring(stringPropName, 4, 5));
                        stringPropName = StringHelper.Substring(stringPropName, 6);
                        // Names already written by this method are skipped: kty for every key; n,
                        // e, d and p for RSA; q, dp, dq and qi for any key type; and crv, x, y and
                        // d for EC.
                        if (!("kty".Equals(stringPropName)) &&
                          !(k.KeyType == KeyTypeRsa &&
                            ("n".Equals(stringPropName) ||
                             "e".Equals(stringPropName) ||
                             "d".Equals(stringPropName) ||
                             "p".Equals(stringPropName))) &&
                          !("q".Equals(stringPropName) ||
                            "dp".Equals(stringPropName) ||
                            "dq".Equals(stringPropName) ||
                            "qi".Equals(stringPropName)) &&
                          !(k.KeyType == KeyTypeEc &&
                            ("crv".Equals(stringPropName) ||
                             "x".Equals(stringPropName) ||
                             "y".Equals(stringPropName) ||
                             "d".Equals(stringPropName))))
                        {
                            // Type 5 writes a JSON null. Type 2 writes the stored value inside
                            // quotes. Any other type writes the value unquoted, as raw JSON text.
                            if (propType == 5)
                            {
                                jwk.AppendFormat(",\"%s\":null",
                                  new object[] { stringPropName });
                            }
                            else if (propType == 2)
                            {
                                jwk.AppendFormat(",\"%s\":\"%s\"",
                                  new object[] {
                                      stringPropName,
                                      DictionaryHelper.Get(k.Properties, elems.Current)});
                            }
                            else
                            {
                                jwk.AppendFormat(",\"%s\":%s",
                                  new object[] {
                                      stringPropName,
                                      DictionaryHelper.Get(k.Properties, elems.Current)});
                            }
                        }
                    }
                }
            }

            jwk.Add("}");
            return jwk.GetText();
        }

        public static string ExportPkcs8(KeyContainer privateKey)
        {
            // Chooses between the two PKCS#8 exporters by IsComplete. When it reports false, the
            // output of ExportPkcs8Unencrypted is returned; otherwise ExportPkcs8Encrypted is
            // called with an empty password.
            if (!privateKey.IsComplete())
            {
                // PKCS#8 plain
                return ExportPkcs8Unencrypted(privateKey);
            }
            else
            {
                return ExportPkcs8Encrypted(privateKey, "");
            }
        }

        public static string ExportPkcs8Unencrypted(KeyContainer privateKey)
        {
            // Each key type's public export from the container is written by the matching PEM
            // writer, with the EC and EdDSA writers given true as their flag. Any other type
            // throws code 288.
            switch (privateKey.KeyType)
            {
                case KeyTypeRsa:
                {
                    // RSA (RFC 5208)
                    return RsaPublicKeyPem(privateKey.ExportRsaPublic());
                }

                case KeyTypeDsa:
                {
                    // DSA (RFC 5208)
                    return DsaPublicKeyPem(privateKey.ExportDsaPublic());
                }

                case KeyTypeEc:
                {
                    // ECDSA (RFC 5915)
                    return EcPublicKeyPem(privateKey.ExportEcPublic(), true);
                }

                case KeyTypeEdDsa:
                {
                    // EdDSA (RFC 8410)
                    return
                        EdPublicKeyPem(privateKey.ExportEdPublic(), true);
                }

                default:
                {
                    throw new PgpException(288,
                        "Cannot export to PKCS8.");
                }
            }
        }

        public static string ExportPkcs8Encrypted(KeyContainer privateKey, string password)
        {
            string pkcs8;

            // The private export for each key type is written by its PEM writer, with the EC and
            // EdDSA writers given false as their flag. Unsupported types throw code 288 before any
            // password handling.
            switch (privateKey.KeyType)
            {
                case KeyTypeRsa:
                {
                    // RSA
                    pkcs8 = RsaPublicKeyPem(privateKey.ExportRsaPrivate());
                    break;
                }

                case KeyTypeDsa:
                {
                    // DSA
                    pkcs8 = DsaPublicKeyPem(privateKey.ExportDsaPrivate());
                    break;
                }

                case KeyTypeEc:
                {
                    // ECDSA
                    pkcs8 = EcPublicKeyPem(privateKey.ExportEcPrivate(), false);
                    break;
                }

                case KeyTypeEdDsa:
                {
                    // EdDSA (RFC 8410)
                    pkcs8 =
                        EdPublicKeyPem(privateKey.ExportEdPrivate(), false);
                    break;
                }

                default:
                {
                    throw new PgpException(288,
                        "Cannot export to PKCS8.");
                }
            }

            // With a password, the PEM text is decoded under the PRIVATE KEY label and encrypted
            // by EncryptPkcs8Key. The result is re-armored as ENCRYPTED PRIVATE KEY.
            if (StringHelper.IsEmpty(password))
            {
                return pkcs8;
            }
            else
            {
                byte[] pkcs8format = StringHelper.DecodePem(StringHelper.FromHexString(pkcs8), "PRIVATE KEY");
                return StringHelper.ToText(StringHelper.PemEncode(EncryptPkcs8Key(
                    password, pkcs8format), "ENCRYPTED PRIVATE KEY"));
            }
        }

        public static string ExportPkcs1(KeyContainer privateKey)
        {
            // Uses the same IsComplete dispatch as ExportPkcs8, but between the two PKCS#1
            // exporters.
            if (!privateKey.IsComplete())
            {
                // no encryption.
                return ExportPkcs1Unencrypted(privateKey);
            }
            else
            {
                return ExportPkcs1Encrypted(privateKey, "");
            }
        }

        public static string ExportPkcs1Unencrypted(KeyContainer privateKey)
        {
            // Only RSA and DSA are handled; each passes the container's public export to its PEM
            // writer. Other types throw code 288.
            switch (privateKey.KeyType)
            {
                case KeyTypeRsa:
                {
                    // RSA
                    return RsaPrivateKeyPem(privateKey.ExportRsaPublic());
                }

                case KeyTypeDsa:
                {
                    // DSA
                    return DsaPrivateKeyPem(privateKey.ExportDsaPublic());
                }

                default:
                {
                    throw new PgpException(288,
                    "Cannot export to PKCS#1.");
                }
            }
        }

        public static string ExportPkcs1Encrypted(KeyContainer privateKey, string password)
        {
            // Exports the full private parameters. A non-empty password decodes the PEM under its
            // own label and re-armors it through EncryptPemBlock, keeping the RSA or DSA PRIVATE
            // KEY label, whereas the PKCS#8 path changes the label.
            if (privateKey.KeyType == KeyTypeRsa)
            {
                // RSA
                RSAParameters rs = privateKey.ExportRsaPrivate();
                if (StringHelper.IsEmpty(password))
                {
                    return RsaPrivateKeyPem(rs);
                }
                else
                {
                    return StringHelper.ToText(EncryptPemBlock(StringHelper.DecodePem(StringHelper.FromHexString(RsaPrivateKeyPem(
                        rs)), "RSA PRIVATE KEY"),
                            "RSA PRIVATE KEY", password));
                }
            }
            else if (privateKey.KeyType == KeyTypeDsa)
            {
                // DSA
                DSAParameters parameters = privateKey.ExportDsaPrivate();
                if (StringHelper.IsEmpty(password))
                {
                    return DsaPrivateKeyPem(parameters);
                }
                else
                {
                    return StringHelper.ToText(EncryptPemBlock(StringHelper.DecodePem(StringHelper.FromHexString(DsaPrivateKeyPem(
                        parameters)), "DSA PRIVATE KEY"),
                            "DSA PRIVATE KEY", password));
                }
            }
            else
            {
                throw new PgpException(288,
                    "Cannot export to PKCS#1.");
            }
        }

        public static string ExportSshPublicKey(KeyContainer keyInfo,
          bool isTag, int width, string comment)
        {
            // Builds the SSH public-key blob: the type name followed by the public values. It is
            // returned either armored as SSH2 PUBLIC KEY, with the comment as a header and lines
            // of the given width, or as one line of type, base64 and optional comment. A null
            // comment is treated as empty.
            if (comment == null)
            {
                comment = "";
            }

            ByteBuffer4 dataBody = new ByteBuffer4();

            if (keyInfo.KeyType == KeyTypeRsa)
            {
                dataBody.AppendString("ssh-rsa");
                dataBody.AppendPrefixed(keyInfo.RsaParameters.Exponent);
                dataBody.AppendPrefixed(keyInfo.RsaParameters.Modulus);
            }
            else if (keyInfo.KeyType == KeyTypeDsa)
            {
                dataBody.AppendString(DssKeyName);
                dataBody.AppendPrefixed(keyInfo.DsaParameters.P);
                dataBody.AppendPrefixed(keyInfo.DsaParameters.Q);
                dataBody.AppendPrefixed(keyInfo.DsaParameters.G);
                dataBody.AppendPrefixed(keyInfo.DsaParameters.Y);
            }
            else if (keyInfo.KeyType == KeyTypeEc)
            {
                if (keyInfo.EcParameters.GetCurveId() == CurveP256)
                {
                    dataBody.AppendString(EcdsaP256Name);
                }
                else if (keyInfo.EcParameters.GetCurveId() == CurveP384)
                {
                    dataBody.AppendString(EcdsaP384Name);
                }
                else if (keyInfo.EcParameters.GetCurveId() == CurveP521)
                {
                    dataBody.AppendString("ecdsa-sha2-nistp521");
                }
                else
                {
                    // Unsupported curves and key types throw before any text is produced, so the
                    // one-line prefix chosen further down is always set in the cases that reach
                    // it.
                    throw new PgpException(288,
                        "Unsupported key algorithm");
                }
                // For EC, the curve name follows the type name, then the uncompressed point. The
                // point is built from coordinates left-padded to the curve's key size, so short
                // coordinates do not shorten it.
                dataBody.AppendString(EcKey.CurveNameFromId(keyInfo.EcParameters.GetCurveId()));
                CertificateKey pub = new CertificateKey();
                pub.curveId = keyInfo.EcParameters.GetCurveId();
                pub.publicX = CertificateKey.PadLeft(keyInfo.EcParameters.publicX, pub.GetKeySize());
                pub.publicY = CertificateKey.PadLeft(keyInfo.EcParameters.publicY, pub.GetKeySize());
                dataBody.AppendPrefixed(pub.EncodePoint(false));
            }
            else if (keyInfo.KeyType == KeyTypeEdDsa)
            {
                if (keyInfo.EdParameters.GetCurveId() == CurveEd25519)
                {
                    dataBody.AppendString("ssh-ed25519");
                }
                else if (keyInfo.EdParameters.GetCurveId() == CurveEd448)
                {
                    dataBody.AppendString("ssh-ed448");
                }
                else
                {
                    throw new PgpException(288,
                        "Invalid EdDSA algorithm.");
                }

                dataBody.AppendPrefixed(keyInfo.EdParameters.rawPublicKey);
            }
            else
            {
                throw new PgpException(288,
                    "Unsupported key algorithm");
            }

            if (isTag)
            {
                return StringHelper.ToText(StringHelper.EncodeArmored(dataBody.ToArray(),
                  "SSH2 PUBLIC KEY", 4, width, comment));
            }
            else
            {
                string prefix = "";
                // The one-line prefix repeats the type name already written at the start of the
                // blob, followed by a space.
                if (keyInfo.KeyType == KeyTypeRsa)
                {
                    prefix = "ssh-rsa ";
                }
                else if (keyInfo.KeyType == KeyTypeDsa)
                {
                    prefix = "ssh-dss ";
                }
                else if (keyInfo.KeyType == KeyTypeEc)
                {
                    if (keyInfo.EcParameters.GetCurveId() == CurveP256)
                    {
                        prefix = "ecdsa-sha2-nistp256 ";
                    }
                    else if (keyInfo.EcParameters.GetCurveId() == CurveP384)
                    {
                        prefix = "ecdsa-sha2-nistp384 ";
                    }
                    else if (keyInfo.EcParameters.GetCurveId() == CurveP521)
                    {
                        prefix = "ecdsa-sha2-nistp521 ";
                    }
                }
                else if (keyInfo.KeyType == KeyTypeEdDsa)
                {
                    if (keyInfo.EdParameters.GetCurveId() == CurveEd25519)
                    {
                        prefix = "ssh-ed25519 ";
                    }
                    else if (keyInfo.EdParameters.GetCurveId() == CurveEd448)
                    {
                        prefix = "ssh-ed448 ";
                    }
                }
                // Base64 line breaks are removed so the key stays on one line. For example, an RSA
                // key gives "ssh-rsa", a space, the base64 blob and, if the comment is non-empty,
                // a space and the comment.
                string sshKey = prefix +
                  StringHelper.GetString(StringHelper.EncodeBase64(dataBody.ToArray())).Replace("\r\n", "");
                if (comment.Length > 0)
                {
                    sshKey = sshKey + " " + comment;
                }
                return sshKey;
            }
        }

        public static string ExportSsh2PrivateKey(KeyContainer privateKey, int width,
          string header, string passwd)
        {
            // Writes the armored SSH2 ENCRYPTED PRIVATE KEY layout: an inner body of length-tagged
            // integers inside an outer header that names the key family and the cipher. passwd
            // must not be null, because its Length is read. Only RSA, DSA and EC are handled, and
            // other types throw before the header is built, so the prefix switch below has no
            // default case.
            if (header == null)
            {
                header = "";
            }

            ByteBuffer4 dataBody = new ByteBuffer4();

            // The first four bytes are a placeholder. It is later overwritten with the total body
            // length, the placeholder itself included.
            dataBody.AppendInt32(0); // length place holder.

            if (privateKey.KeyType == KeyTypeRsa)
            {
                // Each integer is written as a bit count of 8 times its byte length, followed by
                // the bytes. For example, a 3-byte exponent is written as 24 and then the 3 bytes.
                // The RSA order is e, d, n, the inverse of q, q, p.
                dataBody.AppendInt32(8 * privateKey.RsaParameters.Exponent.Length);
                dataBody.AppendBytes(privateKey.RsaParameters.Exponent);
                dataBody.AppendInt32((8 * privateKey.RsaParameters.D.Length));
                dataBody.AppendBytes(privateKey.RsaParameters.D);
                dataBody.AppendInt32(8 * privateKey.RsaParameters.Modulus.Length);
                dataBody.AppendBytes(privateKey.RsaParameters.Modulus);
                dataBody.AppendInt32(8 * privateKey.RsaParameters.InverseQ.Length);
                dataBody.AppendBytes(privateKey.RsaParameters.InverseQ);
                dataBody.AppendInt32(8 * privateKey.RsaParameters.Q.Length);
                dataBody.AppendBytes(privateKey.RsaParameters.Q);
                dataBody.AppendInt32(8 * privateKey.RsaParameters.P.Length);
                dataBody.AppendBytes(privateKey.RsaParameters.P);
            }
            else if (privateKey.KeyType == KeyTypeDsa)
            {
                // DSA starts with a 32-bit 0 and writes p, g, q, y and x. EC starts with a 1, then
                // the curve name and the private scalar.
                dataBody.AppendInt32(0);
                dataBody.AppendInt32(8 * privateKey.DsaParameters.P.Length);
                dataBody.AppendBytes(privateKey.DsaParameters.P);
                dataBody.AppendInt32(8 * privateKey.DsaParameters.G.Length);
                dataBody.AppendBytes(privateKey.DsaParameters.G);
                dataBody.AppendInt32(8 * privateKey.DsaParameters.Q.Length);
                dataBody.AppendBytes(privateKey.DsaParameters.Q);
                dataBody.AppendInt32(8 * privateKey.DsaParameters.Y.Length);
                dataBody.AppendBytes(privateKey.DsaParameters.Y);
                dataBody.AppendInt32(8 * privateKey.DsaParameters.X.Length);
                dataBody.AppendBytes(privateKey.DsaParameters.X);
            }
            else if (privateKey.KeyType == KeyTypeEc)
            {
                dataBody.AppendInt32(1);
                dataBody.AppendString(EcKey.CurveNameFromId(privateKey.EcParameters.curveId));
                dataBody.AppendInt32(8 * privateKey.EcParameters.privateScalar.Length);
                dataBody.AppendBytes(privateKey.EcParameters.privateScalar);
            }
            else
            {
                throw new PgpException(288,
                    "Unsupported key algorithm");
            }

            // The length is patched only after every field has been appended. Appending anything
            // after this line would leave the stored length short.
            dataBody.WriteInt32At(0, dataBody.GetLength());

            // Common part.
            ByteBuffer4 sshPemBody = new ByteBuffer4();
            string prefix = "";
            switch (privateKey.KeyType)
            {
                case KeyTypeRsa:
                {
                    // RSA
                    prefix = "if-modn{sign{rsa-pkcs1-sha1}," +
                      "encrypt{rsa-pkcs1v2-oaep}}";
                    break;
                }
                case KeyTypeDsa:
                {
                    // DSA
                    prefix = "dl-modp{sign{dsa-nist-sha1}," +
                      "dh{plain}}";
                    break;
                }
                case KeyTypeEc:
                {
                    // ECDSA
                    prefix = "ec-modp";
                    break;
                }
            }

            string suffix = (passwd.Length > 0 ? "3des-cbc" : "none");

            // The outer body starts with the fixed 32-bit value, then a length placeholder at
            // offset 4, then the key-family and cipher strings and the prefixed inner body. The
            // placeholder is patched with the total length once everything is appended.
            sshPemBody.AppendInt32(1064303083); // 0x3F 0x6F 0xF9 0xEB
            sshPemBody.AppendInt32(0);
            sshPemBody.AppendString(prefix);
            sshPemBody.AppendString(suffix);

            byte[] encBin = dataBody.ToArray();
            if (passwd.Length > 0)
            {
                // EncryptBlock is called with the cipher name and a true flag, and without a salt,
                // PRF, iteration count or IV.
                byte[] tmp = EncryptBlock(encBin, passwd, suffix, null, true, null, 0, null);
                encBin = tmp;
            }
            sshPemBody.AppendPrefixed(encBin);

            sshPemBody.WriteInt32At(4, sshPemBody.GetLength());

            return StringHelper.ToText(StringHelper.EncodeArmored(sshPemBody.ToArray(), "SSH2 ENCRYPTED PRIVATE KEY",
              4, width, header));
        }

        public static string ExportOpenSshPrivateKey(KeyContainer privKey, string comment, string password)
        {
            // Builds a key object with an empty password and encodes it with
            // PrivateKeyStore.EncodeOpenSsh, using the given comment and password. The resulting
            // bytes are armored under the OPENSSH PRIVATE KEY label.
            return StringHelper.ToText(
                StringHelper.PemEncode(
                    PrivateKeyStore.EncodeOpenSsh(
                        CreateKeyObject(privKey, ""), comment, password), "OPENSSH PRIVATE KEY"));
        }

        public static string ExportPrivateKey(KeyContainer privKey, string format)
        {
            // Dispatches on an exact, case-sensitive format name. PKCS8 goes through ExportPkcs8.
            // PKCS1 writes the container's stored RSA or DSA parameters directly, with no export
            // step and no encryption. Any other name throws, and a null format throws
            // NullReferenceException.
            if (format.Equals("PKCS8"))
            {
                return ExportPkcs8(privKey);
            }
            else if (format.Equals("PKCS1"))
            {
                // PKCS#1 cannot support password based encryption scheme.
                switch (privKey.KeyType)
                {
                    case KeyTypeRsa:
                    {
                        // RSA
                        return RsaPrivateKeyPem(privKey.RsaParameters);
                    }
                    case KeyTypeDsa:
                    {
                        // DSA
                        return DsaPrivateKeyPem(privKey.DsaParameters);
                    }
                    default:
                    {
                        throw new PgpException(
                            "Cannot export to PKCS1.");
                    }
                }
            }
            else
            {
                throw new PgpException(
                    "Unknown format.");
            }
        }
    }
}
