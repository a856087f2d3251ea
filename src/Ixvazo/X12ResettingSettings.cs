/*
 * Applies ComponentType(0) at construction and again after each inherited ResetDefaults, so a
 * reset keeps it.
 */
namespace Ixvazo
{
	internal sealed class X12ResettingSettings:EdiTranslator
	{
		
		public X12ResettingSettings(object owner, object context):base(owner, context)
		{
			ComponentType(0);
		}
		
		public override void ResetDefaults()
		{
			base.ResetDefaults();
			ComponentType(0);
		}
	}
}
