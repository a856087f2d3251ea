/*
 * One callback receiving a long with an int.
 */
namespace Ixvazo
{
    internal interface ITimestampWriter
    {
        void WriteTimestamp(long bytesProcessed, int percent);
    }
}
