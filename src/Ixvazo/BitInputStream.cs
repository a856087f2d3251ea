namespace Ixvazo
{
	/// <summary>
	/// Byte input of a bzip2 decoder, read from the bit reader that the inflate stream fills.
	/// When the reader is empty the inflate stream is asked for more input once; if none comes,
	/// code 130 tells the decoder to wait for more input.
	/// </summary>
	internal sealed class BitInputStream : ByteStream2
	{
		private BitReader reader;
		private Bzip2InflateStream source;

		internal BitInputStream(BitReader bitReader, Bzip2InflateStream inflateStream) : base()
		{
			reader = bitReader;
			source = inflateStream;
		}

		public override int ReadByte()
		{
			int value = reader.ReadBits(8);
			if (value == -1)
			{
				source.TryFill();
				value = reader.ReadBits(8);
				if (value == -1)
				{
					throw new PgpException(130, "Unexpected end of compressed data.");
				}
			}
			return value & 255;
		}

		public override int ReadRange(byte[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				buffer[offset + i] = (byte)ReadByte();
			}
			return count;
		}

		public override int GetRemaining()
		{
			return reader.BytesRemaining();
		}

		/// <summary>The input belongs to the inflate stream, so closing leaves it open.</summary>
		public override void Close()
		{
		}
	}
}
