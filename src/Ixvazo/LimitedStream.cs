/*
 * Exposes a window of another stream: the constructor seeks the source by offset, and reads then
 * return at most length bytes before reporting -1.
 */
namespace Ixvazo;
using System.IO;

internal sealed class LimitedStream : ByteStream2
{
	private ByteStream2 source;
	private long remaining;
	private System.IO.IOException error;
	private bool closeSource = true;

	internal LimitedStream(ByteStream2 source, long offset, long length) : this(source,offset,length,true)
	{
	}

	/// <summary>
	/// A seek whose result differs from offset, or that throws, is stored and thrown on the first
	/// read.
	/// </summary>
	internal LimitedStream(ByteStream2 source, long offset, long length, bool closeSource) : base()
	{
		this.source = source;
		try
		{
			if (source.Seek(offset) != offset)
			{
				this.error = new System.IO.IOException();
			}

		}
		catch (System.IO.IOException exception)
		{
			this.error = exception;
		}

		this.remaining = length;
		this.closeSource = closeSource;
	}

	/// <summary>
	/// Starts at the source's current position, and Close always closes the source.
	/// </summary>
	internal LimitedStream(ByteStream2 source, long length) : base()
	{
		this.source = source;
		this.remaining = length;
	}

	/// <summary>
	/// Clips count to the room left in buffer and copies byte by byte; returns 0, not -1, once
	/// nothing is left.
	/// </summary>
	public override int Read(byte[] buffer, int offset, int count)
	{
		if (offset + count > buffer.Length)
		{
			count = buffer.Length - offset;
		}

		int read = 0;
		for (; read < count; read++)
		{
			int value = this.ReadByte();
			if (value == -1)
			{
				break;
			}

			buffer[offset++] = (byte) value;
		}

		return read;
	}

	public override int ReadByte()
	{
		if (this.error != null)
		{
			throw this.error;
		}

		// A remaining of -1 means no limit.
		if (this.remaining == -1L)
		{
			return this.source.ReadByte();
		}

		if (this.remaining > 0L)
		{
			this.remaining--;
			return this.source.ReadByte();
		}

		return -1;
	}

	public override void Close()
	{
		if (this.closeSource)
		{
			this.source.Close();
		}

	}
}
