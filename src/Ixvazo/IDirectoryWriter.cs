/*
 * Directory writer extending IBaseWriter2, whose members implementers must also supply; calls
 * carry codes with text, name-value pairs, a five-string entry with a bool, a count and byte
 * payloads.
 */
namespace Ixvazo
{
    internal interface IDirectoryWriter : IBaseWriter2
    {
        void WriteDirectoryCode(int code, string text);
        void WriteDirectoryText(int code, string text);
        void WriteDirectoryFlag(int code);
        void WriteDirectoryLabel(int code, string text);
        void WriteDirectoryPair(string name, string value);
        void WriteDirectoryEntry(string action, string certEncoded, string signerCert, string authCert, string chain, bool validated);
        void WriteDirectoryCount(int count);
        void WriteDirectoryBuffer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void WriteDirectoryBytes(string name, byte[] data);
    }
}
