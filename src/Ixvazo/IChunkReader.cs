/*
 * Declares a reader bound to a Stream, with setup, release, byte reads and code reads.
 */
using System.IO;

namespace Ixvazo;

internal interface IChunkReader
{
	void Attach(Stream stream);

	void Initialize();

	void Release();

	byte GetByte(int index);

	uint DecodeBits(int count, uint low, uint high);

	uint ReadCode();
}
