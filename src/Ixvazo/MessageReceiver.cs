/*
 * Writer component that sets its standard to 5 when constructed.
 */
namespace Ixvazo
{
    internal sealed class MessageReceiver : EdiWriter
    {
        public MessageReceiver(object owner, object context) : base(owner, context)
        {
            SetStandard(5);
        }
    }
}
