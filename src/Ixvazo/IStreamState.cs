/*
 * Stream state contract with flag, mode and name setters, buffered writes, reset, flush and close,
 * plus two bool queries.
 */
namespace Ixvazo
{
    internal interface IStreamState
    {
        void SetStreamFlag(bool value);
        void WriteStreamBuffer(byte[] data, int offset, int length);
        void SetStreamMode(int value);
        void ResetStream();
        void CloseStream();
        void SetStreamName(string name);
        bool HasStreamName(string name);
        void FlushStream();
        bool IsStreamOpen();
    }
}
