/*
 * Component that applies changes with the value 5 when constructed.
 */
namespace Ixvazo
{
    internal sealed class MessageSender : EdiComponent
    {
        public MessageSender(object owner, object context) : base(owner, context) { ApplyChanges(5); }
    }
}
