/*
 * Typed list over RQQ whose Y casts an entry of u to RYG.
 */
namespace talvoria
{
	internal sealed class RjN : RQQ
	{
		public RYG Y(int index)
		{
			return (RYG) this.u.s(index);
		}
	}
}
