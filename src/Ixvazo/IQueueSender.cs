namespace Ixvazo;

/// <summary>
/// Declares a coded message callback and a byte-count progress callback with a percent.
/// </summary>
internal interface IQueueSender
{
	void OnMessage(int code, string text);

	void OnProgress(long bytes, int percent);
}
