/*
 * A forward-only enumerator over an ArrayList. PP() reports whether items remain, and Pd() returns
 * the next item. Pd() raises RCT past the end or when no list was given. RCk overrides both calls
 * for its tokens.
 */
using System;
using System.Collections;
namespace talvoria{
internal class RCm
{
	private int index;
	private ArrayList items;
	internal RCm()
	{
		index=0;
		items=null;
	}
	internal RCm(ArrayList list)
	{
		index=0;
		items=list;
	}
	public virtual object Pd()
	{
		if(items==null||index>=items.Count)
		{
			throw (new RCT());
		}
		return items[index++];
	}
	public virtual bool PP()
	{
		if(items!=null&&index<items.Count)
		{
			return true;
		}
		return false;
	}
}
}
