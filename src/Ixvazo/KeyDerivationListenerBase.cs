/*
 * Empty virtual KeyDerivationListener callback; subclasses override it only if needed.
 */
namespace Ixvazo
{
	internal abstract class KeyDerivationListenerBase : KeyDerivationListener
	{
		public virtual void ReportMessage(int code, string message)
		{
		}
	}
}
