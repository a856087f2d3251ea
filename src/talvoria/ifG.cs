namespace talvoria {
/* Input stream that handles dots at the start of lines. */
internal sealed class ifG : RCD
{
    private const byte Dot = (byte)46;  /* '.' */
    private const byte LineFeed = (byte)10;  /* '\n' */
  private int position;   /* offset of the next decoded byte. */
  private int length;  /* the length of the decoded data */
    internal RCD U; /* The Input stream being decoded. */
    private byte[] buffer = new byte[0];
    private bool atLineStart = true;
    internal ifG(RCD source)
  {
        U = source;
    }
    public override int tm()
  {
        /* Create a holder of length one. */
    byte[] bytes = new byte[1];
        if(EF(bytes, 0, 1) != -1)
    {
      return (bytes[0] & 0xFF);
    }
    return -1;
  }
    /// <summary>
    /// Reads come out of a refill buffer; when the request is larger than what is held, the unread
    /// bytes are moved to the front of a buffer of the request's size and the rest is filled from
    /// U.
    /// </summary>
    public override int EF(byte[] destination, int offset, int count)
    {
        if(count > length)
        {
            byte[] previous = buffer;
            buffer = new byte[count];
            RBH.Y(previous, this.position, buffer, 0, this.length);
            // The source may return fewer bytes than asked, so length grows only by nBytes, which
            // may leave fewer than count bytes available.
            int nBytes = U.EF(buffer, length, count - length);
            if(nBytes == -1)
            {
                // End of input with nothing held reports -1; leftover bytes are still handed out
                // first.
                if(length == 0)
                {
                    return -1;
                }
            }
            else
            {
                length += nBytes;
            }
            this.position = 0;
        }
        int written;
        /* Scan for dots at line starts. */
        written = 0;
        int limit = this.position + this.length;
        while(written < count && this.position < limit)
        {
            // A dot at a line start is written once without advancing position, so the same dot
            // byte is read again and copied by the else branch on the next pass; ".x" comes out as
            // "..x".
            if (buffer[this.position] == Dot && this.atLineStart)
            {
                destination[written++] = (byte)'.';
                this.atLineStart = false;
            }
            else
            {
                // Only LF marks a new line, so the byte after "\n" counts as a line start whether
                // or not CR came first.
                this.atLineStart = buffer[this.position] == LineFeed;
                destination[written++] = buffer[this.position++];
            }
        }
        // Leaves length as the bytes still unread after position, which the next call moves to the
        // front.
        this.length = limit - this.position;
        return written;
    }
    public override void tG()
    {
        U.tG();
    }
}
}
