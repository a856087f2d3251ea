/*
 * Holds a constructor-set integer returned by c(), and a boolean flag that f() reads and q() sets.
 */
namespace talvoria
{
	sealed class iGB
	{
		internal int U;
		internal bool s;
		
		internal iGB(int version)
		{
			U = version;
		}
		
		public int c()
		{
			return U;
		}
		
		public bool f()
		{
			return this.s;
		}
		
		public void q(bool value)
		{
			this.s = value;
		}
	}
}
