/*
 * Policy writer for name-value pairs, three strings with bytes, four strings, coded text and a
 * value list whose flags array the implementation can set.
 */
namespace Ixvazo
{
    internal interface IPolicyWriter
    {
        void WritePolicyPair(string name, string value);
        void WritePolicyData(string p0, string p1, string p2, byte[] data);
        void WritePolicyEntry(string p0, string p1, string p2, string p3);
        void WritePolicyCode(int code, string text);
        void WritePolicyList(string name, string[] values, string p2, bool[] flags);
    }
}
