/*
 * Copies between two streams with two longs and an IProgressSink for reports.
 */
namespace Ixvazo
{
    using System.IO;
    
    internal interface IStreamCopier
    {
        void CopyStream(Stream p0, Stream p1, long p2, long p3, IProgressSink p4);
    }
}
