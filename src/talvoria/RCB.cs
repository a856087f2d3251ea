/*
 * Opens a file as a write-only RCD stream, either truncating it or appending to it, with no
 * sharing unless a FileShare is given. Any failure while opening is rethrown as an IOException
 * that wraps the original.
 */
using System;
using System.IO;
namespace talvoria{
internal sealed class RCB:RCD
{
	internal RCB(RBz file):this(file.bb(),false)
	{
	}
	internal RCB(RBz file,bool append):this(file.bg(),append)
	{
	}
	internal RCB(string path):this(path,false)
	{
	}
	internal RCB(string path,bool append):this(path,append,FileShare.None)
	{
	}
	internal RCB(string path,bool append,FileShare share)
	{
		try
		{
			A = RBz.v(path,(append==true?(FileMode.Append):(FileMode.Create)),FileAccess.Write,share);
		}catch(Exception error)
		{
			throw (new IOException(error.Message,error));
		}
	}
}
}
