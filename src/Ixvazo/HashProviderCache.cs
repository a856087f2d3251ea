/*
 * Computes HMACs through BCryptNative handles. HashProviderCache opens one provider handle per
 * supported name on first request and keeps it until finalization, and a single static cache is
 * shared by every BCryptHmac. BCryptHmac builds its own hash handle lazily from the current Key on
 * the first HashCore or HashFinal, and Initialize discards it. Whether BCRYPT_HASH_REUSABLE_FLAG
 * is accepted is learned from a failed-then-retried call and recorded in the cache, so later hash
 * creation skips the flag. The three sealed subclasses only fix the algorithm name.
 */
namespace Ixvazo {
    using System;
    using System.Security.Cryptography;

    internal sealed class HashProviderCache {
        /// <summary>
        /// Zero means not opened yet. GetProvider fills each handle on demand, and the finalizer
        /// passes every non-zero handle to BCryptNative.w and zeroes it.
        /// </summary>
        IntPtr sha1Provider = IntPtr.Zero;
        IntPtr sha256Provider = IntPtr.Zero;
        IntPtr sha384Provider = IntPtr.Zero;
        IntPtr sha512Provider = IntPtr.Zero;
        /// <summary>
        /// Starts true. The code here only ever sets it to false, when a call succeeds only after
        /// BCRYPT_HASH_REUSABLE_FLAG is dropped.
        /// </summary>
        bool supportsFlags = true;

        ~HashProviderCache() {
            if (sha1Provider != IntPtr.Zero) {
                BCryptNative.w(sha1Provider, 0);
                sha1Provider = IntPtr.Zero;
            }
            if (sha256Provider != IntPtr.Zero) {
                BCryptNative.w(sha256Provider, 0);
                sha256Provider = IntPtr.Zero;
            }
            if (sha384Provider != IntPtr.Zero) {
                BCryptNative.w(sha384Provider, 0);
                sha384Provider = IntPtr.Zero;
            }
            if (sha512Provider != IntPtr.Zero) {
                BCryptNative.w(sha512Provider, 0);
                sha512Provider = IntPtr.Zero;
            }
        }

        public bool SupportsFlags() => supportsFlags;

        public void SetSupportsFlags(bool value) => supportsFlags = value;

        /// <summary>
        /// Names are matched exactly, so "SHA256" works but "sha256" does not. Any other name
        /// returns IntPtr.Zero, which CreateHash turns into a not-supported error.
        /// </summary>
        public IntPtr GetProvider(string algorithm) {
            if (algorithm == "SHA1") {
                if (sha1Provider == IntPtr.Zero)
                    OpenProvider(BCryptNative.BCRYPT_SHA1_ALGORITHM, true, out sha1Provider);
                return sha1Provider;
            }
            else if (algorithm == "SHA256") {
                if (sha256Provider == IntPtr.Zero)
                    OpenProvider(BCryptNative.BCRYPT_SHA256_ALGORITHM, true, out sha256Provider);
                return sha256Provider;
            }
            else if (algorithm == "SHA384") {
                if (sha384Provider == IntPtr.Zero)
                    OpenProvider(BCryptNative.BCRYPT_SHA384_ALGORITHM, true, out sha384Provider);
                return sha384Provider;
            }
            else if (algorithm == "SHA512") {
                if (sha512Provider == IntPtr.Zero)
                    OpenProvider(BCryptNative.BCRYPT_SHA512_ALGORITHM, true, out sha512Provider);
                return sha512Provider;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The first attempt adds the reusable flag. If it fails, a retry without that flag that
        /// succeeds records the flag as unsupported. keyed adds the HMAC flag, and GetProvider
        /// always passes true. If both attempts fail, error 1005 is thrown with the last status.
        /// </summary>
        void OpenProvider(string algorithm, bool keyed, out IntPtr handle) {
            int flags = 0;
            if (keyed)
                flags |= BCryptNative.BCRYPT_ALG_HANDLE_HMAC_FLAG;

            int status = BCryptNative.w(out handle, algorithm, null, flags | BCryptNative.BCRYPT_HASH_REUSABLE_FLAG);
            if (status != 0) {
                status = BCryptNative.w(out handle, algorithm, null, flags);
                if (status == 0)
                    supportsFlags = false;
            }

            if (status != 0)
                throw new CryptoException(1005, "Cannot open algorithm provider: " + algorithm + ". Error: " + status);
        }
    }
    internal class BCryptHmac : KeyedHashAlgorithm {
        private readonly string algorithmName;
        /// <summary>
        /// Because the cache is static, provider handles and the flag result are shared by all
        /// instances of every subclass.
        /// </summary>
        private static HashProviderCache providers = new HashProviderCache();
        IntPtr hashHandle = IntPtr.Zero;
        ~BCryptHmac() {
            if (hashHandle != IntPtr.Zero) {
                BCryptNative.F(hashHandle);
                hashHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A null key becomes an empty array so that CreateHash can read Key.Length. HashSizeValue
        /// comes from the algorithm name.
        /// </summary>
        protected BCryptHmac(string algorithm, byte[] key) {
            algorithmName = algorithm;
            if (key == null)
                key = new byte[0];
            Key = key;
            HashSizeValue = CryptoUtilities.GetHashSizeByName(algorithm);
        }

        void CreateHash(string algorithm, byte[] key) {
            // Any earlier handle is passed to BCryptNative.F and zeroed before a new one is
            // requested.
            if (hashHandle != IntPtr.Zero) {
                BCryptNative.F(hashHandle);
                hashHandle = IntPtr.Zero;
            }

            IntPtr provider = providers.GetProvider(algorithm);
            if (provider == IntPtr.Zero)
                throw new CryptoException(1005, "Keyed hash algorithm " + algorithm + " is not supported.");

            // The flag is requested only while the cache still reports it as supported. A failure
            // triggers one retry without it, and success then turns the flag off for every later
            // instance.
            int flags = providers.SupportsFlags() ? BCryptNative.BCRYPT_HASH_REUSABLE_FLAG : 0;
            int status = BCryptNative.B(provider, out hashHandle, IntPtr.Zero, 0, key, key.Length, flags);
            if (status != 0 && providers.SupportsFlags()) {
                status = BCryptNative.B(provider, out hashHandle, IntPtr.Zero, 0, key, key.Length, 0);
                if (status == 0)
                    providers.SetSupportsFlags(false);
            }

            if (status != 0)
                throw new CryptoException(1005, "Cannot create HMAC " + algorithm + ". Error: " + status);
        }

        public override void Initialize() {
            // Only discards the current hash handle, so the next HashCore or HashFinal starts a
            // fresh hash from Key.
            if (hashHandle != IntPtr.Zero) {
                BCryptNative.F(hashHandle);
                hashHandle = IntPtr.Zero;
            }
        }

        protected override void HashCore(byte[] array, int offset, int count) {
            if (hashHandle == IntPtr.Zero)
                CreateHash(algorithmName, Key);

            byte[] data;
            // The copy is skipped when the caller passes a whole array. With offset 4 and count
            // 10, those 10 bytes are first copied into a new array.
            if (offset == 0 && array.Length == count)
                data = array;
            else {
                data = new byte[count];
                Array.Copy(array, offset, data, 0, count);
            }

            int status = BCryptNative.F(hashHandle, data, count, 0);
            if (status != 0)
                throw new CryptoException(1005, "Cannot hash data. Error: " + status);
        }

        protected override byte[] HashFinal() {
            // Creating the handle here means a message with no data still produces a result.
            if (hashHandle == IntPtr.Zero)
                CreateHash(algorithmName, Key);
            // The output size is the value BCryptNative.X returns for BCRYPT_HASH_LENGTH, read as
            // a four-byte integer from offset 0, rather than HashSizeValue.
            int hashLength = BitConverter.ToInt32(BCryptNative.X(hashHandle, BCryptNative.BCRYPT_HASH_LENGTH), 0);
            byte[] hash = new byte[hashLength];
            int status = BCryptNative.B(hashHandle, hash, hashLength, 0);
            if (status != 0)
                throw new CryptoException(1005, "Cannot finish hash. Error: " + status);

            return hash;
        }
    }
    internal sealed class HmacSha2562 : BCryptHmac {
        public HmacSha2562() : this((byte[])null) {
        }

        public HmacSha2562(byte[] key) : base("SHA256", key) {
        }
    }
    internal sealed class HmacSha3842 : BCryptHmac {
        public HmacSha3842() : this((byte[])null) {
        }

        public HmacSha3842(byte[] key) : base("SHA384", key) {
        }
    }
    internal sealed class HmacSha5122 : BCryptHmac {
        public HmacSha5122() : this((byte[])null) {
        }
        public HmacSha5122(byte[] key) : base("SHA512", key) {
        }
    }
}
