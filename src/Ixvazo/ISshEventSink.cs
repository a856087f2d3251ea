namespace Ixvazo;

/// <summary>
/// Event sink of SshSessionWrapper; SshEventSinkBase gives every member an empty body.
/// </summary>
internal interface ISshEventSink
{
	void OnMessage(string id, int code, string text);

	void OnFlags(string id, int code, bool[] flags);

	void OnHostInfo(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result);

	void OnKeyOffer(string id, string path, string name, bool flag, int[] result);

	void OnKeyAccept(string id, string path, string name, bool flag, int[] result);

	void OnAlert(string id, int code, string text);

	void OnNotice(string id, int code, string text);

	void OnAlgorithms(string id, string path, string name, string target, int[] result);

	void OnPacketInfo(string id, string path, string name, int kind, int flags, int mode, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, string[] extensions, bool isDirectory, int[] result);

	void OnChannelData(string id, string path, string name, long offset, int length, int[] result);

	void OnChannelClose(string id, string path, string name, bool flag, int[] result);

	void OnChannelOpen(string id, string path, string name, string target, int flags, bool flag, int[] result);

	void OnChannelWindow(string id, string path, string name, long offset, bool flag, int[] result);

	void OnServerInfo(string id, string path, string name, int count, int[] kinds, long[] sizes, string[] owners, string[] groups, int[] permissions, long[] accessTimes, long[] createTimes, long[] modifyTimes, int[] uids, int[] gids, string[] linkTargets, int[] result);

	void OnAuthPrompt(string id, int code, string name, string text);

	void OnAuthResult(string id, string path, string name, int control, string[] targets, int[] result);

	void OnSessionReady(string id, string path, string name, int kind, long size, string owner, string group, int permissions, long accessTime, long createTime, long modifyTime, int uid, int gid, string linkTarget, bool isDirectory, int[] result);

	void OnClosed(string id, string text);

	void OnConfigure(string id, string user, string service, string method, string data, bool[] accept, bool[] partial, string[] available, string[] prompts, string message);
}
