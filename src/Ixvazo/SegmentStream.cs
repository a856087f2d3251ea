/*
 * Presents a byte range of a random-access file as a bounded stream; ZipArchive3 uses it for an
 * entry's stored data. Each read first seeks the file to this stream's own Position, so other
 * users moving the shared file pointer between calls do not disturb it.
 */
namespace Ixvazo
{
    internal sealed class SegmentStream : ByteStream2
    {
        //==========================================================================================
        // Fields
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Variables
        //------------------------------------------------------------------------------------------
        internal RandomAccessFile Source;
        internal long Position;
        /// <summary>
        /// Exclusive end: start 100 and length 50 give End 150, so bytes 100 to 149 are readable.
        /// </summary>
        internal long End;

        //==============================================================================================
        // Constructor
        //==============================================================================================
        public SegmentStream(RandomAccessFile file, long start, long length)
        {
            Source = file;
            Position = start;
            End = start + length;
        }

        public SegmentStream(FileAccessor accessor, long start, long length)
        {
            // This overload builds its own RandomAccessFile over the accessor's stream instead of
            // taking an existing one.
            Source = new RandomAccessFile(accessor.GetStream());
            Position = start;
            End = start + length;
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public override int Available()
        {
            // Remaining byte count, narrowed to int.
            return (int)(End - Position);
        }

        public override int ReadByte()
        {
            if (Position == End)
            {
                return -1;
            }
            // Post-increment seeks to the current byte and moves Position past it in one step.
            Source.Seek(Position++);
            return Source.ReadByte() & 255;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Requests past End are clamped: with Position 140 and End 150, a request for 20 reads
            // at most 10. End of stream (-1) is reported only when the clamp leaves nothing.
            if (count > (End - Position))
            {
                count = (int)(End - Position);
                if (count == 0)
                {
                    return -1;
                }
            }
            Source.Seek(Position);
            int read = Source.Read(buffer, offset, count);
            if (read > 0)
            {
                // Position advances only by the bytes actually read.
                Position += read;
            }
            return read;
        }

        public override long Skip(long count)
        {
            // Negative counts skip nothing.
            if (count < 0L)
            {
                return 0L;
            }
            if (count > (End - Position))
            {
                count = End - Position;
            }
            // No I/O is needed because every read seeks to Position first; counts beyond End stop
            // at End.
            Position += count;
            return count;
        }
    }
}
