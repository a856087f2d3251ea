/*
 * Gives IBlobSender empty virtual handlers, so subclasses override only the callbacks they need.
 */
namespace Ixvazo
{
  internal abstract class DataEventSinkBase : IBlobSender
  {
		public virtual void OnIndexedText(int index, string text)
		{
		}
		public virtual void OnNamedBytes(string name, byte[] data)
		{
		}

		protected DataEventSinkBase ()
		{
		}
	}
}
