namespace Ixvazo;

/// <summary>
/// Declares warning, notice, progress, debug, item, list, lifecycle, state and reset callbacks.
/// These are the same as ICommandSender's, without OnCompleted.
/// </summary>
internal interface ILogSender
{
	void OnWarning(string text);

	void OnNotice(string text);

	void OnProgress(string name, string value, string text, bool done);

	void OnDebug(string text);

	void OnItemChanged(int index, string text);

	void OnListChanged(string name, string[] items);

	void OnClosed(string name);

	void OnOpened(string name);

	void OnLoaded(string name);

	void OnSaved(string name, string path);

	/// <summary>
	/// final comes after the old and new state strings.
	/// </summary>
	void OnStateChanged(string name, string oldState, string newState, bool final);

	void OnReset(string name, string reason);
}
