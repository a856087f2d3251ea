/*
 * Subclass of iCO that only calls Gi(5) when constructed.
 */
namespace talvoria
{
	internal sealed class iCH : iCO
	{
		public iCH(object aa, object ab) : base(aa, ab)
		{
			Gi(5);
		}
	}
}
