using System.Collections.Generic;

namespace Ixvazo
{
	/// <summary>
	/// Ordered list of the external data blocks of an archive header.
	/// </summary>
	internal sealed class ExternalDataList
	{
		private List<byte[]> items = new List<byte[]>();

		internal int GetCount()
		{
			return items.Count;
		}

		internal void H()
		{
			items.Clear();
		}

		internal void H(byte[] item)
		{
			items.Add(item);
		}

		internal byte[] Get(int index)
		{
			return items[index];
		}
	}
}
