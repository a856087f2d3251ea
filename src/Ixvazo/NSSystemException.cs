namespace Ixvazo
{
	/// <summary>
	/// Raised by the macOS native certificate and keychain helpers (DarwinNative, CertificateHelpers)
	/// when a Security framework call fails or gets a bad argument.
	/// </summary>
	internal sealed class NSSystemException : System.Exception
	{
		public NSSystemException(string message) : base(message)
		{
		}
	}
}
