using System;

namespace Ixvazo
{
	/// <summary>
	/// Stores the content summary of a WebHDFS path: directory and file counts, length,
	/// quotas and per storage type quota data.
	/// </summary>
	internal sealed class ContentSummary : System.ICloneable
	{
		/// <summary>
		/// Number of directories under the path.
		/// </summary>
		private long directoryCount;

		/// <summary>
		/// Number of files under the path.
		/// </summary>
		private long fileCount;
		
		/// <summary>
		/// Name quota; -1 indicates no quota.
		/// </summary>
		private long quota;

		/// <summary>
		/// Number of bytes used by the files under the path.
		/// </summary>
		private long length;
	
		/// <summary>
		/// Storage space quota; -1 indicates no quota.
		/// </summary>
		private long spaceQuota;

		/// <summary>
		/// Storage space consumed.
		/// </summary>
		private long spaceConsumed;
		
		/// <summary>
		/// Index of the selected storage type; -1 when none is selected.
		/// </summary>
		private int typeIndex;

		private LongList typeQuotas = new LongList();

		private ValueStack typeNames = new ValueStack();
		
		private LongList typeConsumed = new LongList();
		
		/// <summary>
		/// Constructs a summary and sets all properties to their default values.
		/// </summary>
		public ContentSummary()
		{
			Reset();
		} // <init>

		/// <summary>
		/// </summary>
		public void Reset()
		{
			directoryCount = 0L;
			fileCount = 0L;
			// -1 means no quota is set, as in WebHDFS summaries.
			quota = -1L;
			length = 0L;
			spaceQuota = -1L;
			spaceConsumed = 0L;
			typeIndex = - 1;

			typeNames.Clear();
			typeQuotas.Reset();
			typeConsumed.Reset();
		} // Reset

		/// <summary>
		/// The three lists grow together, so one index selects the matching quota, name and
		/// consumed value.
		/// </summary>
		internal void AddTypeQuota(long typeQuota, string typeName, long consumed)
		{
			typeQuotas.Add(typeQuota);
			typeNames.PushString(typeName);
			typeConsumed.Add(consumed);
		}

		public long GetDirectoryCount()
		{
			return directoryCount;
		}

		public void SetDirectoryCount(long dirCount)
		{
			directoryCount = dirCount;
		}

		public long GetFileCount()
		{
			return fileCount;
		}

		public void SetFileCount(long count)
		{
			fileCount = count;
		}

		public long GetQuota()
		{
			return quota;
		}

		public void SetQuota(long nameQuota)
		{
			quota = nameQuota;
		}

		public long GetLength()
		{
			return length;
		}
	
		public void SetLength(long value)
		{
			length = value;
		}
			
		public long GetSpaceQuota()
		{
			return spaceQuota;
		}

		public void SetSpaceQuota(long value)
		{
			spaceQuota = value;
		}
	
		public long GetSpaceConsumed()
		{
			return spaceConsumed;
		}

		public void SetSpaceConsumed(long value)
		{
			spaceConsumed = value;
		}

		/// <summary>
		/// </summary>
		/// <returns> Quota of the selected storage type, or -1 when none is selected.</returns>
		public long GetTypeQuota()
		{
			if (typeIndex <= - 1)
				return - 1L;

			return typeQuotas.Get(typeIndex);
		}

		/// <summary>
		/// </summary>
		/// <returns> Number of storage types.</returns>
		public int GetTypeCount()
		{
			return typeQuotas.Size();
		}

		/// <summary>
		/// </summary>
		/// <returns> Index of the selected storage type.</returns>
		public int GetTypeIndex()
		{
			return typeIndex;
		}

		/// <summary>
		/// Selects a storage type; -1 clears the selection.
		/// </summary>
		public void SelectType(int p)
		{
			// Out-of-range values are ignored and the current selection is kept.
			if (p >= -1 && p < GetTypeCount())
				typeIndex = p;
		}

		/// <summary>
		/// </summary>
		/// <returns> Name of the selected storage type.</returns>
		public string GetTypeName()
		{
			if (typeIndex <= - 1)
				return "";

			return typeNames.ItemAsText(typeIndex);
		}

		/// <summary>
		/// </summary>
		/// <returns> Space consumed by the selected storage type.</returns>
		public long GetTypeConsumed()
		{
			if (typeIndex <= - 1)
				return 0L;

			return typeConsumed.Get(typeIndex);
		}


		public object Clone()
		{
			// The copy is shallow: the lists are shared with the original.
			return this.MemberwiseClone();
		}
	}
}
