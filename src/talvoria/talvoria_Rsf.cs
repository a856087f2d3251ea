/*
 * Rsf passes 3 to Gi, and RsN sets e(2) and reapplies it after base.OF().
 */
namespace talvoria
{
	internal sealed class Rsf : iCf
	{
		public Rsf(object aa, object ab) : base(aa, ab)
		{
			this.Gi(3);
		}
	}
	internal sealed class RsN : iCP
	{
		public RsN(object x, object aa) : base(x, aa)
		{
			this.e(2);
		}
		public override void OF()
		{
			base.OF();
			this.e(2);
		}
	}
}
