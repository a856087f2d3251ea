using System;
using System.Collections;

namespace Ixvazo
{
  /// <summary>
  /// Table of header fields, each key holding a list of values.
  /// </summary>
  internal sealed class HeaderCollection
  {
		#region Instance Methods
		/// <summary>
		/// Clear entire table.
		/// </summary>
		public void Clear() 
		{
			_table.Clear();
			_keys.SetCount(0);
		}
		/// <summary>
		/// Adds value to the end of the array at specified key.
		/// </summary>
		/// <param name="key">Field key of entry.</param>
		/// <param name="val">Field value of entry.</param>
		public void Add(string key, string val) 
		{
			// Throws on a null key. Keys differing only by case share one list.
			key = key.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			ObjectList arr = GetValueList(key);
			if (arr == null) 
			{
				arr = new ObjectList();
				_table[key] = arr;
				_keys.Add(key);
			}
	
			arr.Add(val);
		}
		
		/// <summary>
		/// Returns array of entry keys in sequential order.
		/// </summary>
		/// <returns>Array of field keys.</returns>
		public ObjectList GetKeys() 
		{
			return _keys;
		}

		/// <summary>
		/// Get array of field values at [key]
		/// </summary>
		/// <param name="key">Field key of entry.</param>
		/// <returns>Array of values at field key.</returns>
		public ObjectList GetValueList(string key) 
		{
			key = key.ToLower(System.Globalization.CultureInfo.InvariantCulture);	
			// Returns null for an unknown key, and GetFirstValue relies on that.
			return (ObjectList)_table[key];
		}

		/// <summary>
		/// Get value of first array element at key.
		/// </summary>
		/// <param name="key">Field key of entry</param>
		/// <returns>Value of first array element at key.</returns>
		public string GetFirstValue(string key) 
		{
			ObjectList arr = GetValueList(key);
			if (arr == null || arr.GetCount() == 0) 
				return null;
			return (string)arr.GetItem(0);
		}

		/// <summary>
		/// Returns multi-line header/value string.
		/// </summary>
		/// <returns>Multi-line header/value string</returns>
		public override string  ToString()
		{
			TextBuffer2 sb = new TextBuffer2();

			// Iterates the hashtable rather than _keys, so output order is not insertion order.
			// Each value gets its own "key: value" line.
			System.Collections.IEnumerator en = DictionaryHelper.GetKeyEnumerator(_table);

			while (en.MoveNext())
			{
				string key = (string)en.Current;
				ObjectList arr = GetValueList(key);
				for (int i = 0; i < arr.GetCount();i++) 
				{
					sb.Append(key + ": " + (string)arr.GetItem(i) + "\r\n");
				}
			}

			return sb.GetText();
		}
		#endregion

		#region Data Members
		Hashtable _table = new Hashtable();
    ObjectList _keys = new ObjectList();
		#endregion

    public HeaderCollection()
    {
    }
  }
}
