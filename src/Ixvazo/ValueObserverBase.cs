/*
 * Supplies empty virtual versions of the five callbacks that Document's ReadSpan methods forward,
 * so a subclass used as a Document observer overrides only the events it handles.
 */
namespace Ixvazo
{
	internal abstract class ValueObserverBase : IFlagWriter
	{
		public virtual void OnBlockStart(int code, bool[] flags)
		{
		}
		public virtual void OnIndent(int code)
		{
		}
		public virtual void OnNamedValue(string name, int start, int end, string text, bool[] flags)
		{
		}
		public virtual void OnNames(string[] names, bool[] flags)
		{
		}
		public virtual void OnBinaryValue(byte[] data, string name, long size, int code)
		{
		}
		protected ValueObserverBase()
		{
		}
	}
}
