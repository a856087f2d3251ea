/*
 * File reader callbacks in which most members carry an int id that BeginRead and EndRead also
 * receive; the rest pass keyed strings, a record, a wide header, a flagged block or a name.
 */
namespace Ixvazo
{
    internal interface IFileReader
    {
        void BeginRead(int id);
        void ReadFileLine(int id, string line);
        void ReadFileFlags(int id, int count, bool[] flags);
        void ReadFileEntry(string key, string value);
        void ReadFileField(int id, string name, string value);
        void ReadFileRecord(string first, string second, int number, string third, string fourth, string fifth);
        void ReadFileRange(int id, long start, long end, int length);
        /// <summary>
        /// Twelve positional values, nine of them strings; callers must keep the declared order.
        /// </summary>
        void ReadFileHeader(string first, string second, string third, int number, string fourth, string fifth, long size, string sixth, string seventh, string eighth, bool flag, string ninth);
        void ReadFileBlock(byte[] data, string first, string second, string third, bool[] flags);
        void ReadFileName(string name);
        void EndRead(int id);
        void ReadFileBuffer(int id, long offset, int length, byte[] buffer);
    }
}
