/*
 * Emits a MIME multipart-style body as a byte stream from message hqw, driven by the state g in
 * NextByte. Each part is written as "--" plus the boundary from lT, then CRLF, then the bytes of
 * the current part hqv from ms until it returns a negative value, then CRLF. The first part comes
 * from IW, and later parts come from hqw.ls() by index W starting at 0. Once no part is left, the
 * boundary is followed by "--" and CRLF, and from state 8 on NextByte returns -1. Read fills the
 * buffer from NextByte until that end.
 */
using System;
using System.IO;
using System.Linq;

namespace talvoria
{
	internal sealed partial class RsV : System.IO.Stream
	{
		public RsV(Rsk message)
		{
			W = -1;
			hqw = message;
			hqv = hqw.IW();
			W = -1;
			this.s = 0;
			x = string.Concat("--", hqw.lT());
		}

		public int NextByte()
		{
			int value = -1;
			switch (g)
			{
				case 0:
				{
							if (this.s >= 0 && this.s < x.Length)
							{
								// Boundary characters are returned as their char codes, so the
								// boundary has to be single-byte text.
								value = x[this.s];
								this.s++;
							}
							else
							{
								this.s = 0;
								g++;
								// Moving to state 1 recurses once, so the call still returns a
								// byte once the boundary is exhausted.
								value = this.NextByte();
							}
							break;
				}
				case 1:
				{
								 // After the boundary, CR LF follows if a part is current.
								 // Otherwise two '-' (45) bytes mark the closing boundary.
								 if (hqv != null)
								 {
									 value = 13;
								 }
								 else
								 {
									 value = 45;
								 }
								 g++;
								 break;
				}
				case 2:
				{
								 if (hqv != null)
								 {
									 value = 10;
									 g++;
								 }
								 else
								 {
									 value = 45;
									 g = 6;
								 }
								 break;
				}
				case 3:
				{
								 value = hqv.ms();
								 if (value < 0)
								 {
									 g = 4;
									 // At the end of a part, state 4 is taken at once, so the end
									 // of the part is never returned as -1.
									 value = this.NextByte();
								 }
								 break;
				}
				case 4:
				{
								 value = 13;
								 g++;
								 break;
				}
				case 5:
				{
								 value = 10;
								 g = 0;
								 // W steps to the next index in hqw.ls(). Past the last one hqv
								 // becomes null, so the next boundary is the closing one.
								 W++;
								 if (W >= 0 && W < hqw.ls().T())
								 {
									 hqv = (Rsi)hqw.ls().s(W);
								 }
								 else
								 {
									 hqv = null;
								 }
								 break;
				}
				case 6:
				{
								 value = 13;
								 g++;
								 break;
				}
				case 7:
				{
								 value = 10;
								 g = 8;
								 break;
				}
				default:
				{
								 value = -1;
								 break;
				}
			}
			return value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = 0;
			for (int i = offset; i < offset + count; i++)
			{
				int value = this.NextByte();
				if (value < 0)
				{
					break;
				}
				buffer[i] = (byte)value;
				read++;
			}
			return read;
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
			// Length and Position are always 0, since the body size is not computed here.
			return 0L;
		} }

		public override long Position
		{ get{
			return 0L;
		}
			set{
			throw new System.NotSupportedException();
		} }

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}
	}
}
