/*
 * Adapts several byte sources and sinks to System.IO.Stream and moves data between them in chunks.
 * The relay-backed streams pull or push batches of up to 131072 bytes through a TextBuffer and an
 * IEventRelay callback. The block streams walk a Folder's FileIndices in order, splitting one
 * continuous byte flow into per-entry segments sized by each FileEntryState and keeping a checksum
 * per segment. AeadTransform frames data as packets of a 4-byte length, a body and a tag, and
 * advances the IV after each packet. The remaining classes buffer or forward to file, temp-backed,
 * concatenated or ByteStream2 objects, and most Stream subclasses here throw on the operations
 * their direction does not support.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
namespace Ixvazo
{
    internal sealed partial class BufferedReadStream4 : Stream
    {
        /// <summary>
        /// Holds bytes the relay has delivered that Refill has not yet moved into readBuffer;
        /// Refill removes each batch from its start as it consumes it.
        /// </summary>
        private TextBuffer queue;
        /// <summary>
        /// Fixed 131072-byte window that Read and ReadNextByte serve from; only the range from
        /// readPos up to readCount holds unread bytes.
        /// </summary>
        private byte[] readBuffer;
        /// <summary>
        /// Index of the next unread byte in readBuffer; once readPos reaches readCount the window
        /// is spent and Refill must run before more bytes can be served.
        /// </summary>
        private int readPos;
        /// <summary>
        /// Number of valid bytes in readBuffer after the last Refill; a value of 0 right after a
        /// Refill is the end-of-input signal.
        /// </summary>
        private int readCount;
        /// <summary>
        /// Relay asked, through ReportReadProgress, to supply more input whenever queue is empty.
        /// </summary>
        private IEventRelay source;
        /// <summary>
        /// Starts with readPos and readCount both 0, so the very first read finds the window spent
        /// and triggers Refill.
        /// </summary>
        internal BufferedReadStream4(IEventRelay relay)
        {
            queue = new TextBuffer();
            readBuffer = new byte[131072];
            readPos = 0;
            readCount = 0;
            source = relay;
        }
        /// <summary>
        /// Returns the next byte as a value from 0 to 255, or -1 when a Refill leaves readCount at
        /// 0 because the relay supplied nothing more.
        /// </summary>
        public int ReadNextByte()
        {
            int result = -1;
            if (readPos >= readCount)
            {
                Refill();
                if (readCount == 0)
                {
                    return result;
                }
            }
            // The mask keeps the result in 0 to 255, so a data byte can never be confused with the
            // -1 end marker.
            result = readBuffer[readPos++] & 255;
            return result;
        }
        /// <summary>
        /// Takes the first byte through ReadNextByte so an exhausted source returns 0 at once, then
        /// copies whole runs from readBuffer, refilling between runs, until count is met or the
        /// relay runs dry. Example: count 10 with 3 bytes left in the window gives 1 byte, then a
        /// run of 2, then a Refill supplies the remaining 7.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = ReadNextByte();
            if (read == -1)
            {
                return 0;
            }
            buffer[offset] = (byte)read;
            // From here read counts bytes delivered rather than holding the byte value, and it
            // doubles as the destination index relative to offset.
            read = 1;
            count--;
            int chunk = 0;
            while (count > 0)
            {
                if (readPos >= readCount)
                {
                    Refill();
                    if (readCount == 0)
                    {
                        // Partial result: returns the bytes gathered before the relay ran out
                        // instead of blocking or throwing.
                        return read;
                    }
                }
                // Takes the smaller of what the caller still wants and what remains in the window,
                // so a run never crosses a Refill.
                chunk = count < readCount - readPos ? count : readCount - readPos;
                PgpCryptoHelper.TransformBytes(readBuffer, readPos, buffer, read + offset, chunk);
                count -= chunk;
                readPos += chunk;
                read += chunk;
            }
            return read;
        }
        /// <summary>
        /// Always returns 0, so Length carries no size information for this stream.
        /// </summary>
        public int GetStreamLength()
        {
            return 0;
        }
        /// <summary>
        /// Flush, Seek, SetLength and Write all throw PgpException 508, which makes this a
        /// read-only, forward-only stream.
        /// </summary>
        public override void Flush()
        {
            throw new PgpException(508, "Not implemented");
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override void SetLength(long value)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override long Length
        {
            get
            {
                return GetStreamLength();
            }
        }
        public override long Position
        {
            // The getter always returns 0 and the setter ignores its value; reading position is
            // not tracked here.
            get
            {
                return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// Discards the current window, asks the relay for data only when queue is empty, then
        /// moves at most 131072 bytes from the queue's start into readBuffer. Example: a queue of
        /// 200000 bytes yields a window of 131072 and leaves 68928 queued, so the next Refill uses
        /// them without calling the relay.
        /// </summary>
        internal void Refill()
        {
            readPos = 0;
            readCount = 0;
            if (queue.GetLength() <= 0)
            {
                // The relay is expected to append into queue; if it adds nothing, readCount stays
                // 0 and callers treat that as end of input.
                source.ReportReadProgress(queue);
            }
            if (queue.GetLength() > 0)
            {
                readCount = queue.GetLength();
                if (readCount >= 131072)
                {
                    readCount = 131072;
                }
                PgpCryptoHelper.TransformBytes(queue.GetBytes(), 0, readBuffer, 0, readCount);
                // Dropping the consumed prefix keeps the next Refill from serving the same bytes
                // twice.
                queue.RemoveStart(readCount);
            }
        }
    }
    internal sealed partial class BufferedWriteStream : Stream
    {
        /// <summary>
        /// Accumulates written bytes until 131072 or more are held or Flush or Close runs.
        /// </summary>
        private TextBuffer queue;
        /// <summary>
        /// Receives each accumulated batch through ReportWriteProgress.
        /// </summary>
        private IEventRelay target;
        internal BufferedWriteStream(IEventRelay relay)
        {
            queue = new TextBuffer();
            target = relay;
        }
        public void WriteSingleByte(int value)
        {
            // The cast keeps only the low 8 bits of value, so 0x1FF is stored as 0xFF.
            queue.AppendByte((byte)value);
            // Threshold flush: once 131072 or more bytes are queued the whole queue is sent at
            // once, so a single large Write can produce a batch bigger than 131072.
            if (queue.GetLength() >= 131072)
            {
                Flush();
            }
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The slice of count bytes starting at offset is appended, so only the caller's range
            // enters the queue.
            queue.Append(StringHelper.Slice(buffer, offset, count), count);
            if (queue.GetLength() >= 131072)
            {
                Flush();
            }
        }
        /// <summary>
        /// Reports the queue only when it holds data and clears it afterwards, so a Flush with
        /// nothing queued makes no relay call.
        /// </summary>
        public override void Flush()
        {
            if (queue.GetLength() > 0)
            {
                target.ReportWriteProgress(queue);
                queue.Clear();
            }
        }
        /// <summary>
        /// After flushing, reports the queue once more while it is empty, so the relay always
        /// receives a final zero-length batch after the last data batch.
        /// </summary>
        public override void Close()
        {
            Flush();
            queue.Clear();
            target.ReportWriteProgress(queue);
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override void SetLength(long value)
        {
            throw new PgpException(508, "Not implemented");
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                return 0;
            }
        }
        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
    }
    internal sealed partial class AeadTransform : ICryptoTransform, IDisposable
    {
        /// <summary>
        /// AEAD engine, created either as AES-GCM or as ChaCha20-Poly1305 depending on the
        /// useChaCha flag.
        /// </summary>
        private AeadAlgorithm cipher;
        /// <summary>
        /// Non-null only in ChaCha mode; ProcessPacket tests it to choose how the 4-byte length
        /// header is handled.
        /// </summary>
        private ChaCha20Core chacha;
        /// <summary>
        /// In ChaCha mode, bytes 32 to 63 of the supplied key, used only when ComputeTag processes
        /// the 4-byte header.
        /// </summary>
        private byte[] nonce;
        /// <summary>
        /// Buffer for the packet being assembled, sized 4-byte length plus body plus tag; null
        /// between packets, created from the header and cleared once the packet is transformed.
        /// </summary>
        private byte[] packet;
        /// <summary>
        /// Direction fixed at construction; decides whether the header is processed before or after
        /// the length is read and whether a tag is checked or appended.
        /// </summary>
        private bool encrypting;
        private bool disposed;
        /// <summary>
        /// In ChaCha mode the key must hold at least 64 bytes: the first 32 key the AEAD cipher and
        /// the next 32 become nonce for header processing. A ChaCha request while FIPS-compliant
        /// mode is on raises PgpException.
        /// </summary>
        public AeadTransform(byte[] key, byte[] iv, int tagLength, bool encrypt, bool useChaCha)
        {
            try
            {
                if (useChaCha)
                {
                    if (SecurityProvider.FipsCompliantEnabled)
                    {
                        throw new PgpException("Chacha is not supported in FIPS compliance mode.");
                    }
                    cipher = (AeadAlgorithm)(object)CryptoUtilities.CreateSymmetricAlgorithm(AeadAlgorithm.ChaCha20Poly1305AlgorithmName);
                    ((GcmCipher)(object)cipher).SetVerifyOnly(true);
                    // Order matters: nonce is sliced from the full key before key is narrowed to
                    // its first 32 bytes.
                    nonce = StringHelper.Slice(key, 32, 32);
                    key = StringHelper.Slice(key, 0, 32);
                    chacha = new ChaCha20Core();
                }
                else
                {
                    cipher = (AeadAlgorithm)(object)CryptoUtilities.CreateSymmetricAlgorithm("aes-gcm");
                }
                cipher.SetKey(key);
                cipher.SetIV(iv);
                // Later code divides GetTagLength() by 8 to get a byte count, so this value is
                // handled as a number of bits.
                cipher.SetTagLength(tagLength);
            }
            catch (CryptoException2)
            {
            }
            encrypting = encrypt;
        }
        /// <summary>
        /// Resets the ChaCha core, initializes it with nonce, iv and 0, and passes it the 4 header
        /// bytes at offset. With an output array it writes the processed 4 bytes there and returns
        /// 0; with null output it returns them decoded as an Int32, which ProcessPacket uses as the
        /// packet length.
        /// </summary>
        public int ComputeTag(byte[] data, int offset, byte[] iv, byte[] output, int outputOffset)
        {
            chacha.Reset();
            chacha.Initialize(nonce, iv, 0);
            byte[] length = StringHelper.Slice(data, offset, 4);
            chacha.ProcessBytes(length);
            if (output != null)
            {
                SystemUtils.CopyElements(length, 0, output, outputOffset, 4);
                return 0;
            }
            // Decoded with the same StringHelper.ToInt32 call that ProcessPacket uses for the raw
            // header in the other modes.
            return StringHelper.ToInt32(length, 0, 4);
        }
        /// <summary>
        /// Consumes one whole packet from input once available covers it and returns its size, or
        /// returns 0 to ask for more data. The first call with at least 4 bytes fixes the size from
        /// the header; later calls reuse it until enough bytes arrive. Example: length 32 with a
        /// 16-byte tag needs 4 + 32 + 16 = 52 available bytes and returns 52.
        /// </summary>
        public int ProcessPacket(byte[] iv, byte[] input, int offset, int available, byte[] output, int outputOffset)
        {
            if (packet == null)
            {
                // Fewer than 4 bytes cannot hold the header, so nothing is consumed and packet
                // stays null.
                if (available < 4)
                {
                    return 0;
                }
                int packetLength;
                // Decrypting in ChaCha mode takes the length from ComputeTag's result; encrypting,
                // and AES-GCM in both directions, read it straight from the raw header bytes.
                if (chacha != null && !encrypting)
                {
                    packetLength = ComputeTag(input, offset, iv, null, 0);
                }
                else
                {
                    packetLength = StringHelper.ToInt32(input, offset, 4);
                }
                int tagBytes = cipher.GetTagLength() / 8;
                // Rejects negative values and any length for which 4 + length + tag would overflow
                // int, before the array is allocated. Example: with tagBytes 16 the largest
                // accepted length is int.MaxValue - 20.
                if (packetLength < 0 || tagBytes < 0 || packetLength > int.MaxValue - 4 - tagBytes)
                {
                    throw new PgpException(1014, "Invalid packet.");
                }
                packet = new byte[4 + packetLength + tagBytes];
            }
            if (available >= packet.Length)
            {
                try
                {
                    // AES-GCM bodies must be a whole number of 16-byte blocks: a 55-byte packet
                    // with a 16-byte tag has a 35-byte body, and 35 % 16 is 3, so it is rejected.
                    if (chacha == null && (GetPacketSize() - 4 - cipher.GetTagLength() / 8) % 16 != 0)
                    {
                        throw new PgpException(1014, "Invalid packet.");
                    }
                    // Encrypting with ChaCha writes the processed header back into input in place,
                    // before the copy, so the packet and the output carry the processed header.
                    if (chacha != null && encrypting)
                    {
                        ComputeTag(input, offset, iv, input, offset);
                    }
                    // Copies exactly packet.Length bytes; anything after them in input belongs to
                    // the next packet.
                    SystemUtils.CopyElements(input, offset, packet, 0, packet.Length);
                    TransformPacket(iv, packet, output, outputOffset);
                }
                catch (Exception ex)
                {
                    // Every failure inside this block, including the block-size check above, is
                    // rewrapped as error 1015 with the direction and the inner message.
                    string message = "Packet " + (encrypting ? "encryption" : "decryption") + " failed: " + PgpException.GetMessage(ex);
                    throw new PgpException(1015, message);
                }
                int size = packet.Length;
                // Clearing packet makes the next call parse a fresh header.
                packet = null;
                return size;
            }
            return 0;
        }
        /// <summary>
        /// Writes the 4 header bytes to output as they are, then the transformed body, and when
        /// encrypting the tag after it. The header is also set as associated data, so the tag
        /// covers the length. Example: a 52-byte packet with a 16-byte tag transforms the 32 bytes
        /// from index 4 to 35.
        /// </summary>
        private void TransformPacket(byte[] iv, byte[] data, byte[] output, int outputOffset)
        {
            int length = data.Length;
            byte[] header = new byte[4];
            SystemUtils.CopyElements(data, 0, header, 0, header.Length);
            SystemUtils.CopyElements(data, 0, output, outputOffset, 4);
            outputOffset += 4;
            int tagLength = cipher.GetTagLength() / 8;
            ICryptoStream transform = null;
            byte[] result;
            if (encrypting)
            {
                cipher.SetAssociatedData(header);
                cipher.SetIV(iv);
                transform = (ICryptoStream)(object)cipher.CreateEncryptor();
            }
            else
            {
                cipher.SetAssociatedData(header);
                cipher.SetIV(iv);
                byte[] expectedTag = new byte[tagLength];
                // When decrypting, the expected tag is the last tagLength bytes of the packet,
                // handed to the cipher before the decryptor is created.
                SystemUtils.CopyElements(data, length - tagLength, expectedTag, 0, tagLength);
                cipher.SetTag(expectedTag);
                transform = (ICryptoStream)(object)cipher.CreateDecryptor();
            }
            // Body only: skips the 4 header bytes and leaves out the trailing tag, so the tag is
            // never processed as ciphertext.
            result = transform.TransformFinalBlock(data, 4, length - 4 - tagLength);
            SystemUtils.CopyElements(result, 0, output, outputOffset, result.Length);
            if (encrypting)
            {
                // Only the encrypt path appends a tag; the decrypted output holds header plus
                // plaintext alone.
                byte[] tag = transform.GetTag();
                SystemUtils.CopyElements(tag, 0, output, outputOffset + result.Length, tag.Length);
            }
            // iv goes to IncrementCounter after every packet, and the same array is passed to
            // SetIV and ComputeTag for the next packet.
            SshSessionBase.IncrementCounter(iv);
        }
        /// <summary>
        /// Size of the packet in progress, or 0 between packets; ProcessPacket reads it for the
        /// 16-byte block check.
        /// </summary>
        public int GetPacketSize()
        {
            if (packet != null)
            {
                return packet.Length;
            }
            return 0;
        }
        public bool IsReusable()
        {
            return true;
        }
        public bool SupportsMultipleBlocks()
        {
            return true;
        }
        /// <summary>
        /// Reports 16-byte blocks in both directions, the same unit the AES-GCM body check uses.
        /// </summary>
        public int GetInputBlockSize()
        {
            return 16;
        }
        public int GetOutputBlockSize()
        {
            return 16;
        }
        /// <summary>
        /// TransformBlock and TransformFinalBlock do no work, so data passes through this class
        /// only via ProcessPacket.
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            return 0;
        }
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            return null;
        }
        public bool CanReuseTransform
        {
            get
            {
                return IsReusable();
            }
        }
        public bool CanTransformMultipleBlocks
        {
            get
            {
                return SupportsMultipleBlocks();
            }
        }
        public int InputBlockSize
        {
            get
            {
                return GetInputBlockSize();
            }
        }
        public int OutputBlockSize
        {
            get
            {
                return GetOutputBlockSize();
            }
        }
        /// <summary>
        /// Only sets the disposed flag, and a second call returns at once; no other state is
        /// touched.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
        }
        ~AeadTransform()
        {
            ReleaseResources(false);
        }
        public void Dispose()
        {
            ReleaseResources(true);
        }
    }
    internal sealed partial class InputBuffer : InputSource
    {
        /// <summary>
        /// Holds appended bytes; the prefix up to cursor has been read but stays until Commit
        /// removes it.
        /// </summary>
        private ByteBuffer2 buffer;
        /// <summary>
        /// Index of the last byte returned by ReadNext; -1 means nothing has been read since the
        /// last Commit, Reset or exhaustion.
        /// </summary>
        private int cursor;
        public InputBuffer()
        {
            buffer = new ByteBuffer2();
            cursor = -1;
        }
        public void Append(byte[] data)
        {
            buffer.Append(data);
        }
        public void AppendRange(byte[] data, int offset, int count)
        {
            buffer.WriteRange(data, offset, count);
        }
        /// <summary>
        /// Drops the bytes already read (indices 0 to cursor) and sets cursor back to -1, so
        /// reading resumes at the first unread byte, now at index 0. Example: after reading 3 of 10
        /// bytes cursor is 2, and RemoveRange(0, 3) leaves 7.
        /// </summary>
        public void Commit()
        {
            if (cursor >= 0 && buffer.GetLength() > 0)
            {
                buffer.RemoveRange(0, cursor + 1);
                cursor = -1;
            }
        }
        /// <summary>
        /// Advances cursor and returns that byte as 0 to 255. Reading past the end clears the whole
        /// buffer and resets cursor, so at that point all read bytes are discarded and later calls
        /// start on newly appended data.
        /// </summary>
        public override int ReadNext()
        {
            cursor++;
            if (cursor >= 0 && cursor < buffer.GetLength())
            {
                return buffer.ByteAt(cursor) & 255;
            }
            cursor = -1;
            buffer.Clear();
            return -1;
        }
        /// <summary>
        /// Counts unread bytes: the whole buffer before any read, otherwise length minus cursor
        /// minus 1. Example: length 10 and cursor 2 give 7.
        /// </summary>
        public override int GetAvailable()
        {
            if (cursor < 0)
            {
                return buffer.GetLength();
            }
            return buffer.GetLength() - cursor - 1;
        }
        public void Reset()
        {
            buffer.Clear();
            cursor = -1;
        }
    }
    internal sealed partial class ReaderStream : Stream
    {
        /// <summary>
        /// TempBackedStream this wrapper reads from; all reads go straight to it without buffering.
        /// </summary>
        private TempBackedStream inner;
        internal ReaderStream(TempBackedStream source)
        {
            inner = source;
        }
        /// <summary>
        /// Reads one byte from inner through ReadByte and returns it, advancing inner; it does not
        /// report a position.
        /// </summary>
        public int GetPosition()
        {
            return inner.ReadByte();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override void Flush()
        {
        }
        /// <summary>
        /// Length and Position come from inner's read-side counters, and the Position setter
        /// ignores its value.
        /// </summary>
        public override long Length
        {
            get
            {
                return inner.GetReadLength();
            }
        }
        public override long Position
        {
            get
            {
                return inner.GetReadPosition2();
            }
            set
            {
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Not Support seek");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("Not Support set length");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Not Support write");
        }
    }
    internal sealed partial class WriterStream : Stream
    {
        /// <summary>
        /// TempBackedStream this wrapper writes to; writes pass through unbuffered, so Flush has
        /// nothing to do.
        /// </summary>
        private TempBackedStream inner;
        internal WriterStream(TempBackedStream target)
        {
            inner = target;
        }
        public void WriteSingleByte(int value)
        {
            inner.WriteByte(value);
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override void Flush()
        {
        }
        /// <summary>
        /// Length and Position report inner's read-side length and position, and the Position
        /// setter ignores its value.
        /// </summary>
        public override long Length
        {
            get
            {
                return inner.GetReadLength();
            }
        }
        public override long Position
        {
            get
            {
                return inner.GetReadPosition();
            }
            set
            {
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Not support read");
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Not support seek");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("Not support set length");
        }
    }
    internal partial class SubRangeStream : Stream, IReadableStream
    {
        /// <summary>
        /// Underlying file; unless deferSeek is set, every read first seeks it to position.
        /// </summary>
        private RandomAccessFile source;
        /// <summary>
        /// Absolute file offset where the window starts; reported positions and lengths are
        /// relative to it.
        /// </summary>
        private long startOffset;
        /// <summary>
        /// Absolute file offset one past the window's last byte.
        /// </summary>
        private long endOffset;
        /// <summary>
        /// Absolute file offset of the next byte to read, normally between startOffset and
        /// endOffset.
        /// </summary>
        private long position;
        /// <summary>
        /// When true, reads skip the seek and use the file's current offset, and SkipBytes performs
        /// the seek itself.
        /// </summary>
        private bool deferSeek;
        /// <summary>
        /// Positions the file at the window start at once and rethrows an IOException from that
        /// seek as PgpException. Example: offset 100 and length 50 give the window 100 to 149 with
        /// endOffset 150.
        /// </summary>
        public SubRangeStream(RandomAccessFile file, long offset, long length)
        {
            source = file;
            startOffset = offset;
            position = offset;
            endOffset = offset + length;
            deferSeek = false;
            try
            {
                file.SeekTo(position);
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
        }
        public void SetDeferSeek(bool value)
        {
            deferSeek = value;
        }
        /// <summary>
        /// Bytes left in the window, truncated to int.
        /// </summary>
        public int RemainingLength()
        {
            return (int)(endOffset - position);
        }
        /// <summary>
        /// Declared with new, so it runs only through a SubRangeStream reference; returns -1 when
        /// position has reached endOffset.
        /// </summary>
        public new int ReadByte()
        {
            if (position == endOffset)
            {
                return -1;
            }
            if (!deferSeek)
            {
                source.SeekTo(position);
            }
            position++;
            return source.Read() & 255;
        }
        /// <summary>
        /// Clamps count to the bytes left, returns 0 once none remain, and advances position only
        /// by what the file actually returned. Example: position 140, endOffset 150 and count 64
        /// read at most 10 bytes.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count > endOffset - position)
            {
                count = (int)(endOffset - position);
                if (count == 0)
                {
                    return 0;
                }
            }
            try
            {
                if (!deferSeek)
                {
                    source.SeekTo(position);
                }
                int read = source.Read(buffer, offset, count);
                if (read > 0)
                {
                    position += read;
                }
                return read;
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
        }
        /// <summary>
        /// Moves position forward without reading, clamped to the window end; a negative count
        /// skips nothing and returns 0. The seek happens here only in deferred mode, because
        /// otherwise the next read seeks anyway.
        /// </summary>
        public long SkipBytes(long count)
        {
            if (count < 0)
            {
                return 0L;
            }
            if (count > endOffset - position)
            {
                count = endOffset - position;
            }
            position += count;
            if (deferSeek)
            {
                try
                {
                    source.SeekTo(position);
                }
                catch (IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
            return count;
        }
        /// <summary>
        /// Relative to startOffset, so the window always starts at 0 for callers.
        /// </summary>
        public long GetReadPosition()
        {
            return position - startOffset;
        }
        public void Close()
        {
        }
        public long GetReadLength()
        {
            return endOffset - startOffset;
        }
        public ByteStream2 OpenReadStream()
        {
            return (ByteStream2)(Stream)this;
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override void Flush()
        {
        }
        public override long Length
        {
            get
            {
                return endOffset - startOffset;
            }
        }
        public override long Position
        {
            get
            {
                return position - startOffset;
            }
            set
            {
                // Same result as Seek from Begin: the value is taken relative to startOffset.
                position = startOffset + value;
            }
        }
        /// <summary>
        /// Computes the new position from the window start, the current position or the window end,
        /// and returns it relative to startOffset; the file itself is not touched here. Example:
        /// Seek(-5, End) on the window 100 to 150 sets position 145 and returns 45.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    position = startOffset + offset;
                    break;
                case SeekOrigin.Current:
                    position += offset;
                    break;
                case SeekOrigin.End:
                    position = endOffset + offset;
                    break;
            }
            return position - startOffset;
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }
    internal sealed partial class BlockWriteStream : Stream, IWritableStream
    {
        /// <summary>
        /// Its FileIndices list gives, in order, the entry index that each segment of the written
        /// stream belongs to.
        /// </summary>
        private Folder manifest;
        /// <summary>
        /// Entries looked up by index; each entry's Size decides how many bytes its segment takes.
        /// </summary>
        private FileItemList blockTable;
        /// <summary>
        /// Gives a stream for each entry, receives the raw data from Write and the checksum for
        /// each finished segment.
        /// </summary>
        private IStreamSink blockSink;
        /// <summary>
        /// Checksum of the current segment, reset by each BeginBlock and reported by EndBlock.
        /// </summary>
        private Crc32Calculator blockMap;
        /// <summary>
        /// Stream for the current entry; when null, bytes still count toward the segment and its
        /// checksum.
        /// </summary>
        private ByteStream2 blockStream;
        /// <summary>
        /// Position in FileIndices of the segment being filled.
        /// </summary>
        private int blockIndex;
        private bool inBlock;
        /// <summary>
        /// The current entry's Size; the segment closes when blockWritten reaches it.
        /// </summary>
        private long blockLimit;
        private long blockWritten;
        /// <summary>
        /// Total bytes accepted across all segments, reported as Position.
        /// </summary>
        private long writtenCount;
        /// <summary>
        /// Set through SetWriteLength and reported as Length; segment splitting does not use it.
        /// </summary>
        private long totalLength;
        public BlockWriteStream(Folder folder, FileItemList items, IStreamSink sink)
        {
            blockMap = new Crc32Calculator();
            blockSink = sink;
            manifest = folder;
            blockTable = items;
        }
        /// <summary>
        /// Opens a segment if none is open, skipping zero-size entries first, writes the byte and
        /// closes the segment when it reaches its limit. The byte goes to blockStream and the
        /// checksum; WriteData is called from Write alone.
        /// </summary>
        public void WriteSingleByte(int value)
        {
            if (!inBlock)
            {
                SkipEmptyBlocks();
                BeginBlock();
            }
            if (blockStream != null)
            {
                blockStream.WriteByte(value);
            }
            blockMap.Update((byte)value);
            blockWritten++;
            writtenCount++;
            if (blockWritten == blockLimit)
            {
                EndBlock();
                SkipEmptyBlocks();
            }
        }
        /// <summary>
        /// Splits the buffer across consecutive entries, writing min(count, bytes left in the
        /// segment) per pass and closing the segment when it fills. Example: entries of sizes 5, 0
        /// and 8 with a 10-byte write give 5 bytes to the first, open and close the empty second,
        /// and give 5 to the third, which stays open at 5 of 8.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            int index = offset;
            while (count != 0)
            {
                if (blockIndex >= manifest.FileIndices.GetCount())
                {
                    // Past the last entry the method returns, and the rest of the buffer is not
                    // written anywhere.
                    return;
                }
                if (inBlock)
                {
                    long remaining = blockLimit - blockWritten;
                    long chunk = count < remaining ? count : remaining;
                    if (blockStream != null)
                    {
                        try
                        {
                            blockStream.WriteBytes(buffer, index, (int)chunk);
                        }
                        catch (IOException ex)
                        {
                            throw new PgpException(ex);
                        }
                    }
                    // The checksum covers exactly the chunk written to this entry.
                    blockMap.Update(buffer, (uint)index, (uint)(int)chunk);
                    int fileIndex = manifest.FileIndices.GetAt(blockIndex);
                    blockSink.WriteData(fileIndex, buffer, index, (int)chunk);
                    index += (int)chunk;
                    blockWritten += chunk;
                    writtenCount += chunk;
                    remaining -= chunk;
                    count -= (int)chunk;
                    if (remaining == 0)
                    {
                        EndBlock();
                        SkipEmptyBlocks();
                    }
                }
                else
                {
                    SkipEmptyBlocks();
                    BeginBlock();
                }
            }
        }
        /// <summary>
        /// Resets the per-segment count and checksum, then, if an entry remains, loads its Size as
        /// the limit and asks the sink for its stream, passing the entry's IsDeleted flag. Past the
        /// last entry it leaves inBlock false.
        /// </summary>
        private void BeginBlock()
        {
            blockWritten = 0L;
            blockMap.Reset();
            if (blockIndex >= manifest.FileIndices.GetCount())
            {
                return;
            }
            int fileIndex = manifest.FileIndices.GetAt(blockIndex);
            FileEntryState entry = blockTable.GetItem(fileIndex);
            blockLimit = entry.Size;
            blockStream = blockSink.GetStream(fileIndex, entry.IsDeleted);
            inBlock = true;
        }
        /// <summary>
        /// Reports the segment's checksum to the sink for its entry, then moves to the next index
        /// and clears the per-segment state; blockIndex must be a valid FileIndices position when
        /// it runs.
        /// </summary>
        private void EndBlock()
        {
            int fileIndex = manifest.FileIndices.GetAt(blockIndex);
            blockSink.SetOperationResult(fileIndex, (int)blockMap.GetValue());
            blockStream = null;
            blockIndex++;
            blockWritten = 0L;
            blockLimit = 0L;
            inBlock = false;
        }
        /// <summary>
        /// Each zero-size entry still gets a BeginBlock and EndBlock pair, so the sink hands out a
        /// stream and receives a checksum for it although no bytes are written. Stops at the first
        /// non-empty entry or at the end of the list.
        /// </summary>
        private void SkipEmptyBlocks()
        {
            while (blockIndex < manifest.FileIndices.GetCount())
            {
                int fileIndex = manifest.FileIndices.GetAt(blockIndex);
                if (blockTable.GetItem(fileIndex).Size != 0)
                {
                    break;
                }
                BeginBlock();
                EndBlock();
            }
        }
        /// <summary>
        /// Disposes the stream, rethrowing an IOException as PgpException, then sets the index and
        /// segment counters back to 0; writtenCount and totalLength keep their values.
        /// </summary>
        public void Close()
        {
            try
            {
                Dispose();
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
            blockStream = null;
            blockIndex = 0;
            blockWritten = 0L;
            blockLimit = 0L;
            inBlock = false;
        }
        public long GetReadLength()
        {
            return totalLength;
        }
        public void SetWriteLength(long value)
        {
            totalLength = value;
        }
        public ByteStream2 OpenWriteStream()
        {
            return (ByteStream2)(Stream)this;
        }
        /// <summary>
        /// Always 0; this stream reports per-entry checksums through SetOperationResult instead.
        /// </summary>
        public int ReadWriteCode()
        {
            return 0;
        }
        public long GetReadPosition()
        {
            return writtenCount;
        }
        public override void Flush()
        {
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                return GetReadLength();
            }
        }
        public override long Position
        {
            get
            {
                return GetReadPosition();
            }
            set
            {
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }
    internal sealed partial class BlockReadStream : Stream, IReadableStream, ICursor
    {
        /// <summary>
        /// Its FileIndices list gives, in order, the entries whose data this stream reads back to
        /// back.
        /// </summary>
        private Folder manifest;
        private FileItemList blockTable;
        /// <summary>
        /// Supplies a stream for entries without a Source and receives each delivered chunk through
        /// ReportProgress.
        /// </summary>
        private IStreamSource resolver;
        /// <summary>
        /// Checksum of the bytes read from the current entry, stored into that entry's Attributes
        /// when it ends.
        /// </summary>
        private Crc32Calculator blockMap;
        private ByteStream2 blockSource;
        /// <summary>
        /// Reused one-byte buffer, so ReadSingleByte allocates nothing per call.
        /// </summary>
        private byte[] singleByte;
        private int blockIndex;
        private bool inBlock;
        /// <summary>
        /// The current entry's declared Size; reaching it ends the entry.
        /// </summary>
        private long blockLength;
        /// <summary>
        /// Bytes read from the current entry so far; on EndBlock it becomes the entry's Size.
        /// </summary>
        private long blockRead;
        /// <summary>
        /// Bytes delivered across all entries, exposed as Position.
        /// </summary>
        private long totalRead;
        /// <summary>
        /// Sum of blockRead over ended entries, exposed as Length, so it grows only as entries end.
        /// </summary>
        private long completedBytes;
        public BlockReadStream(Folder folder, FileItemList items, IStreamSource source)
        {
            singleByte = new byte[1];
            blockMap = new Crc32Calculator();
            resolver = source;
            manifest = folder;
            blockTable = items;
        }
        /// <summary>
        /// Goes through Read, so entry switching, checksum and progress reporting also apply to
        /// single bytes; -1 means no entry produced data.
        /// </summary>
        public int ReadSingleByte()
        {
            int n = Read(singleByte, 0, 1);
            return n > 0 ? (singleByte[0] & 255) : -1;
        }
        /// <summary>
        /// Returns data from at most one entry per call: once any bytes arrive they are reported
        /// and returned even if count is larger. Example: count 100 with 30 bytes left in an entry
        /// returns 30 and ends that entry, so the next call opens the following one.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int result = 0;
            while (count > 0)
            {
                if (blockIndex >= manifest.FileIndices.GetCount())
                {
                    break;
                }
                if (inBlock)
                {
                    if (blockSource == null)
                    {
                        break;
                    }
                    int read = 0;
                    long chunk = blockLength - blockRead;
                    if (chunk > count)
                    {
                        chunk = count;
                    }
                    try
                    {
                        read = blockSource.ReadBytes(buffer, offset, (int)chunk);
                        if (read > 0)
                        {
                            blockMap.Update(buffer, (uint)offset, (uint)read);
                            blockRead += read;
                            totalRead += read;
                        }
                    }
                    catch (IOException ex)
                    {
                        throw new PgpException(ex);
                    }
                    // A read of 0 or less ends the entry early, and EndBlock then records the
                    // bytes actually read as its Size.
                    if (read <= 0 || blockRead >= blockLength)
                    {
                        EndBlock();
                    }
                    if (read <= 0)
                    {
                        // Nothing was delivered, so the loop goes round again and opens the next
                        // entry.
                        continue;
                    }
                    result = read;
                    resolver.ReportProgress(buffer, offset, result);
                    break;
                }
                BeginBlock();
            }
            return result;
        }
        /// <summary>
        /// Closes the current source and writes results back into its entry: the checksum into
        /// Attributes, blockRead into Size and IsLocked set to true. The index advances even when
        /// no source is open.
        /// </summary>
        private void EndBlock()
        {
            // Runs before the source check, so an entry ended with nothing read adds 0.
            completedBytes += blockRead;
            if (blockSource != null)
            {
                try
                {
                    inBlock = false;
                    blockSource.CloseStream();
                    blockSource = null;
                    // The write-back happens only when blockIndex is a valid FileIndices position.
                    if (blockIndex >= 0 && blockIndex < manifest.FileIndices.GetCount())
                    {
                        FileEntryState entry = blockTable.GetItem(manifest.FileIndices.GetAt(blockIndex));
                        entry.Attributes = (int)blockMap.GetValue();
                        entry.IsLocked = true;
                        entry.Size = blockRead;
                    }
                }
                catch (IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
            blockIndex++;
            blockLength = 0L;
            blockRead = 0L;
        }
        public long GetReadPosition()
        {
            return totalRead;
        }
        public long GetReadLength()
        {
            return completedBytes;
        }
        public ByteStream2 OpenReadStream()
        {
            return (ByteStream2)(Stream)this;
        }
        public void Close()
        {
            EndBlock();
        }
        /// <summary>
        /// From blockIndex onward, takes the entry's own Source if set, otherwise asks the resolver
        /// by the entry's Kind; entries for which neither yields a stream are passed over. Leaves
        /// inBlock false if no entry remains.
        /// </summary>
        private void BeginBlock()
        {
            blockMap.Reset();
            blockRead = 0L;
            blockLength = 0L;
            while (blockIndex < manifest.FileIndices.GetCount())
            {
                FileEntryState entry = blockTable.GetItem(manifest.FileIndices.GetAt(blockIndex));
                if (entry.Source != null)
                {
                    blockSource = entry.Source;
                }
                else
                {
                    blockSource = resolver.GetStream(entry.Kind);
                }
                if (blockSource != null)
                {
                    inBlock = true;
                    blockLength = entry.Size;
                    return;
                }
                blockIndex++;
            }
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override void Flush()
        {
        }
        public override long Length
        {
            get
            {
                return GetReadLength();
            }
        }
        public override long Position
        {
            get
            {
                return GetReadPosition();
            }
            set
            {
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
        /// <summary>
        /// Returns Size of the entry at index in the item list, not at a FileIndices position;
        /// after reading, that is the byte count EndBlock stored. An index outside the list throws
        /// PgpException.
        /// </summary>
        public long GetCursorPosition(int index)
        {
            if (index < 0 || index >= blockTable.GetCount())
            {
                throw new PgpException("Index out of range");
            }
            return blockTable.GetItem(index).Size;
        }
    }
    internal sealed partial class BufferedChunkStream : Stream, IWritableStream
    {
        /// <summary>
        /// Bytes held before each Flush sends them to the destination.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// Running checksum over every flushed byte, returned by ReadWriteCode.
        /// </summary>
        private Crc32Calculator checksum;
        private byte[] singleByte;
        private byte[] buffer;
        /// <summary>
        /// Number of bytes in buffer not yet flushed.
        /// </summary>
        private int bufferPos;
        private FileAccessor stream;
        private ByteStream2 sink;
        /// <summary>
        /// Chooses the destination: sink when true (second constructor), stream when false (first
        /// constructor).
        /// </summary>
        private bool usesSink;
        /// <summary>
        /// Optional listener that receives each flushed chunk through WriteChunk; null means no
        /// reporting.
        /// </summary>
        private IStreamSource progress;
        /// <summary>
        /// Counted when bytes are accepted, so it includes bytes still waiting in buffer.
        /// </summary>
        private long writtenCount;
        private long totalLength;
        public BufferedChunkStream(FileAccessor file, IStreamSource listener)
        {
            checksum = new Crc32Calculator();
            singleByte = new byte[1];
            buffer = new byte[BufferSize];
            stream = file;
            usesSink = false;
            progress = listener;
        }
        public BufferedChunkStream(ByteStream2 target, IStreamSource listener)
        {
            checksum = new Crc32Calculator();
            singleByte = new byte[1];
            buffer = new byte[BufferSize];
            sink = target;
            usesSink = true;
            progress = listener;
        }
        public long GetReadLength()
        {
            return totalLength;
        }
        public void SetWriteLength(long value)
        {
            totalLength = value;
        }
        public ByteStream2 OpenWriteStream()
        {
            return (ByteStream2)(Stream)this;
        }
        public int ReadWriteCode()
        {
            return (int)checksum.GetValue();
        }
        public long GetReadPosition()
        {
            return writtenCount;
        }
        /// <summary>
        /// Flushes before storing only when the buffer is already full, so a full buffer stays in
        /// memory until the next byte or an explicit Flush.
        /// </summary>
        public void WriteSingleByte(int value)
        {
            writtenCount++;
            if (bufferPos >= BufferSize)
            {
                Flush();
            }
            buffer[bufferPos] = (byte)(value & 255);
            bufferPos++;
        }
        /// <summary>
        /// Fills the buffer in pieces no larger than its free space, flushing whenever it is full.
        /// Example: bufferPos 4000 and a 200-byte write copy 96 bytes, flush all 4096, then copy
        /// the remaining 104.
        /// </summary>
        public override void Write(byte[] data, int offset, int count)
        {
            writtenCount += count;
            int index = offset;
            while (count > 0)
            {
                if (bufferPos >= BufferSize)
                {
                    Flush();
                }
                int space = BufferSize - bufferPos;
                int chunk = space < count ? space : count;
                for (int i = 0; i < chunk; i++)
                {
                    buffer[bufferPos + i] = data[index + i];
                }
                index += chunk;
                bufferPos += chunk;
                count -= chunk;
            }
        }
        public override void WriteByte(byte value)
        {
            WriteSingleByte(value);
        }
        /// <summary>
        /// Flushes the remaining buffered bytes before Stream.Close runs.
        /// </summary>
        public override void Close()
        {
            Flush();
            base.Close();
        }
        /// <summary>
        /// Writes the buffered bytes to the chosen destination, then adds them to the checksum and
        /// reports them to the listener, in that order, before emptying the buffer. With usesSink
        /// true and a null sink the bytes are not written but are still checksummed and reported.
        /// </summary>
        public override void Flush()
        {
            try
            {
                if (usesSink)
                {
                    if (sink != null)
                    {
                        sink.WriteBytes(buffer, 0, bufferPos);
                    }
                }
                else
                {
                    stream.WriteRange(buffer, 0, bufferPos);
                }
                // Runs only after the write returned, so an IOException leaves bufferPos unchanged
                // and the checksum without those bytes.
                checksum.Update(buffer, 0u, (uint)bufferPos);
                if (progress != null)
                {
                    progress.WriteChunk(buffer, 0, bufferPos);
                }
                bufferPos = 0;
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                return GetReadLength();
            }
        }
        public override long Position
        {
            get
            {
                return GetReadPosition();
            }
            set
            {
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }
        public override int Read(byte[] data, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }
    internal sealed partial class ConcatenatedStream : Stream
    {
        /// <summary>
        /// Streams read in list order; null entries are skipped.
        /// </summary>
        private List<Stream> streams;
        /// <summary>
        /// Created on the first Read and kept, so each Read continues where the last one stopped.
        /// </summary>
        private IEnumerator<int> enumerator;
        /// <summary>
        /// Count of bytes yielded so far, returned by Position.
        /// </summary>
        private long position;
        public ConcatenatedStream(params Stream[] items)
        {
            streams = new List<Stream>(items);
        }
        public ConcatenatedStream()
        {
            streams = new List<Stream>();
        }
        /// <summary>
        /// EnumerateBytes checks streams.Count on each step, so a stream appended while reading is
        /// in progress is read in turn.
        /// </summary>
        public void Append(Stream item)
        {
            if (streams == null)
            {
                streams = new List<Stream>();
            }
            streams.Add(item);
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override void Flush()
        {
        }
        /// <summary>
        /// Sums Length over the list, so every member must support Length.
        /// </summary>
        public override long Length
        {
            get
            {
                long total = 0;
                if (streams != null)
                {
                    for (int index = 0; index < streams.Count; index++)
                    {
                        Stream item = streams[index];
                        total += item.Length;
                    }
                }
                return total;
            }
        }
        public override long Position
        {
            get
            {
                return position;
            }
            set
            {
            }
        }
        /// <summary>
        /// Lazily yields one byte at a time, reading each stream until its -1 end before moving to
        /// the next, and counts position as it goes.
        /// </summary>
        private IEnumerator<int> EnumerateBytes()
        {
            for (int index = 0; index < streams.Count; index++)
            {
                Stream current = streams[index];
                if (current == null)
                {
                    continue;
                }
                int value = current.ReadByte();
                while (value != -1)
                {
                    position += 1L;
                    yield return value;
                    value = current.ReadByte();
                }
            }
        }
        /// <summary>
        /// Fills up to count bytes one at a time from the shared enumerator. Slots outside buffer
        /// are skipped without consuming a byte, and once every stream is exhausted MoveNext
        /// returns false, so the call returns fewer bytes, down to 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (enumerator == null)
            {
                enumerator = EnumerateBytes();
            }
            int res = 0;
            if (buffer != null)
            {
                for (int i = 0; i < count; i++)
                {
                    int j = offset + i;
                    if (j >= 0 && j < buffer.Length && enumerator.MoveNext())
                    {
                        res++;
                        buffer[j] = (byte)enumerator.Current;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Seek always returns 0, and SetLength and Write do nothing.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0L;
        }
        public override void SetLength(long value)
        {
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
        }
        /// <summary>
        /// Disposes every member as well, so the concatenation owns the streams given to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (streams != null)
            {
                for (int index = 0; index < streams.Count; index++)
                {
                    Stream item = streams[index];
                    if (item != null)
                    {
                        item.Dispose();
                    }
                }
            }
        }
    }
    internal sealed partial class DecompressionStream : Stream
    {
        /// <summary>
        /// ByteStream2 that reads, Close and Flush are forwarded to.
        /// </summary>
        private ByteStream2 reader;
        internal DecompressionStream(ByteStream2 source)
        {
            reader = source;
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Length and Position throw NotSupportedException here rather than returning a value.
        /// </summary>
        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position property not supported.");
            }
            set
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override void Close()
        {
            reader.CloseStream();
        }
        public override void Flush()
        {
            reader.FlushStream();
        }
        /// <summary>
        /// A -1 from ReadBytes becomes 0, the end-of-stream value callers of Stream.Read expect.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = reader.ReadBytes(buffer, offset, count);
            if (read == -1)
            {
                return 0;
            }
            return read;
        }
        /// <summary>
        /// Returns ReadSingleByte's value as it is.
        /// </summary>
        public override int ReadByte()
        {
            return reader.ReadSingleByte();
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking not supported.");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength not supported.");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Write not supported.");
        }
        public override void WriteByte(byte value)
        {
            throw new NotSupportedException("Write not supported.");
        }
    }
    internal sealed partial class CompressionWrapper : Stream
    {
        /// <summary>
        /// ByteStream2 that writes, Flush and Close are forwarded to.
        /// </summary>
        private ByteStream2 writer;
        internal CompressionWrapper(ByteStream2 target)
        {
            writer = target;
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position property not supported.");
            }
            set
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override void Close()
        {
            writer.CloseStream();
        }
        public override void Flush()
        {
            writer.FlushStream();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Reading not supported.");
        }
        public override int ReadByte()
        {
            throw new NotSupportedException("Reading not supported.");
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking not supported.");
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength not supported.");
        }
        /// <summary>
        /// Forwards the caller's range without buffering; no data is held in this wrapper.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            writer.WriteBytes(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            writer.WriteByte(value);
        }
    }
}
