/*
 * Picks a concrete key factory by algorithm name and sets the contract every factory meets: build
 * public and private key objects from parameter objects. CreateForAlgorithm passes a null provider
 * to Create, and GeneratePrivate simply forwards to CreatePrivateKey.
 */
namespace Ixvazo {
    using System;

    internal abstract class AsymmetricKeyFactory {
        protected string algorithmName;

        public abstract IPublicKey CreatePublicKey(AsymmetricKeyParameters spec);

        public abstract IPrivateKey CreatePrivateKey(AsymmetricKeyParameters spec);

        public IPrivateKey GeneratePrivate(AsymmetricKeyParameters spec) => CreatePrivateKey(spec);

        protected AsymmetricKeyFactory(string name) {
            algorithmName = name;
        }

        public static AsymmetricKeyFactory CreateForAlgorithm(string algorithm) => Create(algorithm, null);

        public static AsymmetricKeyFactory Create(string algorithm, string provider) {
            // Matching is exact and case-sensitive, so "rsa" falls through to the exception, and a
            // null algorithm throws before any comparison.
            if (algorithm.Equals("RSA"))
                return new RsaKeyFactory(provider);

            if (algorithm.Equals("DSA"))
                return new DsaKeyFactory(provider);

            throw new Exception("Unknown private key algorithm: " + algorithm);
        }
    }
}
