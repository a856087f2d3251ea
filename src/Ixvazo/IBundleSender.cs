namespace Ixvazo;

/// <summary>
/// Declares void writers for text, nullable sized records, levels, labels, tags, blobs,
/// attachments, flagged binary headers, sections, seek positions and directional chunks.
/// WriteRecord has the same parameters as IBodyWriter.OnRecordUpdated.
/// </summary>
internal interface IBundleSender
{
	void WriteText(string name, int index, string text);

	void WriteRecord(string name, string value, bool isNull, long size, string type);

	void SetLevel(int level);

	void SetLabel(int index, string label);

	void WriteBlob(string name, byte[] data);

	void SetTag(int index, string tag);

	void WriteAttachment(string name, string type, string encoding, byte[] data);

	void WriteBinaryHeader(byte[] data, string name, string type, string text, bool[] flags);

	void BeginSection(string name);

	void Seek(int position);

	void WriteChunk(int direction, long offset, int length, byte[] data);
}
