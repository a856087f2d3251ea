namespace Ixvazo;

/// <summary>
/// Declares void callbacks for headers, entries, sections, records, values, pairs, items, flagged
/// blobs and text.
/// </summary>
internal interface ICursorWriter
{
	void OnHeader(int code, string text);

	void OnEntry(string name, int index, string value);

	void OnSection(int index, string name);

	void OnRecord(int code, string text);

	void OnValue(string name, int value);

	void OnPair(int index, string name, string value);

	/// <summary>
	/// OnItem has three overloads that share the first five parameters. This one adds an int array,
	/// another adds nothing, and the third adds two ints, so the compiler picks by the number and
	/// types of arguments.
	/// </summary>
	void OnItem(string name, int index, string value, int type, string text, int[] codes);

	void OnItem(string name, int index, string value, int type, string text);

	void OnItem(string name, int index, string value, int type, string text, int first, int second);

	void OnBlob(byte[] data, string name, string type, string text, bool[] flags);

	void OnText(string text);
}
