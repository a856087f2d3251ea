namespace Ixvazo
{
    /// <summary>
    /// Buffer sink. Part and range writes both take an array, an int and an int.
    /// </summary>
    internal interface IBufferWriter
    {
        void WriteBufferPart(byte[] p0, int p1, int p2);
        void WriteBufferCode(int p0, string p1);
        void WriteBufferBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        /// <summary>
        /// Flush and reset take no arguments, so implementations keep the state they act on.
        /// </summary>
        void FlushBuffer();
        void WriteBufferRange(byte[] p0, int p1, int p2);
        void ResetBuffer();
        void WriteBufferSegment(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteBufferName(string p0);
    }
}
