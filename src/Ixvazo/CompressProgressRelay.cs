/*
 * Forwards the processed-byte count and percent of each block callback to an ITimeSetter owner;
 * every other ISpanReader callback is ignored.
 */
namespace Ixvazo
{
    internal sealed class CompressProgressRelay : ProgressBase, ISpanReader
    {
        internal ITimeSetter owner;

        public CompressProgressRelay(ITimeSetter a)
        {
            owner = a;
        }

        /// <summary>
        /// c and d reach SetTime unchanged; with a null owner the callback does nothing.
        /// </summary>
        public void ReadSpanBlock(byte[] a, string b, long c, int d)
        {
            if (owner != null)
            {
                owner.SetTime(c, d);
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
