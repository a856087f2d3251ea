/*
 * Receives coded text, or a long position with an int amount.
 */
namespace Ixvazo
{
    internal interface IOffsetReader
    {
        void ReadOffsetText(int code, string text);
        void ReadOffsetValue(long position, int amount);
    }
}
