#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A rule that is matched against segment items.
    /// </summary>
    internal sealed class Rule : AtomBase
    {
        /// <summary>
        /// When mode is 0, Matches compares text and kind; any other mode compares pattern instead.
        /// </summary>
        public int kind = 0;
        public int position = 0;
        public int length = 0;
        public int mode = 0;
        public string text = "";
        public string pattern = "";

        public Rule() : base() { }
    }
}
