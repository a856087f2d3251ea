/*
 * XORs data in place with the generator's next keystream bytes, which advances the shared
 * generator.
 */
namespace Ixvazo
{
    internal sealed class XorHelper : Rc4Cipher
    {
        internal static void XorWithKeystream(byte[] data, KeystreamGenerator generator)
        {
            byte[] keystream = new byte[data.Length];
            generator.GetBytes(keystream);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keystream[i];
            }
        }

        internal static void ApplyXor(byte[] data, KeystreamGenerator generator)
        {
            // Forwards unchanged, so repeating the call with an identically seeded generator
            // undoes it.
            XorWithKeystream(data, generator);
        }
    }
}
