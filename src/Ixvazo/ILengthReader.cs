/*
 * Receives coded text, or a long with an int companion value.
 */
namespace Ixvazo
{
    internal interface ILengthReader
    {
        void ReadLengthText(int code, string message);
        void ReadLengthValue(long bytesDone, int percent);
    }
}
