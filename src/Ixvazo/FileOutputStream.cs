using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// A byte sink writing to a file. Any failure to open is thrown as IOException.
	/// </summary>
	internal sealed class FileOutputStream : ByteStream2
	{
		/// <summary>
		/// Unlike the other overloads, uses DH, which throws for a path that failed construction.
		/// </summary>
		internal FileOutputStream(FilePath file) : this(file.DH(), false)
		{
		}

		internal FileOutputStream(FilePath file, bool append) : this(file.Dw(), append)
		{
		}

		internal FileOutputStream(string path) : this(path, false)
		{
		}

		internal FileOutputStream(string path, bool append) : this(path, append, FileShare.None)
		{
		}

		internal FileOutputStream(string path, bool append, FileShare share) : base((Stream)null)
		{
			try
			{
				// Without append the file is created or truncated; by default it is not shared.
				stream = FilePath.r(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			}
			catch (Exception error)
			{
				throw new IOException(error.Message, error);
			}
		}
	}
}
