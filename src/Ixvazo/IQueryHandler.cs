namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with message, error, presence, readiness, subscription, registration,
/// vCard, stream error, service discovery, IQ, stream end, connection, file transfer, data and
/// roster callbacks. IReplySender repeats several of these signatures, such as the vCard, stream
/// error, file transfer and data shapes, under other names.
/// </summary>
internal interface IQueryHandler : IBaseWriter2
{
	void OnMessage(string from, int type, string text);

	void OnError(int code, string text);

	void OnPresence(int status, string from);

	void OnReady();

	void OnSubscriptionRequest(int id, string from);

	void OnRegistered(int id, string name);

	/// <summary>
	/// Ten values, mostly strings, with an int type in the middle, so argument order must match
	/// exactly.
	/// </summary>
	void OnVCardReceived(string jid, string name, string nickname, string email, int type, string phone, string organization, string title, string url, string text);

	void OnStreamError(string from, string to, string condition, int code, string text);

	void OnServiceDiscovered(string jid, string name, bool[] features);

	void OnIqReceived(string id, string from, string to, string type, bool[] flags);

	void OnStreamEnd();

	void OnConnected(int code);

	/// <summary>
	/// size is a long while id is an int, and items and flags are separate arrays.
	/// </summary>
	void OnFileTransferred(int id, string from, string to, string name, string type, string[] items, string text, long size, bool[] flags);

	/// <summary>
	/// length is passed apart from data and offset is a long, so they need not match data.Length.
	/// </summary>
	void OnDataReceived(int id, string from, string name, long offset, int length, byte[] data, bool[] flags);

	void OnRosterUpdate(int index, string jid, string name, bool removed);
}
