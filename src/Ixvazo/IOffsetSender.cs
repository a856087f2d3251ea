namespace Ixvazo;

/// <summary>
/// Declares a coded text callback and a long value paired with a percent.
/// </summary>
internal interface IOffsetSender
{
	void ProcessText(int code, string text);

	void ProcessMetric(long value, int percent);
}
