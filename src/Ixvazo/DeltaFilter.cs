/*
 * Applies a byte-wise delta transform in place: encoding replaces each byte with its difference
 * from the byte Distance positions earlier, and decoding adds that byte back. History carries the
 * last Distance bytes from one ReadBufferPart call to the next, so a stream split across buffers
 * is filtered as one stream; ResetBuffer zeroes it for a new stream.
 */
namespace Ixvazo
{

	internal sealed class DeltaFilter : IBufferStream
	{
		internal const int HistorySize = 256;

		internal int Distance = 1;
		internal byte[] History = new byte[HistorySize];

		private void ClearHistory()
		{
			for (int index = 0; index < HistorySize; index++)
			{
				History[index] = 0;
			}
		}

		public void ResetBuffer()
		{
			ClearHistory();
		}

		public int ReadBufferPart(byte[] buffer, int length, bool encoding)
		{
			if (encoding)
			{
				Encode(History, Distance, buffer, length);
			}
			else
			{
				Decode(History, Distance, buffer, length);
			}
			return length;
		}

		public byte[] ToBufferArray()
		{
			return new byte[] {(byte)(Distance - 1)};
		}

		public void WriteBufferArray(byte[] properties)
		{
			if (properties != null && properties.Length > 0)
			{
				// Distance is stored as the byte value plus one, so it spans 1 to 256 and fits
				// HistorySize; ToBufferArray writes it back the same way. Null or empty properties
				// keep the current Distance.
				Distance = (1 + properties[0]);
			}
		}

		private static void Encode(byte[] history, int distance, byte[] buffer, int length)
		{
			byte[] state = new byte[HistorySize];

			Copy(state, 0, history, 0, distance);

			int pos = 0;

			int index = 0;
			while (index < length)
			{
				pos = 0;
				for (; pos < distance && index < length; index++, pos++)
				{
					byte value = buffer[index];

					buffer[index] = (byte)(value - state[pos]);
					state[pos] = value;
				}
			}

			// The history is rotated so its oldest byte comes first, because the next call starts
			// at slot 0. With distance 4 after bytes b0..b5, pos ends at 2, state holds
			// b4,b5,b2,b3, and history becomes b2,b3,b4,b5, so the next byte b6 is paired with b2.
			if (pos == distance)
			{
				pos = 0;
			}
			Copy(history, 0, state, pos, distance - pos);
			Copy(history, distance - pos, state, 0, pos);
		}

		private static void Copy(byte[] target, int targetOffset, byte[] source, int sourceOffset, int count)
		{
			for (int index = 0; index < count; index++)
			{
				target[targetOffset + index] = source[sourceOffset + index];
			}
		}

		private static void Decode(byte[] history, int distance, byte[] buffer, int length)
		{
			byte[] state = new byte[HistorySize];
			int pos = 0;

			Copy(state, 0, history, 0, distance);

			int index = 0;
			while (index < length)
			{
				pos = 0;
				for (; pos < distance && index < length; index++, pos++)
				{
					state[pos] = buffer[index] = (byte)((state[pos] + buffer[index]) & 0xFF);
				}
			}

			if (pos == distance)
			{
				pos = 0;
			}
			Copy(history, 0, state, pos, distance - pos);
			Copy(history, distance - pos, state, 0, pos);
		}
	}

}
