/*
 * Models one member of an RGw group. e() works out its final value list once and caches it. It
 * starts from a referenced sibling's list and adds the parent's values unless E is set, then the
 * local additions, and finally removes the exclusions. Y checks a candidate against the RGP rules
 * held in hwi.
 */
namespace talvoria
{
	using System;

	internal sealed class RGO : RBk
	{
		private RGw i;
		private int hwh;
		/// <summary>
		/// Identifier of a sibling in the same RGw, read by e() when it is greater than 0. RGw.L
		/// matches it against each sibling's hwh.
		/// </summary>
		private int j;
		private bool E=false;
		private RCi u=null;
		public RGw s()
		{
			return this.i;
		}
		public int R()
		{
			return hwh;
		}
		public int T()
		{
			return j;
		}
		public bool f()
		{
			return E;
		}
		public void K(RGw p)
		{
			this.i=p;
		}
		public void X(int p)
		{
			hwh=p;
		}
		public void f(int p)
		{
			j=p;
		}
		public void v(bool p)
		{
			E=p;
		}
		public void w(string p,bool r)
		{
			if(r)
			{
				V.Add(p);
			}
			else
			{
				Q.Add(p);
			}
		}
		public void n(string p)
		{
			o.Add(p);
		}
		public void J(RGP p)
		{
			hwi.Add(p);
		}
		public RCi w()
		{
			return hwi;
		}
		/// <summary>
		/// The result is cached in u, so values added through w or n after the first call are not
		/// reflected.
		/// </summary>
		public RCi e()
		{
			if(u==null)
			{
				u=new RCi();
				if(E&&this.i!=null)
				{
					// When E is set, the parent's own values go into the exclusion list o, so c
					// removes them from the result.
					L(o,this.i.f(),false);
				}
				if(j>0&&this.i!=null)
				{
					RGO p=this.i.L(j);
					if(p!=null)
					{
						L(u,p.e(),false);
					}
				}
				if(!E)
				{
					L(u,Q,true);
				}
				L(u,V,true);
				c(u,o);
			}
			return u;
		}
		public bool Y(string p,string r,int t,int x,int y)
		{
			if(hwi.T()==0)
			{
				return false;
			}
			for(int aa=0;aa<hwi.T();aa++)
			{
				RGP ab=(RGP)hwi.s(aa);
				// When g is 0, a rule matches on f and H. Otherwise it matches on A. Either way,
				// hwg and P must also match. An empty rule list gives false.
				if(ab.g==0)
				{
					if(ab.f.Equals(p)&&ab.H==t&&ab.hwg==x&&ab.P==y)
					{
						return true;
					}
				}
				else
				{
					if(ab.A.Equals(r)&&ab.hwg==x&&ab.P==y)
					{
						return true;
					}
				}
			}
			return false;
		}
		private void L(RCi p,RCi r,bool t)
		{
			if(t)
			{
				for(int x=0;x<r.T();x++)
				{
					string y=(string)r.s(x);
					if(RTm.c(y))
					{
						RTm.f(y,p);
					}
					else
					{
						p.Add(y);
					}
				}
			}
			else
			{
				for(int aa=0;aa<r.T();aa++)
				{
					string ab=(string)r.s(aa);
					p.Add(ab);
				}
			}
		}
		/// <summary>
		/// For each item of r, only the first equal entry in p is passed to p.ky before the inner
		/// loop stops.
		/// </summary>
		private void c(RCi p,RCi r)
		{
			for(int t=0;t<r.T();t++)
			{
				string x=(string)r.s(t);
				for(int y=0;y<p.T();y++)
				{
					if(x.Equals((string)p.s(y)))
					{
						p.ky(y);
						break;
					}
				}
			}
		}
		private RCi Q=new RCi();
		private RCi V=new RCi();
		private RCi o=new RCi();
		private RCi hwi=new RCi();
	}
}
