namespace Ixvazo;

/// <summary>
/// Extends IDataWriter and IBaseWriter2 with a bit-flag report and two entry callbacks. The listing
/// form takes only the first four entry fields.
/// </summary>
internal interface IChannelWriter : IDataWriter, IBaseWriter2
{
	void ReportBits(int code, int count, bool[] flags);

	void RaiseEntryInfo(string name, string path, string owner, int kind, string permissions, long size, string modified);

	void RaiseListingEntry(string name, string path, string owner, int kind);
}
