namespace Ixvazo
{
    /// <summary>
    /// Message sink with many same-typed overloads. The member name, not the signature, selects the
    /// event, so renaming breaks implementers.
    /// </summary>
    internal interface IMessageWriter
    {
        void WriteMessageCode(int p0, string p1);
        void WriteMessageNumbered(string p0, int p1, string p2);
        void WriteMessageText(int p0, string p1);
        void WriteMessageLabel(int p0, string p1);
        void WriteMessagePair(int p0, string p1, string p2);
        /// <summary>
        /// Seven consecutive ints followed by a bool[]. Argument order is the only thing that tells
        /// the values apart.
        /// </summary>
        void WriteMessageRecord(string p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, bool[] p8);
        void WriteMessageName(string p0);
        void WriteMessageBytes(string p0, byte[] p1);
        void WriteMessageKey(string p0);
        void WriteMessageValue(string p0);
        void WriteMessageDetail(string p0, string p1, string p2, int p3, string p4, int p5, bool[] p6);
        void WriteMessageTag(string p0);
        void WriteMessageBlock(string p0, string p1, byte[] p2, bool[] p3);
        void WriteMessageData(string p0, string p1, byte[] p2);
        void WriteMessageList(string[] p0);
        /// <summary>
        /// Name and string-array arguments, ending in a bool.
        /// </summary>
        void WriteMessageGroup(string p0, string p1, string p2, string[] p3, bool p4);
        void WriteMessageSegment(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6);
        void WriteMessageTitle(string p0);
    }
}
