/*
 * Empty IQueueSender base; OnMessage and OnProgress do nothing unless overridden.
 */
namespace Ixvazo
{
	internal abstract class MessageListenerBase : IQueueSender
	{
		protected MessageListenerBase()
		{
		}

		public virtual void OnMessage(int code, string message)
		{
		}

		public virtual void OnProgress(long bytesDone, int percent)
		{
		}
	}
}
