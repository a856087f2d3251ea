/*
 * Declares void callbacks for connection info, status and error codes, renames, flag arrays,
 * key/value pairs, messages, range progress, completed transfers with file metadata, flagged data
 * blocks and directional buffers. HandltorleLixionInfo takes host, user, protocol, port, cipher
 * and text.
 */
namespace Ixvazo;

internal interface IColumnWriter
{
	void HandltorleLixionInfo(string host, string user, string protocol, int port, string cipher, string text);

	void OnStatusChanged(int code);

	void OnItemRenamed(int index, string name);

	void OnFlagsUpdated(int code, int count, bool[] flags);

	void OnKeyValueReceived(string key, string value);

	void OnMessageReceived(int code, string name, string text);

	/// <summary>
	/// bytes and total are longs while percent is an int. The signature does not say how percent is
	/// derived from the other two.
	/// </summary>
	void OnRangeReported(int direction, long bytes, long total, int percent);

	/// <summary>
	/// Twelve string, int, long and bool values are passed by position, so the argument order must
	/// match exactly, and the created and modified times arrive as strings.
	/// </summary>
	void OnTransferCompleted(string name, string path, string owner, string group, int mode, string created, string modified, long size, string permissions, bool isDirectory);

	void OnDataBlockReceived(byte[] data, string name, string type, string text, bool[] flags);

	void OnErrorReported(string text);

	void OnCodeReceived(int code);

	void OnBufferReceived(int direction, long offset, int length, byte[] data);
}
