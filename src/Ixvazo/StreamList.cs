using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the packed streams of an archive or folder.
	/// </summary>
	internal sealed class StreamList
	{
		private List<PackedStreamInfo> items = new List<PackedStreamInfo>();

		internal void H(PackedStreamInfo item)
		{
			items.Add(item);
		}

		internal PackedStreamInfo r(int index)
		{
			return items[index];
		}

		internal int a() { return items.Count; }
		internal void H() { items.Clear(); }
		internal bool D() { return items.Count == 0; }
		internal void a(StreamList other) { items.AddRange(other.items); }
	}
}
