/*
 * Maps an int index to a long position through one call.
 */
namespace Ixvazo
{
    internal interface ICursor
    {
        long GetCursorPosition(int index);
    }
}
