/*
 * Builds a group of RTs and nested RGj items, with a mode h that defaults to RGU.hwo.
 */
namespace talvoria
{
	internal sealed class RGj : RTR
	{
		private int h=RGU.hwo;
		private RCi hxd=new RCi();
		public RGj()
		{
			this.s(1);
		}
		public int L()
		{
			return h;
		}
		public void v(int c)
		{
			h=c;
		}
		public RCi J()
		{
			return hxd;
		}
		public void M(RTs c)
		{
			hxd.Add(c);
		}
		public void U(RGj c)
		{
			hxd.Add(c);
		}
		/// <summary>
		/// This only acts when there are at least two items and the first is an RTs. That item is
		/// flagged, and its B() is copied through the inherited h when this group has none.
		/// </summary>
		public void K()
		{
			if(hxd.T()>1)
			{
				object c=hxd.s(0);
				if(c is RTs)
				{
					((RTs)c).s(true);
					if(this.B().Length==0)
					{
						h(((RTs)c).B());
					}
				}
			}
		}
	}
}
