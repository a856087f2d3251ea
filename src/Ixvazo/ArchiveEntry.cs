/*
 * Concrete TarEntry2 that only forwards its constructors to the base class and clones itself as a
 * shallow, member-by-member copy.
 */
namespace Ixvazo {
	internal sealed class ArchiveEntry : TarEntry2
	{

		public ArchiveEntry()
		{
		}

		public ArchiveEntry(string fileName) : base(fileName)
		{	
		}

		public ArchiveEntry(string fileName, string filePath) : base(fileName, filePath)
		{
		}

		public ArchiveEntry(string fileName, ByteStream2 data) : base(fileName, data)
		{
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

	}

}
