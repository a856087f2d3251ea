namespace Ixvazo;

/// <summary>
/// Declares marker, status, block, line-list and chunk callbacks, each with its own flags or range
/// values.
/// </summary>
internal interface ISegmentWriter
{
	void OnMarker(int code, bool[] flags);

	void OnStatus(int code);

	void OnBlock(string name, int offset, int length, string text, bool[] flags);

	void OnLines(string[] lines, bool[] flags);

	void OnChunk(byte[] data, string name, long offset, int length);
}
