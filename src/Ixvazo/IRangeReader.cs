/*
 * Extends IKeyReader with a token code, a name and a flag array at a position.
 */
namespace Ixvazo
{
    internal interface IRangeReader : IKeyReader
    {
        void WriteTokenCode(int code, string text);
        void ReadRangeName(string name);
        void ReadRangeFlags(long position, int start, int count, bool[] flags);
    }
}
