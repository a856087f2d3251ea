/*
 * Range writer for coded text, a flagged text, a name and a flag array at a position.
 */
namespace Ixvazo
{
    internal interface IRangeWriter
    {
        void WriteRangeCode(int code, string text);
        void WriteRangeFlag(string text, bool flag);
        void WriteRangeName(string name);
        void WriteRangeFlags(long position, int offset, int length, bool[] flags);
    }
}
