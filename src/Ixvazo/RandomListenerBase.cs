/*
 * Do-nothing IBeatSender; subclasses override OnEvent to receive forwarded events.
 */
namespace Ixvazo
{
internal abstract class RandomListenerBase : IBeatSender
{
	public virtual void OnEvent(int code, string message)
  	{
 	} // OnEvent
} // RandomListenerBase

}
