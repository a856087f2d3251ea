/*
 * Reads a string's characters as if they were bytes, keeping the low 8 bits of each character and
 * tracking a read position.
 */
using System;
namespace talvoria{
internal sealed class RCl
{
	private char[] data;
	private int position;
	public RCl(string text)
	{
		data=text!=null?text.ToCharArray():new char[0];
	}
	public int K()
	{
		return data.Length;
	}
	private int Read(char[] buffer,int offset,int count)
	{
		if(this.position>=data.Length)
		{
			return -1;
		}
		if(this.position+count>data.Length)
		{
			count=data.Length-this.position;
		}
		Array.Copy(data,this.position,buffer,offset,count);
		this.position+=count;
		return count;
	}
	/// <summary>
	/// Returns -1 once every character has been read. Otherwise it copies up to count characters,
	/// so asking for 10 with 3 left copies 3, and each character is cut to its low byte.
	/// </summary>
	public int B(byte[] buffer,int offset,int count)
	{
		char[] chars=new char[count];
		count=Read(chars,0,count);
		if(count==-1)
		{
			return -1;
		}
		for(int i=0;i<count;i++)
		{
			buffer[offset+i]=(byte)chars[i];
		}
		return count;
	}
	public int q()
	{
		if(this.position<data.Length)
		{
			return data[this.position++]&0xff;
		}
		return-1;
	}
}
}
