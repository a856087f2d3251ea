/*
 * Declares void callbacks that deliver forms, indexed values, envelopes, records, chunks, blobs
 * and batches. Most of them take a leading name that identifies the source. IFrameWriter2 repeats
 * several of these shapes without that name, and IPayloadEncoder repeats OnBlob, OnPair and
 * OnFullRecord exactly.
 */
namespace Ixvazo;

internal interface IBatchSender
{
	/// <summary>
	/// count travels beside the types, required, lengths and values arrays. Nothing in the
	/// signature makes the arrays match count or each other, so check each Length before indexing.
	/// </summary>
	void OnFormFields(string name, string action, string method, int count, int[] types, bool[] required, int[] lengths, string[] values);

	/// <summary>
	/// OnFormRecord carries the same kind of parallel arrays as OnFormFields, plus a target and
	/// text. An empty or null array is not ruled out by the types.
	/// </summary>
	void OnFormRecord(string name, string action, string method, string target, string text, bool[] enabled, string[] names, bool[] flags, int[] types, string[] values);

	void OnNameCount(string name, string value, int count);

	void OnIndexedText(string name, int index, string text);

	void OnIndexedFlags(string name, int index, bool[] flags);

	void OnIndexedValue(string name, int index, string value);

	/// <summary>
	/// The headers array and the body string are separate, and the flags argument is a single int
	/// here, while OnRecord takes a bool array.
	/// </summary>
	void OnEnvelope(string from, string to, string subject, string date, string type, string id, int size, string text, string[] headers, string body, int flags);

	/// <summary>
	/// length is a long while size is an int, so the two can hold different ranges of values.
	/// </summary>
	void OnRecord(string name, int id, string from, string to, string subject, string date, string type, int size, string text, long length, string body, bool[] flags);

	void OnIndexedLabel(string name, int index, string label);

	void OnChunk(string name, int index, byte[] data, int length, string text);

	void OnText(string text);

	void OnBlob(string name, byte[] data, string type, string encoding, string text, bool[] flags);

	void OnFullRecord(string name, string value, string text, int[] codes, string[] keys, string[] values, string[] labels);

	void OnPair(string name, string value);

	void OnBatch(string name, int count, string[] items, string from, string to, string subject, string text);

	void OnSummary(string name, int id, string from, string to, string subject, string date, string text, long size, byte[] data);
}
