namespace Ixvazo;

/// <summary>
/// Declares void callbacks for namespace scopes, document start and end, depth and index changes,
/// comments, declarations, entities, flags, types, nodes, binary nodes, text, attributes and raw
/// directional data. Every callback returns void, and nothing in the signatures links a start call
/// to its end call.
/// </summary>
internal interface IMarkerWriter
{
	void OnNamespaceStart(int depth, string prefix);

	/// <summary>
	/// The parameter order is prefix, depth, uri, while OnNamespaceStart takes depth then prefix.
	/// Mind the order when pairing them.
	/// </summary>
	void OnNamespaceEnd(string prefix, int depth, string uri);

	/// <summary>
	/// Six strings are passed by position, so the compiler cannot catch swapped arguments.
	/// </summary>
	void OnDocumentStart(string version, string encoding, string standalone, string root, string publicId, string systemId);

	void OnDocumentEnd(int code, string text);

	void OnDepthChanged(int depth);

	void OnCommentBlock(int index, string text);

	void OnDeclaration(string name, string value);

	void OnEntityDeclared(int index, string name, string value);

	void OnFlagsSet(string name, bool[] flags);

	void OnTypeDeclared(string name, string type);

	/// <summary>
	/// isEmpty is the only non-string parameter and comes last.
	/// </summary>
	void OnNodeDeclared(string name, string prefix, string uri, string localName, string value, bool isEmpty);

	void OnBinaryNode(byte[] data, string name, string type, string text, bool[] flags);

	void OnTextBlock(string text);

	void OnIndexChanged(int index);

	void OnAttributeDeclared(string name, int index, string value);

	/// <summary>
	/// offset is a long and length an int, passed beside data.
	/// </summary>
	void OnRawData(int direction, long offset, int length, byte[] data);
}
