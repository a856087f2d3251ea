using System;

namespace Ixvazo
{
	/// <summary>
	/// This adds nothing to PgpException beyond a distinct type, so callers can catch it separately.
	/// </summary>
	internal sealed class EncodingException : PgpException
	{
		internal EncodingException(int code, string message) : base(code, message)
		{
		}

		internal EncodingException(Exception cause, int code, string message) : base(cause, code, message)
		{
		}
	}
}
