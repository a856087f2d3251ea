/*
 * Opens an existing archive file for both reading and writing so that entries can be added to it.
 * The base class parses the central directory, and a ZipOutputWrapper placed on the same file
 * accessor is seeded with the parsed entries; most members then forward straight to that writer.
 * The first SetStreamOptions call cuts the file back to the old central directory offset so new
 * entry data overwrites it, and later calls skip that step because CentralDirOffset is zero from
 * then on.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class FileZipArchive : ZipArchive3, IStreamOperations
    {
        //==========================================================================================
        // Fields
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Variables
        //------------------------------------------------------------------------------------------
        internal ZipOutputWrapper Writer;
        internal FileAccessor BaseStream;

        //==============================================================================================
        // Constructor
        //==============================================================================================
        public FileZipArchive(string path, EncoderBase encoder, string charset, ISpanReader reader) : base(reader)
        {
            ArchivePath = path;
            Charset = charset;
            FilePath file = new FilePath(path);
            if (!file.Exists())
            {
                throw new IOException("File " + path + " does not exist or has been deleted.");
            }
            // Opened in "rw" mode because the writer built below shares this handle with the
            // base-class reader.
            Source = new RandomAccessFile(path, "rw");
            try
            {
                BaseStream = Source.GetFileAccessor();
                // The writer is created before the directory is parsed; the parsed entries and the
                // Zip64 setting are passed to it afterwards.
                Writer = new ZipOutputWrapper(BaseStream, encoder, charset);
                ReadCentralDirectory();
                // Zip64Required is only known once ReadCentralDirectory has run, so this call must
                // follow it.
                Writer.SetAutoFlush(Zip64Required);
                Writer.AddEntries(Entries);
                return;
            }
            catch (PgpException ex)
            {
                // If parsing fails, the handle opened above is closed, errors from the close
                // itself are ignored, and the original exception is passed on.
                try
                {
                    Source.Close();
                }
                catch (Exception)
                {
                }
                throw ex;
            }
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public void SetAutoFlush(bool value)
        {
            Writer.SetAutoFlush(value);
        }

        public void SetStreamBlocking(bool value)
        {
            Writer.SetStreamBlocking(value);
        }

        public override void Close()
        {
            // The base Close releases Source, unless changes are suspended, and clears Entries;
            // the writer is closed after that.
            base.Close();
            Writer.Close();
        }

        public void SetStreamOptions(ZipEntry entry)
        {
            if (CentralDirOffset != 0L)
            {
                Source.Seek(CentralDirOffset);
                // Truncating at the old directory offset removes the old central directory and end
                // records. The writer's length and restore mark are set to the same point so its
                // output continues from there.
                BaseStream.SetLength(CentralDirOffset);
                Writer.SetStreamLength(CentralDirOffset);
                Writer.MarkRestorePoint();
                // Zeroing the offset makes every later call go straight to the writer.
                CentralDirOffset = 0L;
            }
            Writer.SetStreamOptions(entry);
        }

        public void CommitEntry()
        {
            Writer.RestoreToMark();
        }

        public void WriteStreamData(byte[] buffer, int offset, int count)
        {
            Writer.WriteStreamData(buffer, offset, count);
        }

        public void SkipStream(int value)
        {
            Writer.SkipStream(value);
        }

        public void SeekStream(int value)
        {
            Writer.SeekStream(value);
        }

        public void RewindStream()
        {
            Writer.RewindStream();
        }

        public void DisposeStream()
        {
            Writer.DisposeStream();
        }

        public void SetStreamLabel(string label)
        {
            Writer.SetStreamLabel(label);
        }

        public void SetStreamLength(long length)
        {
            Writer.SetStreamLength(length);
        }
    }
}
