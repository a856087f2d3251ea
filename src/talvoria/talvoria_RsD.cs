/*
 * Thin subclasses that fix a number after base setup: RsD and RsA pass 0 to Gi, and Rsl sets e(1)
 * and reapplies it after OF.
 */
namespace talvoria
{
	internal sealed class RsD : iCf
	{
		public RsD(object aa, object ab) : base(aa, ab)
		{
			this.Gi(0);
		}
	}
	internal sealed class Rsl : iCP
	{
		public Rsl(object x, object aa) : base(x, aa)
		{
			this.e(1);
		}
		public override void OF()
		{
			base.OF();
			this.e(1);
		}
	}
	internal sealed class RsA : iCO
	{
		public RsA(object aa, object ab) : base(aa, ab)
		{
			this.Gi(0);
		}
	}
}
