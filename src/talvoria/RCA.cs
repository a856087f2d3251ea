/*
 * An in-memory stream whose ToString decodes every byte written so far with the encoding from
 * RHz.M().
 */
using System.Text;
namespace talvoria{
internal sealed class RCA:RCD
{
	internal RCA()
	{
	}
	public override string ToString()
	{
		byte[] data=L();
		return RHz.M().GetString(data, 0, data.Length);
	}
}
}
