namespace Ixvazo 
{
using System;
using System.IO;

/// <summary>
/// Implemented to ease porting .NET/Java code. 
/// </summary>
internal sealed partial class RandomAccessFile
{
  private Stream stream;
  private bool fileBacked;

  private void reinitFileStream(String filePath, String mode)
  {
	try
	{
	  if (mode.Equals("r"))
	  {
		// Read mode shares ReadWrite so other writers can keep the file open.
		stream = File.Open(filePath, FileMode.Open, FileAccess.Read,FileShare.ReadWrite);
	  } 
	  else if (mode.Equals("w"))
	  {
		// OpenWrite does not truncate; writing fewer bytes leaves old trailing content.
		stream = File.OpenWrite(filePath);
	  } 
	  else if (mode.Equals("rw"))
	  {
		stream = File.Open(filePath,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.ReadWrite);
	  } 
	  else
	  {
		// Only "r", "w" and "rw" are accepted; the comparison is case-sensitive.
		throw new IOException("Invalid argument to RandomAccessFile constructor.");
	  }
	}
	catch (UnauthorizedAccessException uea)
	{
	  // Only access-denied errors are converted; the inner exception is not kept.
	  throw new IOException(uea.Message);
	}
	fileBacked = true;
  }

  internal RandomAccessFile()
  {
  }

  internal RandomAccessFile(FilePath file, string mode)
  {
	reinitFileStream(file.GetAbsolutePath(), mode);
  }

  internal RandomAccessFile(string name, string mode)
  {
	reinitFileStream(name, mode);
  }

  // Uses the wrapped stream itself; closing this object closes it.
  internal RandomAccessFile(ByteStream2 source)
  {
	stream = source;
  }

  // Reads and writes the array in place; its length is fixed.
  internal RandomAccessFile(byte[] data)
  {
	stream = new MemoryStream(data);
  }

  // Close the file, it will release the file system resource explicitly.
  public void Close()
  {
	stream.Close();
  }

  // Returns the current offset of this file pointer.
  public long GetPosition()
  {
	return stream.Position;
  }

  // Returns the length of the file.
  internal long Length
  {
	get
	{
	  return stream.Length;
	}
  }
   
  // Read the one byte and convert byte to int.
  public int Read()
  {
	return stream.ReadByte();
  }

  // Same as java.io.RandomAccessFile.read(byte[] b).
  // Read len bytes to byte array b. 
  public int Read(byte[] b)
  {
	return this.Read(b, 0, b.Length);
  }

 // Same as java.io.RandomAccessFile.read(byte[] b).
 // Read len bytes to byte array b. Start read from orgOffset of array b.
 // Please make sure len is not more then the real length of array b.
  public int Read(byte[] b, int orgOffset, int len)
  {
	if (len == 0)
	  return 0;

	int ret = stream.Read(b, orgOffset, len);
	// Maps end of stream to -1 like Java; 0 is returned only when len is 0.
	return (ret == 0) ? -1 : ret;
  }
 
  public string ReadLine()
  {
	ByteBuffer bytebuffer = new ByteBuffer();
	int curVal;

	while ((curVal = stream.ReadByte()) != -1)
	{
	  // Treats CR, LF and CRLF as line ends; a lone CR steps back so the next byte is not lost.
	  if (curVal == 13)
	  {
		// second char after '\r' is '\n'
		int lv = stream.ReadByte();
		curVal = lv;
		if (lv == 10 || curVal == -1)
		{
		  break;
		}
		else // move back one byte
		{
		  // Requires a seekable stream.
		  stream.Position--;
		  break;
		}
	  }
	  else if (curVal == 10)
	  {
		break;
	  }
	  else
	  {
		bytebuffer.AppendByte((byte) curVal);
	  }
	}
	// End of file yields an empty string, not null, so it cannot be told from an empty line.
	return TextCodec.DecodeDefault(bytebuffer.ToArray());
  }

  public byte ReadRequiredByte()
  {
	int value = stream.ReadByte();
	if (value == -1)
	  throw new IOException("EOF");
	return (byte) value;
  }
  
  // Sets the file-pointer offset, measured from the beginning of this file,
  // at which the next read or write occurs. 
  public void Seek(long offset)
  {
	 stream.Seek(offset, SeekOrigin.Begin);
  }

  public void SetLength(long width)
  {
	 stream.SetLength(width);
  }
  

  //write a byte
  public void WriteByte(int oneByte)
  {
	stream.WriteByte((byte)oneByte);
  }

  public void Write(byte[] Data)
  {
	Write(Data, 0, Data.Length);
  }
  
  public void Write(byte[] Data, int start, int dataLen)
  {
	stream.Write(Data, start, dataLen);
  }
  
  /// <summary>
  /// Reads and discards the bytes, returning how many were read; 0 at end of file or for length
  /// below 1.
  /// </summary>
  public int ReadBytes(int length)
  {
	if (length < 1)
	{
	  return 0;
	}
	else
	{
		byte[] bytes = new byte[length];
		int ret = this.Read(bytes, 0, length);
		if (ret > 0)
		{
		  return ret;
		}
		else
		{
		  return 0;
		}
	}
  }

  public void Flush()
  {
	stream.Flush();
  }

  // True when opened from a path, false over a stream or an array.
  internal bool IsFileBacked()
  {
	return fileBacked;
  }

  public void S()
  {
	Close();
  }

  internal long d
  {
	get
	{
	  return Length;
	}
  }

  public long GetFilePointer()
  {
	return GetPosition();
  }

  public long X()
  {
	return GetPosition();
  }

  public void P(long offset)
  {
	Seek(offset);
  }

  public void SeekTo(long offset)
  {
	Seek(offset);
  }

  public int I()
  {
	return Read();
  }

  // The next byte; throws at the end instead of returning -1.
  public byte ReadByte()
  {
	return ReadRequiredByte();
  }

  public int a(byte[] b, int orgOffset, int len)
  {
	return Read(b, orgOffset, len);
  }

  public int SkipBytes(int length)
  {
	return ReadBytes(length);
  }
}
}
