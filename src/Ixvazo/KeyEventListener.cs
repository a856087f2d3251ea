/*
 * Base IHeaderWriter3 listener whose OnKeyEvent ignores every event unless overridden.
 */
namespace Ixvazo
{
	internal abstract class KeyEventListener : IHeaderWriter3
	{
		public virtual void OnKeyEvent(int code, string message)
		{
		}
	}
}
