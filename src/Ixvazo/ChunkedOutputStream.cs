/*
 * Passes each write to the filter as non-final data, then on Close sends an empty final block and,
 * if requested, flushes the filter's output.
 */
namespace Ixvazo
{
	internal sealed class ChunkedOutputStream : ByteStream2
	{
		public ChunkedOutputStream(SmimeMessageFilter filter, bool flushOnFinish)
		{
			this.filter = filter;
			this.flushOnFinish = flushOnFinish;
		}

		public override void WriteByte(int value)
		{
			this.Write(new byte[]
			{
				(byte)value
			}, 0, 1);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.filter.WriteData(buffer, offset, count, false);
		}

		public override void Close()
		{
			// The final flag goes on a zero-length call, so it is sent before any flush.
			this.filter.WriteData(SecurityProvider.EmptyBytes, 0, 0, true);
			if (this.flushOnFinish)
			{
				this.filter.FlushOutput();
			}
		}

		private SmimeMessageFilter filter;

		private bool flushOnFinish;
	}
}
