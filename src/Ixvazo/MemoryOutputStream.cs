namespace Ixvazo
{
	/// <summary>
	/// A growable in-memory byte sink over a MemoryStream.
	/// </summary>
	internal sealed class MemoryOutputStream : ByteStream2
	{
		public MemoryOutputStream()
		{
		}

		public MemoryOutputStream(int capacity) : base(capacity)
		{
		}

		/// <summary>
		/// Number of bytes written so far.
		/// </summary>
		public long a()
		{
			return stream.Length;
		}

		public long Size()
		{
			return a();
		}

		/// <summary>
		/// A copy of the bytes written so far.
		/// </summary>
		public byte[] X()
		{
			return ToArray2();
		}

		public byte[] ToByteArray()
		{
			return X();
		}

		public byte[] GetBytes()
		{
			return X();
		}

		public byte[] ToArray()
		{
			return X();
		}

		/// <summary>
		/// Position is reset first, then the stream is emptied, so it can be written again.
		/// </summary>
		public void S()
		{
			stream.Position = 0L;
			stream.SetLength(0L);
		}
	}
}
