/*
 * Splits a string into tokens separated by any character from a delimiter set, and can optionally
 * return each delimiter as a one-character token. position marks where the last token ended. e()
 * looks ahead and stores the next token start in nextPosition, and v() reuses it unless p() has
 * changed the delimiters since. maxDelimiter lets each scan reject characters above the largest
 * delimiter without searching the set.
 */
using System;
namespace talvoria{
internal sealed class RCk:RCm
{
	private int position;
	private int nextPosition;
	private int length;
	private string text;
	private string delimiters;
	private bool returnDelimiters;
	private bool delimitersChanged;
	private char maxDelimiter;
	private void UpdateMaxDelimiter()
	{
		if(delimiters==null)
		{
			maxDelimiter='\0';
			return;
		}
		char max='\0';
		for(int i=0;i<delimiters.Length;i++)
		{
			char current=delimiters[i];
			if(max<current)
			{
				max=current;
			}
		}
		maxDelimiter=max;
	}
	/// <summary>
	/// When delimiters are returned as tokens, nothing is skipped and start comes back unchanged.
	/// </summary>
	private int SkipDelimiters(int start)
	{
		if(delimiters==null)
		{
			throw (new NullReferenceException());
		}
		int index=start;
		for(;!returnDelimiters&&index<length;index++)
		{
			char current=text[index];
			if(current>maxDelimiter||delimiters.IndexOf(current)<0)
			{
				break;
			}
		}
		return index;
	}
	/// <summary>
	/// Stops at the first delimiter. If that delimiter is at start and delimiters are returned, it
	/// becomes the token by itself, so "a,b" with "," yields a, then ",", then b.
	/// </summary>
	private int ScanToken(int start)
	{
		int index=start;
		for(;index<length;index++)
		{
			char current=text[index];
			if(current<=maxDelimiter&&delimiters.IndexOf(current)>=0)
			{
				break;
			}
		}
		// Callers pass a start below length only, so text[index] is in range here.
		if(returnDelimiters&&start==index)
		{
			char delimiter=text[index];
			if(delimiter<=maxDelimiter&&delimiters.IndexOf(delimiter)>=0)
			{
				index++;
			}
		}
		return index;
	}
	internal RCk(string input,string delimiterChars,bool returnDelims)
	{
		position=0;
		// -1 means no look-ahead is stored.
		nextPosition=-1;
		delimitersChanged=false;
		if(input==null)
		{
			input="";
		}
		text=input;
		length=input.Length;
		delimiters=delimiterChars;
		returnDelimiters=returnDelims;
		UpdateMaxDelimiter();
	}
	internal RCk(string input,string delimiterChars):this(input, delimiterChars, false)
	{
	}
	/// <summary>
	/// The default delimiters are space, tab, newline, carriage return and form feed.
	/// </summary>
	internal RCk(string input):this(input, " \t\n\r\u000C", false)
	{
	}
	internal bool e()
	{
		nextPosition=SkipDelimiters(position);
		return nextPosition<length;
	}
	internal string v()
	{
		// Uses the look-ahead from e() if one is stored and the delimiters are unchanged.
		// Otherwise it skips delimiters again from position.
		position=nextPosition>=0&&!delimitersChanged?nextPosition:SkipDelimiters(position);
		delimitersChanged=false;
		nextPosition=-1;
		// When no token is left, v() raises a plain Exception, not RCT.
		if(position>=length)
		{
			throw (new Exception());
		}
		int start=position;
		position=ScanToken(position);
		return text.Substring(start,position-start);
	}
	/// <summary>
	/// The new delimiter set holds for this call and all later ones. The changed flag makes v()
	/// rescan instead of trusting a look-ahead computed with the old set.
	/// </summary>
	internal string p(string newDelimiters)
	{
		delimiters=newDelimiters;
		delimitersChanged=true;
		UpdateMaxDelimiter();
		return v();
	}
	public override bool PP()
	{
		return e();
	}
	public override object Pd()
	{
		return v();
	}
	/// <summary>
	/// Counts the tokens left after position without moving it. "a  b" with the default delimiters
	/// gives 2.
	/// </summary>
	internal int D()
	{
		int count=0;
		int index=position;
		while(index<length)
		{
			index=SkipDelimiters(index);
			if(index>=length)
			{
				break;
			}
			index=ScanToken(index);
			count++;
		}
		return count;
	}
}
}
