namespace Ixvazo
{
	/// <summary>
	/// Base class for <see cref="IOffsetWriter2"/> listeners.
	/// </summary>
	/// <remarks>
	/// This class defines an empty stub for each method of the <see cref="IOffsetWriter2"/> interface.
	/// Own classes can extend this class, overriding only the methods they are interested in.
	/// </remarks>
	internal abstract class HashListenerBase : IOffsetWriter2 
	{
		#region Constructors

		/// <summary>
		/// Default constructor (only used by subclass constructors).
		/// </summary>
		protected HashListenerBase()
		{
		}

		#endregion Constructors

		#region IOffsetWriter2 implementation

		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnHashText(int nCodeType, string i_zCodeValue) 
		{
		}
		
		/// <summary>
		/// Default implementation: does nothing
		/// </summary>
		public virtual void OnHashLength(long elapsedTime, int nOption) 
		{
		}

		#endregion IOffsetWriter2 implementation
	}
}
