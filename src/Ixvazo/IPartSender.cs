namespace Ixvazo;

/// <summary>
/// Declares callbacks for numbered text, name/value text, records, binary data with type and
/// encoding, and flagged string lists.
/// </summary>
internal interface IPartSender
{
	void OnNumberReceived(int code, string text);

	void OnTextReceived(string name, string value);

	void OnRecordReceived(string from, string to, string subject, string text);

	void OnBinaryReceived(string name, string type, string encoding, byte[] data);

	void OnFlagsListReceived(string name, string[] items, string text, bool[] flags);
}
