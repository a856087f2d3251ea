namespace Ixvazo;

/// <summary>
/// Declares void notifications whose first parameter is always a string name. They carry bools,
/// bool arrays, indexed strings and flags, names, indexed text, quads, flagged bytes, full records,
/// string pairs, deletions and bytes at a long offset. NotifyIndexedString and NotifyIntString have
/// the same signature, so only the method name separates them. NotifyFullRecord matches
/// IPayloadEncoder.NotifyStrings.
/// </summary>
internal interface ITokenSender
{
	void NotifyBool(string name, bool value);

	void NotifyBoolArray(string name, bool[] values);

	void NotifyIntString(string name, int index, string value);

	void NotifyIntBoolArray(string name, int index, bool[] values);

	void NotifyIndexedString(string name, int index, string value);

	void NotifyName(string name);

	void NotifyIndexedText(string name, int index, string text);

	void NotifyQuad(string name, int index, string key, string value);

	void NotifyBytesFlags(string name, byte[] data, string type, string encoding, string text, bool[] flags);

	void NotifyFullRecord(string name, string value, string text, int[] codes, string[] keys, string[] values, string[] labels);

	void NotifyTwoStrings(string name, string value);

	void NotifyDeleted(string name);

	void NotifyLongBytes(string name, long offset, byte[] data);
}
