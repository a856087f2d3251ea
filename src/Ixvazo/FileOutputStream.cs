namespace Ixvazo 
{
using System;
using System.IO;

internal sealed class FileOutputStream : ByteStream2
{
  /// <summary>
  /// This overload uses FullPathStrict() for the name and truncates, unlike the append overload
  /// which uses FullPathOrGiven().
  /// </summary>
  internal FileOutputStream(FilePath file) : this(file.GetAbsolutePath(), false)
  {
  }

  internal FileOutputStream(FilePath file, bool append) : this(file.GetPath(), append)
  {
  }

  internal FileOutputStream(string name) : this(name, false)
  {
  }

  internal FileOutputStream(string name, bool append) : this(name, append, FileShare.None)
  {
  }

  internal FileOutputStream(string name, bool append, FileShare share)
  {
	try
	{
	  // Append keeps existing content; otherwise the file is created or truncated. The default
	  // share is None, so others cannot open it meanwhile.
	  stream = FilePath.OpenFileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
	}
	catch (Exception ioe)
	{
	  throw new IOException(ioe.Message, ioe);
	}
  }
}
}
