/*
 * Adapts an arbitrary object, created from a type name, to the CryptoProvider interface by calling
 * its methods through reflection. Each override names a method such as "getHashAlgorithms".
 * InvokeMethod capitalises the first letter, looks up a method of that name declared on the
 * object's runtime type and invokes it; any failure along the way becomes a CryptoException2.
 * Factory calls pass the algorithm name as the single argument and wrap errors with the algorithm
 * kind. The TLS list and TLS factory fall back to the ordinary hash methods when their call fails.
 * CryptoProvider.SetProvider builds this adapter for a name that matches neither built-in
 * provider.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace Ixvazo
{
    // A custom crypto provider. This class forwards all calls to a provider
    // object, created from a type name, through reflection.
    internal sealed class ReflectedCryptoProvider : CryptoProvider
    {
        private object provider;

        /// <summary>
        /// Turns a name such as "getHashAlgorithms" into "GetHashAlgorithms"; a name that already
        /// starts with an upper-case letter is returned unchanged. An empty name throws
        /// IndexOutOfRangeException, which InvokeMethod's catch converts.
        /// </summary>
        private static string Capitalize(string name)
        {
            // Uppercase the first letter of the method name.
            char first = name[0];
            if (!char.IsUpper(first))
            {
                name = string.Concat(char.ToUpper(first, System.Globalization.CultureInfo.InvariantCulture).ToString(), name.Substring(1));
            }
            return name;
        }

        private static object InvokeMethod(object target, string methodName, object[] arguments)
        {
            try
            {
                methodName = Capitalize(methodName);
                Type[] argumentTypes = new Type[0];
                if (arguments != null)
                {
                    argumentTypes = new Type[arguments.Length];
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        argumentTypes[i] = arguments[i].GetType();
                    }
                }
                // GetDeclaredMethod finds only methods declared on the runtime type itself, not
                // inherited ones, and throws AmbiguousMatchException when overloads share the
                // name. A missing method gives null, so Invoke then throws NullReferenceException.
                return System.Reflection.IntrospectionExtensions.GetTypeInfo(target.GetType()).GetDeclaredMethod(methodName).Invoke(target, arguments);
            }
            catch (Exception)
            {
                // Every exception, including one thrown by the invoked method itself, is reported
                // with this not-found message.
                throw new CryptoException2("Could not call method \"" + methodName + "\": method does not exist.");
            }
        }

        private static object InvokeFactory(object target, string methodName, string algorithmName, string kind)
        {
            try
            {
                // The algorithm name is the only argument; kind only decorates the error, as in
                // "Could not create instance of hash algorithm "md5": " followed by the inner
                // message.
                return InvokeMethod(target, methodName, new object[] { algorithmName });
            }
            catch (Exception ex)
            {
                throw new CryptoException2("Could not create instance of " + kind + " \"" + algorithmName + "\": " + PgpException.GetMessage(ex));
            }
        }

        private string name = "";

        // Creates the provider from the fully qualified name of the provider type.
        public ReflectedCryptoProvider(string typeName)
        {
            // Type.GetType returns null for an unknown name, and CreateInstance then throws;
            // SetProvider wraps that failure in a PgpException with code 202.
            provider = CreateInstance(Type.GetType(typeName));
            // The type name doubles as the provider name.
            name = typeName;
        }

        public override string ProviderName()
        {
            return name;
        }

        public override IList AsymmetricAlgorithmNames()
        {
            return (IList)InvokeMethod(provider, "getAsymmetricAlgorithms", null);
        }

        public override IList HashAlgorithmNames()
        {
            return (IList)InvokeMethod(provider, "getHashAlgorithms", null);
        }

        public override IList TlsHashAlgorithmNames()
        {
            try
            {
                // Because InvokeMethod turns every failure into CryptoException2, a provider
                // object without this method falls back to its ordinary hash list.
                return (IList)InvokeMethod(provider, "getTLSHashAlgorithms", null);
            }
            catch (CryptoException2)
            {
                return HashAlgorithmNames();
            }
        }

        public override IList KeyedHashAlgorithmNames()
        {
            return (IList)InvokeMethod(provider, "getKeyedHashAlgorithms", null);
        }

        public override IList RandomNumberGeneratorNames()
        {
            return (IList)InvokeMethod(provider, "getRandomNumberGenerators", null);
        }

        public override IList SymmetricAlgorithmNames()
        {
            return (IList)InvokeMethod(provider, "getSymmetricAlgorithms", null);
        }

        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(String algorithmName)
        {
            return (AsymmetricAlgorithm)InvokeFactory(provider, "getAsymmetricAlgorithm", algorithmName, "asymmetric algorithm");
        }

        public override HashAlgorithm CreateHashAlgorithm(String algorithmName)
        {
            return (HashAlgorithm)InvokeFactory(provider, "getHashAlgorithm", algorithmName, "hash algorithm");
        }

        public override HashAlgorithm CreateTlsHashAlgorithm(String algorithmName)
        {
            try
            {
                // On any failure, the ordinary CreateHashAlgorithm path is tried, and its error,
                // if any, names the kind "hash algorithm".
                return (HashAlgorithm)InvokeFactory(provider, "getHashAlgorithm", algorithmName, "tls hash algorithm");
            }
            catch (CryptoException2)
            {
                return CreateHashAlgorithm(algorithmName);
            }
        }

        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(String algorithmName)
        {
            return (KeyedHashAlgorithm)InvokeFactory(provider, "getKeyedHashAlgorithm", algorithmName, "keyed hash algorithm");
        }

        public override RandomNumberGenerator CreateRandomNumberGenerator(String algorithmName)
        {
            return (RandomNumberGenerator)InvokeFactory(provider, "getRandomNumberGenerator", algorithmName, "random number generator");
        }

        public override SymmetricAlgorithm CreateSymmetricAlgorithm(String algorithmName)
        {
            return (SymmetricAlgorithm)InvokeFactory(provider, "getSymmetricAlgorithm", algorithmName, "symmetric algorithm");
        }
    }
}
