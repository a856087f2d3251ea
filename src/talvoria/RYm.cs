/*
 * Write-only, forward-only Stream over an RYG. WriteSingle passes one value to G.h, Write passes
 * whole ranges to G.Write, and Length and Position report G's PF and Pl. Reading, seeking and
 * setting the length throw NotSupportedException; Flush and the Position setter do nothing.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class RYm : System.IO.Stream
	{
		internal RYm(RYG writer)
		{
			this.G = writer;
		}

		public void WriteSingle(int value)
		{
			this.G.h(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.G.Write(buffer, offset, count);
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

		public override void Flush()
		{
		}

		public override long Length
		{ get{
			return this.G.PF();
		} }

		public override long Position
		{ get{
			// Position follows G.Pl, so it grows with the writes G records.
			return this.G.Pl();
		}
			set{
		} }

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("Not support read");
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("Not support seek");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("Not support set length");
		}
	}
}
