namespace Ixvazo
{
    /// <summary>
    /// Member set matches ITokenWriter, in a different order.
    /// </summary>
    internal interface IPolicyWriter
    {
        void WritePolicyPair(string p0, string p1);
        void WritePolicyData(string p0, string p1, string p2, byte[] p3);
        void WritePolicyEntry(string p0, string p1, string p2, string p3);
        void WritePolicyCode(int p0, string p1);
        void WritePolicyList(string p0, string[] p1, string p2, bool[] p3);
    }
}
