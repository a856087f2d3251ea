namespace Ixvazo
{
	/// <summary>
	/// A failed native system call, with the system's message for its error code.
	/// </summary>
	internal class CSystemException : System.SystemException
	{
		public CSystemException(int errorCode) : base(QosInterop.FormatErrorMessage(errorCode))
		{
			HResult = errorCode;
		}
	}
}
