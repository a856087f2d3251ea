namespace Ixvazo;

/// <summary>
/// Declares error, data and written-record callbacks, the same shapes as IFlushSender's.
/// </summary>
internal interface IPriorityWriter
{
	void OnError(int code, string text);

	void OnData(byte[] data);

	void OnRecordWritten(int id, string name, int size, string type, string encoding, string text, int flags);
}
