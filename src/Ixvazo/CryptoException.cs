namespace Ixvazo
{
using System;

internal class CryptoException : Exception
{
  /// <summary>
  /// Stays -1 unless the cause is a PgpException.
  /// </summary>
  private int discriminator = -1;

  public CryptoException() : base()
  {
  }

  public CryptoException(string message) : this(message, null)
  {
  }

  internal CryptoException(PgpException e) : this(e.GetErrorMessage(), e)
  {
  }

  public CryptoException(int code, string message) : base(message)
  {
	discriminator = code;
  }

  public CryptoException(string message, Exception cause) : base(message, cause)
  {
	// Takes the error code from E() of a PgpException cause, used by ErrorCode and GetErrorCode.
	if (cause != null && cause is PgpException)
	{
	  discriminator = ((PgpException) cause).GetErrorCode();
	}
  }
  
  /// <summary>
  /// The error code of the PgpException cause, or -1 otherwise
  /// </summary>
  public int ErrorCode
  {
	  get
	  {
		return discriminator;
	  }
  }
  /// <returns>	
  /// -1 if the cause is not a PgpException type.
  /// the error code of the PgpException otherwise
  /// </returns>
  public int GetErrorCode()
  {
	  return discriminator;
  }
}
}
