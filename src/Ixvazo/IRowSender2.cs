namespace Ixvazo;

/// <summary>
/// Declares void writers for coded, indexed, tagged and named text, bare codes, flag arrays,
/// connection records with a secure flag, flagged blobs, labels, counts and directional chunks.
/// WriteRecord has the same parameters as IMailSender.OnConnect.
/// </summary>
internal interface IRowSender2
{
	void WriteIntText(int code, string text);

	void WriteIndexedText(int index, string text);

	void WriteCode(int code);

	void WriteTaggedText(int tag, string text);

	void WriteNamedText(string name, string text);

	void WriteFlags(string name, bool[] flags);

	void WriteRecord(string host, string user, string protocol, string cipher, string text, bool secure);

	void WriteBlob(byte[] data, string name, string type, string text, bool[] flags);

	void WriteLabel(string label);

	void WriteCount(int count);

	void WriteChunk(int direction, long offset, int length, byte[] data);
}
