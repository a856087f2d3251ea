/*
 * Describes one folder: its coders (P), bind pairs (L) linking coder outputs to inputs, packed
 * input indices (B), output sizes (J), optional CRC (c, V) and the files it holds (O). K, h, e and
 * X answer questions about that coder graph during parsing; f checks coder ids against one
 * constant.
 */
namespace talvoria
{
	internal sealed class RjP
	{
		internal RQj O = new RQj();
		internal RQY J = new RQY();
		internal Rji P = new Rji();
		internal RjR L = new RjR();
		internal Rjf t = new Rjf();
		internal Rjs i = new Rjs();
		internal int Q;
		internal Rjw kvn = new Rjw();
		internal bool c;
		internal int V;
		internal RQj B = new RQj();
		internal int K()
		{
			int total = 0;
			for (int coderIndex = 0; coderIndex < this.P.a(); coderIndex++)
			{
				total += this.P.L(coderIndex).l;
			}
			return total;
		}

		internal int h(int inIndex)
		{
			for (int pairIndex = 0; pairIndex < this.L.a(); pairIndex++)
			{
				if (this.L.T(pairIndex).H == inIndex)
				{
					return pairIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// The unpack size is the size of the last output not bound by any pair, scanning from the
		/// end.
		/// </summary>
		internal long X()
		{
			if (this.J.Y())
			{
				return 0L;
			}
			for (int outIndex = this.J.a() - 1; outIndex >= 0; outIndex--)
			{
				if (this.e(outIndex) < 0)
				{
					return this.J.L(outIndex);
				}
			}
			return 0L;
		}

		internal int e(int outIndex)
		{
			for (int pairIndex = 0; pairIndex < this.L.a(); pairIndex++)
			{
				if (this.L.T(pairIndex).f == outIndex)
				{
					return pairIndex;
				}
			}
			return -1;
		}

		internal bool f()
		{
			if (this.P != null && this.P.a() > 0)
			{
				for (int count = this.P.a(), coderIndex = 0; coderIndex < count; coderIndex++)
				{
					if (this.P.L(coderIndex).U == 116459265L)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
