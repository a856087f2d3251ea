namespace Ixvazo
{
	/// <summary>
	/// One tar header: names, mode field, size, modification time (milliseconds since 1970) and
	/// the offset of the entry data in the archive.
	/// </summary>
	internal sealed class TarHeader
	{
		private static readonly byte[] FileMode = new byte[] { (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'6', (byte)'4', (byte)'4', 0 };
		private static readonly byte[] DirectoryMode = new byte[] { (byte)'0', (byte)'0', (byte)'0', (byte)'0', (byte)'7', (byte)'5', (byte)'5', 0 };

		internal string Name = "";
		internal string SymlinkName = "";
		internal string HardlinkName = "";
		/// <summary>The eight bytes of the octal mode field, as written in the header.</summary>
		internal byte[] Mode = (byte[])FileMode.Clone();
		internal long Size;
		internal long ModifiedTime;
		internal long DataOffset;
		internal long Checksum;
		internal bool IsDirectory;
		internal bool IsLongName;

		/// <summary>Sets the mode field to 0755, the mode of a directory.</summary>
		internal void SetDirectoryMode()
		{
			Mode = (byte[])DirectoryMode.Clone();
		}
	}
}
