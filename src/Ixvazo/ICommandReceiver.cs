namespace Ixvazo;

/// <summary>
/// Has the same callbacks as ICommandSender under Raise-prefixed names, but replaces OnItemChanged
/// with WriteTokenCode, the signature ITraceSink declares, and has no completion callback.
/// </summary>
internal interface ICommandReceiver
{
	void RaiseWarning(string text);

	void RaiseNotice(string text);

	void RaiseProgress(string name, string value, string text, bool done);

	void RaiseDebug(string text);

	void WriteTokenCode(int code, string text);

	void RaiseListChanged(string name, string[] items);

	void RaiseClosed(string name);

	void RaiseOpened(string name);

	void RaiseLoaded(string name);

	void RaiseSaved(string name, string path);

	void RaiseStateChanged(string name, string oldState, string newState, bool final);

	void RaiseReset(string name, string reason);
}
