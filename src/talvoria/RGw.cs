/*
 * Names a value set. Raw values are kept in N, and f() builds the expanded list from them and
 * caches it in D. RGO members are attached through g, and L finds one by its R() number.
 */
namespace talvoria
{
	internal sealed class RGw : RBk
	{
		private string T;
		private RCi D=null;
		private RCi N=new RCi();
		private RCi C=new RCi();
		public RGw(string j)
		{
			T=j;
		}
		public string c()
		{
			return T;
		}
		public void M(string j)
		{
			this.N.Add(j);
			// Clearing the cache makes the next f() rebuild the list with this value included.
			this.D=null;
		}
		public RCi f()
		{
			if(this.D==null)
			{
				this.D=new RCi();
				for(int j=0;j<this.N.T();j++)
				{
					string n=(string)this.N.s(j);
					if(RTm.c(n))
					{
						RTm.f(n,this.D);
					}
					else
					{
						this.D.Add(n);
					}
				}
			}
			return this.D;
		}
		public void g(RGO j)
		{
			if(j!=null)
			{
				j.K(this);
				C.Add(j);
			}
		}
		public RCi X()
		{
			return C;
		}
		/// <summary>
		/// Returns the first member whose R() equals j, or null when none does.
		/// </summary>
		public RGO L(int j)
		{
			for(int n=0;n<C.T();n++)
			{
				RGO o=(RGO)C.s(n);
				if(o.R()==j)
				{
					return o;
				}
			}
			return null;
		}
	}
}
