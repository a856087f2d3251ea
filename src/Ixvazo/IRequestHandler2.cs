namespace Ixvazo;

/// <summary>
/// Extends IEntrySink and IBaseWriter2 with an item-listing callback and a message-header callback
/// that carries a flagged bool.
/// </summary>
internal interface IRequestHandler2 : IEntrySink, IBaseWriter2
{
	void OnItemListed(string name, string path, string owner, long size, string modified, string type);

	void OnHeaderReceived(string id, string from, string to, string subject, string date, string type, string text, bool flagged);
}
