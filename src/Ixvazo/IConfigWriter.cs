namespace Ixvazo
{
    /// <summary>
    /// Configuration write sink with a trailing bool on entries.
    /// </summary>
    internal interface IConfigWriter
    {
        void WriteConfigCode(int p0, string p1);
        void WriteConfigBlock(byte[] p0, string p1, string p2, string p3, bool[] p4);
        void WriteConfigName(string p0);
        void WriteConfigEntry(string p0, string p1, string p2, string p3, bool p4);
    }
}
