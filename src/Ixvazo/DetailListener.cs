namespace Ixvazo
{
	/// <summary>
	/// Receives the status messages of a CryptoSessionWrapper; DetailListenerBase gives a no-op
	/// default.
	/// </summary>
	internal interface DetailListener
	{
		void OnStatus(int code, string message);
	}
}
