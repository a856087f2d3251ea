namespace Ixvazo
{
	/// <summary>
	/// Base of DocumentParserWrapper: ignores the ISessionWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class SessionWriterBase : ISessionWriter
	{
		public virtual void WriteSessionCode(int code, string message)
		{
		}

		public virtual void WriteSessionRecord(int code, string name, int index, string tag, string value, string type, string text, int flags)
		{
		}

		public virtual void WriteSessionPair(string name, string message)
		{
		}

		public virtual void WriteSessionEntry(string name, string tag, string value)
		{
		}

		public virtual void WriteSessionLabel(string name, string tag, string value)
		{
		}

		public virtual void WriteSessionDetail(string name, string tag, string type, string value)
		{
		}

		public virtual void WriteSessionName(string name)
		{
		}

		public virtual void CloseSession()
		{
		}

		public virtual void WriteSessionField(string name, string tag, int index, string value)
		{
		}

		public virtual void WriteSessionNote(string name, string tag, int index, string value)
		{
		}

		public virtual void WriteSessionTag(string name, string tag, string value)
		{
		}

		public virtual void WriteSessionTitle(string name, string tag, string type, string value)
		{
		}
	}
}
