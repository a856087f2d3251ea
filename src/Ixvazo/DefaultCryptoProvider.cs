/*
 * Maps algorithm names to the library's own implementations for every family: asymmetric, hash,
 * keyed hash, random generator and symmetric cipher. The constructor fills five name lists that
 * back the base class's Supports* checks. Each Create* method lowercases the requested name with
 * the invariant culture and walks a chain of exact comparisons, returning a new instance for the
 * first match and throwing CryptoException2 otherwise. TLS names and TLS hash creation reuse the
 * ordinary hash list and factory. CryptoProvider starts with an instance of this class, and
 * SetProvider and CreateProvider fall back to it for an empty or default name or an unrecognised
 * kind.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace Ixvazo
{
    // The default crypto provider, built on the library's own implementations.
    internal sealed class DefaultCryptoProvider : CryptoProvider
    {
        /// <summary>
        /// There is no separate TLS list; TlsHashAlgorithmNames returns hashNames itself, so adding
        /// a hash name here also makes SupportsTlsHashAlgorithm accept it.
        /// </summary>
        private IList asymmetricNames = new ArrayList();
        private IList hashNames = new ArrayList();
        private IList keyedHashNames = new ArrayList();
        private IList rngNames = new ArrayList();
        private IList symmetricNames = new ArrayList();

        /// <summary>
        /// These lists only drive the Supports* checks; the Create* methods below accept further
        /// names not listed here (for example twofish, idea, sha3-256), and some listed names such
        /// as "eddsa" map differently.
        /// </summary>
        public DefaultCryptoProvider()
        {
            // CreateAsymmetricAlgorithm also accepts "ecc", "ecdh" and "ecies", which are not
            // listed here, so the Supports check and the factory accept different sets of names.
            asymmetricNames.Add("rsa");
            asymmetricNames.Add("dsa");
            asymmetricNames.Add("elgamal");
            asymmetricNames.Add("ecdsa");
            asymmetricNames.Add("eddsa");
            // Hyphenated and unhyphenated SHA-2 spellings are separate entries, mirroring the
            // pairs that CreateHashAlgorithm compares against.
            hashNames.Add("sha1");
            hashNames.Add("sha256");
            hashNames.Add("sha-256");
            hashNames.Add("sha384");
            hashNames.Add("sha-384");
            hashNames.Add("sha512");
            hashNames.Add("sha-512");
            hashNames.Add("sha224");
            hashNames.Add("sha-224");
            hashNames.Add("md2");
            hashNames.Add("md4");
            hashNames.Add("md5");
            hashNames.Add("md5sha1");
            // Entries are stored in hyphen-free lowercase form, which is the form
            // CreateKeyedHashAlgorithm reduces its input to before matching.
            keyedHashNames.Add("hmacsha1");
            keyedHashNames.Add("hmacsha256");
            keyedHashNames.Add("hmacmd5");
            keyedHashNames.Add("hmacsha224");
            keyedHashNames.Add("hmacsha384");
            keyedHashNames.Add("hmacsha512");
            keyedHashNames.Add("hmacripemd160");
            // Here "rc4" names a random generator built on KeystreamGenerator; the same string
            // passed to CreateSymmetricAlgorithm yields a cipher instead, so the family decides
            // what it means.
            rngNames.Add("rng");
            rngNames.Add("rc4");
            rngNames.Add("hash_drbg");
            // Aliases come in pairs that the factory maps to one type: "3des" with "tripledes" and
            // "cast5" with "cast128".
            symmetricNames.Add("aes");
            symmetricNames.Add("aesgcm");
            symmetricNames.Add("3des");
            symmetricNames.Add("tripledes");
            symmetricNames.Add("des");
            symmetricNames.Add("cast5");
            symmetricNames.Add("cast128");
            symmetricNames.Add("blowfish");
            symmetricNames.Add("arcfour");
            symmetricNames.Add("chacha20-poly1305");
            symmetricNames.Add("aes-ccm");
            symmetricNames.Add("rc2");
        }

        public override String ProviderName()
        {
            return DefaultProviderName;
        }

        public override IList AsymmetricAlgorithmNames()
        {
            return asymmetricNames;
        }

        public override IList HashAlgorithmNames()
        {
            return hashNames;
        }

        /// <summary>
        /// Returns the same list object as HashAlgorithmNames rather than a copy, so the ordinary
        /// and TLS checks always agree.
        /// </summary>
        public override IList TlsHashAlgorithmNames()
        {
            return HashAlgorithmNames();
        }

        public override IList KeyedHashAlgorithmNames()
        {
            return keyedHashNames;
        }

        public override IList RandomNumberGeneratorNames()
        {
            return rngNames;
        }

        public override IList SymmetricAlgorithmNames()
        {
            return symmetricNames;
        }

        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(String name)
        {
            // Invariant-culture lowercasing keeps matching independent of the current thread
            // culture; a null name throws NullReferenceException before the CryptoException2
            // below.
            String lowerName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (lowerName.Equals("rsa"))
            {
                return new RsaProvider();
            }
            if (lowerName.Equals("dsa"))
            {
                return new IDsaAlgorithm();
            }
            if (lowerName.Equals("elgamal"))
            {
                return new ElGamalCipher();
            }
            // Five curve-based names share one CngEcdsa type configured with SetCngMode(false);
            // the FIPS provider builds the same type with true.
            if (lowerName.Equals("ecc") || lowerName.Equals("ecdsa") || lowerName.Equals("ecdh") || lowerName.Equals("ecies") || lowerName.Equals("eddsa"))
            {
                CngEcdsa algorithm = new CngEcdsa();
                algorithm.SetCngMode(false);
                return algorithm;
            }
            throw new CryptoException2("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
        }

        public override HashAlgorithm CreateHashAlgorithm(String name)
        {
            String lowerName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            // Only exact lowercase spellings match. For example, "SHA-256" becomes "sha-256" and
            // takes the sha256 branch, while "sha_256" matches nothing and throws.
            if (lowerName.Equals("sha1") || lowerName.Equals("sha-1"))
            {
                return new Sha1Hasher();
            }
            if (lowerName.Equals("md2"))
            {
                return new Md2Algorithm();
            }
            if (lowerName.Equals("md4"))
            {
                return new Md4Algorithm();
            }
            if (lowerName.Equals("md5"))
            {
                return new BlockHashWrapper();
            }
            if (lowerName.Equals("md5sha1"))
            {
                return new Md5Sha1Algorithm();
            }
            if (lowerName.Equals("sha224") || lowerName.Equals("sha-224"))
            {
                return new Sha224Hasher();
            }
            if (lowerName.Equals("sha256") || lowerName.Equals("sha-256"))
            {
                return new Sha256Base();
            }
            if (lowerName.Equals("sha384") || lowerName.Equals("sha-384"))
            {
                return new Sha384Hasher();
            }
            if (lowerName.Equals("sha512") || lowerName.Equals("sha-512"))
            {
                return new Sha512Base();
            }
            if (lowerName.Equals("sha512/224") || lowerName.Equals("sha-512/224"))
            {
                return new Sha512Truncated224Hasher();
            }
            if (lowerName.Equals("sha512/256") || lowerName.Equals("sha-512/256"))
            {
                return new Sha512Truncated256Hasher();
            }
            // Three spellings, including "md160", select the same RIPEMD-160 type.
            if (lowerName.Equals("ripemd160") || lowerName.Equals("ripemd-160") || lowerName.Equals("md160"))
            {
                return new LegacyHashWrapper();
            }
            // SHA-3 names accept an underscore or a hyphen as separator, unlike the SHA-2 names
            // above, which accept a hyphen or no separator.
            if (lowerName.Equals("sha3_224") || lowerName.Equals("sha3-224"))
            {
                return new Keccak224Hasher();
            }
            if (lowerName.Equals("sha3_256") || lowerName.Equals("sha3-256"))
            {
                return new Keccak256Hasher();
            }
            if (lowerName.Equals("sha3_384") || lowerName.Equals("sha3-384"))
            {
                return new Keccak384Hasher();
            }
            if (lowerName.Equals("sha3_512") || lowerName.Equals("sha3-512"))
            {
                return new KeccakBase();
            }
            // SHAKE and BLAKE2b are matched only by these exact spellings, with no alternative
            // forms.
            if (lowerName.Equals("shake256"))
            {
                return new Shake256Hasher();
            }
            if (lowerName.Equals("shake128"))
            {
                return new Shake128Hasher();
            }
            if (lowerName.Equals("blake2b"))
            {
                return new Blake2BHash();
            }
            // The message quotes the caller's original name, not the lowercased copy.
            throw new CryptoException2("Could not create hash algorithm: \"" + name + "\" not supported.");
        }

        public override HashAlgorithm CreateTlsHashAlgorithm(String name)
        {
            // TLS hashing uses the same factory, so exactly the names valid for
            // CreateHashAlgorithm are valid here.
            return CreateHashAlgorithm(name);
        }

        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name)
        {
            // Hyphens are removed before lowercasing, so "HMAC-SHA-256" becomes "HMACSHA256" and
            // then "hmacsha256". The exception below reports this stripped name rather than the
            // caller's input.
            name = name.Replace("-", "");
            String lowerName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (lowerName.Equals("hmacsha1"))
            {
                return new HmacSha1();
            }
            if (lowerName.Equals("hmacmd5"))
            {
                return new HmacMd5();
            }
            if (lowerName.Equals("hmacsha256"))
            {
                return new HmacSha256();
            }
            if (lowerName.Equals("hmacsha224"))
            {
                return new HmacSha224();
            }
            if (lowerName.Equals("hmacsha384"))
            {
                return new HmacSha384();
            }
            if (lowerName.Equals("hmacsha512"))
            {
                return new HmacSha512();
            }
            if (lowerName.Equals("hmacripemd160"))
            {
                return new HmacRipemd160();
            }
            throw new CryptoException2("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
        }

        public override RandomNumberGenerator CreateRandomNumberGenerator(String name)
        {
            String lowerName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            // Only three generator names are accepted; any other, including the cipher name
            // "arcfour", throws.
            if (lowerName.Equals("rng"))
            {
                return new RngAlgorithm();
            }
            if (lowerName.Equals("rc4"))
            {
                return new KeystreamGenerator();
            }
            if (lowerName.Equals("hash_drbg"))
            {
                return new HashDrbg();
            }
            throw new CryptoException2("Could not create random number generator: \"" + name + "\" not supported.");
        }

        public override SymmetricAlgorithm CreateSymmetricAlgorithm(String name)
        {
            String lowerName = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (lowerName.Equals("aes"))
            {
                return new AesAlgorithm();
            }
            if (lowerName.Equals("3des") || lowerName.Equals("tripledes"))
            {
                return new Block64Transform();
            }
            if (lowerName.Equals("des"))
            {
                return new DesCore();
            }
            if (lowerName.Equals("rc2"))
            {
                return new LegacyCipherCore();
            }
            if (lowerName.Equals("cast5") || lowerName.Equals("cast128"))
            {
                return new Cast5Algorithm();
            }
            if (lowerName.Equals("blowfish"))
            {
                return new BlowfishAlgorithm();
            }
            if (lowerName.Equals("twofish"))
            {
                return new Block16Core();
            }
            if (lowerName.Equals("idea"))
            {
                return new IdeaCore();
            }
            // "rc4" and "arcfour" both give the XorHelper cipher; as a random generator name,
            // "rc4" gives KeystreamGenerator instead.
            if (lowerName.Equals("rc4") || lowerName.Equals("arcfour"))
            {
                return new XorHelper();
            }
            if (lowerName.Equals("tea"))
            {
                return new RoundBlockCipher();
            }
            if (lowerName.Equals("xtea") || lowerName.Equals("blocktea"))
            {
                return new TeaCore();
            }
            if (lowerName.Equals("xxtea") || lowerName.Equals("correctedblocktea"))
            {
                return new VariableBlockCore();
            }
            // "rijndael" yields RijndaelCore, a different type from the AesAlgorithm returned for
            // "aes".
            if (lowerName.Equals("rijndael"))
            {
                return new RijndaelCore();
            }
            // Both the hyphenated form and the listed "aesgcm" form are recognised here.
            if (lowerName.Equals("aes-gcm") || lowerName.Equals("aesgcm"))
            {
                return new GcmCore();
            }
            if (lowerName.Equals("aes-ccm"))
            {
                return new AesCcmAlgorithm();
            }
            // "chacha20" and "chacha20-poly1305" are distinct names with different types, and only
            // the latter is listed in symmetricNames.
            if (lowerName.Equals("chacha20"))
            {
                return new WideBlockCipher();
            }
            if (lowerName.Equals("chacha20-poly1305"))
            {
                return new GcmCipher();
            }
            if (lowerName.Equals("salsa20"))
            {
                return new RoundedStreamCipher();
            }
            throw new CryptoException2("Could not create symmetric algorithm: \"" + name + "\" not supported.");
        }

        // Name of the cryptographic provider.
        public static String DefaultProviderName = "Zentrix Default Crypto Provider";
    }
}
