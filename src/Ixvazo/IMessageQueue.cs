namespace Ixvazo;

/// <summary>
/// Declares void callbacks for requests, status and error codes, name and item updates, key/value
/// pairs, session starts with file metadata, messages, progress, flagged file chunks, warnings and
/// directional data blocks.
/// </summary>
internal interface IMessageQueue
{
	void OnRequestReceived(string method, string path, string host, string text);

	void OnStatusChanged(int code);

	void OnErrorReported(int code, string text);

	void OnNameChanged(string name, string value);

	void OnItemUpdated(int index, string name, string value);

	void OnKeyValueReceived(string key, string value);

	/// <summary>
	/// size is a long, while created and modified arrive as strings, so the implementer must parse
	/// them.
	/// </summary>
	void OnSessionStarted(string name, string path, long size, string created, string modified, string owner, string group, string permissions, bool isDirectory, bool isLink);

	void OnMessageReceived(string text);

	/// <summary>
	/// bytes and total are longs while percent is an int, so the callback receives a percentage
	/// value but does not compute it.
	/// </summary>
	void OnProgressChanged(int direction, long bytes, long total, int percent);

	void OnFileChunkReceived(byte[] data, string name, string type, string text, bool[] flags);

	void OnWarningReceived(string text);

	void OnCodeReceived(int code);

	void OnDataBlockReceived(int direction, long offset, int length, byte[] data);
}
