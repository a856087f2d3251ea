/*
 * An ArrayList subclass that adds short aliases for count, resize, insert, add, set, last item and
 * remove. It also provides a bracketed ToString and a Clone that returns this subclass rather than
 * a plain ArrayList.
 */
using System;
using System.Collections;
using System.Text;
namespace talvoria{
internal class RCi:ArrayList
{
	public RCi(ICollection items):base(items)
	{
	}
	public RCi(int capacity):base(capacity)
	{
	}
	public RCi():base()
	{
	}
	internal int T()
	{
		return Count;
	}
	/// <summary>
	/// Shrinking removes items from the end, and growing pads with null, so U(4) on 2 items adds
	/// two nulls.
	/// </summary>
	internal void U(int size)
	{
		if(size<Count)
		{
			RemoveRange(size,Count-size);
		}
		else
		while(size>Count)
		{
			Add(null);
		}
		return;
	}
	internal virtual void Gt(object item,int index)
	{
		Insert(index,item);
		return;
	}
	internal virtual void T(object item)
	{
		Add(item);
		return;
	}
	internal virtual void p(ICollection items)
	{
		AddRange(items);
		return;
	}
	internal virtual void GF(int index,object item)
	{
		Gt(item,index);
		return;
	}
	/// <summary>
	/// The argument order is item first, then index, the same as in Gt.
	/// </summary>
	internal virtual void Y(object item,int index)
	{
		this[index]=item;
		return;
	}
	internal object c()
	{
		if(Count==0)
		{
			throw (new Exception());
		}
		return this[Count-1];
	}
	internal bool Y()
	{
		return Count==0;
	}
	internal object v(int index)
	{
		return this[index];
	}
	internal object s(int index)
	{
		return this[index];
	}
	/// <summary>
	/// Removes only the first equal item. When no item is found it returns false and changes
	/// nothing.
	/// </summary>
	internal virtual bool kN(object item)
	{
		bool found=IndexOf(item)!=-1;
		if(found)
		{
			RemoveAt(IndexOf(item));
		}
		return found;
	}
	internal virtual void ky(int index)
	{
		RemoveAt(index);
		return;
	}
	/// <summary>
	/// Items are joined with ", " inside brackets. A null item appends nothing, so the items 1,
	/// null, x print as [1, , x].
	/// </summary>
	public override string ToString()
	{
		StringBuilder builder=new StringBuilder();
		builder.Append('[');
		for(int i=0;i<this.Count;i++)
		{
			if(i>0)
			{
				builder.Append(", ");
			}
			builder.Append(this[i]);
		}
		builder.Append(']');
		return builder.ToString();
	}
	/// <summary>
	/// A shallow copy: the new list holds the same item references.
	/// </summary>
	public override object Clone()
	{
		return new RCi(this);
	}
}
}
