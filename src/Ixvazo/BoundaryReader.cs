/*
 * Reads bytes from a wrapped stream through a buffer and stops at each occurrence of a boundary
 * byte sequence, so a caller can split a document into header blocks and bodies. A read returns
 * data up to the boundary, then -2 once while skipping past it, and -1 when the source is
 * exhausted. Refill and Grow pull in more data, FindBoundary rescans after each change to the
 * buffer or the boundary, and GetPosition reports how many bytes have been consumed, skipped
 * boundaries included. SetBoundary can swap the boundary mid-stream, so one reader can walk a
 * whole document.
 */
namespace Ixvazo;
using System;

internal sealed class BoundaryReader : ByteStream2
{
	private ByteStream2 source;
	private byte[] boundary;

	/// <summary>
	/// Bytes pulled from the source so far; GetPosition combines it with length and position.
	/// </summary>
	private int totalRead;
	private int position;

	private int capacity = 20000;
	/// <summary>
	/// Starting past the buffer, with scanLimit and position both zero, makes the first read hit
	/// the scanLimit branch and fill the buffer.
	/// </summary>
	private int boundaryIndex = 20001;
	private byte[] buffer = new byte[20000];

	/// <summary>
	/// First position from which a whole boundary no longer fits in the buffered data, e.g. 97 for
	/// length 100 and a 4-byte boundary. Bytes from here on may start a boundary split across a
	/// refill, so reads refill before passing it.
	/// </summary>
	private int scanLimit;

	private int length;

	/// <summary>
	/// An IO failure during a refill is kept here and thrown by the next ReadByte or ReadRange
	/// call.
	/// </summary>
	internal System.IO.IOException pendingError;

	private const int DefaultBufferSize = 20000;

	private bool boundaryFound;

	/// <summary>
	/// When set, a match counts only if the next byte is '-', CR, LF, space or tab, or if it ends
	/// the buffered data, so a line that merely starts with the boundary text is not taken as a
	/// delimiter.
	/// </summary>
	private bool inlineBoundary;

	/// <summary>
	/// Cleared when the source returns -1; once no boundary is buffered either, reads just drain
	/// what is left.
	/// </summary>
	private bool moreData = true;

	internal BoundaryReader(ByteStream2 source, byte[] boundary) : base()
	{
		this.source = source;
		this.boundary = boundary;
	}

	private void FindBoundary()
	{
		// Stores the first accepted match between position and length in boundaryIndex, or length
		// + 1 when none is buffered, which position cannot equal before the next refill.
		this.scanLimit = this.length - this.boundary.Length + 1;
		int index = this.position;
		while (true)
		{
			index = ByteBuffer2.IndexOf(this.buffer,this.boundary,index,this.length);
			if (!this.inlineBoundary || index == -1 || this.length <= index + this.boundary.Length)
			{
				break;
			}

			byte next = this.buffer[index + this.boundary.Length];
			if (next == 45 || next == 13 || next == 10 || next == 32 || next == 9)
			{
				break;
			}

			index += this.boundary.Length;
		}

		this.boundaryIndex = index != -1 ? index : this.length + 1;
	}

	public void SetInlineBoundary(bool value)
	{
		this.inlineBoundary = value;
	}

	/// <summary>
	/// Refills first when fewer bytes than the new boundary's length remain, so the rescan can see
	/// a full match.
	/// </summary>
	internal void SetBoundary(byte[] value)
	{
		this.boundaryFound = false;
		this.boundary = value;
		if (this.position + value.Length > this.length)
		{
			this.Refill();
		}

		this.FindBoundary();
	}

	/// <summary>
	/// Slides the unread bytes to the front and fills the rest from the source; scanLimit moves
	/// with them, and FindBoundary must follow.
	/// </summary>
	private void Refill()
	{
		int remaining = this.length - this.position;
		SystemUtils.CopyElements(this.buffer,this.position,this.buffer,0,remaining);
		this.scanLimit -= this.position;
		this.position = 0;
		try
		{
			int read = this.source.Read(this.buffer,remaining,this.capacity - remaining);
			if (!(this.moreData = !(read == -1)))
			{
				read = 0;
			}

			this.length = remaining + read;
			this.totalRead += read;
		}
		catch (System.IO.IOException exception)
		{
			this.pendingError = exception;
		}

	}

	/// <summary>
	/// Like Refill, but replaces the buffer with one of the given size, so ReadRange can hold a
	/// whole request plus a boundary's length.
	/// </summary>
	private void Grow(int size)
	{
		int remaining = this.length - this.position;
		byte[] previous = this.buffer;
		this.buffer = new byte[this.capacity = size];
		SystemUtils.CopyElements(previous,this.position,this.buffer,0,remaining);
		this.position = 0;
		try
		{
			int read = this.source.Read(this.buffer,remaining,size - remaining);
			if (!(this.moreData = !(read == -1)))
			{
				read = 0;
			}

			this.length = remaining + read;
			this.totalRead += read;
		}
		catch (System.IO.IOException exception)
		{
			this.pendingError = exception;
		}

	}

	public override int ReadByte()
	{
		if (this.pendingError != null)
		{
			throw this.pendingError;
		}

		if (!this.moreData && this.boundaryIndex > this.length)
		{
			if (this.position >= this.length)
			{
				return -1;
			}

			return this.buffer[this.position++];
		}
		else
		{
			// At a boundary: skip it, rescan and return -2 once; the next call continues with the
			// bytes after it.
			if (this.position == this.boundaryIndex)
			{
				this.position += this.boundary.Length;
				this.FindBoundary();
				this.boundaryFound = true;
				return -2;
			}
			else
			{
				if (this.position == this.scanLimit)
				{
					this.Refill();
					this.FindBoundary();
					return this.ReadByte();
				}
				else
				{
					return this.buffer[this.position++];
				}
			}
		}

	}

	public bool BoundaryFound()
	{
		return this.boundaryFound;
	}

	/// <summary>
	/// Returns at most count bytes and never reads across a boundary: the bytes before it come
	/// first, then -2 on the following call.
	/// </summary>
	public override int ReadRange(byte[] target, int offset, int count)
	{
		if (this.pendingError != null)
		{
			throw this.pendingError;
		}

		if (!this.moreData && this.boundaryIndex > this.length)
		{
			int available = count < (this.length - this.position) ? count : (this.length - this.position);
			if (available == 0)
			{
				return -1;
			}

			SystemUtils.CopyElements(this.buffer,this.position,target,offset,available);
			this.position += available;
			return available;
		}

		if (this.position == this.boundaryIndex)
		{
			this.position += this.boundary.Length;
			this.FindBoundary();
			this.boundaryFound = true;
			return -2;
		}

		if (this.position + count >= this.boundaryIndex && this.boundaryIndex < this.length)
		{
			int available = this.boundaryIndex - this.position;
			SystemUtils.CopyElements(this.buffer,this.position,target,offset,available);
			this.position = this.boundaryIndex;
			return available;
		}

		// Not enough buffered for the request plus a boundary's look-ahead, so the buffer is grown
		// to count + boundary length before retrying.
		if (this.position + count + this.boundary.Length > this.length)
		{
			this.Grow(count + this.boundary.Length);
			this.FindBoundary();
			return this.Read(target,offset,count);
		}

		if (this.position + count > this.scanLimit)
		{
			this.Refill();
			this.FindBoundary();
			return this.Read(target,offset,count);
		}
		else
		{
			SystemUtils.CopyElements(this.buffer,this.position,target,offset,count);
			this.position += count;
			return count;
		}

	}

	/// <summary>
	/// Either negative result ends the loop, so this collects data up to the next boundary or the
	/// end of data.
	/// </summary>
	internal string ReadAllText(ParseResult decoder)
	{
		byte[] chunk = new byte[20000];
		ByteBuffer2 collected = new ByteBuffer2();
		try
		{
			int count;
			while ((count = this.Read(chunk)) >= 0)
			{
				collected.Write(chunk,0,count);
			}

			return decoder.Decode(collected.ToArray());
		}
		catch (System.IO.IOException exception)
		{
			throw new PgpException((System.Exception) exception);
		}

	}

	internal byte[] ReadAllBytes()
	{
		byte[] chunk = new byte[20000];
		ByteBuffer2 collected = new ByteBuffer2();
		try
		{
			int count;
			while ((count = this.Read(chunk)) >= 0)
			{
				collected.Write(chunk,0,count);
			}

			return collected.ToArray();
		}
		catch (System.IO.IOException exception)
		{
			throw new PgpException((System.Exception) exception);
		}

	}

	internal long GetPosition()
	{
		// E.g. totalRead 5000, length 5000 and position 1200 give 1200 consumed bytes.
		return this.totalRead - (this.length - this.position);
	}

	internal long GetTotalRead()
	{
		return this.totalRead;
	}

	/// <summary>
	/// Drains to the next stop and reports whether it was a boundary (-2) rather than the end of
	/// data (-1).
	/// </summary>
	internal bool ReachedBoundary()
	{
		byte[] chunk = new byte[20000];
		int last;
		try
		{
			int count;
			do
			{
				count = this.Read(chunk);
				last = count;
			}
			while (count >= 0);
		}
		catch (System.IO.IOException)
		{
			throw new PgpException(305,"Could not read file.");
		}

		return last == -2;
	}

	public override void Close()
	{
		this.source.Close();
	}
}
