/*
 * A sealed EdiComponent whose constructor forwards both arguments to the base, then calls
 * ApplyChanges(0).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class LoopLevel0:EdiComponent
	{
		public LoopLevel0(System.Object n, System.Object t) : base(n, t)
		{
			ApplyChanges(0);
		}
	}
}
