/*
 * A sealed EdiWriter whose constructor forwards both arguments to the base, then calls
 * SetStandard(3).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class SegmentLevel3:EdiWriter
	{
		public SegmentLevel3(System.Object f, System.Object n) : base(f, n)
		{
			SetStandard(3);
		}
	}
}
