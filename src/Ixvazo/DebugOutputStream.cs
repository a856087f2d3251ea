/*
 * A write-only stream that sends every write to a session object and mirrors the same bytes to a
 * transport buffer's dat file under a channel id. The constructor stores both targets and the id,
 * then writes a header to the transport only, so the mirrored copy starts with the header and the
 * session does not receive it.
 */
using System;
using System.IO;
namespace Ixvazo
{
    internal sealed partial class DebugOutputStream : Stream
    {
        private string channelId;
        private ByteStream2 session;
        private IStreamBuffer transport;
        public DebugOutputStream(ByteStream2 target, IStreamBuffer buffer, string id, string header)
        {
            channelId = "";
            session = target;
            transport = buffer;
            // The id must be assigned before WriteHeader runs, because the header is filed under
            // channelId.
            channelId = id;
            WriteHeader(header);
        }
        public void WriteSingleByte(int value)
        {
            session.WriteByte(value);
            byte[] bytes = new byte[1];
            // Only the low 8 bits are mirrored; for example 0x1FF becomes 0xFF.
            bytes[0] = (byte)(value & 255);
            transport.WriteDatFile(channelId, bytes, 0, 1);
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The session is written first, then the transport gets the identical range.
            session.WriteBytes(buffer, offset, count);
            transport.WriteDatFile(channelId, buffer, offset, count);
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
        /// <summary>
        /// Nothing is buffered here, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }
        /// <summary>
        /// Length, Position, Read, Seek and SetLength all throw, matching the CanRead and CanSeek
        /// values of false.
        /// </summary>
        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
        private void WriteHeader(string text)
        {
            // No header is written when the transport is null or disabled, or when the text is
            // null or empty.
            if (transport != null && transport.GetEnabled())
            {
                if (text == null || text.Length == 0)
                {
                    return;
                }
                // Pads the header so it ends with a blank line: "A" becomes "A\r\n\r\n", "A\r\n"
                // gains one more "\r\n", and text already ending in "\r\n\r\n" is kept as is.
                if (!text.EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    if (text.EndsWith("\r\n", StringComparison.Ordinal))
                    {
                        text += "\r\n";
                    }
                    else
                    {
                        text += "\r\n\r\n";
                    }
                }
                byte[] bytes = StringHelper.GetBytes(text);
                transport.WriteDatFile(channelId, bytes, 0, bytes.Length);
            }
        }
    }
}
