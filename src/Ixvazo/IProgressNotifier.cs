namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with record saves, updates with a deleted flag, request completions with
/// success and partial flags, and coded messages.
/// </summary>
internal interface IProgressNotifier : IBaseWriter2
{
	void OnRecordSaved(string id, string name, string value, string type, string text);

	void OnRecordUpdated(string id, bool deleted, string name, string value, long size, string text);

	void OnRequestCompleted(string id, string name, bool success, bool partial, string status, string type, string value, string text);

	void OnMessage(int code, string text);
}
