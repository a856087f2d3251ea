/*
 * Typed list over RQQ whose s casts an entry of u to RYz.
 */
namespace talvoria
{
	internal sealed class Rjx : RQQ
	{
		public RYz s(int index)
		{
			return (RYz) this.u.s(index);
		}
	}
}
