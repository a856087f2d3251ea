/*
 * Fills a whole array, or the half-open range from start to end, with one value.
 */
namespace talvoria{
internal sealed class RCO
{
	public static void U<T>(T[] array, T value)
	{
		for(int i=0;i<array.Length;i++)
		{
			array[i]=value;
		}
		return;
	}
	internal static void v<T>(T[] array,int start,int end,T value)
	{
		for(int j=start;j<end;j++)
		{
			array[j]=value;
		}
	}
}
}
