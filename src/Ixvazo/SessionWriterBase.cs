namespace Ixvazo
{
	/// <summary>
	/// Base of DocumentParserWrapper: ignores the ISessionWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class SessionWriterBase : ISessionWriter
	{
		public virtual void WriteSessionCode(int p0, string p1)
		{
		}

		public virtual void WriteSessionRecord(int p0, string p1, int p2, string p3, string p4, string p5, string p6, int p7)
		{
		}

		public virtual void WriteSessionPair(string p0, string p1)
		{
		}

		public virtual void WriteSessionEntry(string p0, string p1, string p2)
		{
		}

		public virtual void WriteSessionLabel(string p0, string p1, string p2)
		{
		}

		public virtual void WriteSessionDetail(string p0, string p1, string p2, string p3)
		{
		}

		public virtual void WriteSessionName(string p0)
		{
		}

		public virtual void CloseSession()
		{
		}

		public virtual void WriteSessionField(string p0, string p1, int p2, string p3)
		{
		}

		public virtual void WriteSessionNote(string p0, string p1, int p2, string p3)
		{
		}

		public virtual void WriteSessionTag(string p0, string p1, string p2)
		{
		}

		public virtual void WriteSessionTitle(string p0, string p1, string p2, string p3)
		{
		}
	}
}
