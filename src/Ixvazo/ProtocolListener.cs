/*
 * Gives IFrameWriter2 a base whose ten callbacks all have empty bodies, so a subclass overrides
 * only the events it needs and silently ignores the rest. Being abstract, the class cannot be
 * instantiated directly, even though it declares no abstract members.
 */
namespace Ixvazo
{
	internal abstract class ProtocolListener : IFrameWriter2
	{
		/// <summary>
		/// Each argument is received and dropped here. An override sees the arrays exactly as the
		/// caller built them.
		/// </summary>
		public virtual void OnFormData(string formName, string action, string method, string encoding, bool[] flags, string[] fieldNames, bool[] fieldFlags, int[] fieldSizes, string[] fieldValues)
		{
		}
		public virtual void OnSetCount(string name, int count)
		{
		}
		public virtual void OnEnvelope(string sender, string recipient, string subject, string date, string id, int size, string type, string[] parts, string text, int flags)
		{
		}
		public virtual void OnRecord(int index, string name, string type, string owner, string group, string permissions, int count, string date, long size, string path, bool[] flags)
		{
		}
		public virtual void OnStatus(int code, string message)
		{
		}
		public virtual void OnChunk(int index, byte[] data, int length, string label)
		{
		}
		public virtual void OnBlob(byte[] data, string name, string type, string label, bool[] flags)
		{
		}
		public virtual void OnText(string text)
		{
		}
		public virtual void OnBatch(int count, string[] items, string name, string type, string label, string text)
		{
		}
		public virtual void OnSummary(int code, string name, string type, string owner, string group, string label, long size, byte[] data)
		{
		}
	}
}
