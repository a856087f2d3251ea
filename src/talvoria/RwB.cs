/*
 * Read-only Stream that pulls data from source jif into an RBx queue T and serves it through a
 * 131072-byte buffer f. N is the next byte to serve and D the count of valid bytes. Fill refills f
 * from T and asks jif.xF for more only when T is empty; D left at 0 marks the end of data. Flush,
 * Seek, SetLength and Write throw RBi 508, and Length and Position report 0.
 */
using System.IO;

namespace talvoria
{
	internal sealed partial class RwB : System.IO.Stream
	{
		internal RwB(RfP source)
		{
			T = new RBx();
			f = new byte[131072];
			this.N = 0;
			this.D = 0;
			jif = source;
		}

		public int ReadSingle()
		{
			int value = -1;
			if (this.N >= this.D)
			{
				// With the buffer used up, one Fill is tried. If D is still 0 afterward, the
				// source gave nothing and -1 is returned.
				Fill();
				if (this.D == 0)
				{
					return value;
				}
			}
			value = f[this.N++] & 255;
			return value;
		}

		/// <summary>
		/// One byte is read first so that a source at its end returns 0, as the usual Stream
		/// contract requires.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = ReadSingle();
			if (read == -1)
			{
				return 0;
			}
			buffer[offset] = (byte)read;
			read = 1;
			count--;
			int chunk = 0;
			while (count > 0)
			{
				if (this.N >= this.D)
				{
					Fill();
					if (this.D == 0)
					{
						// After the first byte, running dry ends Read early with the bytes copied
						// so far.
						return read;
					}
				}
				// chunk is what count still needs or what f still holds, whichever is less. For
				// example, count=10 with D-N=4 copies 4 and then refills for the rest.
				chunk = count < this.D - this.N ? count : this.D - this.N;
				RwY.M(f, this.N, buffer, read + offset, chunk);
				count -= chunk;
				this.N += chunk;
				read += chunk;
			}
			return read;
		}

		public int GetLength()
		{
			return 0;
		}

		public override void Flush()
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

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new RBi(508, "Not implemented");
		}

		public override bool CanRead
		{ get{
			return true;
		} }

		public override bool CanSeek
		{ get{
			return false;
		} }

		public override bool CanWrite
		{ get{
			return false;
		} }

		public override long Length
		{ get{
			return GetLength();
		} }

		public override long Position
		{ get{
			return 0L;
		}
			set{
		} }

		internal void Fill()
		{
			this.N = 0;
			this.D = 0;
			// jif is asked for data only when T holds nothing, so data left in T from a large
			// delivery is served first.
			if (T.n() <= 0)
			{
				jif.xF(T);
			}
			if (T.n() > 0)
			{
				this.D = T.n();
				// At most one buffer's worth is copied per Fill, and GX is given the count copied.
				if (this.D >= 131072)
				{
					this.D = 131072;
				}
				RwY.M(T.X(), 0, f, 0, this.D);
				T.GX(this.D);
			}
		}
	}
}
