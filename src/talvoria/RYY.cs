/*
 * Splits one continuous stream of written bytes into consecutive entries. f.O lists the entry
 * indices in order. BeginEntry looks the entry up in t, takes its size u as A and gets a per-entry
 * stream T from kwv.uC; EndEntry hands c's value to kwv.uF and advances J. Write sends each chunk,
 * capped at what the entry still needs, to T, to c and to kwv.OF. SkipEmptyEntries opens and
 * closes zero-size entries at once. x counts bytes in the current entry and kww counts bytes
 * overall.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class RYY : System.IO.Stream, RYz
	{
		public RYY(RjP header, RQz entries, RjB writer)
		{
			c = new lz();
			kwv = writer;
			f = header;
			t = entries;
		}

		public void s(int value)
		{
			// F is false between entries, so the first byte after an entry ends first skips
			// zero-size entries and then opens the next one.
			if (!F)
			{
				SkipEmptyEntries();
				BeginEntry();
			}
			if (T != null)
			{
				T.PC(value);
			}
			c.q((byte)value);
			x++;
			kww++;
			// An entry closes as soon as x reaches its size A, so the next byte lands in the
			// following entry.
			if (x == A)
			{
				EndEntry();
				SkipEmptyEntries();
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			int position = offset;
			while (count != 0)
			{
				// Bytes written after the last listed entry are dropped without error.
				if (J >= f.O.a())
				{
					return;
				}
				if (F)
				{
					long remaining = A - x;
					// chunk is the smaller of count and what the entry still needs. For example,
					// A=10, x=4 and count=20 write 6 here and the other 14 in later rounds.
					long chunk = count < remaining ? count : remaining;
					if (T != null)
					{
						try
						{
							T.EN(buffer, position, (int)chunk);
						}
						catch (IOException ex)
						{
							throw new RBi(ex);
						}
					}
					c.T(buffer, (uint)position, (uint)(int)chunk);
					int index = f.O.s(J);
					kwv.OF(index, buffer, position, (int)chunk);
					position += (int)chunk;
					x += chunk;
					kww += chunk;
					remaining -= chunk;
					count -= (int)chunk;
					if (remaining == 0L)
					{
						EndEntry();
						SkipEmptyEntries();
					}
				}
				else
				{
					SkipEmptyEntries();
					BeginEntry();
				}
			}
		}

		private void BeginEntry()
		{
			x = 0L;
			c.I();
			// When J is past the list, BeginEntry returns with F still false.
			if (J >= f.O.a())
			{
				return;
			}
			int index = f.O.s(J);
			RYQ entry = t.h(index);
			A = entry.u;
			T = kwv.uC(index, entry.Q);
			F = true;
		}

		private void EndEntry()
		{
			int index = f.O.s(J);
			kwv.uF(index, (int)c.w());
			T = null;
			J++;
			x = 0L;
			A = 0L;
			F = false;
		}

		private void SkipEmptyEntries()
		{
			while (J < f.O.a())
			{
				int index = f.O.s(J);
				// Only zero-size entries are skipped. Each one still goes through BeginEntry and
				// EndEntry, so kwv sees its start and its end.
				if (t.h(index).u != 0L)
				{
					break;
				}
				BeginEntry();
				EndEntry();
			}
		}

		public void Close()
		{
			try
			{
				Dispose();
			}
			catch (IOException ex)
			{
				throw new RBi(ex);
			}
			// After disposing, the entry state is reset so that J starts from 0 again.
			T = null;
			J = 0;
			x = 0L;
			A = 0L;
			F = false;
		}

		public long PF()
		{
			return y;
		}

		/// <summary>
		/// ib only stores the value that Length reports; Write does not check against it.
		/// </summary>
		public void ib(long value)
		{
			y = value;
		}

		public RCD PW()
		{
			return (RCD)(Stream)this;
		}

		public int PC()
		{
			return 0;
		}

		public long Pl()
		{
			return kww;
		}

		public override void Flush()
		{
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
			return PF();
		} }

		public override long Position
		{ get{
			return this.Pl();
		}
			set{
		} }

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("no need to implement");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("no need to implement");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("no need to implement");
		}
	}
}
