namespace Ixvazo
{
	/// <summary>
	/// All handlers are empty, so a listener overrides only the EDI events it cares about.
	/// </summary>
	internal abstract class EdiListenerBase2 : EdiEventSink
	{
		#region Message method implementations
		public virtual void OnElementStart(string tag, string name, int position, string value)
		{
		}


		public virtual void OnQualifierSet(string tag, string name, string value)
		{
		}


		public virtual void OnDocumentEnd()
		{
		}


		public virtual void OnElementEnd(string tag, string name, int position, string value)
		{
		}


		public virtual void OnErrorCode(int code, string text)
		{
		}


		public virtual void OnAttributeSet(string name, string value)
		{
		}


		public virtual void OnFieldStart(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void OnFieldEnd(string tag, string name, string value)
		{
		}


		public virtual void OnFieldValue(string tag, string name, string value)
		{
		}


		public virtual void OnTagOnly(string tag)
		{
		}


		public virtual void OnRecordStart(string tag, string name, string qualifier, string value)
		{
		}


		public virtual void OnSegmentDetail(int code, string tag, int position, string name, string value, string qualifier, string text, int length)
		{
		}


		#endregion // Message method implementations

		protected EdiListenerBase2()
		{
		}
	}
} // end namespace
