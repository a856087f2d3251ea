/*
 * Translator that keeps its component type at 4 after construction and after every reset.
 */
namespace Ixvazo
{
    internal sealed class ResettableClient : EdiTranslator
    {
        public ResettableClient(object owner, object context)
            : base(owner, context)
        { this.ComponentType(4); }

        public override void ResetDefaults()
        {
            // The base reset runs first, so its defaults cannot overwrite the type set next.
            base.ResetDefaults();
            this.ComponentType(4);
        }
    }
}
