/*
 * Holds six values fixed at construction and only read afterwards: two characters and four
 * integers.
 */
namespace talvoria
{
	internal sealed class RGY : RBk
	{
		private char s=RGU.i;
		private char i=RGU.i;
		private int B=RGU.hwp;
		private int J=RGU.hwp;
		private int h=RGU.hwn;
		private int T=RGU.hwn;
		public RGY()
		{
			// The defaults are RGU.i ('\0') for the characters and 0, from RGU.hwp and RGU.hwn,
			// for the integers.
			this.s=RGU.i;
			this.i=RGU.i;
			B=RGU.hwp;
			J=RGU.hwp;
			h=RGU.hwn;
			T=RGU.hwn;
		}
		public RGY(char c,char f,int j,int o,int p,int r)
		{
			this.s=c;
			this.i=f;
			B=j;
			J=o;
			h=p;
			T=r;
		}
		public char X()
		{
			return this.s;
		}
		public char K()
		{
			return this.i;
		}
		public int I()
		{
			return B;
		}
		public int g()
		{
			return J;
		}
		public int D()
		{
			return h;
		}
		public int n()
		{
			return T;
		}
	}
}
