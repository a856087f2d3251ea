/*
 * The DialError handlers mirror the Dial callbacks of EdiListenerBase2 one for one, with the same
 * parameter lists in the same order. Overriding one leaves the others as silent no-ops, so a
 * subclass need not implement the full DocumentEventSink surface.
 */
namespace Ixvazo
{
	/// <summary>
	/// Default no-op handlers for DocumentEventSink; subclasses override only what they need.
	/// </summary>
	internal abstract class EdiSinkBase : DocumentEventSink
	{
		#region Message method implementations
		public virtual void DialErrorNamed(string tag, string name, int position, string value)
		{
		}


		public virtual void DialErrorTriple(string tag, string name, string value)
		{
		}


		public virtual void DialErrorComplete()
		{
		}


		public virtual void DialErrorProgress(string tag, string name, int position, string value)
		{
		}


		public virtual void DialErrorStatus(int code, string text)
		{
		}


		public virtual void DialErrorPair(string name, string value)
		{
		}


		public virtual void DialErrorQuad(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void DialErrorTripleAlt(string tag, string name, string value)
		{
		}


		public virtual void DialErrorTripleBeta(string tag, string name, string value)
		{
		}


		public virtual void DialErrorName(string tag)
		{
		}


		public virtual void DialErrorQuadAlt(string tag, string name, string qualifier, string value)
		{
		}


		/// <summary>
		/// Takes the same eight values, in the same order, as DialFullProgress.
		/// </summary>
		public virtual void DialErrorFull(int code, string tag, int position, string name, string value, string qualifier, string text, int length)
		{
		}


		#endregion // Message method implementations

		/// <summary>
		/// Protected, so only subclasses can construct it.
		/// </summary>
		protected EdiSinkBase()
		{
		}
	}
} // end namespace
