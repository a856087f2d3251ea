/*
 * Implements ElGamal encryption over byte arrays. EncryptData wraps the message in a padded block
 * as wide as the modulus and returns the pair (g^k mod p, m·y^k mod p). DecryptData reverses this
 * with the private exponent and strips the padding. Keys live in four BigIntegerValue fields:
 * ImportParameters fills them, ClearKeys nulls them, and ExportParameters or GetParameters create
 * them through GenerateKeys when no generator is set. Encrypting needs the generator and the
 * public value, and decrypting also needs the private value. SecureRandom adapts the platform
 * RandomNumberGenerator to System.Random for key generation.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class ElGamalCipher : ElGamalAlgorithm
    {
        /// <summary>
        /// A null generator is the "no key yet" test used by ExportParameters, GetParameters,
        /// EncryptData and DecryptData, so ImportParameters and GenerateKeys set it together with
        /// the modulus.
        /// </summary>
        private BigIntegerValue modulus;

        private BigIntegerValue generator;

        private BigIntegerValue publicValue;

        private BigIntegerValue privateValue;

        /// <summary>
        /// When true, ImportParameters checks the modulus bit length against the legal sizes set in
        /// the constructor; the parameterless constructor passes false, so imported keys are then
        /// not size-checked.
        /// </summary>
        private bool checkKeySizes;

        public ElGamalCipher() : this(false) {}

        public ElGamalCipher(bool b)
        {
            checkKeySizes = b;
            LegalKeySizesValue = new KeySizes[] {
                new KeySizes(512, 4096, 64) 
            };
            // 1024 is the size GenerateKeys uses unless ImportParameters replaces it with the
            // imported modulus bit length.
            KeySizeValue = 1024;
        }

        public override byte[] Decrypt(byte[][] c)
        {
            return DecryptData(c);
        }

        public override byte[][] Encrypt(byte[] s)
        {
            return EncryptData(s);
        }

        /// <summary>
        /// The flag b only decides whether PrivateValue is filled; with no key present it first
        /// calls GenerateKeys(true), so the subgroup exponent has KeySizeValue - 1 bits.
        /// </summary>
        public override ElGamalParameters ExportParameters(bool b)
        {
            if (generator == null)
                GenerateKeys(true);
            ElGamalParameters parameters = new ElGamalParameters();
            parameters.Modulus = CryptoUtilities.GetTrimmedBytes(modulus);
            parameters.Generator = CryptoUtilities.GetTrimmedBytes(generator);
            parameters.PublicValue = CryptoUtilities.GetTrimmedBytes(publicValue);
            if (b)
                parameters.PrivateValue = CryptoUtilities.GetTrimmedBytes(privateValue);
            return parameters;
        }

        /// <summary>
        /// When pk is set, generation is skipped here, but with no key ExportParameters still
        /// generates one with GenerateKeys(true). Example: GetParameters(false, false) on a fresh
        /// 1024-bit instance calls GenerateKeys(false), which takes a 165-bit subgroup from
        /// GetSubgroupBits, and ExportParameters then finds the generator set.
        /// </summary>
        public ElGamalParameters GetParameters(bool b, bool pk)
        {
            if (generator == null && !pk)
                GenerateKeys(false);
            return ExportParameters(b);
        }

        public override void ImportParameters(ElGamalParameters c)
        {
            BigIntegerValue d = null;
            // The modulus is rejected when its IntValue() is 0, and the generator and public value
            // must be present; the private value is optional.
            if (c.Modulus == null || (d = new BigIntegerValue(1, c.Modulus)).IntValue() == 0 || c.Generator == null || c.PublicValue == null)
                throw new CryptoException2("Specified ElGamal parameters are invalid.");
            if (checkKeySizes && !CryptoUtilities.IsValidKeySize(LegalKeySizesValue, d.BitLength()))
                CryptoUtilities.ThrowInvalidKeySize(LegalKeySizesValue);
            // The key size follows the imported modulus, e.g. a 128-byte modulus with its top bit
            // set gives 1024.
            KeySizeValue = d.BitLength();
            modulus = d;
            generator = new BigIntegerValue(1, c.Generator);
            if (c.PublicValue != null)
                publicValue = new BigIntegerValue(1, c.PublicValue);
            // A null PrivateValue leaves whatever private value the instance already held.
            if (c.PrivateValue != null)
                privateValue = new BigIntegerValue(1, c.PrivateValue);
        }

        public override string KeyExchangeAlgorithm { get { return null; } }

        public override String SignatureAlgorithm { get { return "http://www.w3.org/2000/09/xmldsig#elgamal"; } }

        ~ElGamalCipher()
        {
            Dispose(false);
        }

        protected override void Dispose(bool b) {}

        private byte[] DecryptData(byte[][] c)
        {
            if (c == null)
                throw new ArgumentNullException("rgb");
            if (c.Length != 2)
                throw new CryptoException2("Invlid ElGamal data.");
            if (generator == null)
                throw new CryptoException2("ElGamal parameters not set.");
            if (privateValue == null)
                throw new CryptoException2("Cannot decrypt without a private key.");
            // Byte width of the modulus rounded up: 1024 bits gives 128, 1025 gives 129.
            int modulusLength = (modulus.BitLength() + 7) / 8;
            BigIntegerValue gamma = new BigIntegerValue(1, c[0]);
            BigIntegerValue delta = new BigIntegerValue(1, c[1]);
            // Raising gamma to p - 1 - x gives the inverse of gamma^x by Fermat's little theorem
            // when p is prime, so the product with delta recovers the padded block without a
            // separate modular inverse.
            byte[] padded = gamma.ModPow(modulus.Subtract(BigIntegerValue.One).Subtract(privateValue), modulus).Multiply(delta).Mod(modulus).ToByteArray();
            if (padded.Length > modulusLength)
                throw new CryptoException2("Invalid cipher text length.");
            // The first byte of the recovered block must be at most 2; larger values mean the key
            // did not match the ciphertext.
            if (padded[0] > 2)
                throw new CryptoException2("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
            int separatorIndex;
            // Scans from index 1 for the first zero byte, which separates the nonzero filler from
            // the message.
            for (separatorIndex = 1; separatorIndex < padded.Length && padded[separatorIndex] != 0; separatorIndex++)
                ;
            // The separator must sit at index 9 or later, so a block with short filler is
            // rejected; the 11-byte limit in EncryptData always leaves at least eight filler
            // bytes.
            if (separatorIndex < 9)
                throw new CryptoException2("Inadequate amount of padding in encrypted message.");
            if (separatorIndex == padded.Length)
                throw new CryptoException2("No delimiter between padding and encrypted data found.");
            // The message is everything after the separator, so a separator in the last byte
            // yields an empty array.
            byte[] plaintext = new byte[padded.Length - separatorIndex - 1];
            Array.Copy(padded, separatorIndex + 1, plaintext, 0, plaintext.Length);
            return plaintext;
        }

        public byte[][] EncryptData(byte[] c)
        {
            if (c == null)
                throw new ArgumentNullException("rgb");
            if (generator == null)
                throw new CryptoException2("ElGamal parameters not set.");
            int modulusLength = (modulus.BitLength() + 7) / 8;
            // At most modulusLength - 11 bytes fit: a zero byte, the 2 marker, at least eight
            // nonzero filler bytes and a zero separator; a 128-byte modulus allows 117.
            if (c.Length > modulusLength - 11)
                throw new CryptoException2("Message too long.");
            // Layout for modulusLength 128 and a 20-byte message: byte 0 stays 0, byte 1 is 2,
            // bytes 2 to 106 are filler, byte 107 stays 0 as the separator, and bytes 108 to 127
            // hold the message.
            byte[] padded = new byte[modulusLength];
            padded[1] = 2;
            CryptoUtilities.FillRandomRange(padded, 2, modulusLength - c.Length - 3);
            // Filler must be nonzero so the first-zero scan in DecryptData lands on the separator;
            // zeros become 1, and the loop stops before the separator index so that byte stays 0.
            for (int i = 2; i < modulusLength - c.Length - 1; i++)
                if (padded[i] == 0)
                    padded[i] = 1;
            Array.Copy(c, 0, padded, modulusLength - c.Length, c.Length);
            BigIntegerValue message = new BigIntegerValue(1, padded);
            // Ephemeral exponent k; a value above p - 1 triggers one fresh draw, which is used as
            // drawn.
            BigIntegerValue ephemeral = new BigIntegerValue(1, CryptoUtilities.GenerateRandomBytes(KeySizeValue - 1));
            if (ephemeral.CompareTo(modulus.Subtract(BigIntegerValue.One)) > 0)
                ephemeral = new BigIntegerValue(1, CryptoUtilities.GenerateRandomBytes(KeySizeValue - 1));
            // Element 0 is g^k mod p and element 1 is m·y^k mod p; DecryptData expects exactly
            // this two-element shape.
            byte[][] ciphertext = new byte[][] {
                generator.ModPow(ephemeral, modulus).ToByteArray(),
                null
            };
            BigIntegerValue shared = publicValue.ModPow(ephemeral, modulus);
            ciphertext[1] = message.Multiply(shared).Mod(modulus).ToByteArray();
            return ciphertext;
        }

        /// <summary>
        /// After this, EncryptData and DecryptData throw until keys are imported, while
        /// ExportParameters generates new ones.
        /// </summary>
        public void ClearKeys()
        {
            modulus = null;
            generator = null;
            publicValue = null;
            privateValue = null;
        }

        /// <summary>
        /// When b is true the subgroup exponent has KeySizeValue - 1 bits; when false, the smaller
        /// size comes from GetSubgroupBits.
        /// </summary>
        private void GenerateKeys(bool b)
        {
            Random random = new SecureRandom();
            int subgroupBits = KeySizeValue - 1;
            if (!b)
                subgroupBits = GetSubgroupBits(KeySizeValue);
            // The subgroup exponent and the modulus are built from the same random source and the
            // argument 100.
            BigIntegerValue subgroup = new BigIntegerValue(subgroupBits, 100, random);
            modulus = new BigIntegerValue(KeySizeValue, 100, random);
            BigIntegerValue check1;
            BigIntegerValue check2;
            // A candidate generator of half the key size is redrawn while g raised to a random
            // small exponent, or to the subgroup exponent, has IntValue() equal to 1.
            do {
                generator = new BigIntegerValue(KeySizeValue / 2, random);
                check1 = generator.ModPow(new BigIntegerValue(2, random), modulus);
                check2 = generator.ModPow(subgroup, modulus);
            } while (check1.IntValue() == 1 || check2.IntValue() == 1);
            // The private exponent x is redrawn until it is below p - 1; the public value is then
            // y = g^x mod p.
            do
                privateValue = new BigIntegerValue(KeySizeValue, random);
            while (privateValue.CompareTo(modulus.Subtract(BigIntegerValue.One)) >= 0);
            publicValue = generator.ModPow(privateValue, modulus);
        }

        /// <summary>
        /// Maps a key size to a subgroup exponent size by upper bound, e.g. 1024 gives 165 and 2048
        /// gives 225; above 5120 the result is a/8 + 200, so 6144 gives 968.
        /// </summary>
        private int GetSubgroupBits(int a)
        {
            if (a <= 512)
                return 119;
            if (a <= 768)
                return 145;
            if (a <= 1024)
                return 165;
            if (a <= 1280)
                return 183;
            if (a <= 1536)
                return 198;
            if (a <= 1792)
                return 212;
            if (a <= 2048)
                return 225;
            if (a <= 2304)
                return 237;
            if (a <= 2560)
                return 249;
            if (a <= 2816)
                return 249;
            if (a <= 3072)
                return 259;
            if (a <= 3328)
                return 269;
            if (a <= 3584)
                return 279;
            if (a <= 3840)
                return 288;
            if (a <= 4096)
                return 296;
            if (a <= 4352)
                return 305;
            if (a <= 4608)
                return 313;
            if (a <= 4864)
                return 320;
            if (a <= 5120)
                return 328;
            if (a <= 2560)
                return 335;
            return a / 8 + 200;
        }

        /// <summary>
        /// Random subclass whose values all come from RandomNumberGenerator, so BigIntegerValue can
        /// draw through the Random API.
        /// </summary>
        private sealed class SecureRandom : Random
        {
            private readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

            protected override double Sample()
            {
                byte[] data = new byte[4];
                rng.GetBytes(data);
                // Four random bytes shifted right by one give 0 to 2^31 - 1, and dividing by 2^31
                // keeps the result in [0, 1).
                return (BitConverter.ToUInt32(data, 0) >> 1) / ((double)int.MaxValue + 1.0);
            }

            public override int Next()
            {
                // The result lies in 0 to int.MaxValue - 1.
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                // The width is taken in long so that maxValue - minValue cannot overflow int.
                return minValue + (int)(Sample() * ((long)maxValue - minValue));
            }

            public override void NextBytes(byte[] buffer)
            {
                rng.GetBytes(buffer);
            }
        }
    }
}
