/*
 * Gives every ArchiveListener callback an empty virtual body, so a subclass overrides only the
 * reports it wants.
 */
namespace Ixvazo
{
	internal abstract class ArchiveListenerBase : ArchiveListener
	{
		public virtual void ReportStatus(int code, string message)
		{
		}

		public virtual void ReportFiles(string name, string path, string[] files)
		{
		}

		/// <summary>
		/// Leaving this empty leaves the cancel array untouched for the caller.
		/// </summary>
		public virtual void ReportBytes(long bytes, int percent, int total, bool[] cancel)
		{
		}

		public virtual void ReportEntry(string name, string value)
		{
		}

		public virtual void ReportItem(string name, string value, string detail)
		{
		}

		public virtual void ReportError(string message)
		{
		}

		public virtual void ReportWarning(string message, int code)
		{
		}
	}
}
