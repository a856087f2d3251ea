/*
 * A sealed EdiComponent whose constructor forwards both arguments to the base, then calls
 * ApplyChanges(4).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class LoopLevel4:EdiComponent
	{
		public LoopLevel4(System.Object n, System.Object t) : base(n, t)
		{
			ApplyChanges(4);
		}
	}
}
