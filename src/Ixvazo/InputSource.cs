using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Read-only stream built on a single-byte read. ReadNext returns the next byte (0 to 255) or
	/// -1 at the end; GetAvailable tells how many bytes can be read without waiting.
	/// </summary>
	internal abstract class InputSource : Stream
	{
		public abstract int ReadNext();

		public virtual int GetAvailable()
		{
			return 0;
		}

		/// <summary>
		/// Reads byte by byte until count bytes are read or the end is reached. Returns 0 at the
		/// end.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = 0;
			while (read < count)
			{
				int value = ReadNext();
				if (value < 0)
				{
					break;
				}
				buffer[offset + read] = (byte)value;
				read++;
			}
			return read;
		}

		public override int ReadByte()
		{
			return ReadNext();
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
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
