namespace Ixvazo;

/// <summary>
/// Declares void callbacks for status, warnings, timeouts, errors, logins, payloads, connections,
/// flagged records, notices, retries and directional blocks. OnConnect has the same parameters as
/// IPayloadSender.OnStatusDetails and IRowSender2.WriteRecord.
/// </summary>
internal interface IMailSender
{
	void OnStatus(int code, string text);

	void OnWarning(int code, string text);

	void OnTimeout(int seconds);

	void OnError(int code, string text);

	void OnLogin(string user, string text);

	void OnPayload(string name, byte[] data);

	void OnConnect(string host, string user, string protocol, string cipher, string text, bool secure);

	void OnRecord(byte[] data, string name, string type, string text, bool[] flags);

	void OnNotice(string text);

	void OnRetry(int attempt);

	void OnBlock(int direction, long offset, int length, byte[] data);
}
