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

  internal string N() { return text; }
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
