/*
 * Supplies AES as the one listed symmetric cipher, backed by AesCngAlgorithm, and on Windows also
 * builds an "aes-gcm" cipher from NonceCipher. Every other algorithm family has an empty name list
 * and a factory that throws CryptoException2. CryptoProvider.CreateProvider builds it for kind 4
 * and throws on non-Windows platforms before doing so; an instance can also be passed to
 * SetProvider. The base class's Supports* checks read the lists below, so they report only "aes".
 */
using System;
using System.Collections;

namespace Ixvazo
{
    // Default CNG cryptographic algorithm provider.
    internal sealed class CngCryptoProvider : CryptoProvider
    {
        // Name of the cryptographic provider.
        public const string CngProviderName = "Zentrix Default CNG Crypto Provider";
        /// <summary>
        /// These lists, apart from symmetricNames, are never filled, so every non-symmetric
        /// Supports* check returns false for this provider.
        /// </summary>
        private ArrayList asymmetricNames = new ArrayList();
        private ArrayList hashNames = new ArrayList();
        private ArrayList tlsHashNames = new ArrayList();
        private ArrayList keyedHashNames = new ArrayList();
        private ArrayList rngNames = new ArrayList();
        private ArrayList symmetricNames = new ArrayList();

        public CngCryptoProvider()
        {
            // Only "aes" is listed; CreateSymmetricAlgorithm still accepts "aes-gcm" on Windows,
            // but the name list does not include it.
            this.symmetricNames.Add("aes");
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
            return CngProviderName;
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
            // A name such as "AES" lowercases to "aes" and yields the CNG-backed cipher; a null
            // name throws NullReferenceException here, before any CryptoException2 can be raised.
            if (name.ToLower().Equals("aes"))
            {
                return new AesCngAlgorithm();
            }
            // Tested only after the plain "aes" check; off Windows this name falls through to the
            // exception below.
            if (StringHelper.EqualsIgnoreCase(name, "aes-gcm") && SecurityProvider.IsWindowsPlatform())
            {
                return new NonceCipher();
            }
            throw new CryptoException2("Could not create symmetric algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.HashAlgorithm CreateTlsHashAlgorithm(String name)
        {
            // Delegates to CreateHashAlgorithm, which throws for every name, so this provider
            // never produces a TLS hash.
            return CreateHashAlgorithm(name);
        }

        public override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(String name)
        {
            throw new CryptoException2("Could not create hash algorithm: \"" + name + "\" not supported.");
        }

        public override System.Security.Cryptography.KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name)
        {
            throw new CryptoException2("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
        }
    }
}
