namespace Ixvazo;

/// <summary>
/// Declares one callback that receives an integer code with text.
/// </summary>
internal interface IHeaderWriter3
{
	void OnKeyEvent(int code, string text);
}
