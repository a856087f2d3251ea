/*
 * Path and handle operation contract in which all but WriteIndexFlag take an int[] responseValue,
 * an array an implementation can write into so values reach the caller after these void calls;
 * ReadIndexBlock alone also returns an int.
 */
namespace Ixvazo
{
    internal interface IIndexWriter
    {
        void WriteIndexList(string path, int ctrl, string[] paths, string[] absolutePath, int[] responseValue);
        void WriteIndexEntry(string path, bool isNext, int ctrl, SftpFileAttributes attributes, int[] responseValue);
        void WriteIndexKey(string path, bool byHandle, SftpFileAttributes attributes, int[] responseValue);
        void WriteIndexRange(string path, SftpFileAttributes attributes, int[] responseValue);
        void WriteIndexCount(string path, int[] responseValue);
        void WriteIndexNames(string path, string[] handleName, int[] responseValue);
        void WriteIndexSet(string handleName, string[] stringfile, SftpFileAttributes attributes, int[] responseValue);
        void WriteIndexMap(string path, int access, int mode, SftpFileAttributes attributes, string[] handleName, int[] responseValue);
        void WriteIndexSize(string handleName, int[] responseValue);
        /// <summary>
        /// Receives stringBase and responseValue as arrays, so besides the returned int an
        /// implementation can pass data back through both.
        /// </summary>
        int ReadIndexBlock(string handleName, long offset, int len, byte[] stringBase, int[] responseValue);
        void WriteIndexBlock(string handleName, byte[] stringBase, long offset, int[] responseValue);
        void WriteIndexPair(string oldname, string newname, int flag, int[] responseValue);
        void WriteIndexOffset(string path, int[] responseValue);
        void WriteIndexFlag(ByteBuffer4 buffer, bool send);
    }
}
