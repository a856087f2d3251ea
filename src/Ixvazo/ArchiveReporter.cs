namespace Ixvazo
{
	/// <summary>
	/// Base of the archive wrappers that receive archive events. The events do nothing here; a
	/// wrapper that handles them implements ISpanReader again with its own methods.
	/// </summary>
	internal class ArchiveReporter : ISpanReader
	{
		public virtual void ReadSpanBlock(byte[] data, string name, long offset, int flags)
		{
		}

		public virtual void ReadSpanList(string[] paths, bool[] abort)
		{
		}

		public virtual void ReadSpanEntry(string name, int type, int value, string text, bool[] abort)
		{
		}

		public virtual void ReadSpanFlags(int level, bool[] restart)
		{
		}

		public virtual void ReadSpanCode(int state)
		{
		}
	}
}
