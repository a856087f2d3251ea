/*
 * Reads the contents of a list of entries, in order, as one continuous stream. kwx.O lists entry
 * indices. OpenNextEntry looks each one up in T and uses its own stream U, or else asks G for one
 * by kwr; entries that yield neither are skipped. Read copies up to the entry's size u from the
 * open stream, feeds those bytes to S and passes them to G.Qu. FinishEntry then stores S's value,
 * a done flag and the byte count on the entry and advances Q. H counts every byte returned, and f
 * counts the bytes of finished entries.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class RYH : System.IO.Stream, RYC, RHs
	{
		public RYH(RjP header, RQz entries, RjC source)
		{
			r = new byte[1];
			S = new lz();
			G = source;
			kwx = header;
			T = entries;
		}

		public int K()
		{
			// K reads one byte into the one-byte buffer r through Read. The mask keeps the result
			// in 0..255, so -1 is free to mean end of data.
			int n = Read(r, 0, 1);
			return n > 0 ? (r[0] & 0xFF) : -1;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = 0;
			while (count > 0)
			{
				// Q walks kwx.O. Once Q is past the last listed entry the stream is at its end,
				// and Read returns whatever it has, 0 on a fresh call.
				if (Q >= kwx.O.a())
				{
					break;
				}
				if (E)
				{
					if (i == null)
					{
						break;
					}
					int read = 0;
					// toRead is capped by what is left in the entry (g - kwy) and by count. For
					// example, g=100, kwy=90 and count=64 read at most 10.
					long toRead = g - kwy;
					if (toRead > count)
					{
						toRead = count;
					}
					try
					{
						read = i.EF(buffer, offset, (int)toRead);
						if (read > 0)
						{
							S.T(buffer, (uint)offset, (uint)read);
							kwy += read;
							H += read;
						}
					}
					catch (IOException ex)
					{
						throw new RBi(ex);
					}
					// An entry ends on a short read or when its size is reached. After a zero read
					// the loop opens the next entry instead of returning 0 early.
					if (read <= 0 || kwy >= g)
					{
						FinishEntry();
					}
					if (read <= 0)
					{
						continue;
					}
					// Read returns after one successful chunk, so a caller can get fewer bytes
					// than count even when more follow.
					result = read;
					G.Qu(buffer, offset, result);
					break;
				}
				OpenNextEntry();
			}
			return result;
		}

		private void FinishEntry()
		{
			// f takes this entry's byte count before kwy is reset below.
			f += kwy;
			if (i != null)
			{
				try
				{
					E = false;
					i.tG();
					i = null;
					// The bounds check lets Close call FinishEntry when Q is already past the
					// list.
					if (Q >= 0 && Q < kwx.O.a())
					{
						RYQ entry = T.h(kwx.O.s(Q));
						entry.kwq = (int)S.w();
						entry.a = true;
						entry.u = kwy;
					}
				}
				catch (IOException ex)
				{
					throw new RBi(ex);
				}
			}
			Q++;
			g = 0L;
			kwy = 0L;
		}

		public long Pl()
		{
			return H;
		}

		public long PF()
		{
			return f;
		}

		public RCD Pt()
		{
			return (RCD)(Stream)this;
		}

		public void Close()
		{
			FinishEntry();
		}

		private void OpenNextEntry()
		{
			// S is reset for each entry, so the value later stored in kwq covers only that entry's
			// bytes.
			S.I();
			kwy = 0L;
			g = 0L;
			while (Q < kwx.O.a())
			{
				RYQ entry = T.h(kwx.O.s(Q));
				if (entry.U != null)
				{
					i = entry.U;
				}
				else
				{
					i = G.iu(entry.kwr);
				}
				if (i != null)
				{
					E = true;
					g = entry.u;
					return;
				}
				Q++;
			}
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

		public override void Flush()
		{
		}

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

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("no need to implement");
		}

		public long ij(int index)
		{
			// The index is checked against T's own count, not against kwx.O.
			if (index < 0 || index >= T.a())
			{
				throw new RBi("Index out of range");
			}
			return T.h(index).u;
		}
	}
}
