namespace Ixvazo 
{
using System;
using System.IO;

internal sealed class FileInputStream : ByteStream2
{
  /// <summary>
  /// Opens by the path's FullPathOrGiven() name for shared read; any failure is rethrown as
  /// IOException.
  /// </summary>
  internal FileInputStream(FilePath file) : this(file.GetPath())
  {
  }
  
  internal FileInputStream(string name)
  {
	try
	{
	  stream = FilePath.OpenFileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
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
