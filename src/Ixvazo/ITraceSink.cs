namespace Ixvazo;

/// <summary>
/// Declares one callback that receives a token code with text.
/// </summary>
internal interface ITraceSink
{
	void WriteTokenCode(int code, string text);
}
