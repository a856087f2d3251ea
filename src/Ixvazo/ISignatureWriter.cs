namespace Ixvazo
{
    /// <summary>
    /// Signature sink with three members.
    /// </summary>
    internal interface ISignatureWriter
    {
        void WriteSignatureCode(int p0, string p1);
        void WriteSignatureRecord(int p0, string p1, int p2, string p3, string p4, string p5, int p6);
        void WriteSignatureBytes(byte[] p0);
    }
}
