/*
 * Supplies empty virtual text and metric handlers, so each subclass overrides only the calls it
 * needs.
 */
namespace Ixvazo
{
    internal abstract class ProcessorBase : IOffsetSender
    {
        public virtual void ProcessText(int code, string text)
        {
        }

        public virtual void ProcessMetric(long value, int count)
        {
        }

        protected ProcessorBase()
        {
        }
    }
}
