/*
 * Write-only Stream that collects bytes in an RBx buffer G and passes it to target jig through xt,
 * either once G holds 131072 bytes or more or on Flush. Close flushes, clears G and then calls xt
 * once more with it. Reading, seeking and setting the length throw RBi 508, and Length and
 * Position report 0.
 */
namespace talvoria
{
	internal sealed partial class Rwz : System.IO.Stream
	{
		internal Rwz(RfP target)
		{
			this.G = new RBx();
			jig = target;
		}

		public void WriteSingle(int value)
		{
			this.G.Y((byte)value);
			if (this.G.n() >= 131072)
			{
				Flush();
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The whole range is added before the size check, so G can pass 131072. For example, a
			// 200000-byte Write reaches jig in a single xt call.
			this.G.J(RHz.D(buffer, offset, count), count);
			if (this.G.n() >= 131072)
			{
				Flush();
			}
		}

		public override void Flush()
		{
			if (this.G.n() > 0)
			{
				jig.xt(this.G);
				// G is cleared only after xt, so jig receives the filled buffer.
				this.G.w();
			}
		}

		public override void Close()
		{
			Flush();
			this.G.w();
			jig.xt(this.G);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new RBi(508, "Not implemented");
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new RBi(508, "Not implemented");
		}

		public override void SetLength(long value)
		{
			throw new RBi(508, "Not implemented");
		}

		public override bool CanRead
		{ get{
			return false;
		} }

		public override bool CanSeek
		{ get{
			return false;
		} }

		public override bool CanWrite
		{ get{
			return true;
		} }

		public override long Length
		{ get{
			return 0L;
		} }

		public override long Position
		{ get{
			return 0L;
		}
			set{
		} }
	}
}
