/*
 * Reads one file, or a numbered series of files, as a single byte stream. If the name has a run of
 * '?' after its first character, each file's name comes from replacing that run with a zero-padded
 * counter. Reading moves on to the next name whenever the current file reports no bytes remaining,
 * and it stops at the first name that cannot be opened. Each file is read through a
 * DecodingStream, and innerStream always holds the file currently open.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class RotatingFileReader : ByteStream2
    {
        /// <summary>
        /// Null once the series ends, and then reads return -1.
        /// </summary>
        private ByteStream2 innerStream;
        private bool isSequence;
        /// <summary>
        /// Counts the numbered files opened. It goes up before each open, so it is one past the
        /// counter value in the current file's name.
        /// </summary>
        private int fileIndex;
        /// <summary>
        /// The unexpanded name, which is reused on every advance so the '?' run is still there to
        /// replace.
        /// </summary>
        private string fileNamePattern = "";

        public RotatingFileReader(string fileName)
        {
            fileNamePattern = fileName;
            OpenNextFile(fileName);
        }

        /// <summary>
        /// Closes the current file before the next one is opened. A failure to close becomes
        /// PgpException 304.
        /// </summary>
        private void OpenNextFile(string fileName)
        {
            try
            {
                if (innerStream != null)
                {
                    innerStream.Close();
                }
            }
            catch (IOException)
            {
                throw new PgpException(304, "Error closing file \"" + fileName + "\".");
            }

            bool exists;
            // A '?' at index 0 does not count as a marker, so "?a" is treated as a plain name.
            if (fileName.IndexOf("?", StringComparison.Ordinal) > 0)
            {
                isSequence = true;
                int markerIndex = fileName.IndexOf("?", StringComparison.Ordinal);
                int markerLength = 0;
                string indexText;
                for (int k = markerIndex; k < fileName.Length; k++)
                {
                    if (fileName[k] != '?')
                    {
                        break;
                    }
                    markerLength++;
                }
                // Pads the counter with zeros to the width of the '?' run. For example,
                // "part???.bin" with counter 7 gives "part007.bin". A counter wider than the run
                // is kept whole, so 1234 gives "part1234.bin".
                indexText = fileIndex.ToString() ?? "";
                for (; markerLength > indexText.Length; indexText = "0" + indexText)
                {
                }
                fileName = StringHelper.Substring(fileName, 0, markerIndex) + indexText + StringHelper.Substring(fileName, markerIndex + markerLength);
                fileIndex++;
            }

            exists = new FilePath(fileName).Exists();
            // For a numbered name the counter has already gone up, so this missing-file error can
            // only come from a plain name.
            if (fileIndex == 0 && !exists)
            {
                throw new PgpException(4, "File \"" + fileName + "\" does not exist.");
            }
            try
            {
                innerStream = new DecodingStream(new FileInputStream(fileName));
            }
            catch (IOException)
            {
                // When a later numbered file cannot be opened, the series ends. The counter is put
                // back so it again equals the number of files opened. For example, after opening
                // part00 and part01 and failing on part02, it reads 2.
                if (fileIndex > 0)
                {
                    innerStream = null;
                    isSequence = false;
                    fileIndex--;
                }
                else
                {
                    throw new PgpException(4, "Cannot open file \"" + fileName + "\" for reading.");
                }
            }
        }

        public override int ReadByte()
        {
            if (isSequence)
            {
                // A GetRemaining result of 0 is taken to mean the current file is used up, and that is
                // what moves reading on to the next file.
                if (this.GetRemaining() == 0)
                {
                    OpenNextFile(fileNamePattern);
                }
            }
            if (innerStream != null)
            {
                return innerStream.ReadByte();
            }
            return -1;
        }

        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns -1 only if the first byte is already at end of stream. Otherwise it returns the
        /// number of bytes stored, which can be fewer than count at end of stream or when an
        /// IOException comes up part way through.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new NullReferenceException();
            }
            // The last test catches offset + count wrapping past int.MaxValue.
            if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
            {
                throw new Exception();
            }
            if (count == 0)
            {
                return 0;
            }
            int value = ReadByte();
            if (value == -1)
            {
                return -1;
            }
            buffer[offset] = (byte)value;
            int bytesRead = 1;
            try
            {
                for (; bytesRead < count; bytesRead++)
                {
                    value = ReadByte();
                    if (value == -1)
                    {
                        break;
                    }
                    if (buffer != null)
                    {
                        buffer[offset + bytesRead] = (byte)value;
                    }
                }
            }
            catch (IOException)
            {
            }
            return bytesRead;
        }

        public override long Seek(long position)
        {
            return innerStream.Seek(position);
        }

        /// <summary>
        /// Has a side effect: in a series, an exhausted current file is swapped for the next one.
        /// The value returned is then that new file's remaining count, or 0 once the series has
        /// ended.
        /// </summary>
        public override int GetRemaining()
        {
            if (isSequence && innerStream.GetRemaining() == 0)
            {
                OpenNextFile(fileNamePattern);
            }
            if (innerStream != null)
            {
                return innerStream.GetRemaining();
            }
            return 0;
        }

        public override void Close()
        {
            if (innerStream != null)
            {
                innerStream.Close();
            }
        }

        public override bool IsSeekable()
        {
            return innerStream.IsSeekable();
        }

        /// <summary>
        /// Returns the number of numbered files opened so far, and 0 for a plain name.
        /// </summary>
        public int GetReadIndex()
        {
            return fileIndex;
        }
    }
}
