using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the packed streams of an archive or folder.
	/// </summary>
	internal sealed class StreamList
	{
		private List<PackedStreamInfo> items = new List<PackedStreamInfo>();

		internal void AddItem(PackedStreamInfo item)
		{
			items.Add(item);
		}

		internal PackedStreamInfo Get(int index)
		{
			return items[index];
		}

		internal int GetCount() { return items.Count; }
		internal void Clear() { items.Clear(); }
		internal bool IsEmpty() { return items.Count == 0; }
		internal void AddRange(StreamList other) { items.AddRange(other.items); }
	}
}
