/*
 * Declares void setters that push named strings, labels, flag arrays, numbered values, byte blobs,
 * records and payloads into an implementer. Reset takes only a name.
 */
namespace Ixvazo;

internal interface IAttachmentSender
{
	void SetString(string name, string value);

	void SetLabel(string name, string label);

	void SetFlags(string name, string value, bool[] flags);

	void SetNumber(int index, string value);

	void SetBlob(string name, byte[] data);

	void SetRecord(string from, string to, string subject, string text);

	void SetRecordBlob(string name, string type, string encoding, byte[] data);

	void SetPayload(byte[] data, string name, string type, string text, bool[] flags);

	void Reset(string name);
}
