namespace Ixvazo
{
	/// <summary>
	/// Receives the events of a ZipArchive4 (PGP) operation; ArchiveListenerBase gives no-op
	/// defaults.
	/// </summary>
	internal interface ArchiveListener
	{
		void ReportStatus(int code, string message);

		void ReportFiles(string name, string path, string[] files);

		void ReportBytes(long bytes, int percent, int total, bool[] cancel);

		void ReportEntry(string name, string value);

		void ReportItem(string name, string value, string detail);

		void ReportError(string message);

		void ReportWarning(string message, int code);
	}
}
