/*
 * Writes text to a ByteStream2's underlying stream through a StreamWriter whose encoding is chosen
 * from a charset name; Close flushes and releases it.
 */
namespace Ixvazo 
{
using System;
using System.Text;
using StreamWriter = System.IO.StreamWriter;

/// <summary>
/// Implemented to ease the porting from Java. 
/// </summary>
internal class TextStreamWriter
{
  private StreamWriter writer;

  internal TextStreamWriter(ByteStream2 fOut, string charsetName)
  {
	Encoding encoding = DefaultEncoding;
	// Null, empty, "utf8" or "utf-8" in any case give UTF-8 without a byte order mark; other names
	// go to Encoding.GetEncoding, which throws on unknown ones.
	if (!string.IsNullOrEmpty(charsetName))
	{
	  if (string.Equals(charsetName, "utf8", StringComparison.InvariantCultureIgnoreCase) || string.Equals(charsetName, "utf-8", StringComparison.InvariantCultureIgnoreCase))
	  {
		encoding = DefaultEncoding;
	  }
	  else
	  {
		encoding = Encoding.GetEncoding(charsetName);
	  }
	}
	writer = new StreamWriter(fOut.stream, encoding);
  }

  internal void WriteString(string str)
  {
	writer.Write(str);
  }

  internal void WriteChars(char[] chr, int st, int end)
  {
	// The third argument is passed to StreamWriter as a character count.
	writer.Write(chr, st, end);
  }

  internal TextStreamWriter Append(string str)
  {
	writer.Write(str);
	return this;
  }

  internal TextStreamWriter AppendChar(char c)
  {
	writer.Write(c);
	return this;
  }

  internal void Flush()
  {
	writer.Flush();
  }

  internal void Close()
  {
	// Setting writer to null makes a second Close do nothing.
	if (writer != null)
	{
	  writer.Flush();
	  writer.Close();
	  writer = null;
	}
  }

  /// <summary>
  /// A UTF8 encoding without preamble
  /// </summary>
  private static readonly Encoding DefaultEncoding = new UTF8Encoding(false);
}
}
