/*
 * Tracks the state of one file transfer: a local path, byte buffer, counters, and the streams
 * opened or handed in for a download or an upload. BeginDownload, AttachStream and BeginUpload
 * each mark the session as not ready, and Reset releases the streams and marks it ready again. The
 * closeStreams flag set by the most recent of those calls decides whether Reset closes the streams
 * or only drops them. OpenUpload is static: it opens and positions a local file and reports its
 * size through an array slot. Each session also carries an IntQueue of pending request numbers.
 */
namespace Ixvazo
{
    /// <summary>
    /// A bounded FIFO of request numbers. The backing array grows when SetLimit raises limit above
    /// its length; it never shrinks.
    /// </summary>
    internal sealed class IntQueue
    {
        /// <summary>
        /// Only the first count slots hold entries, and index 0 is the head.
        /// </summary>
        private int[] items;
        private int count;
        private int mark;
        public SftpFileAttributes listener;
        /// <summary>
        /// Caps count. The constructor sizes items from this value, so a new queue holds up to 128
        /// entries.
        /// </summary>
        private int limit = 128;

        internal IntQueue()
        {
            items = new int[limit];
        }

        /// <summary>
        /// Appends at the tail and returns 0. Once count has reached limit it returns 1 and leaves
        /// the queue unchanged.
        /// </summary>
        public int Enqueue(int a)
        {
            if (count < limit)
            {
                items[count] = a;
                count++;
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Removes only the head, and only when it equals a, then shifts the rest left one slot.
        /// Any other value, or an empty queue, returns 1. For example, with items [5, 7], Remove(7)
        /// returns 1 and nothing changes.
        /// </summary>
        public int Remove(int a)
        {
            if (count > 0 && items[0] == a)
            {
                for (int i = 1; i < count; i++)
                {
                    items[i - 1] = items[i];
                }
                count--;
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Returns the head without removing it, or -1 when the queue is empty.
        /// </summary>
        internal int Peek()
        {
            if (count <= 0)
            {
                return -1;
            }
            else
            {
                return items[0];
            }
        }
        /// <summary>
        /// Uses equality, so the result depends on count matching limit exactly.
        /// </summary>
        internal bool IsFull()
        {
            return count == limit;
        }
        internal int Count()
        {
            return count;
        }
        /// <summary>
        /// Mark holds a value independent of the queued items and nothing in this class reads it.
        /// </summary>
        internal int Mark()
        {
            return mark;
        }
        internal int SetMark(int a)
        {
            mark = a;
            return 0;
        }
        /// <summary>
        /// Growing copies the existing entries, and shrinking keeps the array length. For example,
        /// after SetLimit(200) the array is 200 long. After SetLimit(64) the array stays 128 long,
        /// but Enqueue refuses once count reaches 64.
        /// </summary>
        internal int SetLimit(int a)
        {
            limit = a;
            if (a > items.Length) System.Array.Resize(ref items, a);
            return 0;
        }
        internal int Limit()
        {
            return limit;
        }
    }
    internal sealed class TransferSession
    {
        private byte[] data;
        private long startByte;
        private long bytesTransferred;
        private long progress;
        private long offset;
        private long totalSize;
        private long contentLength;
        private long chunkSize;
        private ByteStream2 fileStream;
        /// <summary>
        /// True while idle. It becomes false on BeginDownload, AttachStream or BeginUpload and true
        /// again only in Reset.
        /// </summary>
        private bool ready = true;
        /// <summary>
        /// Applies to both fileStream and uploadStream in Reset, so the last Begin or Attach call
        /// decides for both.
        /// </summary>
        private bool closeStreams = true;
        private string path = "";
        private string name = "";
        private ByteStream2 uploadStream = null;
        private SyndicationDate reporter;
        public long elapsed;
        public IntQueue pending = new IntQueue();

        public void Data(byte[] c)
        {
            data = c;
        }
        public byte[] Data()
        {
            return data;
        }
        public long StartByte()
        {
            return startByte;
        }
        public void StartByte(long c)
        {
            startByte = c;
        }
        public long BytesTransferred()
        {
            return bytesTransferred;
        }
        public void BytesTransferred(long c)
        {
            bytesTransferred = c;
        }
        public long ContentLength()
        {
            return this.contentLength;
        }
        public void ContentLength(long c)
        {
            this.contentLength = c;
        }
        public long ChunkSize()
        {
            return chunkSize;
        }
        public void ChunkSize(long c)
        {
            chunkSize = c;
        }
        public long TotalSize()
        {
            return totalSize;
        }
        public void TotalSize(long c)
        {
            totalSize = c;
        }
        public ByteStream2 FileStream()
        {
            return fileStream;
        }
        public ByteStream2 UploadStream()
        {
            return uploadStream;
        }
        public bool IsReady()
        {
            return ready;
        }
        public SyndicationDate Reporter()
        {
            return reporter;
        }
        public void SetReporter(SyndicationDate c)
        {
            reporter = c;
        }
        public void SetProgress(long c)
        {
            progress = c;
        }
        public long Progress()
        {
            return progress;
        }
        /// <summary>
        /// AddProgress and AddOffset accumulate onto the current values and do no bounds checks.
        /// </summary>
        public void AddProgress(long c)
        {
            progress += c;
        }
        public void SetOffset(long c)
        {
            offset = c;
        }
        public long Offset()
        {
            return offset;
        }
        public void AddOffset(long c)
        {
            offset += c;
        }
        public void Path(string c)
        {
            path = c;
        }
        public string Path()
        {
            return path;
        }
        public void Name(string c)
        {
            name = c;
        }
        public string Name()
        {
            return name;
        }
        /// <summary>
        /// Sets only path and data. The name stays empty, the streams stay null and the session
        /// starts ready.
        /// </summary>
        internal TransferSession(string c, byte[] d)
        {
            path = c;
            data = d;
        }

        public void Reset()
        {
            if (fileStream != null)
            {
                try
                {
                    // hA runs before any close, whatever closeStreams says. Its IOException is
                    // swallowed so the close can still be attempted.
                    fileStream.hA();
                }
                catch (System.IO.IOException)
                {
                }
                if (closeStreams == true)
                {
                    try
                    {
                        fileStream.ou();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
                // The references are cleared even when closing was skipped or failed, so a second
                // Reset only sets ready.
                fileStream = null;
            }
            if (uploadStream != null)
            {
                if (closeStreams == true)
                {
                    try
                    {
                        uploadStream.ou();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
                uploadStream = null;
            }
            ready = true;
        }

        public void BeginDownload(string c, bool d)
        {
            if (c.Length > 0)
            {
                var localFile = new FilePath(c);
                // The overwrite check applies only when startByte is 0, so a resume over an
                // existing file passes even with overwrite off.
                if (!d && localFile.Exists()
                    && startByte == (long)0)
                {
                    string s = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                    throw new PgpException(1108, s);
                }
                // A nonzero startByte means resuming, which needs the local file to already exist.
                if (startByte > (long)0 && !localFile.Exists())
                {
                    string s = "Cannot download file: LocalFile does not exist and StartByte > 0";
                    throw new PgpException(1107, s);
                }
                try
                {
                    // The second argument is true when overwrite is off or resuming. For example,
                    // d=true with startByte=0 gives false, and d=true with startByte=1000 gives
                    // true.
                    fileStream = new FileOutputStream(c, !d || startByte > (long)0);
                }
                catch (System.IO.IOException exception)
                {
                    string s = "Cannot create file: " + PgpException.GetMessage(exception);
                    throw new PgpException(306, s);
                }
            }
            // Runs even when c is empty, leaving the session not ready with no fileStream opened.
            name = c;
            closeStreams = true;
            ready = false;
        }

        public static ByteStream2 OpenUpload(string c, long[] d, long e)
        {
            ByteStream2 stream = null;
            if (c.Length == 0)
            {
                string s = "You must set LocalFile or UploadStream before attempting to upload.";
                throw new PgpException(1107, s);
            }
            var localFile = new FilePath(c);
            if (!localFile.Exists())
            {
                string s = "Cannot upload file: LocalFile does not exist.";
                throw new PgpException(1107, s);
            }
            // The caller must supply an array of length one or more. The size is written before
            // opening, so d[0] is set even if the open then throws.
            d[0] = localFile.SizeInBytes;
            try
            {
                stream = new FileInputStream(c);
            }
            catch (System.IO.IOException exception)
            {
                string s = "Cannot open LocalFile: " + PgpException.GetMessage(exception);
                throw new PgpException(303, s);
            }
            // Skips the seek for zero or negative e, so the stream starts at the beginning.
            if (e > (long)0)
            {
                try
                {
                    stream.SeekRelative(e);
                }
                catch (System.IO.IOException exception)
                {
                    string s = "Cannot seek into LocalFile: " + PgpException.GetMessage(exception);
                    throw new PgpException(303, s);
                }
            }
            return stream;
        }

        /// <summary>
        /// Takes a caller-supplied stream as the download target. The d argument decides whether
        /// Reset closes it or only drops the reference.
        /// </summary>
        public void AttachStream(ByteStream2 c, bool d)
        {
            ready = false;
            fileStream = c;
            closeStreams = d;
        }

        public void BeginUpload(string c, ByteStream2 d, bool e)
        {
            name = c;
            ready = false;
            uploadStream = d;
            closeStreams = e;
            // Zeroes bytesTransferred for the new upload. Progress and offset keep whatever values
            // they already had.
            bytesTransferred = (long)0;
        }
    }
}
