/*
 * Selects standard 1 through SetStandard during construction.
 */
namespace Ixvazo
{
	internal sealed class X12FlexibleSettings : EdiWriter
	{
		public X12FlexibleSettings(object owner, object context):base(owner, context)
		{
			SetStandard(1);
		}
	}
}
