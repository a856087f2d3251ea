/*
 * Two key calls: an int with a string, and a prompt with bytes.
 */
namespace Ixvazo
{
    internal interface IKeyWriter
    {
        void WriteKeyCode(int maxlength, string value);
        void WriteKeyBytes(string prompt, byte[] password);
    }
}
