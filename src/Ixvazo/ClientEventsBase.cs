/*
 * Gives IClientListener a do-nothing implementation. Every callback is virtual with an empty body,
 * so a subclass overrides only the events it needs and the rest are ignored.
 */
namespace Ixvazo
{
	/// <summary>
	/// Being abstract, it is only used through subclasses. Arrays handed in, such as proceed in
	/// CloseBlob or cancel in CloseWithPayload, are not written here, so they keep the caller's
	/// values unless an override changes them.
	/// </summary>
	internal abstract class ClientEventsBase:IClientListener
	{
		public virtual void CloseCode(int connectionId, string description)
		{
		}
		public virtual void CloseNamedEvent(string text, int code, string detail)
		{
		}

		public virtual void CloseDetails(string host, string fingerprint, bool known, long size, string algorithm, bool accept)
		{
		}

		public virtual void CloseStatus(int connectionId, string description)
		{
		}

		public virtual void CloseTriple(int connectionId, string first, string second)
		{
		}
		public virtual void CloseQuad(int connectionId, string code, string description, string message)
		{
		}
		public virtual void ReleaseHandles(int connectionId, string first, string second)
		{
		}

		public virtual void ReleaseNames(string[] methods)
		{
		}

		public virtual void CloseNameList(string user, string name, string instruction, string[] prompts, bool echo)
		{
		}

		public virtual void CloseBlob(byte[] data, string lineage, string user, string service, string keyAlgorithm, string publicKey, bool[] proceed)
		{
		}

		public virtual void FlushName(string info)
		{
		}
		public virtual void FlushRecord(int connectionId, string first, string second)
		{
		}
		public virtual void CloseWithPayload(int connectionId, string first, string second, long count, int percent, byte[] data, bool[] cancel)
		{
		}
	}
}
