/*
 * Keeps a body of bytes either in a growable memory buffer or in a file. The two-argument
 * constructor uses a temp file when a directory is given and memory otherwise; the one-argument
 * constructor opens an existing file read-only. Every read, write and length call first checks
 * inMemory, then usesTempFile, and acts on one of the two stores. Write2 resets the store before
 * writing, so it replaces the content. CopyTo rewinds first, so it always reads from the start.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal sealed partial class ChannelStreams
	{
        /// <summary>
        /// Open file handle in file mode. ResetForWrite sets it to null after closing a read-only
        /// file, and until InitializeStorage runs again every file branch treats null as empty.
        /// </summary>
        private FileAccessor fileStream;
        private ByteBuffer2 memoryBuffer = new ByteBuffer2();
        private bool inMemory = true;
        private TextBuffer tempDirectory = new TextBuffer();
        private TextBuffer tempFileName = new TextBuffer();
        private bool usesTempFile;
        /// <summary>
        /// Read cursor for the memory buffer only. File reads move the file's own pointer, so
        /// GetPosition stays 0 in file mode.
        /// </summary>
        private long readPosition;
        private TextBuffer tempFilePath = new TextBuffer();

        public ChannelStreams(string directory, string fileName)
		{
            tempDirectory.SetString(directory);
            tempFileName.SetString(fileName);
            InitializeStorage();
        }

        /// <summary>
        /// Reads an existing file in place. IsEmpty reports it as non-empty and DiscardBuffer never
        /// deletes it, because usesTempFile stays false.
        /// </summary>
        public ChannelStreams(string fileName)
		{
			inMemory = false;
			usesTempFile = false;
            fileStream = new FileAccessor(fileName, "r");
        }

        public void Rewind()
		{
            readPosition = 0L;
            if (fileStream != null)
			{
				fileStream.SeekTo(0L);
			}
		}

        /// <summary>
        /// Memory is cleared and a temp file is truncated, so both are reused. A read-only file is
        /// closed instead, and InitializeStorage then makes a temp file only if SetSourcePath
        /// supplied a directory; otherwise later writes go to memory.
        /// </summary>
        public void ResetForWrite()
		{
			if (inMemory)
			{
				memoryBuffer.Clear();
				readPosition = 0L;
			}
			else if (usesTempFile)
			{
				if (fileStream != null)
				{
					fileStream.SetLength(0L);
				}
			}
			else
			{
				if (fileStream != null)
				{
					try
					{
						fileStream.Close();
                        fileStream = null;
					}
					catch (System.Exception)
					{
					}
				}
				InitializeStorage();
			}
		}

		/// <summary>
		/// Deletes the file at tempFilePath only for a temp file. An IOException from closing or
		/// deleting is swallowed, so this call does not throw on I/O errors.
		/// </summary>
		public void DiscardBuffer()
		{
			memoryBuffer.Clear();
			readPosition = 0L;
			if (fileStream != null)
			{
				try
				{
					fileStream.Close();
					if (usesTempFile)
					{
                        FilePath tempFile = new FilePath(tempFilePath.GetString());
                        tempFile.Delete();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		public bool IsEmpty()
		{
			if (inMemory)
			{
				return memoryBuffer.GetLength() == 0;
			}

            if (fileStream == null)
            {
				return true;
            }

            bool result;
            if (usesTempFile)
			{
				try
				{
					result = fileStream.Length == 0L;
				}
				catch (System.IO.IOException)
				{
					result = true;
				}
				return result;
			}
			// A file that is not a temp file is reported as non-empty without checking its length.
			return false;
		}

		public ByteStream2 CreateWriteStream()
		{
			return (ByteStream2)(Stream) new ChannelStreams.SpoolWriteStream(this);
		}

		public ByteStream2 CreateReadStream()
		{
			return (ByteStream2)(Stream) new ChannelStreams.ReadableChannelStream(this);
		}

		/// <summary>
		/// Rewind runs first, so the copy starts at byte 0 even after earlier ReadByte calls.
		/// Chunks of up to 4096 bytes are appended until ReadBytes returns 0 or less.
		/// </summary>
		public void CopyTo(ByteBuffer2 output)
		{
			Rewind();
			ByteStream2 stream = CreateReadStream();
			byte[] buffer = new byte[4096];
			while (true)
			{
				int count = stream.ReadBytes(buffer);
				if (count <= 0)
				{
					break;
				}
				output.Append(buffer, 0, count);
			}
		}

		/// <summary>
		/// ResetForWrite runs first, so each call replaces the stored bytes. WriteByte, by
		/// contrast, appends.
		/// </summary>
		public void Write2(byte[] data, int offset, int count)
		{
			ResetForWrite();
			ByteStream2 stream = CreateWriteStream();
			stream.WriteBytes(data, offset, count);
		}

        public void Write3(byte[] data)
		{
			this.Write2(data, 0, data.Length);
		}

		public void WriteByte(int value)
		{
			if (inMemory)
			{
                memoryBuffer.AppendByte(value, 1);
			}
			else
			{
				fileStream.WriteSingleByte(value);
			}
		}

		public int ReadByte()
		{
			int value = -1;
			if (inMemory)
			{
                if (readPosition < memoryBuffer.GetLength())
				{
                    // The mask keeps the result in 0..255, so a stored byte with value 0xFF is
                    // returned as 255 and cannot be mistaken for the -1 end marker.
                    value = 255 & memoryBuffer.GetByte((int)readPosition);
                    readPosition++;
				}
			}
			else if (fileStream != null)
			{
				value = fileStream.ReadSingleByte();
			}
			return value;
		}

		public long GetLength()
		{
			if (inMemory)
			{
				return memoryBuffer.GetLength();
			}

            if (fileStream == null)
            {
				return 0L;
            }

            long result;
            try
			{
				result = fileStream.Length;
			}
			catch (System.IO.IOException)
			{
				result = 0L;
			}
			return result;
		}

		public long GetPosition()
		{
			return readPosition;
		}

		/// <summary>
		/// A non-empty tempDirectory switches to temp-file mode. With no file name given, a
		/// generated id is used as the name prefix. The full path of the created file is kept so
		/// that DiscardBuffer can delete it.
		/// </summary>
		private void InitializeStorage()
		{
			if (tempDirectory.GetLength() != 0)
			{
				inMemory = false;
				usesTempFile = true;
				if (tempFileName.GetLength() == 0)
				{
					tempFileName.SetString(WsSecurityUtil.CreateUniqueId());
                    tempFilePath.SetString(tempFileName.ToString());
                }
                FilePath tempFile = FilePath.CreateTempFile(tempFileName.ToString(), "as4temp", new FilePath(tempDirectory.ToString()));
                fileStream = new FileAccessor(tempFile, "rw");
                tempFilePath.SetString(tempFile.GetPath());
            }
            else
            {
                inMemory = true;
			}
		}

        /// <summary>
        /// Only stores the directory. It takes effect at the next InitializeStorage, for example
        /// through ResetForWrite on a read-only file.
        /// </summary>
        public void SetSourcePath(string path)
        {
			tempDirectory.SetString(path);
		}
	}
}
