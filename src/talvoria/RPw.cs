/*
 * Buffered reader over another RCD stream that can push bytes back in front of unread data. Reads
 * are served from a 4096-byte buffer refilled from the source, and L prepends bytes so the next
 * reads return them first.
 */
namespace talvoria
{
	internal sealed class RPw : RCD
	{
		private int position;
		private int count;
		private RCD inner; //Stream
		private const int BufferSize = 4096;
		private byte[] buffer = new byte[4096];

		public RPw(RCD source)
		{
			this.inner = source;
		}
		/// <summary>
		/// Buffered unread bytes plus what the source reports, never below zero.
		/// </summary>
		public override int tS()
		{
			int available = this.count - this.position + this.inner.tS();
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}
		/// <summary>
		/// Returns a short count when the source ends after some bytes, and -1 only when no bytes
		/// were read.
		/// </summary>
		public override int EF(byte[] target, int offset, int length)
		{
			int total = 0;
			while (total < length)
			{
				if (this.position >= this.count)
				{
					this.Fill();
					if (this.count == 0)
					{
						if (total != 0)
						{
							return total;
						}
						return -1;
					}
				}
				int chunk = length - total;
				if (this.count - this.position < chunk)
				{
					chunk = this.count - this.position;
				}
				RBH.Y(this.buffer, this.position, target, offset, chunk);
				this.position += chunk;
				offset += chunk;
				total += chunk;
			}
			return total;
		}
		public override int kP(byte[] target)
		{
			return this.EF(target, 0, target.Length);
		}
		/// <summary>
		/// Unlike EF, end of data raises IOException rather than returning -1.
		/// </summary>
		public override int tm()
		{
			if (this.position >= this.count)
			{
				this.Fill();
				if (this.count == 0)
				{
					throw new System.IO.IOException("No more data.");
				}
			}
			return this.buffer[this.position++] & 0xFF;
		}
		public override void tG()
		{
			this.inner.tG();
		}
		/// <summary>
		/// Unread bytes follow the pushed data in a new buffer at least 4096 long. For example, 10
		/// bytes pushed with 100 unread gives count 110 in a 4096-byte buffer.
		/// </summary>
		public void L(byte[] data)
		{
			int length = data.Length + this.count - this.position;
			byte[] merged = new byte[length > RPw.BufferSize ? length : RPw.BufferSize];
			RBH.Y(data, 0, merged, 0, data.Length);
			RBH.Y(this.buffer, this.position, merged, data.Length, this.count - this.position);
			this.buffer = merged;
			this.position = 0;
			this.count = length;
		}
		/// <summary>
		/// Reads at most 4096 bytes even after L enlarged the buffer, and a negative count is
		/// treated as empty.
		/// </summary>
		private void Fill()
		{
			this.position = this.count = 0;
			this.count = this.inner.EF(this.buffer, this.position, RPw.BufferSize);
			if (this.count < 0)
			{
				this.count = 0;
			}
		}
	}
}
