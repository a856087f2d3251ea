/*
 * Empty IPairWriter implementation; subclasses override only the pair callbacks they need, and the
 * rest do nothing.
 */
namespace Ixvazo
{
	internal abstract class ProgressListenerBase : IPairWriter
	{
		public virtual void WritePairCode(int reason, string lastSegmentName)
		{
			return ;
		}

		public virtual void WritePairValue(long lng, int reason)
		{
      // do nothing
		}

    protected ProgressListenerBase()
		{
		}
	}
}
