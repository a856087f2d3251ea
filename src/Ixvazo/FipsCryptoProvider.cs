/*
 * Backs each algorithm family with .NET CryptoServiceProvider and HMAC classes plus a few library
 * types, and lists only the names it accepts. Some types are resolved by name from System.Core
 * into static fields, so an unavailable type leaves a null field; "aes" is listed and created only
 * when its field is non-null. The TLS list is a copy of the hash list extended with MD5 and
 * MD5-SHA1. CreateTlsHashAlgorithm serves those two with library classes before delegating to
 * CreateHashAlgorithm, which refuses MD5 and MD2 with a dedicated message. SetFipsMode and
 * CreateProvider with kind 2 construct this provider, and CreateProvider throws off Windows first.
 */
using System;
using System.Collections;

namespace Ixvazo
{
    // FIPS 140-compliant cryptographic algorithm provider.
    internal sealed class FipsCryptoProvider : CryptoProvider
    {
        /// <summary>
        /// Type.GetType with an assembly-qualified name returns null when the type or assembly
        /// cannot be loaded, so each of these fields can be null at run time.
        /// </summary>
        protected static readonly Type AesType = Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        protected static readonly Type Sha256Type = Type.GetType("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        protected static readonly Type Sha384Type = Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        protected static readonly Type Sha512Type = Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        // Name of the cryptographic provider.
        public const string FipsProviderName = "Zentrix Default FIPS-Compliant Crypto Provider";
        private ArrayList asymmetricNames = new ArrayList();
        private ArrayList hashNames = new ArrayList();
        private ArrayList tlsHashNames = new ArrayList();
        private ArrayList keyedHashNames = new ArrayList();
        private ArrayList rngNames = new ArrayList();
        private ArrayList symmetricNames = new ArrayList();

        public FipsCryptoProvider()
        {
            this.asymmetricNames.Add("rsa");
            this.asymmetricNames.Add("dsa");
            this.asymmetricNames.Add("ecdsa");
            this.hashNames.Add("sha1");
            this.hashNames.Add("sha256");
            this.hashNames.Add("sha-256");
            this.hashNames.Add("sha384");
            this.hashNames.Add("sha-384");
            this.hashNames.Add("sha512");
            this.hashNames.Add("sha-512");
            this.keyedHashNames.Add("hmacsha1");
            this.keyedHashNames.Add("hmacsha256");
            this.keyedHashNames.Add("hmacsha384");
            this.keyedHashNames.Add("hmacsha512");
            this.rngNames.Add("rng");
            // Listing "aes" only when the type resolved keeps SupportsSymmetricAlgorithm in step
            // with the AesType check in CreateSymmetricAlgorithm.
            if (AesType != null)
            {
                this.symmetricNames.Add("aes");
            }
            this.symmetricNames.Add("3des");
            this.symmetricNames.Add("tripledes");
            if (SecurityProvider.IsWindowsPlatform())
            {
                // "aes-gcm" is listed only on Windows with a major OS version above 5 and not on
                // Windows CE, whereas CreateSymmetricAlgorithm checks only for Windows.
                if (Environment.OSVersion.Version.Major > 5 && Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    this.symmetricNames.Add("aes-gcm");
                }
            }
            // AddRange copies the entries present at this point, so it must run after the hash
            // names above are added; later changes to hashNames do not reach tlsHashNames.
            this.tlsHashNames.AddRange(this.hashNames);
            this.tlsHashNames.Add("md5");
            this.tlsHashNames.Add("md5sha1");
        }

        public override IList AsymmetricAlgorithmNames()
        {
            return asymmetricNames;
        }

        public override IList HashAlgorithmNames()
        {
            return hashNames;
        }

        public override IList TlsHashAlgorithmNames()
        {
            return tlsHashNames;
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

        public override String ProviderName()
        {
            return FipsProviderName;
        }

        public override System.Security.Cryptography.AsymmetricAlgorithm CreateAsymmetricAlgorithm(String name)
        {
            String lowerName = name.ToLower();
            if (lowerName.Equals("rsa"))
            {
                return new System.Security.Cryptography.RSACryptoServiceProvider();
            }
            if (lowerName.Equals("dsa"))
            {
                return new System.Security.Cryptography.DSACryptoServiceProvider();
            }
            // EndsWith accepts "ecdsa" and any longer name ending in it, while "ecdh" must match
            // exactly. The CngEcdsa is configured with SetCngMode(true), where the default
            // provider passes false.
            if (lowerName.EndsWith("ecdsa", StringComparison.Ordinal) || lowerName.Equals("ecdh"))
            {
                CngEcdsa algorithm = new CngEcdsa();
                algorithm.SetCngMode(true);
                return algorithm;
            }
            throw new CryptoException2("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(String name)
        {
            String lowerName = name.ToLower();
            // Only "sha1" is accepted for SHA-1 here, not "sha-1".
            if (lowerName.Equals("sha1"))
            {
                return new System.Security.Cryptography.SHA1CryptoServiceProvider();
            }
            if (lowerName.Equals("sha256") || lowerName.Equals("sha-256"))
            {
                // The instance is created through Activator from the resolved type; if Sha256Type
                // is null, Activator.CreateInstance throws ArgumentNullException instead of
                // CryptoException2.
                return (System.Security.Cryptography.HashAlgorithm)Activator.CreateInstance(Sha256Type);
            }
            if (lowerName.Equals("sha384") || lowerName.Equals("sha-384"))
            {
                return (System.Security.Cryptography.HashAlgorithm)Activator.CreateInstance(Sha384Type);
            }
            if (lowerName.Equals("sha512") || lowerName.Equals("sha-512"))
            {
                return (System.Security.Cryptography.HashAlgorithm)Activator.CreateInstance(Sha512Type);
            }
            // MD5 and MD2 get a FIPS-specific message so that callers can tell a refused algorithm
            // from an unknown one; MD5 is still available through CreateTlsHashAlgorithm.
            if (lowerName.Equals("md5") || lowerName.Equals("md2"))
            {
                throw new CryptoException2("Hash algorithm \"" + name + "\" is not supported in FIPS compliance mode.");
            }
            throw new CryptoException2("Could not create hash algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.HashAlgorithm CreateTlsHashAlgorithm(String name)
        {
            String lowerName = name.ToLower();
            // md5 and md5sha1 are served by library types only on this TLS path, matching the two
            // names appended to tlsHashNames; every other name goes through CreateHashAlgorithm's
            // checks.
            if (lowerName.Equals("md5"))
            {
                return new BlockHashWrapper();
            }
            if (lowerName.Equals("md5sha1"))
            {
                return new Md5Sha1Algorithm();
            }
            return CreateHashAlgorithm(name);
        }

        public override System.Security.Cryptography.KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name)
        {
            String lowerName = name.ToLower();
            // HMAC-SHA1 comes from the .NET class on any platform, with no OS check.
            if (lowerName.Equals("hmacsha1"))
            {
                return new System.Security.Cryptography.HMACSHA1();
            }
            if (SecurityProvider.IsWindowsPlatform())
            {
                // The SHA-2 HMACs are created only on Windows with a major version above 5 and not
                // on Windows CE; elsewhere these names reach the exception, although
                // keyedHashNames always lists them.
                if (Environment.OSVersion.Version.Major > 5 && Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    if (lowerName.Equals("hmacsha256"))
                    {
                        return new HmacSha2562();
                    }
                    if (lowerName.Equals("hmacsha384"))
                    {
                        return new HmacSha3842();
                    }
                    if (lowerName.Equals("hmacsha512"))
                    {
                        return new HmacSha5122();
                    }
                }
            }
            throw new CryptoException2("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.RandomNumberGenerator CreateRandomNumberGenerator(String name)
        {
            if (name.ToLower().Equals("rng"))
            {
                return new System.Security.Cryptography.RNGCryptoServiceProvider();
            }
            throw new CryptoException2("Could not create random number generator: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.SymmetricAlgorithm CreateSymmetricAlgorithm(String name)
        {
            String lowerName = name.ToLower();
            // If AesType is null, "aes" passes every later branch and throws the unsupported
            // error.
            if (lowerName.Equals("aes") && AesType != null)
            {
                return (System.Security.Cryptography.SymmetricAlgorithm)Activator.CreateInstance(AesType);
            }
            if (lowerName.Equals("3des") || lowerName.Equals("tripledes"))
            {
                return new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            }
            // Matched with StringHelper.EqualsIgnoringCase on the original name rather than the
            // lowercased one.
            if (StringHelper.EqualsIgnoreCase(name, "aes-gcm") && SecurityProvider.IsWindowsPlatform())
            {
                return new NonceCipher();
            }
            throw new CryptoException2("Could not create symmetric algorithm: \"" + name + "\" not supported.");
        }
    }
}
