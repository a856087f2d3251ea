namespace Ixvazo;

/// <summary>
/// Extends IBaseWriter2 with notifications for status, headers, codes, fields, flags, responses,
/// results, redirects, bodies, cookies, progress, directional transfers, cancellation and parts.
/// Each returns void, so an implementer cannot change what the caller does next through a return
/// value.
/// </summary>
internal interface IEventDispatcher : IBaseWriter2
{
	void NotifyStatus(int code, string text);

	void NotifyHeader(string name, int index, string value);

	void NotifyCode(int code, string text);

	void NotifyField(string name, string value);

	void NotifyFlags(string name, bool[] flags);

	/// <summary>
	/// Same parameters as IDataWriter2.ReportRecord, including the final redirected flag.
	/// </summary>
	void NotifyResponse(string url, string status, string type, string location, string text, bool redirected);

	void NotifyResult(string name, int code, string text);

	void NotifyRedirect(int code, string from, string to);

	void NotifyBody(string url, string type, string encoding, string charset, string language, string text);

	void NotifyCookie(string name, string value);

	void NotifyProgress(int percent);

	/// <summary>
	/// direction is an int, and length is passed separately from data, so it may differ from
	/// data.Length.
	/// </summary>
	void NotifyTransfer(int direction, long offset, int length, byte[] data);

	void NotifyCancel(int code);

	void NotifyPart(int index, string text);
}
