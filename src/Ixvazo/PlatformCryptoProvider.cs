/*
 * Provides AES and a few hashes from the .NET platform classes and refuses every other algorithm.
 * AES comes from AesCryptoServiceProvider when that type resolves, and otherwise from
 * RijndaelManaged set to a 128-bit block; asymmetric, keyed hash and random generator requests
 * always throw CryptoException2. Every name list except the symmetric one stays empty. As a
 * result, the base class's Supports* checks report only "aes", even though CreateHashAlgorithm
 * accepts SHA-1, SHA-2 and MD5 names. CreateProvider with kind 3 constructs this provider.
 */
using System;
using System.Collections;

namespace Ixvazo
{
    // Default platform-specific cryptographic algorithm provider.
    internal sealed class PlatformCryptoProvider : CryptoProvider
    {
        // The AES class.
        private static readonly Type AesProviderType = Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        // The Rijndael class, used when the AES class is unavailable.
        private static readonly Type RijndaelType = Type.GetType("System.Security.Cryptography.RijndaelManaged, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        // Name of the cryptographic provider.
        public const string PlatformProviderName = "Zentrix Default Platform Crypto Provider";
        /// <summary>
        /// These lists, apart from symmetricNames, are never filled.
        /// </summary>
        private ArrayList asymmetricNames = new ArrayList();
        private ArrayList hashNames = new ArrayList();
        private ArrayList tlsHashNames = new ArrayList();
        private ArrayList keyedHashNames = new ArrayList();
        private ArrayList rngNames = new ArrayList();
        private ArrayList symmetricNames = new ArrayList();

        // The SHA256 class.
        protected static readonly Type Sha256Type = Type.GetType("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        // The SHA384 class.
        protected static readonly Type Sha384Type = Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        // The SHA512 class.
        protected static readonly Type Sha512Type = Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        public PlatformCryptoProvider()
        {
            // "aes" is listed when either backing type resolved, which is the same condition under
            // which CreateSymmetricAlgorithm can return an instance.
            if (AesProviderType != null || RijndaelType != null)
            {
                this.symmetricNames.Add("aes");
            }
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
            return this.symmetricNames;
        }

        public override String ProviderName()
        {
            return PlatformProviderName;
        }

        public override System.Security.Cryptography.AsymmetricAlgorithm CreateAsymmetricAlgorithm(String name)
        {
            throw new CryptoException2("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.RandomNumberGenerator CreateRandomNumberGenerator(String name)
        {
            throw new CryptoException2("Could not create random number generator: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.SymmetricAlgorithm CreateSymmetricAlgorithm(String name)
        {
            if (name.ToLower().Equals("aes"))
            {
                // The dedicated AES class is preferred; Rijndael is tried only when the AES class
                // failed to load.
                if (AesProviderType != null)
                {
                    return (System.Security.Cryptography.SymmetricAlgorithm)Activator.CreateInstance(AesProviderType);
                }
                if (RijndaelType != null)
                {
                    System.Security.Cryptography.SymmetricAlgorithm algorithm = (System.Security.Cryptography.SymmetricAlgorithm)Activator.CreateInstance(RijndaelType);
                    // AES is Rijndael restricted to a 128-bit block, so fixing BlockSize at 128
                    // makes the output AES-compatible; FeedbackSize is set to the same width for
                    // CFB mode.
                    algorithm.BlockSize = 128;
                    algorithm.FeedbackSize = 128;
                    return algorithm;
                }
            }
            throw new CryptoException2("Could not create symmetric algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.HashAlgorithm CreateTlsHashAlgorithm(String name)
        {
            // TLS hashing shares the ordinary factory, so only the hash names accepted below work
            // here.
            return CreateHashAlgorithm(name);
        }

        public override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(String name)
        {
            // Culture-sensitive ToLower is used here, unlike the invariant lowercasing in the
            // default provider.
            String lowerName = name.ToLower();
            if (lowerName.Equals("sha1"))
            {
                return new System.Security.Cryptography.SHA1CryptoServiceProvider();
            }
            if (lowerName.Equals("sha256") || lowerName.Equals("sha-256"))
            {
                // Built from the resolved System.Core type; a null Sha256Type makes
                // Activator.CreateInstance throw ArgumentNullException.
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
            if (lowerName.Equals("md5"))
            {
                // MD5 is created here although hashNames is empty, so a caller that checks
                // SupportsHashAlgorithm first never reaches this branch.
                return new System.Security.Cryptography.MD5CryptoServiceProvider();
            }
            throw new CryptoException2("Could not create hash algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name)
        {
            throw new CryptoException2("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
        }
    }
}
