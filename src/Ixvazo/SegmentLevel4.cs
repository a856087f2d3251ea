/*
 * A sealed EdiWriter whose constructor forwards both arguments to the base, then calls
 * SetStandard(4).
 */
using System;
namespace Ixvazo
{
	
	internal sealed class SegmentLevel4:EdiWriter
	{
		public SegmentLevel4(System.Object f, System.Object n) : base(f, n)
		{
			SetStandard(4);
		}
	}
}
