/*
 * Supplies a base for message sinks whose every callback is an empty virtual method, so a subclass
 * overrides only the notifications it needs and the rest are ignored.
 */
namespace Ixvazo
{
	/// <summary>
	/// Abstract although it declares no abstract members, so it is used only through a subclass.
	/// </summary>
	abstract class MessageSinkBase2 : IBodyWriter
	{
		public virtual void OnNotice(string name, int code, string text)
		{
		}

		public virtual void OnRecordUpdated(string key, string value, bool flag, long stamp, string extra)
		{
		}

		public virtual void OnCountChanged(int count)
		{
		}

		public virtual void OnNameAssigned(int id, string name)
		{
		}

		public virtual void OnDataReceived(string name, byte[] data)
		{
		}

		public virtual void OnLabelChanged(int id, string label)
		{
		}

		public virtual void OnBatchReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		public virtual void OnStatusChanged(string status)
		{
		}

		public virtual void OnIndexChanged(int index)
		{
		}

		/// <summary>
		/// Like the other defaults here, this one ignores its arguments, null arrays included.
		/// </summary>
		public virtual void OnPacketReceived(int id, long offset, int length, byte[] data)
		{
		}
	}
}
