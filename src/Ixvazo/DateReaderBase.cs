namespace Ixvazo
{
	/// <summary>
	/// Base of SymmetricCipher: ignores the IDateReader events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class DateReaderBase : IDateReader
	{
		public virtual void ReadDateText(int reason, string lastSegmentName)
		{
		}

		public virtual void ReadDateValue(long bytes, int reason)
		{
		}
	}
}
