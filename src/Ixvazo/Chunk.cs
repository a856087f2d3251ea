namespace Ixvazo
{
	/// <summary>
	/// A cached SFTP file handle: Data is the handle, Length the time in Unix milliseconds after
	/// which the entry counts as unused and may be closed.
	/// </summary>
	internal sealed class Chunk
	{
		public byte[] Data;
		public long Length;

		internal Chunk(byte[] data)
		{
			Data = data;
		}
	}
}
