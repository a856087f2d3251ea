/*
 * Holds one keyed item for RGA's hwx table, where f() supplies the key. It has three ordered
 * lists: RGl items, RTG items and strings.
 */
namespace talvoria
{
	internal sealed class RGe : RBk
	{
		private string t="";
		private RCi hwj=new RCi();
		private RCi E=new RCi();
		private RCi hwk=new RCi();
		public RGe()
		{
		}
		public RGe(string c)
		{
			t=c;
		}
		public string f()
		{
			return t;
		}
		public void M(string c)
		{
			t=c;
		}
		public RCi B()
		{
			return hwj;
		}
		public RCi o()
		{
			return E;
		}
		public RCi I()
		{
			return hwk;
		}
		public void D(RGl c)
		{
			hwj.Add(c);
		}
		public void L(RTG c)
		{
			E.Add(c);
		}
		public void e(string c)
		{
			hwk.Add(c);
		}
	}
}
