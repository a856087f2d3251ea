namespace Ixvazo;

/// <summary>
/// Declares relay calls for status, message details, received and dropped packets, notifications,
/// record batches and text events. RelayPacketReceived and RelayPacketDropped have the same
/// signature, and so do RelayRecordBatch and RelayRecordBatchAlt, so only the method name separates
/// each pair.
/// </summary>
internal interface IRecordWriter3
{
	void RelayStatusChanged(int code, string text);

	/// <summary>
	/// size is an int placed between from and to, and flagged plus the flags int come around body
	/// and text, so positional arguments are easy to misorder.
	/// </summary>
	void RelayMessageDetails(int id, string from, int size, string to, string subject, string date, string type, bool flagged, byte[] body, string text, int flags);

	void RelayPacketReceived(string host, int port, int length, string text);

	void RelayPacketDropped(string host, int port, int length, string text);

	void RelayNotify(string name, int code, string text);

	void RelayRecordBatchAlt(string name, int index, byte[] data, string type, string encoding, string text, bool[] flags);

	void RelayRecordBatch(string name, int index, byte[] data, string type, string encoding, string text, bool[] flags);

	void RelayTextEvent(string name, int index, string text);
}
