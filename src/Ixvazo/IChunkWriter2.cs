namespace Ixvazo;

/// <summary>
/// Extends IChunkReader with Encode, EncodeTree over a uint array, and WriteValue.
/// </summary>
internal interface IChunkWriter2 : IChunkReader
{
	void Encode(uint start, uint size, uint total, uint value);

	uint EncodeTree(uint[] probabilities);

	void WriteValue(uint value);
}
