using System;
using System.Collections;
using System.Security;
using System.Security.Cryptography;

namespace Ixvazo
{
    // Base class for all custom cryptography providers.
    internal abstract class CryptoProvider
    {
        /// <summary>
        /// Selectors passed to CreateProvider; any value other than 2, 3 or 4 yields the default
        /// provider.
        /// </summary>
        private const int DefaultProviderKind = 1;
        private const int FipsProviderKind = 2;
        private const int PlatformProviderKind = 3;
        private const int CngProviderKind = 4;

        // Gets the name of the cryptographic provider.
        public abstract String ProviderName();

        // Gets a collection of asymmetric cryptography algorithm names that this
        // provider supports.
        public abstract IList AsymmetricAlgorithmNames();

        // Gets a collection of message digest cryptography algorithm names that
        // this provider supports.
        public abstract IList HashAlgorithmNames();

        // Gets a collection of message digest algorithm names designed for TLS
        // usage that this provider supports.
        public abstract IList TlsHashAlgorithmNames();

        // Gets a collection of keyed hash algorithm names that this provider
        // supports.
        public abstract IList KeyedHashAlgorithmNames();

        // Gets a collection of random number generator algorithm names that this
        // provider supports.
        public abstract IList RandomNumberGeneratorNames();

        // Gets a collection of symmetric stream and block cipher algorithm names
        // that this provider supports.
        public abstract IList SymmetricAlgorithmNames();

        // Retrieves an implementation of an asymmetric encryption algorithm.
        public abstract AsymmetricAlgorithm CreateAsymmetricAlgorithm(String name);

        // Retrieves an implementation of a message-digest algorithm.
        public abstract HashAlgorithm CreateHashAlgorithm(String name);

        // Retrieves an implementation of a message-digest algorithm designed for
        // TLS usage.
        public abstract HashAlgorithm CreateTlsHashAlgorithm(String name);

        // Retrieves an implementation of a keyed hash algorithm.
        public abstract KeyedHashAlgorithm CreateKeyedHashAlgorithm(String name);

        // Retrieves an implementation of a random number generator.
        public abstract RandomNumberGenerator CreateRandomNumberGenerator(String name);

        // Retrieves an implementation of a symmetric cipher algorithm.
        public abstract SymmetricAlgorithm CreateSymmetricAlgorithm(String name);

        // Does a value lookup in an IDictionary using the key provided.
        public static Object GetDictionaryValue(IDictionary dictionary, Object key)
        {
            return dictionary[key];
        }

        // Sets a value pair in an IDictionary.
        public static void SetDictionaryValue(IDictionary dictionary, Object key, Object value)
        {
            dictionary[key] = value;
        }

        // Creates an instance of the given type.
        public static Object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }

        // Switches between the default and the FIPS-compliant provider.
        public static void SetFipsMode(bool fipsCompliant)
        {
            // Replaces the current provider with a new instance, so any provider previously set by
            // name or instance is discarded; on non-Windows passing true throws before the
            // provider changes.
            SetProvider(CreateProvider(fipsCompliant ? FipsProviderKind : DefaultProviderKind));
        }

        // Gets whether or not the current provider is the FIPS-compliant one.
        public static bool IsFipsProviderActive()
        {
            // A type test, so a FipsCryptoProvider set directly through SetProvider also counts as
            // active.
            return currentProvider is FipsCryptoProvider;
        }

        // Sets the default cryptographic algorithm provider, either as a
        // provider instance or as a provider name or type name.
        public static void SetProvider(Object provider)
        {
            // Objects that are neither a CryptoProvider nor a String, including null, fall through
            // and leave the current provider unchanged.
            if (provider is CryptoProvider)
            {
                currentProvider = (CryptoProvider)provider;
                return;
            }
            if (provider is String)
            {
                String name = (String)provider;
                // The null and empty checks are unreachable for a null reference, because null
                // never passes the String type test above.
                if (name == null || name.Length == 0 || StringHelper.EqualsIgnoreCase(name, DefaultCryptoProvider.DefaultProviderName))
                {
                    currentProvider = new DefaultCryptoProvider();
                    return;
                }
                if (StringHelper.EqualsIgnoreCase(name, FipsCryptoProvider.FipsProviderName))
                {
                    currentProvider = new FipsCryptoProvider();
                    return;
                }
                // Any other string is treated as a type name and loaded by reflection; failures
                // are wrapped so the current provider stays as it was.
                try
                {
                    currentProvider = new ReflectedCryptoProvider(name);
                }
                catch (Exception ex)
                {
                    throw new PgpException(ex, 202, "Could not set default crypto provider: " + PgpException.GetMessage(ex));
                }
            }
        }

        // Retrieves the current default cryptographic provider.
        public static CryptoProvider GetProvider()
        {
            return currentProvider;
        }

        // Creates one of the built-in cryptographic providers.
        public static CryptoProvider CreateProvider(int kind)
        {
            // FIPS and CNG kinds are refused outside Windows before any provider is built;
            // platform and default kinds are allowed everywhere.
            if (!SecurityProvider.IsWindowsPlatform())
            {
                if (FipsProviderKind == kind)
                {
                    throw new CryptoException2("FIPS mode is supported for Windows only.");
                }
                if (CngProviderKind == kind)
                {
                    throw new CryptoException2("CNG is supported for Windows only.");
                }
            }
            if (FipsProviderKind == kind)
            {
                return new FipsCryptoProvider();
            }
            if (PlatformProviderKind == kind)
            {
                return new PlatformCryptoProvider();
            }
            if (CngProviderKind == kind)
            {
                return new CngCryptoProvider();
            }
            return new DefaultCryptoProvider();
        }

        /// <summary>
        /// Matching is case-insensitive, so "SHA256" matches "sha256"; entries in the list must be
        /// strings or the cast throws.
        /// </summary>
        private bool ContainsName(IList names, String name)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (CryptoUtilities.NamesEqualIgnoreCase(name, (String)names[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public bool SupportsAsymmetricAlgorithm(String name)
        {
            // Any failure while listing or comparing names, including a reflected provider that
            // lacks the listing method, is reported as unsupported rather than thrown.
            try
            {
                return ContainsName(AsymmetricAlgorithmNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        public bool SupportsHashAlgorithm(String name)
        {
            try
            {
                return ContainsName(HashAlgorithmNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        public bool SupportsTlsHashAlgorithm(String name)
        {
            try
            {
                return ContainsName(TlsHashAlgorithmNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        public bool SupportsKeyedHashAlgorithm(String name)
        {
            try
            {
                return ContainsName(KeyedHashAlgorithmNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        public bool SupportsRandomNumberGenerator(String name)
        {
            try
            {
                return ContainsName(RandomNumberGeneratorNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        public bool SupportsSymmetricAlgorithm(String name)
        {
            try
            {
                return ContainsName(SymmetricAlgorithmNames(), name);
            }
            catch (Exception) { }
            return false;
        }

        protected CryptoProvider() { }

        /// <summary>
        /// Process-wide and unsynchronized; every caller shares whichever provider was set last.
        /// </summary>
        private static CryptoProvider currentProvider = new DefaultCryptoProvider();
    }
}
