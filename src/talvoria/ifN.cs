using System;
using System.Security.Cryptography;
namespace talvoria {
/* An output stream that encrypts data before writing it. */
internal sealed class ifN : RCD
{
    private RCD output;            /* the output stream */
    private ICryptoTransform encryptor; /* the symmetric key cipher */
    private byte[] buffer;           /* the output buffer */
    private int count;            /* index into array */
    /* Create an encrypted output stream
    * @param output the output stream to use
    * @param encryptor the symmetric key cipher to use for encryption */
    public ifN(RCD output, ICryptoTransform encryptor)
  {
        this.output = output;
        this.encryptor = encryptor;
        // Input is held until ten thousand of the sizes from Yx.n are buffered, and is encrypted
        // only in whole buffers or at the end.
        buffer = new byte[Yx.n(encryptor) * 10000];
    }
    public override void AV()
    {
        v(true);
        output.AV();
    }
    /// <summary>
    /// A full buffer is encrypted before the byte is added, so count never goes past buffer.Length.
    /// </summary>
    public override void PC(int b)
    {
        if(count >= buffer.Length)
        {
            v(false);
        }
        buffer[count++] = (byte)b;
    }
    public override void PC(byte[] bytes)
  {
        EN(bytes, 0, bytes.Length);
    }
    public override void EN(byte[] bytes, int start, int length)
    {
        for(int i = 0; i < length; )
        {
            if(count >= buffer.Length)
            {
                v(false);
            }
            // Copies as much as fits; the loop encrypts each full buffer before copying more.
            int l = Math.Min(length - i, buffer.Length - count);
            RBH.Y(bytes, start + i, buffer, count, l);
            i += l;
            count += l;
        }
    }
    /// <summary>
    /// Non-final flushes happen only on a full buffer and use TransformBlock; finish or a partial
    /// buffer uses TransformFinalBlock, which pads and ends the cipher, so nothing may be written
    /// after a final flush.
    /// </summary>
    public void v(bool finish)
    {
        // An empty buffer writes nothing, not even final padding.
        if(count == 0)
        {
            return;
        }
        try
        {
            if(count == buffer.Length && !finish)
            {
                byte[] encrypted = new byte[Yx.B(encryptor) * 10000];
                int bytesWritten = encryptor.TransformBlock(buffer, 0, count, encrypted, 0);
                output.EN(encrypted, 0, bytesWritten);
            }
            else
            {
                output.PC(encryptor.TransformFinalBlock(buffer, 0, count));
            }
        }
        catch(Exception e)
        {
            throw new RBi(2801, "Error Encrypting data: " + RBi.U(e));
        }
        // Reset only after a successful write; when the write fails the buffered data stays.
        count = 0;
    }
    /// <summary>
    /// Flushes the final block before closing the stream underneath.
    /// </summary>
    public override void tG()
    {
        this.AV();
        output.tG();
    }
}
}
