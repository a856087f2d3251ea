/*
 * Write-only Stream that passes every byte on to target U and, when log Q is set, also hands a
 * copy to Q.rr under channel name v. At construction the header text is logged once, and only when
 * Q.Ot() is true, after being made to end in a blank line. Length, Position, reading and seeking
 * throw NotSupportedException.
 */
using System;
using System.IO;

namespace talvoria
{
	internal sealed partial class Rsx : System.IO.Stream
	{
		public Rsx(RCD target, ROO log, string channel, string headers)
		{
			v = "";
			U = target;
			Q = log;
			v = channel;
			WriteHeaders(headers);
		}

		public void WriteSingle(int value)
		{
			U.PC(value);
			// A one-byte array is built for each single write, so the log receives the same byte
			// as U, masked to 0..255.
			byte[] data = new byte[1];
			data[0] = (byte)(value & 255);
			if (Q != null)
			{
				Q.rr(v, data, 0, 1);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			U.EN(buffer, offset, count);
			if (Q != null)
			{
				Q.rr(v, buffer, offset, count);
			}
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
			throw new System.NotSupportedException();
		} }

		public override long Position
		{ get{
			throw new System.NotSupportedException();
		}
			set{
			throw new System.NotSupportedException();
		} }

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		private void WriteHeaders(string headers)
		{
			if (this.Q != null && this.Q.Ot())
			{
				// Null or empty headers log nothing.
				if (headers == null || headers.Length == 0)
				{
					return;
				}
				// Headers are made to end in CRLF CRLF. "a\r\n" gains one more CRLF, "a" gains
				// two, and text that already ends so is left alone.
				if (!headers.EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					if (headers.EndsWith("\r\n", StringComparison.Ordinal))
					{
						headers += "\r\n";
					}
					else
					{
						headers += "\r\n\r\n";
					}
				}
				byte[] data = RHz.Hf(headers);
				Q.rr(v, data, 0, data.Length);
			}
		}
	}
}
