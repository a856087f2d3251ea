/*
 * Expands a seed into any number of bytes. It hashes the seed followed by a 4-byte big-endian
 * counter that starts at 0, and concatenates the digests until the requested length is filled,
 * cutting the last digest short. The hash algorithm is chosen by name through
 * CryptoUtilities.CreateHashAlgorithm and defaults to SHA1; HashName and the Get/Set pair read and
 * replace that name, and null is rejected. Each Transform call creates its own hash object, so
 * calls share only the configured name.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class HashCounterDeriver : ByteTransform
    {
        private string hashAlgorithmName;
        public HashCounterDeriver()
        {
            hashAlgorithmName = "SHA1";
        }

        public string GetHashName()
        {
            return hashAlgorithmName;
        }
        public void SetHashName(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            hashAlgorithmName = value;
        }

        public string HashName
        {
            get { return GetHashName(); }
            set { SetHashName(value); }
        }

        public override byte[] Transform(byte[] rgbSeed, int cbReturn)
        {
            if (rgbSeed == null)
            {
                throw new ArgumentNullException("rgbSeed");
            }
            if (cbReturn < 0)
            {
                throw new ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn).");
            }

            byte[] pc = new byte[cbReturn];
            HashAlgorithm hash = CryptoUtilities.CreateHashAlgorithm(hashAlgorithmName);
            byte[] s_source;
            byte[] s;
            // GetHashSize is read as bits and divided by 8, so SHA1 gives 20 output bytes per
            // counter value.
            uint HashSize = (uint)CryptoUtilities.GetHashSize(hash) / 8;

            // Counter corresponds to 32-bit encoding of 0
            UInt32 counter = 0;
            uint po = 0;
            while (po < cbReturn)
            {
                //each inner loop we add one to counter

                s_source = new byte[4];

                // The counter is written most significant byte first, so counter 1 is hashed as 00
                // 00 00 01 after the seed.
                s_source[0] = (byte)(counter >> 24);
                s_source[1] = (byte)(counter >> 16);
                s_source[2] = (byte)(counter >> 8);
                s_source[3] = (byte)counter;

                byte[] firstTransformBlockHashInput = new byte[rgbSeed.Length];

                hash.TransformBlock(rgbSeed, 0, rgbSeed.Length, firstTransformBlockHashInput, 0);
                hash.TransformFinalBlock(s_source, 0, 4);

                s = CryptoUtilities.GetHashValue(hash);

                // Example with SHA1 and cbReturn 30: counter 0 copies 20 bytes to offsets 0-19,
                // counter 1 copies only the remaining 10, and the loop ends at po 40. With
                // cbReturn 0 the loop never runs and an empty array is returned.
                if (HashSize <= cbReturn - po)
                {
                    Array.Copy(s, 0, pc, po, HashSize);
                }
                else
                {
                    Array.Copy(s, 0, pc, po, cbReturn - po);
                }
                // The hash state is reset before the next counter so that the next digest does not
                // include this round's seed and counter.
                hash.Initialize();
                counter++;
                po += HashSize;
            }
            return pc;
        }
    }
}
