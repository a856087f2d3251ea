/*
 * Receives flag arrays, a count, entries and name lists with flags, and a byte span at a position.
 */
namespace Ixvazo
{
    internal interface IStringListReader
    {
        void ReadFlags(int code, bool[] flags);
        void ReadCount(int count);
        void ReadEntry(string name, int first, int second, string text, bool[] flags);
        void ReadEntries(string[] names, bool[] flags);
        void ReadSpan(byte[] data, string name, long position, int length);
    }
}
