/*
 * Base for element classes; HasNonEmptyComponent returns false unless a subclass overrides it.
 */
namespace Ixvazo
{
	internal class X12FieldBase : ElementLookup
	{
		public override bool HasNonEmptyComponent(string componentName)
		{
			return false;
		}
		public X12FieldBase()
		{
        }
	}
}
