/*
 * Adapts a CompressedDataPacket into a byte stream for the decoders built in its FillBuffer. Bytes
 * are pulled from the packet body in 131072-byte chunks into a local buffer and handed out one at
 * a time, with -1 signalling the end.
 */
using System;

namespace Ixvazo
{
internal sealed class CompressedPayloadReader : ByteStream2 {
private CompressedDataPacket packet;

 protected internal int readPosition;

 protected internal int readLength;

 protected internal byte[] buffer = new byte[131072];

internal CompressedPayloadReader(CompressedDataPacket b) {
  packet = b;
}

public override int ReadByte() {
  int b = -1;
  if (readPosition >= readLength) {
    this.FillBuffer();
    if (readLength == 0) {
      return b;
    }
  }
  b = buffer[readPosition++] & 255;
  return b;
}

public override int ReadBytes(byte[] b) {
  return this.Read(b, 0, b.Length);
}

/// <summary>
/// Returns 0 for a zero count and -1 if nothing is left. Otherwise it copies until d bytes or the
/// end: for example, d = 10 with 4 bytes left returns 4. An IOException after the first byte ends
/// the read with the bytes copied so far.
/// </summary>
public override int Read(byte[] b, int c, int d) {
  if (b == null) {
    throw new System.NullReferenceException();
  }
  if (c < 0 || d < 0 || d > b.Length - c) {
    throw new System.Exception();
  }
  if (d == 0) {
    return 0;
  }
  int e = this.ReadByte();
  if (e == -1) {
    return -1;
  }
  b[c] = (byte)e;
  int f = 1;
  try {
    for (; f < d; f++) {
      e = this.ReadByte();
      if (e == -1) {
        break;
      }
      b[c + f] = (byte)e;
    }
  } catch (System.IO.IOException) {
  }
  return f;
}

protected internal void FillBuffer() {
  if (packet == null) {
    throw new PgpException(105, PgpCryptoHelper.GetErrorDescription(105));
  }
  readPosition = 0;
  readLength = 0;
  // The cast picks PacketStream's count-returning ReadChunk; CompressedDataPacket's own ReadChunk
  // with the same parameters would replace the stored data instead.
  int b = ((PacketStream)packet).ReadChunk(buffer, 131072);
  if (b > 0) {
    readLength = b;
  }
}
}
}
