namespace Ixvazo
{
	/// <summary>
	/// All handlers are empty, so a subclass overrides only the events it needs and ignores the
	/// rest.
	/// </summary>
	internal abstract class ClientEventsBase:IClientListener
	{
		public virtual void OnStatus(int connectionId, string description)
		{
		}
		public virtual void OnBanner(string text, int code, string detail)
		{
		}

		public virtual void OnHostKey(string host, string fingerprint, bool known, long size, string algorithm, bool accept)
		{
		}

		public virtual void OnError(int connectionId, string description)
		{
		}

		public virtual void OnSendError(int connectionId, string first, string second)
		{
		}
		public virtual void OnKeyboardPrompt(int connectionId, string code, string description, string message)
		{
		}
		public virtual void OnAuthFailure(int connectionId, string first, string second)
		{
		}

		public virtual void OnAuthMethods(string[] methods)
		{
		}

		public virtual void OnKeyboardInteractive(string user, string name, string instruction, string[] prompts, bool echo)
		{
		}

		public virtual void OnUserAuth(byte[] data, string lineage, string user, string service, string keyAlgorithm, string publicKey, bool[] proceed)
		{
		}

		public virtual void OnRemoteMessage(string info)
		{
		}
		public virtual void OnChannelRequest(int connectionId, string first, string second)
		{
		}
		/// <summary>
		/// Arrays are passed by reference, so an override can signal back through cancel by writing
		/// into it.
		/// </summary>
		public virtual void OnChannelData(int connectionId, string first, string second, long count, int percent, byte[] data, bool[] cancel)
		{
		}
	}
}
