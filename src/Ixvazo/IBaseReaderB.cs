/*
 * Six IBaseWriter-based callbacks: three take an int code with text, one a string-int-string
 * triple, two a byte array.
 */
namespace Ixvazo
{
    internal interface IBaseReaderB : IBaseWriter
    {
        void ReadBaseCodeB(int code, string description);
        void ReadBaseEntryB(string p0, int p1, string p2);
        void ReadBaseValueB(int code, string description);
        void ReadBaseLabelB(int code, string description);
        void ReadBaseBufferB(byte[] data);
        void ReadBaseDataB(byte[] data);
    }
}
