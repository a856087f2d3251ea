/*
 * Implements ITokenSender with an empty virtual body for each notification. A listener subclass
 * overrides only the calls it handles, and the rest return without effect.
 */
namespace Ixvazo
{
	internal abstract class ValueListenerBase : ITokenSender
	{
		/// <summary>
		/// KeyStoreWrapper2 forwards each of its audit and notify calls to one of these methods, so
		/// an instance given to its constructor or SetListener receives them.
		/// </summary>
		public virtual void NotifyBool(string name, bool value)
		{
		}

		public virtual void NotifyBoolArray(string name, bool[] values)
		{
		}

		public virtual void NotifyIntString(string name, int code, string text)
		{
		}

		public virtual void NotifyIntBoolArray(string name, int code, bool[] values)
		{
		}

		public virtual void NotifyIndexedString(string name, int index, string text)
		{
		}

		public virtual void NotifyName(string name)
		{
		}

		public virtual void NotifyIndexedText(string name, int index, string text)
		{
		}

		public virtual void NotifyQuad(string name, int code, string first, string second)
		{
		}

		/// <summary>
		/// The arrays arrive as the same references the wrapper received, with no copy made on the
		/// way.
		/// </summary>
		public virtual void NotifyBytesFlags(string name, byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		public virtual void NotifyFullRecord(string name, string first, string second, int[] codes, string[] firstValues, string[] secondValues, string[] thirdValues)
		{
		}

		public virtual void NotifyTwoStrings(string name, string value)
		{
		}

		public virtual void NotifyDeleted(string name)
		{
		}

		public virtual void NotifyLongBytes(string name, long position, byte[] data)
		{
		}
	}
}
