/*
 * Subclass of iCP that sets e(4) when built and again after each base OF().
 */
namespace talvoria
{
	internal sealed class iCY : iCP
	{
		public iCY(object x, object aa) : base(x, aa)
		{
			e(4);
		}

		public override void OF()
		{
			base.OF();
			e(4);
		}
	}
}
