/*
 * Builds and serves a catalogue of TLS cipher suites, and encrypts, decrypts and MACs records for
 * one chosen suite. The static constructor fills the shared tables: a display-name table, 77 suite
 * templates keyed by id, and a default list in preference order that leaves out anonymous suites.
 * FilterSuiteIds, FindSuiteId and SelectBestSuite read those tables to turn filters, names and a
 * peer's offered ids into ids or a template. CreateSuite then clones a template and calls
 * Initialize, which creates the cipher and HMAC. The caller sets keys with SetKeyAndIv and
 * SetMacKey, calls ProcessAad before each record for AEAD ciphers, and then calls EncryptBlock or
 * DecryptBlock. The static ComputePHash and ComputePrf functions derive key material by chained
 * HMAC and need no instance.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
namespace Ixvazo
{
    /// <summary>
    /// An instance is either a shared template from the static tables, which holds no cipher, MAC
    /// or keys, or a copy made by CloneInitialized, which owns its own cipher, MAC and cached
    /// transforms. Key state set on one copy is never seen by another copy or by the template.
    /// </summary>
    internal sealed class CipherSuite
    {
        /// <summary>
        /// Decimal wire ids of the TLS 1.3 suites: 4865 to 4869 are 0x1301 to 0x1305. Templates
        /// exist only for 4865, 4866 and 4867, and GetIvLength gives its 12-byte answer only for
        /// those three. The name table gives 4868 and 4869 the same suite names as 4866 and 4865.
        /// </summary>
        internal const int Tls13Aes128GcmSha256Id = 4865;
        internal const int Tls13Aes256GcmSha384Id = 4866;
        internal const int Tls13ChaCha20Poly1305Sha256Id = 4867;
        internal const int Tls13Aes256GcmSha384AltId = 4868;
        internal const int Tls13Aes128GcmSha256AltId = 4869;
        /// <summary>
        /// Ids 47 (0x002f) and 53 (0x0035). The 47 constant is also the name-table key and the id
        /// of the RsaAes128CbcSha2 template.
        /// </summary>
        internal const int RsaAes128CbcSha = 47;
        internal const int RsaAes256CbcSha = 53;
        /// <summary>
        /// Maps each template's id, boxed as an int, to its CipherSuite. The static constructor
        /// fills it once with all 77 templates, anonymous ones included, and CreateSuite and
        /// SelectBestSuite read it. Ids that only have a name-table entry have no template here, so
        /// lookups for them come back empty.
        /// </summary>
        private static Hashtable suitesById;
        /// <summary>
        /// Holds the templates in the order of the constructor's array, minus anonymous suites and
        /// ids with any bit in 0xFF0000 set. This order is what FilterSuiteIds returns when its
        /// filter holds '*'. It is the only list that FindSuiteId and FindDefaultSuite search.
        /// </summary>
        private static ObjectList defaultSuites;
        /// <summary>
        /// Maps ids to display text such as 'TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)'. Only
        /// LookupName reads it, and it covers far more ids than have templates.
        /// </summary>
        private static Hashtable suiteNames;
        /// <summary>
        /// Upper-case suite names from ListCipherNames. FindSuiteId and FilterSuiteIds check names
        /// against it when their recommendedOnly flag is set.
        /// </summary>
        private static ObjectList recommendedSuiteNames;
        private string name;
        private int id;
        /// <summary>
        /// One of the KeyExchange* codes, 0 to 15. IsAnonymous, IsWeak, the Uses* predicates and
        /// GetKeyExchangeName all branch on this value.
        /// </summary>
        private int keyExchange;
        /// <summary>
        /// One of the Hash* codes, 0 to 5. It chooses the HMAC in CreateMacForHash (codes 1 to 4
        /// only), the text from GetHashName and the pad array returned by GetInnerPad and
        /// GetOuterPad.
        /// </summary>
        private int hashAlgorithm;
        /// <summary>
        /// Returned by GetVersionAllowance only for version 771 or a version that
        /// TlsSession.IsTls13Version accepts. The templates pass 1, or 2 for the SHA-384 suites.
        /// </summary>
        private int versionAllowance;
        /// <summary>
        /// Stored as given and only read back by GetStrength. The templates pass 12, except the TLS
        /// 1.3 ones, which pass 0.
        /// </summary>
        private int strength;
        private string algorithmName;
        /// <summary>
        /// Key size in bytes, computed as keyBits / 8. For example, 192-bit 3DES gives 24 and
        /// 40-bit export DES gives 5.
        /// </summary>
        private int keyLength;
        /// <summary>
        /// The HMAC that Initialize creates from hashAlgorithm and SetMacKey keys. It stays null
        /// when the hash code has no HMAC mapping, or on a template that was never initialized.
        /// </summary>
        private KeyedHashAlgorithm mac;
        /// <summary>
        /// Holds the caller's array itself, as passed to SetMacKey, so GetMacKey returns that same
        /// array.
        /// </summary>
        private byte[] macKey;
        /// <summary>
        /// Created by Initialize and null on templates. GetBlockSize, GetEncryptor, GetDecryptor,
        /// GetKeyBytes and SetKeyAndIv therefore need an initialized copy.
        /// </summary>
        private SymmetricAlgorithm cipher;
        /// <summary>
        /// Created lazily from the cipher by GetEncryptor and GetDecryptor. For AEAD ciphers,
        /// ProcessAad overwrites these before each record.
        /// </summary>
        private ICryptoTransform encryptor;
        private ICryptoTransform decryptor;
        /// <summary>
        /// Only stored by SetFixedIv and returned by GetFixedIv; no method here reads it for
        /// encryption.
        /// </summary>
        private byte[] fixedIv;
        /// <summary>
        /// The suite's protocol version in TLS wire form: 768 (0x0300) by default, or 769, 771 or
        /// 772 (0x0304, TLS 1.3) as passed. FilterSuiteIds drops a suite whose value is above the
        /// caller's maxVersion, and SelectBestSuite returns only candidates at or below it unless
        /// it is returning a TLS 1.3 suite.
        /// </summary>
        private int protocolVersion;
        /// <summary>
        /// These are public, writable and shared. GetInnerPad and GetOuterPad hand out these same
        /// array instances, so writing into a returned array changes it for every suite.
        /// </summary>
        public static byte[] InnerPad;
        public static byte[] InnerPadMd5;
        public static byte[] OuterPad;
        public static byte[] OuterPadMd5;
        /// <summary>
        /// Codes stored in keyExchange. The predicates group them as follows: RSA-type 1, 2, 4, 7,
        /// 8 and 12; DSA-type 3, 5 and 6; weak 2, 6, 8 and 10; anonymous 9, 10 and 15; ephemeral EC
        /// 11 and 12; static EC 13, 14 and 15. The templates use 3 for the DH_DSS suites and 4 for
        /// the DH_RSA suites.
        /// </summary>
        public const int KeyExchangeNull = 0;
        public const int KeyExchangeRsa = 1;
        public const int KeyExchangeRsaExport = 2;
        public const int KeyExchangeDh = 3;
        public const int KeyExchangeDhStatic = 4;
        public const int KeyExchangeDheDss = 5;
        public const int KeyExchangeDheDssExport = 6;
        public const int KeyExchangeDheRsa = 7;
        public const int KeyExchangeDheRsaExport = 8;
        public const int KeyExchangeDhAnon = 9;
        public const int KeyExchangeDhAnonExport = 10;
        public const int KeyExchangeEcdhEphemeralEcdsa = 11;
        public const int KeyExchangeEcdhEphemeralRsa = 12;
        public const int KeyExchangeEcdhEcdsa = 13;
        public const int KeyExchangeEcdhRsa = 14;
        public const int KeyExchangeEcdhAnon = 15;
        /// <summary>
        /// Codes stored in hashAlgorithm. CreateMacForHash maps only 1 to 4 to an HMAC, so codes 0
        /// and 5 leave the suite without a MAC, although GetHashName still names 5.
        /// </summary>
        public const int HashNone = 0;
        public const int HashMd5 = 1;
        public const int HashSha1 = 2;
        public const int HashSha256 = 3;
        public const int HashSha384 = 4;
        public const int HashSha512 = 5;
        /// <summary>
        /// The same 12 bytes that GetIvLength returns for ids 4865, 4866 and 4867.
        /// </summary>
        public const int GcmNonceLength = 12;
        /// <summary>
        /// Powers of two. Elsewhere in this class FlagLevel16 is used simply as the number 16: for
        /// the salt length, the AEAD padding size and a name-table key.
        /// </summary>
        public const int FlagLevel1 = 1;
        public const int FlagLevel2 = 2;
        public const int FlagLevel4 = 4;
        public const int FlagLevel8 = 8;
        public const int FlagLevel16 = 16;
        /// <summary>
        /// Templates built once by the static constructor. They are never initialized themselves;
        /// CreateSuite hands out initialized clones of them.
        /// </summary>
        internal static CipherSuite Aes128GcmSha256;
        internal static CipherSuite Aes256GcmSha384;
        internal static CipherSuite ChaCha20Poly1305Sha256;
        internal static CipherSuite DheRsaAes256CbcSha256;
        internal static CipherSuite DheDssAes256CbcSha256;
        internal static CipherSuite DheRsaAes256CbcSha;
        internal static CipherSuite DheDssAes256CbcSha;
        internal static CipherSuite DheRsaAes128CbcSha256;
        internal static CipherSuite DheDssAes128CbcSha256;
        internal static CipherSuite DheRsaAes128CbcSha;
        internal static CipherSuite DheDssAes128CbcSha;
        internal static CipherSuite DheRsa3desEdeCbcSha;
        internal static CipherSuite DheDss3desEdeCbcSha;
        internal static CipherSuite DheRsaDesCbcSha;
        internal static CipherSuite DheDssDesCbcSha;
        internal static CipherSuite DheDssExportDes40CbcSha;
        internal static CipherSuite DheRsaExportDes40CbcSha;
        internal static CipherSuite RsaAes256CbcSha256;
        internal static CipherSuite DhAnonAes256CbcSha256;
        internal static CipherSuite RsaAes256CbcSha2;
        internal static CipherSuite DhAnonAes256CbcSha;
        internal static CipherSuite RsaAes128CbcSha256;
        internal static CipherSuite DhAnonAes128CbcSha256;
        internal static CipherSuite RsaAes128CbcSha2;
        internal static CipherSuite DhAnonAes128CbcSha;
        internal static CipherSuite Rsa3desEdeCbcSha;
        internal static CipherSuite DhAnon3desEdeCbcSha;
        internal static CipherSuite RsaDesCbcSha;
        internal static CipherSuite DhAnonDesCbcSha;
        internal static CipherSuite RsaExportDes40CbcSha;
        internal static CipherSuite DhAnonExportDes40CbcSha;
        internal static CipherSuite RsaRc4128Md5;
        internal static CipherSuite RsaRc4128Sha;
        internal static CipherSuite DhAnonRc4128Md5;
        internal static CipherSuite RsaAes128GcmSha256;
        internal static CipherSuite RsaAes256GcmSha384;
        internal static CipherSuite DheRsaAes128GcmSha256;
        internal static CipherSuite DheRsaAes256GcmSha384;
        internal static CipherSuite DhRsaAes128GcmSha256;
        internal static CipherSuite DhRsaAes256GcmSha384;
        internal static CipherSuite DheDssAes128GcmSha256;
        internal static CipherSuite DheDssAes256GcmSha384;
        internal static CipherSuite DhDssAes128GcmSha256;
        internal static CipherSuite DhDssAes256GcmSha384;
        internal static CipherSuite DhAnonAes128GcmSha256;
        internal static CipherSuite DhAnonAes256GcmSha384;
        internal static CipherSuite EcdhEcdsa3desEdeCbcSha;
        internal static CipherSuite EcdhEcdsaAes128CbcSha;
        internal static CipherSuite EcdhEcdsaAes256CbcSha;
        internal static CipherSuite EcdheEcdsa3desEdeCbcSha;
        internal static CipherSuite EcdheEcdsaAes128CbcSha;
        internal static CipherSuite EcdheEcdsaAes256CbcSha;
        internal static CipherSuite EcdhRsa3desEdeCbcSha;
        internal static CipherSuite EcdhRsaAes128CbcSha;
        internal static CipherSuite EcdhRsaAes256CbcSha;
        internal static CipherSuite EcdheRsa3desEdeCbcSha;
        internal static CipherSuite EcdheRsaAes128CbcSha;
        internal static CipherSuite EcdheRsaAes256CbcSha;
        internal static CipherSuite EcdhAnon3desEdeCbcSha;
        internal static CipherSuite EcdhAnonAes128CbcSha;
        internal static CipherSuite EcdhAnonAes256CbcSha;
        internal static CipherSuite EcdheEcdsaAes128CbcSha256;
        internal static CipherSuite EcdheEcdsaAes256CbcSha384;
        internal static CipherSuite EcdhEcdsaAes128CbcSha256;
        internal static CipherSuite EcdhEcdsaAes256CbcSha384;
        internal static CipherSuite EcdheRsaAes128CbcSha256;
        internal static CipherSuite EcdheRsaAes256CbcSha384;
        internal static CipherSuite EcdhRsaAes128CbcSha256;
        internal static CipherSuite EcdhRsaAes256CbcSha384;
        internal static CipherSuite EcdheEcdsaAes128GcmSha256;
        internal static CipherSuite EcdheEcdsaAes256GcmSha384;
        internal static CipherSuite EcdhEcdsaAes128GcmSha256;
        internal static CipherSuite EcdhEcdsaAes256GcmSha384;
        internal static CipherSuite EcdheRsaAes128GcmSha256;
        internal static CipherSuite EcdheRsaAes256GcmSha384;
        internal static CipherSuite EcdhRsaAes128GcmSha256;
        internal static CipherSuite EcdhRsaAes256GcmSha384;
        /// <summary>
        /// Turns an id into display text for logs or errors. When the table has no usable name for
        /// the id, the text is built from the decimal id instead, so 4870 gives 'Unknown (4870)'.
        /// </summary>
        internal static string LookupName(int suiteId)
        {
            // The id is boxed as an int to match the keys BuildNameTable stores. The cast assumes
            // every stored value is a string.
            string result = (string)DictionaryHelper.Get((IDictionary)suiteNames, (object)suiteId);
            if (StringHelper.IsEmpty(result))
            {
                result = "Unknown (" + suiteId.ToString() + ")";
            }
            return result;
        }
        /// <summary>
        /// Builds a new list on each call containing 18 upper-case names. It holds no TLS 1.3
        /// names, so filtering with recommendedOnly leaves no TLS 1.3 suite.
        /// </summary>
        internal static ObjectList ListCipherNames()
        {
            return new ObjectList() { (object)"TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", (object)"TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", (object)"TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", (object)"TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", (object)"TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", (object)"TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", (object)"TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", (object)"TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", (object)"TLS_RSA_WITH_3DES_EDE_CBC_SHA", (object)"TLS_RSA_WITH_AES_128_CBC_SHA256", (object)"TLS_RSA_WITH_AES_128_GCM_SHA256", (object)"TLS_RSA_WITH_AES_256_CBC_SHA", (object)"TLS_RSA_WITH_AES_256_CBC_SHA256", (object)"TLS_RSA_WITH_AES_256_GCM_SHA384" };
        }
        /// <summary>
        /// Fills a fresh table that maps an id to its suite name with the hex id appended. A few
        /// keys are written through constants such as KeyExchangeEcdhEphemeralEcdsa or FlagLevel16;
        /// those constants only supply the numbers 11, 13, 14, 15 and 16. Two ids can share a base
        /// name, such as 4865 and 4869, or 65279 and 65504, and the hex suffix keeps their texts
        /// apart.
        /// </summary>
        internal static Hashtable BuildNameTable()
        {
            Hashtable table = new Hashtable();
            DictionaryHelper.SetValue((IDictionary)table, (object)1, (object)"TLS_RSA_WITH_NULL_MD5 (0x0001)");
            DictionaryHelper.SetValue((IDictionary)table, (object)2, (object)"TLS_RSA_WITH_NULL_SHA (0x0002)");
            DictionaryHelper.SetValue((IDictionary)table, (object)3, (object)"TLS_RSA_EXPORT_WITH_RC4_40_MD5 (0x0003)");
            DictionaryHelper.SetValue((IDictionary)table, (object)4, (object)"TLS_RSA_WITH_RC4_128_MD5 (0x0004)");
            DictionaryHelper.SetValue((IDictionary)table, (object)5, (object)"TLS_RSA_WITH_RC4_128_SHA (0x0005)");
            DictionaryHelper.SetValue((IDictionary)table, (object)6, (object)"TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 (0x0006)");
            DictionaryHelper.SetValue((IDictionary)table, (object)7, (object)"TLS_RSA_WITH_IDEA_CBC_SHA (0x0007)");
            DictionaryHelper.SetValue((IDictionary)table, (object)8, (object)"TLS_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0008)");
            DictionaryHelper.SetValue((IDictionary)table, (object)9, (object)"TLS_RSA_WITH_DES_CBC_SHA (0x0009)");
            DictionaryHelper.SetValue((IDictionary)table, (object)10, (object)"TLS_RSA_WITH_3DES_EDE_CBC_SHA (0x000a)");
            // KeyExchangeEcdhEphemeralEcdsa is 11 here, which is id 0x000b; the key-exchange
            // meaning of the constant plays no part.
            DictionaryHelper.SetValue((IDictionary)table, (object)KeyExchangeEcdhEphemeralEcdsa, (object)"TLS_DH_DSS_EXPORT_WITH_DES40_CBC_SHA (0x000b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)12, (object)"TLS_DH_DSS_WITH_DES_CBC_SHA (0x000c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)KeyExchangeEcdhEcdsa, (object)"TLS_DH_DSS_WITH_3DES_EDE_CBC_SHA (0x000d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)KeyExchangeEcdhRsa, (object)"TLS_DH_RSA_EXPORT_WITH_DES40_CBC_SHA (0x000e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)KeyExchangeEcdhAnon, (object)"TLS_DH_RSA_WITH_DES_CBC_SHA (0x000f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)FlagLevel16, (object)"TLS_DH_RSA_WITH_3DES_EDE_CBC_SHA (0x0010)");
            DictionaryHelper.SetValue((IDictionary)table, (object)17, (object)"TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA (0x0011)");
            DictionaryHelper.SetValue((IDictionary)table, (object)18, (object)"TLS_DHE_DSS_WITH_DES_CBC_SHA (0x0012)");
            DictionaryHelper.SetValue((IDictionary)table, (object)19, (object)"TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA (0x0013)");
            DictionaryHelper.SetValue((IDictionary)table, (object)20, (object)"TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0014)");
            DictionaryHelper.SetValue((IDictionary)table, (object)21, (object)"TLS_DHE_RSA_WITH_DES_CBC_SHA (0x0015)");
            DictionaryHelper.SetValue((IDictionary)table, (object)22, (object)"TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA (0x0016)");
            DictionaryHelper.SetValue((IDictionary)table, (object)23, (object)"TLS_DH_anon_EXPORT_WITH_RC4_40_MD5 (0x0017)");
            DictionaryHelper.SetValue((IDictionary)table, (object)24, (object)"TLS_DH_anon_WITH_RC4_128_MD5 (0x0018)");
            DictionaryHelper.SetValue((IDictionary)table, (object)25, (object)"TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA (0x0019)");
            DictionaryHelper.SetValue((IDictionary)table, (object)26, (object)"TLS_DH_anon_WITH_DES_CBC_SHA (0x001a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)27, (object)"TLS_DH_anon_WITH_3DES_EDE_CBC_SHA (0x001b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)28, (object)"SSL_FORTEZZA_KEA_WITH_NULL_SHA (0x001c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)29, (object)"SSL_FORTEZZA_KEA_WITH_FORTEZZA_CBC_SHA (0x001d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)30, (object)"TLS_KRB5_WITH_DES_CBC_SHA (0x001e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)31, (object)"TLS_KRB5_WITH_3DES_EDE_CBC_SHA (0x001f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)32, (object)"TLS_KRB5_WITH_RC4_128_SHA (0x0020)");
            DictionaryHelper.SetValue((IDictionary)table, (object)33, (object)"TLS_KRB5_WITH_IDEA_CBC_SHA (0x0021)");
            DictionaryHelper.SetValue((IDictionary)table, (object)34, (object)"TLS_KRB5_WITH_DES_CBC_MD5 (0x0022)");
            DictionaryHelper.SetValue((IDictionary)table, (object)35, (object)"TLS_KRB5_WITH_3DES_EDE_CBC_MD5 (0x0023)");
            DictionaryHelper.SetValue((IDictionary)table, (object)36, (object)"TLS_KRB5_WITH_RC4_128_MD5 (0x0024)");
            DictionaryHelper.SetValue((IDictionary)table, (object)37, (object)"TLS_KRB5_WITH_IDEA_CBC_MD5 (0x0025)");
            DictionaryHelper.SetValue((IDictionary)table, (object)38, (object)"TLS_KRB5_EXPORT_WITH_DES_CBC_40_SHA (0x0026)");
            DictionaryHelper.SetValue((IDictionary)table, (object)39, (object)"TLS_KRB5_EXPORT_WITH_RC2_CBC_40_SHA (0x0027)");
            DictionaryHelper.SetValue((IDictionary)table, (object)40, (object)"TLS_KRB5_EXPORT_WITH_RC4_40_SHA (0x0028)");
            DictionaryHelper.SetValue((IDictionary)table, (object)41, (object)"TLS_KRB5_EXPORT_WITH_DES_CBC_40_MD5 (0x0029)");
            DictionaryHelper.SetValue((IDictionary)table, (object)42, (object)"TLS_KRB5_EXPORT_WITH_RC2_CBC_40_MD5 (0x002a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)43, (object)"TLS_KRB5_EXPORT_WITH_RC4_40_MD5 (0x002b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)44, (object)"TLS_PSK_WITH_NULL_SHA (0x002c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)45, (object)"TLS_DHE_PSK_WITH_NULL_SHA (0x002d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)46, (object)"TLS_RSA_PSK_WITH_NULL_SHA (0x002e)");
            // This entry and template RsaAes128CbcSha2 both use the RsaAes128CbcSha constant, 47.
            DictionaryHelper.SetValue((IDictionary)table, (object)CipherSuite.RsaAes128CbcSha, (object)"TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)48, (object)"TLS_DH_DSS_WITH_AES_128_CBC_SHA (0x0030)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49, (object)"TLS_DH_RSA_WITH_AES_128_CBC_SHA (0x0031)");
            DictionaryHelper.SetValue((IDictionary)table, (object)50, (object)"TLS_DHE_DSS_WITH_AES_128_CBC_SHA (0x0032)");
            DictionaryHelper.SetValue((IDictionary)table, (object)51, (object)"TLS_DHE_RSA_WITH_AES_128_CBC_SHA (0x0033)");
            DictionaryHelper.SetValue((IDictionary)table, (object)52, (object)"TLS_DH_anon_WITH_AES_128_CBC_SHA (0x0034)");
            DictionaryHelper.SetValue((IDictionary)table, (object)53, (object)"TLS_RSA_WITH_AES_256_CBC_SHA (0x0035)");
            DictionaryHelper.SetValue((IDictionary)table, (object)54, (object)"TLS_DH_DSS_WITH_AES_256_CBC_SHA (0x0036)");
            DictionaryHelper.SetValue((IDictionary)table, (object)55, (object)"TLS_DH_RSA_WITH_AES_256_CBC_SHA (0x0037)");
            DictionaryHelper.SetValue((IDictionary)table, (object)56, (object)"TLS_DHE_DSS_WITH_AES_256_CBC_SHA (0x0038)");
            DictionaryHelper.SetValue((IDictionary)table, (object)57, (object)"TLS_DHE_RSA_WITH_AES_256_CBC_SHA (0x0039)");
            DictionaryHelper.SetValue((IDictionary)table, (object)58, (object)"TLS_DH_anon_WITH_AES_256_CBC_SHA (0x003a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)59, (object)"TLS_RSA_WITH_NULL_SHA256 (0x003b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)60, (object)"TLS_RSA_WITH_AES_128_CBC_SHA256 (0x003c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)61, (object)"TLS_RSA_WITH_AES_256_CBC_SHA256 (0x003d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)62, (object)"TLS_DH_DSS_WITH_AES_128_CBC_SHA256 (0x003e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)63, (object)"TLS_DH_RSA_WITH_AES_128_CBC_SHA256 (0x003f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)64, (object)"TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 (0x0040)");
            DictionaryHelper.SetValue((IDictionary)table, (object)65, (object)"TLS_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0041)");
            DictionaryHelper.SetValue((IDictionary)table, (object)66, (object)"TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0042)");
            DictionaryHelper.SetValue((IDictionary)table, (object)67, (object)"TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0043)");
            DictionaryHelper.SetValue((IDictionary)table, (object)68, (object)"TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0044)");
            DictionaryHelper.SetValue((IDictionary)table, (object)69, (object)"TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0045)");
            DictionaryHelper.SetValue((IDictionary)table, (object)70, (object)"TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA (0x0046)");
            DictionaryHelper.SetValue((IDictionary)table, (object)96, (object)"TLS_RSA_EXPORT1024_WITH_RC4_56_MD5 (0x0060)");
            DictionaryHelper.SetValue((IDictionary)table, (object)97, (object)"TLS_RSA_EXPORT1024_WITH_RC2_CBC_56_MD5 (0x0061)");
            DictionaryHelper.SetValue((IDictionary)table, (object)98, (object)"TLS_RSA_EXPORT1024_WITH_DES_CBC_SHA (0x0062)");
            DictionaryHelper.SetValue((IDictionary)table, (object)99, (object)"TLS_DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA (0x0063)");
            DictionaryHelper.SetValue((IDictionary)table, (object)100, (object)"TLS_RSA_EXPORT1024_WITH_RC4_56_SHA (0x0064)");
            DictionaryHelper.SetValue((IDictionary)table, (object)101, (object)"TLS_DHE_DSS_EXPORT1024_WITH_RC4_56_SHA (0x0065)");
            DictionaryHelper.SetValue((IDictionary)table, (object)102, (object)"TLS_DHE_DSS_WITH_RC4_128_SHA (0x0066)");
            DictionaryHelper.SetValue((IDictionary)table, (object)103, (object)"TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 (0x0067)");
            DictionaryHelper.SetValue((IDictionary)table, (object)104, (object)"TLS_DH_DSS_WITH_AES_256_CBC_SHA256 (0x0068)");
            DictionaryHelper.SetValue((IDictionary)table, (object)105, (object)"TLS_DH_RSA_WITH_AES_256_CBC_SHA256 (0x0069)");
            DictionaryHelper.SetValue((IDictionary)table, (object)106, (object)"TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 (0x006a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)107, (object)"TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 (0x006b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)108, (object)"TLS_DH_anon_WITH_AES_128_CBC_SHA256 (0x006c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)109, (object)"TLS_DH_anon_WITH_AES_256_CBC_SHA256 (0x006d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)128, (object)"TLS_GOSTR341094_WITH_28147_CNT_IMIT (0x0080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)129, (object)"TLS_GOSTR341001_WITH_28147_CNT_IMIT (0x0081)");
            DictionaryHelper.SetValue((IDictionary)table, (object)130, (object)"TLS_GOSTR341094_WITH_NULL_GOSTR3411 (0x0082)");
            DictionaryHelper.SetValue((IDictionary)table, (object)131, (object)"TLS_GOSTR341001_WITH_NULL_GOSTR3411 (0x0083)");
            DictionaryHelper.SetValue((IDictionary)table, (object)132, (object)"TLS_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0084)");
            DictionaryHelper.SetValue((IDictionary)table, (object)133, (object)"TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0085)");
            DictionaryHelper.SetValue((IDictionary)table, (object)134, (object)"TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0086)");
            DictionaryHelper.SetValue((IDictionary)table, (object)135, (object)"TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0087)");
            DictionaryHelper.SetValue((IDictionary)table, (object)136, (object)"TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0088)");
            DictionaryHelper.SetValue((IDictionary)table, (object)137, (object)"TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA (0x0089)");
            DictionaryHelper.SetValue((IDictionary)table, (object)138, (object)"TLS_PSK_WITH_RC4_128_SHA (0x008a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)139, (object)"TLS_PSK_WITH_3DES_EDE_CBC_SHA (0x008b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)140, (object)"TLS_PSK_WITH_AES_128_CBC_SHA (0x008c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)141, (object)"TLS_PSK_WITH_AES_256_CBC_SHA (0x008d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)142, (object)"TLS_DHE_PSK_WITH_RC4_128_SHA (0x008e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)143, (object)"TLS_DHE_PSK_WITH_3DES_EDE_CBC_SHA (0x008f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)144, (object)"TLS_DHE_PSK_WITH_AES_128_CBC_SHA (0x0090)");
            DictionaryHelper.SetValue((IDictionary)table, (object)145, (object)"TLS_DHE_PSK_WITH_AES_256_CBC_SHA (0x0091)");
            DictionaryHelper.SetValue((IDictionary)table, (object)146, (object)"TLS_RSA_PSK_WITH_RC4_128_SHA (0x0092)");
            DictionaryHelper.SetValue((IDictionary)table, (object)147, (object)"TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA (0x0093)");
            DictionaryHelper.SetValue((IDictionary)table, (object)148, (object)"TLS_RSA_PSK_WITH_AES_128_CBC_SHA (0x0094)");
            DictionaryHelper.SetValue((IDictionary)table, (object)149, (object)"TLS_RSA_PSK_WITH_AES_256_CBC_SHA (0x0095)");
            DictionaryHelper.SetValue((IDictionary)table, (object)150, (object)"TLS_RSA_WITH_SEED_CBC_SHA (0x0096)");
            DictionaryHelper.SetValue((IDictionary)table, (object)151, (object)"TLS_DH_DSS_WITH_SEED_CBC_SHA (0x0097)");
            DictionaryHelper.SetValue((IDictionary)table, (object)152, (object)"TLS_DH_RSA_WITH_SEED_CBC_SHA (0x0098)");
            DictionaryHelper.SetValue((IDictionary)table, (object)153, (object)"TLS_DHE_DSS_WITH_SEED_CBC_SHA (0x0099)");
            DictionaryHelper.SetValue((IDictionary)table, (object)154, (object)"TLS_DHE_RSA_WITH_SEED_CBC_SHA (0x009a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)155, (object)"TLS_DH_anon_WITH_SEED_CBC_SHA (0x009b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)156, (object)"TLS_RSA_WITH_AES_128_GCM_SHA256 (0x009c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)157, (object)"TLS_RSA_WITH_AES_256_GCM_SHA384 (0x009d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)158, (object)"TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 (0x009e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)159, (object)"TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 (0x009f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)160, (object)"TLS_DH_RSA_WITH_AES_128_GCM_SHA256 (0x00a0)");
            DictionaryHelper.SetValue((IDictionary)table, (object)161, (object)"TLS_DH_RSA_WITH_AES_256_GCM_SHA384 (0x00a1)");
            DictionaryHelper.SetValue((IDictionary)table, (object)162, (object)"TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 (0x00a2)");
            DictionaryHelper.SetValue((IDictionary)table, (object)163, (object)"TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 (0x00a3)");
            DictionaryHelper.SetValue((IDictionary)table, (object)164, (object)"TLS_DH_DSS_WITH_AES_128_GCM_SHA256 (0x00a4)");
            DictionaryHelper.SetValue((IDictionary)table, (object)165, (object)"TLS_DH_DSS_WITH_AES_256_GCM_SHA384 (0x00a5)");
            DictionaryHelper.SetValue((IDictionary)table, (object)166, (object)"TLS_DH_anon_WITH_AES_128_GCM_SHA256 (0x00a6)");
            DictionaryHelper.SetValue((IDictionary)table, (object)167, (object)"TLS_DH_anon_WITH_AES_256_GCM_SHA384 (0x00a7)");
            DictionaryHelper.SetValue((IDictionary)table, (object)168, (object)"TLS_PSK_WITH_AES_128_GCM_SHA256 (0x00a8)");
            DictionaryHelper.SetValue((IDictionary)table, (object)169, (object)"TLS_PSK_WITH_AES_256_GCM_SHA384 (0x00a9)");
            DictionaryHelper.SetValue((IDictionary)table, (object)170, (object)"TLS_DHE_PSK_WITH_AES_128_GCM_SHA256 (0x00aa)");
            DictionaryHelper.SetValue((IDictionary)table, (object)171, (object)"TLS_DHE_PSK_WITH_AES_256_GCM_SHA384 (0x00ab)");
            DictionaryHelper.SetValue((IDictionary)table, (object)172, (object)"TLS_RSA_PSK_WITH_AES_128_GCM_SHA256 (0x00ac)");
            DictionaryHelper.SetValue((IDictionary)table, (object)173, (object)"TLS_RSA_PSK_WITH_AES_256_GCM_SHA384 (0x00ad)");
            DictionaryHelper.SetValue((IDictionary)table, (object)174, (object)"TLS_PSK_WITH_AES_128_CBC_SHA256 (0x00ae)");
            DictionaryHelper.SetValue((IDictionary)table, (object)175, (object)"TLS_PSK_WITH_AES_256_CBC_SHA384 (0x00af)");
            DictionaryHelper.SetValue((IDictionary)table, (object)176, (object)"TLS_PSK_WITH_NULL_SHA256 (0x00b0)");
            DictionaryHelper.SetValue((IDictionary)table, (object)177, (object)"TLS_PSK_WITH_NULL_SHA384 (0x00b1)");
            DictionaryHelper.SetValue((IDictionary)table, (object)178, (object)"TLS_DHE_PSK_WITH_AES_128_CBC_SHA256 (0x00b2)");
            DictionaryHelper.SetValue((IDictionary)table, (object)179, (object)"TLS_DHE_PSK_WITH_AES_256_CBC_SHA384 (0x00b3)");
            DictionaryHelper.SetValue((IDictionary)table, (object)180, (object)"TLS_DHE_PSK_WITH_NULL_SHA256 (0x00b4)");
            DictionaryHelper.SetValue((IDictionary)table, (object)181, (object)"TLS_DHE_PSK_WITH_NULL_SHA384 (0x00b5)");
            DictionaryHelper.SetValue((IDictionary)table, (object)182, (object)"TLS_RSA_PSK_WITH_AES_128_CBC_SHA256 (0x00b6)");
            DictionaryHelper.SetValue((IDictionary)table, (object)183, (object)"TLS_RSA_PSK_WITH_AES_256_CBC_SHA384 (0x00b7)");
            DictionaryHelper.SetValue((IDictionary)table, (object)184, (object)"TLS_RSA_PSK_WITH_NULL_SHA256 (0x00b8)");
            DictionaryHelper.SetValue((IDictionary)table, (object)185, (object)"TLS_RSA_PSK_WITH_NULL_SHA384 (0x00b9)");
            DictionaryHelper.SetValue((IDictionary)table, (object)186, (object)"TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00ba)");
            DictionaryHelper.SetValue((IDictionary)table, (object)187, (object)"TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bb)");
            DictionaryHelper.SetValue((IDictionary)table, (object)188, (object)"TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00bc)");
            DictionaryHelper.SetValue((IDictionary)table, (object)189, (object)"TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bd)");
            DictionaryHelper.SetValue((IDictionary)table, (object)190, (object)"TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00be)");
            DictionaryHelper.SetValue((IDictionary)table, (object)191, (object)"TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA256 (0x00bf)");
            DictionaryHelper.SetValue((IDictionary)table, (object)192, (object)"TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c0)");
            DictionaryHelper.SetValue((IDictionary)table, (object)193, (object)"TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c1)");
            DictionaryHelper.SetValue((IDictionary)table, (object)194, (object)"TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c2)");
            DictionaryHelper.SetValue((IDictionary)table, (object)195, (object)"TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c3)");
            DictionaryHelper.SetValue((IDictionary)table, (object)196, (object)"TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c4)");
            DictionaryHelper.SetValue((IDictionary)table, (object)197, (object)"TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA256 (0x00c5)");
            // 49153 to 49177 (0xc001 to 0xc019) is the first id range that IsEcdheSuiteId accepts;
            // the SRP entries that follow, 49178 to 49186, fall in the gap before its second
            // range.
            DictionaryHelper.SetValue((IDictionary)table, (object)49153, (object)"TLS_ECDH_ECDSA_WITH_NULL_SHA (0xc001)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49154, (object)"TLS_ECDH_ECDSA_WITH_RC4_128_SHA (0xc002)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49155, (object)"TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc003)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49156, (object)"TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA (0xc004)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49157, (object)"TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA (0xc005)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49158, (object)"TLS_ECDHE_ECDSA_WITH_NULL_SHA (0xc006)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49159, (object)"TLS_ECDHE_ECDSA_WITH_RC4_128_SHA (0xc007)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49160, (object)"TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc008)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49161, (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA (0xc009)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49162, (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA (0xc00a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49163, (object)"TLS_ECDH_RSA_WITH_NULL_SHA (0xc00b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49164, (object)"TLS_ECDH_RSA_WITH_RC4_128_SHA (0xc00c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49165, (object)"TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA (0xc00d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49166, (object)"TLS_ECDH_RSA_WITH_AES_128_CBC_SHA (0xc00e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49167, (object)"TLS_ECDH_RSA_WITH_AES_256_CBC_SHA (0xc00f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49168, (object)"TLS_ECDHE_RSA_WITH_NULL_SHA (0xc010)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49169, (object)"TLS_ECDHE_RSA_WITH_RC4_128_SHA (0xc011)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49170, (object)"TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA (0xc012)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49171, (object)"TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (0xc013)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49172, (object)"TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (0xc014)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49173, (object)"TLS_ECDH_anon_WITH_NULL_SHA (0xc015)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49174, (object)"TLS_ECDH_anon_WITH_RC4_128_SHA (0xc016)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49175, (object)"TLS_ECDH_anon_WITH_3DES_EDE_CBC_SHA (0xc017)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49176, (object)"TLS_ECDH_anon_WITH_AES_128_CBC_SHA (0xc018)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49177, (object)"TLS_ECDH_anon_WITH_AES_256_CBC_SHA (0xc019)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49178, (object)"TLS_SRP_SHA_WITH_3DES_EDE_CBC_SHA (0xc01a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49179, (object)"TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA (0xc01b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49180, (object)"TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA (0xc01c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49181, (object)"TLS_SRP_SHA_WITH_AES_128_CBC_SHA (0xc01d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49182, (object)"TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA (0xc01e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49183, (object)"TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA (0xc01f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49184, (object)"TLS_SRP_SHA_WITH_AES_256_CBC_SHA (0xc020)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49185, (object)"TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA (0xc021)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49186, (object)"TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA (0xc022)");
            // 49187 to 49202 (0xc023 to 0xc032) is the second range that IsEcdheSuiteId accepts.
            DictionaryHelper.SetValue((IDictionary)table, (object)49187, (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 (0xc023)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49188, (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 (0xc024)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49189, (object)"TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 (0xc025)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49190, (object)"TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 (0xc026)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49191, (object)"TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (0xc027)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49192, (object)"TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (0xc028)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49193, (object)"TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 (0xc029)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49194, (object)"TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 (0xc02a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49195, (object)"TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49196, (object)"TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49197, (object)"TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49198, (object)"TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49199, (object)"TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (0xc02f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49200, (object)"TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (0xc030)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49201, (object)"TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 (0xc031)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49202, (object)"TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 (0xc032)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49203, (object)"TLS_ECDHE_PSK_WITH_RC4_128_SHA (0xc033)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49204, (object)"TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA (0xc034)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49205, (object)"TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA (0xc035)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49206, (object)"TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA (0xc036)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49207, (object)"TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256 (0xc037)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49208, (object)"TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384 (0xc038)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49209, (object)"TLS_ECDHE_PSK_WITH_NULL_SHA (0xc039)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49210, (object)"TLS_ECDHE_PSK_WITH_NULL_SHA256 (0xc03a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49211, (object)"TLS_ECDHE_PSK_WITH_NULL_SHA384 (0xc03b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49212, (object)"TLS_RSA_WITH_ARIA_128_CBC_SHA256 (0xc03c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49213, (object)"TLS_RSA_WITH_ARIA_256_CBC_SHA384 (0xc03d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49214, (object)"TLS_DH_DSS_WITH_ARIA_128_CBC_SHA256 (0xc03e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49215, (object)"TLS_DH_DSS_WITH_ARIA_256_CBC_SHA384 (0xc03f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49216, (object)"TLS_DH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc040)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49217, (object)"TLS_DH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc041)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49218, (object)"TLS_DHE_DSS_WITH_ARIA_128_CBC_SHA256 (0xc042)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49219, (object)"TLS_DHE_DSS_WITH_ARIA_256_CBC_SHA384 (0xc043)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49220, (object)"TLS_DHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc044)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49221, (object)"TLS_DHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc045)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49222, (object)"TLS_DH_anon_WITH_ARIA_128_CBC_SHA256 (0xc046)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49223, (object)"TLS_DH_anon_WITH_ARIA_256_CBC_SHA384 (0xc047)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49224, (object)"TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc048)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49225, (object)"TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc049)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49226, (object)"TLS_ECDH_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc04a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49227, (object)"TLS_ECDH_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc04b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49228, (object)"TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49229, (object)"TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49230, (object)"TLS_ECDH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49231, (object)"TLS_ECDH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49232, (object)"TLS_RSA_WITH_ARIA_128_GCM_SHA256 (0xc050)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49233, (object)"TLS_RSA_WITH_ARIA_256_GCM_SHA384 (0xc051)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49234, (object)"TLS_DHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc052)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49235, (object)"TLS_DHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc053)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49236, (object)"TLS_DH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc054)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49237, (object)"TLS_DH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc055)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49238, (object)"TLS_DHE_DSS_WITH_ARIA_128_GCM_SHA256 (0xc056)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49239, (object)"TLS_DHE_DSS_WITH_ARIA_256_GCM_SHA384 (0xc057)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49240, (object)"TLS_DH_DSS_WITH_ARIA_128_GCM_SHA256 (0xc058)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49241, (object)"TLS_DH_DSS_WITH_ARIA_256_GCM_SHA384 (0xc059)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49242, (object)"TLS_DH_anon_WITH_ARIA_128_GCM_SHA256 (0xc05a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49243, (object)"TLS_DH_anon_WITH_ARIA_256_GCM_SHA384 (0xc05b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49244, (object)"TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49245, (object)"TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49246, (object)"TLS_ECDH_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49247, (object)"TLS_ECDH_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49248, (object)"TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc060)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49249, (object)"TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc061)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49250, (object)"TLS_ECDH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc062)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49251, (object)"TLS_ECDH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc063)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49252, (object)"TLS_PSK_WITH_ARIA_128_CBC_SHA256 (0xc064)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49253, (object)"TLS_PSK_WITH_ARIA_256_CBC_SHA384 (0xc065)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49254, (object)"TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc066)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49255, (object)"TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc067)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49256, (object)"TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256 (0xc068)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49257, (object)"TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384 (0xc069)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49258, (object)"TLS_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49259, (object)"TLS_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49260, (object)"TLS_DHE_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49261, (object)"TLS_DHE_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49262, (object)"TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49263, (object)"TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49264, (object)"TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc070)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49265, (object)"TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc071)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49266, (object)"TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc072)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49267, (object)"TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc073)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49268, (object)"TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc074)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49269, (object)"TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc075)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49270, (object)"TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc076)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49271, (object)"TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc077)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49272, (object)"TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc078)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49273, (object)"TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc079)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49274, (object)"TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49275, (object)"TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49276, (object)"TLS_DHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49277, (object)"TLS_DHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49278, (object)"TLS_DH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49279, (object)"TLS_DH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49280, (object)"TLS_DHE_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49281, (object)"TLS_DHE_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc081)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49282, (object)"TLS_DH_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc082)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49283, (object)"TLS_DH_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc083)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49284, (object)"TLS_DH_anon_WITH_CAMELLIA_128_GCM_SHA256 (0xc084)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49285, (object)"TLS_DH_anon_WITH_CAMELLIA_256_GCM_SHA384 (0xc085)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49286, (object)"TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc086)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49287, (object)"TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc087)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49288, (object)"TLS_ECDH_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc088)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49289, (object)"TLS_ECDH_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc089)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49290, (object)"TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49291, (object)"TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49292, (object)"TLS_ECDH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49293, (object)"TLS_ECDH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49294, (object)"TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc08e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49295, (object)"TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc08f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49296, (object)"TLS_DHE_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc090)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49297, (object)"TLS_DHE_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc091)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49298, (object)"TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc092)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49299, (object)"TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc093)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49300, (object)"TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc094)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49301, (object)"TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc095)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49302, (object)"TLS_DHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc096)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49303, (object)"TLS_DHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc097)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49304, (object)"TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc098)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49305, (object)"TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc099)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49306, (object)"TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc09a)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49307, (object)"TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc09b)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49308, (object)"TLS_RSA_WITH_AES_128_CCM (0xc09c)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49309, (object)"TLS_RSA_WITH_AES_256_CCM (0xc09d)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49310, (object)"TLS_DHE_RSA_WITH_AES_128_CCM (0xc09e)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49311, (object)"TLS_DHE_RSA_WITH_AES_256_CCM (0xc09f)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49312, (object)"TLS_RSA_WITH_AES_128_CCM_8 (0xc0a0)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49313, (object)"TLS_RSA_WITH_AES_256_CCM_8 (0xc0a1)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49314, (object)"TLS_DHE_RSA_WITH_AES_128_CCM_8 (0xc0a2)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49315, (object)"TLS_DHE_RSA_WITH_AES_256_CCM_8 (0xc0a3)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49316, (object)"TLS_PSK_WITH_AES_128_CCM (0xc0a4)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49317, (object)"TLS_PSK_WITH_AES_256_CCM (0xc0a5)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49318, (object)"TLS_DHE_PSK_WITH_AES_128_CCM (0xc0a6)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49319, (object)"TLS_DHE_PSK_WITH_AES_256_CCM (0xc0a7)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49320, (object)"TLS_PSK_WITH_AES_128_CCM_8 (0xc0a8)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49321, (object)"TLS_PSK_WITH_AES_256_CCM_8 (0xc0a9)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49322, (object)"TLS_PSK_DHE_WITH_AES_128_CCM_8 (0xc0aa)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49323, (object)"TLS_PSK_DHE_WITH_AES_256_CCM_8 (0xc0ab)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49324, (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CCM (0xc0ac)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49325, (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CCM (0xc0ad)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49326, (object)"TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8 (0xc0ae)");
            DictionaryHelper.SetValue((IDictionary)table, (object)49327, (object)"TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8 (0xc0af)");
            DictionaryHelper.SetValue((IDictionary)table, (object)52243, (object)"TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc13)");
            DictionaryHelper.SetValue((IDictionary)table, (object)52244, (object)"TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc14)");
            DictionaryHelper.SetValue((IDictionary)table, (object)52245, (object)"TLS_DHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc15)");
            DictionaryHelper.SetValue((IDictionary)table, (object)65278, (object)"SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xfefe)");
            DictionaryHelper.SetValue((IDictionary)table, (object)65279, (object)"SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xfeff)");
            DictionaryHelper.SetValue((IDictionary)table, (object)65504, (object)"SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xffe0)");
            DictionaryHelper.SetValue((IDictionary)table, (object)65505, (object)"SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xffe1)");
            // Keys from here to 458944 exceed 65535; they are three-byte codes, such as 65664 for
            // 0x010080. The mask 16711680 in the static constructor would keep ids like these out
            // of the default list, but none of them has a template.
            DictionaryHelper.SetValue((IDictionary)table, (object)65664, (object)"SSL2_RC4_128_WITH_MD5 (0x010080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)131200, (object)"SSL2_RC4_128_EXPORT40_WITH_MD5 (0x020080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)196736, (object)"SSL2_RC2_128_CBC_WITH_MD5 (0x030080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)262272, (object)"SSL2_RC2_128_CBC_EXPORT40_WITH_MD5 (0x040080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)327808, (object)"SSL2_IDEA_128_CBC_WITH_MD5 (0x050080)");
            DictionaryHelper.SetValue((IDictionary)table, (object)393280, (object)"SSL2_DES_64_CBC_WITH_MD5 (0x060040)");
            DictionaryHelper.SetValue((IDictionary)table, (object)458944, (object)"SSL2_DES_192_EDE3_CBC_WITH_MD5 (0x0700c0)");
            // The TLS 1.3 ids go in last; 4867 and 4869 are written through the Tls13* constants,
            // which equal those numbers.
            DictionaryHelper.SetValue((IDictionary)table, (object)4865, (object)"TLS_AES_128_GCM_SHA256 (0x1301)");
            DictionaryHelper.SetValue((IDictionary)table, (object)4866, (object)"TLS_AES_256_GCM_SHA384 (0x1302)");
            DictionaryHelper.SetValue((IDictionary)table, (object)Tls13ChaCha20Poly1305Sha256Id, (object)"TLS_CHACHA20_POLY1305_SHA256 (0x1303)");
            DictionaryHelper.SetValue((IDictionary)table, (object)4868, (object)"TLS_AES_256_GCM_SHA384 (0x1304)");
            DictionaryHelper.SetValue((IDictionary)table, (object)Tls13Aes128GcmSha256AltId, (object)"TLS_AES_128_GCM_SHA256 (0x1305)");
            return table;
        }
        /// <summary>
        /// The name tables and lists are created first, then the templates, then the array that
        /// indexes them. Every template field the array reads must already be assigned: a field
        /// still null would be stored as a null entry and make the loop fail at GetSuiteId.
        /// </summary>
        static CipherSuite()
        {
            suitesById = new Hashtable();
            defaultSuites = new ObjectList();
            suiteNames = BuildNameTable();
            recommendedSuiteNames = ListCipherNames();
            // Each of the four pad arrays repeats a single byte value: InnerPad and OuterPad have
            // 48 bytes, and the two Md5 variants have 40. GetInnerPad and GetOuterPad pick between
            // them by hash code.
            InnerPad = new byte[48]
            {
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54
            };
            InnerPadMd5 = new byte[40]
            {
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54,
                (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54, (byte) 54
            };
            OuterPad = new byte[48]
            {
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92
            };
            OuterPadMd5 = new byte[40]
            {
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92,
                (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92, (byte) 92
            };
            // The TLS 1.3 templates use key exchange 0, strength 0 and version 772. Because 0
            // matches none of the key-exchange predicates, SelectBestSuite accepts these suites
            // only through its preferTls13 branch.
            Aes128GcmSha256 = new CipherSuite("TLS_AES_128_GCM_SHA256", 4865, 0, 3, "AES-GCM", 128, 1, 0, 772);
            Aes256GcmSha384 = new CipherSuite("TLS_AES_256_GCM_SHA384", 4866, 0, 4, "AES-GCM", 256, 2, 0, 772);
            ChaCha20Poly1305Sha256 = new CipherSuite("TLS_CHACHA20_POLY1305_SHA256", Tls13ChaCha20Poly1305Sha256Id, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772);
            // Templates passing 771 are removed by FilterSuiteIds whenever maxVersion is below
            // 771, for example 769.
            DheRsaAes256CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12, 771);
            DheDssAes256CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12, 771);
            // These use the eight-argument constructor, so their version is 768 and they survive
            // any maxVersion of 768 or more.
            DheRsaAes256CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);
            DheDssAes256CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12);
            DheRsaAes128CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12, 771);
            DheDssAes128CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12, 771);
            DheRsaAes128CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12);
            DheDssAes128CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12);
            DheRsa3desEdeCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);
            DheDss3desEdeCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);
            DheRsaDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);
            DheDssDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);
            // The four export DES40 templates (key exchange 6, 8, 2 and 10) are the ones IsWeak
            // flags. Their keyLength is 40 / 8 = 5, and GetSaltLength returns 8 for them because
            // their algorithm is "DES".
            DheDssExportDes40CbcSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);
            DheRsaExportDes40CbcSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
            RsaAes256CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12, 771);
            // The DH_ANON and ECDH_ANON templates are registered by id but never enter
            // defaultSuites, so name-based lookups do not find them, while CreateSuite and
            // SelectBestSuite still can.
            DhAnonAes256CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12, 771);
            RsaAes256CbcSha2 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);
            DhAnonAes256CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);
            RsaAes128CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12, 771);
            DhAnonAes128CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12, 771);
            RsaAes128CbcSha2 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", CipherSuite.RsaAes128CbcSha, 1, 2, "AES", 128, 1, 12);
            DhAnonAes128CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12);
            Rsa3desEdeCbcSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);
            DhAnon3desEdeCbcSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);
            RsaDesCbcSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);
            DhAnonDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);
            RsaExportDes40CbcSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12);
            DhAnonExportDes40CbcSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12);
            // Hash code 1 (MD5) gives these HMACMD5 and the 48-byte pads. IsStreamCipher reports
            // true only if CryptoUtilities creates an Rc4Cipher for the name "RC4".
            RsaRc4128Md5 = new CipherSuite("TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12);
            RsaRc4128Sha = new CipherSuite("TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12);
            DhAnonRc4128Md5 = new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12);
            // These are the TLS 1.2 AES-GCM templates. The SHA-384 ones (hash code 4) get
            // versionAllowance 2 and the SHA-256 ones get 1.
            RsaAes128GcmSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_GCM_SHA256", 156, 1, 3, "AES-GCM", 128, 1, 12, 771);
            RsaAes256GcmSha384 = new CipherSuite("TLS_RSA_WITH_AES_256_GCM_SHA384", 157, 1, 4, "AES-GCM", 256, 2, 12, 771);
            DheRsaAes128GcmSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 158, 7, 3, "AES-GCM", 128, 1, 12, 771);
            DheRsaAes256GcmSha384 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 159, 7, 4, "AES-GCM", 256, 2, 12, 771);
            DhRsaAes128GcmSha256 = new CipherSuite("TLS_DH_RSA_WITH_AES_128_GCM_SHA256", 160, 4, 3, "AES-GCM", 128, 1, 12, 771);
            DhRsaAes256GcmSha384 = new CipherSuite("TLS_DH_RSA_WITH_AES_256_GCM_SHA384", 161, 4, 4, "AES-GCM", 256, 2, 12, 771);
            DheDssAes128GcmSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_GCM_SHA256", 162, 5, 3, "AES-GCM", 128, 1, 12, 771);
            DheDssAes256GcmSha384 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_GCM_SHA384", 163, 5, 4, "AES-GCM", 256, 2, 12, 771);
            DhDssAes128GcmSha256 = new CipherSuite("TLS_DH_DSS_WITH_AES_128_GCM_SHA256", 164, 3, 3, "AES-GCM", 128, 1, 12, 771);
            DhDssAes256GcmSha384 = new CipherSuite("TLS_DH_DSS_WITH_AES_256_GCM_SHA384", 165, 3, 4, "AES-GCM", 256, 2, 12, 771);
            DhAnonAes128GcmSha256 = new CipherSuite("TLS_DH_anon_WITH_AES_128_GCM_SHA256", 166, 9, 3, "AES-GCM", 128, 1, 12, 771);
            DhAnonAes256GcmSha384 = new CipherSuite("TLS_DH_anon_WITH_AES_256_GCM_SHA384", 167, 9, 4, "AES-GCM", 256, 2, 12, 771);
            // The EC CBC-SHA templates pass 769, so a maxVersion of 768 drops them. Their key
            // exchange comes from the named constants, except ECDHE_RSA, which passes a literal 12
            // equal to KeyExchangeEcdhEphemeralRsa.
            EcdhEcdsa3desEdeCbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA", 49155, KeyExchangeEcdhEcdsa, 2, "3DES", 192, 1, 12, 769);
            EcdhEcdsaAes128CbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", 49156, KeyExchangeEcdhEcdsa, 2, "AES", 128, 1, 12, 769);
            EcdhEcdsaAes256CbcSha = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", 49157, KeyExchangeEcdhEcdsa, 2, "AES", 256, 1, 12, 769);
            EcdheEcdsa3desEdeCbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", 49160, KeyExchangeEcdhEphemeralEcdsa, 2, "3DES", 192, 1, 12, 769);
            EcdheEcdsaAes128CbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 49161, KeyExchangeEcdhEphemeralEcdsa, 2, "AES", 128, 1, 12, 769);
            EcdheEcdsaAes256CbcSha = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 49162, KeyExchangeEcdhEphemeralEcdsa, 2, "AES", 256, 1, 12, 769);
            EcdhRsa3desEdeCbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA", 49165, KeyExchangeEcdhRsa, 2, "3DES", 192, 1, 12, 769);
            EcdhRsaAes128CbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", 49166, KeyExchangeEcdhRsa, 2, "AES", 128, 1, 12, 769);
            EcdhRsaAes256CbcSha = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", 49167, KeyExchangeEcdhRsa, 2, "AES", 256, 1, 12, 769);
            EcdheRsa3desEdeCbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 49170, 12, 2, "3DES", 192, 1, 12, 769);
            EcdheRsaAes128CbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 49171, 12, 2, "AES", 128, 1, 12, 769);
            EcdheRsaAes256CbcSha = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 49172, 12, 2, "AES", 256, 1, 12, 769);
            EcdhAnon3desEdeCbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_3DES_EDE_CBC_SHA", 49175, KeyExchangeEcdhAnon, 2, "3DES", 192, 1, 12, 769);
            EcdhAnonAes128CbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_AES_128_CBC_SHA", 49176, KeyExchangeEcdhAnon, 2, "AES", 128, 1, 12, 769);
            EcdhAnonAes256CbcSha = new CipherSuite("TLS_ECDH_ANON_WITH_AES_256_CBC_SHA", 49177, KeyExchangeEcdhAnon, 2, "AES", 256, 1, 12, 769);
            // The EC CBC-SHA256 and SHA384 templates pass 771; the SHA384 ones pair hash code 4
            // with versionAllowance 2.
            EcdheEcdsaAes128CbcSha256 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 49187, KeyExchangeEcdhEphemeralEcdsa, 3, "AES", 128, 1, 12, 771);
            EcdheEcdsaAes256CbcSha384 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 49188, KeyExchangeEcdhEphemeralEcdsa, 4, "AES", 256, 2, 12, 771);
            EcdhEcdsaAes128CbcSha256 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256", 49189, KeyExchangeEcdhEcdsa, 3, "AES", 128, 1, 12, 771);
            EcdhEcdsaAes256CbcSha384 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384", 49190, KeyExchangeEcdhEcdsa, 4, "AES", 256, 2, 12, 771);
            EcdheRsaAes128CbcSha256 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 49191, 12, 3, "AES", 128, 1, 12, 771);
            EcdheRsaAes256CbcSha384 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 49192, 12, 4, "AES", 256, 2, 12, 771);
            EcdhRsaAes128CbcSha256 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256", 49193, KeyExchangeEcdhRsa, 3, "AES", 128, 1, 12, 771);
            EcdhRsaAes256CbcSha384 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384", 49194, KeyExchangeEcdhRsa, 4, "AES", 256, 2, 12, 771);
            EcdheEcdsaAes128GcmSha256 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 49195, KeyExchangeEcdhEphemeralEcdsa, 3, "AES-GCM", 128, 1, 12, 771);
            EcdheEcdsaAes256GcmSha384 = new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 49196, KeyExchangeEcdhEphemeralEcdsa, 4, "AES-GCM", 256, 2, 12, 771);
            EcdhEcdsaAes128GcmSha256 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256", 49197, KeyExchangeEcdhEcdsa, 3, "AES-GCM", 128, 1, 12, 771);
            EcdhEcdsaAes256GcmSha384 = new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384", 49198, KeyExchangeEcdhEcdsa, 4, "AES-GCM", 256, 2, 12, 771);
            EcdheRsaAes128GcmSha256 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 49199, 12, 3, "AES-GCM", 128, 1, 12, 771);
            EcdheRsaAes256GcmSha384 = new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 49200, 12, 4, "AES-GCM", 256, 2, 12, 771);
            EcdhRsaAes128GcmSha256 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256", 49201, KeyExchangeEcdhRsa, 3, "AES-GCM", 128, 1, 12, 771);
            EcdhRsaAes256GcmSha384 = new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384", 49202, KeyExchangeEcdhRsa, 4, "AES-GCM", 256, 2, 12, 771);
            // The array order is the preference order. suitesById ignores it, but defaultSuites
            // keeps it, so FilterSuiteIds with '*' yields ids in exactly this order. The last 13
            // entries are the anonymous templates, which are left out of defaultSuites, so the
            // default list holds 64 suites.
            CipherSuite[] suites = new CipherSuite[77]
            {
                Aes256GcmSha384,
                ChaCha20Poly1305Sha256,
                Aes128GcmSha256,
                EcdheEcdsaAes256GcmSha384,
                EcdheEcdsaAes128GcmSha256,
                EcdheRsaAes128GcmSha256,
                EcdheRsaAes256GcmSha384,
                EcdhEcdsaAes256GcmSha384,
                RsaAes256GcmSha384,
                RsaAes128GcmSha256,
                EcdhEcdsaAes128GcmSha256,
                DheDssAes256GcmSha384,
                DheRsaAes256GcmSha384,
                EcdhRsaAes256GcmSha384,
                EcdhRsaAes128GcmSha256,
                DheRsaAes128GcmSha256,
                DheDssAes128GcmSha256,
                DhRsaAes128GcmSha256,
                DhRsaAes256GcmSha384,
                DhDssAes128GcmSha256,
                DhDssAes256GcmSha384,
                EcdheEcdsaAes256CbcSha384,
                EcdheEcdsaAes128CbcSha256,
                EcdhEcdsaAes256CbcSha384,
                DheDssAes256CbcSha256,
                RsaAes256CbcSha256,
                EcdheRsaAes256CbcSha384,
                EcdhRsaAes256CbcSha384,
                DheRsaAes256CbcSha256,
                DheRsaAes128CbcSha256,
                EcdheRsaAes128CbcSha256,
                RsaAes128CbcSha256,
                EcdhEcdsaAes128CbcSha256,
                EcdhRsaAes128CbcSha256,
                DheDssAes128CbcSha256,
                RsaAes256CbcSha2,
                EcdheEcdsaAes256CbcSha,
                EcdheRsaAes256CbcSha,
                EcdhEcdsaAes256CbcSha,
                DheRsaAes256CbcSha,
                EcdhRsaAes256CbcSha,
                DheDssAes256CbcSha,
                RsaAes128CbcSha2,
                EcdheRsaAes128CbcSha,
                EcdheEcdsaAes128CbcSha,
                EcdhEcdsaAes128CbcSha,
                EcdhRsaAes128CbcSha,
                DheRsaAes128CbcSha,
                DheDssAes128CbcSha,
                EcdheEcdsa3desEdeCbcSha,
                EcdheRsa3desEdeCbcSha,
                EcdhEcdsa3desEdeCbcSha,
                EcdhRsa3desEdeCbcSha,
                DheRsa3desEdeCbcSha,
                DheDss3desEdeCbcSha,
                Rsa3desEdeCbcSha,
                RsaDesCbcSha,
                DheRsaDesCbcSha,
                DheDssDesCbcSha,
                RsaRc4128Md5,
                RsaRc4128Sha,
                DheDssExportDes40CbcSha,
                DheRsaExportDes40CbcSha,
                RsaExportDes40CbcSha,
                DhAnonAes256GcmSha384,
                DhAnonAes128GcmSha256,
                DhAnonAes256CbcSha256,
                EcdhAnonAes256CbcSha,
                DhAnonAes256CbcSha,
                DhAnonAes128CbcSha256,
                EcdhAnonAes128CbcSha,
                DhAnonAes128CbcSha,
                EcdhAnon3desEdeCbcSha,
                DhAnon3desEdeCbcSha,
                DhAnonDesCbcSha,
                DhAnonExportDes40CbcSha,
                DhAnonRc4128Md5
            };
            defaultSuites.Clear();
            suitesById.Clear();
            for (int index = 0; index < suites.Length; index++)
            {
                // Every template, anonymous ones included, becomes reachable by id for CreateSuite
                // and SelectBestSuite.
                DictionaryHelper.SetValue((IDictionary)suitesById, (object)suites[index].GetSuiteId(), (object)suites[index]);
                // 16711680 is 0xFF0000, so any id with a bit set in bits 16 to 23 is kept out of
                // the default list. All 77 ids here are below 65536, so in practice only
                // IsAnonymous removes entries.
                if ((suites[index].GetSuiteId() & 16711680) == 0 && !suites[index].IsAnonymous())
                {
                    defaultSuites.Add((object)suites[index]);
                }
            }
        }
        /// <summary>
        /// Uses 768 as the protocol version, which puts no limit on the suite for any maxVersion of
        /// 768 or more.
        /// </summary>
        public CipherSuite(string name, int id, int keyExchange, int hashAlgorithm, string algorithmName, int keyBits, int versionAllowance, int strength)
            : this(name, id, keyExchange, hashAlgorithm, algorithmName, keyBits, versionAllowance, strength, 768)
        {
        }
        /// <summary>
        /// Only stores its arguments; no cipher or MAC exists until Initialize runs. keyBits is
        /// turned into bytes with integer division, and CloneInitialized passes keyLength * 8 back.
        /// A bit count that is not a multiple of 8 would therefore not survive cloning; for
        /// example, 44 would come back as 40.
        /// </summary>
        public CipherSuite(string name, int id, int keyExchange, int hashAlgorithm, string algorithmName, int keyBits, int versionAllowance, int strength, int protocolVersion)
        {
            this.name = name;
            this.id = id;
            this.keyExchange = keyExchange;
            this.hashAlgorithm = hashAlgorithm;
            this.versionAllowance = versionAllowance;
            this.strength = strength;
            this.algorithmName = algorithmName;
            keyLength = keyBits / 8;
            this.protocolVersion = protocolVersion;
        }
        /// <summary>
        /// Must run once before any key, MAC or transform call. It creates the cipher named by
        /// algorithmName, configures it for AEAD or for CBC use, and then creates the HMAC.
        /// useAlternateProvider only changes how CreateCipher looks the algorithm up.
        /// </summary>
        public void Initialize(bool useAlternateProvider)
        {
            cipher = CreateCipher(algorithmName, useAlternateProvider);
            if (cipher == null)
            {
                // A name that neither lookup in CreateCipher can resolve stops initialization
                // here, before any MAC is created, so CreateSuite passes the exception to its
                // caller.
                throw new CryptoException2("Cipher Algorithm '" + algorithmName + "' not supported");
            }
            // Block ciphers get CBC with PaddingMode.None. The caller must therefore hand
            // EncryptBlock and DecryptBlock data already padded to whole blocks, and must strip
            // the padding itself after decryption.
            if (!IsAeadCipher())
            {
                CryptoUtilities.SetCipherMode(cipher, CipherMode.CBC);
                CryptoUtilities.SetPaddingMode(cipher, PaddingMode.None);
            }
            else if (cipher is NonceCipher)
            {
                (cipher as NonceCipher).SetSealed(true);
            }
            // Runs after the cipher is set up. It yields null for hash codes outside 1 to 4, and
            // then GetHashLength, ComputeHmac and SetMacKey have no HMAC to work with.
            mac = CreateMac();
        }
        public string GetAlgorithmName()
        {
            return algorithmName;
        }
        public SymmetricAlgorithm GetSymmetricAlgorithm()
        {
            return cipher;
        }
        /// <summary>
        /// Converts the HMAC output size from bits to bytes; for example, HMACSHA256's 256 bits
        /// gives 32 and HMACSHA384's 384 bits gives 48.
        /// </summary>
        public int GetHashLength()
        {
            return CryptoUtilities.GetHashSize((HashAlgorithm)mac) / 8;
        }
        /// <summary>
        /// In bits, as the cipher reports it; GetIvLength divides it by 8.
        /// </summary>
        public int GetBlockSize()
        {
            return cipher.BlockSize;
        }
        public int GetKeyLength()
        {
            return keyLength;
        }
        /// <summary>
        /// For weak (export) suites the answer depends only on the algorithm name: 8 for "DES" and
        /// 16 for anything else. Other suites use the key length. For example, RsaExportDes40CbcSha
        /// gives 8 even though its key is 5 bytes, and DheRsaAes256CbcSha gives 32.
        /// </summary>
        public int GetSaltLength()
        {
            if (IsWeak())
            {
                if (!algorithmName.Equals("DES"))
                {
                    return FlagLevel16;
                }
                return 8;
            }
            return GetKeyLength();
        }
        /// <summary>
        /// The three TLS 1.3 ids get 12 bytes. Every other suite gets the block size in bytes, so
        /// AES with a 128-bit block gives 16 and DES or 3DES with a 64-bit block gives 8.
        /// </summary>
        public int GetIvLength()
        {
            if (id == 4865 || id == 4866 || id == Tls13ChaCha20Poly1305Sha256Id)
            {
                return 12;
            }
            return GetBlockSize() / 8;
        }
        public int GetKeyExchangeKind()
        {
            return keyExchange;
        }
        /// <summary>
        /// Groups the codes into display labels. Code 0, used by the TLS 1.3 templates, and any
        /// code above 15 return null, so code that formats this text must handle null.
        /// </summary>
        public string GetKeyExchangeName()
        {
            switch (GetKeyExchangeKind())
            {
                case 1:
                case 2:
                    {
                        return "RSA";
                    }
                case 3:
                case 4:
                    {
                        return "DH";
                    }
                case 13:
                case 14:
                    {
                        return "ECDH";
                    }
                case 5:
                case 6:
                case 7:
                case 8:
                    {
                        return "DH Ephemeral";
                    }
                case 11:
                    {
                        return "ECDH Ephemeral ECDSA";
                    }
                case 12:
                    {
                        return "ECDH Ephemeral RSA";
                    }
                case 9:
                case 10:
                    {
                        return "DH Anonymous";
                    }
                case 15:
                    {
                        return "ECDH Anonymous";
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        /// <summary>
        /// A null or empty iv leaves the cipher's current IV untouched, while the key is always
        /// replaced. This must run before the first GetEncryptor or GetDecryptor, because those
        /// cache a transform made from the cipher's state at that moment.
        /// </summary>
        public void SetKeyAndIv(byte[] key, byte[] iv)
        {
            if (iv != null && iv.Length != 0)
            {
                CryptoUtilities.SetIV(cipher, iv);
            }
            CryptoUtilities.SetKey(cipher, key);
        }
        public byte[] GetKeyBytes()
        {
            return CryptoUtilities.GetKey(cipher);
        }
        /// <summary>
        /// Keys the HMAC and keeps the caller's array for GetMacKey. Call it after Initialize,
        /// since mac is created there.
        /// </summary>
        public void SetMacKey(byte[] key)
        {
            CryptoUtilities.SetHmacKey(mac, key);
            macKey = key;
        }
        /// <summary>
        /// Only stores the reference for GetFixedIv; nothing else in this class uses it.
        /// </summary>
        public void SetFixedIv(byte[] iv)
        {
            fixedIv = iv;
        }
        public byte[] GetFixedIv()
        {
            return fixedIv;
        }
        /// <summary>
        /// Returns 16 for AEAD ciphers and 0 otherwise; 16 bytes is the 128-bit tag length that
        /// ProcessAad sets.
        /// </summary>
        public int GetPaddingSize()
        {
            if (!IsAeadCipher())
            {
                return 0;
            }
            return FlagLevel16;
        }
        public byte[] GetMacKey()
        {
            return macKey;
        }
        /// <summary>
        /// True only when the cipher object is an Rc4Cipher, so it is false on an uninitialized
        /// template.
        /// </summary>
        public bool IsStreamCipher()
        {
            return cipher is Rc4Cipher;
        }
        /// <summary>
        /// Decides the AEAD path in Initialize, ProcessAad, EncryptBlock and DecryptBlock; it is
        /// false on a template because cipher is null there.
        /// </summary>
        public bool IsAeadCipher()
        {
            return cipher is AeadAlgorithm;
        }
        /// <summary>
        /// Created on first use and then reused for every later block. For CBC this means the
        /// transform carries its chaining state from one call to the next. Changing the key with
        /// SetKeyAndIv afterwards does not rebuild a transform that is already cached.
        /// </summary>
        public ICryptoTransform GetEncryptor()
        {
            if (encryptor == null)
            {
                encryptor = cipher.CreateEncryptor();
            }
            return encryptor;
        }
        /// <summary>
        /// Cached the same way as the encryptor. For AEAD ciphers, ProcessAad replaces it for each
        /// record.
        /// </summary>
        public ICryptoTransform GetDecryptor()
        {
            if (decryptor == null)
            {
                decryptor = cipher.CreateDecryptor();
            }
            return decryptor;
        }
        /// <summary>
        /// Hash code 1 gets the 48-byte InnerPad and every other code gets the 40-byte InnerPadMd5.
        /// The caller receives the shared array itself.
        /// </summary>
        public byte[] GetInnerPad()
        {
            if (hashAlgorithm == 1)
            {
                return InnerPad;
            }
            return InnerPadMd5;
        }
        /// <summary>
        /// Chooses between the shared arrays in the same way as GetInnerPad: hash code 1 gets the
        /// 48-byte OuterPad and every other code gets OuterPadMd5.
        /// </summary>
        public byte[] GetOuterPad()
        {
            if (hashAlgorithm == 1)
            {
                return OuterPad;
            }
            return OuterPadMd5;
        }
        /// <summary>
        /// Names hash codes 1 to 5 and returns null for 0 or anything else, so the TLS 1.3
        /// templates, which use codes 3 and 4, get a name.
        /// </summary>
        public string GetHashName()
        {
            switch (hashAlgorithm)
            {
                case 1:
                    {
                        return "MD5";
                    }
                case 2:
                    {
                        return "SHA1";
                    }
                case 3:
                    {
                        return "SHA256";
                    }
                case 4:
                    {
                        return "SHA384";
                    }
                case 5:
                    {
                        return "SHA512";
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        public int GetProtocolVersion()
        {
            return protocolVersion;
        }
        /// <summary>
        /// This raw code is what ComputeHmacOf, ComputePHash, ComputePrf and ComputePrfDefault
        /// expect as their hash argument.
        /// </summary>
        public int GetHashId()
        {
            return hashAlgorithm;
        }
        /// <summary>
        /// Uses the instance HMAC keyed by SetMacKey; each call hashes one whole buffer, and mac
        /// must be non-null.
        /// </summary>
        public byte[] ComputeHmac(byte[] data)
        {
            return mac.ComputeHash(data);
        }
        /// <summary>
        /// Call before each AEAD EncryptBlock or DecryptBlock; for non-AEAD ciphers it returns at
        /// once. A non-empty tag builds a decryptor that is given the tag, and a null or empty tag
        /// builds an encryptor. The key is read from cipher.Key, so SetKeyAndIv must have run
        /// first.
        /// </summary>
        public void ProcessAad(byte[] nonce, byte[] associatedData, byte[] tag)
        {
            if (!IsAeadCipher())
            {
                return;
            }
            // The AEAD transforms take key, nonce and associated data when made, so each record gets
            // a new one, with a 128-bit tag.
            AeadAlgorithm aead = (AeadAlgorithm)cipher;
            // 128 bits is 16 bytes, matching GetPaddingSize for AEAD suites.
            aead.SetTagLength(128);
            if (tag != null && tag.Length != 0)
            {
                decryptor = aead.CreateGcmDecryptor(cipher.Key, nonce, associatedData, tag);
            }
            else
            {
                encryptor = aead.CreateGcmEncryptor(cipher.Key, nonce, associatedData);
            }
        }
        /// <summary>
        /// AEAD: the output is the ciphertext from TransformFinalBlock followed by the tag, so it
        /// is 16 bytes longer than the input; the matching ProcessAad call must come first. CBC or
        /// stream: the input array is transformed in place and that same array is returned, so the
        /// caller's plaintext buffer is overwritten.
        /// </summary>
        public byte[] EncryptBlock(byte[] data)
        {
            ICryptoTransform transform = GetEncryptor();
            byte[] result = data;
            if (IsAeadCipher())
            {
                // The tag can only be read after TransformFinalBlock has run, which is why the
                // final block is computed first; the transform must also implement ICryptoStream
                // or the cast fails.
                result = TlsUtilities.Concat(transform.TransformFinalBlock(data, 0, data.Length), ((ICryptoStream)(object)transform).GetTag());
            }
            else
            {
                // Source and destination are the same array at offset 0. With PaddingMode.None the
                // length must be a whole number of blocks for CBC ciphers.
                transform.TransformBlock(data, 0, data.Length, result, 0);
            }
            return result;
        }
        /// <summary>
        /// AEAD: TransformFinalBlock returns the plaintext, checked against the tag that ProcessAad
        /// gave the decryptor, and a fresh array is returned. Otherwise the data is decrypted in
        /// place and the same array is returned, with any record padding still present.
        /// </summary>
        public byte[] DecryptBlock(byte[] data)
        {
            ICryptoTransform transform = GetDecryptor();
            byte[] result = data;
            if (IsAeadCipher())
            {
                result = transform.TransformFinalBlock(data, 0, data.Length);
            }
            else
            {
                transform.TransformBlock(data, 0, data.Length, result, 0);
            }
            return result;
        }
        public string GetSuiteName()
        {
            return name;
        }
        public int GetSuiteId()
        {
            return id;
        }
        /// <summary>
        /// True for codes 9 and 10 (DH anonymous) and 15 (ECDH anonymous). The static constructor
        /// uses it to keep these suites out of defaultSuites, and SelectBestSuite uses it to accept
        /// them without a certificate.
        /// </summary>
        public bool IsAnonymous()
        {
            if (keyExchange != 9 && keyExchange != 10)
            {
                return keyExchange == KeyExchangeEcdhAnon;
            }
            return true;
        }
        /// <summary>
        /// True for codes 1, 2, 4, 7, 8 and 12. Code 4 is the key exchange of the DH_RSA templates,
        /// so SelectBestSuite pairs those with an RSA certificate too.
        /// </summary>
        public bool UsesRsaKeyExchange()
        {
            if (keyExchange != KeyExchangeRsa && keyExchange != KeyExchangeRsaExport && keyExchange != KeyExchangeDhStatic && keyExchange != 7 && keyExchange != KeyExchangeDheRsaExport)
            {
                return keyExchange == KeyExchangeEcdhEphemeralRsa;
            }
            return true;
        }
        /// <summary>
        /// True for codes 3, 5 and 6: the DH_DSS, DHE_DSS and DHE_DSS export templates, which
        /// SelectBestSuite pairs with a certificate of key algorithm 2.
        /// </summary>
        public bool UsesDsaKeyExchange()
        {
            if (keyExchange != KeyExchangeDh && keyExchange != 5)
            {
                return keyExchange == 6;
            }
            return true;
        }
        /// <summary>
        /// True for codes 2, 6, 8 and 10, the four export key exchanges. FilterSuiteIds and
        /// SelectBestSuite drop such suites unless allowWeak is set, and GetSaltLength branches on
        /// this too.
        /// </summary>
        public bool IsWeak()
        {
            if (keyExchange != KeyExchangeRsaExport && keyExchange != KeyExchangeDheRsaExport && keyExchange != 6)
            {
                return keyExchange == 10;
            }
            return true;
        }
        /// <summary>
        /// Covers codes 11 to 15, both ephemeral and static, anonymous ECDH included.
        /// </summary>
        public bool UsesEcKeyExchange()
        {
            if (!UsesEphemeralEcdh())
            {
                return UsesStaticEcdh();
            }
            return true;
        }
        /// <summary>
        /// Codes 13, 14 and 15. In SelectBestSuite these suites need the certificate's curve among
        /// the offered groups, while ephemeral ones do not.
        /// </summary>
        public bool UsesStaticEcdh()
        {
            if (keyExchange != KeyExchangeEcdhEcdsa && keyExchange != KeyExchangeEcdhRsa)
            {
                return keyExchange == KeyExchangeEcdhAnon;
            }
            return true;
        }
        /// <summary>
        /// Codes 11 and 12.
        /// </summary>
        public bool UsesEphemeralEcdh()
        {
            if (keyExchange != KeyExchangeEcdhEphemeralEcdsa)
            {
                return keyExchange == KeyExchangeEcdhEphemeralRsa;
            }
            return true;
        }
        /// <summary>
        /// The suite name is upper-cased but the list is not, and the search is an ordinal
        /// substring search. A list therefore has to be written in upper case to match, and a
        /// shorter name matches inside a longer one: 'TLS_RSA_WITH_AES_128_CBC_SHA' is found in a
        /// list that only holds 'TLS_RSA_WITH_AES_128_CBC_SHA256'.
        /// </summary>
        public bool ContainsSuiteName(string list)
        {
            return list.IndexOf(name.ToUpper(CultureInfo.InvariantCulture), StringComparison.Ordinal) >= 0;
        }
        /// <summary>
        /// Version 771 returns the allowance directly. Any other value is cut to its low 16 bits
        /// and passed to TlsSession.IsTls13Version; it returns the allowance only if that check
        /// accepts it, and 0 otherwise. So 769 yields 0 unless that check accepts it.
        /// </summary>
        public int GetVersionAllowance(int version)
        {
            if (version != 771)
            {
                if (TlsSession.IsTls13Version((int)(short)(version & 65535)))
                {
                    return versionAllowance;
                }
                return 0;
            }
            return versionAllowance;
        }
        public int GetStrength()
        {
            return strength;
        }
        /// <summary>
        /// Returns the id of the default suite whose name equals suiteName ignoring case, or -1.
        /// The recommended check upper-cases suiteName first, so 'tls_rsa_with_aes_256_cbc_sha'
        /// passes it and resolves to 53. Anonymous suites and suites known only to the name table
        /// are not in defaultSuites, so they always give -1.
        /// </summary>
        public static int FindSuiteId(string suiteName, bool recommendedOnly)
        {
            if (recommendedOnly && !recommendedSuiteNames.Contains(suiteName.ToUpper(CultureInfo.InvariantCulture)))
            {
                return -1;
            }
            for (int index = 0; index < defaultSuites.GetCount(); index++)
            {
                if (StringHelper.EqualsIgnoreCase(((CipherSuite)defaultSuites.Get(index)).name, suiteName))
                {
                    return ((CipherSuite)defaultSuites.Get(index)).id;
                }
            }
            return -1;
        }
        /// <summary>
        /// Turns a ';'-separated list of names, or a filter containing '*', into suite ids, trimmed
        /// by weakness, by maxVersion, by mode and optionally by the recommended list. For example,
        /// filter 'TLS_RSA_WITH_AES_128_CBC_SHA;TLS_AES_128_GCM_SHA256' with maxVersion 771 finds
        /// both templates, then drops the 772 one, and returns [47].
        /// </summary>
        public static int[] FilterSuiteIds(string filter, int maxVersion, bool allowWeak, int mode, bool recommendedOnly)
        {
            ObjectList selected = new ObjectList();
            int[] result;
            // Starts from a copy of the default list, so the removals below never touch the shared
            // static list.
            for (int index = 0; index < defaultSuites.GetCount(); index++)
            {
                selected.Add(defaultSuites.Get(index));
            }
            // A '*' anywhere keeps the whole default list in preference order and ignores any
            // names beside it. Without '*', the list is rebuilt in the filter's own order.
            if (filter.IndexOf("*", StringComparison.Ordinal) == -1)
            {
                // Each token is matched exactly and case-sensitively by FindDefaultSuite. Unknown
                // or anonymous names are skipped without error, and a name given twice is added
                // twice.
                string[] names = StringHelper.Tokenize(filter, ";", true);
                selected = new ObjectList();
                for (int index = 0; index < names.Length; index++)
                {
                    CipherSuite found = FindDefaultSuite(names[index]);
                    if (found != null)
                    {
                        selected.Add((object)found);
                    }
                }
            }
            // Builds a new list instead of removing entries in place, keeping the order of the
            // remaining suites.
            if (!allowWeak)
            {
                ObjectList previous = selected;
                selected = new ObjectList();
                for (int index = 0; index < previous.GetCount(); index++)
                {
                    CipherSuite suite = (CipherSuite)previous.Get(index);
                    if (!suite.IsWeak())
                    {
                        selected.Add((object)suite);
                    }
                }
            }
            // Walks backwards so that RemoveIndex never shifts an entry not yet visited. A suite
            // is dropped when its version is above maxVersion, or when mode is 12288 and its
            // version is below 772, which leaves only TLS 1.3 suites in that mode.
            for (int index = selected.GetCount() - 1; index >= 0; index--)
            {
                CipherSuite suite = (CipherSuite)selected.Get(index);
                if (suite.protocolVersion > maxVersion)
                {
                    selected.RemoveIndex(index);
                }
                else if (mode == 12288 && suite.protocolVersion < 772)
                {
                    selected.RemoveIndex(index);
                }
            }
            // Compares the stored name exactly against the upper-case recommended list. No TLS 1.3
            // name is in that list, so this step removes every TLS 1.3 suite.
            if (recommendedOnly)
            {
                for (int index = selected.GetCount() - 1; index >= 0; index--)
                {
                    CipherSuite suite = (CipherSuite)selected.Get(index);
                    if (!recommendedSuiteNames.Contains((object)suite.name))
                    {
                        selected.RemoveIndex(index);
                    }
                }
            }
            // The ids come out in the order the list ended with; an empty result array is possible
            // and is not an error.
            result = new int[selected.GetCount()];
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = ((CipherSuite)selected.Get(index)).id;
            }
            return result;
        }
        /// <summary>
        /// Looks up the template by id among all 77, anonymous ones included, and returns an
        /// initialized clone of it. Unknown ids return null. An unsupported cipher name throws from
        /// Initialize instead.
        /// </summary>
        public static CipherSuite CreateSuite(int suiteId, bool useAlternateProvider)
        {
            CipherSuite template = (CipherSuite)DictionaryHelper.Get((IDictionary)suitesById, (object)suiteId);
            if (template != null)
            {
                return template.CloneInitialized(useAlternateProvider);
            }
            return null;
        }
        /// <summary>
        /// Picks the first suite from the peer's suiteIds that passes the filter, the weakness rule
        /// and a certificate check, keeping the peer's order rather than defaultSuites order. It
        /// returns the template itself, not an initialized copy. It returns null when nothing
        /// qualifies, for example when restrictAnonymous is true and certificate is null.
        /// </summary>
        public static CipherSuite SelectBestSuite(int[] suiteIds, CertificateManager2 certificate, ObjectList groups, string filter, bool restrictAnonymous, bool allowWeak, bool preferTls13, int maxVersion)
        {
            // With '*' every suite passes the name test; otherwise ContainsSuiteName's
            // case-sensitive substring test applies, with the filter string itself as the list.
            bool matchAll = filter.IndexOf("*", StringComparison.Ordinal) >= 0;
            ObjectList candidates = new ObjectList();
            int curveAlgorithm = -1;
            // For certificates with key algorithm 3 or 4, the certificate's curve is mapped to the
            // same numbering as the group list so the two can be compared. Any other certificate,
            // or none, leaves curveAlgorithm at -1.
            if (certificate != null && certificate.GetKeyAlgorithmId() == 3)
            {
                curveAlgorithm = EcdhKeyExchange.MapCurveToAlgorithm(((CertificateKey)CertificateEncoding.ToEcParametersObject(certificate)).curveId);
            }
            else if (certificate != null && certificate.GetKeyAlgorithmId() == 4)
            {
                curveAlgorithm = EcdhKeyExchange.MapCurveToAlgorithm(((CertificateKey)CertificateEncoding.ToEdParametersObject(certificate)).curveId);
            }
            // A null groups list leaves both flags false, and then no EC suite can be chosen
            // through a certificate.
            bool hasTls13Group = false;
            bool hasCertificateCurve = false;
            for (int index = 0; groups != null && index < groups.GetCount(); index++)
            {
                int group = (int)groups.Get(index);
                if (TlsConnection.IsTls13Group(group))
                {
                    hasTls13Group = true;
                }
                if (group == curveAlgorithm)
                {
                    hasCertificateCurve = true;
                }
            }
            // Ids with no template are skipped, and so are weak suites when allowWeak is false.
            for (int index = 0; index < suiteIds.Length; index++)
            {
                CipherSuite suite = (CipherSuite)DictionaryHelper.Get((IDictionary)suitesById, (object)suiteIds[index]);
                if (suite != null && ((allowWeak || !suite.IsWeak()) && (matchAll || suite.ContainsSuiteName(filter))))
                {
                    // Anonymous suites need no certificate and are accepted as soon as
                    // restrictAnonymous is false. When it is true they fall through to the
                    // certificate checks, which the DH anonymous codes never pass.
                    if (suite.IsAnonymous() && !restrictAnonymous)
                    {
                        candidates.Add((object)suite);
                    }
                    else if (certificate != null)
                    {
                        // With preferTls13, any TLS 1.3 suite is accepted for any certificate
                        // type. Without it, TLS 1.3 suites (key exchange 0) match none of the
                        // checks below and are never candidates.
                        if (preferTls13 && suite.protocolVersion == 772)
                        {
                            candidates.Add((object)suite);
                        }
                        else if (certificate.GetKeyAlgorithmId() == 1 && suite.UsesRsaKeyExchange())
                        {
                            candidates.Add((object)suite);
                        }
                        else if (certificate.GetKeyAlgorithmId() == 2 && suite.UsesDsaKeyExchange())
                        {
                            candidates.Add((object)suite);
                        }
                        else if ((certificate.GetKeyAlgorithmId() == 3 || certificate.GetKeyAlgorithmId() == 4) && suite.UsesEcKeyExchange() && hasTls13Group && !suite.UsesStaticEcdh() | hasCertificateCurve)
                        {
                            // Reached when the condition above holds. Because | binds tighter than
                            // &&, it reads: EC-type certificate, EC key exchange, at least one TLS
                            // 1.3 group offered, and either a non-static exchange or the
                            // certificate's curve offered. So with groups that include a TLS 1.3
                            // group but not the certificate's curve, ECDHE suites pass and static
                            // ECDH suites do not.
                            candidates.Add((object)suite);
                        }
                    }
                }
            }
            if (candidates.GetCount() > 0)
            {
                // With preferTls13, the first TLS 1.3 candidate wins and maxVersion is not checked
                // for it.
                if (preferTls13)
                {
                    for (int index = 0; index < candidates.GetCount(); index++)
                    {
                        CipherSuite suite = (CipherSuite)candidates.Get(index);
                        if (suite.protocolVersion == 772)
                        {
                            return suite;
                        }
                    }
                }
                // Otherwise the first candidate at or below maxVersion wins. For example, ids
                // [4865, 49199, 47] with an RSA certificate, preferTls13 false and maxVersion 771
                // reject 4865 and return 49199.
                for (int index = 0; index < candidates.GetCount(); index++)
                {
                    CipherSuite suite = (CipherSuite)candidates.Get(index);
                    if (suite.protocolVersion <= maxVersion)
                    {
                        return suite;
                    }
                }
            }
            return null;
        }
        public override string ToString()
        {
            return name + " (0x" + StringHelper.FormatHex(id, 2, false) + ")";
        }
        /// <summary>
        /// Builds a new suite from the template's values; passing keyLength * 8 restores the
        /// original bit count because every template uses a multiple of 8. The copy is initialized
        /// at once and has its own cipher, MAC and transforms.
        /// </summary>
        public CipherSuite CloneInitialized(bool useAlternateProvider)
        {
            CipherSuite copy = new CipherSuite(name, id, keyExchange, hashAlgorithm, algorithmName, keyLength * 8, versionAllowance, strength, protocolVersion);
            copy.Initialize(useAlternateProvider);
            return copy;
        }
        public KeyedHashAlgorithm CreateMac()
        {
            return CreateMacForHash(hashAlgorithm);
        }
        /// <summary>
        /// Maps hash codes 1 to 4 to HMAC names; any other code returns null, so callers must check
        /// the result before keying or hashing with it.
        /// </summary>
        private static KeyedHashAlgorithm CreateMacForHash(int hash)
        {
            string macName = "";
            switch (hash)
            {
                case 1:
                    {
                        macName = "HMACMD5";
                        break;
                    }
                case 2:
                    {
                        macName = "HMACSHA1";
                        break;
                    }
                case 3:
                    {
                        macName = "HMACSHA256";
                        break;
                    }
                case 4:
                    {
                        macName = "HMACSHA384";
                        break;
                    }
            }
            if (StringHelper.IsEmpty(macName))
            {
                return null;
            }
            return CreateKeyedHash(macName);
        }
        /// <summary>
        /// On Windows it first asks CryptoUtilities for the named HMAC with the extra true flag.
        /// Any exception from that attempt is swallowed and the plain lookup runs instead; a null
        /// returned without an exception is passed back as it is.
        /// </summary>
        private static KeyedHashAlgorithm CreateKeyedHash(string macName)
        {
            try
            {
                if (SecurityProvider.IsWindowsPlatform())
                {
                    return CryptoUtilities.CreateKeyedHashAlgorithmOfKind(macName, true);
                }
            }
            catch
            {
            }
            return CryptoUtilities.CreateKeyedHashAlgorithm(macName);
        }
        /// <summary>
        /// With useAlternateProvider it first tries CreateSymmetricAlgorithmOfBits with 2, ignoring
        /// any exception. A null result from either that attempt or the skipped branch falls back
        /// to the plain lookup, and a null from that fallback reaches Initialize.
        /// </summary>
        private static SymmetricAlgorithm CreateCipher(string cipherName, bool useAlternateProvider)
        {
            SymmetricAlgorithm algorithm = null;
            if (useAlternateProvider)
            {
                try
                {
                    algorithm = CryptoUtilities.CreateSymmetricAlgorithmOfBits(cipherName, 2);
                }
                catch (Exception)
                {
                }
            }
            if (algorithm == null)
            {
                algorithm = CryptoUtilities.CreateSymmetricAlgorithm(cipherName);
            }
            return algorithm;
        }
        /// <summary>
        /// Exact, case-sensitive match against the default list only, unlike FindSuiteId, which
        /// ignores case. It returns null for anything not found there.
        /// </summary>
        private static CipherSuite FindDefaultSuite(string suiteName)
        {
            for (int index = 0; index < defaultSuites.GetCount(); index++)
            {
                CipherSuite suite = (CipherSuite)defaultSuites.Get(index);
                if (suiteName.Equals(suite.name))
                {
                    return suite;
                }
            }
            return null;
        }
        /// <summary>
        /// Creates and keys a new HMAC on each call, so it keeps no state between calls; the hash
        /// code must be 1 to 4 for an HMAC to exist.
        /// </summary>
        public static byte[] ComputeHmacOf(int hash, byte[] key, byte[] data)
        {
            KeyedHashAlgorithm hmac = CreateMacForHash(hash);
            CryptoUtilities.SetHmacKey(hmac, key);
            return hmac.ComputeHash(data);
        }
        /// <summary>
        /// Expands secret and seed into length bytes by chaining HMAC blocks: block i is
        /// HMAC(secret, previous block || seed || i), and the first block has no previous part. The
        /// blocks are concatenated and cut to length. Any exception raised inside is rethrown
        /// wrapped in PgpException.
        /// </summary>
        public static byte[] ComputePHash(int hash, byte[] secret, byte[] seed, int length)
        {
            try
            {
                KeyedHashAlgorithm hmac = CreateMacForHash(hash);
                // The loop limit is the larger of length and the hash size in bytes, which is
                // always enough blocks because each block is at least that long. For SHA-256 (32
                // bytes) with length 44 the limit is 44; two blocks give 64 bytes, and the result
                // keeps the first 44.
                int iterations = length;
                if (CryptoUtilities.GetHashSize((HashAlgorithm)hmac) / 8 > iterations)
                {
                    iterations = CryptoUtilities.GetHashSize((HashAlgorithm)hmac) / 8;
                }
                // A length of zero or less becomes the hash size, because the limit above is then
                // the hash size. So SHA-256 with length 0 returns exactly one 32-byte block.
                if (length <= 0)
                {
                    length = iterations;
                }
                ByteBuffer2 output = new ByteBuffer2();
                byte[] previous = new byte[0];
                for (int counter = 1; counter <= iterations; counter++)
                {
                    // A fresh HMAC is created and keyed for every block, so no state from one
                    // block carries into the next.
                    hmac = CreateMacForHash(hash);
                    CryptoUtilities.SetHmacKey(hmac, secret);
                    ByteBuffer2 input = new ByteBuffer2(previous);
                    input.Append(seed);
                    // The counter is written as a single byte starting at 1. Block 256 would
                    // therefore write 0 again, which only matters above 255 blocks, for example
                    // more than 8160 bytes with SHA-256.
                    input.Append((byte)(counter & 0xFF));
                    byte[] block = hmac.ComputeHash(input.ToByteArray());
                    output.Append(block);
                    // Stops as soon as enough bytes exist, so the loop limit is seldom reached.
                    if (output.GetLength() >= length)
                    {
                        break;
                    }
                    previous = block;
                }
                // Trims the last block's excess so the result is exactly length bytes.
                return output.Slice(0, length);
            }
            catch (Exception ex)
            {
                throw new PgpException(ex);
            }
        }
        /// <summary>
        /// Lays out the derivation seed as: a two-byte output length, a one-byte length of prefix
        /// plus label, the prefix, the label, a one-byte context length, and the context. For
        /// example, length 32, a 6-byte prefix, a 7-byte label and an empty context give 2 + 1 + 13
        /// + 1 = 17 bytes.
        /// </summary>
        public static byte[] BuildPrfSeed(byte[] label, int length, byte[] context, byte[] labelPrefix)
        {
            ByteBuffer4 buffer = new ByteBuffer4();
            buffer.AppendUInt16(length);
            // The prefix and label are counted together in one length byte, so their combined size
            // should stay below 256, as should the context's.
            buffer.AppendByteInt(labelPrefix.Length + label.Length);
            buffer.AppendBytes(labelPrefix);
            buffer.AppendBytes(label);
            buffer.AppendByteInt(context.Length);
            buffer.AppendBytes(context);
            return buffer.ToArray();
        }
        /// <summary>
        /// Builds the seed with the requested length encoded in it, and then expands the secret to
        /// exactly that many bytes.
        /// </summary>
        public static byte[] ComputePrf(int hash, byte[] secret, byte[] label, byte[] context, int length, byte[] labelPrefix)
        {
            byte[] seed = BuildPrfSeed(label, length, context, labelPrefix);
            return ComputePHash(hash, secret, seed, length);
        }
        /// <summary>
        /// Uses the hash output size as the length, for example 48 bytes for hash code 4. A
        /// throwaway HMAC is created just to read that size.
        /// </summary>
        public static byte[] ComputePrfDefault(int hash, byte[] secret, byte[] label, byte[] context, byte[] labelPrefix)
        {
            KeyedHashAlgorithm hmac = CreateMacForHash(hash);
            return ComputePrf(hash, secret, label, context, CryptoUtilities.GetHashSize((HashAlgorithm)hmac) / 8, labelPrefix);
        }
        /// <summary>
        /// Accepts ids 49153 to 49177 (0xc001 to 0xc019) and 49187 to 49202 (0xc023 to 0xc032).
        /// According to the name table these cover ECDH, ECDHE and ECDH anonymous suites, so 49199
        /// gives true while the SRP id 49178 and the ChaCha id 52243 give false.
        /// </summary>
        public static bool IsEcdheSuiteId(int suiteId)
        {
            if (suiteId >= 49153 && suiteId <= 49177)
            {
                return true;
            }
            if (suiteId >= 49187 && suiteId <= 49202)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True as soon as one id falls in those ranges; an empty array gives false.
        /// </summary>
        public static bool ContainsEcSuite(int[] suiteIds)
        {
            for (int index = 0; index < suiteIds.Length; index++)
            {
                if (IsEcdheSuiteId(suiteIds[index]))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
