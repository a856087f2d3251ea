/*
 * Holds an OpenPGP string-to-key specifier: a type, a hash algorithm id, an 8-byte salt and an
 * encoded iteration count. Parse reads these fields from bytes, and Write emits them in the same
 * order. DeriveKey turns a passphrase into key bytes using these settings, and ToString describes
 * them. A new instance defaults to the iterated and salted type with count byte 0x60.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class S2kSpecifier : AtomBase
    {
        private const int SimpleType = 0x00;
        private const int SaltedType = 0x01;
        private const int IteratedSaltedType = 0x03;
        private int specifierType;
        private int hashAlgorithm;
        /// <summary>
        /// The number of bytes hashed is (16 + low nibble) &lt;&lt; (high nibble + 6); for example,
        /// 0x60 gives 16 &lt;&lt; 12 = 65536.
        /// </summary>
        private int encodedCount;
        private TextBuffer salt = new TextBuffer();
        private TextBuffer description = new TextBuffer();

        public S2kSpecifier()
        {
            specifierType = IteratedSaltedType;
            hashAlgorithm = 0x02;
            encodedCount = 0x60;
            salt.Clear();
            PgpCryptoHelper.AppendFingerprintAlgorithm(salt, 0x08);
        }

        public int Parse(byte[] data, int offset)
        {
            if (data == null || data.Length <= offset)
                throw new PgpException(0x69, PgpCryptoHelper.GetErrorDescription(0x69));
            // Returns the number of bytes consumed, which the caller adds to its own offset: 2 for
            // type 0, 11 for type 3, and 10 for any other type.
            int length = 0x01;
            specifierType = data[offset++] & 0xFF;
            // Masking with 0xFF keeps the type in the range 0 to 255, so the hash byte is always
            // read.
            if (specifierType >= 0x00)
            {
                length++;
                hashAlgorithm = data[offset++] & 0xFF;
            }
            if (specifierType >= 0x01)
            {
                length += 0x08;
                salt.Assign(StringHelper.CopyRange(data, offset, 0x08), 0x08);
                offset += 0x08;
            }
            if (specifierType == IteratedSaltedType)
            {
                length++;
                encodedCount = data[offset] & 0xFF;
            }
            return length;
        }

        public void Write(TextBuffer output)
        {
            output.Append((byte)(specifierType & 0xFF));
            if (specifierType >= 0x00)
                output.Append((byte)(hashAlgorithm & 0xFF));
            if (specifierType >= 0x01)
                output.Append(salt.GetBytes(), salt.GetLength());
            if (specifierType == IteratedSaltedType)
                output.Append((byte)(encodedCount & 0xFF));
        }

        public void DeriveKey(TextBuffer output, string passphrase, int keyBits)
        {
            // The hashed input is the salt (for type 1 and above) followed by the passphrase
            // bytes.
            TextBuffer saltedPassphrase = new TextBuffer();
            if (specifierType >= 0x01)
                saltedPassphrase.Assign(salt);
            PgpCryptoHelper.AppendStringBytes(saltedPassphrase, passphrase);
            TextBuffer digest = new TextBuffer();
            int preloadCount = 0x00;
            // Each round adds one digest, and round n is preceded by n zero bytes so the rounds
            // differ. With a 20-byte digest and keyBits of 256, two rounds give 40 bytes and 32
            // are kept.
            while (digest.GetLength() * 0x08 < keyBits)
            {
                HashAlgorithm hash;
                byte[] preload = new byte[preloadCount];
                hash = PgpCryptoHelper.CreateHashAlgorithm(hashAlgorithm);
                PgpCryptoHelper.HashUpdateFromStart(hash, preload, preloadCount);
                PgpCryptoHelper.HashUpdateFromStart(hash, saltedPassphrase.GetBytes(), saltedPassphrase.GetLength());
                if (specifierType == IteratedSaltedType)
                {
                    // Operator precedence gives the count formula above. The remaining count
                    // starts reduced by the length of the salted passphrase, which was hashed once
                    // just before.
                    int remaining = 0x10 + (encodedCount & 0x0F) << (encodedCount >> 0x04) + 0x06;
                    remaining -= saltedPassphrase.GetLength();
                    // Repeats the salted passphrase and cuts the last copy short so exactly the
                    // count is hashed. A 20-byte input with a count of 65536 is hashed whole 1 +
                    // 3275 times, plus 16 more bytes. If the count is smaller than the input, only
                    // the single copy is hashed.
                    while (remaining > 0x00)
                    {
                        PgpCryptoHelper.HashUpdateRange(hash, saltedPassphrase.GetBytes(), 0x00, saltedPassphrase.GetLength() > remaining ? remaining : saltedPassphrase.GetLength());
                        remaining -= saltedPassphrase.GetLength();
                    }
                }
                PgpCryptoHelper.HashFinalize(hash, PlatformInfo.EmptyBytes, 0x00);
                PgpCryptoHelper.AppendHashDigest(hash, digest);
                preloadCount++;
            }
            // Keeps (keyBits + 7) / 8 bytes, rounding a partial byte up.
            output.Append(digest.GetBytes(), (keyBits + 0x07) / 0x08);
        }

        public override string ToString()
        {
            // The description buffer is cleared and rebuilt on each call. An unknown type returns
            // a fixed text with no hash or salt.
            description.Clear();
            description.SetText("Type: ");
            if (specifierType == 0x00)
                description.Add("Simple S2K");
            else if (specifierType == 0x01)
                description.Add("Salted S2K");
            else if (specifierType == IteratedSaltedType)
                description.Add("Iterated and Salted S2K");
            else
                return "Unknown S2K!!!";
            if (specifierType >= 0x00)
            {
                description.Add(", Hash: ");
                description.Add(PgpCryptoHelper.GetHashAlgorithmName(hashAlgorithm));
            }
            if (specifierType >= 0x01)
            {
                description.Add(", Salt: ");
                PgpCryptoHelper.AppendHexEncoded(salt.GetBytes(), salt.GetLength(), description);
            }
            if (specifierType == IteratedSaltedType)
            {
                description.Add(", Count: ");
                description.Append(encodedCount);
                description.Add(", real is: ");
                description.Append(0x10 + (encodedCount & 0x0F) << (encodedCount >> 0x04) + 0x06);
            }
            return description.GetText();
        }
    }
}
