/*
 * File writer shaped like IFileReader, twelve members each: BeginFile and EndFile take the same
 * int file id as the line, flag, field, range and buffer calls, and only the record and header
 * signatures differ.
 */
namespace Ixvazo
{
    internal interface IFileWriter
    {
        void BeginFile(int fileId);
        void WriteFileLine(int fileId, string line);
        void WriteFileFlags(int fileId, int count, bool[] flags);
        void WriteFileEntry(string key, string value);
        void WriteFileField(int fileId, string name, string value);
        void WriteFileRange(int fileId, long start, long end, int length);
        void WriteFileRecord(string name, string path, string type, int version, string hash, long size, string date);
        void WriteFileHeader(string name, string path, string type, int version);
        void WriteFileBlock(byte[] data, string name, string path, string type, bool[] flags);
        void WriteFileName(string name);
        void EndFile(int fileId);
        void WriteFileBuffer(int fileId, long offset, int count, byte[] buffer);
    }
}
