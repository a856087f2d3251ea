namespace Ixvazo
{
	/// <summary>
	/// Base of FileWriterWrapper: ignores the ISignatureWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class NullSignatureWriter : ISignatureWriter
	{
		public virtual void WriteSignatureCode(int p0, string p1)
		{
		}

		public virtual void WriteSignatureRecord(int p0, string p1, int p2, string p3, string p4, string p5, int p6)
		{
		}

		public virtual void WriteSignatureBytes(byte[] p0)
		{
		}
	}
}
