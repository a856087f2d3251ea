namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2; its members are keyed by strings.
    /// </summary>
    internal interface IResourceWriter : IBaseWriter2
    {
        void WriteResourceFlags(string p0, string p1, bool[] p2);
        void WriteResourceCode(int p0, string p1);
        void WriteResourceEntry(string p0, string p1, string p2, string p3);
        void WriteResourceBuffer(string p0, string p1, string p2, byte[] p3);
        void WriteResourcePair(string p0, string p1);
        void WriteResourceName(string p0, string p1);
        void WriteResourceBytes(string p0, byte[] p1);
    }
}
