/*
 * List builder calls with positional p0 to p6 parameters, so argument types and order are the only
 * contract.
 */
namespace Ixvazo
{
    internal interface IListWriter
    {
        void AddItem(int p0, string p1);
        void AddDetailedItem(int p0, string p1, int p2, string p3, bool p4);
        void AddBlockItem(string p0, int p1, byte[] p2, string p3, string p4, string p5, bool[] p6);
        void AddNamedItem(string p0, int p1, string p2);
    }
}
