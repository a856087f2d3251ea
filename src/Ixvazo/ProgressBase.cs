namespace Ixvazo
{
	/// <summary>
	/// Base of the wrappers that receive the events of the bzip2 component (ArchiveProcessor); the events do nothing here.
	/// </summary>
	internal class ProgressBase : ArchiveReporter
	{
	}
}
