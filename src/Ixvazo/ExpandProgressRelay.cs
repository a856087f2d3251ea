/*
 * Relays block progress from a reader to an ITimestampWriter owner as WriteTimestamp calls,
 * discarding the other ISpanReader callbacks, whose bodies are empty.
 */
namespace Ixvazo
{
    internal sealed class ExpandProgressRelay : ArchiveFileStream, ISpanReader
    {
        internal ITimestampWriter owner;

        public ExpandProgressRelay(ITimestampWriter b)
        {
            owner = b;

        }

        /// <summary>
        /// a and b are dropped; c and d arrive as WriteTimestamp's processedBytes and percent, and
        /// nothing happens when owner is null.
        /// </summary>
        public void ReadSpanBlock(byte[] a, string b, long c, int d)
        {
            if (owner != null)
            {
                owner.WriteTimestamp(c, d);


            }
        }

        public void ReadSpanList(string[] a, bool[] b)
        {
        }

        public void ReadSpanEntry(string a, int b, int c, string d, bool[] e)
        {
        }

        public void ReadSpanFlags(int a, bool[] b)
        {
        }

        public void ReadSpanCode(int a)
        {
        }
    }

}
