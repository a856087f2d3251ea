/*
 * Defines object-identifier string constants with lookup helpers, plus BER/DER structure classes
 * for names, attributes, algorithm identifiers, CMS enveloped content and public-key info. Each
 * structure writes itself by encoding its fields in order into a fresh BerCodec, setting that
 * codec's tag and appending the finished part to the caller's codec, so every length is known
 * before its header is emitted. Decoding goes the other way: DecodeContent reads fields in order
 * from a byte array starting at a position, and returns early with the position reached when a
 * field is not complete yet, so decoding can be called again once more bytes are available.
 * AlgorithmIdentifier2 and ContentInfo choose the class for their parameters or body from the OID
 * they have just read. Oids converts between hash names and OIDs.
 */
namespace Ixvazo {
    /// <summary>
    /// Holds dotted OID strings and algorithm-name strings as constants, with static helpers that
    /// map OIDs to hash names, padding names and cipher key sizes, and hash names back to OIDs.
    /// </summary>
    internal sealed class Oids
    {
        public const string IdDsa = "1.2.840.10040.4.1";

        public const string DsaWithSha1 = "1.2.840.10040.4.3";

        public const string DsaWithSha256 = "2.16.840.1.101.3.4.3.2";

        public const string RsaEncryption = "1.2.840.113549.1.1.1";

        public const string Md2WithRsa = "1.2.840.113549.1.1.2";

        public const string Md5WithRsa = "1.2.840.113549.1.1.4";

        public const string Sha1WithRsa = "1.2.840.113549.1.1.5";

        public const string Mgf1 = "1.2.840.113549.1.1.8";

        public const string PSpecified = "1.2.840.113549.1.1.9";

        public const string RsaSsaPss = "1.2.840.113549.1.1.10";

        public const string Sha256WithRsa = "1.2.840.113549.1.1.11";

        public const string Sha384WithRsa = "1.2.840.113549.1.1.12";

        public const string Sha512WithRsa = "1.2.840.113549.1.1.13";

        public const string Sha224WithRsa = "1.2.840.113549.1.1.14";

        public const string RsaesOaep = "1.2.840.113549.1.1.7";

        public const string EcPublicKey = "1.2.840.10045.2.1";

        public const string EcdsaWithSha1 = "1.2.840.10045.4.1";

        public const string EcdsaWithSha224 = "1.2.840.10045.4.3.1";

        public const string EcdsaWithSha256 = "1.2.840.10045.4.3.2";

        public const string EcdsaWithSha384 = "1.2.840.10045.4.3.3";

        public const string EcdsaWithSha512 = "1.2.840.10045.4.3.4";

        public const string X25519 = "1.3.101.110";

        public const string X448 = "1.3.101.111";

        public const string Ed25519 = "1.3.101.112";

        public const string Ed448 = "1.3.101.113";

        public const string Prime256v1Curve = "1.2.840.10045.3.1.7";

        public const string Secp384r1Curve = "1.3.132.0.34";

        public const string Secp521r1Curve = "1.3.132.0.35";

        public const string DataContentType = "1.2.840.113549.1.7.1";

        public const string EnvelopedDataType = "1.2.840.113549.1.7.3";

        public const string SignedDataType = "1.2.840.113549.1.7.2";

        public const string EncryptedDataType = "1.2.840.113549.1.7.6";

        public const string UnstructuredNameAttr = "1.2.840.113549.1.9.2";

        public const string ContentTypeAttr = "1.2.840.113549.1.9.3";

        public const string MessageDigestAttr = "1.2.840.113549.1.9.4";

        public const string SigningTimeAttr = "1.2.840.113549.1.9.5";

        public const string UnstructuredAddressAttr = "1.2.840.113549.1.9.8";

        public const string SmimeCapabilitiesAttr = "1.2.840.113549.1.9.15";

        public const string SmimeCtType9 = "1.2.840.113549.1.9.16.1.9";

        public const string SmimeAlgorithmType8 = "1.2.840.113549.1.9.16.3.8";

        public const string FriendlyNameAttr = "1.2.840.113549.1.9.20";

        public const string LocalKeyIdAttr = "1.2.840.113549.1.9.21";

        public const string X509CertCertType = "1.2.840.113549.1.9.22.1";

        public const string PbeSha1And128Rc4 = "1.2.840.113549.1.12.1.1";

        public const string PbeSha1And40Rc4 = "1.2.840.113549.1.12.1.2";

        public const string PbeSha1And3KeyDes = "1.2.840.113549.1.12.1.3";

        public const string PbeSha1And2KeyDes = "1.2.840.113549.1.12.1.4";

        public const string PbeSha1And128Rc2 = "1.2.840.113549.1.12.1.5";

        public const string PbeSha1And40Rc2 = "1.2.840.113549.1.12.1.6";

        public const string KeyBag = "1.2.840.113549.1.12.10.1.1";

        public const string ShroudedKeyBag = "1.2.840.113549.1.12.10.1.2";

        public const string CertBag = "1.2.840.113549.1.12.10.1.3";

        public const string Md5Hash = "1.2.840.113549.2.5";

        public const string Rc2Cbc = "1.2.840.113549.3.2";

        public const string Rc4Cipher = "1.2.840.113549.3.4";

        public const string TripleDesCbc = "1.2.840.113549.3.7";

        public const string MsCsp = "1.3.6.1.4.1.311.17.1";

        public const string MsSmartcardLogon = "1.3.6.1.4.1.311.20.2.3";

        public const string MsCertificateFlag = "1.3.6.1.4.1.311.25.1";

        public const string PkixSigningCertUsage = "1.3.6.1.5.5.7.12.3";

        public const string DesCbc = "1.3.14.3.2.7";

        public const string Sha1Hash = "1.3.14.3.2.26";

        public const string OiwSha1WithRsaSign = "1.3.14.3.2.29";

        public const string Sha256Hash = "2.16.840.1.101.3.4.2.1";

        public const string Sha384Hash = "2.16.840.1.101.3.4.2.2";

        public const string Sha512Hash = "2.16.840.1.101.3.4.2.3";

        public const string Sha224Hash = "2.16.840.1.101.3.4.2.4";

        public const string AesCipher = "2.16.840.1.101.3.4.1";

        public const string Aes128Cbc = "2.16.840.1.101.3.4.1.2";

        public const string Aes192Cbc = "2.16.840.1.101.3.4.1.22";

        public const string Aes256Cbc = "2.16.840.1.101.3.4.1.42";

        public const string Aes128Gcm = "2.16.840.1.101.3.4.1.6";

        public const string Aes192Gcm = "2.16.840.1.101.3.4.1.26";

        public const string Aes256Gcm = "2.16.840.1.101.3.4.1.46";

        public const string Aes128Ccm = "2.16.840.1.101.3.4.1.7";

        public const string Aes192Ccm = "2.16.840.1.101.3.4.1.27";

        public const string Aes256Ccm = "2.16.840.1.101.3.4.1.47";

        public const string SmimeAlgorithm18 = "1.2.840.113549.1.9.16.3.18";

        public const string CommonName = "2.5.4.3";

        public const string Surname = "2.5.4.4";

        public const string SerialNumberAttr = "2.5.4.5";

        public const string CountryName = "2.5.4.6";

        public const string LocalityName = "2.5.4.7";

        public const string StateName = "2.5.4.8";

        public const string StreetAddress = "2.5.4.9";

        public const string OrganizationName = "2.5.4.10";

        public const string OrganizationalUnitName = "2.5.4.11";

        public const string TitleAttr = "2.5.4.12";

        public const string PostalCode = "2.5.4.17";

        public const string TelephoneNumber = "2.5.4.20";

        public const string GivenName = "2.5.4.42";

        public const string Initials = "2.5.4.43";

        public const string OrganizationIdentifier = "2.5.4.97";

        public const string UserId = "0.9.2342.19200300.100.1.1";

        public const string DomainComponent = "0.9.2342.19200300.100.1.3";

        public const string EmailAddress = "1.2.840.113549.1.9.1";

        public const string RfcDomainComponent = "0.9.2342.19200300.100.1.2.25";

        public const string SubjectKeyIdentifier = "2.5.29.14";

        public const string KeyUsage = "2.5.29.15";

        public const string SubjectAltName = "2.5.29.17";

        public const string BasicConstraints = "2.5.29.19";

        public const string CrlDistributionPoints = "2.5.29.31";

        public const string CertificatePolicies = "2.5.29.32";

        public const string AuthorityKeyIdentifier = "2.5.29.35";

        public const string ExtendedKeyUsage = "2.5.29.37";

        public const string ExtensionRequestAttr = "1.2.840.113549.1.9.14";

        public const string RsaesOaepName = "RSAES-OAEP";

        public const string RsaesPkcs1v15Name = "RSAES-PKCS1-v1_5";

        public const string RsaSsaPssName = "RSASSA-PSS";

        public const string RsaSsaPkcs1v15Name = "RSASSA-PKCS1-v1_5";

        /// <summary>
        /// Same mapping as GetHashName, except that any exception becomes an empty string. This
        /// includes the PgpException for an unknown OID and the NullReferenceException that
        /// c.Equals throws when c is null. Callers must therefore test for "" rather than catch.
        /// </summary>
        public static string TryGetHashName(string c)
        {
            string result;
            try {
                result = GetHashName(c);
            } catch (System.Exception) {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Accepts either a bare digest OID or some RSA/DSA signature OIDs, and returns the
        /// lower-case hash name. For example, "1.2.840.113549.1.1.11" (Sha256WithRsa) gives
        /// "sha256". The tests run from md5 downward, and the first match wins. ECDSA, PSS and
        /// Md2WithRsa OIDs match no branch, so they reach the throw below. A null c throws
        /// NullReferenceException.
        /// </summary>
        public static string GetHashName(string c)
        {
            if (c.Equals(Md5Hash)) {
                return "md5";
            }
            // Only the RSA form of SHA-1 signatures is accepted here. DsaWithSha1 and
            // OiwSha1WithRsaSign fall through to the exception.
            if (c.Equals(Sha1Hash) || c.Equals(Oids.Sha1WithRsa)) {
                return "sha1";
            }
            if (c.Equals(Sha256Hash) || c.Equals(Sha256WithRsa) || c.Equals(DsaWithSha256)) {
                return "sha256";
            }
            if (c.Equals(Sha384Hash) || c.Equals(Sha384WithRsa)) {
                return "sha384";
            }
            if (c.Equals(Sha512Hash) || c.Equals(Sha512WithRsa)) {
                return "sha512";
            }
            // The literal is the same string as Sha224WithRsa, so both the bare SHA-224 OID and
            // its RSA signature OID give "sha224".
            if (c.Equals(Sha224Hash) || c.Equals("1.2.840.113549.1.1.14")) {
                return "sha224";
            }
            // The message text reads "oid" even though the input here is an OID that had no match.
            throw new PgpException("Unknown hash oid:" + c);
        }

        /// <summary>
        /// Matches names like "sha256" or "sha-256" through StringHelper.EqualsIgnoringCase and
        /// returns the bare hash identifier.
        /// </summary>
        public static string GetHashOid(string c)
        {
            if (StringHelper.EqualsIgnoreCase(c, "md5")) {
                return Md5Hash;
            }
            if (StringHelper.EqualsIgnoreCase(c, "sha1") || StringHelper.EqualsIgnoreCase(c, "sha-1")) {
                return Sha1Hash;
            }
            if (StringHelper.EqualsIgnoreCase(c, "sha256") || StringHelper.EqualsIgnoreCase(c, "sha-256")) {
                return Sha256Hash;
            }
            if (StringHelper.EqualsIgnoreCase(c, "sha384") || StringHelper.EqualsIgnoreCase(c, "sha-384")) {
                return Sha384Hash;
            }
            if (StringHelper.EqualsIgnoreCase(c, "sha512") || StringHelper.EqualsIgnoreCase(c, "sha-512")) {
                return Sha512Hash;
            }
            if (StringHelper.EqualsIgnoreCase(c, "sha224") || StringHelper.EqualsIgnoreCase(c, "sha-224")) {
                return Sha224Hash;
            }
            // Any name outside these six families throws, for example "sha3-256". "md5" is matched
            // only without a hyphen, so "md-5" fails.
            throw new PgpException("Unknown hash oid:" + c);
        }

        /// <summary>
        /// Anything other than the OAEP OID, including an unrelated or unknown OID, is reported as
        /// PKCS#1 v1.5 padding, so this never throws for a non-null c.
        /// </summary>
        public static string GetEncryptionPaddingName(string c)
        {
            if (c.Equals(RsaesOaep)) {
                return RsaesOaepName;
            }
            return RsaesPkcs1v15Name;
        }

        /// <summary>
        /// Works like GetEncryptionPaddingName: only the RSASSA-PSS OID gives the PSS name, and
        /// every other OID gives the PKCS#1 v1.5 signature name.
        /// </summary>
        public static string GetSignaturePaddingName(string c)
        {
            if (c.Equals(Oids.RsaSsaPss)) {
                return Oids.RsaSsaPssName;
            }
            return RsaSsaPkcs1v15Name;
        }

        /// <summary>
        /// Fixed table from cipher OID to key length in bits. RC2 always reports 128 here, whatever
        /// key size its Rc2Parameters actually carry. DES reports 64, counting the whole 8-byte
        /// key.
        /// </summary>
        public static int GetCipherKeyBits(string c)
        {
            if (c.Equals(Rc2Cbc)) {
                return 128;
            }
            if (c.Equals(TripleDesCbc)) {
                return 192;
            }
            if (c.Equals(DesCbc)) {
                return 64;
            }
            if (c.Equals(Rc4Cipher)) {
                return 128;
            }
            if (c.Equals(Aes128Cbc)) {
                return 128;
            }
            if (c.Equals(Aes192Cbc)) {
                return 192;
            }
            if (c.Equals(Aes256Cbc)) {
                return 256;
            }
            // -1 marks an OID with no table entry. The AES GCM and CCM OIDs and every non-cipher
            // OID land here, so callers must check for a negative result.
            return -1;
        }
    }

    /// <summary>
    /// Distinct type for the OID that names an attribute. It adds nothing to Asn1ObjectId beyond
    /// the type itself.
    /// </summary>
    internal sealed class AttributeOid : Asn1ObjectId
    {
        public AttributeOid()
        {
        }
    }

    /// <summary>
    /// One type/value pair of a distinguished name: an attribute OID followed by a value of any
    /// tag, wrapped in a SEQUENCE (tag 48).
    /// </summary>
    internal sealed class AttributeTypeAndValue : Asn1Sequence
    {
        internal AttributeOid AttributeType = new AttributeOid();

        internal Asn1Sequence AttributeValue = new Asn1Sequence();
        public AttributeTypeAndValue()
        {
            expectedTag = 48;
            // Tag checking is turned off so that the value can be any string or other type.
            // Without this, a value whose tag differs from the sequence default would be rejected.
            AttributeValue.SetCheckTag(false);
        }

        public override void WriteTo(BerCodec c)
        {
            // The nested codec collects the OID and value first. SetSequenceTag then wraps them,
            // so the outer length is computed from the finished contents.
            BerCodec d = new BerCodec();
            AttributeType.WriteTo(d);
            AttributeValue.WriteTo(d);
            d.SetSequenceTag();
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // Fields must be decoded in order. If the input ends inside the OID, the position
            // reached so far is returned and the value is not touched.
            d = AttributeType.DecodeFrom(c, d);
            if (!AttributeType.complete) {
                return d;
            }
            d = AttributeValue.DecodeFrom(c, d);
            if (!AttributeValue.complete) {
                return d;
            }
            // AdoptTag is called only after the value has been fully decoded, just before the end
            // of the pair is consumed.
            AttributeValue.AdoptTag();
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// SET (tag 49) whose children are decoded as plain Asn1Sequence objects through CreateChild.
    /// Writing accepts only Asn1Sequence children.
    /// </summary>
    internal sealed class AttributeValueSet : Asn1Constructed
    {
        public AttributeValueSet()
        {
            expectedTag = 49;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            // Each child is type-checked before it is written. A child of the wrong type throws
            // error 222 part-way through, leaving the nested codec unused.
            for (int e = 0; e < children.GetCount(); e++) {
                if (!(children.Get(e) is Asn1Sequence)) {
                    throw new PgpException(222, "Type validation error in SetOfAttributeValues.");
                }
                ((Asn1Sequence)children.Get(e)).WriteTo(d);
            }
            // The SET tag is applied to the nested codec only after all children are written. The
            // children are emitted in list order and are not sorted.
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        /// <summary>
        /// Decoding creates one plain Asn1Sequence for each element of the set.
        /// </summary>
        protected internal override Asn1Sequence CreateChild()
        {
            return new Asn1Sequence();
        }
    }

    /// <summary>
    /// Attribute as a SEQUENCE (tag 48) of an attribute OID and an AttributeValueSet of values. It
    /// is used as the child type of AttributeSet.
    /// </summary>
    internal class Attribute : Asn1Sequence
    {
        internal AttributeOid AttributeType = new AttributeOid();

        internal AttributeValueSet Values = new AttributeValueSet();
        /// <summary>
        /// x and l are further accessors for AttributeType and Values. They return the same field
        /// objects, so a change through either name is seen through the other.
        /// </summary>
        internal AttributeOid x { get { return AttributeType; } }
        internal AttributeValueSet l { get { return Values; } }
        public Attribute()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            AttributeType.WriteTo(d);
            Values.WriteTo(d);
            d.SetSequenceTag();
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // The OID is decoded first and the value set second. An incomplete OID or set returns
            // the position reached, so the caller can retry with more input.
            d = AttributeType.DecodeFrom(c, d);
            if (!AttributeType.complete) {
                return d;
            }
            d = Values.DecodeFrom(c, d);
            if (!Values.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// SET (tag 49) of Attribute children. When decoding, it also keeps a byte copy of the set's
    /// encoded contents.
    /// </summary>
    internal sealed class AttributeSet : Asn1Constructed
    {
        /// <summary>
        /// Returns the number of decoded or added Attribute children.
        /// </summary>
        internal int r() { return ChildCount(); }

        public AttributeSet()
        {
            expectedTag = 49;
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < children.GetCount(); e++) {
                // Only Attribute children may be written. Any other child type throws error 222.
                if (!(children.Get(e) is Attribute)) {
                    throw new PgpException(222, "Type validation error in SetOfAttributeValues.");
                }
                ((Attribute)children.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }
        protected internal override int DecodeContent(byte[] c, int d)
        {
            // contentLength bytes starting at the content position are copied into content before
            // the children are parsed. The base decoder then reads the children from the same
            // position, so the raw bytes and the parsed children describe the same input.
            content = StringHelper.CopyRange(c, d, contentLength);
            return base.DecodeContent(c, d);
        }

        /// <summary>
        /// Every element decoded from the set becomes an Attribute.
        /// </summary>
        protected internal override Asn1Sequence CreateChild()
        {
            return new Attribute();
        }
    }

    /// <summary>
    /// One relative distinguished name: a SET (tag 49) of AttributeTypeAndValue children, written
    /// in list order.
    /// </summary>
    internal sealed class RelativeDistinguishedName : Asn1Constructed
    {
        public RelativeDistinguishedName()
        {
            expectedTag = 49;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < children.GetCount(); e++) {
                if (!(children.Get(e) is AttributeTypeAndValue)) {
                    throw new PgpException(222, "Type validation error in RDNSequence.");
                }
                ((AttributeTypeAndValue)children.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new AttributeTypeAndValue();
        }
    }

    /// <summary>
    /// A distinguished name as a SEQUENCE (tag 48) of RelativeDistinguishedName sets. Its WriteTo
    /// accepts only that child type.
    /// </summary>
    internal sealed class RdnSequence : Asn1Constructed
    {
        public RdnSequence()
        {
            expectedTag = 48;
        }

        /// <summary>
        /// Decodes a complete encoded name held in data through DecodeComplete, rather than
        /// decoding it step by step.
        /// </summary>
        public void X(byte[] data)
        {
            DecodeComplete(data);
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < children.GetCount(); e++) {
                if (!(children.Get(e) is RelativeDistinguishedName)) {
                    throw new PgpException(222, "Type validation error in RDNSequence.");
                }
                ((RelativeDistinguishedName)children.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        /// <summary>
        /// Each decoded element becomes a RelativeDistinguishedName, which in turn creates its own
        /// AttributeTypeAndValue children.
        /// </summary>
        protected internal override Asn1Sequence CreateChild()
        {
            return new RelativeDistinguishedName();
        }
    }

    /// <summary>
    /// SEQUENCE (tag 48) whose children are all AlgorithmIdentifier2 objects. Writing throws error
    /// 222 for any other child type.
    /// </summary>
    internal sealed class AlgorithmIdentifierSequence : Asn1Constructed
    {
        public AlgorithmIdentifierSequence()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < children.GetCount(); e++) {
                if (!(children.Get(e) is AlgorithmIdentifier2)) {
                    throw new PgpException(222, "Type validation error in RDNSequence.");
                }
                ((AlgorithmIdentifier2)children.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new AlgorithmIdentifier2();
        }
    }

    /// <summary>
    /// Name wrapper that remembers the exact bytes it was decoded from. Re-encoding therefore
    /// reproduces the input byte for byte instead of rebuilding it from Rdns.
    /// </summary>
    internal sealed class RawNameSequence : Asn1Sequence
    {
        /// <summary>
        /// Raw encoded name bytes, set by decoding or through x. While this field is non-null,
        /// WriteTo ignores Rdns entirely, so edits to Rdns are written out only after RawBytes is
        /// set to null.
        /// </summary>
        internal byte[] RawBytes;
        internal byte[] x { get { return RawBytes; } set { RawBytes = value; } }

        public override void WriteTo(BerCodec c)
        {
            // Raw bytes take priority over the parsed name. For a freshly built name RawBytes is
            // null, and Rdns is encoded instead.
            if (RawBytes != null) {
                c.WriteRaw(RawBytes);
                return;
            }
            Rdns.WriteTo(c);
        }

        public override int DecodeFrom(byte[] c, int d)
        {
            // A name that has already been completely decoded consumes nothing more, so a repeated
            // call returns the position unchanged.
            if (complete) {
                return d;
            }
            // e remembers where this call started, so that d - e is exactly the number of bytes
            // Rdns consumed during this call.
            int e = d;
            d = Rdns.DecodeFrom(c, d);
            // The first call stores the consumed bytes. Later calls that resume a partial decode
            // append their bytes. For example, 10 bytes consumed on one call and 20 on the next
            // leave a 30-byte RawBytes.
            if (RawBytes == null) {
                RawBytes = StringHelper.CopyRange(c, e, d - e);
            } else {
                byte[] f = new byte[RawBytes.Length + (d - e)];
                DictionaryHelper.Copy(RawBytes, 0, f, 0, RawBytes.Length);
                DictionaryHelper.Copy(c, e, f, RawBytes.Length, d - e);
                RawBytes = f;
            }
            // Completion follows the inner RdnSequence. Raw bytes have therefore been collected on
            // every call, including calls that stop part-way.
            complete = Rdns.complete;
            return d;
        }

        /// <summary>
        /// Parsed form of the name. l and Name return this same object.
        /// </summary>
        internal RdnSequence Rdns = new RdnSequence();
        internal RdnSequence l { get { return Rdns; } set { Rdns = value; } }
        internal RdnSequence Name { get { return Rdns; } }
    }

    /// <summary>
    /// Integer whose content bytes are kept as they were read, so a value such as a serial number
    /// is written back with the same bytes and tag, whatever the base integer class would produce.
    /// </summary>
    internal sealed class RawBitString : Asn1BigInteger
    {
        /// <summary>
        /// Raw content bytes without tag or length. They stay null when the decoded integer had
        /// zero content length or when the value was never decoded.
        /// </summary>
        internal byte[] RawValue;
        internal byte[] x { get { return RawValue; } set { RawValue = value; } }

        public override void WriteTo(BerCodec c)
        {
            // With raw content present, the bytes are written under the current expectedTag.
            // Otherwise the base integer encoding is used.
            if (RawValue != null) {
                c.WriteTaggedBytes(RawValue, expectedTag);
                return;
            }
            base.WriteTo(c);
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // The copy is taken before the base class decodes the same bytes, so both the raw and
            // the parsed value come from one pass.
            if (contentLength > 0) {
                RawValue = StringHelper.CopyRange(c, d, contentLength);
            }
            return base.DecodeContent(c, d);
        }
    }

    /// <summary>
    /// Identifies a certificate by issuer name and serial number. It is a SEQUENCE of a
    /// RawNameSequence and a RawBitString, and both keep their original bytes for exact
    /// re-encoding.
    /// </summary>
    internal sealed class IssuerAndSerialNumber : Asn1Sequence
    {
        internal RawNameSequence IssuerName = new RawNameSequence();

        internal RawBitString SerialNumber = new RawBitString();

        internal RawNameSequence x { get { return IssuerName; } set { IssuerName = value; } }
        internal RawBitString l { get { return SerialNumber; } set { SerialNumber = value; } }

        public IssuerAndSerialNumber()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            IssuerName.WriteTo(d);
            SerialNumber.WriteTo(d);
            // Both fields are written into the nested codec before the SEQUENCE tag is applied, in
            // the same order as DecodeContent reads them.
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = IssuerName.DecodeFrom(c, d);
            if (!IssuerName.complete) {
                return d;
            }
            d = SerialNumber.DecodeFrom(c, d);
            if (!SerialNumber.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// RC2 parameters as a SEQUENCE of an integer key code and an IV octet string. SetKeyBits and
    /// GetKeyBits convert between key length in bits and the stored code.
    /// </summary>
    internal sealed class Rc2Parameters : Asn1Sequence
    {
        public const int UnsupportedKeySizeError = 223;

        internal Asn1Integer KeyCode = new Asn1Integer();

        internal Asn1OctetString Iv = new Asn1OctetString();
        public Rc2Parameters()
        {
            expectedTag = 48;
        }

        /// <summary>
        /// Only 40, 64 and 128 bits are accepted, mapped to codes 160, 120 and 58. Any other size,
        /// for example 56, throws error 223 and leaves KeyCode unchanged.
        /// </summary>
        public void SetKeyBits(int c)
        {
            switch (c)
            {
            case 40:
                KeyCode.Value = 160;
                return;
            case 64:
                KeyCode.Value = 120;
                return;
            case 128:
                KeyCode.Value = 58;
                return;
            default:
                throw new PgpException(223, "Unsupported key size for RC2.");
            }
        }

        /// <summary>
        /// This is the inverse of SetKeyBits. For example, a decoded code of 58 gives 128 bits. A
        /// code with no table entry throws error 223, so a decoded structure with an unusual code
        /// fails here rather than during decoding.
        /// </summary>
        public int GetKeyBits()
        {
            int c = KeyCode.Value;
            switch (c)
            {
            case 120:
                return 64;
            case 58:
                return 128;
            }
            // 160 is tested apart from the switch but follows the same mapping, giving 40 bits.
            if (c == 160) {
                return 40;
            }
            throw new PgpException(223, "Unsupported key size for RC2.");
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            KeyCode.WriteTo(d);
            Iv.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = KeyCode.DecodeFrom(c, d);
            if (!KeyCode.complete) {
                return d;
            }
            d = Iv.DecodeFrom(c, d);
            if (!Iv.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// Parameters for RSAES-OAEP: three optional context-tagged fields, [0] (tag 160), [1] (tag
    /// 161) and [2] (tag 162). Each is unwrapped from its tag and decoded into an
    /// algorithm-identifier object.
    /// </summary>
    internal sealed class TaggedAlgorithmBlock : Asn1ObjectId
    {
        internal AlgorithmIdentifier2 TaggedAlgorithm0 = new AlgorithmIdentifier2();

        internal MaskGenAlgorithmIdentifier TaggedValue1 = new MaskGenAlgorithmIdentifier();

        internal AlgorithmIdentifier2 TaggedAlgorithm2 = new AlgorithmIdentifier2();

        public TaggedAlgorithmBlock()
        {
            expectedTag = 48;
            // The [0] field starts as the SHA-1 OID, so a decoded structure without [0] reports
            // SHA-1, and WriteTo leaves the field out while it still holds that value.
            TaggedAlgorithm0.Oid.objectId = "1.3.14.3.2.26";
        }

        /// <summary>
        /// Overridden with an empty body, so the base class's post-decode step does not run for
        /// this parameter block.
        /// </summary>
        protected internal override void OnDecoded()
        {
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // Each field is present only when the next byte is its exact context tag. Absent
            // fields keep their constructor values, and the three tags are checked in ascending
            // order.
            if (ReadByte(c, d) == 160) {
                Asn1Sequence e = new Asn1Sequence();
                e.SetExpectedTag(160);
                d = e.DecodeFrom(c, d);
                TaggedAlgorithm0 = new AlgorithmIdentifier2();
                // The tagged wrapper is first decoded as a generic sequence to obtain its content
                // bytes. A new identifier then decodes those bytes completely, so the replacement
                // object never holds partial state.
                TaggedAlgorithm0.DecodeComplete(e.content);
            }
            if (ReadByte(c, d) == 161) {
                Asn1Sequence f = new Asn1Sequence();
                f.SetExpectedTag(161);
                d = f.DecodeFrom(c, d);
                TaggedValue1 = new MaskGenAlgorithmIdentifier();
                TaggedValue1.DecodeComplete(f.content);
            }
            if (ReadByte(c, d) == 162) {
                Asn1Sequence i = new Asn1Sequence();
                i.SetExpectedTag(162);
                d = i.DecodeFrom(c, d);
                TaggedAlgorithm2 = new AlgorithmIdentifier2();
                TaggedAlgorithm2.DecodeComplete(i.content);
            }
            // The block is marked complete without checking that all three fields were read.
            base.complete = true;
            return d;
        }

        /// <summary>
        /// Each field is encoded into its own codec and wrapped with its context tag. All three are
        /// then gathered in d and wrapped with the SEQUENCE tag.
        /// </summary>
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            // [0] is left out while it holds the SHA-1 OID. Any other hash OID is written
            // explicitly.
            if (!TaggedAlgorithm0.Oid.objectId.Equals("1.3.14.3.2.26")) {
                BerCodec e = new BerCodec();
                TaggedAlgorithm0.WriteTo(e);
                e.SetPendingTag(160);
                d.WriteEncodedPart(e.EncodeToPart());
            }
            // [1] is left out when the hash inside the mask-generation identifier is the SHA-1
            // OID.
            if (!TaggedValue1.MaskHashAlgorithm.Oid.objectId.Equals("1.3.14.3.2.26")) {
                BerCodec f = new BerCodec();
                TaggedValue1.WriteTo(f);
                f.SetPendingTag(161);
                d.WriteEncodedPart(f.EncodeToPart());
            }
            // [2] has no default test and is always written, even when it holds only the
            // constructor's empty identifier.
            BerCodec i = new BerCodec();
            TaggedAlgorithm2.WriteTo(i);
            i.SetPendingTag(162);
            d.WriteEncodedPart(i.EncodeToPart());
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }
    }

    /// <summary>
    /// AlgorithmIdentifier: a SEQUENCE of an OID and optional parameters. When decoding, the class
    /// of the parameters object is chosen from the OID, so later code can cast Parameters to the
    /// matching type.
    /// </summary>
    internal class AlgorithmIdentifier2 : Asn1Sequence
    {
        /// <summary>
        /// Guards ApplyLengthState so the decision about whether parameters are present is made
        /// once. Without it, a decode resumed after partial input could reconsider presence using a
        /// position that is no longer just after the OID.
        /// </summary>
        private bool lengthStateApplied;

        internal Asn1ObjectId Oid = new Asn1ObjectId();

        /// <summary>
        /// Parameters, or an empty sequence with the header flag cleared when the encoding has
        /// none. The flag decides whether WriteTo emits this field at all.
        /// </summary>
        public Asn1Sequence Parameters = new Asn1Sequence();

        internal Asn1ObjectId y { get { return Oid; } set { Oid = value; } }
        internal Asn1ObjectId Algorithm { get { return Oid; } set { Oid = value; } }
        internal Asn1ObjectId AlgorithmOid { get { return Oid; } set { Oid = value; } }
        internal Asn1Sequence x { get { return Parameters; } set { Parameters = value; } }

        public AlgorithmIdentifier2()
        {
            expectedTag = 48;
            // Tag checking is off, so any parameter encoding, such as NULL or an OID, can be read
            // into the default object. Including the header makes parameters count as present
            // until ApplyLengthState finds otherwise.
            Parameters.SetCheckTag(false);
            Parameters.SetIncludeHeader(true);
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Oid.WriteTo(d);
            // Absent parameters are not written, which keeps an identifier that had no parameters
            // from gaining one on re-encoding.
            if (Parameters.IsIncludeHeader()) {
                Parameters.WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = Oid.DecodeFrom(c, d);
            // With indefinite length, two bytes after the OID must be available to test for an
            // end-of-contents marker. With fewer, the method returns and waits for more input.
            if (!Oid.complete || indefinite && d + 1 >= c.Length) {
                return d;
            }
            // The OID's full encoded size, header plus content, is compared with this sequence's
            // content length to decide whether anything follows the OID.
            if (!lengthStateApplied) {
                ApplyLengthState(Oid.headerLength + Oid.contentLength, c, d);
            }
            if (Parameters.IsIncludeHeader()) {
                // Replaced only while Parameters is still the plain default. The OID then selects
                // PssParameters for RSASSA-PSS, an Asn1ObjectId curve for an EC public key,
                // TaggedAlgorithmBlock for OAEP, an octet string for pSpecified, or Rc2Parameters
                // for RC2. Any other OID keeps the generic tag-agnostic sequence.
                if (Parameters.GetType() != typeof(Asn1Sequence)) {
                    // A parameter object chosen on an earlier call keeps its partial state.
                } else if (Oid.objectId.Equals("1.2.840.113549.1.1.10")) {
                    Parameters = new PssParameters();
                } else if (Oid.objectId.Equals("1.2.840.10045.2.1")) {
                    Parameters = new Asn1ObjectId();
                } else if (Oid.objectId.Equals("1.2.840.113549.1.1.7")) {
                    Parameters = new TaggedAlgorithmBlock();
                } else if (Oid.objectId.Equals("1.2.840.113549.1.1.9")) {
                    Parameters = new Asn1OctetString();
                } else if (Oid.objectId.Equals("1.2.840.113549.3.2")) {
                    Parameters = new Rc2Parameters();
                }
                // If the parameters stop part-way, the position reached is returned. On the next
                // call the same object is kept, because its type is no longer the plain
                // Asn1Sequence.
                d = Parameters.DecodeFrom(c, d);
                if (!Parameters.complete) {
                    return d;
                }
                Parameters.AdoptTag();
            }
            // Reached both with and without parameters, after everything this identifier owns has
            // been consumed.
            d = SkipEndOfContents(c, d);
            return d;
        }

        /// <summary>
        /// c is the encoded size of the OID, d the input and e the position just after the OID.
        /// Parameters are marked absent when an indefinite encoding ends with two zero bytes at e,
        /// or when a definite encoding has no bytes left after the OID. For example, an 11-byte OID
        /// in a content length of 11 leaves no parameters, while a length of 13 leaves two bytes
        /// for them.
        /// </summary>
        protected internal void ApplyLengthState(int c, byte[] d, int e)
        {
            if (indefinite) {
                if (ReadByte(d, e) == 0 && ReadByte(d, e + 1) == 0) {
                    Parameters.SetIncludeHeader(false);
                }
            } else if (c >= contentLength) {
                // c larger than contentLength also counts as no parameters rather than an error.
                Parameters.SetIncludeHeader(false);
            }
            // Set on every path, including when parameters stay present, so later calls skip the
            // check.
            lengthStateApplied = true;
        }
    }

    /// <summary>
    /// DigestAlgorithmIdentifier, ContentAlgorithmIdentifier, EncryptedKeyOctets and VersionNumber
    /// add no members. They only give distinct types to fields whose behaviour comes entirely from
    /// their base classes.
    /// </summary>
    internal sealed class DigestAlgorithmIdentifier : AlgorithmIdentifier2
    {
    }

    internal sealed class ContentAlgorithmIdentifier : AlgorithmIdentifier2
    {
    }

    internal sealed class EncryptedKeyOctets : Asn1OctetString
    {
    }

    internal sealed class VersionNumber : Asn1Integer
    {
    }

    /// <summary>
    /// Subject key identifier written and read under tag 128, the context-specific primitive [0],
    /// instead of the universal OCTET STRING tag.
    /// </summary>
    internal sealed class SubjectKeyIdentifierTag : Asn1OctetString
    {
        public SubjectKeyIdentifierTag()
        {
            expectedTag = 128;
        }
    }

    /// <summary>
    /// One recipient entry of enveloped data. The version number decides which recipient identifier
    /// follows: issuer and serial for version 0, or subject key identifier for version 2.
    /// </summary>
    internal sealed class RecipientInfo : Asn1Sequence
    {
        internal VersionNumber Version = new VersionNumber();

        internal IssuerAndSerialNumber IssuerAndSerial = new IssuerAndSerialNumber();

        internal SubjectKeyIdentifierTag SubjectKeyId = new SubjectKeyIdentifierTag();

        internal DigestAlgorithmIdentifier KeyEncryptionAlgorithm = new DigestAlgorithmIdentifier();

        internal EncryptedKeyOctets EncryptedKey = new EncryptedKeyOctets();

        public RecipientInfo()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Version.WriteTo(d);
            // Versions other than 0 and 2 write no identifier at all, so the encoding goes
            // straight from version to the algorithm.
            if (Version.Value == 0) {
                IssuerAndSerial.WriteTo(d);
            } else if (Version.Value == 2) {
                SubjectKeyId.WriteTo(d);
            }
            KeyEncryptionAlgorithm.WriteTo(d);
            EncryptedKey.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = Version.DecodeFrom(c, d);
            if (!Version.complete) {
                return d;
            }
            // Decoding mirrors WriteTo. The branch is taken only after Version is complete,
            // because its value picks the field to read next.
            if (Version.Value == 0) {
                d = IssuerAndSerial.DecodeFrom(c, d);
                if (!IssuerAndSerial.complete) {
                    return d;
                }
            } else if (Version.Value == 2) {
                d = SubjectKeyId.DecodeFrom(c, d);
                if (!SubjectKeyId.complete) {
                    return d;
                }
            }
            d = KeyEncryptionAlgorithm.DecodeFrom(c, d);
            if (!KeyEncryptionAlgorithm.complete) {
                return d;
            }
            d = EncryptedKey.DecodeFrom(c, d);
            if (!EncryptedKey.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    internal sealed class ContentTypeOid : Asn1ObjectId
    {
        public ContentTypeOid()
        {
        }
    }

    /// <summary>
    /// SET (tag 49) of RecipientInfo entries. Decoding creates a RecipientInfo for each element,
    /// and writing rejects any other child type with error 222.
    /// </summary>
    internal sealed class RecipientInfoSet : Asn1Constructed
    {
        public RecipientInfoSet()
        {
            expectedTag = 49;
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < children.GetCount(); e++) {
                if (!(children.Get(e) is RecipientInfo)) {
                    throw new PgpException(222, "Type validation error in RDNSequence.");
                }
                ((RecipientInfo)children.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new RecipientInfo();
        }
    }

    /// <summary>
    /// Encrypted content information: content-type OID, content encryption algorithm identifier,
    /// then the encrypted bytes as a BER octet string that may be split into chunks.
    /// </summary>
    internal sealed class EncryptedContentInfo : Asn1Sequence
    {
        /// <summary>
        /// Encrypted bytes. They are collected in memory, or passed to an IBufferSink when the sink
        /// constructor was used.
        /// </summary>
        internal BerOctetString Content;

        internal ContentTypeOid ContentType = new ContentTypeOid();

        internal ContentAlgorithmIdentifier ContentParameters = new ContentAlgorithmIdentifier();
        internal ContentTypeOid l { get { return ContentType; } }
        internal ContentAlgorithmIdentifier x { get { return ContentParameters; } }
        internal ContentAlgorithmIdentifier EncryptionAlgorithm { get { return ContentParameters; } }
        internal BerOctetString a { get { return Content; } }
        internal BerOctetString EncryptedData { get { return Content; } }
        public EncryptedContentInfo()
        {
            expectedTag = 48;
            Content = new BerOctetString();
            // The default constructor expects the encrypted bytes under tag 128, the primitive
            // context-specific [0].
            Content.SetExpectedTag(128);
        }

        public EncryptedContentInfo(IBufferSink c)
        {
            expectedTag = 48;
            Content = new BerOctetString(c);
            // With a sink the expected tag is 160, the constructed [0], whose chunks
            // BerOctetString forwards to the sink as they are read.
            Content.SetExpectedTag(160);
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            // Fields are written in the order DecodeContent reads them: content type, algorithm,
            // then encrypted content.
            ContentType.WriteTo(d);
            ContentParameters.WriteTo(d);
            Content.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = ContentType.DecodeFrom(c, d);
            if (!ContentType.complete) {
                return d;
            }
            d = ContentParameters.DecodeFrom(c, d);
            if (!ContentParameters.complete) {
                return d;
            }
            d = Content.DecodeFrom(c, d);
            if (!Content.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// Enveloped data: version, the set of recipient entries, then the encrypted content
    /// information.
    /// </summary>
    internal sealed class EnvelopedData : Asn1Sequence
    {
        /// <summary>
        /// Built by the constructor. The IBufferSink constructor passes its sink down, so the
        /// encrypted bytes stream to that sink rather than into memory.
        /// </summary>
        internal EncryptedContentInfo EncryptedContent;

        internal VersionNumber Version = new VersionNumber();

        internal RecipientInfoSet RecipientInfos = new RecipientInfoSet();
        public EnvelopedData()
        {
            expectedTag = 48;
            EncryptedContent = new EncryptedContentInfo();
        }

        public EnvelopedData(IBufferSink c)
        {
            expectedTag = 48;
            EncryptedContent = new EncryptedContentInfo(c);
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Version.WriteTo(d);
            RecipientInfos.WriteTo(d);
            EncryptedContent.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = Version.DecodeFrom(c, d);
            if (!Version.complete) {
                return d;
            }
            d = RecipientInfos.DecodeFrom(c, d);
            if (!RecipientInfos.complete) {
                return d;
            }
            d = EncryptedContent.DecodeFrom(c, d);
            if (!EncryptedContent.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// Explicit context-tagged wrapper, [0] by default, around one inner element. It decodes its
    /// own header, then delegates everything else to Inner.
    /// </summary>
    internal sealed class TaggedContent : Asn1Sequence
    {
        internal Asn1Sequence Inner;
        internal Asn1Sequence a { get { return Inner; } set { Inner = value; } }
        internal Asn1Sequence Value { get { return Inner; } set { Inner = value; } }
        public TaggedContent()
        {
            expectedTag = 160;
        }

        /// <summary>
        /// The tag is chosen by the caller. For example, ContentInfo uses 160 for its [0] body.
        /// </summary>
        public TaggedContent(int c)
        {
            expectedTag = c;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Inner.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        /// <summary>
        /// An already complete wrapper consumes nothing. Otherwise the base call reads this
        /// element's header, because DecodeContent is overridden to return its position unchanged.
        /// </summary>
        public override int DecodeFrom(byte[] c, int d)
        {
            if (complete) {
                return d;
            }
            d = base.DecodeFrom(c, d);
            // With no preset inner type, a generic Asn1Sequence is created on the first call and
            // kept for resumed calls.
            if (Inner == null) {
                Inner = new Asn1Sequence();
            }
            d = Inner.DecodeFrom(c, d);
            if (!Inner.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }

        /// <summary>
        /// Same as DecodeFrom, but the caller supplies the inner object. It is used only when Inner
        /// is still null, so an inner object from an earlier call keeps its partial state.
        /// </summary>
        public int DecodeInto(byte[] c, int d, Asn1Sequence e)
        {
            d = base.DecodeFrom(c, d);
            if (Inner == null) {
                Inner = e;
            }
            d = Inner.DecodeFrom(c, d);
            if (!Inner.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }

        /// <summary>
        /// Consumes no content. All content is decoded by Inner in DecodeFrom or DecodeInto.
        /// </summary>
        protected internal override int DecodeContent(byte[] c, int d)
        {
            return d;
        }
    }

    /// <summary>
    /// OCTET STRING (tag 4) that accepts primitive, constructed definite-length and constructed
    /// indefinite-length encodings. Chunk contents are joined in memory or written to an
    /// IBufferSink.
    /// </summary>
    internal sealed class BerOctetString : Asn1OctetString
    {
        /// <summary>
        /// Optional destination for the content bytes. While it is set, content is not filled from
        /// the input.
        /// </summary>
        internal IBufferSink Chunks;

        /// <summary>
        /// Number of bytes of a primitive definite-length string already passed to Chunks during
        /// partial decodes. It lets a later call write only the rest.
        /// </summary>
        internal int ChunkOffset;
        public BerOctetString()
        {
            expectedTag = 4;
        }

        public BerOctetString(IBufferSink c)
        {
            expectedTag = 4;
            Chunks = c;
            ChunkOffset = 0;
        }
        public override void WriteTo(BerCodec c)
        {
            // An empty value is written as a constructed header (tag 4 with bit 32 set) in
            // indefinite-length mode, with no chunks.
            if (content.Length == 0) {
                BerCodec d = new BerCodec();
                d.SetDefiniteLengthMode(false);
                d.SetPendingTag(expectedTag | 32);
                c.WriteEncodedPart(d.EncodeToPart());
                return;
            }
            base.WriteTo(c);
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // Indefinite length: each chunk header is parsed in turn, and its bytes are added
            // until DecodeHeader marks the string complete.
            if (indefinite) {
                while (!complete) {
                    // headerParsed is cleared so DecodeHeader parses the next chunk header instead
                    // of treating this one as already read.
                    headerParsed = false;
                    int e = DecodeHeader(c, d);
                    // DecodeHeader sets indefinite from the chunk header, which is definite, so
                    // the outer indefinite state is restored for the loop.
                    indefinite = true;
                    if (complete) {
                        break;
                    }
                    if (!headerParsed) {
                        headerParsed = true;
                        return d;
                    }
                    if (complete) {
                        break;
                    }
                    // A chunk is consumed only when its header tag is positive and at least one
                    // byte lies beyond its content in the buffer. Otherwise the method returns the
                    // chunk's start, so that header is read again on the next call.
                    if (tag > 0 && e + contentLength < c.Length) {
                        if (Chunks != null) {
                            Chunks.Write(c, e, contentLength);
                        } else {
                            // In-memory mode grows content by copying it into an array large
                            // enough for the new chunk. For example, 100 held bytes plus a 50-byte
                            // chunk give a 150-byte array.
                            byte[] f = StringHelper.Copy(content);
                            content = new byte[f.Length + contentLength];
                            SystemUtils.CopyElements(f, 0, content, 0, f.Length);
                            SystemUtils.CopyElements(c, e, content, f.Length, contentLength);
                        }
                        // The position moves past the chunk content, ready for the next chunk
                        // header or the end marker.
                        d = e + contentLength;
                    } else {
                        return d;
                    }
                }
            } else if (headerParsed && d + contentLength <= c.Length) {
                // Bit 32 set on a definite-length string means constructed: chunk headers are
                // parsed until the string's end i.
                if ((tag & 32) == 32) {
                    int i = d + contentLength;
                    while (!complete && d < i) {
                        headerParsed = false;
                        int k = DecodeHeader(c, d);
                        // Parsing stops if a header runs past the string's end or marks
                        // completion.
                        if (complete || k > i) {
                            break;
                        }
                        if (!headerParsed) {
                            headerParsed = true;
                            break;
                        }
                        // Parsing also stops when the chunk tag is not positive or its content
                        // would run past the end of the buffer.
                        if (tag <= 0 || k + contentLength > c.Length) {
                            break;
                        }
                        if (Chunks != null) {
                            Chunks.Write(c, k, contentLength);
                        } else {
                            byte[] n = StringHelper.Copy(content);
                            content = new byte[n.Length + contentLength];
                            SystemUtils.CopyElements(n, 0, content, 0, n.Length);
                            SystemUtils.CopyElements(c, k, content, n.Length, contentLength);
                        }
                        d = k + contentLength;
                    }
                    // The string is marked complete and the position jumps to i whichever way the
                    // loop ended, so this method itself reads nothing more of the string.
                    complete = true;
                    return i;
                }
                // Primitive string fully present: the bytes go to the sink or are copied into
                // content in one step.
                if (Chunks != null) {
                    Chunks.Write(c, d, contentLength);
                } else {
                    content = StringHelper.CopyRange(c, d, contentLength);
                }
                d += contentLength;
            } else if (headerParsed && Chunks != null) {
                // Primitive string only partly in the buffer, with a sink: whatever is available
                // is written now. For example, with contentLength 100 and 40 bytes left, 40 are
                // written, ChunkOffset becomes 40, and the method returns to wait for the other
                // 60.
                int o = System.Math.Min(contentLength - ChunkOffset, c.Length - d);
                Chunks.Write(c, d, o);
                d += o;
                ChunkOffset += o;
                // The end of the string is handled only once ChunkOffset reaches contentLength.
                if (ChunkOffset < contentLength) {
                    return d;
                }
            } else {
                // Without a parsed header, or with a partial string and no sink, nothing is
                // consumed until more input arrives.
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// ContentInfo: a content-type OID followed by an optional [0] body. The inner structure used
    /// for the body is chosen from that OID.
    /// </summary>
    internal sealed class ContentInfo : Asn1Sequence
    {
        public const int UnrecognizedContentTypeError = 224;

        /// <summary>
        /// Passed to each body type that accepts one, so large payloads can go to the sink during
        /// decoding.
        /// </summary>
        private IBufferSink bufferSink;
        internal ContentTypeOid ContentType = new ContentTypeOid();

        internal TaggedContent Body = new TaggedContent(160);
        public ContentInfo()
        {
            expectedTag = 48;
        }

        public ContentInfo(IBufferSink c)
        {
            bufferSink = c;
            expectedTag = 48;
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            ContentType.WriteTo(d);
            if (Body.IsIncludeHeader()) {
                Body.WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = ContentType.DecodeFrom(c, d);
            if (!ContentType.complete) {
                return d;
            }
            // e is the OID's full encoded size. Under definite length it is compared with
            // contentLength to see whether a body follows; for example, an 11-byte OID in 11 bytes
            // of content means no body.
            int e = ContentType.headerLength + ContentType.contentLength;
            if (indefinite) {
                // Two bytes are needed to test for the indefinite-length end marker. With fewer,
                // the method returns and waits.
                if (d + 1 >= c.Length) {
                    return d;
                }
                // Two zero bytes right after the OID mean the ContentInfo ends with no body, so
                // the body is marked absent.
                if (ReadByte(c, d) == 0 && ReadByte(c, d + 1) == 0) {
                    Body.SetIncludeHeader(false);
                }
            } else if (e >= contentLength) {
                Body.SetIncludeHeader(false);
            }
            if (Body.IsIncludeHeader()) {
                // Dispatch on content type: enveloped data, signed data, plain data (as a BER
                // octet string), an S/MIME content type, encrypted data, or the PKIX OID, each
                // with its own inner class.
                if (ContentType.objectId.Equals("1.2.840.113549.1.7.3")) {
                    d = Body.DecodeInto(c, d, new EnvelopedData(bufferSink));
                } else if (ContentType.objectId.Equals("1.2.840.113549.1.7.2")) {
                    d = Body.DecodeInto(c, d, new SignedDataContent(bufferSink));
                } else if (ContentType.objectId.Equals("1.2.840.113549.1.7.1")) {
                    d = Body.DecodeInto(c, d, new BerOctetString(bufferSink));
                } else if (ContentType.objectId.Equals("1.2.840.113549.1.9.16.1.9")) {
                    d = Body.DecodeInto(c, d, new ContentEnvelope(bufferSink));
                } else if (ContentType.objectId.Equals("1.2.840.113549.1.7.6")) {
                    d = Body.DecodeInto(c, d, new VersionAndKey());
                } else if (ContentType.objectId.Equals("1.3.6.1.5.5.7.12.3")) {
                    d = Body.DecodeInto(c, d, new RawOctetString());
                } else {
                    // A body with any other content-type OID throws error 224. A ContentInfo with
                    // no body never reaches this check.
                    throw new PgpException(UnrecognizedContentTypeError, "Unrecognized Content-Type object identifier " + ContentType.objectId);
                }
            }
            // An incomplete body returns the position reached. A body marked absent goes straight
            // to the end of the structure.
            if (Body.IsIncludeHeader() && !Body.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// SEQUENCE that holds a list of SignedCertificateBody items. It decodes them one after another
    /// and writes them back in list order.
    /// </summary>
    internal sealed class AttributeCollection : Asn1Sequence
    {
        internal ObjectList Attributes = new ObjectList();

        public AttributeCollection()
        {
            expectedTag = 48;
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            // The loop runs until the position reaches the end of the whole buffer c, not this
            // sequence's content length. The buffer is therefore expected to end where these items
            // end.
            while (d < c.Length) {
                SignedCertificateBody e = new SignedCertificateBody();
                d = e.DecodeFrom(c, d);
                if (!e.complete) {
                    return d;
                }
                Attributes.Add(e);
            }
            d = SkipEndOfContents(c, d);
            return d;
        }

        /// <summary>
        /// Every list entry is cast to SignedCertificateBody, so adding any other type to
        /// Attributes makes this cast throw.
        /// </summary>
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            for (int e = 0; e < Attributes.GetCount(); e++) {
                ((SignedCertificateBody)Attributes.Get(e)).WriteTo(d);
            }
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }
    }

    /// <summary>
    /// RSA public key as a SEQUENCE of modulus and public exponent integers. Decoding and writing
    /// both use that order.
    /// </summary>
    internal sealed class RsaPublicKey : Asn1Sequence
    {
        internal Asn1BigInteger Modulus = new Asn1BigInteger();

        internal Asn1BigInteger PublicExponent = new Asn1BigInteger();
        public RsaPublicKey()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Modulus.WriteTo(d);
            PublicExponent.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }
        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = Modulus.DecodeFrom(c, d);
            if (!Modulus.complete) {
                return d;
            }
            d = PublicExponent.DecodeFrom(c, d);
            if (!PublicExponent.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// Builds an EC SubjectPublicKeyInfo for output from a curve OID and raw point bytes. This
    /// class has no decoding logic of its own.
    /// </summary>
    internal sealed class EcPublicKeyInfo : Asn1Sequence
    {
        internal string CurveOid;

        internal byte[] PublicPoint;
        public EcPublicKeyInfo()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            // Inner algorithm identifier: the EC public key OID followed by CurveOid as its
            // parameter.
            d.SetSequenceTag();
            d.WriteObjectId("1.2.840.10045.2.1");
            d.WriteObjectId(CurveOid);
            BerCodec e = new BerCodec();
            e.SetSequenceTag();
            e.WriteEncodedPart(d.EncodeToPart());
            // The point is written as a BIT STRING (tag 3) after the algorithm identifier, and e
            // wraps both in the outer SEQUENCE.
            e.WriteUnsignedBytes(PublicPoint, 3);
            c.WriteEncodedPart(e.EncodeToPart());
        }
    }

    /// <summary>
    /// Builds a SubjectPublicKeyInfo for output whose algorithm identifier holds only AlgorithmOid,
    /// with no parameters, followed by KeyBits as a BIT STRING.
    /// </summary>
    internal sealed class AlgorithmBitString : Asn1Sequence
    {
        internal string AlgorithmOid;

        internal byte[] KeyBits;
        public AlgorithmBitString()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            // The nested Begin/End calls must pair up: the inner pair encloses the OID alone, and
            // the outer pair also encloses the bit string.
            d.BeginSequence();
            d.BeginSequence();
            d.WriteObjectId(AlgorithmOid);
            d.EndSequence();
            d.WriteUnsignedBytes(KeyBits, 3);
            d.EndSequence();
            c.WriteEncodedPart(d.EncodeToPart());
        }
    }

    /// <summary>
    /// SEQUENCE of two Asn1Time values, decoded and written in the order First then Second. l and D
    /// return the same objects.
    /// </summary>
    internal sealed class IntegerPair2 : Asn1Sequence
    {
        internal Asn1Time First = new Asn1Time();

        internal Asn1Time Second = new Asn1Time();
        internal Asn1Time l { get { return First; } }
        internal Asn1Time D { get { return Second; } }
        public IntegerPair2()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            First.WriteTo(d);
            Second.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = First.DecodeFrom(c, d);
            if (!First.complete) {
                return d;
            }
            d = Second.DecodeFrom(c, d);
            if (!Second.complete) {
                return d;
            }
            d = SkipEndOfContents(c, d);
            return d;
        }
    }

    /// <summary>
    /// SubjectPublicKeyInfo: algorithm identifier plus public key bit string. After decoding,
    /// PublicKey holds a parsed or wrapped form chosen by the algorithm OID.
    /// </summary>
    internal sealed class SubjectPublicKeyInfo : Asn1Sequence
    {
        public const int KeyFormatError = 225;
        /// <summary>
        /// Set only by DecodeContent. It is an RsaPublicKey for RSA, an Asn1BigInteger for DSA, and
        /// an Asn1BitString holding the key bytes for EC, Ed25519 and Ed448.
        /// </summary>
        internal Asn1Sequence PublicKey;

        internal AlgorithmIdentifier2 Algorithm = new AlgorithmIdentifier2();

        internal AlgorithmIdentifier2 l { get { return Algorithm; } set { Algorithm = value; } }

        internal Asn1BitString PublicKeyBits = new Asn1BitString();
        public SubjectPublicKeyInfo()
        {
            expectedTag = 48;
        }
        public override void WriteTo(BerCodec c)
        {
            BerCodec d = new BerCodec();
            Algorithm.WriteTo(d);
            PublicKeyBits.WriteTo(d);
            d.SetPendingTag(expectedTag);
            c.WriteEncodedPart(d.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] c, int d)
        {
            d = Algorithm.DecodeFrom(c, d);
            if (!Algorithm.complete) {
                return d;
            }
            d = PublicKeyBits.DecodeFrom(c, d);
            if (!PublicKeyBits.complete) {
                return d;
            }
            // The first content byte of a BIT STRING counts its unused trailing bits. Only
            // whole-byte keys, with a count of 0, are accepted.
            byte[] e = PublicKeyBits.content;
            if (e[0] != 0) {
                throw new PgpException(KeyFormatError, "Unrecognized public key format.");
            }
            // The unused-bits byte is dropped. For example, 271 content bytes leave a 270-byte
            // key.
            byte[] f = new byte[e.Length - 1];
            SystemUtils.CopyElements(e, 1, f, 0, f.Length);
            // The key bytes are parsed in a separate buffer starting at 0. The position returned
            // by that parse is not used, because d already stands after the bit string.
            if (Algorithm.Oid.objectId.Equals("1.2.840.113549.1.1.1")) {
                PublicKey = new RsaPublicKey();
                PublicKey.DecodeFrom(f, 0);
            } else if (Algorithm.Oid.objectId.Equals("1.2.840.10040.4.1")) {
                PublicKey = new Asn1BigInteger();
                PublicKey.DecodeFrom(f, 0);
            } else if (Algorithm.Oid.objectId.Equals("1.2.840.10045.2.1")) {
                // EC keys are wrapped without parsing, since the point bytes need no further
                // decoding here. Ed25519 and Ed448 are handled the same way below.
                PublicKey = new Asn1BitString(f);
            } else if (Algorithm.Oid.objectId.Equals("1.3.101.112") || Algorithm.Oid.objectId.Equals("1.3.101.113")) {
                PublicKey = new Asn1BitString(f);
            } else {
                throw new PgpException(KeyFormatError, "Unrecognized public key format (algorithm: " + Algorithm.Oid.objectId + ").");
            }
            // Any algorithm OID outside the five recognised ones has already thrown error 225, so
            // only a known key type reaches this line.
            d = SkipEndOfContents(c, d);
            return d;
        }
    }
}
