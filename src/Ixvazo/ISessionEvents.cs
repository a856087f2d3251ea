namespace Ixvazo;

/// <summary>
/// Declares the same twelve signatures as IRouteSender, with OnInterchangeStart in place of
/// OnDocumentStart. Control is an int here but a string in the group and transaction methods.
/// </summary>
internal interface ISessionEvents
{
	void OnInterchangeStart(string sender, string receiver, int control, string version);

	void OnGroupStart(string code, string control, string version);

	void OnEnd();

	void OnTransactionStart(string code, string control, int count, string version);

	void OnSegmentStart(int index, string tag);

	void OnElement(string name, string value);

	void OnSegmentEnd(string tag, string name, string value, string text);

	void OnGroupEnd(string code, string control, string count);

	void OnTransactionEnd(string code, string control, string count);

	void OnError(string text);

	void OnWarning(string tag, string name, string value, string text);

	void OnDetail(int code, string text, int line, string tag, string name, string value, string path, int position);
}
