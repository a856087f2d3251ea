namespace Ixvazo;

/// <summary>
/// Declares a stage callback and a byte-count progress callback with a percent.
/// </summary>
internal interface IStatusWriter3
{
	void ReportStage(int stage, string text);

	void ReportProgress(long bytes, int percent);
}
