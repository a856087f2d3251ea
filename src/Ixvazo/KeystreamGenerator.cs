/*
 * Produces an RC4-style keystream. Seed runs the key schedule that shuffles a 256-entry table, and
 * each GetBytes call steps two indices through that table, swapping entries and emitting one byte
 * per step. Table and indices persist between calls, so output continues one stream until the next
 * Seed.
 */
using System.Security.Cryptography;

namespace Ixvazo
{
    internal sealed class KeystreamGenerator : RandomNumberGenerator
    {
        /// <summary>
        /// Holds a permutation of 0..255 after a successful Seed and is all zeros before then.
        /// </summary>
        private int[] state = new int[256];
        private int[] indices = new int[2];

        public KeystreamGenerator()
        {
            indices[0] = indices[1] = 0;
        }

        public void Seed(byte[] key)
        {
            indices[0] = indices[1] = 0;
            // A null or empty key resets only the indices and leaves the table as it was.
            if (key == null || key.Length == 0)
            {
                return;
            }
            int j, temp;
            for (int i = 0; i < 256; i++)
            {
                state[i] = i;
            }
            j = 0;
            temp = 0;
            for (int k = 0; k < 256; k++)
            {
                // Key bytes repeat cyclically, so a 5-byte key wraps back to key[0] at k = 5.
                j = (j + state[k] + key[k % key.Length]) & 255;
                temp = state[k];
                state[k] = state[j];
                state[j] = temp;
            }
        }

        public int[] GetState()
        {
            // Returns the live array, so changes by callers alter later output.
            return state;
        }

        /// <summary>
        /// Any zero output byte is replaced with a non-zero byte of fresh output.
        /// </summary>
        public override void GetNonZeroBytes(byte[] data)
        {
            GetBytes(data);
            if (data != null)
            {
                CryptoUtilities.ReplaceZeroBytes(this, data);
            }
        }

        public override void GetBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            int x = indices[0];
            int y = indices[1];
            int temp = 0;
            for (int i = 0; i < data.Length; i++)
            {
                x = (x + 1) & 255;
                y = (y + state[x]) & 255;
                temp = state[x];
                state[x] = state[y];
                state[y] = temp;
                // Table entries already lie in 0..255, so the mask only narrows the value.
                data[i] = (byte)(state[(state[x] + state[y]) & 255] & 255);
            }
            // Storing the indices lets the next call resume the stream.
            indices[0] = x;
            indices[1] = y;
        }
    }
}
