namespace Ixvazo;

/// <summary>
/// Declares void callbacks for form data, set counts, envelopes, records, status, chunks, blobs,
/// text, batches and summaries. OnRecord, OnChunk, OnBatch and OnSummary match the same-named
/// methods of IBatchSender without IBatchSender's leading name parameter. OnEnvelope also lacks
/// that interface's id.
/// </summary>
internal interface IFrameWriter2
{
	/// <summary>
	/// enabled, names, flags, types and values are separate arrays whose lengths the signature does
	/// not tie together.
	/// </summary>
	void OnFormData(string name, string action, string method, string target, bool[] enabled, string[] names, bool[] flags, int[] types, string[] values);

	void OnSetCount(string name, int count);

	void OnEnvelope(string from, string to, string subject, string date, string type, int size, string text, string[] headers, string body, int flags);

	/// <summary>
	/// size is an int and length a long, so they are distinct values, not two copies of one count.
	/// </summary>
	void OnRecord(int id, string from, string to, string subject, string date, string type, int size, string text, long length, string body, bool[] flags);

	void OnStatus(int code, string text);

	void OnChunk(int index, byte[] data, int length, string text);

	void OnBlob(byte[] data, string name, string type, string text, bool[] flags);

	void OnText(string text);

	void OnBatch(int count, string[] items, string from, string to, string subject, string text);

	void OnSummary(int id, string from, string to, string subject, string date, string text, long size, byte[] data);
}
