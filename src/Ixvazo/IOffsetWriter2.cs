namespace Ixvazo;

/// <summary>
/// Declares a coded text callback and a long length paired with a percent.
/// </summary>
internal interface IOffsetWriter2
{
	void OnHashText(int code, string text);

	void OnHashLength(long length, int percent);
}
