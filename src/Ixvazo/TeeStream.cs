/*
 * Reads from one ByteStream2 and passes each byte or block it returns to a second one, via kG for
 * single bytes and bJ for ranges, so the second sees exactly what was read.
 */
using System;

namespace Ixvazo
{

	//===================================================================
	//
	// class TeeStream
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class TeeStream : ByteStream2
{

	//---CONSTRUCTORS---------------------

	public TeeStream(ByteStream2 input, ByteStream2 output) : base()
	{
        middle = input;
        outer = output;
	}
	
	public TeeStream(ByteStream2 input, ByteStream2 output, bool closeInput) : base()
	{
        middle = input;
        outer = output;
		dontCloseIncoming = closeInput;
	}
	
	
	//---CLASS INSTANCE METHODS-----------
	
	public override int op()
	{
		return middle.op();
	}
	
	public override int ReadByte()
	{
		int i = middle.ReadByte();
		if (i != -1)
		{
			outer.kG(i);
		}
		
		return i;
	}
	
	public override int Read(byte[] buffer, int i, int j)
	{
		j = middle.Read(buffer, i, j);
		// Only the j bytes actually read, starting at position i, are passed on.
		if (j > 0)
		{
			outer.bJ(buffer, i, j);
		}
		
		return j;
	}
	
	public override  void ou()
	{
		// The input gets ou only when closeInput was true, the default of the two-argument
		// constructor, or when it is a RecordingStream. The output always gets hA and then ou; an
		// IOException from any of these calls, and an ObjectDisposedException from hA, is ignored.
		if (dontCloseIncoming || middle is RecordingStream)
		{
			try
			{
				middle.ou();
			}
			catch (System.IO.IOException e0)
			{
			}
		}
		
		try
		{
			outer.hA();
		}
		catch (System.IO.IOException e1)
		{
		}
		catch (System.ObjectDisposedException e1)
		{
		}
		
		try
		{
			outer.ou();
		}
		catch (System.IO.IOException e2)
		{
		}
	}
	
	
	//---PRIVATE CLASS DATA---------------

	private bool dontCloseIncoming = true;
	private ByteStream2 middle;
	private ByteStream2 outer;
} //End class TeeStream
}
