namespace Ixvazo
{
    /// <summary>
    /// Event sink with positional, unnamed parameters. Callers and implementers must agree on
    /// argument order because types repeat.
    /// </summary>
    internal interface IStreamWriter
    {
        /// <summary>
        /// Two adjacent ints and three adjacent strings, so a swap still compiles but passes the
        /// wrong values.
        /// </summary>
        void WriteChunk(byte[] p0, string p1, string p2, string p3, int p4, int p5);
        void WriteFlagged(byte[] p0, string p1, string p2, string p3, bool p4);
        void WriteCode(int p0, string p1);
        void WriteRange(string p0, int p1, string p2, int p3);
        void WriteLabel(int p0, string p1, string p2);
        void WriteName(string p0);
    }
}
