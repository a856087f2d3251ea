/*
 * Derives key, IV or MAC bytes from a password and salt with a diversified, iterated hash. A
 * 64-byte block filled with 1, 2 or 3 selects the purpose. Each round hashes that block followed
 * by the salt and password material, rehashes the digest iterations - 1 more times and appends the
 * result to the output. Between rounds the salt and password material is changed by adding the
 * expanded digest plus one to each of its 64-byte blocks, so every round hashes different input.
 * The hash name (MD5 by default), password and salt are set beforehand and are shared by the three
 * derive methods.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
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

        private byte[] Derive(int iterations, byte[] mask, int count)
        {
            HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashAlgorithm(this.hashName);
            int digestLength = hashAlgorithm.HashSize / 8;
            byte[] saltBlock = null;
            if (this.salt == null || this.salt.Length == 0)
            {
                saltBlock = SecurityProvider.EmptyBytes;
            }
            else
            {
                // Salt and password are each repeated to fill whole 64-byte blocks: an 8-byte salt
                // becomes 64 bytes and a 70-byte salt becomes 128 bytes. An empty or null salt
                // contributes nothing.
                saltBlock = new byte[64 * (int)Math.Ceiling((double)this.salt.Length / 64.0)];
                for (int i = 0; i < saltBlock.Length; i++)
                {
                    saltBlock[i] = this.salt[i % this.salt.Length];
                }
            }
            byte[] passwordBlock = null;
            byte[] passwordBytes = this.GetPasswordBytes();
            if (passwordBytes == null || passwordBytes.Length == 0)
            {
                passwordBlock = SecurityProvider.EmptyBytes;
            }
            else
            {
                passwordBlock = new byte[64 * (int)Math.Ceiling((double)passwordBytes.Length / 64.0)];
                for (int j = 0; j < passwordBlock.Length; j++)
                {
                    passwordBlock[j] = passwordBytes[j % passwordBytes.Length];
                }
            }
            ByteBuffer2 fvc = new ByteBuffer2();
            fvc.Append(saltBlock);
            fvc.Append(passwordBlock);
            byte[] input = fvc.ToByteArray();
            // The round count is the output length divided by the digest size, rounded up. For
            // example, 24 bytes with 16-byte MD5 digests need 2 rounds, which give 32 bytes, of
            // which the first 24 are returned.
            int roundCount = (int)Math.Ceiling((double)count / (double)digestLength);
            byte[] sourceArray = SecurityProvider.EmptyBytes;
            for (int k = 0; k < roundCount; k++)
            {
                hashAlgorithm.Initialize();
                hashAlgorithm.TransformBlock(mask, 0, mask.Length, mask, 0);
                hashAlgorithm.TransformFinalBlock(input, 0, input.Length);
                byte[] digest = CryptoUtilities.GetHashValue(hashAlgorithm);
                for (int l = 1; l < iterations; l++)
                {
                    hashAlgorithm.Initialize();
                    digest = hashAlgorithm.ComputeHash(digest);
                }
                // The digest is repeated to fill 64 bytes; a 20-byte digest fills 60 bytes with
                // three copies and then supplies its first 4 bytes.
                byte[] digestBlock = new byte[64];
                for (int m = 0; m < digestBlock.Length; m++)
                {
                    digestBlock[m] = digest[m % digest.Length];
                }
                // Each 64-byte block of input is treated as a big-endian number and replaced by
                // block + expanded digest + 1; the initial carry of 1 supplies the + 1. The carry
                // out of byte 0 is dropped, so the sum wraps modulo 2^512.
                for (int n = 0; n < input.Length / 64; n++)
                {
                    int carry = 1;
                    for (int byteIndex = 63; byteIndex >= 0; byteIndex--)
                    {
                        carry += (input[n * 64 + byteIndex] & byte.MaxValue) + (digestBlock[byteIndex] & byte.MaxValue);
                        input[n * 64 + byteIndex] = (byte)carry;
                        carry >>= 8;
                    }
                }
                byte[] previous = StringHelper.Copy(sourceArray);
                sourceArray = new byte[previous.Length + digest.Length];
                Array.Copy(previous, 0, sourceArray, 0, previous.Length);
                Array.Copy(digest, 0, sourceArray, previous.Length, digest.Length);
            }
            ByteBuffer2 fvc2 = new ByteBuffer2();
            fvc2.Append(sourceArray);
            return fvc2.Slice(0, count);
        }

        private byte[] GetPasswordBytes()
        {
            if (this.password.Length == 0)
            {
                return SecurityProvider.EmptyBytes;
            }
            // The password is encoded as big-endian UTF-16, and one extra character of space stays
            // zero as a two-byte terminator, so "ab" becomes 6 bytes ending in two zeros. An empty
            // password gives no bytes and no terminator, and a null password throws at
            // password.Length.
            byte[] passwordBytes = new byte[(this.password.Length + 1) * 2];
            Encoding.BigEndianUnicode.GetBytes(this.password, 0, this.password.Length, passwordBytes, 0);
            return passwordBytes;
        }

        private string hashName = "MD5";

        private string password = "";

        private byte[] salt = new byte[0];

        private const int BlockLength = 64;
    }
}
