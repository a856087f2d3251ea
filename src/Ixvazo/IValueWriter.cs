namespace Ixvazo
{
	/// <summary>
	/// Marks the wrapper that receives the events of the JAR component (JarArchive).
	/// </summary>
	internal interface IValueWriter : ISpanReader
	{
	}
}
