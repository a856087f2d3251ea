namespace Ixvazo;

/// <summary>
/// Extends IDataWriter and IBaseWriter2 with bucket and object events, forwarded bucket and object
/// listings, bit flags and deletions. Sizes, offsets and lengths are longs throughout, so values
/// past int.MaxValue fit.
/// </summary>
internal interface IStreamSender : IDataWriter, IBaseWriter2
{
	void ReportBucketEvent(string bucket, string key, string version, string owner, string text, long size);

	void ForwardBucket(string bucket, string owner, string created, long size);

	/// <summary>
	/// Nine values, mostly strings, with three longs, so positional order must match exactly.
	/// </summary>
	void ForwardObject(string bucket, string key, string etag, long size, string modified, long offset, long length, string owner, string storageClass);

	void ReportBits(int code, int count, bool[] flags);

	void ReportObjectEvent(string bucket, string key, string version, string text);

	void ReportDeletion(int code, string key, long offset, long length, string text);
}
