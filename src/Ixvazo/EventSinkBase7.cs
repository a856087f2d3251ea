/*
 * Supplies empty virtual bodies for the IGroupSender callbacks, so a subclass overrides only the
 * events it needs and every other event is ignored.
 */
namespace Ixvazo
{
	/// <summary>
	/// Abstract despite having no abstract members, so it can only be used through a subclass.
	/// </summary>
	internal abstract class EventSinkBase7 : IGroupSender
	{
		protected EventSinkBase7()
		{
		}

		public virtual void OnRecordStarted(string name, string value, int index, string detail)
		{
		}

		public virtual void OnRecordChanged(string name, string value, string detail)
		{
		}

		public virtual void OnReset()
		{
		}

		public virtual void OnRecordFinished(string name, string value, int index, string detail)
		{
		}

		public virtual void OnWarning(int code, string message)
		{
		}

		public virtual void OnInfo(string key, string value)
		{
		}

		public virtual void OnDetailsRead(string first, string second, string third, string fourth)
		{
		}

		public virtual void OnKeyChanged(string name, string value, string detail)
		{
		}

		public virtual void OnKeyRemoved(string name, string value, string detail)
		{
		}

		public virtual void OnNameResolved(string name)
		{
		}

		public virtual void OnDataReceived(string first, string second, string third, string fourth)
		{
		}

		/// <summary>
		/// The widest callback, with eight arguments, all of which this base version ignores.
		/// </summary>
		public virtual void OnExtendedEvent(int code, string first, int index, string second, string third, string fourth, string fifth, int flags)
		{
		}
	}
}
