/*
 * A sealed EdiWriter whose constructor forwards both arguments to the base, then calls
 * SetStandard(0).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class SegmentLevel0:EdiWriter
	{
		public SegmentLevel0(System.Object f, System.Object n) : base(f, n)
		{
			SetStandard(0);
		}
	}
}
