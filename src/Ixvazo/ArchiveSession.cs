/*
 * Wraps an ArchiveReader to open an archive, expose its file entries and extract them through an
 * IStreamSink. Open must run first, since it creates the reader and parses the whole database that
 * the other methods read.
 */
namespace Ixvazo
{
    internal sealed class ArchiveSession
    {
        private ArchiveReader reader;
        public void Open(RandomAccessFile file, string password)
        {
            this.reader = new ArchiveReader(file, password);
            this.reader.ReadArchiveDatabase();
        }
        public int GetFileCount()
        {
            return this.reader.FileItems.GetCount();
        }
        public FileEntryState GetFileItem(int index)
        {
            return this.reader.FileItems.GetItem(index);
        }
        /// <summary>
        /// A folder is decrypted and decoded only if the sink selects at least one of its
        /// FileIndices. The sink also serves as the IByteStore for passwords and key bytes, and the
        /// writer is closed after each decode.
        /// </summary>
        public void ExtractFolders(IStreamSink sink, string tempPath, RandomAccessFile input)
        {
            for (int folderIndex = 0; folderIndex < this.reader.Folders.GetCount(); folderIndex++)
            {
                Folder folder = this.reader.Folders.Get(folderIndex);
                bool selected = false;
                for (int index = 0; index < folder.FileIndices.GetCount(); index++)
                {
                    if (sink.IsSelected(folder.FileIndices.GetAt(index)))
                    {
                        selected = true;
                        break;
                    }
                }
                if (selected)
                {
                    Ixvazo.ArchiveReader.DecryptFolderCoders(folder, folderIndex, (IByteStore)sink, false, "");
                    BlockWriteStream writer = new BlockWriteStream(folder, this.reader.FileItems, sink);
                    Ixvazo.ArchiveReader.DecodeFolder(folder, folder.Streams, tempPath, input, (IWritableStream)writer);
                    writer.Close();
                }
            }
        }
        /// <summary>
        /// Entries with stream data are rejected here. A selected entry gets GetStream with
        /// IsDeleted, then a zero-length write unless IsDeleted is set, then result -1.
        /// </summary>
        public void ExtractEntry(IStreamSink sink, int index)
        {
            FileEntryState entry = this.GetFileItem(index);
            if (entry.IsPending())
            {
                throw new PgpException("The file is not empty:" + entry.Name);
            }
            if (!sink.IsSelected(index))
            {
                return;
            }
            sink.GetStream(index, entry.IsDeleted);
            if (!entry.IsDeleted)
            {
                byte[] empty = new byte[0];
                sink.WriteData(index, empty, 0, 0);
            }
            sink.SetOperationResult(index, -1);
        }
        public void FlushReader()
        {
            this.reader.FlushStream();
        }
        public void SetStream(RandomAccessFile file)
        {
            this.reader.SetStream(file);
        }
    }
}
