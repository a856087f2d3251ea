/*
 * Extends IBaseWriter; every member except WriteBaseEntryD opens with an int code followed by
 * strings, and the list and buffer forms add a string array or a size, count and byte array.
 */
namespace Ixvazo
{
    internal interface IBaseWriterD : IBaseWriter
    {
        void WriteBaseCodeD(int code, string description);
        void WriteBaseEntryD(string name, int code, string text);
        void WriteBaseValueD(int code, string description);
        void WriteBaseRecordD(int code, string first, string second, string third, string fourth);
        void WriteBaseListD(int code, string first, string second, string third, string[] items);
        void WriteBaseBufferD(int code, string first, string second, string third, long size, int count, byte[] data);
        void WriteBaseTagD(int code, string first, string second, string third);
    }
}
