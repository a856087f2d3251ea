namespace Ixvazo
{
	/// <summary>
	/// Base of the wrappers that receive the events of the .Z (LZW) stream component (TarStream); the events do nothing here.
	/// </summary>
	internal class StreamReporter : ArchiveReporter
	{
	}
}
