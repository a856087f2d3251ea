namespace Ixvazo
{
	/// <summary>
	/// Decodes a wrapped stream. Bytes that are not a dot at the start of a line pass through
	/// unchanged, and a line starts after each '\n'.
	/// </summary>
	internal sealed class DotUnstuffStream : ByteStream2
	{
		private const byte Dot = (byte) ('.');
		private const byte NewLine = (byte) ('\n');
		/// <summary>
		/// position indexes the next unread byte in buffer, and available counts the unread bytes
		/// from there.
		/// </summary>
		private int position;
		private int available;
		internal ByteStream2 innerStream;
		private byte[] buffer = new byte[0];
		/// <summary>
		/// Starts true so that a dot at the very first byte is treated as starting a line.
		/// </summary>
		private bool atLineStart = true;

		/// <summary>
		/// Creates an instance with the specified decorated stream.
		/// </summary>
		/// <param name="stream"> the data input stream </param>
		internal DotUnstuffStream(ByteStream2 stream)
		{
			innerStream = stream;
		}

		/// <summary>
		/// Returns the next byte of decoded data. Returns -1 if the end of the
		/// underlying stream has been reached prior to calling this method.
		/// </summary>
		/// <returns> the next byte of decoded data </returns>
		public override int ReadByte()
		{
			byte[] single = new byte[1];
			return (Read(single, 0, 1) == -1) ? -1 : (single[0] & 0xFF);
		}

		/// <summary>
		/// Reads decoded data into an array of bytes and returns the actual
		/// number of bytes read.
		/// </summary>
		public override int Read(byte[] target, int offset, int count)
		{
			// Refills only when the request is larger than what is left. Leftover bytes move to
			// the front of a new buffer sized to count, and then the inner stream fills the rest.
			if (count > available)
			{
				byte[] previous = buffer;
				buffer = new byte[count];
				SystemUtils.CopyElements(previous, position, buffer, 0, available);
				int read = innerStream.Read(buffer, available, count - available);

				// A -1 from the inner stream is passed on only when no leftover bytes remain.
				// Otherwise the leftover bytes are still returned.
				if (read == -1)
				{
					if (available == 0)
					{
						return -1;
					}
				}
				else
				{
					available += read;
				}
				position = 0;
			}

			// end marks the limit of valid data, so bytes past it in a partly filled buffer are
			// never copied out.
			int written = 0, end = position + available;
			while (written < count && position < end)
			{
				if (buffer[position] == Dot && atLineStart)
				{
					target[offset + written++] = Dot;
					atLineStart = false;
				}
				else
				{
					atLineStart = buffer[position] == NewLine;
					target[offset + written++] = buffer[position++];
				}
			}

			// Carries any unread bytes over to the next call.
			available = end - position;
			return written;
		}

		/// <summary>
		/// Flushes the underlying stream.
		/// </summary>
		public override void Flush()
		{
			innerStream.Flush();
		}
	}
}
