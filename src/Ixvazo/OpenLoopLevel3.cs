/*
 * An EdiTranslator pinned to component type 3, set in the constructor and set again after
 * ResetDefaults restores the base defaults.
 */
using System;
namespace Ixvazo
{
	internal sealed class OpenLoopLevel3:EdiTranslator
	{
		public OpenLoopLevel3(System.Object listener, System.Object owner) : base(listener, owner)
		{
			this.ComponentType(3);
		}
		public override void ResetDefaults()
		{
			base.ResetDefaults();
			this.ComponentType(3);
		}
	}
}
