namespace Ixvazo
{
	/// <summary>
	/// Base of the wrappers that receive the events of the 7z archive component (ZipArchive); the events do nothing here.
	/// </summary>
	internal class ZipSourceHost : ArchiveReporter
	{
	}
}
