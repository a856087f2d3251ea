/*
 * Thin iCO subclass whose constructor passes 3 to Gi.
 */
namespace talvoria
{
	internal sealed class Rsw : iCO
	{
		public Rsw(object aa, object ab) : base(aa, ab)
		{
			this.Gi(3);
		}
	}
}
