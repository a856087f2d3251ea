/*
 * Serializes a record into little-endian bytes in this order: Kind, then the length and bytes of
 * Name, then Flags, then the length and bytes of Data, then the length and bytes of Extra. Every
 * number is written as a 32-bit integer. A null array is written exactly like an empty one, as
 * length 0 with no bytes, so the two cannot be told apart afterwards. For example, Kind 1 with a
 * 3-byte Name and null Data and Extra gives 4+4+3+4+4+4 = 23 bytes.
 */
using System;

namespace Ixvazo
{
internal sealed class PackedRecord
{
	
	//members
	public int Kind;
	public byte[] Name;
	public int Flags;
	public byte[] Data;
	public byte[] Extra;
	
	public byte[] Serialize()
	{
		LittleEndianBuffer buffer = new LittleEndianBuffer();
		buffer.AppendInt32(Kind);
		
		int nameLength = (Name == null ? 0 : Name.Length);
		buffer.AppendInt32(nameLength);
		if (nameLength > 0)
		{
			buffer.AppendBytes(Name);
		}
		buffer.AppendInt32(Flags);
		
		int dataLength = (Data == null ? 0 : Data.Length);
		buffer.AppendInt32(dataLength);
		if (dataLength > 0)
		{
			buffer.AppendBytes(Data);
		}
		
		int extraLength = (Extra == null ? 0 : Extra.Length);
		buffer.AppendInt32(extraLength);
		if (extraLength > 0)
		{
			buffer.AppendBytes(Extra);
		}
		return buffer.ToArray();
	}
}

}
