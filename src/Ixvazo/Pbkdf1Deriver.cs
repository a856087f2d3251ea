/*
 * Derives key material from a password and salt by chained hashing. Each output block hashes the
 * previous block, the password bytes and the salt, then rehashes that digest iterations - 1 more
 * times; blocks are concatenated until the requested length is reached. An instance holds a hash
 * name (MD5 by default), a password and a salt, which its Derive methods pass to the static
 * DeriveKeyCore; DeriveKey calls that method directly. Algorithm names containing "hmac" in any
 * letter case skip this scheme and go to CryptoUtilities.DeriveKeyBytes.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class Pbkdf1Deriver
    {
        public string GetHashName()
        {
            return this.hashName;
        }

        public void SetHashName(string hashName)
        {
            this.hashName = hashName;
        }

        public string GetPassword()
        {
            return this.password;
        }

        public void SetPassword(string password)
        {
            this.password = password;
        }

        public byte[] GetSalt()
        {
            return this.salt;
        }

        public void SetSalt(byte[] salt)
        {
            this.salt = salt;
        }

        public void Derive(byte[] key, byte[] iv)
        {
            this.DeriveSplit(1, key, iv, false);
        }

        public void DeriveIterated(int iterations, byte[] key, byte[] iv)
        {
            this.DeriveSplit(iterations, key, iv, false);
        }

        /// <summary>
        /// The key and IV are cut from one derived stream of key.Length + iv.Length bytes. The key
        /// takes the leading bytes and the IV the bytes right after them, so a 24-byte key and an
        /// 8-byte IV with MD5 use all 32 bytes of two 16-byte blocks. A null array is skipped and
        /// takes no bytes.
        /// </summary>
        public void DeriveSplit(int iterations, byte[] key, byte[] iv, bool useLegacyMode)
        {
            int totalLength = 0;
            if (key != null)
            {
                totalLength += key.Length;
            }
            if (iv != null)
            {
                totalLength += iv.Length;
            }
            byte[] derived = Pbkdf1Deriver.DeriveKeyCore(iterations, this.hashName, this.password, this.salt, totalLength, useLegacyMode);
            int offset = 0;
            if (key != null)
            {
                Array.Copy(derived, offset, key, 0, key.Length);
                offset += key.Length;
            }
            if (iv != null)
            {
                Array.Copy(derived, offset, iv, 0, iv.Length);
                offset += iv.Length;
            }
        }

        public static byte[] DeriveKey(int iterations, string algorithm, string password, byte[] salt, int keySize)
        {
            return Pbkdf1Deriver.DeriveKeyCore(iterations, algorithm, password, salt, keySize, false);
        }

        public static byte[] DeriveKeyCore(int iterations, string algorithm, string password, byte[] salt, int keySize, bool useLegacyMode)
        {
            // The algorithm name must not be null, because ToLower is called on it before anything
            // else.
            if (algorithm.ToLower(CultureInfo.InvariantCulture).IndexOf("hmac", StringComparison.Ordinal) >= 0)
            {
                return CryptoUtilities.DeriveKeyBytes(iterations, algorithm, StringHelper.GetBytes(password), salt, keySize);
            }
            HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(algorithm);
            // A null or empty password and a null salt are all hashed as zero bytes.
            byte[] passwordBytes = Pbkdf1Deriver.Empty;
            if (password != null && password.Length > 0)
            {
                passwordBytes = StringHelper.GetBytes(password);
            }
            if (salt == null)
            {
                salt = Pbkdf1Deriver.Empty;
            }
            byte[] result = new byte[keySize];
            byte[] sourceArray = Pbkdf1Deriver.Empty;
            int blockOffset = 0;
            int resultOffset = 0;
            while (resultOffset < keySize)
            {
                hashAlgorithm.Initialize();
                // The order of the previous block and the password depends on the mode: normally
                // the previous block comes first, and in legacy mode the password does. The salt
                // always comes last. For the first block the previous block is empty, so both
                // orders hash the password and then the salt.
                if (!useLegacyMode)
                {
                    hashAlgorithm.TransformBlock(sourceArray, 0, sourceArray.Length, sourceArray, 0);
                }
                hashAlgorithm.TransformBlock(passwordBytes, 0, passwordBytes.Length, passwordBytes, 0);
                if (useLegacyMode)
                {
                    hashAlgorithm.TransformBlock(sourceArray, 0, sourceArray.Length, sourceArray, 0);
                }
                hashAlgorithm.TransformFinalBlock(salt, 0, salt.Length);
                sourceArray = CryptoUtilities.GetHashValue(hashAlgorithm);
                // An iterations value of 1 or less adds no rehashing.
                for (int i = 1; i < iterations; i++)
                {
                    hashAlgorithm.Initialize();
                    sourceArray = hashAlgorithm.ComputeHash(sourceArray);
                }
                // Copies as much of this block as still fits in the result; blockOffset is then
                // reset so that the next block is read from its start.
                while (resultOffset < keySize && blockOffset < sourceArray.Length)
                {
                    result[resultOffset++] = sourceArray[blockOffset++];
                }
                blockOffset = 0;
            }
            return result;
        }

        private string hashName = "MD5";

        private string password = "";

        private byte[] salt = new byte[0];

        private static readonly byte[] Empty = new byte[0];
    }
}
