namespace Ixvazo;

/// <summary>
/// Declares record, raw-byte and header callbacks, which IPriorityWriter repeats under other names.
/// </summary>
internal interface IFlushSender
{
	void OnRecord(int code, string text);

	void OnBytes(byte[] data);

	void OnHeader(int id, string name, int size, string type, string encoding, string text, int flags);
}
