using System.Collections;

namespace Ixvazo
{
	/// <summary>
	/// A mapping from string to byte[].
	/// </summary>
	internal sealed class BinaryDictionary
	{
		private Hashtable table = new Hashtable();

		/// <summary>
		/// Adding a key that is already present throws, because Hashtable.Add rejects duplicates.
		/// </summary>
		internal void Add(string key, byte[] value)
		{
			table.Add(key, value);
		}

		/// <summary>Returns null for a missing key.</summary>
		internal byte[] Get(string key)
		{
			if (table.ContainsKey(key))
			{
				return (byte[])table[key];
			}
			return null;
		}
	}
}
