/*
 * Receives coded text, or a long with an int companion value.
 */
namespace Ixvazo
{
    internal interface INumberReader
    {
        void ReadNumberText(int code, string message);
        void ReadNumberValue(long bytes, int percent);
    }
}
