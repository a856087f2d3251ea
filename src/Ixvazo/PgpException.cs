namespace Ixvazo
{
using System;

/// <summary>
/// Library exception carrying a message and an integer error code.
/// </summary>
internal class PgpException : Exception
{
  private int code;
  private string text;

  public PgpException() : this(null, 0) { }
  public PgpException(string message) : this(message, 0) { }
  public PgpException(int code, string message) : this(message, code) { }
  public PgpException(string message, int code) : base(message)
  {
	this.text = message;
	this.code = code;
  }
  public PgpException(Exception cause) : this(cause, GetExceptionCode(cause), GetMessage(cause)) { }
  public PgpException(Exception cause, string message) : this(cause, GetExceptionCode(cause), message) { }
  public PgpException(Exception cause, int code, string message) : base(message, cause)
  {
	this.text = message;
	this.code = code;
  }

  /// <summary>
  /// Message of any exception: the stored text of a PgpException, otherwise Exception.Message.
  /// </summary>
  internal static string GetExceptionMessage(Exception error)
  {
	if (error == null) return "";
	if (error is PgpException) return ((PgpException) error).GetErrorMessage();
	return error.Message;
  }

  /// <summary>
  /// With withCauses set, the messages of the inner exceptions follow, each after ": ".
  /// </summary>
  internal static string GetExceptionMessage(Exception error, bool withCauses)
  {
	string message = GetMessage(error);
	if (withCauses && error != null)
	{
	  for (Exception cause = error.InnerException; cause != null; cause = cause.InnerException)
	  {
		message += ": " + GetMessage(cause);
	  }
	}
	return message;
  }

  /// <summary>
  /// Error code of any exception: the code of a PgpException or CryptoException, the socket error
  /// of a SocketException, otherwise -1.
  /// </summary>
  internal static int GetExceptionCode(Exception error)
  {
	if (error is PgpException) return ((PgpException) error).GetErrorCode();
	if (error is CryptoException) return ((CryptoException) error).GetErrorCode();
	if (error is System.Net.Sockets.SocketException) return ((System.Net.Sockets.SocketException) error).ErrorCode;
	return -1;
  }

  internal static string GetMessage(Exception error) { return GetExceptionMessage(error); }
  internal static string Describe(Exception error) { return GetMessage(error); }
  internal static string Describe(Exception error, bool withCauses) { return GetExceptionMessage(error, withCauses); }
  internal static string DescribeError(Exception error) { return GetMessage(error); }
  internal static string FormatMessage(Exception error) { return GetMessage(error); }
  internal static string GetDesc(Exception error) { return GetMessage(error); }

  internal string N() { return text; }
  internal string GetMessage() { return text; }
  internal string GetMessageText() { return text; }
  internal string GetErrorText() { return text; }
  internal string GetErrorMessage() { return text; }
  internal string ErrorString() { return text; }

  internal int E() { return code; }
  internal int GetCode() { return code; }
  internal int GetErrorCode() { return code; }
  internal int ErrorCode() { return code; }
}
}
