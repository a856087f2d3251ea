using System.IO;

namespace Ixvazo
{
	internal sealed class ByteArrayDataSource : ByteStream2
	{
		/// <summary>
		/// Reads straight from the given array; the stream cannot grow, so writes past its end fail.
		/// </summary>
		internal ByteArrayDataSource(byte[] data) : base(new MemoryStream(data))
		{
		}

		internal ByteArrayDataSource(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count))
		{
		}
	}
}
