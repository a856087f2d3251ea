using System.Collections.Generic;
using System.Globalization;

namespace Ixvazo
{
	/// <summary>
	/// One row of listing output: values kept as text, in the order they were added. Numbers are
	/// kept in decimal.
	/// </summary>
	internal sealed class ValueList
	{
		private List<string> values = new List<string>();

		internal void AddText(string value)
		{
			values.Add(value == null ? "" : value);
		}

		internal void AddInt(int value)
		{
			values.Add(value.ToString(CultureInfo.InvariantCulture));
		}

		internal int Count()
		{
			return values.Count;
		}

		internal string GetValue(int index)
		{
			return values[index];
		}

		/// <summary>The length in chars of the value at index.</summary>
		internal int GetLength(int index)
		{
			return values[index].Length;
		}
	}
}
