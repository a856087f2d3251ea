/*
 * An in-memory stream buffer whose contents can be measured, read back, or cleared by setting both
 * position and length to zero.
 */
namespace talvoria{
internal sealed class RCQ:RCD
{
	public long c()
	{
		return A.Length;
	}
	public byte[] X()
	{
		return L();
	}
	public void h()
	{
		A.Position=0;
		A.SetLength(0);
	}
}
}
