/*
 * Read-only window over the range of source v from offset kwu to G = offset + length, tracked by
 * the absolute position h. B and Read stop at G. Unless D is set, they move v to h with q before
 * each read, so other users of v in between do no harm. e skips forward within the window. Seek
 * and Position move h relative to kwu, and Pl, Length and PF report position and size relative to
 * the window start.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class RYj : System.IO.Stream, RYC
	{
		public RYj(RQA source, long offset, long length)
		{
			v = source;
			kwu = offset;
			h = offset;
			G = offset + length;
			D = false;
			try
			{
				// The source is moved to the window start as soon as the window is made.
				source.q(h);
			}
			catch (IOException ex)
			{
				throw new RBi(ex);
			}
		}

		public void s(bool value)
		{
			D = value;
		}

		/// <summary>
		/// q returns the bytes left in the window as an int.
		/// </summary>
		public int q()
		{
			return (int)(G - h);
		}

		public int B()
		{
			if (h == G)
			{
				return -1;
			}
			// When D is true, v is taken to be at h already and q is not called.
			if (!D)
			{
				v.q(h);
			}
			h++;
			// In the no-seek mode h still moves, so the end check above holds as well.
			return v.h() & 255;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// At the end of the window this returns 0, as Stream callers expect.
			if (count > G - h)
			{
				// count is clamped to what remains. For example, G-h=5 and count=20 read at most
				// 5.
				count = (int)(G - h);
				if (count == 0)
				{
					return 0;
				}
			}
			try
			{
				if (!D)
				{
					v.q(h);
				}
				int read = v.a(buffer, offset, count);
				if (read > 0)
				{
					// h moves by the bytes actually read.
					h += read;
				}
				return read;
			}
			catch (IOException ex)
			{
				throw new RBi(ex);
			}
		}

		public long e(long count)
		{
			// A negative count skips nothing, and a count past the window end is cut, so e returns
			// the bytes actually skipped.
			if (count < 0)
			{
				return 0L;
			}
			if (count > G - h)
			{
				count = G - h;
			}
			h += count;
			// In no-seek mode later reads will not reposition v, so the skip must move v itself.
			if (D)
			{
				try
				{
					v.q(h);
				}
				catch (IOException ex)
				{
					throw new RBi(ex);
				}
			}
			return count;
		}

		public long Pl()
		{
			return h - kwu;
		}

		public void Close()
		{
		}

		public long PF()
		{
			return G - kwu;
		}

		public RCD Pt()
		{
			return (RCD)(Stream)this;
		}

		public override bool CanRead
		{ get{
			return true;
		} }

		public override bool CanSeek
		{ get{
			return true;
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
			return G - kwu;
		} }

		public override long Position
		{ get{
			// Position and Seek are counted from the window start, as Pl is.
			return h - kwu;
		}
			set{
			h = kwu + value;
		} }

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			// Seek only changes h. When D is false, the source follows on the next B or Read.
			switch (origin)
			{
				case System.IO.SeekOrigin.Begin:
				{
									 h = kwu + offset;
									 break;
				}
				case System.IO.SeekOrigin.Current:
				{
									 h += offset;
									 break;
				}
				case System.IO.SeekOrigin.End:
				{
									 h = G + offset;
									 break;
				}
			}
			return h - kwu;
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("no need to implement");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("no need to implement");
		}
	}
}
