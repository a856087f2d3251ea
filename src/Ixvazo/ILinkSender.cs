namespace Ixvazo;

/// <summary>
/// Declares void setters and senders. It shares ten signatures with IFileSender, and has its own
/// SendEntry, SendTriple, SetFlags and SendIndexedText. SendFrame passes a direction, a long
/// offset, a length and bytes, so length may differ from data.Length.
/// </summary>
internal interface ILinkSender
{
	void SetStatusText(int code, string text);

	void SendEntry(string name, int index, string text);

	void SetErrorText(int code, string text);

	void SetCode(int code);

	void SetLabelText(int index, string text);

	void SetNameValue(string name, string value);

	void SendTriple(int code, string name, string value);

	void SetFlags(string name, bool[] flags);

	void SendRecordFlagged(string from, string to, string subject, string date, string text, bool flagged);

	void SendBinaryFlagged(byte[] data, string name, string type, string text, bool[] flags);

	void SetTitle(string title);

	void SetPriority(int priority);

	void SendIndexedText(string name, int index, string text);

	void SendFrame(int direction, long offset, int length, byte[] data);
}
