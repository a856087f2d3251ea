namespace Ixvazo
{
	/// <summary>
	/// Base of FileWriterWrapper: ignores the ISignatureWriter events. The wrapper implements the
	/// interface again with its own methods.
	/// </summary>
	internal class NullSignatureWriter : ISignatureWriter
	{
		public virtual void WriteSignatureCode(int value, string newName)
		{
		}

		public virtual void WriteSignatureRecord(int ID, string Text, int cmd, string Line, string Sym, string Cat, int Level)
		{
		}

		public virtual void WriteSignatureBytes(byte[] value)
		{
		}
	}
}
