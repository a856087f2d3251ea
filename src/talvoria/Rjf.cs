/*
 * Typed list over RQQ whose c casts an entry of u to RYs.
 */
namespace talvoria
{
	internal sealed class Rjf : RQQ
	{
		public RYs c(int index)
		{
			return (RYs) this.u.s(index);
		}
	}
}
