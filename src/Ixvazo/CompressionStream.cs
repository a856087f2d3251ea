/*
 * Produces, as a readable stream, a CMS ContentInfo whose payload is the source data compressed by
 * ZlibDeflater, generated chunk by chunk instead of buffering the whole input. The constructor
 * encodes a skeleton structure around an empty BER octet string and splits it into the bytes
 * before and after the content. FillBuffer then emits the prefix, an optional compressed name,
 * compressed source chunks, the deflater's final output and the suffix, moving through states 0 to
 * 4, with each compressed piece framed as its own OCTET STRING segment. ReadByte and Read drain
 * the current buffer and call FillBuffer when it is empty.
 */
using System;
namespace Ixvazo
{
    internal sealed class CompressionStream : ByteStream2
    {
        private const int StateHeader = 0;
        private const int StateName = 1;
        private const int StateData = 2;
        private const int StateTrailer = 3;
        private const int StateDone = 4;
        private const int LengthPrefixSize = 6;
        private ByteStream2 source;
        private byte[] buffer = new byte[0];
        private int state;
        /// <summary>
        /// bufferLength is set to -1 to mark the end of the stream; when bufferPosition reaches
        /// bufferLength, the buffer must be refilled.
        /// </summary>
        private int bufferLength;
        private int bufferPosition;
        private string contentName = "";
        private byte[] headerBytes;
        private byte[] trailerBytes;
        private ZlibDeflater deflater;
        private IStreamBuffer logger;

        internal CompressionStream(ByteStream2 input, string name, IStreamBuffer log)
        {
            source = input;
            contentName = name;
            logger = log;
            ContentEnvelope envelope = new ContentEnvelope();
            envelope.EncryptionAlgorithm.Algorithm.Value = "1.2.840.113549.1.9.16.3.8";
            envelope.EncryptionAlgorithm.Parameters.SetIncludeHeader(false);
            envelope.Content.Body.Value = new BerOctetString();
            envelope.Content.ContentType.Value = "1.2.840.113549.1.7.1";
            EncodedPart encoded = new ContentInfo
            {
                Body = { Value = envelope },
                ContentType = { Value = "1.2.840.113549.1.9.16.1.9" }
            }.Encode();
            // headerBytes holds the encoding up to PrefixLength and trailerBytes holds the rest.
            // The compressed segments are emitted between them, where the empty content sat.
            headerBytes = StringHelper.CopyRange(encoded.Bytes, 0, encoded.PrefixLength);
            trailerBytes = StringHelper.CopyRange(encoded.Bytes, encoded.PrefixLength, encoded.Bytes.Length - encoded.PrefixLength);
            deflater = new ZlibDeflater();
        }

        public override int ReadByte()
        {
            // A refill can yield zero bytes (a deflater call with no output), so the loop keeps
            // refilling until data arrives or the end marker is set.
            while (bufferPosition >= bufferLength)
            {
                FillBuffer();
                if (bufferLength < 0)
                {
                    return -1;
                }
            }
            return buffer[bufferPosition++];
        }

        public override int Read(byte[] target)
        {
            return ReadBlock(target, 0, target.Length);
        }

        public override int Read(byte[] target, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                if (bufferPosition >= bufferLength)
                {
                    FillBuffer();
                }
                // Returns -1 only when nothing was copied. A partial read returns its count, and
                // the next call sees -1.
                if (bufferLength < 0)
                {
                    return (total == 0) ? -1 : total;
                }
                int chunk = System.Math.Min(count - total, bufferLength - bufferPosition);
                SystemUtils.CopyElements(buffer, bufferPosition, target, offset + total, chunk);
                total += chunk;
                bufferPosition += chunk;
            }
            return total;
        }

        public override int Available()
        {
            // Adds the buffered bytes to the source's uncompressed available count, so the result
            // is only an estimate. Negative sums, as after the end marker, are reported as 0.
            int available = bufferLength - bufferPosition + source.Available();
            if (available <= 0)
            {
                return 0;
            }
            return available;
        }

        public override void Close()
        {
            source.Close();
        }

        private void FillBuffer()
        {
            bufferPosition = bufferLength = 0;
            switch (state)
            {
                case 0:
                    buffer = StringHelper.Copy(headerBytes);
                    bufferLength = buffer.Length;
                    if (contentName.Length > 0)
                    {
                        state = 1;
                        return;
                    }
                    state = 2;
                    return;
                case 1:
                    {
                        state = 2;
                        // The content name goes through the same deflater as the data, so it comes
                        // before the content in the compressed stream.
                        byte[] compressed = deflater.Compress(StringHelper.GetBytes(contentName));
                        if (compressed.Length == 0)
                        {
                            break;
                        }
                        // Six bytes cover the largest prefix: the tag, the length-of-length byte
                        // and up to four length bytes.
                        buffer = new byte[compressed.Length + 6];
                        int prefix = WriteOctetStringHeader(buffer, compressed.Length);
                        SystemUtils.CopyElements(compressed, 0, buffer, prefix, compressed.Length);
                        bufferLength = compressed.Length + prefix;
                        return;
                    }
                case 2:
                    {
                        byte[] chunk = new byte[65536];
                        int read = source.Read(chunk);
                        byte[] compressed;
                        if (read > 0)
                        {
                            compressed = deflater.Compress(chunk, 0, read);
                        }
                        else
                        {
                            // Source exhausted: the deflater's remaining output is emitted, and
                            // the next refill moves on to the trailer.
                            compressed = deflater.Finish();
                            state = 3;
                        }
                        if (compressed.Length == 0)
                        {
                            break;
                        }
                        buffer = new byte[compressed.Length + 6];
                        int prefix = WriteOctetStringHeader(buffer, compressed.Length);
                        SystemUtils.CopyElements(compressed, 0, buffer, prefix, compressed.Length);
                        bufferLength = compressed.Length + prefix;
                        return;
                    }
                case 3:
                    buffer = StringHelper.Copy(trailerBytes);
                    bufferLength = buffer.Length;
                    state = 4;
                    return;
                case 4:
                    buffer = new byte[0];
                    bufferLength = -1;
                    LogMessage(logger, 1, "Compression complete", "INFO");
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Writes an OCTET STRING tag (4) and a length: the short form below 128, otherwise 0x80
        /// plus the count of length bytes, followed by the length big-endian. Example: 300 gives 04
        /// 82 01 2C and returns 4; 100 gives 04 64 and returns 2.
        /// </summary>
        private static int WriteOctetStringHeader(byte[] target, int length)
        {
            int offset = 0;
            target[offset++] = 4;
            if (length < 128)
            {
                target[offset++] = (byte)length;
            }
            else
            {
                int byteCount = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (length >> 8 * i != 0)
                    {
                        byteCount = i + 1;
                    }
                }
                target[offset++] = (byte)(byteCount | 128);
                for (int j = byteCount; j > 0; j--)
                {
                    target[offset++] = (byte)(((uint)length >> (8 * j - 8)) & 255);
                }
            }
            return offset;
        }

        private static void LogMessage(IStreamBuffer log, int level, string message, string category)
        {
            // Skips the report unless the logger's level admits the message and the logger is
            // enabled.
            if (log != null && log.GetStatus() >= level && log.GetEnabled())
            {
                log.Report(level, message, category);
            }
        }
    }
}
