/*
 * Writes one byte stream to a single file, or splits it over numbered files that each hold at most
 * a set number of bytes. Names come from the same '?'-run pattern, with a zero-padded counter.
 * Every output file is opened through a BufferedStream. An existing file is refused unless
 * overwriting was allowed. Each time a new file is opened, bytesWritten goes back to zero, and the
 * byte-count checks in the write methods decide when to move to the next file.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class RotatingFileWriter : ByteStream2
    {
        internal ByteStream2 InnerStream;
        private bool overwrite;
        /// <summary>
        /// Zero means no splitting. It is only nonzero when a positive size was given and the name
        /// has a '?' after its first character.
        /// </summary>
        private long maxFileSize;
        private long bytesWritten;
        private int fileIndex;
        private string fileNamePattern = "";

        public RotatingFileWriter(string fileName, long maxSize, bool allowOverwrite)
        {
            // Without a usable '?' marker the size limit is dropped, so all output goes to one
            // file.
            maxFileSize = maxSize > 0L && fileName.IndexOf("?", StringComparison.Ordinal) > 0 ? maxSize : 0L;
            fileNamePattern = fileName;
            overwrite = allowOverwrite;
            OpenNextFile(fileName);
        }

        private void OpenNextFile(string fileName)
        {
            try
            {
                if (InnerStream != null)
                {
                    InnerStream.Close();
                }
            }
            catch (IOException)
            {
                throw new PgpException(304, "Error closing file \"" + fileName + "\".");
            }
            // Every newly opened file starts with a fresh byte count toward the limit.
            bytesWritten = 0L;
            bool exists;
            if (maxFileSize > 0L && fileName.IndexOf("?", StringComparison.Ordinal) > 0)
            {
                int markerIndex = fileName.IndexOf("?", StringComparison.Ordinal);
                int markerLength = 0;
                string indexText;
                for (int i = markerIndex; i < fileName.Length; i++)
                {
                    if (fileName[i] != '?')
                    {
                        break;
                    }
                    markerLength++;
                }
                indexText = fileIndex.ToString() ?? "";
                for (; markerLength > indexText.Length; indexText = "0" + indexText)
                {
                }
                fileName = StringHelper.Substring(fileName, 0, markerIndex) + indexText + StringHelper.Substring(fileName, markerIndex + markerLength);
                fileIndex++;
            }
            exists = new FilePath(fileName).Exists();
            // Refusing existing files also applies to each later numbered file, so a series can
            // fail part way through with PgpException 8.
            if (!overwrite & exists)
            {
                throw new PgpException(8, "File \"" + fileName + "\" exists and Overwrite is set to false.");
            }
            try
            {
                InnerStream = new BufferedStream(new FileOutputStream(fileName));
            }
            catch (IOException)
            {
                throw new PgpException(3, "Cannot create file \"" + fileName + "\".");
            }
        }

        public override void Write(string value)
        {
            // The string is encoded with StringHelper's default encoding and then goes through the
            // array path, so it can be split across files.
            this.Write(StringHelper.GetDefaultEncoding().GetBytes(value));
        }

        public override void Write(long value)
        {
            // The value is cast to int and passed to Write(int).
            this.Write((int)value);
        }

        public override void Write(char value)
        {
            this.Write((int)value);
        }

        public override void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new NullReferenceException();
            }
            if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
            {
                throw new Exception();
            }
            if (count == 0)
            {
                return;
            }
            // Writes the data in pieces that fit the current file. For example, with a limit of
            // 100 and 90 bytes already written, a 25-byte write puts 10 bytes here, opens the next
            // file, and writes the other 15 there.
            while (count > 0)
            {
                int i = count;
                if (maxFileSize > 0L)
                {
                    i = (int)Math.Min(count, maxFileSize - bytesWritten);
                }
                InnerStream.Write(buffer, offset, i);
                offset += i;
                count -= i;
                bytesWritten += i;
                // Moves to the next file as soon as the limit is reached. So a write that exactly
                // fills a file opens the next one, even if nothing more is written to it.
                if (maxFileSize > 0L && bytesWritten >= maxFileSize)
                {
                    OpenNextFile(fileNamePattern);
                }
            }
        }

        public override void Flush()
        {
            InnerStream.Flush();
        }

        public override void Close()
        {
            InnerStream.Close();
        }

        /// <summary>
        /// Unlike the array path, this moves to the next file before writing, only if the limit was
        /// reached earlier. It counts the call as one byte.
        /// </summary>
        public override void Write(int value)
        {
            if (maxFileSize > 0L && bytesWritten >= maxFileSize)
            {
                OpenNextFile(fileNamePattern);
            }
            try
            {
                InnerStream.Write(value);
            }
            catch (IOException)
            {
                // The error message names the pattern, not the numbered file actually being
                // written.
                throw new PgpException(3, "Cannot create file \"" + fileNamePattern + "\".");
            }
            bytesWritten++;
        }

        /// <summary>
        /// Returns the number of numbered files opened so far, and 0 when output is not being
        /// split.
        /// </summary>
        public int GetWriteIndex()
        {
            return fileIndex;
        }
    }
}
