/*
 * Plain container pairing two byte arrays, First and Second, with no behavior.
 */
namespace Ixvazo
{
    internal sealed class BlockPair
    {
        public byte[] First;

        public byte[] Second;

        public BlockPair()
        {
        }
    }
}
