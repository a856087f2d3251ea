/*
 * Span reader callbacks for a byte block at an offset, name lists and entries with flag arrays,
 * flag sets and bare codes.
 */
namespace Ixvazo
{
    internal interface ISpanReader
    {
        void ReadSpanBlock(byte[] data, string name, long offset, int code);
        void ReadSpanList(string[] names, bool[] flags);
        void ReadSpanEntry(string name, int type, int value, string text, bool[] flags);
        void ReadSpanFlags(int code, bool[] flags);
        void ReadSpanCode(int code);
    }
}
