namespace Ixvazo
{
	//===================================================================
	//
	// class ErrorCounter
	//
	//===================================================================
	/// <summary>
	/// @exclude
	/// </summary>
	internal sealed class ErrorCounter : ILogEntryWriter
	{
		
		//---CONSTRUCTORS---------------------
		
		public ErrorCounter() : base()
		{
			count = 0;
		}
		
		//---CLASS INSTANCE METHODS-----------
		public void Report(int errCode, string val, int row, string tag, string positions, string err, string actualCode, int bytesCount, int charCount, int byteOffset)
		{
			count++;
		}
		
		public int GetErrorCount()
		{
			return count;
		}
		
		//---PRIVATE CLASS DATA---------------
		
		private int count;
	} //End class ErrorCounter
}
