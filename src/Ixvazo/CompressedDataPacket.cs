/*
 * Holds the body of a compressed data packet (tag 8): one algorithm octet followed by compressed
 * bytes. Algorithm codes 1, 2 and 3 select deflate, zlib and bzip2 stream classes. Whole-buffer
 * work goes through Compress and Decompress, which run the data through a MemoryOutputStream or a
 * ByteArrayDataSource. Streaming work goes through the FillBuffer and FlushBuffer overrides. These
 * build a decoding chain over CompressedPayloadReader or an encoding chain over
 * CompressedPayloadWriter on first use and keep it in Compressor or Decompressor for later calls.
 * OnFinishing closes the encoding chain, so FlushBuffer must have run at least once before it.
 */
using System;

namespace Ixvazo
{
internal sealed class CompressedDataPacket : PacketStream {
  private byte algorithm;

  /// <summary>
  /// Level handed to the deflate, zlib and bzip2 encoders; it starts at 4 and is read and set
  /// through IsNeedingDecode and EnsureAvailable.
  /// </summary>
  private int level;

  private TextBuffer data = new TextBuffer();

  /// <summary>
  /// Decoding chain used by FillBuffer; null until FillBuffer's first call, then reused for every
  /// later read.
  /// </summary>
  internal ByteStream2 Compressor;

  /// <summary>
  /// Encoding chain used by FlushBuffer and closed by OnFinishing; null until the first flush.
  /// </summary>
  internal ByteStream2 Decompressor;

  public CompressedDataPacket() {
    this.SetTag(8);
    algorithm = 1;
    level = 4;
    Compressor = null;
    Decompressor = null;
  }

  public byte GetAlgorithm() {
    this.EnsureParsed();
    return algorithm;
  }

  public void SetAlgorithm(byte c) {
    if (algorithm != c) {
      algorithm = c;
      this.MarkNeedsEncode();
    }
  }

  public byte[] GetData() {
    this.EnsureParsed();
    return data.GetBytes();
  }

  public int GetBody() {
    this.EnsureParsed();
    return data.GetLength();
  }

  /// <summary>
  /// Replaces the stored compressed bytes with c and length f and marks the packet for re-encoding;
  /// Compress uses it to store its output.
  /// </summary>
  public void ReadChunk(byte[] c, int f) {
    data.Assign(c, f);
    this.MarkNeedsEncode();
  }

  public int IsNeedingDecode() {
    return level;
  }

  public void EnsureAvailable(int c) {
    level = c;
  }

  public override int GetPacketTag() {
    return 1;
  }

  /// <summary>
  /// An unknown algorithm code falls through the switch without wrapping, so the stored bytes are
  /// copied to c as they are.
  /// </summary>
  public void Decompress(TextBuffer c) {
    ByteStream2 f = new ByteArrayDataSource(this.GetData());
    try {
      switch (this.GetAlgorithm()) {
      case 1:
        f = new DecodingStream2(f);
        break;
      case 2:
        f = new ZlibInflateStream(f);
        break;
      case 3:
        f = new Bzip2InflateStream(f, new Bzip2Options(), 4096, 0, false);
        break;
      default:
        break;
      }
      int i = 0;
      byte[] n = new byte[65536];
      // Reads in 65536-byte blocks until the chain returns 0 or -1, appending each block to c.
      while ((i = f.Read(n, 0, n.Length)) > 0) {
        c.Append(n, i);
      }
    } catch (System.IO.IOException t) {
      throw new PgpException((System.Exception)t, 132, "Decompress data failed.");
    }
  }

  public void Compress(byte[] c, int f) {
    // Null input, or a length of zero or less, leaves the stored data unchanged.
    if (c == null || f <= 0) {
      return;
    }
    MemoryOutputStream i = new MemoryOutputStream();
    ByteStream2 n = null;
    try {
      switch (this.GetAlgorithm()) {
      case 1:
        n = new DeflateOutputStream((ByteStream2)i);
        ((DeflateOutputStream)(object)n).SetLevel(level);
        break;
      case 2:
        n = new ZlibDeflateStream((ByteStream2)i);
        ((ZlibDeflateStream)(object)n).SetLevel(level);
        break;
      case 3:
        n = new Bzip2DeflateStream(i, level, null);
        break;
      default:
        // An unknown algorithm stores the input uncompressed.
        this.ReadChunk(c, f);
        return;
      }
      n.Write(c, 0, f);
      // Close comes before ToArray so the encoder's last output is already in the memory stream
      // when it is copied out.
      n.Close();
      byte[] p = i.ToArray();
      this.ReadChunk(p, p.Length);
    } catch (System.IO.IOException t) {
      throw new PgpException((System.Exception)t, 133, "Decompress data failed.");
    }
  }

  protected internal override void FillBuffer() {
    try {
      if (Compressor == null) {
        // The reader pulls raw body chunks from this packet, so the decoder sees the compressed
        // stream; algorithm 0 passes those chunks through unchanged.
        CompressedPayloadReader f = new CompressedPayloadReader(this);
        switch (this.GetAlgorithm()) {
        case 1:
          Compressor = new DecodingStream2((ByteStream2)f);
          break;
        case 2:
          Compressor = new ZlibInflateStream((ByteStream2)f);
          break;
        case 3:
          Compressor = new Bzip2InflateStream(f, new Bzip2Options(), 4096, 0, false);
          break;
        case 0:
          Compressor = f;
          break;
        default:
          throw new PgpException(132, "Unsupported compression algorithm.");
        }
      }
      // Each call resets the buffer and reads up to 131072 bytes; a read of 0 or -1 leaves
      // bufferCount at 0.
      bufferPosition = 0;
      base.bufferCount = 0;
      int c = Compressor.Read(buffer, 0, 131072);
      if (c > 0) {
        base.bufferCount = c;
      }
    } catch (System.IO.IOException n) {
      throw new PgpException((System.Exception)n, 132, "Decompress data failed.");
    }
  }

  protected internal override void FlushBuffer() {
    try {
      if (Decompressor == null) {
        // The writer hands encoder output to this packet's WritePayload; algorithm 0 writes the
        // buffer contents unchanged.
        CompressedPayloadWriter c = new CompressedPayloadWriter(this);
        switch (this.GetAlgorithm()) {
        case 1:
          Decompressor = new DeflateOutputStream((ByteStream2)c);
          ((DeflateOutputStream)(object)Decompressor).SetLevel(level);
          break;
        case 2:
          Decompressor = new ZlibDeflateStream((ByteStream2)c);
          ((ZlibDeflateStream)(object)Decompressor).SetLevel(level);
          break;
        case 3:
          Decompressor = new Bzip2DeflateStream(c, level, null);
          break;
        case 0:
          Decompressor = c;
          break;
        default:
          throw new PgpException(133, "Unsupported compression algorithm.");
        }
      }
      // Writes the pending bufferCount bytes, then empties the buffer for the next fill.
      Decompressor.Write(buffer, 0, base.bufferCount);
      base.bufferCount = 0;
    } catch (System.IO.IOException i) {
      throw new PgpException((System.Exception)i, 133, "Decompress data failed.");
    }
  }

  protected internal override void OnFinishing() {
    try {
      // Closing lets the encoder emit its remaining output; Decompressor is created in
      // FlushBuffer, so that must have run first.
      Decompressor.Close();
    } catch (System.IO.IOException c) {
      throw new PgpException((System.Exception)c, 133, "Decompress data failed.");
    }
  }

  protected internal override void WriteBody(TextBuffer c) {
    // The algorithm octet is always written. The stored bytes follow only when GetTag() is false,
    // and an empty buffer then raises error 131.
    Packet.WriteOctets(c, algorithm, 1);
    if (!GetTag()) {
      if (data.GetLength() <= 0) {
        throw new PgpException(131, PgpCryptoHelper.GetErrorDescription(131));
      }
      c.Append(data.GetBytes(), data.GetLength());
    }
  }

  protected internal override void ReadBody() {
    // Reads the one-octet algorithm, then clears data before copying the body octets into it.
    algorithm = (byte)this.ReadOctets(1);
    data.Clear();
    this.CopyOctets(data, -1);
  }

  public override string ToString() {
    base.ToString();
    textBuffer.Add("\r\n\tCompression Algorithm: ");
    textBuffer.Add(PgpCryptoHelper.GetCompressionAlgorithmName(this.GetAlgorithm()));
    textBuffer.Add("\r\n\tCompressed Data: ");
    // Streamed or GetTag() packets print a placeholder instead of a hex dump, adding the length
    // for new-format headers.
    if (this.IsNewFormat() || this.GetTag()) {
      textBuffer.Add("[Dynamic Data]");
      if (this.IsNewFormat()) {
        textBuffer.Add(", len = ");
        textBuffer.Append(base.GetBody());
      }
    } else {
      PgpCryptoHelper.AppendHexEncoded(this.GetData(), this.GetBody(), textBuffer);
    }
    return textBuffer.GetText();
  }
}
}
