/*
 * Walks the children of one RGV node. P is the current child index, hwe counts uses of that child,
 * and hwd links to the parent cursor. z() opens a cursor on the current child, and Af() returns to
 * the parent. f(iCN) decides whether an incoming item fits at or near the current position. AX()
 * moves past the current child to the next eligible one.
 */
namespace talvoria
{
	using System;

	internal sealed class RGf : RBk
	{
		private RGV hwc;
		private RGf hwd;
		private int P;
		private int hwe;
		public RGf()
		{
			hwd=null;
			hwc=null;
			this.P=0;
			hwe=0;
		}
		public RGf(RGf j,RGV n)
		{
			hwd=j;
			hwc=n;
			this.P=0;
			hwe=0;
		}
		public RGf(RGf j,RGV n,int p)
		{
			hwd=j;
			hwc=n;
			this.P=p;
			hwe=0;
		}
		public void D(RGf j,RGV n,int p)
		{
			hwd=j;
			hwc=n;
			this.P=p;
			hwe=0;
		}
		/// <summary>
		/// Moving to the next child always clears the use count. The result is false once P has
		/// passed the last child.
		/// </summary>
		public bool f()
		{
			this.P++;
			hwe=0;
			return(this.P<hwc.X());
		}
		public bool X()
		{
			return(hwc.L()==2);
		}
		public bool c()
		{
			return(hwc.L()==3);
		}
		/// <summary>
		/// The accessors below check the index first, so an out-of-range P yields "", 0, -1, false
		/// or null instead of throwing.
		/// </summary>
		public string o()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.c(this.P).Od());
			}
			return"";
		}
		public bool I()
		{
			return(this.P>=0&&this.P<hwc.X()&&hwc.c(this.P).D());
		}
		public int U()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.c(this.P).c());
			}
			return 0;
		}
		public int D()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.c(this.P).p());
			}
			return 0;
		}
		public int L()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.c(this.P).v());
			}
			return-1;
		}
		public bool D(string j)
		{
			return(o().Equals(j));
		}
		public string J()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.g(this.P).q());
			}
			return"";
		}
		public string q()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return(hwc.T(this.P).q());
			}
			return"";
		}
		public bool h()
		{
			return(this.P>=0&&this.P<hwc.X()&&hwc.f(this.P));
		}
		public bool s()
		{
			return(this.P>=0&&this.P<hwc.X()&&hwc.h(this.P));
		}
		public RTk w()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return hwc.B(this.P);
			}
			return null;
		}
		public RTk Y()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return hwc.B(this.P);
			}
			return null;
		}
		public bool R()
		{
			return(this.P>=0&&this.P<hwc.X()&&!hwc.c(this.P).B());
		}
		public void v()
		{
			hwe++;
		}
		public int M()
		{
			return hwe;
		}
		public void Y(RRl j,int n,string p,int r,int t)
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				hwc.c(this.P).o(j,hwe,n,p,r,t);
			}
		}
		public void L(RRl j,int n,iCN p)
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				RGV r=hwc.c(this.P);
				if(!r.B()&&hwe<=0)
				{
					// This is reported only while the current child is not B() and has not yet
					// been used. A null p passes null and default values.
					r.a(j,n,p!=null?p.f():null,p!=null?p.AJ(0):default,p!=null?p.Ap(0):default);
				}
			}
		}
		public RGf z()
		{
			if(this.P>=0&&this.P<hwc.X())
			{
				return new RGf(this,hwc.c(this.P),0);
			}
			return null;
		}
		public RGf Af()
		{
			return hwd;
		}
		/// <summary>
		/// A kind 3 node stops moving once its current child has been used. In other cases, a child
		/// whose v() is -1 moves to the next child that is not D(). Any other child moves to the
		/// next child that is not D() and has a greater v().
		/// </summary>
		public bool AX()
		{
			if(hwe>0&&hwc.L()==3)
			{
				return false;
			}
			hwe=0;
			if(this.P<0||this.P>=hwc.X())
			{
				return false;
			}
			RGV j=hwc.c(this.P);
			int n=j.v();
			for(int p=this.P+1;p<hwc.X();p++)
			{
				j=hwc.c(p);
				if(!j.D())
				{
					if(n==-1)
					{
						this.P=p;
						return true;
					}
					else if(j.v()>n)
					{
						this.P=p;
						return true;
					}
				}
			}
			return false;
		}
		public bool f(iCN j)
		{
			if(this.P<0||this.P>=hwc.X())
			{
				return false;
			}
			if(hwe>0&&hwc.L()==3)
			{
				return false;
			}
			if(!this.D(j.D()))
			{
				return false;
			}
			// The repeat limit applies to the first child of a kind 2 node, or when s() holds.
			// With U() = 2 and M() = 2, the item is refused.
			if((hwc.L()==2&&this.P==0)||this.s())
			{
				if(this.U()>0&&M()>=this.U())
				{
					return false;
				}
			}
			int n=L();
			if(n!=-1)
			{
				int p=B(this,n,j);
				if(p>=0)
				{
					this.P=p;
					return true;
				}
				else
				{
					// If no sibling in the group fits but an ancestor cursor does, the item is
					// refused here so the ancestor can take it.
					for(RGf r=hwd;r!=null;r=r.hwd)
					{
						if(B(r,n,j)>=0)
						{
							return false;
						}
					}
					return this.D(j.D());
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the current index if its score is 0. Otherwise it scans forward, then backward,
		/// through siblings that share the current group number, and returns the first with the
		/// same name and a score of 0. D() children are skipped, and the first child outside the
		/// group ends that direction. It returns -1 when nothing fits.
		/// </summary>
		private static int B(RGf j,int n,iCN p)
		{
			if(j.P<0||j.P>=j.hwc.X())
			{
				return-1;
			}
			if(!j.D(p.D()))
			{
				return-1;
			}
			if(j.s(j.P,p)==0)
			{
				return j.P;
			}
			int r=j.L();
			for(int t=j.P+1;t<j.hwc.X();t++)
			{
				RGV x=j.hwc.c(t);
				if(!x.D())
				{
					if(x.v()!=r)
					{
						break;
					}
					else if(x.Od().Equals(p.D())&&j.s(t,p)==0)
					{
						return t;
					}
				}
			}
			for(int y=j.P-1;y>=0;y--)
			{
				RGV aa=j.hwc.c(y);
				if(!aa.D())
				{
					if(aa.v()!=r)
					{
						break;
					}
					else if(aa.Od().Equals(p.D())&&j.s(y,p)==0)
					{
						return y;
					}
				}
			}
			return-1;
		}
		private int s(int j,iCN n)
		{
			RGV p=hwc.c(j);
			RGx r=new RGx();
			RTk t=null;
			// A kind 2 child is scored by its first entry and a kind 1 child by itself. Other
			// kinds get 10000, which B never treats as a match.
			if(p.L()==2)
			{
				t=((RGT)(object)p).B(0);
			}
			else if(p.L()==1)
			{
				t=(RTk)(object)p;
			}
			if(t!=null)
			{
				n.s(t,(RRl)r);
				return r.U();
			}
			return 10000;
		}
	}
}
