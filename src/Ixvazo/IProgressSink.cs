/*
 * One callback receiving two long values.
 */
namespace Ixvazo
{
    internal interface IProgressSink
    {
        void ReportProgress(long p0, long p1);
    }
}
