/*
 * Two Stream adapters over the same Rsm owner, each working in one direction. dM writes each byte
 * separately through the owner's L. dj reads one value at a time through the owner's q and stops
 * at the first negative one. Both report the owner's B() as Length. dM also reports B() as
 * Position, while dj reports the owner's field I. Neither supports seeking or setting the length,
 * and each throws NotSupportedException for the direction it lacks.
 */
using System;

namespace talvoria
{
	internal sealed partial class Rsm
	{
		internal sealed partial class dM : System.IO.Stream
		{
			public dM(Rsm owner)
			{
				T = owner;
			}

			public void WriteSingle(int value)
			{
				T.L(value);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				// Each byte goes to the owner separately, so a Write of count bytes makes count
				// calls to T.L.
				for (int i = offset; i < offset + count; i++)
				{
					WriteSingle(buffer[i]);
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
				return T.B();
			} }

			public override long Position
			{ get{
				return T.B();
			}
				set{
				throw new System.NotSupportedException();
			} }

			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new System.NotSupportedException();
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin)
			{
				throw new System.NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new System.NotSupportedException();
			}
		}

		internal sealed partial class dj : System.IO.Stream
		{
			public dj(Rsm owner)
			{
				E = owner;
			}

			public int ReadSingle()
			{
				return E.q();
			}

			public int Available()
			{
				// Available is B() minus R(), cast to int. For example, B()=100 and R()=40 give
				// 60.
				return (int)(E.B() - E.R());
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = 0;
				// Read stops at the first negative value and returns the bytes copied so far, 0
				// once the owner has nothing left.
				for (int i = offset; i < offset + count; i++)
				{
					int value = ReadSingle();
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
				return E.B();
			} }

			public override long Position
			{ get{
				return E.I;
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
}
