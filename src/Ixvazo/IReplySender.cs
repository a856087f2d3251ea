namespace Ixvazo;

/// <summary>
/// Declares void callbacks that mostly repeat IQueryHandler's shapes under other names.
/// OnExtendedRecord matches OnVCardReceived, OnLabeledEntry matches OnStreamError, OnDetailedRecord
/// matches OnFileTransferred, OnSizedBinaryRecord matches OnDataReceived, OnFlagList matches
/// OnServiceDiscovered, and OnFlaggedRecord matches OnIqReceived. It adds start, named, sized,
/// tagged, flagged-pair, optional-text, keyed, reset, binary, text and finish callbacks.
/// </summary>
internal interface IReplySender
{
	void OnStart(int code);

	void OnNamedValue(int index, string value);

	void OnSizedText(string name, int size, string text);

	void OnTagged(int tag, string text);

	/// <summary>
	/// flag is last, after the index, name and value.
	/// </summary>
	void OnFlaggedPair(int index, string name, string value, bool flag);

	void OnOptionalText(int code, string text);

	void OnFlaggedRecord(string id, string from, string to, string type, bool[] flags);

	void OnExtendedRecord(string jid, string name, string nickname, string email, int type, string phone, string organization, string title, string url, string text);

	void OnKeyedValue(int key, string value);

	void OnLabeledEntry(string from, string to, string condition, int code, string text);

	void OnReset();

	void OnBinaryRecord(byte[] data, string name, string type, string text, bool[] flags);

	void OnText(string text);

	void OnDetailedRecord(int id, string from, string to, string name, string type, string[] items, string text, long size, bool[] flags);

	void OnFlagList(string jid, string name, bool[] flags);

	void OnFinish();

	/// <summary>
	/// offset is a long and length an int passed apart from data.
	/// </summary>
	void OnSizedBinaryRecord(int id, string from, string name, long offset, int length, byte[] data, bool[] flags);
}
