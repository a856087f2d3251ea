using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Seekable byte access over a file opened by path and mode ("r", "w" or "rw"), over a
	/// caller's stream, or over a byte array. Reads return -1 at end of data.
	/// </summary>
	internal sealed partial class RandomAccessFile
	{
		private Stream stream;
		private bool fileBacked;

		internal RandomAccessFile(string path, string mode)
		{
			Open(path, mode);
		}

		internal RandomAccessFile(FilePath file, string mode)
		{
			Open(file.DH(), mode);
		}

		/// <summary>
		/// Uses the wrapped stream itself; closing this object closes it.
		/// </summary>
		internal RandomAccessFile(ByteStream2 source)
		{
			stream = source;
			fileBacked = false;
		}

		/// <summary>
		/// Reads and writes the array in place; its length is fixed.
		/// </summary>
		internal RandomAccessFile(byte[] data)
		{
			stream = new MemoryStream(data);
			fileBacked = false;
		}

		private void Open(string path, string mode)
		{
			try
			{
				if (mode.Equals("r"))
				{
					// Read mode shares ReadWrite so other writers can keep the file open.
					stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				else if (mode.Equals("w"))
				{
					// Opens or creates without truncating.
					stream = File.OpenWrite(path);
				}
				else if (mode.Equals("rw"))
				{
					stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				}
				else
				{
					throw new IOException("Invalid argument to RandomAccessFile constructor.");
				}
			}
			catch (UnauthorizedAccessException error)
			{
				throw new IOException(error.Message, error);
			}
			fileBacked = true;
		}

		/// <summary>
		/// True when opened from a path, false over a stream or an array.
		/// </summary>
		internal bool IsFileBacked()
		{
			return fileBacked;
		}

		internal void Close()
		{
			if (stream != null)
			{
				stream.Close();
			}
		}

		internal void S()
		{
			Close();
		}

		internal long Length
		{
			get
			{
				return stream.Length;
			}
		}

		internal long d
		{
			get
			{
				return Length;
			}
		}

		internal void SetLength(long length)
		{
			stream.SetLength(length);
		}

		/// <summary>
		/// The current offset from the start.
		/// </summary>
		internal long GetFilePointer()
		{
			return stream.Position;
		}

		internal long X()
		{
			return GetFilePointer();
		}

		/// <summary>
		/// Moves to an offset from the start.
		/// </summary>
		internal void Seek(long position)
		{
			stream.Seek(position, SeekOrigin.Begin);
		}

		internal void P(long position)
		{
			Seek(position);
		}

		internal void SeekTo(long position)
		{
			Seek(position);
		}

		/// <summary>
		/// The next byte as 0 to 255, or -1 at the end.
		/// </summary>
		internal int Read()
		{
			return stream.ReadByte();
		}

		internal int I()
		{
			return Read();
		}

		/// <summary>
		/// The next byte; throws EndOfStreamException at the end.
		/// </summary>
		internal byte ReadByte()
		{
			int value = stream.ReadByte();
			if (value == -1)
			{
				throw new EndOfStreamException("EOF");
			}
			return (byte)value;
		}

		/// <summary>
		/// Reads up to count bytes; 0 when count is 0, -1 at the end.
		/// </summary>
		internal int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = stream.Read(buffer, offset, count);
			if (read == 0)
			{
				return -1;
			}
			return read;
		}

		internal int a(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		internal int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Skips up to count bytes and returns how many were skipped; never moves past the end.
		/// </summary>
		internal int SkipBytes(int count)
		{
			if (count < 1)
			{
				return 0;
			}
			long position = stream.Position;
			long length = stream.Length;
			long target = Math.Min(length, position + count);
			if (target <= position)
			{
				return 0;
			}
			stream.Seek(target, SeekOrigin.Begin);
			return (int)(target - position);
		}

		internal void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		internal void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Writes the low eight bits.
		/// </summary>
		internal void Write(int value)
		{
			stream.WriteByte((byte)value);
		}
	}
}
