/*
 * Holds one keyed item for RGA's F table: an identifier string (I(), "0" by default), a second
 * string and two integers.
 */
namespace talvoria
{
	internal sealed class RGD : RBk
	{
		private int O;
		private int B;
		private string y="0";
		private string x="";
		public RGD()
		{
			y="0";
			O=0;
			B=0;
		}
		public RGD(string c,string f,int j,int n)
		{
			y=c;
			x=f;
			O=j;
			B=n;
		}
		public string I()
		{
			return y;
		}
		public string o()
		{
			return x;
		}
		public int v()
		{
			return O;
		}
		public int L()
		{
			return B;
		}
	}
}
