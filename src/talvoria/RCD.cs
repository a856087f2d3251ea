/*
 * Wraps a Stream held in field A and offers byte-level read, write, skip, flush and close calls
 * that subclasses override or reuse. Implicit conversions let an RCD and a Stream stand in for
 * each other, and null maps to null in both directions. Reads report end of data as -1 rather than
 * 0.
 */
using System.IO;
namespace talvoria{
internal class RCD
{
	protected internal Stream A;
	internal RCD(Stream stream)
	{
		A=stream;
	}
	internal RCD():this(new MemoryStream())
	{
	}
	internal RCD(string text):this(new MemoryStream())
	{
		PC(text);
	}
	internal RCD(byte[] data):this(new MemoryStream())
	{
		PC(data);
	}
	public static implicit operator Stream(RCD wrapper)
	{
		if(wrapper==null)
		{
			return null;
		}
		return wrapper.A;
	}
	public static implicit operator RCD(Stream stream)
	{
		if(stream!=null)
		{
			return new RCD(stream);
		}
		return null;
	}
	public virtual bool Au()
	{
		return A.CanSeek;
	}
	public virtual int tS()
	{
		long remaining=A.Length-A.Position;
		// Masking with int.MaxValue keeps the low 31 bits instead of clamping, so a remaining
		// count of 4294967301 gives 5.
		return (int)(remaining & 2147483647L);
	}
	public virtual long dP(long count)
	{
		long start=A.Position;
		// Returns the distance actually moved, measured from the positions before and after the
		// seek.
		return A.Seek(count,System.IO.SeekOrigin.Current)-start;
	}
	public virtual int tm()
	{
		return A.ReadByte();
	}
	public virtual int kP(byte[] buffer)
	{
		return EF(buffer,0,buffer.Length);
	}
	public virtual int EF(byte[] buffer,int offset,int count)
	{
		int read=A.Read(buffer,offset,count);
		// A zero-byte read becomes -1, so callers test for end of data the same way as with tm().
		// A request for zero bytes also gives -1.
		if(read==0)
		{
			return -1;
		}
		return read;
	}
	public virtual void PC(string text)
	{
		PC(RHz.Hf(text));
		return;
	}
	public virtual void PC(int value)
	{
		// Only the low 8 bits are written, so 0x1FF writes 0xFF. The long and char overloads below
		// do the same.
		A.WriteByte((byte)value);
		return;
	}
	public virtual void PC(long value)
	{
		A.WriteByte((byte)value);
		return;
	}
	public virtual void PC(char value)
	{
		A.WriteByte((byte)value);
		return;
	}
	public virtual void EN(byte[] buffer,int offset,int count)
	{
		A.Write(buffer,offset,count);
		return;
	}
	public virtual void PC(byte[] buffer)
	{
		EN(buffer,0,buffer.Length);
		return;
	}
	/// <summary>
	/// Returns null unless the stream is a MemoryStream. The copy covers the whole buffer, whatever
	/// the current position is.
	/// </summary>
	public virtual byte[] L()
	{
		if((A is MemoryStream)==false)
		{
			return null;
		}
		MemoryStream memory=(MemoryStream)A;
		return memory.ToArray();
	}
	public virtual void tG()
	{
		if(A!=null)
		{
			A.Close();
		}
		return;
	}
	public virtual void AV()
	{
		A.Flush();
		return;
	}
	/// <summary>
	/// Unlike L(), a stream that is not a MemoryStream is drained from its current position to the
	/// end in 16 KB chunks, which leaves it at its end.
	/// </summary>
	public virtual byte[] J()
	{
		if(A is MemoryStream)
		{
			return ((MemoryStream)A).ToArray();
		}
		using(MemoryStream memory=new MemoryStream())
		{
			byte[] buffer=new byte[0x4000];
			int read=0;
			while((read=A.Read(buffer,0,buffer.Length))>0)
			{
				memory.Write(buffer,0,read);
			}
			return memory.ToArray();
		}
	}
}
}
