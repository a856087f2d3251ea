/*
 * Empty virtual IMessageSink callbacks, the ones MessageChannel's Forward methods call, so a
 * listener subclass overrides only the events it handles.
 */
namespace Ixvazo
{
    internal abstract class ResponseSinkBase : IMessageSink
    {
        public virtual void OnInfo(int code, string text)
        {

        }

        public virtual void OnRecord(string first, string second, string third, bool flag, string fourth, int number, string fifth)
        {

        }

        public virtual void OnBatch(string first, string second, string[] items)
        {

        }

        public virtual void OnDetail(string first, string second, string third, string fourth, string fifth, string sixth, string seventh, int firstNumber, int secondNumber)
        {

        }

        public virtual void OnClosed(string text)
        {

        }

        public virtual void OnSummary(string first, string second, string third, int firstNumber, string fourth, int secondNumber, string fifth, string sixth, string seventh, bool flag)
        {

        }

        /// <summary>
        /// Protected, so only subclasses can be created.
        /// </summary>
        protected ResponseSinkBase()
        {

        }
    }
}
