/*
 * Collects bytes written by the encoders built in CompressedDataPacket.FlushBuffer into a
 * 131072-byte buffer and hands each full buffer to the packet's WritePayload. Flush and Close push
 * whatever partial buffer is left; Close does not stop later writes.
 */
namespace Ixvazo
{
internal sealed class CompressedPayloadWriter : ByteStream2 {
  private CompressedDataPacket packet;

  protected internal int position;

  protected internal byte[] bufferData = new byte[131072];

  internal CompressedPayloadWriter(CompressedDataPacket c) {
    packet = c;
  }

  public override void WriteByte(int c) {
    // A full buffer is handed off only when another byte arrives, so a block of exactly 131072
    // bytes stays pending until Flush or Close.
    if (position >= 131072) {
      this.FlushBuffer();
    }
    // Keeps the low 8 bits, so 0x1FF is stored as 0xFF.
    bufferData[position++] = (byte)(c & 255);
  }

  public override void WriteBytes(byte[] c) {
    this.WriteRange(c, 0, c.Length);
  }

  public override void WriteRange(byte[] c, int d, int e) {
    if (c == null) {
      throw new System.NullReferenceException();
    }
    // The d + e < 0 test catches integer overflow of the end offset.
    if (d < 0 || d > c.Length || e < 0 || d + e > c.Length || d + e < 0) {
      throw new System.Exception();
    }
    if (e == 0) {
      return;
    }
    for (int f = 0; f < e; f++) {
      this.WriteByte((int)c[d + f]);
    }
  }

  public override void Write(string c) {
    this.WriteBytes(StringHelper.GetBytes(c));
  }

  public override void WriteByte(long c) {
    this.WriteByte((int)c);
  }

  public override void WriteByte(char c) {
    this.WriteByte((int)c);
  }

  public override void Flush() {
    this.FlushBuffer();
  }

  public override void Close() {
    this.FlushBuffer();
  }

  protected internal void FlushBuffer() {
    if (packet == null) {
      throw new PgpException(106, PgpCryptoHelper.GetErrorDescription(106));
    }
    // Called even when position is 0, so Flush or Close on an empty buffer passes a zero-length
    // block.
    packet.WritePayload(bufferData, position);
    position = 0;
  }
}
}
