/*
 * Produces an encrypted envelope as a pull stream. The constructor generates a random content key
 * and IV, wraps the key for each recipient certificate, encodes the envelope structure once, and
 * splits those encoded bytes into a header and a trailer. Reads then drive FillBuffer, a small
 * state machine. It emits the header, then the source bytes (preceded by the optional prologue
 * text) encrypted in chunks of up to 64 KiB, each framed as an OCTET STRING. After that come the
 * padded final block and the trailer. The cipher, the held-back leftover bytes and the state field
 * carry over between FillBuffer calls, so reads on one instance must stay sequential.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{

    /// <summary>
    /// A read-only stream whose output is the envelope header, the framed ciphertext of the source
    /// and the trailer, in that order.
    /// </summary>
    internal sealed class EncryptingStream : ByteStream2
    {
        public const int StatePending = 0;
        public const int StateActive = 1;
        /// <summary>
        /// FillBuffer moves through these states in order: header, encrypted content, trailer, then
        /// end of stream.
        /// </summary>
        private const int StatePrologue = 0;
        private const int StateContent = 1;
        private const int StateTrailer = 2;
        private const int StateDone = 3;
        /// <summary>
        /// Bytes reserved in front of each encrypted chunk for its OCTET STRING framing: one tag
        /// byte, one length byte and up to four more length bytes written by EncodeLength.
        /// </summary>
        private const int LengthHeaderRoom = 6;

        /// <summary>
        /// Created once in the constructor from the random key and IV; TransformBlock keeps
        /// chaining state across calls, so this same instance must see every chunk in order.
        /// </summary>
        private ICryptoTransform encryptor;
        private IStreamBuffer logger;
        private ByteStream2 source;
        /// <summary>
        /// Current output chunk; position is the next byte to hand out and length the count of
        /// valid bytes, and position &gt;= length means FillBuffer must run.
        /// </summary>
        private byte[] buffer;
        private int position;
        private int length;
        /// <summary>
        /// Encoded envelope bytes before and after the split point; the encrypted chunks are
        /// emitted between them.
        /// </summary>
        private byte[] header;
        private byte[] trailer;
        private int state;

        /// <summary>
        /// Plaintext held back between chunks: the tail that does not fill a block, or one whole
        /// block when the input is aligned, so the final transform always receives the last bytes.
        /// </summary>
        private byte[] leftover = new byte[0];
        /// <summary>
        /// Text encrypted ahead of the source bytes; an empty string adds nothing.
        /// </summary>
        private String prologue = "";

        internal EncryptingStream(
            ByteStream2 ous,
            String prologue,
            ObjectList chain,
            int numCerts,
            String givenName,
            int bits,
            Boolean useOAEP,
            String oaepDigestAlg,
            String mgf1DigestAlg,
            String oaepParams, int encryptType, IStreamBuffer pg) {

            this.source = ous;
            this.prologue = prologue;
            this.logger = pg;

            // Every certificate is decoded before any key material is generated, so a null or
            // rejected certificate fails early.
            SignedCertificateBody[] pubkeyInfo = new SignedCertificateBody[numCerts];
            Asn1Sequence[] pubkey = new Asn1Sequence[numCerts];

            for (int i = 0; i < numCerts; ++i)
            {
                if (chain.Get(i) == null)
                {
                    throw new PgpException(ErrorCodes.ErrorCode202, "Certificate " + (i + 1) + " was null.");
                }

                pubkeyInfo[i] = new SignedCertificateBody();
                pubkeyInfo[i].DecodeComplete(((CertificateManager2)chain.Get(i)).GetRawCertBytes());

                // Rejects the key type that the error text names as DSA; the OID comparison
                // ignores case.
                if (StringHelper.EqualsIgnoreCase(pubkeyInfo[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Oid.objectId, "1.2.840.10040.4.1"))
                {
                    throw new PgpException(ErrorCodes.ErrorCode199,
                        "The encryption certificate is a DSA certificate and cannot be used for encryption. Please specify an RSA certificate.");
                }

                pubkey[i] = pubkeyInfo[i].TbsCertificate.SubjectPublicKeyInfo.PublicKey;
            }

            // OIDs with this prefix are the ones later mapped to aes, and they get a 16-byte IV;
            // every other algorithm gets 8 bytes.
            byte[] iv = new byte[givenName.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal) ?
                                  16
                                : 8];
            byte[][] wrappedKeys = new byte[numCerts][];

            // For the OIDs later mapped to 3des, des and rc4, the key size is fixed here and the
            // caller's bits value is ignored; for rc2 and aes the caller's value is used as given.
            if (givenName.Equals("1.2.840.113549.3.7"))
                bits = 192;
            else if (givenName.Equals("1.3.14.3.2.7"))
                bits = 64;
            else if (givenName.Equals("1.2.840.113549.3.4"))
                bits = 128;

            // Only whole-byte sizes pass, e.g. 128 gives a 16-byte key while 100 throws.
            if (bits % 8 != 0)
            {
                throw new PgpException(ErrorCodes.ErrorCode194, "Illegal encryption key size.");
            }
            byte[] rawKey = new byte[bits / 8];

            RandomIndexSource random = new RandomIndexSource();
            random.FillBytes(iv);
            random.FillBytes(rawKey);

            // Stays empty unless OAEP is on and label text is given; the same bytes are used for
            // every recipient and written into every OAEP parameter block below.
            byte[] param = SecurityProvider.EmptyBytes;

            for (int i = 0; i < numCerts; ++i)
            {
                Object pubk = null;

                // For this key OID the algorithm parameters are read as an OID and passed, with
                // the raw key bytes, to a CertificateKey; any other key is cast to RsaPublicKey
                // and read as modulus and exponent.
                if (pubkeyInfo[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Oid.objectId.Equals("1.2.840.10045.2.1"))
                {
                    CertificateKey _temp = new CertificateKey();
                    _temp.SetAlgorithm(((Asn1ObjectId)pubkeyInfo[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Parameters).objectId);
                    _temp.SetPublicKey(pubkey[i].content);
                    pubk = _temp;
                }
                else
                {
                    pubk = new RSAParameters
                    {
                        Modulus = ((RsaPublicKey)pubkey[i]).Modulus.content,
                        Exponent = ((RsaPublicKey)pubkey[i]).PublicExponent.content
                    };
                }

                // Wrap the key with cypher.
                try
                {
                    // The label text counts only when OAEP is on, and StringHelper.DecodeText
                    // converts it before use.
                    if (useOAEP && !StringHelper.IsEmpty(oaepParams))
                    {
                        Log(pg, 2, "OAEPParams: " + oaepParams, "ENCRYPT");
                        param = StringHelper.DecodeText(8, StringHelper.GetBytes(oaepParams));
                    }

                    // The defaults are an OAEP hash of sha1 and an MGF1 hash equal to the OAEP
                    // hash; the updated values carry over to later recipients and to the parameter
                    // blocks built below.
                    if (StringHelper.IsEmpty(oaepDigestAlg))
                    {
                        oaepDigestAlg = "sha1";
                    }

                    if (StringHelper.IsEmpty(mgf1DigestAlg))
                    {
                        mgf1DigestAlg = oaepDigestAlg;
                    }

                    wrappedKeys[i] = CryptoUtilities.EncryptWithKeyAdvanced(pubk, rawKey, useOAEP,
                        param, oaepDigestAlg, mgf1DigestAlg);
                }
                catch (CryptoException2 fcv)
                {
                    // Crypto failures while wrapping are rethrown as PgpException with the
                    // original exception as cause.
                    throw new PgpException(fcv, ErrorCodes.ErrorCode220, "Unable to encrypt data");
                }
            }

            // The envelope is built after all keys are wrapped, and recipients are added in the
            // same order as the certificate chain.
            ContentInfo cie = new ContentInfo();
            cie.ContentType.objectId = "1.2.840.113549.1.7.3";

            EnvelopedData econtent = new EnvelopedData();
            econtent.Version.Value = 0;

            for (int i = 0; i < numCerts; ++i)
            {
                Log(pg, 1, "Encrypting with certificate: \"" + CertificateEncoding.NormalizeDistinguishedName(((CertificateManager2)chain.Get(i)).GetCommonName()) + "\"", "ENCRYPT");
                RecipientInfo rset = new RecipientInfo();
                rset.EncryptedKey.content = wrappedKeys[i];

                // encryptType 0 identifies the recipient by issuer name and serial number with
                // version 0; any other value uses the certificate's subject key identifier with
                // version 2.
                if (encryptType == 0)
                {
                    rset.Version.Value = 0;
                    rset.IssuerAndSerial.IssuerName = pubkeyInfo[i].TbsCertificate.Issuer;
                    // The raw bytes are copied along with the parsed objects so that encoding has
                    // them available.
                    rset.IssuerAndSerial.IssuerName.RawBytes = pubkeyInfo[i].TbsCertificate.Issuer.RawBytes;
                    rset.IssuerAndSerial.SerialNumber = pubkeyInfo[i].TbsCertificate.SerialNumber;
                    rset.IssuerAndSerial.SerialNumber.RawValue = pubkeyInfo[i].TbsCertificate.SerialNumber.content;
                }
                else
                {
                    rset.Version.Value = 2;
                    rset.SubjectKeyId.content = ((CertificateManager2)chain.Get(i)).GetSubjectKeyId();
                }

                // The OAEP flag picks between two key-encryption OIDs; without OAEP the parameters
                // stay an ASN.1 NULL.
                rset.KeyEncryptionAlgorithm.Oid.objectId = useOAEP ? "1.2.840.113549.1.1.7" : "1.2.840.113549.1.1.1";

                rset.KeyEncryptionAlgorithm.Parameters = new Asn1Null();
                if (useOAEP)
                {
                    TaggedAlgorithmBlock oaepParameters = new TaggedAlgorithmBlock();

                    // OAEP hash algorithm
                    oaepParameters.TaggedAlgorithm0 = new AlgorithmIdentifier2();
                    oaepParameters.TaggedAlgorithm0.Oid.objectId = Oids.GetHashOid(oaepDigestAlg);

                    // mask generation algorithm
                    oaepParameters.TaggedValue1 = new MaskGenAlgorithmIdentifier();

                    if (StringHelper.IsEmpty(mgf1DigestAlg))
                    {
                        mgf1DigestAlg = oaepDigestAlg;
                    }

                    oaepParameters.TaggedValue1.MaskHashAlgorithm.Oid.objectId = Oids.GetHashOid(mgf1DigestAlg);

                    // OAEP encoding parameter
                    oaepParameters.TaggedAlgorithm2 = new AlgorithmIdentifier2();
                    // The encoding parameter holds the same param bytes used when wrapping, which
                    // may be empty.
                    oaepParameters.TaggedAlgorithm2.Oid.objectId = "1.2.840.113549.1.1.9";
                    Asn1OctetString oepae = new Asn1OctetString();
                    oepae.content = param;
                    oaepParameters.TaggedAlgorithm2.Parameters = oepae;

                    rset.KeyEncryptionAlgorithm.Parameters = oaepParameters;
                }

                econtent.RecipientInfos.AddChild(rset);
            }

            econtent.EncryptedContent.ContentType.objectId = "1.2.840.113549.1.7.1";
            econtent.EncryptedContent.EncryptionAlgorithm.Oid.objectId = givenName;

            // add parameters
            Asn1Sequence porp = null;
            // add IV to parameters
            if (givenName.Equals("1.2.840.113549.3.2"))
            {
                // For the OID mapped to rc2 below, the IV and the key bit count go into an
                // Rc2Parameters block; other algorithms carry the IV as a bare OCTET STRING.
                Rc2Parameters rc2Parameters = new Rc2Parameters();
                rc2Parameters.Iv.content = iv;
                rc2Parameters.SetKeyBits(bits);
                porp = rc2Parameters;
            }
            else
            {
                porp = new Asn1OctetString(iv);
            }

            // RC4 takes no parameters.
            if (givenName.Equals("1.2.840.113549.3.4"))
            {
                econtent.EncryptedContent.EncryptionAlgorithm.Parameters.SetIncludeHeader(false);
            }
            else
            {
                econtent.EncryptedContent.EncryptionAlgorithm.Parameters = porp;
            }

            cie.Body.Value = econtent;
            EnvelopedDataDecryptor.LogRecipients(pg, econtent, "ENCRYPT");

            // The encoding is split at PrefixLength: bytes before it become the header and the
            // rest become the trailer, and FillBuffer sends the encrypted chunks in the gap
            // between them.
            EncodedPart tebs = cie.Encode();
            this.header = StringHelper.CopyRange(tebs.Bytes, 0, tebs.PrefixLength);
            this.trailer = StringHelper.CopyRange(tebs.Bytes, tebs.PrefixLength, tebs.Bytes.Length - tebs.PrefixLength);

            SymmetricAlgorithm alg = null;

            // Initialize cipher for CBC.
            try
            {
                // Maps the content OID to an algorithm name; an OID not listed here throws.
                if (givenName.Equals("1.2.840.113549.3.7"))
                {
                    alg = CryptoUtilities.CreateSymmetricAlgorithm("3des");
                }
                else if (givenName.Equals("1.2.840.113549.3.2"))
                {
                    alg = CryptoUtilities.CreateSymmetricAlgorithm("rc2");
                }
                else if (givenName.Equals("1.3.14.3.2.7"))
                {
                    alg = CryptoUtilities.CreateSymmetricAlgorithm("des");
                }
                else if (givenName.Equals("1.2.840.113549.3.4"))
                {
                    alg = CryptoUtilities.CreateSymmetricAlgorithm("rc4");
                }
                else if (givenName.StartsWith("2.16.840.1.101.3.4.1", StringComparison.Ordinal))
                {
                    alg = CryptoUtilities.CreateSymmetricAlgorithm("aes");
                }
                else
                {
                    throw new PgpException(ErrorCodes.ErrorCode194, "Unsupported encryption algorithm \"" + givenName + "\".");
                }

                Log(pg, 1, "Using encryption algorithm: \"" +
                                             AlgorithmOidMap.OidToName(givenName) + "\"", "ENCRYPT");

                // PKCS7 padding lets TransformFinalBlock take a leftover of any length, including
                // zero, which yields one whole padding block when there is neither source data nor
                // prologue.
                CryptoUtilities.SetPaddingMode(alg, PaddingMode.PKCS7);
                encryptor = alg.CreateEncryptor(rawKey, iv);
            }
            catch (CryptoException2)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt data");
            }
        }

        /// <summary>
        /// Refills when the chunk is used up; a refill that leaves length at 0 means every state
        /// has finished, and -1 signals end of stream.
        /// </summary>
        public override int ReadByte()
        {
            if (this.position >= this.length)
                this.FillBuffer();
            if (this.length <= 0)
                return -1;
            return this.buffer[this.position++];
        }

        public override int Read(byte[] data)
        {
            return this.Read(data, 0, data.Length);
        }

        /// <summary>
        /// Copies across as many chunks as needed to fill the requested length and stops early only
        /// at end of stream; returns the number of bytes copied, 0 when already at end.
        /// </summary>
        public override int ReadRange(byte[] data, int offset, int length)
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

        /// <summary>
        /// Adds the unread output bytes to the source's own count, clamped at zero, so the result
        /// is not an exact count of the remaining encrypted output.
        /// </summary>
        public override int Available()
        {
            int avail = this.length - this.position + this.source.Available();
            if (avail <= 0)
                return 0;
            return avail;
        }

        /// <summary>
        /// Closes only the source stream.
        /// </summary>
        public override void Close()
        {
            source.Close();
        }


        /// <summary>
        /// Clears the current chunk and builds the next one for the current state; every branch
        /// either sets buffer and length or leaves length at 0, which readers treat as end of
        /// stream.
        /// </summary>
        private void FillBuffer()
        {

            this.position = this.length = 0;
            switch (this.state)
            {
                default:
                    return;
                case StatePrologue:
                    // send the ASN.1 header.
                    buffer = StringHelper.Copy(header);
                    length = buffer.Length;
                    this.state = StateContent;

                    // the prologue is encrypted ahead of the stream.
                    if (prologue.Length > 0)
                    {
                        // The prologue bytes become the first leftover, so they are encrypted as
                        // plaintext ahead of the first source bytes.
                        leftover = StringHelper.GetBytes(prologue);
                    }
                    break;
                case StateContent:

                    // Leftover bytes are placed first and the source fills the rest of the 64 KiB
                    // box, so a chunk never exceeds the box size.
                    byte[] bigBox = new byte[65536];
                    // copy any leftovers from the last fetch
                    SystemUtils.CopyElements(leftover, 0, bigBox, 0, leftover.Length);
                    length = source.Read(bigBox, leftover.Length, bigBox.Length - leftover.Length);
                    if (length > 0)
                    {
                        length += leftover.Length;
                        // compute how much to *not* encrypt.
                        int overlap = length % encryptor.InputBlockSize;
                        // Holds back the partial tail, or a whole block when the data is aligned.
                        // With block size 8, 3 leftover bytes and 100 read, length 103 gives
                        // overlap 7: 96 bytes are encrypted and 7 are kept. With 104, a full 8
                        // bytes are kept.
                        int reserve = overlap == 0 ? encryptor.InputBlockSize : overlap;
                        length -= reserve;
                        leftover = StringHelper.CopyRange(bigBox, length, reserve);
                        // When all the bytes read fit in the held-back part, nothing is emitted
                        // yet; the recursive call reads again with the larger leftover.
                        if (length == 0)
                        {
                            FillBuffer();
                            break;
                        }
                        byte[] processBuffer = new byte[length];
                        try
                        {
                            // TransformBlock can return fewer bytes than it was given, so length
                            // is replaced by the actual output count.
                            length = encryptor.TransformBlock(bigBox, 0, length, processBuffer, 0);
                        }
                        catch (Exception e)
                        {
                            throw new EncodingException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + PgpException.GetMessage(e));
                        }
                        buffer = new byte[length + LengthHeaderRoom];
                        // EncodeLength writes the tag and length at the front and returns their
                        // size, which becomes the offset for the ciphertext.
                        int header = EncodeLength(buffer, length);
                        SystemUtils.CopyElements(processBuffer, 0, buffer, header, length);
                        length += header;
                        break;
                    }
                    // Reached when the source returns no more data: the leftover is padded and
                    // encrypted, framed the same way, and the state moves on to the trailer.
                    try
                    {
                        // no more to do, send the final block.
                        byte[] finalBlock = encryptor.TransformFinalBlock(leftover, 0, leftover.Length);
                        buffer = new byte[finalBlock.Length + LengthHeaderRoom];
                        int header = EncodeLength(buffer, finalBlock.Length);
                        SystemUtils.CopyElements(finalBlock, 0, buffer, header, finalBlock.Length);
                        length = header + finalBlock.Length;
                        this.state = StateTrailer;
                    }
                    catch (Exception)
                    {
                        // Any failure in the final transform surfaces as an EncodingException with
                        // code 192.
                        throw new EncodingException(ErrorCodes.ErrorCode192, "Could not decode message.");
                    }
                    break;
                case StateTrailer:
                    // The trailer completes the structure opened by the header; after it the state
                    // stays done and every later refill leaves length at 0.
                    buffer = StringHelper.Copy(trailer);
                    length = buffer.Length;
                    this.state = StateDone;
                    Log(logger, 1, "Encryption complete", "INFO");
                    break;
                case StateDone:
                    break;
            }
        }

        /// <summary>
        /// Writes an OCTET STRING tag and a definite length: under 128 it is one byte; otherwise
        /// 0x80 plus the count of significant bytes, followed by those bytes high first. For 65528
        /// (0xFFF8) the output is 04 82 FF F8 and 4 is returned.
        /// </summary>
        private static int EncodeLength(byte[] out_Renamed, int length)
        {
            int point = 0;
            out_Renamed[point++] = 0x04; // OCTET STRING tag
            if (length < 128)
            {
                out_Renamed[point++] = (byte)length;
            }
            else
            {
                int size = 0;
                // size ends as the index of the highest non-zero byte plus one, e.g. 300 gives 2.
                for (int i = 0; i < 4; ++i)
                {
                    if ((length >> 8 * i) != 0)
                    {
                        size = i + 1;
                    }
                }
                out_Renamed[point++] = (byte)(size | 0x80);
                for (int i = size; i > 0; --i)
                {
                    out_Renamed[point++] = (byte)(((length >> (8 * (i - 1)))) & 0x00FF);
                }
            }
            return point;

        }

        /// <summary>
        /// Reports only when a logger is present and enabled and its status level is at least est.
        /// </summary>
        private static void Log(IStreamBuffer pg, int est, String message, String direction)
        {
            if (pg != null && pg.GetStatus() >= est && pg.GetEnabled())
            {
                pg.Report(est, message, direction);
            }
        }
    }
}
