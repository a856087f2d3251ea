namespace Ixvazo;

/// <summary>
/// Declares index-keyed callbacks for a changed value, a changed named blob and a removal.
/// </summary>
internal interface IDocumentSink3
{
	void ValueChanged(int index, string value);

	void BlobChanged(int index, string name, byte[] data);

	void ItemRemoved(int index);
}
