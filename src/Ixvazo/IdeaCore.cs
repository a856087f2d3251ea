/*
 * Implements the IDEA block primitive on 16-bit words. ExpandKey turns a 16-byte key into 52
 * subkeys, ComputeDecryptionKey inverts and reorders them, and ProcessBlock runs eight rounds plus
 * an output step on an 8-byte block in place. The same ProcessBlock serves encryption and
 * decryption, depending only on which subkey array is passed. Multiplication is modulo 65537 with
 * 0 standing for 65536, and addition is modulo 65536.
 */
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Ixvazo
{
internal sealed class IdeaCore : IdeaAlgorithm
{
    /// <summary>
    /// Reads a big-endian 16-bit word: bytes 0x12, 0x34 give 0x1234.
    /// </summary>
    private static ushort ReadWord(byte[] b, int c)
    {
        return (ushort)((ushort)((ushort)(b[c] << 8) & 65280) | (b[c + 1] & 255));
    }

    private static void WriteWord(ushort b, byte[] c, int d)
    {
        c[d] = (byte)(b >> 8);
        c[d + 1] = (byte)(b);
    }

    /// <summary>
    /// The first eight words come straight from the key. Each later word joins the low 7 bits of
    /// one earlier word, shifted up by 9, with the top 9 bits of another, the indices wrapping
    /// within the previous group of eight. Traces: c[8] uses c[1] and c[2], c[14] uses c[7] and
    /// c[0], and c[15] uses c[0] and c[1].
    /// </summary>
    internal static void ExpandKey(byte[] b, ushort[] c)
    {
        for (int i = 0; i < c.Length; ++i) {
            if (i < (b.Length / 2)) {
                c[i] = IdeaCore.ReadWord(b, i * 2);
            } else {
                uint highPart = (uint)c[(i + 1) % 8 != 0 ? i - 7 : i - 15] & (uint)ushort.MaxValue;
                uint lowPart = (uint)c[(i + 2) % 8 < 2 ? i - 14 : i - 6] & (uint)ushort.MaxValue;
                c[i] = (ushort)(((int)highPart << 9 | (int)(lowPart >> 7)) & (uint)ushort.MaxValue);
            }
        }
    }

    /// <summary>
    /// Decryption subkeys are the encryption subkeys in reverse round order, with multiply keys
    /// replaced by inverses mod 65537 and add keys by negations mod 65536; the two add keys swap
    /// places in every group except those at 0 and 48.
    /// </summary>
    internal static void ComputeDecryptionKey(byte[] b, ushort[] c)
    {
        ushort[] encryptKey = new ushort[52];
        IdeaCore.ExpandKey(b, encryptKey);
        int index1 = 0;
        c[48] = IdeaCore.Inverse(encryptKey[index1++]);
        c[49] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
        c[50] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
        c[51] = IdeaCore.Inverse(encryptKey[index1++]);
        for (int index2 = 42; index2 >= 0; index2 -= 6) {
            c[index2 + 4] = encryptKey[index1++];
            c[index2 + 5] = encryptKey[index1++];
            c[index2] = IdeaCore.Inverse(encryptKey[index1++]);
            if (index2 > 0) {
                c[index2 + 2] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
                c[index2 + 1] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
            } else {
                c[1] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
                c[2] = (ushort)(- (int)encryptKey[index1++] & (int)ushort.MaxValue);
            }
            c[index2 + 3] = IdeaCore.Inverse(encryptKey[index1++]);
        }
    }
    
    /// <summary>
    /// Each round mixes the four words with six subkeys, and its last two assignments swap the
    /// middle words. The output step writes ushort3 before ushort2, undoing that final swap, and
    /// uses subkeys 48 to 51.
    /// </summary>
    internal static void ProcessBlock(byte[] b, ushort[] c)
    {
        ushort ushort1 = IdeaCore.ReadWord(b, 0);
        ushort ushort2 = IdeaCore.ReadWord(b, 2);
        ushort ushort3 = IdeaCore.ReadWord(b, 4);
        ushort word4 = IdeaCore.ReadWord(b, 6);
        int index1 = 0;
        int index2 = 8;
        while (index2 > 0) {
            ushort1 = IdeaCore.Multiply(ushort1, c[index1++]);
            ushort2 = (ushort)((int)ushort2 + (int)c[index1++] & (int)ushort.MaxValue);
            ushort3 = (ushort)((int)ushort3 + (int)c[index1++] & (int)ushort.MaxValue);
            word4 = IdeaCore.Multiply(word4, c[index1++]);
            ushort num2 = (ushort)((uint)ushort1 ^ (uint)ushort3);
            ushort num3 = IdeaCore.Multiply(num2, c[index1++]);
            ushort num4 = (ushort)((uint)num3 + ((uint)ushort2 ^ (uint)word4) & (uint)ushort.MaxValue);
            ushort num5 = IdeaCore.Multiply(num4, c[index1++]);
            ushort num6 = (ushort)((uint)num5 + (uint)num3 & (uint)ushort.MaxValue);
            ushort1 = (ushort)((uint)ushort1 ^ (uint)num5);
            word4 = (ushort)((uint)word4 ^ (uint)num6);
            ushort swapTemp = (ushort)((uint)num6 ^ (uint)ushort2);
            ushort2 = (ushort)((uint)ushort3 ^ (uint)num5);
            ushort3 = swapTemp;
            --index2;
        }
        ushort ushort4 = IdeaCore.Multiply(ushort1, c[index1++]);
        IdeaCore.WriteWord(ushort4, b, 0);
        IdeaCore.WriteWord((ushort)((int)ushort3 + (int)c[index1++] & (int)ushort.MaxValue), b, 2);
        IdeaCore.WriteWord((ushort)((int)ushort2 + (int)c[index1++] & (int)ushort.MaxValue), b, 4);
        ushort lastWord = IdeaCore.Multiply(word4, c[index1]);
        IdeaCore.WriteWord(lastWord, b, 6);
    }

    /// <summary>
    /// Subtracting 1 from each operand and forming (b'+1)(c'+1) lets 0 act as 65536, and the
    /// product's low half minus its high half is its value mod 65537 because 65536 ≡ -1. Example: 0
    /// times 2 gives low 0 and high 2, so the result is 65535, i.e. -2. For 0 times 0 the product
    /// 2^32 wraps to 0 in int, so both halves are 0 and the correction of 1 gives (-1)(-1) = 1.
    /// </summary>
    private static ushort Multiply(ushort b, ushort c)
    {
        b = (ushort)(((int)b & (int)ushort.MaxValue) - 1 & (int)ushort.MaxValue);
        ushort ushort1 = (ushort)(((int)c & (int)ushort.MaxValue) - 1 & (int)ushort.MaxValue);
        int product = ((int)b & (int)ushort.MaxValue) * ((int)ushort1 & (int)ushort.MaxValue) + ((int)b & (int)ushort.MaxValue) + ((int)ushort1 & (int)ushort.MaxValue) + 1;
        b = (ushort)(product & (int)ushort.MaxValue);
        ushort ushort2 = (ushort)((product >> 16) & (int)ushort.MaxValue);
        uint difference = (uint)((int)b & (int)ushort.MaxValue) - (uint)((int)ushort2 & (int)ushort.MaxValue);
        uint correction;
        // When low does not exceed high, the difference wraps by 65536, so one more is added to
        // make the wrap 65537.
        if (((int)b & (int)ushort.MaxValue) > ((int)ushort2 & (int)ushort.MaxValue)) {
            correction = 0U;
        } else {
            correction = 1U;
        }
        b = (ushort)((int)(difference + correction) & (int)ushort.MaxValue);
        return b;
   }
    
    /// <summary>
    /// Uses extended Euclid against 65537, and 0 and 1 return unchanged as their own inverses.
    /// Example: for 2 the loop ends with coefficient -32768, adjusted to 32769, and 2 × 32769 =
    /// 65538 ≡ 1.
    /// </summary>
    private static ushort Inverse(ushort b)
    {
        int dividend = 65537;
        int divisor = (int)b & (int)ushort.MaxValue;
        int prevCoeff = 0;
        int coeff = 1;
        if (divisor <= 1) {
            return b;
        }
        while (true) {
            int remainder = dividend % divisor;
            int quotient = dividend / divisor;
            if (remainder == 0) {
                if (coeff < 0) {
                    coeff += 65537;
                }
                return (ushort)(coeff & (int)ushort.MaxValue);
            }
            dividend = divisor;
            divisor = remainder;
            int savedCoeff = coeff;
            coeff = prevCoeff - quotient * coeff;
            prevCoeff = savedCoeff;
        }
    }
}
}
