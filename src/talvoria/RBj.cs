/*
 * Wraps an RCD object as a read-only, non-seekable Stream. Read, ReadByte, Flush and Close are
 * forwarded to the wrapped object. Length, Position, Seek, SetLength and both write methods throw
 * NotSupportedException.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed class RBj : Stream
	{
		private RCD _source;

		internal RBj(RCD stream)
		{
		    _source = stream;
		}

		public override bool CanRead
		{
			get { return true; }
		}
		public override bool CanSeek
		{
			get { return false; }
		}
		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException("Length property not supported."); }
		}

		public override long Position
		{
			get { throw new NotSupportedException("Position property not supported."); }
			set { throw new NotSupportedException("Length property not supported."); }
		}

		public override void Close()
		{
			_source.tG();
		}

		public override void Flush()
		{
		    _source.AV();
		}

		/// <summary>
		/// EF signals end of data with -1. It is mapped to 0 because Stream.Read reports end of
		/// data as 0.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = _source.EF(buffer, offset, count);
			if (result == -1)
				return 0;
			else
				return result;
		}

		public override int ReadByte()
		{
		    // The result of tm is returned unchanged, so it must already follow the ReadByte
		    // convention of -1 at the end.
		    return _source.tm();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Write not supported.");
		}

		public override void WriteByte(byte value)
		{
			throw new NotSupportedException("Write not supported.");
		}

	}
}
