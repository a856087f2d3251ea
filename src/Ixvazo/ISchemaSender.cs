namespace Ixvazo;

/// <summary>
/// Declares void callbacks for start and completion codes, warnings, flagged packets, name
/// resolution, failures, progress, detailed responses, parsed records, flagged data, notices and
/// directional byte blocks. OnStart and OnComplete both take one int, so only the method chosen
/// tells them apart.
/// </summary>
internal interface ISchemaSender
{
	void OnStart(int code);

	void OnWarning(int code, string text);

	void OnPacketReceived(int code, int count, bool[] flags);

	void OnNameResolved(string name, string value);

	void OnFailure(int code, string name, string text);

	void OnProgress(int direction, long bytes, long total, int percent);

	/// <summary>
	/// Ten values with port and mode as ints and size as a long, so argument order must match
	/// exactly.
	/// </summary>
	void OnResponse(string host, string user, string path, int port, string type, long size, int mode, string owner, string group, bool isDirectory);

	void OnRecordParsed(string name, string path, string owner, string group, int mode, int size, string modified);

	void OnDataReceived(byte[] data, string name, string type, string text, bool[] flags);

	void OnNotice(string text);

	void OnComplete(int code);

	void OnBytesReceived(int direction, long offset, int length, byte[] data);
}
