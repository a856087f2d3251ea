namespace Ixvazo
{
	/// <summary>
	/// Position in the EDI text being read: the parser advances it for every character it is fed
	/// and stamps it on the segments it starts.
	/// </summary>
	internal sealed class EdiInputSource
	{
		/// <summary>
		/// Line number, counted from 0 and increased at every line feed.
		/// </summary>
		internal int line;

		/// <summary>
		/// Column within the line: reset to 0 at a line feed and increased for every character
		/// other than a carriage return.
		/// </summary>
		internal int column;
	}
}
