using System.Text;

namespace Ixvazo
{
	/// <summary>A symbol table for interned strings.</summary>
	internal sealed class StringTable
	{
		/// <summary>Constructs a symbol table with the default number of buckets.</summary>
		public StringTable() {
			buckets = 31;
			table = new Entry[buckets + 1];
			seed = System.Environment.TickCount;
		}

		/// <summary>Retrieves the interned string for a region of a character buffer.</summary>
		/// <param name="ary">The character buffer from which to get a string.</param>
		/// <param name="off">The position of the first character of the region.</param>
		/// <param name="end">The position just past the last character of the region.</param>
		/// <returns>The interned string.</returns>
		public string Intern(StringBuilder ary, int off, int end) {
			int len = end - off;
			if (len <= 0) {
				return "";
			}
			int hash = seed + len;
			hash += ary[off] ^ hash << 7;
			for (int i = off + 1; i < end; i++) {
				hash += ary[i] ^ hash << 7;
			}
			hash -= hash >> 17;
			hash -= hash >> 11;
			hash -= hash >> 5;
			for (Entry entry = table[hash & buckets]; entry != null; entry = entry.Next) {
				if (entry.Hash == hash && MatchesAt(entry.Text, ary, off, end)) {
					return entry.Text;
				}
			}
			return newSymbol(ary.ToString(off, len), hash);
		}

		/// <summary>Adds a symbol to its bucket.</summary>
		/// <param name="s">The symbol to add.</param>
		/// <param name="hash">Hash code of the symbol.</param>
		/// <returns>The symbol.</returns>
		private string newSymbol(string s, int hash) {
			int index = hash & buckets;
			Entry entry = new Entry(s, hash, table[index]);
			table[index] = entry;
			if (keysCount++ == buckets) {
				expand();
			}
			return s;
		}

		/// <summary>Expands the number of buckets.</summary>
		private void expand() {
			int newSize = (buckets << 1) + 1;
			Entry[] newTable = new Entry[newSize + 1];
			foreach (Entry head in table) {
				Entry next;
				for (Entry entry = head; entry != null; entry = next) {
					int index = entry.Hash & newSize;
					next = entry.Next;
					entry.Next = newTable[index];
					newTable[index] = entry;
				}
			}
			table = newTable;
			buckets = newSize;
		}

		/// <summary>Verifies that a region of a character buffer matches a symbol.</summary>
		/// <param name="symbol">The symbol.</param>
		/// <param name="ary">The character buffer to verify.</param>
		/// <param name="off">The position of the first character of the region.</param>
		/// <param name="end">The position just past the last character of the region.</param>
		/// <returns>True if the region of <b>ary</b> matches <b>symbol</b>, false otherwise.</returns>
		public static bool MatchesAt(string symbol, StringBuilder ary, int off, int end) {
			int symLen = end - off;
			if (symLen != symbol.Length) {
				return false;
			}
			for (int i = 0; i < symLen; i++) {
				if (symbol[i] != ary[off + i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>Current array of buckets.</summary>
		private Entry[] table;

		/// <summary>Bucket index mask (number of buckets minus one).</summary>
		private int buckets;

		/// <summary>Number of actual keys.</summary>
		private int keysCount;

		/// <summary>Seed for the hash function.</summary>
		private int seed;

		/// <summary>An entry of a hash bucket.</summary>
		internal sealed class Entry {

			/// <summary>Constructs an entry.</summary>
			public Entry(string s, int h, Entry n) {
				Text = s;
				Hash = h;
				Next = n;
			}

			/// <summary>The symbol.</summary>
			public string Text;

			/// <summary>Hash of the symbol.</summary>
			public int Hash;

			/// <summary>Next entry in the same bucket.</summary>
			public Entry Next;

		} // class Entry

	} // class StringTable

}
