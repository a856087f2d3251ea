/*
 * Converts certificate and key data to and from ASN.1, PEM and text forms. The key encoders fill
 * BerCodec instances in a fixed field order and wrap the DER through StringHelper.PemEncode;
 * whether the label says private or public depends on which fields are present, not on the method
 * name. The extension helpers move data from attributes of type 1.2.840.113549.1.9.14 into an
 * ExtensionList, then into an ObjectList of RecordedData that FormatRequestedExtensions renders.
 * Subject alternative names travel through a comma-separated "kind:value" text form. The
 * SubjectPublicKeyInfo helpers derive a key size, an algorithm name and a provider key object, and
 * the remaining members map OIDs and usage flags to display text and read a file into memory.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed partial class CertificateEncoding
    {
        /// <summary>
        /// Maps a dotted OID string to a display name by exact, whole-string comparison against
        /// each listed value in turn, returning at the first match. For example,
        /// "1.2.840.113549.1.1.11" gives "RSA_SHA256RSA" and "1.2.3" comes back as "1.2.3". Because
        /// each test is a full Equals, "1.2.840.113549.1.1.11" never matches its prefix
        /// "1.2.840.113549.1.1.1". A null argument throws NullReferenceException at the first
        /// Equals call.
        /// </summary>
        public static string OidToName(string oid)
        {
            // Entries under the 1.2.840.113549 arc come first. No two listed strings are equal, so
            // their order does not change any result, but a duplicate added further down would be
            // unreachable behind the earlier entry.
            if (oid.Equals("1.2.840.113549"))
            {
                return "RSA";
            }
            if (oid.Equals("1.2.840.113549.1"))
            {
                return "PKCS";
            }
            if (oid.Equals("1.2.840.113549.2"))
            {
                return "RSA_HASH";
            }
            if (oid.Equals("1.2.840.113549.3"))
            {
                return "RSA_ENCRYPT";
            }
            if (oid.Equals("1.2.840.113549.1.1"))
            {
                return "PKCS_1";
            }
            if (oid.Equals("1.2.840.113549.1.2"))
            {
                return "PKCS_2";
            }
            if (oid.Equals("1.2.840.113549.1.3"))
            {
                return "PKCS_3";
            }
            if (oid.Equals("1.2.840.113549.1.4"))
            {
                return "PKCS_4";
            }
            if (oid.Equals("1.2.840.113549.1.5"))
            {
                return "PKCS_5";
            }
            if (oid.Equals("1.2.840.113549.1.6"))
            {
                return "PKCS_6";
            }
            if (oid.Equals("1.2.840.113549.1.7"))
            {
                return "PKCS_7";
            }
            if (oid.Equals("1.2.840.113549.1.8"))
            {
                return "PKCS_8";
            }
            if (oid.Equals("1.2.840.113549.1.9"))
            {
                return "PKCS_9";
            }
            if (oid.Equals("1.2.840.113549.1.10"))
            {
                return "PKCS_10";
            }
            if (oid.Equals("1.2.840.113549.1.12"))
            {
                return "PKCS_12";
            }
            if (oid.Equals("1.2.840.113549.2.2"))
            {
                return "RSA_MD2";
            }
            if (oid.Equals("1.2.840.113549.2.4"))
            {
                return "RSA_MD4";
            }
            if (oid.Equals("1.2.840.113549.2.5"))
            {
                return "RSA_MD5";
            }
            if (oid.Equals("1.2.840.113549.1.1.1"))
            {
                return "RSA_RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.2"))
            {
                return "RSA_MD2RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.3"))
            {
                return "RSA_MD4RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.4"))
            {
                return "RSA_MD5RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.5"))
            {
                return "RSA_SHA1RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.6"))
            {
                return "RSA_SETOAEP_RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.11"))
            {
                return "RSA_SHA256RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.12"))
            {
                return "RSA_SHA384RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.13"))
            {
                return "RSA_SHA512RSA";
            }
            if (oid.Equals("1.2.840.113549.1.1.14"))
            {
                return "RSA_SHA224RSA";
            }
            if (oid.Equals("1.2.840.113549.1.3.1"))
            {
                return "RSA_DH";
            }
            if (oid.Equals("1.2.840.113549.1.7.1"))
            {
                return "RSA_data";
            }
            if (oid.Equals("1.2.840.113549.1.7.2"))
            {
                return "RSA_signedData";
            }
            if (oid.Equals("1.2.840.113549.1.7.3"))
            {
                return "RSA_envelopedData";
            }
            if (oid.Equals("1.2.840.113549.1.7.4"))
            {
                return "RSA_signEnvData";
            }
            if (oid.Equals("1.2.840.113549.1.7.5"))
            {
                return "RSA_digestedData";
            }
            if (oid.Equals("1.2.840.113549.1.7.6"))
            {
                return "RSA_encryptedData";
            }
            if (oid.Equals("1.2.840.113549.1.9.1"))
            {
                return "RSA_emailAddr";
            }
            if (oid.Equals("1.2.840.113549.1.9.2"))
            {
                return "RSA_unstructName";
            }
            if (oid.Equals("1.2.840.113549.1.9.3"))
            {
                return "RSA_contentType";
            }
            if (oid.Equals("1.2.840.113549.1.9.4"))
            {
                return "RSA_messageDigest";
            }
            if (oid.Equals("1.2.840.113549.1.9.5"))
            {
                return "RSA_signingTime";
            }
            if (oid.Equals("1.2.840.113549.1.9.6"))
            {
                return "RSA_counterSign";
            }
            if (oid.Equals("1.2.840.113549.1.9.7"))
            {
                return "RSA_challengePwd";
            }
            if (oid.Equals("1.2.840.113549.1.9.8"))
            {
                return "RSA_unstructAddr";
            }
            if (oid.Equals("1.2.840.113549.1.9.9"))
            {
                return "RSA_extCertAttrs";
            }
            if (oid.Equals("1.2.840.113549.1.9.15"))
            {
                return "RSA_SMIMECapabilities";
            }
            if (oid.Equals("1.2.840.113549.1.9.15.1"))
            {
                return "RSA_preferSignedData";
            }
            if (oid.Equals("1.2.840.113549.3.2"))
            {
                return "RSA_RC2CBC";
            }
            if (oid.Equals("1.2.840.113549.3.4"))
            {
                return "RSA_RC4";
            }
            if (oid.Equals("1.2.840.113549.3.7"))
            {
                return "RSA_DES_EDE3_CBC";
            }
            if (oid.Equals("1.2.840.113549.3.9"))
            {
                return "RSA_RC5_CBCPad";
            }
            // The remaining groups cover the 1.2.840.10046, 1.2.840.10040, 2.16.840.1.101.3.4.3,
            // 2.5, 1.3.14 and 2.16.840.1.101.2.1 arcs. A new mapping can go anywhere as long as
            // its exact string is not already listed.
            if (oid.Equals("1.2.840.10046"))
            {
                return "ANSI_x942";
            }
            if (oid.Equals("1.2.840.10046.2.1"))
            {
                return "ANSI_x942_DH";
            }
            if (oid.Equals("1.2.840.10040"))
            {
                return "X957";
            }
            if (oid.Equals("1.2.840.10040.4.1"))
            {
                return "X957_DSA";
            }
            if (oid.Equals("1.2.840.10040.4.3"))
            {
                return "DATA_STRUCTURE";
            }
            if (oid.Equals("2.16.840.1.101.3.4.3.2"))
            {
                return "dsa-with-sha256";
            }
            if (oid.Equals("2.5"))
            {
                return "DS";
            }
            if (oid.Equals("2.5.8"))
            {
                return "DSALG";
            }
            if (oid.Equals("2.5.8.1"))
            {
                return "DSALG_CRPT";
            }
            if (oid.Equals("2.5.8.2"))
            {
                return "DSALG_HASH";
            }
            if (oid.Equals("2.5.8.3"))
            {
                return "DSALG_SIGN";
            }
            if (oid.Equals("2.5.8.1.1"))
            {
                return "DSALG_RSA";
            }
            if (oid.Equals("1.3.14"))
            {
                return "OIW";
            }
            if (oid.Equals("1.3.14.3.2"))
            {
                return "OIWSEC";
            }
            if (oid.Equals("1.3.14.3.2.2"))
            {
                return "OIWSEC_md4RSA";
            }
            if (oid.Equals("1.3.14.3.2.3"))
            {
                return "OIWSEC_md5RSA";
            }
            if (oid.Equals("1.3.14.3.2.4"))
            {
                return "OIWSEC_md4RSA2";
            }
            if (oid.Equals("1.3.14.3.2.6"))
            {
                return "OIWSEC_desECB";
            }
            if (oid.Equals("1.3.14.3.2.7"))
            {
                return "OIWSEC_desCBC";
            }
            if (oid.Equals("1.3.14.3.2.8"))
            {
                return "OIWSEC_desOFB";
            }
            if (oid.Equals("1.3.14.3.2.9"))
            {
                return "OIWSEC_desCFB";
            }
            if (oid.Equals("1.3.14.3.2.10"))
            {
                return "OIWSEC_desMAC";
            }
            if (oid.Equals("1.3.14.3.2.11"))
            {
                return "OIWSEC_rsaSign";
            }
            if (oid.Equals("1.3.14.3.2.12"))
            {
                return "OIWSEC_dsa";
            }
            if (oid.Equals("1.3.14.3.2.13"))
            {
                return "OIWSEC_shaDSA";
            }
            if (oid.Equals("1.3.14.3.2.14"))
            {
                return "OIWSEC_mdc2RSA";
            }
            if (oid.Equals("1.3.14.3.2.15"))
            {
                return "OIWSEC_shaRSA";
            }
            if (oid.Equals("1.3.14.3.2.16"))
            {
                return "OIWSEC_dhCommMod";
            }
            if (oid.Equals("1.3.14.3.2.17"))
            {
                return "OIWSEC_desEDE";
            }
            if (oid.Equals("1.3.14.3.2.18"))
            {
                return "OIWSEC_sha";
            }
            if (oid.Equals("1.3.14.3.2.19"))
            {
                return "OIWSEC_mdc2";
            }
            if (oid.Equals("1.3.14.3.2.20"))
            {
                return "OIWSEC_dsaComm";
            }
            if (oid.Equals("1.3.14.3.2.21"))
            {
                return "OIWSEC_dsaCommSHA";
            }
            if (oid.Equals("1.3.14.3.2.22"))
            {
                return "OIWSEC_rsaXchg";
            }
            if (oid.Equals("1.3.14.3.2.23"))
            {
                return "OIWSEC_keyHashSeal";
            }
            if (oid.Equals("1.3.14.3.2.24"))
            {
                return "OIWSEC_md2RSASign";
            }
            if (oid.Equals("1.3.14.3.2.25"))
            {
                return "OIWSEC_md5RSASign";
            }
            if (oid.Equals("1.3.14.3.2.26"))
            {
                return "OIWSEC_sha1";
            }
            if (oid.Equals("1.3.14.3.2.27"))
            {
                return "OIWSEC_dsaSHA1";
            }
            if (oid.Equals("1.3.14.3.2.28"))
            {
                return "OIWSEC_dsaCommSHA1";
            }
            if (oid.Equals("1.3.14.3.2.29"))
            {
                return "OIWSEC_sha1RSASign";
            }
            if (oid.Equals("1.3.14.7.2"))
            {
                return "OIWDIR";
            }
            if (oid.Equals("1.3.14.7.2.1"))
            {
                return "OIWDIR_CRPT";
            }
            if (oid.Equals("1.3.14.7.2.2"))
            {
                return "OIWDIR_HASH";
            }
            if (oid.Equals("1.3.14.7.2.3"))
            {
                return "OIWDIR_SIGN";
            }
            if (oid.Equals("1.3.14.7.2.2.1"))
            {
                return "OIWDIR_md2";
            }
            if (oid.Equals("1.3.14.7.2.3.1"))
            {
                return "OIWDIR_md2RSA";
            }
            if (oid.Equals("2.16.840.1.101.2.1"))
            {
                return "INFOSEC";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.1"))
            {
                return "INFOSEC_sdnsSignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.2"))
            {
                return "INFOSEC_mosaicSignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.3"))
            {
                return "INFOSEC_sdnsConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.4"))
            {
                return "INFOSEC_mosaicConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.5"))
            {
                return "INFOSEC_sdnsIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.6"))
            {
                return "INFOSEC_mosaicIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.7"))
            {
                return "INFOSEC_sdnsTokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.8"))
            {
                return "INFOSEC_mosaicTokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.9"))
            {
                return "INFOSEC_sdnsKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.10"))
            {
                return "INFOSEC_mosaicKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.11"))
            {
                return "INFOSEC_sdnsKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.12"))
            {
                return "INFOSEC_mosaicKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.13"))
            {
                return "INFOSEC_SuiteASignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.14"))
            {
                return "INFOSEC_SuiteAConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.15"))
            {
                return "INFOSEC_SuiteAIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.16"))
            {
                return "INFOSEC_SuiteATokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.17"))
            {
                return "INFOSEC_SuiteAKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.18"))
            {
                return "INFOSEC_SuiteAKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.19"))
            {
                return "INFOSEC_mosaicUpdatedSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.20"))
            {
                return "INFOSEC_mosaicKMandUpdSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.21"))
            {
                return "INFOSEC_mosaicUpdatedInteg";
            }
            // Nothing matched, so the caller gets its own input back. A caller can only tell that
            // no name was found by comparing the result with what it passed in.
            return oid;
        }

        /// <summary>
        /// Returns RSA key material as PEM text by asking RsaParametersToDer for PEM bytes and
        /// converting them to a string. The label follows the parameters, so input with no D and
        /// without both P and Q produces an "RSA PUBLIC KEY" block.
        /// </summary>
        public static string RsaPrivateKeyPem(RSAParameters parameters)
        {
            return StringHelper.ToAsciiString(RsaParametersToDer(parameters, true));
        }

        /// <summary>
        /// Builds one DER SEQUENCE of INTEGERs from the RSA fields. For private material it writes
        /// a leading version INTEGER 0, then Modulus, Exponent, D, P, Q, DP, DQ and InverseQ in
        /// that fixed order. Null or empty fields are skipped rather than encoded, so each later
        /// integer moves up a position when one is missing, and readers depend on this order.
        /// </summary>
        public static byte[] RsaParametersToDer(RSAParameters parameters, bool asPem)
        {
            BerCodec codec = new BerCodec();
            codec.SetSequenceTag();
            // The && binds tighter than ||, so this reads: D present, OR (P present AND Q
            // present). A P without Q and without D counts as public.
            bool isPrivate = parameters.D != null && parameters.D.Length != 0 || parameters.P != null && parameters.P.Length != 0 && (parameters.Q != null && parameters.Q.Length != 0);
            if (isPrivate)
            {
                // The version integer has to come before the modulus. It is what makes the first
                // element of the private layout differ from the public layout, whose first element
                // is the modulus itself.
                codec.WriteInteger(0);
            }
            if (parameters.Modulus != null && parameters.Modulus.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.Modulus);
            }
            if (parameters.Exponent != null && parameters.Exponent.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.Exponent);
            }
            if (parameters.D != null && parameters.D.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.D);
            }
            if (parameters.P != null && parameters.P.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.P);
            }
            if (parameters.Q != null && parameters.Q.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.Q);
            }
            if (parameters.DP != null && parameters.DP.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.DP);
            }
            if (parameters.DQ != null && parameters.DQ.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.DQ);
            }
            if (parameters.InverseQ != null && parameters.InverseQ.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.InverseQ);
            }
            if (asPem)
            {
                // With asPem set, callers get PEM-wrapped bytes rather than a string, labelled
                // "RSA PRIVATE KEY" or "RSA PUBLIC KEY". RsaPrivateKeyPem is what turns those
                // bytes into text.
                return StringHelper.PemEncode(codec.GetEncodedBytes(), "RSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY");
            }
            return codec.GetEncodedBytes();
        }

        /// <summary>
        /// Same as RsaPrivateKeyPem, for DSA. The label depends only on whether X is set, so
        /// parameters without X give a "DSA PUBLIC KEY" block.
        /// </summary>
        public static string DsaPrivateKeyPem(DSAParameters parameters)
        {
            return StringHelper.ToAsciiString(DsaParametersToDer(parameters, true));
        }

        /// <summary>
        /// Encodes the DSA fields as one DER SEQUENCE of INTEGERs in the order P, Q, G, Y, X. A
        /// version INTEGER 0 comes first when X is present, and null or empty fields are left out.
        /// asPem chooses between the raw DER and a PEM block labelled "DSA PRIVATE KEY" or "DSA
        /// PUBLIC KEY".
        /// </summary>
        public static byte[] DsaParametersToDer(DSAParameters parameters, bool asPem)
        {
            BerCodec codec = new BerCodec();
            codec.SetSequenceTag();
            bool isPrivate = parameters.X != null && parameters.X.Length != 0;
            if (isPrivate)
            {
                codec.WriteInteger(0);
            }
            if (parameters.P != null && parameters.P.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.P);
            }
            if (parameters.Q != null && parameters.Q.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.Q);
            }
            if (parameters.G != null && parameters.G.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.G);
            }
            if (parameters.Y != null && parameters.Y.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.Y);
            }
            if (parameters.X != null && parameters.X.Length != 0)
            {
                codec.WriteIntegerBytes(parameters.X);
            }
            if (asPem)
            {
                return StringHelper.PemEncode(codec.GetEncodedBytes(), "DSA " + (isPrivate ? "PRIVATE" : "PUBLIC") + " KEY");
            }
            return codec.GetEncodedBytes();
        }

        /// <summary>
        /// Wraps the inner encoding from RsaParametersToDer in an outer SEQUENCE with an
        /// rsaEncryption AlgorithmIdentifier. Private material becomes version 0, the algorithm,
        /// then the inner DER as an OCTET STRING, labelled "PRIVATE KEY". Public material becomes
        /// the algorithm, then the inner DER as a BIT STRING, labelled "PUBLIC KEY". Which form is
        /// produced depends on the parameters, not on the method name.
        /// </summary>
        public static string RsaPublicKeyPem(RSAParameters parameters)
        {
            BerCodec codec = new BerCodec();
            codec.SetSequenceTag();
            // Uses the same private test as RsaParametersToDer, so the outer wrapper and the inner
            // encoding agree on which layout is in use.
            bool isPrivate = parameters.D != null && parameters.D.Length != 0 || parameters.P != null && parameters.P.Length != 0 && (parameters.Q != null && parameters.Q.Length != 0);
            // The inner DER is built in its own codec, so computing it before the version write
            // has no effect on the outer byte order.
            byte[] keyDer = RsaParametersToDer(parameters, false);
            if (isPrivate)
            {
                codec.WriteInteger(0);
            }
            BerCodec algorithm = new BerCodec();
            // The NULL written after the OID fills the parameters position of the
            // AlgorithmIdentifier. The DSA and EC encoders put real parameters in the same
            // position.
            algorithm.SetSequenceTag();
            algorithm.WriteObjectId("1.2.840.113549.1.1.1");
            algorithm.WriteNull();
            codec.WriteBuffer(algorithm);
            if (isPrivate)
            {
                // Tag 4 is the universal OCTET STRING type and tag 3, used in the else branch, is
                // the universal BIT STRING type.
                codec.WriteBytesWithTag(keyDer, 4);
            }
            else
            {
                codec.WriteUnsignedBytes(keyDer, 3);
            }
            return StringHelper.ToAsciiString(StringHelper.PemEncode(codec.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
        }

        /// <summary>
        /// DSA counterpart of RsaPublicKeyPem. The AlgorithmIdentifier carries OID
        /// 1.2.840.10040.4.1 plus a SEQUENCE of P, Q and G. The key value is either X as an INTEGER
        /// inside an OCTET STRING (private, after version 0, "PRIVATE KEY") or Y as an INTEGER
        /// inside a BIT STRING ("PUBLIC KEY"). Unlike DsaParametersToDer, P, Q and G are written
        /// without a presence check, so all three are expected to be set.
        /// </summary>
        public static string DsaPublicKeyPem(DSAParameters parameters)
        {
            BerCodec codec = new BerCodec();
            codec.SetSequenceTag();
            bool isPrivate = parameters.X != null && parameters.X.Length != 0;
            if (isPrivate)
            {
                codec.WriteInteger(0);
            }
            BerCodec algorithm = new BerCodec();
            algorithm.SetSequenceTag();
            algorithm.WriteObjectId("1.2.840.10040.4.1");
            BerCodec domain = new BerCodec();
            domain.SetSequenceTag();
            domain.WriteIntegerBytes(parameters.P);
            domain.WriteIntegerBytes(parameters.Q);
            domain.WriteIntegerBytes(parameters.G);
            algorithm.WriteBuffer(domain);
            codec.WriteBuffer(algorithm);
            if (isPrivate)
            {
                // The private value is first encoded as a standalone INTEGER, and only those
                // finished bytes go inside the OCTET STRING, so one complete DER element is nested
                // inside another. The public Y below is nested the same way inside the BIT STRING.
                BerCodec privateValue = new BerCodec();
                privateValue.WriteIntegerBytes(parameters.X);
                codec.WriteBytesWithTag(privateValue.GetEncodedBytes(), 4);
            }
            else
            {
                BerCodec publicValue = new BerCodec();
                publicValue.WriteIntegerBytes(parameters.Y);
                codec.WriteUnsignedBytes(publicValue.GetEncodedBytes(), 3);
            }
            return StringHelper.ToAsciiString(StringHelper.PemEncode(codec.GetEncodedBytes(), isPrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
        }

        /// <summary>
        /// Encodes an elliptic-curve key as PEM and returns an empty string for any curve id it
        /// does not handle. With publicOnly false and a non-empty PrivateKey it emits a private-key
        /// structure labelled "PRIVATE KEY". Otherwise it emits a SubjectPublicKeyInfo labelled
        /// "PUBLIC KEY", built from PublicX and PublicY. Either way the AlgorithmIdentifier holds
        /// CngEcdsa.EcPublicKeyOid followed by the curve OID.
        /// </summary>
        public static string EcPublicKeyPem(CertificateKey key, bool publicOnly)
        {
            // This filter lists exactly the ids handled by the branch chain below. Once past it,
            // one branch always sets the curve OID and the coordinate length, so a new curve has
            // to be added in both places.
            if (key.CurveId != 0 && key.CurveId != 1 && key.CurveId != 2 && key.CurveId != Secp256k1CurveId && key.CurveId != 9 && key.CurveId != 8 && key.CurveId != 7)
            {
                return "";
            }
            bool includePrivate = !publicOnly && (key.PrivateKey != null && key.PrivateKey.Length != 0);
            BerCodec codec = new BerCodec();
            // Starting value only; each accepted curve id overwrites it in the branch chain below.
            int coordinateLength = 32;
            codec.BeginSequence();
            if (includePrivate)
            {
                codec.WriteInteger(0);
            }
            codec.BeginSequence();
            codec.WriteObjectId(CngEcdsa.EcPublicKeyOid);
            // The coordinate length is the byte size PadLeft brings each of X and Y up to. For the
            // P521Oid branch it is 66, so the point built below is 1 + 66 + 66 = 133 bytes.
            if (key.CurveId == 0)
            {
                codec.WriteObjectId(CertificateKey.P256Oid);
                coordinateLength = 32;
            }
            else if (key.CurveId == 1)
            {
                codec.WriteObjectId(CertificateKey.P384Oid);
                coordinateLength = 48;
            }
            else if (key.CurveId == 2)
            {
                codec.WriteObjectId(CertificateKey.P521Oid);
                coordinateLength = 66;
            }
            else if (key.CurveId == Secp256k1CurveId)
            {
                codec.WriteObjectId(CertificateKey.Secp256k1Oid);
                coordinateLength = 32;
            }
            else if (key.CurveId == 9)
            {
                codec.WriteObjectId(CertificateKey.P224Oid);
                coordinateLength = 28;
            }
            else if (key.CurveId == 8)
            {
                codec.WriteObjectId(CertificateKey.P192Oid);
                coordinateLength = 24;
            }
            else if (key.CurveId == 7)
            {
                codec.WriteObjectId(CertificateKey.P160Oid);
                coordinateLength = 20;
            }
            codec.EndSequence();
            // The private form nests, inside an OCTET STRING, a SEQUENCE of version INTEGER 1 and
            // the raw private scalar as an OCTET STRING. When both coordinates are set it also
            // adds the public point as a BIT STRING inside constructed context tag 161. Without
            // both coordinates the public point is left out rather than encoded empty.
            if (includePrivate)
            {
                codec.BeginConstructed(4);
                codec.BeginSequence();
                codec.WriteInteger(1);
                codec.WriteTaggedBytes(key.PrivateKey, 4);
                if (key.PublicX != null && key.PublicX.Length != 0 && key.PublicY != null && key.PublicY.Length != 0)
                {
                    // Uncompressed point layout: byte 4, then X, then Y. Each coordinate is
                    // left-padded to coordinateLength, so a shorter stored value keeps its place
                    // and the halves can be split again by position.
                    ByteBuffer2 point = new ByteBuffer2();
                    point.AppendByte(4);
                    point.Append(CertificateKey.PadLeft(key.PublicX, coordinateLength));
                    point.Append(CertificateKey.PadLeft(key.PublicY, coordinateLength));
                    codec.BeginConstructed(161);
                    codec.WriteUnsignedBytes(point.ToArray(), 3);
                    codec.EndConstructed();
                }
                codec.EndSequence();
                codec.EndConstructed();
            }
            else
            {
                // The public form puts the same uncompressed point directly in the
                // SubjectPublicKeyInfo BIT STRING. PublicX and PublicY are used here without a
                // presence check.
                ByteBuffer2 point = new ByteBuffer2();
                point.AppendByte(4);
                point.Append(CertificateKey.PadLeft(key.PublicX, coordinateLength));
                point.Append(CertificateKey.PadLeft(key.PublicY, coordinateLength));
                codec.WriteUnsignedBytes(point.ToArray(), 3);
            }
            codec.EndSequence();
            return StringHelper.ToAsciiString(StringHelper.PemEncode(codec.GetEncodedBytes(), includePrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
        }

        /// <summary>
        /// Encodes an Ed25519 or Ed448 key as PEM and returns an empty string for any other key.
        /// The algorithm OID comes from key.GetAlgorithmOid() and has no parameters. The private
        /// form places the private bytes in an OCTET STRING nested in another OCTET STRING and,
        /// when a public key exists, appends it under tag 129. The public form puts EdPublicKey in
        /// a BIT STRING.
        /// </summary>
        public static string EdPublicKeyPem(CertificateKey key, bool publicOnly)
        {
            if (!key.IsEd25519() && !key.IsEd448())
            {
                return "";
            }
            bool includePrivate = !publicOnly && (key.EdPrivateKey != null && key.EdPrivateKey.Length != 0);
            bool hasPublic = key.EdPublicKey != null && key.EdPublicKey.Length != 0;
            BerCodec codec = new BerCodec();
            codec.BeginSequence();
            if (includePrivate)
            {
                // The version is 1 only when the public key will be appended after the private
                // key, and 0 when only the private key is written. This tells a reader whether a
                // trailing public element can follow.
                codec.WriteInteger(hasPublic ? 1 : 0);
            }
            codec.BeginSequence();
            codec.WriteObjectId(key.GetAlgorithmOid());
            codec.EndSequence();
            if (includePrivate)
            {
                codec.BeginConstructed(4);
                codec.WriteTaggedBytes(key.EdPrivateKey, 4);
                codec.EndConstructed();
                if (hasPublic)
                {
                    // 129 is the context-specific class bit (128) plus tag number 1, written as a
                    // primitive element.
                    codec.WriteTaggedBytes(key.EdPublicKey, 129);
                }
            }
            else
            {
                // On this path EdPublicKey is written without a presence check, so a public-only
                // call needs it to be set.
                codec.WriteUnsignedBytes(key.EdPublicKey, 3);
            }
            codec.EndSequence();
            return StringHelper.ToAsciiString(StringHelper.PemEncode(codec.GetEncodedBytes(), includePrivate ? "PRIVATE KEY" : "PUBLIC KEY"));
        }

        /// <summary>
        /// Parses a comma-separated list of "kind:value" entries into a GeneralNameList, tagging
        /// each GeneralName from its kind. The kind is lower-cased with the invariant culture and
        /// matched by prefix: "DNS:x" becomes tag 2 | 128 = 130 with value "x", and a kind of
        /// "emailAddress" matches "email". The value is everything after the first colon, kept
        /// verbatim. An entry with no colon or a leading colon throws PgpException, as does a kind
        /// outside email, uri, dns, rid and ip.
        /// </summary>
        public static GeneralNameList ParseSubjectAltNames(string names)
        {
            GeneralNameList list = new GeneralNameList();
            foreach (string entry in StringHelper.Split(names, ","))
            {
                int colon = entry.IndexOf(':');
                if (colon <= 0 || colon >= entry.Length)
                {
                    throw new PgpException("Bad format in SubjectAltNames");
                }
                string kind = StringHelper.Substring(entry, 0, colon).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                string value = StringHelper.SubstringFrom(entry, colon + 1);
                int tag = 0;
                Asn1Sequence name = new GeneralName { Value = value };
                // No listed prefix is a prefix of another, so the order of these tests matters
                // only if a new kind is added that overlaps an existing one.
                if (kind.StartsWith("email", System.StringComparison.Ordinal))
                {
                    tag = 1;
                }
                else if (kind.StartsWith("uri", System.StringComparison.Ordinal))
                {
                    tag = 6;
                }
                else if (kind.StartsWith("dns", System.StringComparison.Ordinal))
                {
                    tag = 2;
                }
                else if (kind.StartsWith("rid", System.StringComparison.Ordinal))
                {
                    tag = 8;
                }
                else if (kind.StartsWith("ip", System.StringComparison.Ordinal))
                {
                    tag = 7;
                }
                else
                {
                    throw new PgpException(kind + " not supported.");
                }
                // OR-ing in 128 sets the context-specific class bit on top of the tag number
                // chosen above.
                name.SetExpectedTag(tag | 128);
                list.AddChild(name);
            }
            return list;
        }

        /// <summary>
        /// Decodes a DER GeneralNames value into the comma-separated "kind:value" text that
        /// ParseSubjectAltNames reads. It also emits "dirname:" for tag 4, which the parser
        /// rejects. Names with a null Value are skipped without a separator, tag 0 writes the value
        /// with no prefix, and any other unlisted tag throws PgpException. An empty list gives "".
        /// </summary>
        public static string FormatSubjectAltNames(byte[] encoded)
        {
            GeneralNameList list = new GeneralNameList();
            list.DecodeComplete(encoded);
            string result = "";
            for (int index = 0; index < list.ChildCount(); index++)
            {
                GeneralName name = (GeneralName)list.GetChild(index);
                if (name.Value != null)
                {
                    // The comma goes in before the prefix, and only when something is already in
                    // the result, so there is never a leading or trailing separator.
                    if (result.Length > 0)
                    {
                        result += ",";
                    }
                    switch (name.TagNumber)
                    {
                        case 1:
                            result += "email:";
                            break;
                        case 2:
                            result += "dns:";
                            break;
                        case 4:
                            result += "dirname:";
                            break;
                        case 6:
                            result += "uri:";
                            break;
                        case 7:
                            result += "ip:";
                            break;
                        case 8:
                            result += "rid:";
                            break;
                        case 0:
                            break;
                        default:
                            throw new PgpException("SubjectAltName type is not supported.");
                    }
                    result += name.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an attribute of type 1.2.840.113549.1.9.14, the same OID that
        /// ParseCertificateExtensions and FormatCertificateExtensions look for. Its value content
        /// is the DER of the parsed names, and any format error from ParseSubjectAltNames
        /// propagates unchanged.
        /// </summary>
        public static Attribute CreateSubjectAltNameExtension(string names)
        {
            GeneralNameList list = ParseSubjectAltNames(names);
            return new Attribute { AttributeType = { objectId = "1.2.840.113549.1.9.14" }, Values = { content = list.GetEncoded() } };
        }

        /// <summary>
        /// Returns the integer's bit length rounded up to a whole number of bytes, expressed in
        /// bits. A 2047-bit value gives (2047 + 7) / 8 * 8 = 2048, and a 2049-bit value gives 2056.
        /// </summary>
        public static int KeySizeBitsFromDer(byte[] value)
        {
            return (new BigIntegerValue(value).BitLength() + 7) / 8 * 8;
        }

        /// <summary>
        /// Chooses what to measure from the concrete key type: the modulus for an RsaPublicKey, the
        /// integer itself for an Asn1BigInteger, and the raw content for an Asn1BitString. Any
        /// other type gives 0. A bit-string key is measured as one big integer, so the result
        /// follows the length and leading bits of its encoded bytes.
        /// </summary>
        public static int KeySizeBits(SubjectPublicKeyInfo info)
        {
            Asn1Sequence key = info.PublicKey;
            if (key is RsaPublicKey rsaKey)
            {
                return KeySizeBitsFromDer(rsaKey.Modulus.content);
            }
            if (key is Asn1BigInteger integerKey)
            {
                return KeySizeBitsFromDer(integerKey.content);
            }
            if (key is Asn1BitString bitStringKey)
            {
                return KeySizeBitsFromDer(bitStringKey.content);
            }
            return 0;
        }

        /// <summary>
        /// Names the key algorithm from the AlgorithmIdentifier OID: RSA, DSA, EC public key, or
        /// either of the two EdDSA OIDs, which both map to "EdDSA". Any other OID gives an empty
        /// string rather than an exception.
        /// </summary>
        public static string KeyAlgorithmName(SubjectPublicKeyInfo info)
        {
            string oid = info.Algorithm.AlgorithmOid.objectId;
            if (oid.Equals("1.2.840.113549.1.1.1"))
            {
                return "RSA_RSA";
            }
            if (oid.Equals("1.2.840.10040.4.1"))
            {
                return "X957_DSA";
            }
            if (oid.Equals("1.2.840.10045.2.1"))
            {
                return "IdEcPublicKey";
            }
            if (oid.Equals("1.3.101.112") || oid.Equals("1.3.101.113"))
            {
                return "EdDSA";
            }
            return "";
        }

        /// <summary>
        /// Returns a key factory for the algorithm, using the "BCFIPS" provider when CryptoProvider
        /// reports FIPS mode active and the default lookup otherwise. An exception from either path
        /// is rethrown as CryptoException2 carrying only its message, so the original type and
        /// stack trace are not passed on.
        /// </summary>
        public static AsymmetricKeyFactory GetAsymmetricProvider(string algorithm)
        {
            try
            {
                if (CryptoProvider.IsFipsProviderActive())
                {
                    return AsymmetricKeyFactory.Create(algorithm, "BCFIPS");
                }
                return AsymmetricKeyFactory.CreateForAlgorithm(algorithm);
            }
            catch (System.Exception ex)
            {
                throw new CryptoException2(ex.Message);
            }
        }

        /// <summary>
        /// Turns a SubjectPublicKeyInfo into a provider key object, dispatching on the concrete
        /// type of PublicKey. The RSA branch uses modulus and exponent, the DSA branch uses y with
        /// p, q and g taken from the algorithm parameters, and the bit-string branch reads an EdDSA
        /// key or an EC point. Any failure inside a branch becomes PgpException 280 "Could not
        /// validate key data.", and any other key type raises PgpException 280 "Unrecognized public
        /// key format.".
        /// </summary>
        public static Certificate ToAsymmetricKeyParameter(SubjectPublicKeyInfo info)
        {
            Certificate result = null;
            Asn1Sequence key = info.PublicKey;
            if (key is RsaPublicKey)
            {
                try
                {
                    AsymmetricKeyFactory factory = GetAsymmetricProvider("RSA");
                    // Sign argument 1 makes both values non-negative whatever the top bit of the
                    // stored bytes.
                    BigIntegerValue modulus = new BigIntegerValue(1, ((RsaPublicKey)key).Modulus.content);
                    BigIntegerValue exponent = new BigIntegerValue(1, ((RsaPublicKey)key).PublicExponent.content);
                    result = factory.CreatePublicKey(new RsaPublicKeySpec(modulus, exponent));
                }
                catch (System.Exception)
                {
                    string message = "Could not validate key data.";
                    throw new PgpException(280, message);
                }
            }
            else if (key is Asn1BigInteger)
            {
                try
                {
                    IntegerTriple domain = new IntegerTriple();
                    // The domain is read by re-encoding the algorithm parameters and decoding them
                    // as three integers, taken as p, q and g in that order.
                    domain.DecodeComplete(info.Algorithm.Parameters.GetEncoded());
                    BigIntegerValue y = new BigIntegerValue(1, ((Asn1BigInteger)key).content);
                    BigIntegerValue p = new BigIntegerValue(1, domain.First.content);
                    BigIntegerValue q = new BigIntegerValue(1, domain.Second.content);
                    BigIntegerValue g = new BigIntegerValue(1, domain.Third.content);
                    AsymmetricKeyParameters dsaSpec = new DsaPublicKeySpec(y, p, q, g);
                    result = GetAsymmetricProvider("DSA").CreatePublicKey(dsaSpec);
                }
                catch (System.Exception)
                {
                    string message = "Could not validate key data.";
                    throw new PgpException(280, message);
                }
            }
            else if (key is Asn1BitString)
            {
                try
                {
                    string curveOid = "";
                    Asn1Sequence parameters = info.Algorithm.Parameters;
                    // When parameters are actually present (includeHeader set), they name the
                    // curve. Otherwise the algorithm OID itself is used as the curve OID, which is
                    // how keys whose algorithm OID is Ed25519Oid or Ed448Oid are recognised below.
                    if (parameters.includeHeader)
                    {
                        curveOid = ((Asn1ObjectId)parameters).objectId;
                    }
                    else
                    {
                        parameters = info.Algorithm.AlgorithmOid;
                        curveOid = ((Asn1ObjectId)parameters).objectId;
                    }
                    int curveId = CertificateKey.CurveIdFromOid(curveOid);
                    // Ed keys keep the bit-string content as it is. EC keys instead go through
                    // CertificateKey, which splits the point into X and Y for the curve named by
                    // curveOid.
                    if (curveOid.Equals(CertificateKey.Ed25519Oid) || curveOid.Equals(CertificateKey.Ed448Oid))
                    {
                        EdAlgorithm edAlgorithm = new EdAlgorithm(curveId);
                        result = new EdPublicKey(key.content, edAlgorithm);
                    }
                    else
                    {
                        EcDomainParameters domain = EcKey.GetCurveParameters(curveId);
                        byte[] point = CryptoUtilities.TrimLeadingZero(key.content);
                        CertificateKey ecKey = new CertificateKey();
                        ecKey.SetCurveOid(curveOid);
                        ecKey.ImportPublicPoint(point);
                        // X and Y are read back as non-negative integers and combined with the
                        // domain parameters for curveId and the curve OID.
                        result = new EcPublicKey(new BigIntegerValue(1, ecKey.PublicX), new BigIntegerValue(1, ecKey.PublicY), domain, curveOid);
                    }
                }
                catch (System.Exception)
                {
                    string message = "Could not validate key data.";
                    throw new PgpException(280, message);
                }
            }
            else
            {
                throw new PgpException(280, "Unrecognized public key format.");
            }
            return result;
        }

        /// <summary>
        /// Re-encodes the whole SubjectPublicKeyInfo to DER and wraps it with the "PUBLIC KEY"
        /// label, so the output matches the structure as it is held in memory.
        /// </summary>
        public static string PublicKeyPem(SubjectPublicKeyInfo info)
        {
            return StringHelper.ToAsciiString(StringHelper.PemEncode(info.GetEncoded(), "PUBLIC KEY"));
        }

        /// <summary>
        /// Collects extensions from each attribute of type 1.2.840.113549.1.9.14 in the set and
        /// ignores all other attributes. Each such attribute's first value is read as a run of
        /// extension sequences, and the results from several attributes are appended in order into
        /// one list. A failure reading the element at the next position ends the scan for that
        /// attribute without an error. A failure while reading the OID or second element inside an
        /// element propagates.
        /// </summary>
        public static ExtensionList ParseCertificateExtensions(AttributeSet attributes)
        {
            ExtensionList extensions = new ExtensionList();
            for (int index = 0; index < attributes.ChildCount(); index++)
            {
                Attribute attribute = (Attribute)attributes.GetChild(index);
                if (attribute.AttributeType.objectId.Equals("1.2.840.113549.1.9.14"))
                {
                    // Only the first value of the attribute is read, and its content is decoded as
                    // the encoded run of extensions.
                    BerCodec codec = new BerCodec(attribute.Values.GetChild(0).content);
                    // position counts elements within this attribute and restarts at 0 for each
                    // matching attribute.
                    int position = 0;
                    BerCodec item = null;
                    while (true)
                    {
                        try
                        {
                            item = codec.ReadNestedAt(position);
                        }
                        catch (System.Exception)
                        {
                            break;
                        }
                        string extensionOid = item.ReadObjectIdStringAt(0);
                        // The second element is taken as the value, unless a third element exists;
                        // then the second is the optional critical flag and the third is the value.
                        BerCodec value = item.ReadNestedAt(1);
                        BerCodec critical = null;
                        // The third read is attempted only to detect the three-element form. For a
                        // two-element extension its exception is the normal outcome and is
                        // swallowed.
                        try
                        {
                            BerCodec third = item.ReadNestedAt(2);
                            critical = value;
                            value = third;
                        }
                        catch (System.Exception)
                        {
                        }
                        Extension extension = new Extension();
                        extension.ExtensionId.objectId = extensionOid;
                        extension.ExtensionValue.content = value.data;
                        // Critical is kept only when the flag was present.
                        extension.Critical.includeHeader = critical != null;
                        if (critical != null)
                        {
                            extension.Critical.content = critical.data;
                        }
                        extensions.AddChild(extension);
                        position++;
                    }
                }
            }
            return extensions;
        }

        /// <summary>
        /// Renders each attribute except the 1.2.840.113549.1.9.14 extension attribute as a line
        /// with its OID and a colon. That line is followed by its first value's content in hex
        /// through FormatHex, indented four spaces further. Only the first value of each attribute
        /// is shown, and an empty set gives "".
        /// </summary>
        public static string FormatCertificateExtensions(string indent, AttributeSet attributes)
        {
            string result = "";
            for (int index = 0; index < attributes.ChildCount(); index++)
            {
                Attribute attribute = (Attribute)attributes.GetChild(index);
                string oid = attribute.AttributeType.objectId;
                if (!oid.Equals("1.2.840.113549.1.9.14"))
                {
                    result = result + indent + oid + ":\n";
                    result += FormatHex(attribute.Values.GetChild(0).content, indent + "    ", ":", false, 16, "\n");
                }
            }
            return result;
        }

        /// <summary>
        /// Converts each Extension into a RecordedData holding its OID, value bytes and a critical
        /// flag, keeping list order. The flag is true only when the Critical element was present
        /// and its first content byte is non-zero, so an absent flag and an explicit false both
        /// give false.
        /// </summary>
        public static ObjectList ToExtensionList(ExtensionList extensions)
        {
            ObjectList list = new ObjectList();
            for (int index = 0; index < extensions.ChildCount(); index++)
            {
                Extension extension = (Extension)extensions.GetChild(index);
                list.Add((object)new RecordedData(extension.ExtensionId.objectId, extension.ExtensionValue.content, extension.Critical.IsIncludeHeader() && extension.Critical.content[0] != 0));
            }
            return list;
        }

        public static string FormatRequestedExtensions(string indent, ObjectList extensions)
        {
            if (extensions.GetCount() == 0)
            {
                return "";
            }
            string result = indent + "Requested Extension:\n";
            string nameIndent = indent + "    ";
            string valueIndent = indent + "        ";
            for (int index = 0; index < extensions.GetCount(); index++)
            {
                RecordedData extension = (RecordedData)extensions.GetItem(index);
                if (extension.GetText().Equals("2.5.29.14"))
                {
                    result = result + nameIndent + "X509v3 Subject Key Identifier:\n";
                }
                else if (extension.GetText().Equals("2.5.29.15"))
                {
                    result = result + nameIndent + "X509v3 Key Usage:\n";
                }
                else
                {
                    if (extension.GetText().Equals("2.5.29.17"))
                    {
                        result = result + nameIndent + "X509 Subject Alternative Name:\n";
                        result = result + valueIndent + FormatSubjectAltNames(extension.GetData()) + "\n";
                        // continue skips the hex dump at the end of the loop, so the alternative
                        // names appear once, as text.
                        continue;
                    }
                    if (extension.GetText().Equals("2.5.29.19"))
                    {
                        result = result + nameIndent + "X509v3 Basic Constraints:\n";
                    }
                    else if (extension.GetText().Equals("2.5.29.31"))
                    {
                        result = result + nameIndent + "X509v3 CRL Distribution Points:\n";
                    }
                    else if (extension.GetText().Equals("2.5.29.32"))
                    {
                        result = result + nameIndent + "X509v3 Certificate Policies:\n";
                    }
                    else if (extension.GetText().Equals("2.5.29.35"))
                    {
                        result = result + nameIndent + "X509v3 Authority Key Identifier:\n";
                    }
                    else if (extension.GetText().Equals("2.5.29.37"))
                    {
                        result = result + nameIndent + "X509v3 Extended Key Usage:\n";
                    }
                    else
                    {
                        result = result + nameIndent + extension.GetText() + ":\n";
                    }
                }
                result += FormatHex(extension.GetData(), valueIndent, ":", false, 16, "\n");
            }
            return result;
        }

        /// <summary>
        /// Decodes a DER list of key purpose OIDs and joins them with ", " in encoded order, so two
        /// entries give "first, second". Null or empty input returns "" without decoding. This is
        /// the reverse of ParseKeyUsage.
        /// </summary>
        public static string FormatKeyUsage(byte[] encoded)
        {
            if (encoded == null || encoded.Length == 0)
            {
                return "";
            }
            string result = "";
            KeyPurposeIdList purposes = new KeyPurposeIdList();
            purposes.DecodeComplete(encoded);
            for (int index = 0; index < purposes.ChildCount(); index++)
            {
                result = result + (result.Length > 0 ? ", " : "") + ((Asn1ObjectId)purposes.GetChild(index)).objectId;
            }
            return result;
        }

        /// <summary>
        /// Splits the text on commas, trims each entry and stores it unchanged as an OID in a
        /// purpose list, returning that list's DER. Entries are not checked against any known
        /// purpose here.
        /// </summary>
        public static byte[] ParseKeyUsage(string usages)
        {
            KeyPurposeIdList purposes = new KeyPurposeIdList();
            foreach (string entry in StringHelper.Split(usages, ","))
            {
                string oid = entry.Trim();
                Asn1ObjectId purpose = new Asn1ObjectId();
                purpose.objectId = oid;
                purposes.AddChild(purpose);
            }
            return purposes.GetEncoded();
        }

        /// <summary>
        /// Decodes the value as a BIT STRING, hashes its content bytes with StringHelper.HashBytes
        /// and masks the hash with AllOnesByte. Null or empty input returns 0 without decoding.
        /// </summary>
        public static int KeyHashCode(byte[] encoded)
        {
            if (encoded == null || encoded.Length == 0)
            {
                return 0;
            }
            Asn1BitString bits = new Asn1BitString();
            bits.DecodeComplete(encoded);
            return StringHelper.HashBytes(bits.content, 0, bits.content.Length) & AllOnesByte;
        }

        /// <summary>
        /// Turns a comma-separated list of names into a bit mask. Each trimmed entry is compared
        /// case-insensitively with each KeyUsageNames entry, and a match ORs in the KeyUsageBits
        /// value at the same index, so the two arrays must stay index-aligned. Unknown names are
        /// ignored, and a repeated name has no extra effect because OR is idempotent.
        /// </summary>
        public static int ParsePurposes(string purposes)
        {
            int flags = 0;
            foreach (string entry in StringHelper.Split(purposes, ","))
            {
                string name = entry.Trim();
                for (int index = 0; index < KeyUsageNames.Length; index++)
                {
                    if (StringHelper.EqualsIgnoreCase(name, KeyUsageNames[index]))
                    {
                        flags |= KeyUsageBits[index];
                    }
                }
            }
            return flags;
        }

        /// <summary>
        /// Reverse of ParsePurposes. It walks KeyUsageBits in order and appends the matching
        /// KeyUsageNames entry for each value whose bits are all set. Bits still set afterwards
        /// have no name and are appended as "Other Purposes: " followed by a hex rendering. Zero
        /// returns "".
        /// </summary>
        public static string FormatPurposes(int flags)
        {
            if (flags == 0)
            {
                return "";
            }
            string result = "";
            for (int index = 0; index < KeyUsageBits.Length; index++)
            {
                if ((flags & KeyUsageBits[index]) == KeyUsageBits[index])
                {
                    if (result.Length > 0)
                    {
                        result += ", ";
                    }
                    result += KeyUsageNames[index];
                }
                // The bits are cleared whether or not the value fully matched. A multi-bit value
                // that is only partly set is therefore neither named nor reported among the
                // leftover bits.
                flags &= ~KeyUsageBits[index];
            }
            if (flags != 0)
            {
                if (result.Length > 0)
                {
                    result += ", ";
                }
                result = result + "Other Purposes: " + StringHelper.ToHex(flags, 4);
            }
            return result;
        }

        /// <summary>
        /// Reads a whole file into memory in 64 KiB chunks collected in a ByteBuffer2. A missing
        /// file returns SecurityProvider.EmptyBytes instead of throwing, and any read failure
        /// becomes PgpException 305 naming the path.
        /// </summary>
        public static byte[] ReadFileBytes2(string path)
        {
            FilePath file = new FilePath(path);
            if (!file.Exists())
            {
                return SecurityProvider.EmptyBytes;
            }
            ByteBuffer2 result = new ByteBuffer2();
            byte[] buffer = new byte[65536];
            int count = 0;
            FileInputStream stream = null;
            try
            {
                stream = new FileInputStream(file);
                while ((count = stream.Read(buffer)) > 0)
                {
                    result.WriteRange(buffer, 0, count);
                }
                stream.Close();
            }
            catch (System.Exception)
            {
                throw new PgpException(305, "Could not read file (" + file.GetPath() + ").");
            }
            finally
            {
                // The finally block closes the stream again so it is released on the failure path
                // too. Errors from this close are swallowed so they cannot replace the
                // PgpException.
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            return result.ToArray();
        }
    }
}
