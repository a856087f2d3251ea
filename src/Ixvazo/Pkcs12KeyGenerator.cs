using System;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
    /// <summary>
    /// PKCS#12-style derivation. The diversifier byte fills a 64-byte block: 1 for key material, 2
    /// for the IV and 3 for a MAC key. This makes the three outputs differ for the same password
    /// and salt.
    /// </summary>
    internal sealed class Pkcs12KeyGenerator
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

        public byte[] DeriveKey(int iterations, int count)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int i = 0; i < BlockLength; i++)
            {
                diversifier[i] = 1;
            }
            return this.Derive(iterations, diversifier, count);
        }

        public byte[] DeriveIv(int iterations, int count)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int i = 0; i < BlockLength; i++)
            {
                diversifier[i] = 2;
            }
            return this.Derive(iterations, diversifier, count);
        }

        public byte[] DeriveMac(int iterations, int count)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int i = 0; i < BlockLength; i++)
            {
                diversifier[i] = 3;
            }
            return this.Derive(iterations, diversifier, count);
        }

        /// <summary>
        /// count is the number of bytes wanted. An iterations value below 2 hashes each round once.
        /// </summary>
        private byte[] Derive(int iterations, byte[] mask, int count)
        {
            HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(this.hashName);
            int num = hashAlgorithm.HashSize / 8;
            byte[] array = null;
            if (this.salt == null || this.salt.Length == 0)
            {
                array = SecurityProvider.EmptyBytes;
            }
            else
            {
                // Salt and password are repeated up to the next multiple of 64 bytes; an 8-byte
                // salt becomes 64 bytes and a 70-byte one 128. Empty input stays empty.
                array = new byte[64 * (int)Math.Ceiling((double)this.salt.Length / 64.0)];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = this.salt[i % this.salt.Length];
                }
            }
            byte[] array2 = null;
            byte[] array3 = this.GetPasswordBytes();
            if (array3 == null || array3.Length == 0)
            {
                array2 = SecurityProvider.EmptyBytes;
            }
            else
            {
                array2 = new byte[64 * (int)Math.Ceiling((double)array3.Length / 64.0)];
                for (int j = 0; j < array2.Length; j++)
                {
                    array2[j] = array3[j % array3.Length];
                }
            }
            ByteBuffer2 fvc = new ByteBuffer2();
            fvc.AddBytes(array);
            fvc.AddBytes(array2);
            byte[] array4 = fvc.CopyContents();
            // Each round yields one digest. For example, 24 bytes with MD5's 16-byte digest take 2
            // rounds.
            int num2 = (int)Math.Ceiling((double)count / (double)num);
            byte[] sourceArray = SecurityProvider.EmptyBytes;
            for (int k = 0; k < num2; k++)
            {
                hashAlgorithm.Initialize();
                hashAlgorithm.TransformBlock(mask, 0, mask.Length, mask, 0);
                hashAlgorithm.TransformFinalBlock(array4, 0, array4.Length);
                byte[] array5 = CryptoUtilities.GetHashValue(hashAlgorithm);
                for (int l = 1; l < iterations; l++)
                {
                    hashAlgorithm.Initialize();
                    array5 = hashAlgorithm.ComputeHash(array5);
                }
                // The digest is repeated to 64 bytes and added, plus 1, to each 64-byte block of
                // array4 as a big-endian number, dropping the final carry. The next round hashes
                // the updated blocks.
                byte[] array6 = new byte[64];
                for (int m = 0; m < array6.Length; m++)
                {
                    array6[m] = array5[m % array5.Length];
                }
                for (int n = 0; n < array4.Length / 64; n++)
                {
                    int num3 = 1;
                    for (int num4 = 63; num4 >= 0; num4--)
                    {
                        num3 += (array4[n * 64 + num4] & byte.MaxValue) + (array6[num4] & byte.MaxValue);
                        array4[n * 64 + num4] = (byte)num3;
                        num3 >>= 8;
                    }
                }
                byte[] array7 = StringHelper.CopyArray(sourceArray);
                sourceArray = new byte[array7.Length + array5.Length];
                Array.Copy(array7, 0, sourceArray, 0, array7.Length);
                Array.Copy(array5, 0, sourceArray, array7.Length, array5.Length);
            }
            ByteBuffer2 fvc2 = new ByteBuffer2();
            fvc2.AddBytes(sourceArray);
            return fvc2.CopyRange(0, count);
        }

        /// <summary>
        /// UTF-16 big-endian with two trailing zero bytes, so "ab" gives 6 bytes. An empty password
        /// yields no bytes at all, not even the terminator. A null password throws
        /// NullReferenceException.
        /// </summary>
        private byte[] GetPasswordBytes()
        {
            if (this.password.Length == 0)
            {
                return SecurityProvider.EmptyBytes;
            }
            byte[] array = new byte[(this.password.Length + 1) * 2];
            Encoding.BigEndianUnicode.GetBytes(this.password, 0, this.password.Length, array, 0);
            return array;
        }

        private string hashName = "MD5";

        private string password = "";

        private byte[] salt = new byte[0];

        private const int BlockLength = 64;
    }
}
