/*
 * Static shortcuts that encode text to bytes and decode bytes to text with a named encoding, both
 * passed on to RHz.
 */
namespace talvoria{
internal sealed class RCe
{
	public static byte[] s(string text,string encoding)
	{
		return RHz.Id(text,encoding);
	}
	public static string e(byte[] data,string encoding)
	{
		return RHz.IN(data,encoding);
	}
}
}
