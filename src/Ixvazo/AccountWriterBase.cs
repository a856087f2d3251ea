namespace Ixvazo
{
	/// <summary>
	/// Base of EdiParserWrapper: ignores the IAccountWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class AccountWriterBase : IAccountWriter
	{
		public virtual void WriteAccountCode(int code, string message)
		{
		}

		public virtual void WriteAccountRecord(int code, string name, int index, string tag, string value, string type, string text, int flags)
		{
		}

		public virtual void WriteAccountPair(string name, string value)
		{
		}

		public virtual void WriteAccountEntry(string name, string tag, string value)
		{
		}

		public virtual void WriteAccountLabel(string name, string tag, string value)
		{
		}

		public virtual void WriteAccountDetail(string name, string tag, string type, string value)
		{
		}

		public virtual void WriteAccountName(string name)
		{
		}

		public virtual void FlushAccount()
		{
		}

		public virtual void WriteAccountField(string name, string tag, int index, string value)
		{
		}

		public virtual void WriteAccountNote(string name, string tag, int index, string value)
		{
		}

		public virtual void WriteAccountTag(string name, string tag, string value)
		{
		}

		public virtual void WriteAccountTitle(string name, string tag, string type, string value)
		{
		}
	}
}
