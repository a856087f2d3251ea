namespace Ixvazo;

/// <summary>
/// Declares twelve void callbacks for segments, elements, an end-of-data signal, numbered and
/// paired text, groups, loops, fields, comments, errors and an eight-value interchange header.
/// Their parameter shapes are the same, in the same order, as those of IAddressSender,
/// IGroupSender, IPublishSender and ITopicSender.
/// </summary>
internal interface IDispatchSender
{
	void OnSegment(string tag, string name, int index, string text);

	void OnElement(string tag, string name, string value);

	void OnEndOfData();

	void OnSegmentEnd(string tag, string name, int index, string text);

	void OnNumber(int code, string text);

	void OnPair(string tag, string text);

	void OnGroup(string sender, string receiver, string control, string version);

	void OnLoop(string name, string value, string text);

	void OnField(string control, string count, string text);

	void OnComment(string text);

	void OnError(string sender, string receiver, string control, string version);

	/// <summary>
	/// line and position are ints passed next to five strings, so mixing up the argument order
	/// still compiles.
	/// </summary>
	void OnInterchangeHeader(int code, string text, int line, string tag, string name, string value, string path, int position);
}
