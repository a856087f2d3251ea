/*
 * Stream that produces decompressed bytes from a base stream. EF loops asking the inflater for
 * output and returns -1 once inflater.n() holds. Otherwise it calls Fill, which reads the next
 * chunk of the base stream into buffer and passes it to the inflater. Output can be run through a
 * checksum that tG compares against the expected value on close. totalIn counts bytes read from
 * the base stream, including header and footer bytes read by the helpers.
 */
using System;
using System.IO;
namespace talvoria
{
	internal class InflaterInputStream : RCD, RAG
	{
		protected internal bool isClosed;

		protected internal RAf inflater;

		protected internal byte[] buffer;

		protected internal int length;

		protected internal long totalIn;

		protected internal iwU checksum;

		/// <summary>
		/// Zero disables the check in tG, which compares only when this is nonzero.
		/// </summary>
		internal int expectedChecksum;

		protected internal bool ownsBaseStream;

		private byte[] singleByte;

		protected internal RCD baseStream;

		private bool returnOnEmptyRead;

		private bool stopAtEndOfInput;

		public void SetOwnsBaseStream(bool value)
		{
			this.ownsBaseStream = value;
		}

		public InflaterInputStream(RCD baseStream)
		{
			this.singleByte = new byte[1];
			this.baseStream = baseStream;
			this.inflater = new RAf();
			this.length = 0;
			this.buffer = new byte[4096];
			this.isClosed = false;
		}

		public InflaterInputStream(RCD baseStream, RAf inflater, int bufferSize)
		{
			this.singleByte = new byte[1];
			this.baseStream = baseStream;
			this.inflater = inflater;
			this.length = 0;
			this.buffer = new byte[bufferSize];
			this.expectedChecksum = 0;
			this.isClosed = false;
		}

		public InflaterInputStream(RCD baseStream, RAf inflater, int bufferSize, int expectedCrc, bool checkCrc)
		{
			this.singleByte = new byte[1];
			this.baseStream = baseStream;
			this.inflater = inflater;
			this.length = 0;
			this.buffer = new byte[bufferSize];
			if (checkCrc)
			{
				this.checksum = new ifR();
				this.expectedChecksum = expectedCrc;
			}
			this.isClosed = false;
		}

		public bool IsClosed()
		{
			return this.isClosed;
		}

		public override int tS()
		{
			if (this.isClosed)
			{
				throw new IOException("Input stream was already closed.");
			}
			if (this.inflater.n())
			{
				return 0;
			}
			return 1;
		}

		public override void tG()
		{
			if (this.isClosed)
			{
				return;
			}
			// The expected value is compared as unsigned 32 bits; e.g. -1 becomes 4294967295.
			if (this.inflater.n() && this.expectedChecksum != 0 && this.checksum != null && (long)((ulong)((uint)this.expectedChecksum)) != this.checksum.Ax())
			{
				throw new RBi(127, "The CRC checksum is incorrect.");
			}
			if (this.inflater.n())
			{
				this.OnFinished();
			}
			if (this.ownsBaseStream)
			{
				this.baseStream.tG();
			}
			this.isClosed = true;
		}

		public void SetStopAtEndOfInput(bool enabled)
		{
			this.stopAtEndOfInput = true;
		}

		protected internal int Fill()
		{
			this.length = this.baseStream.EF(this.buffer, 0, this.buffer.Length);
			this.totalIn += this.length;
			// With stopAtEndOfInput set, an empty or failed read returns 0 before the inflater
			// sees it.
			if (this.stopAtEndOfInput && this.length <= 0)
			{
				return 0;
			}
			// A negative length calls inflater.ku(); otherwise the bytes read go to inflater.U.
			if (this.length < 0)
			{
				this.inflater.ku();
			}
			else if (this.length > -1)
			{
				this.inflater.U(this.buffer, 0, this.length);
			}
			return this.length;
		}

		public override int tm()
		{
			if (this.EF(this.singleByte, 0, 1) > 0)
			{
				return (int)(this.singleByte[0] & 255);
			}
			return -1;
		}

		public override int EF(byte[] data, int offset, int count)
		{
			if (this.isClosed)
			{
				throw new IOException("Input stream was already closed.");
			}
			if (offset < 0 || offset + count > data.Length)
			{
				throw new Exception("Array index out of bounds.");
			}
			while (true)
			{
				int read = this.inflater.T(data, offset, count);
				if (this.checksum != null)
				{
					this.checksum.EP(data, offset, read);
				}
				if (read > 0)
				{
					return read;
				}
				if (this.inflater.n())
				{
					return -1;
				}
				// Input is fetched only while inflater.B() is true; otherwise the loop ends in an
				// internal error.
				if (!this.inflater.B())
				{
					break;
				}
				try
				{
					// With returnOnEmptyRead set, a fill that gets no bytes returns 0 to the
					// caller instead of looping.
					if (this.Fill() == 0 && this.returnOnEmptyRead)
					{
						return 0;
					}
				}
				catch (RBi ex)
				{
					if (read > 0)
					{
						return read;
					}
					throw ex;
				}
			}
			throw new RBi(199, "Internal error.");
		}

		public override long dP(long count)
		{
			byte[] skipBuffer = new byte[1000];
			int read = 0;
			long requested = count;
			// Skips by reading through a 1000-byte scratch buffer and returns the count actually
			// skipped, which is less than requested if the data ends.
			while ((read = this.EF(skipBuffer, 0, (int)((count > 1000L) ? 1000L : count))) > 0)
			{
				count -= (long)read;
				if (count == 0L)
				{
					return requested;
				}
			}
			return requested - count;
		}

		public long GetTotalIn()
		{
			return this.totalIn;
		}

		public void SetReturnOnEmptyRead(bool value)
		{
			this.returnOnEmptyRead = value;
		}

		protected internal int ReadLittleEndianInt()
		{
			byte[] bytes = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				int value = this.baseStream.tm();
				this.totalIn += 1L;
				if (value == -1)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[i] = (byte)value;
			}
			return this.ToLittleEndianInt(bytes, 0, 4);
		}

		protected internal int ToLittleEndianInt(byte[] bytes, int offset, int count)
		{
			int result = 0;
			// Builds the value from the last byte down, so bytes 01 02 03 04 give 0x04030201.
			for (int i = count - 1; i >= 0; i--)
			{
				result = (result << 8) + (int)(bytes[offset + i] & 255);
			}
			return result;
		}

		protected internal virtual void OnFinished()
		{
		}

		protected internal void SkipHeaderByte()
		{
			if (this.baseStream.tm() == -1)
			{
				throw new RBi(102, "The header is invalid.");
			}
			this.totalIn += 1L;
		}

		protected internal byte[] ReadFooter(int size)
		{
			byte[] footer = new byte[size];
			// The first part of the footer comes from inflater.J(size). Any shortfall is read byte
			// by byte from the base stream, and end of stream or an IOException becomes error 127.
			byte[] remaining = this.inflater.J(size);
			RBH.Y(remaining, 0, footer, 0, remaining.Length);
			if (remaining.Length < size)
			{
				try
				{
					for (int i = remaining.Length; i < size; i++)
					{
						int value = this.baseStream.tm();
						this.totalIn += 1L;
						if (value == -1)
						{
							throw new RBi(127, "The footer is truncated or absent.");
						}
						footer[i] = (byte)value;
					}
				}
				catch (IOException)
				{
					throw new RBi(127, "The footer is truncated or absent.");
				}
			}
			return footer;
		}
	}
}
