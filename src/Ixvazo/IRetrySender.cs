namespace Ixvazo;

/// <summary>
/// Declares void callbacks for record and block boundaries, field values with isNull and size,
/// tags, attributes, flagged binary data, text and raw directional data. OnFieldValue has the same
/// parameters as IBodyWriter.OnRecordUpdated.
/// </summary>
internal interface IRetrySender
{
	void OnRecordStart(string name, int index, string text);

	void OnFieldValue(string name, string value, bool isNull, long size, string type);

	void OnBlockStart(int index);

	void OnTag(int code, string tag);

	void OnAttributeValue(int index, string value);

	void OnBinaryData(byte[] data, string name, string type, string text, bool[] flags);

	void OnTextValue(string text);

	void OnBlockEnd(int index);

	void OnRawData(int direction, long offset, int length, byte[] data);
}
