namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with message, four-part error and percent progress callbacks.
/// </summary>
internal interface IStatusNotifier : IBaseWriter2
{
	void OnMessage(string text);

	void OnError(int code, string text, string source, string detail);

	void OnProgress(int percent, string text);
}
