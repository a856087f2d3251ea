/*
 * Wraps another ByteStream2 and reads it one byte at a time, turning each CR or LF into CR LF and
 * dropping the LF that directly follows a CR.
 */
namespace Ixvazo
{
  /// <summary>
  /// Preprocesses a stream by converting \r, \n and \r\n line breaks to \r\n.
  /// </summary>
  internal sealed class NewlineNormalizingStream : ByteStream2
  {
    private ByteStream2 _source;
    private bool _skipLineFeed;
    private int _pendingByte = -1;
    internal NewlineNormalizingStream(ByteStream2 src)
    {
      _source = src;
    }

    /// <summary>
    /// Example: source CR LF 'a' yields 13 and remembers the CR, then 10 with _skipLineFeed set,
    /// then drops the source LF by recursing and yields 'a'. A lone LF yields CR LF with no skip.
    /// </summary>
    public override int ReadByte()
    {
      if (_pendingByte != -1)
      {
        if (_pendingByte == 13)
          _skipLineFeed = true;
				
        _pendingByte = -1;
        return 10;
      }

      int c = _source.ReadByte();
      if (_skipLineFeed)
      {
        _skipLineFeed = false;
        if (c == 10)
        {
          return this.ReadByte();
        }
      }

      if (c == 13 || c == 10)
      {
        _pendingByte = c;
        return 13;
      }
      else
        return c;
    }

    public override int Read(byte[] bytes, int start, int length)
    {
      int i = start;
      // Stops after length bytes, at the end of the array, or at end of input (-1), and returns
      // the count written.
      for (int len = 0; len < length && i < bytes.Length; len++, i++)
      {
        int c = this.ReadByte();
        if (c == -1)
          break;

        bytes[i] = (byte)c;
      }
      return i - start;
    }
  }
}
