/*
 * Describes one simple data element as an RsQ kind. It holds a type code, a minimum and maximum
 * length, and an optional list of allowed values, each of which may carry a description. U checks
 * a value against the list. Gu compares two instances field by field. rZ writes the settings as an
 * "sde" node.
 */
namespace talvoria
{
	using System;
	using System.Collections;

	internal sealed class RGN : RsQ
	{
		private int D;
		private RCi k;
		private Hashtable hwf;
		private int N;
		/// <summary>
		/// Maximum length, returned by rj. The value -1 is restored by c.
		/// </summary>
		private int t=-1;
		public RGN()
		{
		}
		/// <summary>
		/// Resets every local setting and hands j to the base through U, so a reused instance keeps
		/// no values from earlier use.
		/// </summary>
		public void c(string j)
		{
			base.K();
			base.U(j);
			if(this.k!=null)
			{
				this.k.Clear();
			}
			this.D=0;
			this.N=0;
			t=-1;
			if(hwf!=null)
			{
				hwf.Clear();
			}
		}
		/// <summary>
		/// Kind code 1. Gu relies on it before casting the other object to RGN.
		/// </summary>
		public override int rH()
		{
			return 1;
		}
		public override int rj()
		{
			return t;
		}
		public void X(int j)
		{
			t=j;
		}
		public int L()
		{
			return this.N;
		}
		public void h(int j)
		{
			this.N=j;
		}
		public int J()
		{
			return this.D;
		}
		public void I(int j)
		{
			this.D=j;
		}
		public void f(RCi j)
		{
			this.k=j;
		}
		public void n(Hashtable j)
		{
			hwf=j;
		}
		public void K(string j)
		{
			if(this.k==null)
			{
				this.k=new RCi();
			}
			this.k.Add(j);
		}
		/// <summary>
		/// Every value is added to the list, but a description is stored only when p is non-empty.
		/// For such a value, o later gives whatever RBR.K finds.
		/// </summary>
		public void L(string j,string p)
		{
			if(hwf==null)
			{
				hwf=new Hashtable();
			}
			K(j);
			if(p!=null&&p.Length>0)
			{
				RBR.D(hwf,j,p);
			}
		}
		public string o(string j)
		{
			// With no table, or when RBR.o reports nothing positive, a description lookup gives
			// "".
			if(hwf!=null&&RBR.o(hwf)>0)
			{
				return(string)RBR.K(hwf,j);
			}
			else
			{
				return"";
			}
		}
		public string K()
		{
			return g(',');
		}
		public string g(char j)
		{
			if(this.k!=null)
			{
				RCU p=new RCU();
				for(int r=0;r<this.k.T();r++)
				{
					p.bO((string)this.k.s(r)).bO(j);
				}
				return p.p();
			}
			else
			{
				return"";
			}
		}
		public bool q()
		{
			return(this.k!=null&&this.k.T()>0);
		}
		public bool U(string j)
		{
			if(base.L()&&Rim.q(j))
			{
				return true;
			}
			else
			{
				return(!q()||!(this.k.IndexOf(j)<0));
			}
		}
		public void q(string j)
		{
			if(Rim.q(j))
			{
				return;
			}
			// The '\0' separator here is the same one rZ passes to g for the "enum" attribute.
			string[] p=Rim.v(j,'\0');
			for(int r=p.Length,x=0;x<r;x++)
			{
				K(p[x]);
			}
		}
		public override bool Gu(RsQ j)
		{
			if(j.rH()!=1)
			{
				return false;
			}
			if(!base.Gu(j))
			{
				return false;
			}
			RGN p=(RGN)(object)j;
			RCi r=this.k;
			RCi x=p.k;
			// A null list and an empty list both count as zero values here, so they compare equal.
			if(this.D==p.D&&this.N==p.N&&t==p.t)
			{
				// The allowed values are compared one by one, in order.
				int count=r!=null?r.T():0;
				if(count!=(x!=null?x.T():0))
				{
					return false;
				}
				for(int i=0;i<count;i++)
				{
					if(!object.Equals(r.s(i),x.s(i)))
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		public override iNB rZ()
		{
			RCi j=new RCi();
			// The labels show how the getters map: type is J(), minLen is L() and maxLen is rj().
			// The name and occurrence values come from base members.
			j.Add(iHf.L("name",v()));
			j.Add(iHf.s("type",J()));
			j.Add(iHf.s("minLen",L()));
			j.Add(iHf.s("maxLen",rj()));
			j.Add(iHf.s("minOccurs",f()));
			j.Add(iHf.s("maxOccurs",X()));
			j.Add(iHf.L("enum",g('\0')));
			return iHf.a("sde",j,"");
		}
	}
}
