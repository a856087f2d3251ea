namespace Ixvazo;

/// <summary>
/// Declares void status callbacks for text, detail, bare codes, messages, pairs, named bytes,
/// connection details with a secure flag, flagged payloads, clearing, percent progress and
/// directional blocks. OnStatusText, OnStatusDetail and OnStatusMessage share the same int and
/// string shape, so a call with swapped method names still compiles.
/// </summary>
internal interface IPayloadSender
{
	void OnStatusText(int code, string text);

	void OnStatusDetail(int code, string text);

	void OnStatusCode(int code);

	void OnStatusMessage(int code, string text);

	void OnStatusPair(string name, string value);

	void OnStatusBytes(string name, byte[] data);

	void OnStatusDetails(string host, string user, string protocol, string cipher, string text, bool secure);

	void OnStatusPayload(byte[] data, string name, string type, string text, bool[] flags);

	void OnStatusCleared(string text);

	void OnStatusProgress(int percent);

	void OnStatusBlock(int direction, long offset, int length, byte[] data);
}
