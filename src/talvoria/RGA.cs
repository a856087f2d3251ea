/*
 * Holds the definitions parsed from one definition file. A header string, a mode number and a
 * derived name are set from the file's first section. Five hashtables each hold one kind of parsed
 * item. A list holds the text entries. RGH fills an instance one line at a time, and callers then
 * read it back through the getters and lookups.
 */
namespace talvoria
{
	using System;
	using System.Collections;
	using System.Globalization;

	internal sealed class RGA : RBk
	{
		/// <summary>
		/// Mode read back by L(). It is 0 after construction, and K sets it to 0, 1 or 3.
		/// </summary>
		private int hwu;
		private string t;
		private string P="";
		private Hashtable hwv=new Hashtable();
		private Hashtable hww=new Hashtable();
		private Hashtable hwx=new Hashtable();
		private Hashtable F=new Hashtable();
		private Hashtable hwy=new Hashtable();
		private RCi hwz=new RCi();
		public RGA()
		{
			hwu=0;
		}
		public string B()
		{
			return this.P;
		}
		public void c(string j)
		{
			this.P=j;
		}
		public int L()
		{
			return hwu;
		}
		public void K(string j)
		{
			// Matching is case-insensitive. A code other than X, UN or TD leaves the current mode
			// unchanged.
			j=j.ToUpper(CultureInfo.InvariantCulture);
			if(j.Equals("X"))
			{
				hwu=0;
			}
			else if(j.Equals("UN"))
			{
				hwu=1;
			}
			else if(j.Equals("TD"))
			{
				hwu=3;
			}
		}
		public string Y()
		{
			return t;
		}
		/// <summary>
		/// RGH calls K before this method, so hwu already holds the file's mode here.
		/// </summary>
		public void f(string j)
		{
			string[] n=Rim.v(j,' ');
			if(n.Length>=2)
			{
				// With mode 0, only the first two characters of the second part are kept, so that
				// part needs at least two characters. For example, parts "AB" and "1234" give
				// "AB12" under mode 0 and "AB1234" under any other mode.
				t=n[0]+(hwu==0?n[1].Substring(0,2):n[1]);
			}
			else if(n.Length==1)
			{
				t=n[0];
			}
		}
		public Hashtable v()
		{
			return hwv;
		}
		public Hashtable K()
		{
			return hww;
		}
		public Hashtable h()
		{
			return hwx;
		}
		public Hashtable s()
		{
			return F;
		}
		public Hashtable M()
		{
			return hwy;
		}
		public RCi T()
		{
			return hwz;
		}
		/// <summary>
		/// Each add and lookup pair below works on one table. The adder passes RBR.D the table, the
		/// key from the item's own accessor, and the item. The lookup casts whatever RBR.K returns
		/// for that table and key.
		/// </summary>
		public void a(RTi j)
		{
			RBR.D(hwv,j.B(),j);
		}
		public RTi h(string j)
		{
			return(RTi)RBR.K(hwv,j);
		}
		public void U(RGz j)
		{
			RBR.D(hww,j.a(),j);
		}
		public RGz T(string j)
		{
			return(RGz)RBR.K(hww,j);
		}
		public void B(RGe j)
		{
			RBR.D(hwx,j.f(),j);
		}
		public RGe w(string j)
		{
			return(RGe)RBR.K(hwx,j);
		}
		public void p(RGD j)
		{
			RBR.D(F,j.I(),j);
		}
		public RGD X(string j)
		{
			return(RGD)RBR.K(F,j);
		}
		public void Y(RGw j)
		{
			RBR.D(hwy,j.c(),j);
		}
		public RGw D(string j)
		{
			return(RGw)RBR.K(hwy,j);
		}
		/// <summary>
		/// Text entries go into a list, not a keyed table, so their order of arrival is kept.
		/// </summary>
		public void q(RGQ j)
		{
			hwz.Add(j);
		}
	}
}
