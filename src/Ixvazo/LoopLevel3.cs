/*
 * A sealed EdiComponent whose constructor forwards both arguments to the base, then calls
 * ApplyChanges(3).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class LoopLevel3:EdiComponent
	{
		public LoopLevel3(System.Object n, System.Object t) : base(n, t)
		{
			ApplyChanges(3);
		}
	}
}
