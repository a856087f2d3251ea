namespace Ixvazo
{
	/// <summary>
	/// Base of EdiParserWrapper: ignores the IAccountWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class AccountWriterBase : IAccountWriter
	{
		public virtual void WriteAccountCode(int p0, string p1)
		{
		}

		public virtual void WriteAccountRecord(int p0, string p1, int p2, string p3, string p4, string p5, string p6, int p7)
		{
		}

		public virtual void WriteAccountPair(string p0, string p1)
		{
		}

		public virtual void WriteAccountEntry(string p0, string p1, string p2)
		{
		}

		public virtual void WriteAccountLabel(string p0, string p1, string p2)
		{
		}

		public virtual void WriteAccountDetail(string p0, string p1, string p2, string p3)
		{
		}

		public virtual void WriteAccountName(string p0)
		{
		}

		public virtual void FlushAccount()
		{
		}

		public virtual void WriteAccountField(string p0, string p1, int p2, string p3)
		{
		}

		public virtual void WriteAccountNote(string p0, string p1, int p2, string p3)
		{
		}

		public virtual void WriteAccountTag(string p0, string p1, string p2)
		{
		}

		public virtual void WriteAccountTitle(string p0, string p1, string p2, string p3)
		{
		}
	}
}
