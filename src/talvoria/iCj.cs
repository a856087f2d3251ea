/*
 * Subclass of iCf that only calls Gi(5) when constructed.
 */
namespace talvoria
{
	internal sealed class iCj : iCf
	{
		public iCj(object aa, object ab) : base(aa, ab)
		{
			Gi(5);
		}
	}
}
