/*
 * Base for packets whose body is streamed rather than held whole. It acts as a byte source (EZ,
 * VE) over the 131072-byte buffer jha, which the subclass refills in QF, and as a byte sink (ui,
 * VQ) into the same buffer, which the subclass drains in Qt when Ql runs. Reads from the
 * underlying source go through a(), which respects the remaining length and follows new-format
 * partial length headers. Writes to the target go through I(), which emits the packet header once
 * and then passes bytes straight on or splits them into partial-length chunks, and ux finishes a
 * write by flushing and emitting the last chunk.
 */
namespace talvoria
{
	internal abstract class RNm: RNT, RfO, Rfe
	{
		/// <summary>
		/// Bytes left in the current body chunk; -1 means unbounded, and Y turns every negative
		/// length into -1.
		/// </summary>
		private int remainingLength;
		private bool partial;
		private RfO source;
		private bool headerPending;
		private Rfe target;
		/// <summary>
		/// jhb is the read position and N the count of valid bytes in jha; a read needs jhb below
		/// N, and writes append at N.
		/// </summary>
		protected internal int jhb;
		protected internal int N;
		public abstract int QC();
 		protected internal abstract void QF();
 		protected internal abstract void Qt();
		protected internal byte[] jha = new byte[131072];
		private RBx partialBuffer = new RBx();
		public RNm()
		{
			this.remainingLength = 0;
			this.partial = false;
			this.source = null;
			this.headerPending = true;
			this.target = null;
			this.jhb = 0;
			this.N = 0;
			this.partialBuffer.w();
		}
		public override bool QN()
		{
			return true;
		}
		public void Y(int length)
		{
			if (length < 0)
			{
				length = -1;
			}
			this.remainingLength = length;
		}
		public void B(bool value)
		{
			this.partial = value;
		}
		public void s(RfO input)
		{
			this.source = input;
		}
		public void J(Rfe output)
		{
			this.target = output;
		}
		protected internal int K()
		{
			return this.remainingLength;
		}
		protected internal bool q()
		{
			return this.partial;
		}
		protected internal bool s()
		{
			return this.source != null;
		}
		protected internal bool U()
		{
			return this.target != null;
		}
		protected internal RfO h()
		{
			return this.source;
		}
		public int Ej()
		{
			return 1;
		}
		/// <summary>
		/// Returns the next byte as 0 to 255, or -1 when QF leaves N at 0.
		/// </summary>
		public int EZ()
		{
			int value = -1;
			if (this.jhb >= this.N)
			{
				this.QF();
				if (this.N == 0)
				{
					return value;
				}
			}
			value = (int)this.jha[this.jhb++] & 255;
			return value;
		}
		/// <summary>
		/// The first byte comes through EZ and the rest are copied in runs of what is left in jha,
		/// refilling through QF; returns -1 only if no byte at all came, otherwise the count
		/// copied, which falls short of count at end of data.
		/// </summary>
		public int VE(byte[] buffer, int count)
		{
			int total = this.EZ();
			if (total == -1)
			{
				return total;
			}
			buffer[0] = (byte)total;
			total = 1;
			count--;
			int chunk = 0;
			while (count > 0)
			{
				if (this.jhb >= this.N)
				{
					this.QF();
					if (this.N == 0)
					{
						return total;
					}
				}
				chunk = ((count < this.N - this.jhb) ? count : (this.N - this.jhb));
				RwY.M(this.jha, this.jhb, buffer, total, chunk);
				count -= chunk;
				this.jhb += chunk;
				total += chunk;
			}
			return total;
		}
		public void I()
		{
			this.jhb = 0;
		}
		/// <summary>
		/// When jha is full, Ql runs before more bytes are copied in at N.
		/// </summary>
		public void VQ(byte[] data, int count)
		{
			int offset = 0;
			while (count > 0)
			{
				if (this.N >= 131072)
				{
					this.Ql();
				}
				int chunk = RwY.II(count, 131072 - this.N);
				RwY.M(data, offset, this.jha, this.N, chunk);
				this.N += chunk;
				offset += chunk;
				count -= chunk;
			}
		}
		public void ui(int value)
		{
			if (this.N >= 131072)
			{
				this.Ql();
			}
			this.jha[this.N++] = (byte)(value & 255);
		}
		public void Ql()
		{
			this.Qt();
			this.target.Ql();
		}
		public void ux(bool closeTarget)
		{
			this.Ql();
			this.QW();
			if (this.partialBuffer.n() > 0)
			{
				RBx lengthBuffer = new RBx();
				RNT.a(lengthBuffer, this.partialBuffer.n(), false);
				this.target.VQ(lengthBuffer.X(), lengthBuffer.n());
				this.target.VQ(this.partialBuffer.X(), this.partialBuffer.n());
				this.partialBuffer.w();
			}
			if (closeTarget)
			{
				this.target.ux(closeTarget);
			}
		}
		/// <summary>
		/// Reads from source into buffer, capped by the remaining length unless it is -1. A
		/// new-format partial body first consumes length headers until it finds a non-empty chunk,
		/// and when a read empties the chunk the next header is read at once. Returns -1 when the
		/// cap is zero or the source ends. Example: remaining 10 and count 4096 read at most 10
		/// bytes, then read the next chunk header.
		/// </summary>
		protected internal int a(byte[] buffer, int count)
		{
			int read = -1;
			if (this.source == null)
			{
				throw new RBi(105, RwY.It(105));
			}
			while (this.q() && this.K() == 0)
			{
				this.ReadPartialLength();
			}
			if (this.K() >= 0)
			{
				count = RwY.II(count, this.K());
			}
			if (count <= 0)
			{
				return read;
			}
			read = this.source.VE(buffer, count);
			if (read < 0)
			{
				return read;
			}
			if (this.K() >= 0)
			{
				this.Y(this.K() - read);
				if (this.K() == 0)
				{
					this.ReadPartialLength();
				}
			}
			return read;
		}
		protected internal virtual void QW()
		{
		}
		/// <summary>
		/// The first call writes the tag byte and the body prefix from Y() and g(). In new format
		/// these and the data collect in partialBuffer, and chunks are sent only while more than
		/// 131072 bytes are waiting, so the last chunk is left for ux to send with its final
		/// length. Example: 300000 buffered bytes send two 131072-byte chunks and keep 37856.
		/// </summary>
		protected internal void I(byte[] data, int length)
		{
			if (this.headerPending)
			{
				RBx header = new RBx();
				this.WriteHeader(header);
				this.target.VQ(header.X(), header.n());
				this.partialBuffer.w();
				if (base.U())
				{
					this.partialBuffer.J(this.Y(), this.g());
				}
				else
				{
					this.target.VQ(this.Y(), this.g());
				}
				this.headerPending = false;
			}
			if (base.U())
			{
				this.partialBuffer.J(data, length);
				while (this.partialBuffer.n() > 131072)
				{
					RBx lengthBuffer = new RBx();
					RNT.a(lengthBuffer, 131072, true);
					this.target.VQ(lengthBuffer.X(), lengthBuffer.n());
					this.target.VQ(this.partialBuffer.X(), 131072);
					this.partialBuffer.GX(131072);
				}
				return;
			}
			this.target.VQ(data, length);
		}
		/// <summary>
		/// Acts only for a new-format partial body with a source: reads the length byte, then as
		/// many more bytes as RNT.X reports, and sets the new remaining length and whether another
		/// partial chunk follows; end of source throws RBi 105.
		/// </summary>
		private void ReadPartialLength()
		{
			if (!base.U() || !this.q() || !this.s())
			{
				return;
			}
			byte[] header = new byte[5];
			int value = 0;
			value = this.source.EZ();
			if (value < 0)
			{
				throw new RBi(105, RwY.It(105));
			}
			header[0] = (byte)value;
			int lengthBytes = RNT.X(header, base.U(), true);
			for (int index = 0; index < lengthBytes; index++)
			{
				value = this.source.EZ();
				if (value < 0)
				{
					throw new RBi(105, RwY.It(105));
				}
				header[index + 1] = (byte)value;
			}
			int length = RNT.X(header, base.U(), false);
			this.Y(length);
			this.B(RNT.mU(header[0]));
		}
		/// <summary>
		/// New format is 128|64|type, so type 11 gives 203; old format is 128 with the type in bits
		/// 2 to 5 and length type 3, so type 11 gives 175, with no length bytes after it.
		/// </summary>
		private void WriteHeader(RBx output)
		{
			int tag = 128;
			if (base.U())
			{
				tag |= 64;
				tag |= (base.K() & 63);
				output.Y((byte)(tag & 255));
				return;
			}
			tag |= (base.K() & 15) << 2;
			tag |= 3;
			output.Y((byte)(tag & 255));
		}
	}
}
