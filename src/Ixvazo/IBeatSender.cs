namespace Ixvazo;

/// <summary>
/// Declares one callback that receives an integer code with text.
/// </summary>
internal interface IBeatSender
{
	void OnEvent(int code, string text);
}
