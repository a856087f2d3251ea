namespace Ixvazo
{
	/// <summary>
	/// No-op base for detail listeners.
	/// </summary>
	internal abstract class DetailListenerBase : DetailListener
	{
		public virtual void OnStatus(int code, string message)
		{
		}
	}
}
