using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// A byte source reading from a file, opened so that others may still read and write it.
	/// </summary>
	internal sealed class FileInputStream : ByteStream2
	{
		internal FileInputStream(FilePath file) : this(file.Dw())
		{
		}

		internal FileInputStream(string path) : base((Stream)null)
		{
			try
			{
				stream = FilePath.r(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (IOException)
			{
				// IOException passes unchanged; any other error is wrapped, so callers need catch
				// only IOException.
				throw;
			}
			catch (Exception error)
			{
				throw new IOException(error.Message, error);
			}
		}
	}
}
