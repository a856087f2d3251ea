namespace Ixvazo
{
	/// <summary>
	/// Default no-op handlers for EdiEventTarget; subclasses override only what they need.
	/// </summary>
	internal abstract class EdiSinkBase : EdiEventTarget
	{
		#region Message method implementations
		public virtual void OnGroupStart(string tag, string name, int position, string value)
		{
		}


		public virtual void OnGroupAttribute(string tag, string name, string value)
		{
		}


		/// <summary>
		/// Empty here, so a subclass that overrides nothing sees no end-of-stream signal.
		/// </summary>
		public virtual void OnStreamEnd()
		{
		}


		public virtual void OnGroupEnd(string tag, string name, int position, string value)
		{
		}


		public virtual void OnStatusCode(int code, string text)
		{
		}


		public virtual void OnOptionSet(string name, string value)
		{
		}


		public virtual void OnDetailStart(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void OnDetailEnd(string tag, string name, string value)
		{
		}


		public virtual void OnDetailValue(string tag, string name, string value)
		{
		}


		public virtual void OnNoteOnly(string tag)
		{
		}


		public virtual void OnDetailRecord(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void OnDetailInfo(int code, string tag, int position, string name, string value, string qualifier, string text, int length)
		{
		}


		#endregion // Message method implementations

		protected EdiSinkBase()
		{
		}
	}
} // end namespace
