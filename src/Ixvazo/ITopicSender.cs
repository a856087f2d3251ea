namespace Ixvazo;

/// <summary>
/// Declares the same twelve signatures as IPublishSender, method for method, with IAddressSender's
/// shapes under other names.
/// </summary>
internal interface ITopicSender
{
	void OnSegmentStart(string tag, string name, int index, string text);

	void OnElementData(string tag, string name, string value);

	void OnEnd();

	void OnSegmentEnd(string tag, string name, int index, string text);

	void OnError(int code, string text);

	void OnWarning(string tag, string text);

	void OnEnvelopeStart(string sender, string receiver, string control, string version);

	void OnEnvelopeData(string name, string value, string text);

	void OnEnvelopeEnd(string control, string count, string text);

	void OnDocumentStart(string text);

	void OnHeaderRead(string sender, string receiver, string control, string version);

	void OnRecordRead(int code, string text, int line, string tag, string name, string value, string path, int position);
}
