/*
 * Gives each EdiEventSink callback below an empty virtual body, so a subclass overrides only the
 * events it needs and the rest are ignored. EdiSettings relays its WriteAccount events to these
 * Dial methods.
 */
namespace Ixvazo
{
	internal abstract class EdiListenerBase2 : EdiEventSink
	{
		#region Message method implementations
		public virtual void DialNamedProgress(string tag, string name, int position, string value)
		{
		}


		public virtual void DialTriple(string tag, string name, string value)
		{
		}


		public virtual void DialComplete()
		{
		}


		public virtual void DialProgress(string tag, string name, int position, string value)
		{
		}


		public virtual void DialStatus(int code, string text)
		{
		}


		public virtual void DialPair(string name, string value)
		{
		}


		public virtual void DialQuad(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void DialTripleAlt(string tag, string name, string value)
		{
		}


		public virtual void DialTripleBeta(string tag, string name, string value)
		{
		}


		public virtual void DialName(string tag)
		{
		}


		public virtual void DialQuadAlt(string tag, string name, string qualifier, string value)
		{
		}


		/// <summary>
		/// Receives all eight values in the order EdiSettings.WriteAccountRecord passes them.
		/// </summary>
		public virtual void DialFullProgress(int code, string tag, int position, string name, string value, string qualifier, string text, int length)
		{
		}


		#endregion // Message method implementations

		/// <summary>
		/// Protected, so only subclasses can construct it.
		/// </summary>
		protected EdiListenerBase2()
		{
		}
	}
} // end namespace
