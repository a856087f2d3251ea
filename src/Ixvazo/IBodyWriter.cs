namespace Ixvazo;

/// <summary>
/// Declares void callbacks for notices, record updates that carry an isNull flag and a long size,
/// counts, names, labels, byte data, flagged batches, status text, index changes and directional
/// packets. IRetrySender and IBundleSender repeat several of these shapes.
/// </summary>
internal interface IBodyWriter
{
	void OnNotice(string name, int index, string text);

	void OnRecordUpdated(string name, string value, bool isNull, long size, string type);

	void OnCountChanged(int count);

	void OnNameAssigned(int index, string name);

	void OnDataReceived(string name, byte[] data);

	void OnLabelChanged(int index, string label);

	void OnBatchReceived(byte[] data, string name, string type, string text, bool[] flags);

	void OnStatusChanged(string text);

	void OnIndexChanged(int index);

	void OnPacketReceived(int direction, long offset, int length, byte[] data);
}
