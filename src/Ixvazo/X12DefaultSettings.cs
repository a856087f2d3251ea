/*
 * Calls the inherited ApplyChanges(1) as soon as it is constructed.
 */
namespace Ixvazo
{
	internal sealed class X12DefaultSettings : EdiComponent
	{
		public X12DefaultSettings(object owner, object context) : base(owner, context)
		{
			ApplyChanges(1);
		}
	}
}
