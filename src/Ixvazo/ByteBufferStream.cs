namespace Ixvazo
{
	/// <summary>
	/// Growable in-memory buffer. Writes go after the existing data, and reads consume from the front.
	/// </summary>
	internal sealed class ByteBufferStream : ByteStream2
	{
		public ByteBufferStream(byte[] b)
		{
			buffer = b;
		}

		internal int readPosition;

		internal byte[] buffer;

		public byte[] GetBuffer()
		{
			return buffer;
		}

		public override void kG(byte[] b)
		{
			bJ(b, 0, b.Length);
		}

		public override void bJ(byte[] b, int c, int d)
		{
			// The array grows to exactly the needed size, keeping its existing contents; new
			// bytes go after the existing data, so unread bytes are kept.
			int end = buffer.Length;
			byte[] grown = new byte[d + end];
			SystemUtils.CopyElements(buffer, 0, grown, 0, end);
			SystemUtils.CopyElements(b, c, grown, end, d);
			buffer = grown;
		}

		public override int ReadByte()
		{
			// Once more than 64 KiB has been consumed, the read prefix is dropped so the buffer
			// does not grow without bound.
			if (readPosition > 65536)
			{
				byte[] unread = new byte[buffer.Length - readPosition];
				SystemUtils.CopyElements(buffer, readPosition, unread, 0, buffer.Length - readPosition);
				buffer = unread;
				readPosition = 0;
			}
			if (readPosition >= buffer.Length)
			{
				return -1;
			}
			return buffer[readPosition++] & 0xFF;
		}

		public override int qk(byte[] b)
		{
			return Read(b, 0, b.Length);
		}

		public override int Read(byte[] b, int c, int d)
		{
			int bytesRead = 0;
			int nextByte = -1;
			for (; bytesRead < d; bytesRead++)
			{
				nextByte = ReadByte();
				if (nextByte == -1)
				{
					break;
				}
				// A null destination skips the bytes while still counting them.
				if (b != null)
				{
					b[c + bytesRead] = (byte) nextByte;
				}
			}
			return bytesRead;
		}
	}
}
