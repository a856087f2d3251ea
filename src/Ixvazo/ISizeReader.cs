/*
 * One callback receiving an int code with a message.
 */
namespace Ixvazo
{
    internal interface ISizeReader
    {
        void ReadSizeText(int code, string message);
    }
}
