/*
 * Base for byte-driven decoders. ReadInto buffers all input and calls ProcessInput each time the
 * byte count a subclass set through SetRemainingCount is available; a count of 0 means done.
 */
namespace Ixvazo {
	internal class StreamDecoder
	{
		private int remaining;
		private int offset;
		private TextBuffer buffer = new TextBuffer();

		public StreamDecoder()
		{
			this.Reset();
		}

		public bool IsComplete()
		{
			return remaining == 0;
		}

		public void Reset()
		{
			buffer.Clear();
			remaining = 0;
			offset = 0;
		}

		public int GetRemainingCount()
		{
			return remaining;
		}

		public void SetRemainingCount(int count)
		{
			remaining = count;
		}

		public int ReadInto(byte[] data, int start, int length)
		{
			int position = start;
			buffer.AppendRange(data, start, length);

			while ((remaining > 0) && (length > 0))
			{
				int available = buffer.GetLength() - offset;

				if (remaining <= available)
				{
					// Counts how many new input bytes this step used. With 2 bytes buffered
					// earlier, 5 new and a request of 3, it gives 5+3+0-7 = 1.
					int consumed = length + remaining + offset - buffer.GetLength();
					position += consumed;
					length -= consumed;

					int count = remaining;
					ProcessInput(buffer.GetBuffer(), offset, count);
					offset += count;
				}
				else
				{
					position += length;
					length = 0;
					break;
				}
			}

			return position - start;
		}

		public virtual void ProcessInput(byte[] data, int start, int length)
		{
		}
	}
}
