/*
 * Writes a coded message, a seven-value record, or raw bytes.
 */
namespace Ixvazo
{
    internal interface ISignatureWriter
    {
        void WriteSignatureCode(int code, string message);
        void WriteSignatureRecord(int code, string name, int index, string path, string value, string Cat, int flags);
        void WriteSignatureBytes(byte[] data);
    }
}
