/*
 * Supplies empty virtual versions of the callbacks that TokenReader's Notify methods forward, so
 * an observer subclass overrides only the events it handles.
 */
namespace Ixvazo
{
	internal abstract class StringObserverBase : ILifecycle
	{
		public virtual void OnString(string value)
		{
		}
		public virtual void OnNull()
		{
		}
		public virtual void OnPropertyName(string name)
		{
		}
		public virtual void OnIndexedValue(int index, string value)
		{
		}
		public virtual void OnNumber(string value)
		{
		}
		public virtual void OnBoolean(string value)
		{
		}
		public virtual void OnEndObject()
		{
		}
		public virtual void OnRaw(string value)
		{
		}
		protected StringObserverBase()
		{
		}
	}
}
