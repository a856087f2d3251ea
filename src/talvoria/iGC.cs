/*
 * Wraps another RCD with a 64 KB buffer and refills it through the source's kP only once every
 * buffered byte has been used. The single-byte reads, the bulk reads and the v() availability
 * check all share the same count and position state. tS and tG pass straight through to the
 * source.
 */
using System;
namespace talvoria
{
	//buffered stream - more efficient than Java's BufferedInputStream, etc.
	sealed class iGC:RCD
	{
		private byte[] buffer = null;
		private RCD source;
		private int count;
		private int position;
		
		public iGC(RCD source)
		{
			buffer = new byte[65536];
			this.source = source;
		}
		
		public bool v()
		{
			if (this.position >= count)
			{
				count = source.kP(buffer);
				this.position = 0;
			}
			return (this.position < count);
		}
		
		public override int tS()
		{
			return source.tS();
		}
		
		public override int tm()
		{
			if (this.position >= count)
			{
				count = source.kP(buffer);
				this.position = 0;
			}
			if (count <= 0)
				return count;
			// Byte is unsigned, so data values are 0 to 255 and cannot be confused with the
			// non-positive end result returned above.
			int value = buffer[this.position++];
			return value;
		}
		
		public override int kP(byte[] target)
		{
			return EF(target, 0, target.Length);
		}
		
		public override int EF(byte[] target, int offset, int length)
		{
			// NOTE: returns -1 when eof before timeout
			int total = 0;
			while (total < length)
			{
				if (this.position >= count)
				{
					count = source.kP(buffer);
					this.position = 0;
				}
				// A non-positive refill ends the loop; bytes already copied are returned first,
				// and -1 is reported only when nothing was copied.
				if (count <= 0)
				{
					if (total != 0)
						return total;
					else
						return -1;
				}
				// Copies whichever is smaller, what remains buffered or what the caller still
				// wants; for example 100 buffered and 30 wanted copies 30.
				int chunk = System.Math.Min(count - this.position, length - total);
				RBH.Y(buffer, this.position, target, offset, chunk);
				this.position += chunk;
				offset += chunk;
				total += chunk;
			}
			return total;
		}
		
		public override void tG()
		{
			source.tG();
		}
	}
}
