namespace Ixvazo
{
    /// <summary>
    /// Base for several sink interfaces. Changing a member here forces every derived interface and
    /// implementation to change.
    /// </summary>
    internal interface IBaseWriter
    {
        void WriteBaseEntry(string p0, string p1, string p2, string[] p3, bool p4);
        void WriteBaseName(string p0);
        void WriteBaseLabel(int p0, string p1, string p2);
        void WriteBaseSegment(byte[] p0, string p1, string p2, string p3, string p4, string p5, bool[] p6);
        void WriteBaseList(string[] p0);
    }
}
