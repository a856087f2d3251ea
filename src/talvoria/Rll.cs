/*
 * Byte queue read one byte at a time. Append adds to E, and kQ returns the next byte or -1; P is
 * the index of the last byte returned, or -1 before any. Reading past the end clears E and resets
 * P, and Compact trims E through E.L and resets P.
 */
namespace talvoria
{
	internal sealed partial class Rll : RCC
	{
		public Rll()
		{
			E = new RBV();
			this.P = -1;
		}

		public void Append(byte[] data)
		{
			E.U(data);
		}

		public void Append(byte[] data, int offset, int count)
		{
			E.X(data, offset, count);
		}

		public void Compact()
		{
			if (this.P >= 0 && E.T() > 0)
			{
				E.L(0, this.P);
				this.P = -1;
			}
		}

		public override int kQ()
		{
			this.P++;
			if (this.P >= 0 && this.P < E.T())
			{
				return E.fB(this.P) & 255;
			}
			this.P = -1;
			E.B();
			return -1;
		}

		public override int kk()
		{
			if (this.P < 0)
			{
				return E.T();
			}
			// kk counts the unread bytes. With 5 bytes and P=1, 5-1-1 = 3 remain.
			return E.T() - this.P - 1;
		}

		public void Clear()
		{
			E.B();
			this.P = -1;
		}
	}
}
