/*
 * Wraps another ByteStream2 in a 4096-byte read buffer and lets callers push bytes back in front
 * of it. Read, ReadByte and Available all work on the position..count window over buffer. Fill
 * refills that window only when it is empty. Unread rebuilds the window so the pushed-back bytes
 * are returned before the rest.
 */
using System.IO;

namespace Ixvazo
{
    internal sealed class BufferedReadStream : ByteStream2
    {
        private const int BufferSize = 4096;

        /// <summary>
        /// Index of the next unread byte; the bytes from position up to count-1 are still pending.
        /// </summary>
        private int position;

        private int count;

        private byte[] buffer = new byte[4096];

        private ByteStream2 source;

        public BufferedReadStream(ByteStream2 stream)
        {
            source = stream;
        }

        public override int Available()
        {
            // Counts the buffered bytes not yet read plus what the source reports; a negative sum
            // is reported as 0.
            int available = count - position + source.Available();
            if (available <= 0)
            {
                return 0;
            }

            return available;
        }

        /// <summary>
        /// Loops, refilling as needed, until size bytes are copied. Returns a short count if the
        /// source runs dry after some bytes, -1 only when nothing at all could be read, and 0 when
        /// size is 0.
        /// </summary>
        public override int Read(byte[] target, int offset, int size)
        {
            int total = 0;
            while (total < size)
            {
                if (position >= count)
                {
                    Fill();
                    if (count == 0)
                    {
                        if (total != 0)
                        {
                            return total;
                        }

                        return -1;
                    }
                }

                int chunk = size - total;
                if (count - position < chunk)
                {
                    chunk = count - position;
                }

                SystemUtils.CopyElements(buffer, position, target, offset, chunk);
                position += chunk;
                offset += chunk;
                total += chunk;
            }

            return total;
        }

        public override int Read(byte[] target)
        {
            return Read(target, 0, target.Length);
        }

        public override int ReadByte()
        {
            if (position >= count)
            {
                Fill();
                if (count == 0)
                {
                    // Unlike Read, end of data here raises an IOException instead of returning -1.
                    throw new IOException("No more data.");
                }
            }

            return buffer[position++] & 0xFF;
        }

        public override void Close()
        {
            source.Close();
        }

        /// <summary>
        /// Places data ahead of the bytes not yet read. Example: with 10 bytes left and 3 pushed
        /// back, total is 13 and they go into a fresh 4096-byte array. The array never shrinks
        /// below 4096, so Fill can still read a full chunk into it.
        /// </summary>
        public void Unread(byte[] data)
        {
            int total = data.Length + count - position;
            byte[] combined = new byte[(total > 4096) ? total : 4096];
            SystemUtils.CopyElements(data, 0, combined, 0, data.Length);
            SystemUtils.CopyElements(buffer, position, combined, data.Length, count - position);
            buffer = combined;
            position = 0;
            count = total;
        }

        private void Fill()
        {
            // Both fields are reset before reading, so a negative result from source.Read, clamped
            // below, leaves an empty window.
            position = (count = 0);
            count = source.Read(buffer, position, 4096);
            if (count < 0)
            {
                count = 0;
            }
        }
    }
}
