namespace Ixvazo
{
	/// <summary>
	/// Roots of the component wrappers in DocumentSession.cs (DocumentSession, OutputWriter,
	/// EdiInterchange). No caller goes through them, so they declare no members.
	/// </summary>
	internal interface IDocumentApi
	{
	}

	internal interface IWriterApi
	{
	}

	internal interface IEdiApi
	{
	}
}
