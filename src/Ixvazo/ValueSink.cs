/*
 * Adds listed paths to the target client, formatting their modified time through a
 * UtcTimestampClient when one is set.
 */
namespace Ixvazo
{
internal sealed class ValueSink : ListingForwarder, IStatisticsWriter, IDataWriter, IBaseWriter2
{
	private UtcTimestampClient valueSource;

	public ValueSink(TransferClient4 target) : base(target)
	{
	}

	public void SetValueSource(UtcTimestampClient client)
	{
		valueSource = client;
	}

	protected internal override bool IsSuppressed()
	{
		return (valueSource != null) && !valueSource.IsTransferring();
	}

	public void ForwardValue(string path, string id, int entryType, long modifiedTime, long createdTime, long size, string hash, string revision, string sharedFolderId, int flags)
	{
		if (base.Target != null)
		{
			// Without a value source the time is an empty string; entry type 1 marks a folder.
			base.Target.AddRemoteItem(path, entryType == 1, size, (valueSource != null) ? valueSource.FormatUtcTime(modifiedTime) : "", "");
		}
	}
}
}
