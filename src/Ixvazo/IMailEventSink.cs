namespace Ixvazo;

/// <summary>
/// Event sink of MailSession; SshServerEventSinkBase gives every member an empty body.
/// </summary>
internal interface IMailEventSink
{
	void OnServerMessage(string id, int code, string text);

	void OnServerStatus(int code);

	void OnServerPrompt(int code, string text);

	void OnServerNotice(int code, string text);

	void OnServerKey(byte[] key, string algorithm, string fingerprint, string text, bool[] accept);

	void OnServerBanner(string text);

	void OnServerClose(int code);

	void OnServerWindow(int channel, long size, int packetSize);
}
