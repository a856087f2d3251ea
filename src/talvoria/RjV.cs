/*
 * Typed list over RQQ whose U casts an entry of u to RYC.
 */
namespace talvoria
{
	internal sealed class RjV : RQQ
	{
		public RYC U(int index)
		{
			return (RYC) this.u.s(index);
		}
	}
}
