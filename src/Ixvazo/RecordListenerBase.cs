namespace Ixvazo
{
	/// <summary>
	/// Base class for <see cref="IAddressSender"/> listeners.
	/// </summary>
	/// <remarks>
	/// This class defines an empty stub for each method of the <see cref="IAddressSender"/> interface.
	/// Own classes can extend this class, overriding only the methods they are interested in.
	/// </remarks>
	internal abstract class RecordListenerBase : IAddressSender 
	{
		#region Constructors

		/// <summary>
		/// Default constructor (only used by subclass constructors).
		/// </summary>
		protected RecordListenerBase()
		{
		}

		#endregion Constructors

		#region IAddressSender implementation

		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnTag(string i_zEncoder, string i_zLexiconPrefix, int nOptions, string i_zOptionValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnTagValue(string i_zEncoder, string i_zEncodingRules, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnFinish() 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnTagEnd(string i_zDecoder, string i_zDecoderPrefix, int nOptions, string i_zOptionValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnIndexValue(int nCodeType, string i_zCodeValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnIndexText(string i_zURI, string i_zLocalName) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnRecord(string i_zID, string i_zConstantName, string i_zParentName, string i_zValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnRecordValue(string i_zDecodingRules, string i_zDecodedSchemaURI, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnRecordEnd(string i_zDecoder, string i_zCDXFile, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnNote(string i_zNamespaceURI) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnPayload(string i_zEncoder, string i_zEncodedSchemaURI, string i_zEncodingRules, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnSummary(int i_nType, string i_zType, int i_nAssociation, string i_zAssociation, string i_zValue, string i_zChildType, string i_zChildValue, int i_bAttribute) 
		{
		}

		#endregion IAddressSender implementation
	}
}
