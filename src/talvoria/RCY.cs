/*
 * Puts a pushback buffer in front of an RCD, so that bytes already read can be handed back and are
 * read again before any new data from the stream.
 */
using System;
namespace talvoria{
internal sealed class RCY:RCD
{
	private byte[] pushback;
	private int pushbackStart;
	private int pushbackCount;
	internal RCY(RCD source):this(source,0x400)
	{
	}
	/// <summary>
	/// base(source) converts source to its Stream, so reads past the pushback go straight to the
	/// same underlying stream.
	/// </summary>
	internal RCY(RCD source,int size):base(source)
	{
		pushback=new byte[size];
		pushbackStart=0;
		pushbackCount=0;
	}
	public override int tm()
	{
		if(pushbackCount>0)
		{
			return ReadPushedByte();
		}
		return base.tm();
	}
	/// <summary>
	/// While pushed bytes remain, only those are returned, even if there are fewer than count. The
	/// call does not top up from the stream.
	/// </summary>
	public override int EF(byte[] buffer,int offset,int count)
	{
		if(pushbackCount>0)
		{
			return ReadPushedBytes(buffer,offset,count);
		}
		return base.EF(buffer,offset,count);
	}
	public override int tS()
	{
		return pushbackCount+base.tS();
	}
	private int ReadPushedByte()
	{
		pushbackCount--;
		return pushback[pushbackStart++];
	}
	private int ReadPushedBytes(byte[] buffer,int offset,int count)
	{
		count=System.Math.Min(pushbackCount,count);
		Array.Copy(pushback,pushbackStart,buffer,offset,count);
		pushbackStart+=count;
		pushbackCount-=count;
		return count;
	}
	public int T(int value)
	{
		c(new byte[]{(byte)value});
		return value;
	}
	public int c(byte[] data)
	{
		return K(data,0,data.Length);
	}
	/// <summary>
	/// The unread pushed bytes are first moved to the front, then the new bytes are queued after
	/// them. Pushing 1 and then 2 reads back 1 and then 2. The pending and new bytes together must
	/// fit in the size given to the constructor.
	/// </summary>
	public int K(byte[] data,int offset,int count)
	{
		Array.Copy(pushback,pushbackStart,pushback,0,pushbackCount);
		pushbackStart=0;
		Array.Copy(data,offset,pushback,pushbackCount,count);
		pushbackCount+=count;
		return count;
	}
}
}
