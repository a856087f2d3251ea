/*
 * One callback receiving an int code with a message.
 */
namespace Ixvazo
{
    internal interface IValueReader
    {
        void ReadValueText(int code, string message);
    }
}
