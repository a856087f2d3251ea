/*
 * A mutable text buffer over a StringBuilder, with chained calls to append, insert, remove,
 * replace and search. Byte input is decoded through RHz.M(), and q() encodes through RHz.Hf. Both
 * directions therefore depend on that helper's encoding.
 */
using System;
using System.Text;
namespace talvoria{
internal sealed class RCU
{
	private StringBuilder builder;
	/// <summary>
	/// Setting a smaller value truncates the text, and setting a larger one pads it with '\0'
	/// characters.
	/// </summary>
	public int U
	{
		get
		{
			return builder.Length;
		}
		set
		{
			builder.Length=value;
		}
	}
	[System.Runtime.CompilerServices.IndexerName("s")]
	public char this[int index]
	{
		get
		{
			return builder[index];
		}
	}
	internal RCU(byte[] bytes):this()
	{
		bO(bytes);
	}
	internal RCU(string text):this()
	{
		bO(text);
	}
	internal RCU()
	{
		builder=new StringBuilder();
	}
	internal RCU(int capacity)
	{
		builder=new StringBuilder(capacity);
	}
	internal void c(int length)
	{
		U = length;
	}
	/// <summary>
	/// Appends the byte's decimal digits, not a character, so 65 appends "65".
	/// </summary>
	public RCU bO(byte value)
	{
		builder.Append(value);
		return this;
	}
	/// <summary>
	/// value must not be null, because ToString is called on it.
	/// </summary>
	public RCU bO(object value)
	{
		return bO(value.ToString());
	}
	public RCU bO(RCU other)
	{
		return bO(other.p());
	}
	public RCU bO(byte[] bytes)
	{
		return Qb(bytes, 0, bytes.Length);
	}
	public RCU Qb(byte[] bytes, int offset, int count)
	{
		builder.Append(RHz.M().GetChars(bytes, offset, count));
		return this;
	}
	public RCU bO(string text)
	{
		builder.Append(text);
		return this;
	}
	public RCU bO(char value)
	{
		builder.Append(value);
		return this;
	}
	public RCU Qb(char[] chars, int offset, int count)
	{
		builder.Append(chars, offset, count);
		return this;
	}
	/// <summary>
	/// Removes the half-open range from start to end, so c(2,5) on "abcdefg" leaves "abfg".
	/// </summary>
	public RCU c(int start,int end)
	{
		builder.Remove(start,end-start);
		return this;
	}
	public char e(int index)
	{
		return builder[index];
	}
	public void M(int index,char value)
	{
		builder[index]=value;
	}
	public byte[] q()
	{
		return RHz.Hf(p());
	}
	public string p()
	{
		return builder.ToString();
	}
	public string X(int start,int length)
	{
		return builder.ToString(start,length);
	}
	/// <summary>
	/// Searches compare ordinally against a fresh string copy of the whole buffer.
	/// </summary>
	public int J(string value)
	{
		return builder.ToString().IndexOf(value,StringComparison.Ordinal);
	}
	public int o(string value,int start)
	{
		return builder.ToString().IndexOf(value,start,StringComparison.Ordinal);
	}
	/// <summary>
	/// Replaces only when 0 &lt;= start &lt; end &lt;= length. Otherwise the buffer is left as it
	/// was, so an empty range never inserts anything.
	/// </summary>
	public RCU J(int start,int end,string replacement)
	{
		if(start>=0&&start<end&&end<=builder.Length)
		{
			builder.Remove(start,end-start);
			builder.Insert(start,replacement);
		}
		return this;
	}
	/// <summary>
	/// A null value inserts the literal text "null".
	/// </summary>
	public RCU I(int index,string value)
	{
		if(value==null)
		{
			builder.Insert(index,"null");
			return this;
		}
		builder.Insert(index,value);
		return this;
	}
	public RCU B(int index,params char[] chars)
	{
		builder.Insert(index,chars);
		return this;
	}
}
}
