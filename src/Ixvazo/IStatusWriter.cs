/*
 * One callback receiving an int code with a message.
 */
namespace Ixvazo
{
    internal interface IStatusWriter
    {
        void WriteStatus(int code, string message);
    }
}
