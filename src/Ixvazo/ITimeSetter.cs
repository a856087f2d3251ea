/*
 * One callback receiving a long with an int.
 */
namespace Ixvazo
{
    internal interface ITimeSetter
    {
        void SetTime(long bytesProcessed, int percentDone);
    }
}
