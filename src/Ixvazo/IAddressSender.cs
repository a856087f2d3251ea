/*
 * Declares twelve void callbacks with no return values, so implementers can observe but not veto.
 * They cover tag start, value and end (keyed by tag and name), an indexed code with text, record
 * start, value and end, a note, a payload and one wide summary. IDispatchSender, IGroupSender,
 * IPublishSender and ITopicSender declare the same twelve parameter shapes under other names.
 */
namespace Ixvazo;

internal interface IAddressSender
{
	void OnTag(string tag, string name, int index, string text);

	void OnTagValue(string tag, string name, string value);

	void OnFinish();

	void OnTagEnd(string tag, string name, int index, string text);

	void OnIndexValue(int code, string text);

	void OnIndexText(string tag, string text);

	void OnRecord(string sender, string receiver, string control, string version);

	void OnRecordValue(string name, string value, string text);

	void OnRecordEnd(string control, string count, string text);

	void OnNote(string text);

	void OnPayload(string sender, string receiver, string control, string version);

	void OnSummary(int code, string text, int line, string tag, string name, string value, string path, int position);
}
