/*
 * Base IIndexWriter3 listener with empty OnMessage and OnCode handlers to override.
 */
namespace Ixvazo
{
	internal abstract class MessageListener : IIndexWriter3
	{
		public virtual void OnMessage(int code, string message)
		{
		}
		public virtual void OnCode(int code)
		{
		}
	}
}
