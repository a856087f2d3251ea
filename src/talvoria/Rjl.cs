/*
 * Stores byte arrays in a Hashtable keyed by string. o adds an entry, and q looks one up,
 * returning null for a missing key.
 */
namespace talvoria
{

    using System.Collections;

    /// <summary>
    /// A mapping from string to byte[].
    /// </summary>
    internal sealed class Rjl
    {
        public void o(string key, byte[] value)
        {
            // Hashtable.Add throws ArgumentException when the key is already present.
            table.Add(key, value);
            return;
        }

        public byte[] q(string key)
        {
            if (table.ContainsKey(key))
            {
                return (byte[])table[key];
            }
            return (null);
        }

        private Hashtable table = new Hashtable();
    }
}
