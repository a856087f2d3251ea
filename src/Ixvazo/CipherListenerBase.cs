/*
 * Empty virtual IStatusWriter3 callbacks; subclasses override only the reports they need.
 */
namespace Ixvazo
{
	internal abstract class CipherListenerBase : IStatusWriter3
	{
		public virtual void ReportStage(int code, string message)
		{
		}

		public virtual void ReportProgress(long bytes, int percent)
		{
		}
	}
}
