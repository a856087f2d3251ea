namespace Ixvazo
{
	/// <summary>
	/// Pushback stream with X as the name of the range unread.
	/// </summary>
	internal sealed class PushbackStream2 : PushbackStream
	{
		internal PushbackStream2(ByteStream2 input, int size) : base(input, size)
		{
		}

		/// <summary>Pushes length bytes of b, from offset, back so they are read next.</summary>
		internal int X(byte[] b, int offset, int length)
		{
			return Unread(b, offset, length);
		}
	}
}
