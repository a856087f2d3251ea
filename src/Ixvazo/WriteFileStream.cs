namespace Ixvazo 
{
using System;
using System.IO;

internal sealed class WriteFileStream : ByteStream2
{
  /// <summary>
  /// This overload uses d() for the name and truncates, unlike the append overload which uses U().
  /// </summary>
  internal WriteFileStream(AccessToken file) : this(file.d(), false)
  {
  }

  internal WriteFileStream(AccessToken file, bool append) : this(file.U(), append)
  {
  }

  internal WriteFileStream(string name) : this(name, false)
  {
  }

  internal WriteFileStream(string name, bool append) : this(name, append, FileShare.None)
  {
  }

  internal WriteFileStream(string name, bool append, FileShare share)
  {
	try
	{
	  // Append keeps existing content; otherwise the file is created or truncated. The default
	  // share is None, so others cannot open it meanwhile.
	  stream = AccessToken.x(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
	}
	catch (Exception ioe)
	{
	  throw new IOException(ioe.Message, ioe);
	}
  }
}
}
