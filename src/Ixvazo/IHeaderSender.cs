namespace Ixvazo;

/// <summary>
/// Declares void callbacks for opened connections, codes, errors, flag arrays, value and entry
/// changes, completed requests, progress, saved records, loaded items, flagged data, messages,
/// state changes and directional block writes. The last one has the same direction, offset, length
/// and data shape that IColumnWriter and IMessageQueue end with.
/// </summary>
internal interface IHeaderSender
{
	void OnConnectionOpened(string host, string user, bool secure, string text, int port);

	void OnCodeReceived(int code);

	void OnErrorReported(int code, string text);

	void OnFlagsUpdated(int code, int count, bool[] flags);

	void OnValueChanged(string name, string value);

	void OnEntryAdded(int index, string name, string value);

	/// <summary>
	/// success is the last argument, after path, code, length, type and text.
	/// </summary>
	void OnRequestCompleted(string path, int code, int length, string type, string text, bool success);

	void OnProgressUpdated(int direction, long bytes, long total, int percent);

	/// <summary>
	/// This passes permissions before size, while IColumnWriter.OnTransferCompleted passes size
	/// before permissions. Take care when forwarding between them.
	/// </summary>
	void OnRecordSaved(string name, string path, string owner, string group, int mode, string created, string modified, string permissions, long size, bool isDirectory);

	/// <summary>
	/// size is an int here, unlike the long sizes in OnRecordSaved.
	/// </summary>
	void OnItemLoaded(string name, string path, string type, bool isDirectory, int mode, int size);

	void OnDataReceived(byte[] data, string name, string type, string text, bool[] flags);

	void OnMessageReceived(string text);

	void OnStateChanged(int state);

	void OnBlockWritten(int direction, long offset, int length, byte[] data);
}
