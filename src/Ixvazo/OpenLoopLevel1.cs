/*
 * An EdiTranslator pinned to component type 1, set in the constructor and set again after
 * ResetDefaults restores the base defaults.
 */
using System;
namespace Ixvazo
{
	internal sealed class OpenLoopLevel1:EdiTranslator
	{
		public OpenLoopLevel1(System.Object listener, System.Object owner) : base(listener, owner)
		{
			this.ComponentType(1);
		}
		public override void ResetDefaults()
		{
			base.ResetDefaults();
			this.ComponentType(1);
		}
	}
}
