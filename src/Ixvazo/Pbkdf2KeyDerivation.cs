/*
 * Derives a key from a password and salt with PBKDF2 over a keyed hash named by prfName. DeriveKey
 * resolves that name through CryptoUtilities and hands the stored settings to ComputeDerivedKey.
 * ComputeDerivedKey fills hash-sized blocks with ComputeBlock and keeps the leading bytes. The key
 * length is set in bits.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class Pbkdf2KeyDerivation
    {
        public const int DerivedKeyTooLongError = 200;

        public string GetPrfName()
        {
            return prfName;
        }

        
        public void SetPrfName(string b)
        {
            prfName = b;
        }

        
        public byte[] GetPassword()
        {
            return password;
        }

        
        public void SetPassword(byte[] b)
        {
            password = b;
        }

        
        public byte[] GetSalt()
        {
            return salt;
        }

        
        public void SetSalt(byte[] b)
        {
            salt = b;
        }

        
        public int GetIterationCount()
        {
            return iterationCount;
        }

        
        public void SetIterationCount(int b)
        {
            iterationCount = b;
        }

        
        public int GetKeyLength()
        {
            return keyLength;
        }

        
        public void SetKeyLength(int b)
        {
            keyLength = b;
        }

        
        public byte[] DeriveKey()
        {
            return ComputeDerivedKey(CryptoUtilities.CreateKeyedHashAlgorithm(GetPrfName()), GetPassword(), GetSalt(), GetIterationCount(), GetKeyLength());
        }

        
        /// <summary>
        /// f arrives in bits and is truncated to whole bytes (255 gives 31). Example: HMACSHA1 with
        /// 20-byte output and f = 256 gives 32 bytes and two blocks, so 40 bytes are computed and
        /// 32 kept. A null password or salt counts as empty, and the result is also kept in
        /// derivedKey.
        /// </summary>
        public byte[] ComputeDerivedKey(KeyedHashAlgorithm b, byte[] c, byte[] d, int e, int f)
        {
            f /= 8;
            int hashLength = CryptoUtilities.GetHashSize(b) / 8;
            derivedKey = new byte[f];
            // The limit is 2^32 − 1 blocks, the most that the 4-byte block number in ComputeBlock
            // can count.
            if ((double)f > (Math.Pow(2.0, 32.0) - 1.0) * (double)hashLength)
            {
                throw new PgpException(DerivedKeyTooLongError, "derived key too long");
            }
            if (c == null)
            {
                c = EmptyBytes;
            }
            if (d == null)
            {
                d = EmptyBytes;
            }
            int blockCount = DivideRoundUp(f, hashLength);
            byte[] blocks = new byte[blockCount * hashLength];
            int destinationIndex = 0;
            for (int i = 0; i < blockCount; i++)
            {
                ComputeBlock(b, c, d, e, i, blocks, destinationIndex);
                destinationIndex += hashLength;
            }
            DictionaryHelper.Copy(blocks, 0, derivedKey, 0, f);
            return derivedKey;
        }

        /// <summary>
        /// Block f is numbered f + 1 and appended to the salt as 4 big-endian bytes. Each of e
        /// rounds keys the HMAC with the password, hashes the previous output (first the salt and
        /// number) and XORs it into result; an e of 0 or less leaves the block zero.
        /// </summary>
        private static void ComputeBlock(KeyedHashAlgorithm b, byte[] c, byte[] d, int e, int f, byte[] i, int n)
        {
            f++;
            byte[] u = new byte[d.Length + 4];
            DictionaryHelper.Copy(d, 0, u, 0, d.Length);
            u[d.Length] = (byte)((f & 4278190080L) >> 24);
            u[d.Length + 1] = (byte)((f & 16711680L) >> 16);
            u[d.Length + 2] = (byte)((f & 65280L) >> 8);
            u[d.Length + 3] = (byte)(f & 255L);
            byte[] result = new byte[CryptoUtilities.GetHashSize(b) / 8];
            for (int j = 0; j < e; j++)
            {
                b.Initialize();
                CryptoUtilities.SetHmacKey(b, c);
                b.TransformFinalBlock(u, 0, u.Length);
                u = CryptoUtilities.GetHashValue(b);
                XorInto(result, u);
            }
            DictionaryHelper.Copy(result, 0, i, n, result.Length);
        }

        private static void XorInto(byte[] b, byte[] c)
        {
            for (int i = 0; i < b.Length; i++)
            {
                b[i] ^= c[i];
            }
        }

        /// <summary>
        /// Ceiling division for positive inputs: 32 and 20 give 2.
        /// </summary>
        private int DivideRoundUp(int b, int c)
        {
            return b / c + ((b % c > 0) ? 1 : 0);
        }

        private string prfName = "HMACSHA1";

        private byte[] password = new byte[0];

        private byte[] salt = new byte[0];

        /// <summary>
        /// The default of 0 gives all-zero blocks, so set this before DeriveKey.
        /// </summary>
        private int iterationCount;

        private int keyLength;

        private byte[] derivedKey;

        private static byte[] EmptyBytes = new byte[0];
    }
}
