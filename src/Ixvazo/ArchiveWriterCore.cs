namespace Ixvazo
{

    /// <summary>
    /// Thin front end over an archive writer that adds entries and writes the header.
    /// </summary>
    internal sealed class ArchiveWriterCore
    {
        public ArchiveWriterCore(FileAccessor file, IStreamSource handler, string path)
        {
            callback = handler;
            writer = new SevenZipWriter(file, handler, path);
            return;
        }

        public ArchiveWriterCore(ByteStream2 stream, IStreamSource handler, string path)
        {
            callback = handler;
            writer = new SevenZipWriter(stream, handler, path);
            return;
        }

        public ArchiveWriterCore(IStreamSource handler, string path)
        {
            callback = handler;
            writer = new SevenZipWriter(handler, path);
            return;
        }

        public FileEntryState WriteEntry(IStreamSource handler, bool isDirectory, int index, string name, int attributes, ByteStream2 stream,
            long size, long time)
        {
            return (AddEntry(writer, this.prefix, handler, isDirectory, index, name, attributes, stream, size, time));
        }

        public static FileEntryState AddEntry(SevenZipWriter target, string prefix, IStreamSource handler, bool isDirectory, int index, string name,
            int attributes, ByteStream2 stream, long size, long time)
        {
            FileEntryState entry = new FileEntryState();
            entry.Kind = index;
            if (isDirectory)
            {
                // Directory names have one trailing separator removed before they are stored.
                if (name.EndsWith("\\", System.StringComparison.Ordinal) ||
                    name.EndsWith("/", System.StringComparison.Ordinal))
                {
                    name = name.Substring(0, name.Length - 1);
                }
            }
            entry.Name = name;
            entry.Index = attributes;
            entry.IsActive = true;
            if (size >= 0)
            {
                entry.Size = size;
            }
            else if (stream != null)
            {
                entry.Size = stream.GetRemaining();
            }
            else
            {
                entry.Size = 0;
            }
            entry.Start = (time == 0 ? 0 : TimeConverter.ToUnixMillis(time));
            entry.Source = stream;
            // A negative size from the stream is turned into long.MaxValue so the entry is still
            // treated as having data.
            if (entry.Size < 0 && entry.Source != null)
            {
                entry.Size = long.MaxValue;
            }
            entry.IsDeleted = isDirectory;
            target.AddEntry(entry);
            return (entry);
        }

        public void Close()
        {
            writer.Close();
            return;
        }

        public void Finish()
        {
            // Index -1 picks the job-wide password for the header.
            writer.WriteFinalHeader(callback.IsAborted(), callback.IsNewArchive(), callback.GetItemPath(-1));
            return;
        }

        public void Begin()
        {
            // Clears the collected entry lists and writes a fresh signature with an empty start
            // header.
            writer.ClearEntries();
            writer.WriteSignature();
            return;
        }

        private IStreamSource callback;
        private SevenZipWriter writer;
        private string prefix = "";
    }
}
