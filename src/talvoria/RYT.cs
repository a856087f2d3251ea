/*
 * Read-only, forward-only Stream over an RYG. Read, Length and Position go straight to X's Read,
 * PF and n, and Available goes to X.s. Seeking, setting the length and writing throw
 * NotSupportedException, and the Position setter does nothing.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class RYT : System.IO.Stream
	{
		internal RYT(RYG reader)
		{
			X = reader;
		}

		public int Available()
		{
			return X.s();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return X.Read(buffer, offset, count);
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
			return X.PF();
		} }

		public override long Position
		{ get{
			// Position follows X.n(), so it moves only as X is read.
			return X.n();
		}
			set{
		} }

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("Not Support seek");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("Not Support set length");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("Not Support write");
		}
	}
}
