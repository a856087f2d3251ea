/*
 * Decompresses a ByteStream2. Read asks Codec for output and, when the codec needs input, refills
 * Buffer from BaseStream and passes those bytes to Codec. An optional CRC-32 runs over every byte
 * returned and is checked on Close. Position counts raw bytes taken from BaseStream, including
 * those read directly by the header, trailer and footer helpers that subclasses call.
 */
using System;
using System.IO;

namespace Ixvazo
{

	internal class DecodingStream2 : ByteStream2, ICounter
	{
		public void SetCloseBaseStream(bool value)
		{
			this.CloseBase = value;
		}
		
		/// <summary>
		/// Uses a default Inflater and a 4096-byte buffer with no checksum.
		/// </summary>
		public DecodingStream2(ByteStream2 source)
		{
			this.BaseStream = source;
			this.Codec = new Inflater();
			this.BytesRead = 0;
			this.Buffer = new byte[4096];
			this.Closed = false;
		}
		
		public DecodingStream2(ByteStream2 source, Inflater codec, int bufferSize)
		{
			this.BaseStream = source;
			this.Codec = codec;
			this.BytesRead = 0;
			this.Buffer = new byte[bufferSize];
			this.ExpectedCrc = 0;
			this.Closed = false;
		}
		
		/// <summary>
		/// A checksum exists only when checkCrc is true. Otherwise ExpectedCrc stays 0, and that
		/// skips the check in Close.
		/// </summary>
		public DecodingStream2(ByteStream2 source, Inflater codec, int bufferSize, int expectedCrc, bool checkCrc)
		{
			this.BaseStream = source;
			this.Codec = codec;
			this.BytesRead = 0;
			this.Buffer = new byte[bufferSize];
			if (checkCrc)
			{
				this.Checksum = new Crc32Checksum();
				this.ExpectedCrc = expectedCrc;
			}
			this.Closed = false;
		}
		
		public bool IsClosed()
		{
			return this.Closed;
		}
		
		public override int Available()
		{
			if (this.Closed)
			{
				throw new IOException("Input stream was already closed.");
			}
			// Returns 1 until the codec finishes, not a count of bytes.
			if (!this.Codec.IsFinished())
			{
				return 1;
			}
			return 0;
		}
		
		public override void Close()
		{
			if (this.Closed)
			{
				return;
			}
			// The check runs only when the codec is finished, ExpectedCrc is nonzero and a checksum
			// exists. Both sides are compared as unsigned values, so -1 compares as 4294967295. On a
			// mismatch the throw leaves Closed false and BaseStream open.
			if (this.Codec.IsFinished() && this.ExpectedCrc != 0 && this.Checksum != null && (long)((ulong)((uint)this.ExpectedCrc)) != this.Checksum.GetCrcValue())
			{
				throw new PgpException(127, "The CRC checksum is incorrect.");
			}
			// OnStreamEnd runs only when decoding reached its end.
			if (this.Codec.IsFinished())
			{
				this.OnStreamEnd();
			}
			// BaseStream is closed only when SetCloseBaseStream(true) was called.
			if (this.CloseBase)
			{
				this.BaseStream.Close();
			}
			this.Closed = true;
		}
		
		public void SetFinalFlush(bool value)
		{
			this.finalFlush = value;
		}

		public void I(bool value)
		{
			SetFinalFlush(value);
		}

		public void r(bool value)
		{
			SetStopOnEmpty(value);
		}
		
		/// <summary>
		/// Returns the raw byte count read. With finalFlush set, an empty or failed read returns 0
		/// without telling the codec. Otherwise a negative count signals the codec through
		/// ThrowEndedEarly, whose subclasses move to their finishing state.
		/// </summary>
		protected internal int FillBuffer()
		{
			this.BytesRead = this.BaseStream.Read(this.Buffer, 0, this.Buffer.Length);
			this.Position += (long)this.BytesRead;
			if (this.finalFlush && this.BytesRead <= 0)
			{
				return 0;
			}
			if (this.BytesRead < 0)
			{
				this.Codec.ThrowEndedEarly();
			}
			else if (this.BytesRead > -1)
			{
				this.Codec.AddInput(this.Buffer, 0, this.BytesRead);
			}
			return this.BytesRead;
		}
		
		public override int ReadByte()
		{
			if (this.Read(this.singleByte, 0, 1) > 0)
			{
				return (this.singleByte[0] & 255);
			}
			return -1;
		}
		
		public override int Read(byte[] output, int offset, int length)
		{
			if (this.Closed)
			{
				throw new IOException("Input stream was already closed.");
			}
			if (offset < 0 || offset + length > output.Length)
			{
				throw new Exception("Array index out of bounds.");
			}
			// Loops until the codec yields bytes (returned as is), finishes (-1), or neither needs
			// input nor produces output, which ends in the internal error. Each refill feeds the
			// codec before it retries.
			for (;;)
			{
				int count = this.Codec.Inflate(output, offset, length);
				if (this.Checksum != null)
				{
					this.Checksum.UpdateRange(output, offset, count);
				}
				if (count > 0)
				{
					return count;
				}
				if (this.Codec.IsFinished())
				{
					return -1;
				}
				if (!this.Codec.NeedsInput())
				{
					break;
				}
				try
				{
					// With stopOnEmpty set, an empty refill returns 0 to the caller instead of
					// looping.
					if (this.FillBuffer() == 0 && this.stopOnEmpty)
					{
						return 0;
					}
				}
				catch (PgpException ex)
				{
					if (count > 0)
					{
						return count;
					}
					throw ex;
				}
			}
			throw new PgpException(199, "Internal error.");
		}
		
		/// <summary>
		/// Reads through a 1000-byte scratch array, e.g. 2500 bytes take reads of 1000, 1000 and
		/// 500. If Read stops early, it returns only the bytes actually skipped.
		/// </summary>
		public override long Skip(long count)
		{
			byte[] scratch = new byte[1000];
			long result = count;
			int read;
			while ((read = this.Read(scratch, 0, (int)((count > (long)1000) ? ((long)1000) : count))) > 0)
			{
				count -= (long)read;
				if (count == (long)0)
				{
					return result;
				}
			}
			return result - count;
		}
		
		public long NextCount()
		{
			return this.Position;
		}
		
		public void SetStopOnEmpty(bool value)
		{
			this.stopOnEmpty = value;
		}
		
		/// <summary>
		/// Reads four bytes directly from BaseStream, bypassing the codec, and fails on end of
		/// stream.
		/// </summary>
		protected internal int ReadTrailerInt()
		{
			byte[] bytes = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				int value = this.BaseStream.ReadByte();
				this.Position += 1L;
				if (value == -1)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[i] = (byte)value;
			}
			return this.ReadLittleEndian(bytes, 0, 4);
		}
		
		/// <summary>
		/// Little-endian: bytes 01 02 03 04 give 0x04030201, because the loop starts at the last
		/// byte.
		/// </summary>
		protected internal int ReadLittleEndian(byte[] bytes, int offset, int length)
		{
			int value = 0;
			for (int i = length - 1; i >= 0; i--)
			{
				value = (value << 8) + ((int)bytes[offset + i] & 255);
			}
			return value;
		}
		
		protected internal virtual void OnStreamEnd()
		{
		}
		
		/// <summary>
		/// Consumes and discards one header byte, failing with 102 at end of stream.
		/// </summary>
		protected internal void ExpectHeaderByte()
		{
			if (this.BaseStream.ReadByte() == -1)
			{
				throw new PgpException(102, "The header is invalid.");
			}
			this.Position += 1L;
		}
		
		/// <summary>
		/// Takes what Codec.ReadBytes returns first, then tops up from BaseStream. A short read or
		/// an IOException is reported as code 127.
		/// </summary>
		protected internal byte[] ReadFooterBytes(int count)
		{
			byte[] footer = new byte[count];
			byte[] pending = this.Codec.ReadBytes(count);
			SystemUtils.CopyElements(pending, 0, footer, 0, pending.Length);
			if (pending.Length < count)
			{
				try
				{
					for (int i = pending.Length; i < count; i++)
					{
						int value = this.BaseStream.ReadByte();
						this.Position += 1L;
						if (value == -1)
						{
							throw new PgpException(127, "The footer is truncated or absent.");
						}
						footer[i] = (byte)value;
					}
				}
				catch (IOException)
				{
					throw new PgpException(127, "The footer is truncated or absent.");
				}
			}
			return footer;
		}
		
		protected internal bool Closed;
		
		protected internal Inflater Codec;
		
		protected internal byte[] Buffer;
		
		protected internal int BytesRead;
		
		protected internal long Position;
		
		protected internal IStreamReader Checksum;
		
		internal int ExpectedCrc;
		
		protected internal bool CloseBase;
		
		protected internal ByteStream2 BaseStream;
		
		private bool stopOnEmpty;
		
		private bool finalFlush;
		
		private byte[] singleByte = new byte[1];
	}
}
