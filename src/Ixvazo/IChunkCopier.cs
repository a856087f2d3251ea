/*
 * A chunk sink that can also copy chunks into another IChunkSink.
 */
namespace Ixvazo
{
    internal interface IChunkCopier : IChunkSink
    {
        void CopyChunks(IChunkSink target);
    }
}
