/*
 * Implements IBlockWriter3 with an empty virtual body for every notification. A subclass overrides
 * only the callbacks it needs, and every other call returns without effect. The class keeps no
 * state and needs no call order.
 */
namespace Ixvazo
{
	internal abstract class ExtendedCallbackBase : IBlockWriter3
	{
		public virtual void NotifyIntName(int code, string name)
		{
		}

		public virtual void NotifyNameIntText(string name, int code, string text)
		{
		}

		public virtual void NotifyIntNameAlt(int code, string name)
		{
		}

		public virtual void NotifyIntNameB(int code, string name)
		{
		}

		public virtual void NotifyIntTwoStrings(int code, string name, string text)
		{
		}

		public virtual void NotifyFourInts(int first, int second, int third, int fourth)
		{
		}

		/// <summary>
		/// This method and NotifyKeyBlobAlt have the same parameters but are separate virtual
		/// methods, so overriding one leaves the other a no-op.
		/// </summary>
		public virtual void NotifyKeyBlob(int code, string name, int kind, byte[] data, bool firstFlag, bool secondFlag)
		{
		}

		public virtual void NotifyKeyBlobAlt(int code, string name, int kind, byte[] data, bool firstFlag, bool secondFlag)
		{
		}

		public virtual void NotifyCompleted()
		{
		}

		public virtual void NotifyBytesRecord(byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		public virtual void NotifyText(string text)
		{
		}

		public virtual void NotifyNameRange(string name, int start, int length)
		{
		}

		public virtual void NotifyNameCount(string name, int count)
		{
		}
	}
}
