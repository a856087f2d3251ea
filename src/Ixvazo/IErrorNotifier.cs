namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with a detailed response callback and a percent-based progress callback.
/// </summary>
internal interface IErrorNotifier : IBaseWriter2
{
	void OnResponse(string text, int code, bool success, bool final, string detail);

	void OnProgress(int percent, string text);
}
