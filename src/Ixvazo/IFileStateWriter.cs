namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2 and has the largest member set of the state sinks.
    /// </summary>
    internal interface IFileStateWriter : IBaseWriter2
    {
        void WriteFileStatePair(string p0, string p1);
        void WriteFileStateBuffer(string p0, string p1, string p2, byte[] p3);
        void WriteFileStateEntry(string p0, string p1, string p2, string p3);
        void WriteFileStateCode(int p0, string p1);
        void WriteFileStateValue(int p0, string p1);
        void WriteFileStateFlag(int p0);
        void WriteFileStateLabel(int p0, string p1);
        void WriteFileStateName(string p0, string p1);
        /// <summary>
        /// Five strings followed by a bool; order is the only contract.
        /// </summary>
        void WriteFileStateHeader(string p0, string p1, string p2, string p3, string p4, bool p5);
        void WriteFileStateCount(int p0);
        void WriteFileStateSegment(int p0, long p1, int p2, byte[] p3);
        void WriteFileStateList(string p0, string[] p1, string p2, bool[] p3);
    }
}
