/*
 * Locates one pack stream by Offset and Size, with its Crc; ArchiveReader.OpenStream reads through
 * these values.
 */
namespace Ixvazo
{
    internal sealed class PackedStreamInfo
    {
        internal long Offset;
        internal long Size;
        internal int Crc;
        public PackedStreamInfo()
        {
        }
    }
}
