using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Coder properties or options that the coder cannot handle, such as an unknown LZMA2
	/// dictionary byte or AES header.
	/// </summary>
	internal sealed class UnsupportedException : IOException
	{
		internal UnsupportedException(string message) : base(message)
		{
		}
	}
}
