namespace Ixvazo;

/// <summary>
/// Declares void callbacks for single and array booleans, indexed strings, labels and pairs, a
/// reset, flagged blobs, text, completion and a blob placed at a long offset.
/// </summary>
internal interface IEnvelopeSender
{
	void OnBoolValue(bool value);

	void OnBoolArray(bool[] values);

	void OnIndexedString(int index, string value);

	void OnNamedIndexedString(string name, int index, string value);

	void OnIndexedValue(int index, string value);

	void OnReset();

	void OnIndexedLabel(int index, string label);

	void OnIndexedPair(int index, string name, string value);

	void OnBlobWithFlags(byte[] data, string name, string type, string text, bool[] flags);

	void OnText(string text);

	void OnComplete();

	/// <summary>
	/// offset is a long, so it can go past int.MaxValue, while data's own length is limited by
	/// array size.
	/// </summary>
	void OnLongBlob(long offset, byte[] data);
}
