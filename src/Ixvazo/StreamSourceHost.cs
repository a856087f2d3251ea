namespace Ixvazo
{
	/// <summary>
	/// Base of the wrappers that receive the events of the single-stream bzip2 component (ArchiveStreamWriter); the events do nothing here.
	/// </summary>
	internal class StreamSourceHost : ArchiveReporter
	{
	}
}
