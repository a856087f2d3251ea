namespace Ixvazo;

/// <summary>
/// Declares void callbacks for text, comments, attributes, CDATA, processing entries, string
/// arrays, notations, entities, declarations, pairs, named attributes, labels and trailing text.
/// </summary>
internal interface IMetricSender
{
	void OnText(string text);

	void OnComment(string text);

	void OnAttribute(string name, string value, string text, bool flag);

	void OnCdata(string text);

	void OnProcessing(int index, string text);

	void OnArray(string name, string[] items);

	void OnNotation(string text);

	void OnEntity(string text);

	void OnDeclaration(string text);

	void OnPair(string name, string value);

	/// <summary>
	/// Same parameters as OnAttribute, so only the method chosen tells the two apart.
	/// </summary>
	void OnNamedAttribute(string name, string value, string text, bool flag);

	void OnLabel(string name, string label);

	void OnTail(string text);
}
