/*
 * Holds one text entry from a TEXT section. Its integer fields default to -1, except the kind L,
 * which defaults to 0.
 */
namespace talvoria
{
	internal sealed class RGQ : RBk
	{
		private int L=0;
		private string P="";
		private int hxa=-1;
		private int B=-1;
		private int F=-1;
		private string t="";
		private int hxb=-1;
		private int V=-1;
		private string hxc="";
		private string d="";
		private string S="";
		private int u=-1;
		private string k="";
		public RGQ()
		{
			L=0;
			hxa=-1;
			B=-1;
			F=-1;
			hxb=-1;
			V=-1;
			u=-1;
		}
		public int U()
		{
			return L;
		}
		public string T()
		{
			return this.P;
		}
		public int p()
		{
			return hxa;
		}
		public int v()
		{
			return B;
		}
		public int s()
		{
			return F;
		}
		public string q()
		{
			return t;
		}
		public int Y()
		{
			return hxb;
		}
		public int h()
		{
			return V;
		}
		public string mU()
		{
			return hxc;
		}
		public string mm()
		{
			return d;
		}
		public string mT()
		{
			return S;
		}
		public int ml()
		{
			return u;
		}
		public string mE()
		{
			return this.k;
		}
		public void h(int c)
		{
			L=c;
		}
		public void e(string c)
		{
			this.P=c;
		}
		public void v(int c)
		{
			hxa=c;
		}
		public void D(int c)
		{
			B=c;
		}
		public void a(int c)
		{
			F=c;
		}
		public void M(string c)
		{
			t=c;
		}
		public void T(int c)
		{
			hxb=c;
		}
		public void n(int c)
		{
			V=c;
		}
		public void J(string c)
		{
			hxc=c;
		}
		public void U(string c)
		{
			d=c;
		}
		public void p(string c)
		{
			S=c;
		}
		public void q(int c)
		{
			u=c;
		}
		public void f(string c)
		{
			this.k=c;
		}
		internal string mb()
		{
			return"";
		}
		/// <summary>
		/// L picks the section name by index, so only 0 to 3 are valid, and any other value throws
		/// IndexOutOfRangeException. For example, L = 2 and k = "A1" give "COMS A1".
		/// </summary>
		public string mk()
		{
			string c="";
			string[] j=new string[]{"SETS","SEGS","COMS","ELMS"};
			c+=j[L];
			c=c+" "+this.k;
			return c;
		}
	}
}
