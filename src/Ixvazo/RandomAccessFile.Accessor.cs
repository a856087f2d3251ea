using System.IO;

namespace Ixvazo
{
	internal sealed partial class RandomAccessFile
	{
		/// <summary>
		/// A FileAccessor over the same open file, sharing its position; null when this object is
		/// not backed by a file.
		/// </summary>
		internal FileAccessor GetFileAccessor()
		{
			FileStream file = stream as FileStream;
			if (!fileBacked || file == null)
			{
				return null;
			}
			return new FileAccessor(file);
		}
	}
}
