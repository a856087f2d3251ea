/*
 * Implements IErrorSink with virtual methods that do nothing, so a subclass overrides only the
 * reports it needs and ignores the rest.
 */
namespace Ixvazo
{
	/// <remarks>A generic (abstract) listener class whose callbacks do nothing.</remarks>
	internal abstract class NullListenerBase : IErrorSink
	{
		public virtual void ReportError(int index, string label)
		{
		}

		public virtual void ReportWarning(int index, string oid, string label)
		{
		}

		public virtual void ReportDetail(string algorithm, string oid, string label, string hash)
		{
		}

		public virtual void ReportPayload(string algorithm, string oid, string label, byte[] hash)
		{
		}
	}
}
