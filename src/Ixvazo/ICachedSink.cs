namespace Ixvazo
{
/// <summary>
/// Event receiver of the Google Cloud Storage client (GcsStorageClassConfig): block relaying and
/// the data writer contracts. Unlike IBufferSink2 it takes no bit or part reports, which that
/// client discards.
/// </summary>
internal interface ICachedSink : IBlockRelay, IDataWriter, IBaseWriter2
{
}
}
