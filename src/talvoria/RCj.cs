using System.IO;
namespace talvoria{
internal sealed class RCj:RCD
{
	/// <summary>
	/// Reads straight from the given array; the stream cannot grow, so writes past its end fail.
	/// </summary>
	internal RCj(byte[] data):base(new MemoryStream(data))
	{
	}
	internal RCj(byte[] data,int offset,int count):base(new MemoryStream(data, offset, count))
	{
	}
}
}
