using System.Collections.Generic;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// The names open at the current point of a JSON parse: "{" for an object, "[" for an array,
	/// or a member name. Each entry has a count (elements seen in an array) and a marker (the
	/// kind of the value). Index 0 is the outermost entry.
	/// </summary>
	internal sealed class PathStack
	{
		private sealed class Entry
		{
			internal string Name;
			internal int Count;
			internal int Marker;
		}

		private List<Entry> entries = new List<Entry>();

		private Entry TopEntry()
		{
			return entries.Count == 0 ? null : entries[entries.Count - 1];
		}

		internal void Push(string name)
		{
			Entry entry = new Entry();
			entry.Name = name == null ? "" : name;
			entries.Add(entry);
		}

		/// <summary>Removes the top entry; does nothing when the stack is empty.</summary>
		internal void Pop()
		{
			if (entries.Count > 0)
			{
				entries.RemoveAt(entries.Count - 1);
			}
		}

		internal int Depth()
		{
			return entries.Count;
		}
		internal int r() { return Depth(); }

		/// <summary>The top name, or "" when the stack is empty.</summary>
		internal string Top()
		{
			Entry entry = TopEntry();
			return entry == null ? "" : entry.Name;
		}

		/// <summary>The name at index, or "" when index is outside the stack.</summary>
		internal string NameAt(int index)
		{
			return index < 0 || index >= entries.Count ? "" : entries[index].Name;
		}
		internal string F(int index) { return NameAt(index); }

		/// <summary>The marker at index, or 0 when index is outside the stack.</summary>
		internal int MarkerAt(int index)
		{
			return index < 0 || index >= entries.Count ? 0 : entries[index].Marker;
		}

		internal void IncrementTop()
		{
			Entry entry = TopEntry();
			if (entry != null)
			{
				entry.Count++;
			}
		}

		internal void SetTopCount(int count)
		{
			Entry entry = TopEntry();
			if (entry != null)
			{
				entry.Count = count;
			}
		}

		internal void SetMarker(int marker)
		{
			Entry entry = TopEntry();
			if (entry != null)
			{
				entry.Marker = marker;
			}
		}

		/// <summary>The marker of the top entry; throws when the stack is empty.</summary>
		internal int Marker()
		{
			Entry entry = TopEntry();
			if (entry == null)
			{
				throw new PgpException(0x2819, "Invalid XPath.");
			}
			return entry.Marker;
		}

		/// <summary>
		/// The path of the current point, such as /json/items/[2]/name. Objects add no step of
		/// their own, and an array adds its current position counted from 1.
		/// </summary>
		internal string ToPath()
		{
			StringBuilder path = new StringBuilder("/json");
			foreach (Entry entry in entries)
			{
				if (entry.Name.Equals("{"))
				{
					continue;
				}
				path.Append('/');
				if (entry.Name.Equals("["))
				{
					path.Append('[').Append(entry.Count + 1).Append(']');
				}
				else
				{
					path.Append(entry.Name);
				}
			}
			return path.ToString();
		}
	}
}
