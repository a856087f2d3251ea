/*
 * Thin subclasses: RsP and Rse pass 4 to Gi, while RsO sets e(3) and reapplies it after base.OF().
 */
namespace talvoria
{
	internal sealed class RsP : iCf
	{
		public RsP(object aa, object ab) : base(aa, ab)
		{
			this.Gi(4);
		}
	}
	internal sealed class RsO : iCP
	{
		public RsO(object x, object aa) : base(x, aa)
		{
			this.e(3);
		}
		public override void OF()
		{
			base.OF();
			this.e(3);
		}
	}
	internal sealed class Rse : iCO
	{
		public Rse(object aa, object ab) : base(aa, ab)
		{
			this.Gi(4);
		}
	}
}
