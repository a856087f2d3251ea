namespace Ixvazo
{
	/// <summary>
	/// Receives the status messages a wrapped component reports.
	/// </summary>
	internal interface DetailListener
	{
		void ReportDetail(int code, string message);
	}
}
