namespace Ixvazo
{
	/// <summary>
	/// Base of SymmetricCipher: ignores the IDateReader events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class DateReaderBase : IDateReader
	{
		public virtual void ReadDateText(int p0, string p1)
		{
		}

		public virtual void ReadDateValue(long p0, int p1)
		{
		}
	}
}
