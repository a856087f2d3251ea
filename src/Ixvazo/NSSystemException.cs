namespace Ixvazo
{
	/// <summary>
	/// A failed native system call, with a message that names the operation.
	/// </summary>
	internal class NSSystemException : System.SystemException
	{
		public NSSystemException(string message) : base(message)
		{
		}
	}
}
