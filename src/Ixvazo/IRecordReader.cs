/*
 * Record reader callbacks receiving a record with flag and size, codes, coded text and pairs,
 * ranges, a flagged block, a name and positioned buffers.
 */
namespace Ixvazo
{
    internal interface IRecordReader
    {
        void ReadRecord(string name, bool flag, long size, string text);
        void ReadCode(int code);
        void ReadText(int code, string text);
        void ReadPair(int code, string name, string text);
        void ReadRange(int code, long start, long end, int length);
        void ReadBlock(byte[] data, string name, string text, string detail, bool[] flags);
        void ReadName(string name);
        void ReadFlag(int code);
        void ReadBuffer(int code, long position, int length, byte[] data);
    }
}
