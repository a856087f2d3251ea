/*
 * An EdiTranslator pinned to component type 2, set in the constructor and set again after
 * ResetDefaults restores the base defaults.
 */
using System;
namespace Ixvazo
{
	internal sealed class OpenLoopLevel2:EdiTranslator
	{
		public OpenLoopLevel2(System.Object listener, System.Object owner) : base(listener, owner)
		{
			this.ComponentType(2);
		}
		public override void ResetDefaults()
		{
			base.ResetDefaults();
			this.ComponentType(2);
		}
	}
}
