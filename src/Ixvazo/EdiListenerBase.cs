namespace Ixvazo
{
	/// <summary>
	/// Base class for <see cref="IDispatchSender"/> listeners.
	/// </summary>
	/// <remarks>
	/// This class defines an empty stub for each method of the <see cref="IDispatchSender"/> interface.
	/// Own classes can extend this class, overriding only the methods they are interested in.
	/// </remarks>
	internal abstract class EdiListenerBase : IDispatchSender 
	{
		#region Constructors

		/// <summary>
		/// Default constructor (only used by subclass constructors).
		/// </summary>
		protected EdiListenerBase()
		{
		}

		#endregion Constructors

		#region IDispatchSender implementation

		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnSegment(string i_zEncoder, string i_zLexiconPrefix, int nOptions, string i_zOptionValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnElement(string i_zEncoder, string i_zEncodingRules, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnEndOfData() 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnSegmentEnd(string i_zDecoder, string i_zDecoderPrefix, int nOptions, string i_zOptionValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnNumber(int nCodeType, string i_zCodeValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnPair(string i_zURI, string i_zLocalName) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnGroup(string i_zID, string i_zConstantName, string i_zParentName, string i_zValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnLoop(string i_zDecodingRules, string i_zDecodedSchemaURI, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnField(string i_zDecoder, string i_zCDXFile, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnComment(string i_zNamespaceURI) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnError(string i_zEncoder, string i_zEncodedSchemaURI, string i_zEncodingRules, string i_zOptions) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnInterchangeHeader(int i_nType, string i_zType, int i_nAssociation, string i_zAssociation, string i_zValue, string i_zChildType, string i_zChildValue, int i_bAttribute) 
		{
		}

		#endregion IDispatchSender implementation
	}
}
