/*
 * Holds a revision number and a byte payload, read from or written as a 16-bit revision, a 16-bit
 * length and then the payload bytes. Writing uses LittleEndianBuffer; a null payload is written as
 * length 0.
 */
namespace Ixvazo
{
internal sealed class TaggedBlock
{
	public const int KindNone = 0;
	public const int KindText = 1;
	public const int KindBytes = 2;
	public const int KindNumber = 3;
	public const int KindFlag = 4;
	public const int KindList = 5;
	public const int KindMap = 6;
	public const int KindPair = 7;
	public const int KindRecord = 8;
	public const int KindStream = 9;
	public const int KindExtended = 10;

	public int Revision;
	public byte[] Payload = PlatformInfo.EmptyBytes;
	
	internal TaggedBlock(ByteBuffer4 reader)
	{
		Revision = reader.ReadInt16();
		// The mask treats the length as unsigned, 0 to 65535, so a value read back as a negative
		// short becomes a large positive length.
		int length = reader.ReadInt16() & 0xFFFF;
		Payload = reader.ReadBytes(length);
	}
	public TaggedBlock()
	{
		Revision = 0;
	}
	public TaggedBlock(int revision, byte[] payload)
	{
		Revision = revision;
		Payload = payload;
	}
	public byte[] Serialize()
	{
		LittleEndianBuffer buffer = new LittleEndianBuffer();
		buffer.AppendUInt16(Revision);
		
		// Null and empty payloads both serialize to a zero length with no bytes.
		int length = (Payload == null ? 0 : Payload.Length);
		buffer.AppendUInt16(length);
		if (length > 0)
		{
			buffer.AppendBytes(Payload);
		}
		return buffer.ToArray();
	}
}

}
