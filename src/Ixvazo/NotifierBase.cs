/*
 * Gives INameWriter implementers empty virtual defaults for all five callbacks, so an abstract
 * subclass overrides only the ones it needs.
 */
namespace Ixvazo
{
	internal abstract class NotifierBase : INameWriter
	{
		public virtual void OnError(string name, string message, int code)
		{
		}
		public virtual void OnMessage(int code, string message)
		{
		}
		public virtual void OnDiagnostic(string name, string message, int code)
		{
		}
		public virtual void OnStatus(string name, string status)
		{
		}
		public virtual void OnProgress(string name, string progress)
		{
		}
		protected NotifierBase()
		{
		}
	}
}
