namespace Ixvazo
{
	/// <summary>
	/// Base class for <see cref="ISegmentWriter"/> listeners.
	/// </summary>
	/// <remarks>
	/// This class defines an empty stub for each method of the <see cref="ISegmentWriter"/> interface.
	/// Own classes can extend this class, overriding only the methods they are interested in.
	/// </remarks>
	internal abstract class CompressionListenerBase : ISegmentWriter 
	{
		#region Constructors

		/// <summary>
		/// Default constructor (only used by subclass constructors).
		/// </summary>
		protected CompressionListenerBase()
		{
		}

		#endregion Constructors

		#region ISegmentWriter implementation

		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnMarker(int nLevel, bool[] pbRestartParser) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnStatus(int nParseState) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnBlock(string i_zName, int nType, int nValue, string i_zValue, bool[] pbAbort) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnLines(string[] pzPath, bool[] pbAbort) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnChunk(byte[] pBuffer, string zKey, long offset, int nFlags) 
		{
		}

		#endregion ISegmentWriter implementation
	}
}
