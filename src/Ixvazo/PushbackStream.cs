/*
 * Keeps pushed-back bytes in an array ahead of the wrapped stream; reads drain that array before
 * falling through to the base stream.
 */
namespace Ixvazo 
{
    using System;
using System.IO;

/// <summary>
/// A stream that allows bytes to be pushed back and read again. 
/// </summary>
internal class PushbackStream : ByteStream2
{
	private byte[] buffer;
	private int byteStart;
	private int byteLength;

	internal PushbackStream(ByteStream2 @in) : this(@in, 1 << 10)
	{
	}

	internal PushbackStream(ByteStream2 @in, int size) : base((Stream)@in)
	{
	  buffer = new byte[size];
	  byteStart = 0;
	  byteLength = 0;
	}
	public override int ReadByte()
	{
	  if (byteLength > 0)
	  {
		return pollByte();
	  }
	  return base.ReadByte();
	}

	public override int ReadRange(byte[] @out, int offset, int length)
	{
	  if (byteLength > 0)
	  {
		// Returns only buffered bytes without topping up from the base stream: with 3 bytes pushed
		// back, a request for 10 returns 3.
		return pollBytes(@out, offset, length);
	  }
	  return base.ReadRange(@out, offset, length);
	}

	public override int GetRemaining()
	{
	  return byteLength + base.GetRemaining();
	}

	private int pollByte()
	{
	  byteLength -= 1;
	  return buffer[byteStart++];
	}

	private int pollBytes(byte[] @out, int offset, int length)
	{
	  length = Math.Min(byteLength, length);
	  Array.Copy(buffer, byteStart, @out, offset, length);
	  byteStart += length;
	  byteLength -= length;
	  return length;
	}

	public int Unread(int b)
	{
	  // Only the low 8 bits are stored, but b is returned as given: Unread(0x1FF) stores 0xFF and
	  // returns 511.
	  Unread(new byte[] {(byte) b});
	  return b;
	}
	public int Unread(byte[] b)
	{
	  return Unread(b, 0, b.Length);
	}
	public int Unread(byte[] b, int offset, int length)
	{
	  // Shifts the unread bytes to index 0 and appends the new ones after them, so they are read
	  // after bytes pushed back earlier; the total must fit in the buffer (1024 bytes by default)
	  // or Array.Copy throws.
	  Array.Copy(buffer, byteStart, buffer, 0, byteLength);
	  byteStart = 0;
	  Array.Copy(b, offset, buffer, byteLength, length);
	  byteLength += length;
	  return length;
	}
}
}
