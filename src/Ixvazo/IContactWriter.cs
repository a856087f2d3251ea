namespace Ixvazo
{
    /// <summary>
    /// Extends IBaseWriter2. WriteContactDetail takes six strings, so order is the only contract.
    /// </summary>
    internal interface IContactWriter : IBaseWriter2
    {
        void WriteContactData(string p0, string p1, byte[] p2);
        void WriteContactCode(int p0, string p1);
        void WriteContactPair(int p0, string p1, string p2);
        void WriteContactEntry(string p0, string p1, string p2);
        void WriteContactDetail(string p0, string p1, string p2, string p3, string p4, string p5);
        void WriteContactFlags(string p0, bool[] p1);
        void WriteContactBuffer(string p0, string p1, string p2, byte[] p3);
    }
}
