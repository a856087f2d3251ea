namespace Ixvazo;

/// <summary>
/// Declares twelve void callbacks for record start, change and finish, a reset, coded warnings,
/// info, detail and data reads, key changes and removals, name resolution and an eight-value
/// extended event. The parameter shapes are the same as in IAddressSender and IDispatchSender, in
/// the same order.
/// </summary>
internal interface IGroupSender
{
	void OnRecordStarted(string tag, string name, int index, string text);

	void OnRecordChanged(string tag, string name, string value);

	void OnReset();

	void OnRecordFinished(string tag, string name, int index, string text);

	void OnWarning(int code, string text);

	void OnInfo(string tag, string text);

	void OnDetailsRead(string sender, string receiver, string control, string version);

	void OnKeyChanged(string name, string value, string text);

	/// <summary>
	/// control and count arrive as strings, so any number in them must be parsed by the
	/// implementer.
	/// </summary>
	void OnKeyRemoved(string control, string count, string text);

	void OnNameResolved(string text);

	void OnDataReceived(string sender, string receiver, string control, string version);

	void OnExtendedEvent(int code, string text, int line, string tag, string name, string value, string path, int position);
}
