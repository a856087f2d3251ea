using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Writes to another stream through a write buffer; Flush and Close pass the buffered bytes on,
	/// and closing it closes the target.
	/// </summary>
	internal class BufferedStream : ByteStream2
	{
		internal BufferedStream(ByteStream2 target) : base(new System.IO.BufferedStream((Stream)target))
		{
		}

		internal BufferedStream(ByteStream2 target, int bufferSize) : base(new System.IO.BufferedStream((Stream)target, bufferSize))
		{
		}
	}
}
