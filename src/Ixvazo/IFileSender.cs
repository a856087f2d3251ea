namespace Ixvazo;

/// <summary>
/// Declares void setters and senders for status and error text, codes, labels, name and key pairs,
/// records, binary payloads, titles, priority, flagged lists and directional frames. It shares ten
/// signatures with ILinkSender. SetKeyValue, SendRecord, SendBinaryPayload and SendListFlagged
/// appear only here.
/// </summary>
internal interface IFileSender
{
	void SetStatusText(int code, string text);

	void SetErrorText(int code, string text);

	void SetCode(int code);

	void SetLabelText(int index, string text);

	void SetNameValue(string name, string value);

	void SetKeyValue(string key, string value);

	void SendRecord(string from, string to, string subject, string text);

	/// <summary>
	/// Same as SendRecord with an extra date and a single flagged bool.
	/// </summary>
	void SendRecordFlagged(string from, string to, string subject, string date, string text, bool flagged);

	void SendBinaryPayload(string name, string type, string encoding, byte[] data);

	void SendBinaryFlagged(byte[] data, string name, string type, string text, bool[] flags);

	void SetTitle(string title);

	void SetPriority(int priority);

	void SendListFlagged(string name, string[] items, string text, bool[] flags);

	void SendFrame(int direction, long offset, int length, byte[] data);
}
