using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Reads another stream through a read buffer; closing it closes the source.
	/// </summary>
	internal class DecodingStream : ByteStream2
	{
		internal DecodingStream(ByteStream2 source) : base(new System.IO.BufferedStream((Stream)source))
		{
		}

		internal DecodingStream(ByteStream2 source, int bufferSize) : base(new System.IO.BufferedStream((Stream)source, bufferSize))
		{
		}
	}
}
