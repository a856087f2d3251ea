/*
 * Stream control with seek, skip, flag and length settings, ZipEntry options and writes; its Close
 * matches IReadableStream's and IWritableStream's, so one method can serve all three.
 */
namespace Ixvazo
{
    internal interface IStreamOperations
    {
        void SeekStream(int value);
        void SetAutoFlush(bool value);
        void SetStreamOptions(ZipEntry entry);
        void RewindStream();
        void SetStreamBlocking(bool value);
        void WriteStreamData(byte[] data, int offset, int length);
        void SkipStream(int value);
        void DisposeStream();
        void Close();
        void SetStreamLabel(string label);
        void SetStreamLength(long value);
    }
}
