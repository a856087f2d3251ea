/*
 * Empty virtual CipherEventSink handlers; subclasses override only the relayed events they need.
 */
namespace Ixvazo
{
	internal abstract class ListenerBase4 : CipherEventSink
	{
		#region Message method implementations
		public virtual void OnCodeText(int code, string text)
		{
		}


		public virtual void OnCountValue(long count, int value)
		{
		}


		#endregion // Message method implementations

		protected ListenerBase4()
		{
		}
	}
} // end namespace
