/*
 * Opens an existing file as a read-only RCD stream while other handles may still read and write
 * it. IOExceptions pass through unchanged, and any other failure is wrapped in a new IOException.
 */
using System;
using System.IO;

namespace talvoria{
internal sealed class RCH:RCD
{
	internal RCH(RBz file):this(file.bg())
	{
	}
	internal RCH(string path)
	{
		try
		{
			A = RBz.v(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
		}catch(IOException)
		{
			throw;
		}catch(Exception error)
		{
			throw (new IOException(error.Message,error));
		}
	}
}
}
