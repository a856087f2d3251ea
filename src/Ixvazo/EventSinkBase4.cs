/*
 * Empty virtual IIdWriter callbacks, the kind ProtocolSession forwards to, so a subclass overrides
 * only those it needs.
 */
namespace Ixvazo
{
    internal abstract class EventSinkBase4 : IIdWriter
    {
        public virtual void OnNotice(int code, string text)
        {

        }

        public virtual void OnFault(int code, string text, string detail)
        {

        }

        public virtual void OnPayload(int code, string text)
        {

        }

        protected EventSinkBase4()
        {

        }
    }
}
