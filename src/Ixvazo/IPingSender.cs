namespace Ixvazo;

/// <summary>
/// Declares one status callback that takes an integer code with text.
/// </summary>
internal interface IPingSender
{
	void OnStatus(int code, string text);
}
