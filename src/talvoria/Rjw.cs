/*
 * Typed list over RQQ whose f casts an entry of u to RYk.
 */
namespace talvoria
{
	internal sealed class Rjw : RQQ
	{
		public RYk f(int index)
		{
			return (RYk) this.u.s(index);
		}
	}
}
