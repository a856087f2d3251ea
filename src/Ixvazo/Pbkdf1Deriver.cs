using System;
using System.Globalization;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// PBKDF1-style derivation that chains hash blocks to produce more than one digest's worth of
    /// output.
    /// </summary>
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
        /// One derivation covers both outputs: key takes the first key.Length bytes and iv the
        /// next. A 16-byte key and an 8-byte IV use 24 derived bytes, and a null array is skipped.
        /// useLegacyMode hashes the previous block after the password instead of before it.
        /// </summary>
        public void DeriveSplit(int iterations, byte[] key, byte[] iv, bool useLegacyMode)
        {
            int num = 0;
            if (key != null)
            {
                num += key.Length;
            }
            if (iv != null)
            {
                num += iv.Length;
            }
            byte[] array = Pbkdf1Deriver.DeriveKeyCore(iterations, this.hashName, this.password, this.salt, num, useLegacyMode);
            int num2 = 0;
            if (key != null)
            {
                Array.Copy(array, num2, key, 0, key.Length);
                num2 += key.Length;
            }
            if (iv != null)
            {
                Array.Copy(array, num2, iv, 0, iv.Length);
                num2 += iv.Length;
            }
        }

        public static byte[] DeriveKey(int iterations, string algorithm, string password, byte[] salt, int keySize)
        {
            return Pbkdf1Deriver.DeriveKeyCore(iterations, algorithm, password, salt, keySize, false);
        }

        public static byte[] DeriveKeyCore(int iterations, string algorithm, string password, byte[] salt, int keySize, bool useLegacyMode)
        {
            // Any algorithm name containing "hmac", in any letter case, goes to
            // CryptoUtilities.DeriveKeyBytes instead of this hash chain.
            if (algorithm.ToLower(CultureInfo.InvariantCulture).IndexOf("hmac", StringComparison.Ordinal) >= 0)
            {
                return CryptoUtilities.DeriveKeyBytes(iterations, algorithm, StringHelper.GetLatin1Bytes(password), salt, keySize);
            }
            HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(algorithm);
            byte[] array = Pbkdf1Deriver.Empty;
            if (password != null && password.Length > 0)
            {
                array = StringHelper.GetLatin1Bytes(password);
            }
            if (salt == null)
            {
                salt = Pbkdf1Deriver.Empty;
            }
            byte[] array2 = new byte[keySize];
            byte[] sourceArray = Pbkdf1Deriver.Empty;
            int num2 = 0;
            int num3 = 0;
            // Each block hashes the previous block (empty for the first), the password and the
            // salt, then rehashes the digest iterations - 1 more times. A keySize of 0 returns an
            // empty array.
            while (num3 < keySize)
            {
                hashAlgorithm.Initialize();
                if (!useLegacyMode)
                {
                    hashAlgorithm.TransformBlock(sourceArray, 0, sourceArray.Length, sourceArray, 0);
                }
                hashAlgorithm.TransformBlock(array, 0, array.Length, array, 0);
                if (useLegacyMode)
                {
                    hashAlgorithm.TransformBlock(sourceArray, 0, sourceArray.Length, sourceArray, 0);
                }
                hashAlgorithm.TransformFinalBlock(salt, 0, salt.Length);
                sourceArray = CryptoUtilities.GetHashValue(hashAlgorithm);
                for (int i = 1; i < iterations; i++)
                {
                    hashAlgorithm.Initialize();
                    sourceArray = hashAlgorithm.ComputeHash(sourceArray);
                }
                while (num3 < keySize && num2 < sourceArray.Length)
                {
                    array2[num3++] = sourceArray[num2++];
                }
                // Each new block is consumed from its first byte.
                num2 = 0;
            }
            return array2;
        }

        private string hashName = "MD5";

        private string password = "";

        private byte[] salt = new byte[0];

        private static readonly byte[] Empty = new byte[0];
    }
}
