namespace Ixvazo
{
	/// <summary>
	/// Receives the messages of a KeyDerivationOptions (password key derivation) operation;
	/// KeyDerivationListenerBase gives a no-op default.
	/// </summary>
	internal interface KeyDerivationListener
	{
		void ReportMessage(int code, string message);
	}
}
