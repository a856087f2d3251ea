/*
 * Holds one RGl item for RGe. B defaults to 1, hws and hwt to -1, and the rest to zero.
 */
namespace talvoria
{
	internal sealed class RGl : RBk
	{
		private int r;
		private char J;
		private int q;
		private int B;
		private int hws;
		private int hwt;
		private string hwr="";
		public RGl()
		{
			q=0;
			B=1;
			hws=-1;
			hwt=-1;
			r=0;
			J='\0';
		}
		public int v()
		{
			return r;
		}
		/// <summary>
		/// The character is stored as its code, so v('M') makes v() return 77.
		/// </summary>
		public void v(char f)
		{
			r=f;
		}
		public char e()
		{
			return J;
		}
		public void e(char f)
		{
			J=f;
		}
		public string w()
		{
			return hwr;
		}
		public void w(string f)
		{
			hwr=f;
		}
		public int c()
		{
			return q;
		}
		public void c(int f)
		{
			q=f;
		}
		public int D()
		{
			return hws;
		}
		public void D(int f)
		{
			hws=f;
		}
		public int R()
		{
			return hwt;
		}
		public void R(int f)
		{
			hwt=f;
		}
		public int o()
		{
			return B;
		}
		public void o(int f)
		{
			B=f;
		}
	}
}
