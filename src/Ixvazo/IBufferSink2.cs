namespace Ixvazo;

/// <summary>
/// Combines IBlockRelay, IDataWriter and IBaseWriter2, and adds a bit-flag report and a metadata
/// report.
/// </summary>
internal interface IBufferSink2 : IBlockRelay, IDataWriter, IBaseWriter2
{
	void ReportBits(int code, int count, bool[] flags);

	void ReportMetadata(int code, string name, string value, long size, string type, string owner, string text);
}
