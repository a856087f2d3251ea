namespace Ixvazo;

/// <summary>
/// Declares warning, notice, progress, debug, list, lifecycle, state and reset callbacks, plus
/// OnCompleted. ILogSender declares the same set without OnCompleted, so an implementer of this
/// interface has the same methods ILogSender requires.
/// </summary>
internal interface ICommandSender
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

	void OnStateChanged(string name, string oldState, string newState, bool final);

	void OnReset(string name, string reason);

	void OnCompleted(string text);
}
