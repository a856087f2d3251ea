namespace Ixvazo 
{
using System;
using System.IO;

internal sealed class ReadFileStream : ByteStream2
{
  /// <summary>
  /// Opens by the token's U() name for shared read; any failure is rethrown as IOException.
  /// </summary>
  internal ReadFileStream(AccessToken file) : this(file.U())
  {
  }
  
  internal ReadFileStream(string name)
  {
	try
	{
	  stream = AccessToken.x(name, FileMode.Open, FileAccess.Read, FileShare.Read);
	}
	catch (Exception ioe)
	{
	  // Wraps every failure, including argument errors, as IOException with the original as inner
	  // exception.
	  throw new IOException(ioe.Message, ioe);
	}
  }
}
}
