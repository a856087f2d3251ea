namespace Ixvazo
{
	/// <summary>
	/// Reads the packed bytes of one coder input: the range of length bytes from offset in the
	/// archive file.
	/// </summary>
	internal sealed class BindingInStream : SubRangeStream
	{
		public BindingInStream(RandomAccessFile file, long offset, long length) : base(file, offset, length)
		{
		}

		/// <summary>
		/// True when this stream is the only reader of the file, so reads go on from the current
		/// file position instead of seeking to this range before each read.
		/// </summary>
		public void H(bool value)
		{
			SetDeferSeek(value);
		}
	}
}
