/*
 * Represents one MQTT control packet, either parsed from received bytes or built for sending. On
 * receipt, ReadPacket checks that the source holds a whole packet and slices it off. It builds a
 * PublishPacket for type 3 and a plain MqttPacket otherwise, and the byte constructor splits the
 * first byte into type and flags, decodes the remaining length and moves the read cursor past the
 * fixed header. When sending, the type constructor writes only the first byte and the Write
 * methods append body bytes. The first Encode call then inserts the variable-length remaining
 * length after byte 0; remainingLength stays -1 until that happens.
 */
using System;

namespace Ixvazo
{
internal class MqttPacket : AtomBase
{
   public const int Connect = 1;
   public const int ConnAck = 2;
   public const int Publish = 3;
   public const int PubAck = 4;
   public const int PubRec = 5;
   public const int PubRel = 6;
   public const int PubComp = 7;
   public const int Subscribe = 8;
   public const int SubAck = 9;
   public const int Unsubscribe = 10;
   public const int UnsubAck = 11;
   public const int PingReq = 12;
   public const int PingResp = 13;
   public const int Disconnect = 14;
   /// <summary>
   /// Flag bits live in the low nibble of the first byte: bit 3 is duplicate, bits 1-2 are QoS and
   /// bit 0 is retain.
   /// </summary>
   private const int DuplicateFlag = 8;
   private const int QosMask = 6;
   private const int RetainFlag = 1;
   private const int QosShift = 1;
   private const int MinPacketType = 1;
   private const int MaxPacketType = 14;
   private ByteBuffer4 buffer;
   private int packetType;
   private int flags;
   private int lengthByteCount;
   /// <summary>
   /// -1 marks a built packet whose header is not yet encoded; Encode and the subclass Encode
   /// overrides test for it.
   /// </summary>
   private int remainingLength = -1;
   private int packetId = -1;

   public MqttPacket(byte[] data)
   { // From received data
      buffer = new ByteBuffer4(data);
      // The upper nibble is the packet type, so a first byte of 0x32 gives type 3 and flags 2.
      packetType = (data[0] & 240) >> 4;
      flags = data[0] & 15;
      // One-element array used as an out slot for the number of remaining-length bytes.
      int[] byteCount = new int[1];
      remainingLength = ParseRemainingLength(data, byteCount);
      lengthByteCount = byteCount[0];
      // Position becomes 1 plus the length byte count, the start of the variable header.
      this.SeekPastHeader();
      // Covers PUBACK, PUBREC, PUBREL, PUBCOMP, SUBACK and UNSUBACK, whose body starts with a
      // two-byte packet id. After reading it the cursor is rewound so later readers start at the
      // body start again. PUBLISH is excluded because its id follows the topic.
      if ((packetType == 4) || (packetType == 5) || (packetType == 6) || (packetType == 7) || (packetType == 9) || (packetType == 11))
      {
         packetId = ReadUInt16();
         this.SeekPastHeader();
      }
   }

   public MqttPacket(int type)
   { // Construct protocol message ready for serialization
      packetType = type;
      flags = 0;
      remainingLength = -1;
      lengthByteCount = 0;
      buffer = new ByteBuffer4();
      // Flags start at 0, so the first byte is just the type shifted up; the remaining length is
      // added later by EncodeHeader.
      buffer.AppendByteInt((packetType << 4 | flags) & 255);
   }

   public int GetPacketType()
   {
      return packetType;
   }

   public String GetPacketTypeName()
   { // The readable type
      return PacketTypeNameOf(packetType);
   }

   public bool IsDuplicate()
   {
      return (flags & 8) != 0;
   }

   public bool IsRetain()
   {
      return (flags & 1) != 0;
   }

   public int GetQualityOfService()
   {
      return (flags & 6) >> 1;
   }

   public int GetRemainingLength()
   {
      return remainingLength;
   }

   public int GetPacketId()
   {
      return packetId;
   }

   public void SetDuplicate(bool value)
   {
      if (value)
         flags = flags | 8;
      else
         flags = flags & -9;
      // Byte 0 is rewritten so the buffer matches the flags; the header byte sits at index 0 both
      // before and after encoding.
      buffer.SetByteAt(0, (byte)((packetType << 4 | flags) & 255));
   }

   public void SetRetain(bool value)
   {
      if (value)
         flags = flags | 1;
      else
         flags = flags & -2;
      buffer.SetByteAt(0, (byte)((packetType << 4 | flags) & 255));
   }

   public void SetQualityOfService(int qos)
   {
      // -7 clears bits 1 and 2; for example, qos 2 then sets bit 2 (value 4).
      flags = flags & -7;
      if (qos > 0)
         flags = flags | qos << 1;
      buffer.SetByteAt(0, (byte)((packetType << 4 | flags) & 255));
   }

   public void SetPacketId(int id)
   {
      packetId = id;
   }

   public void WriteBytes(byte[] data)
   {
      buffer.AppendBytes(data);
   }

   public void WriteString(String text)
   {
      // The length prefix counts encoded bytes, not characters.
      byte[] bytes = StringHelper.ToByteArray(text);
      buffer.AppendUInt16(bytes.Length);
      buffer.AppendBytes(bytes);
   }

   public void WriteByte(int value)
   {
      buffer.AppendByteInt(value);
   }

   public void WriteLength(int value)
   {
      buffer.AppendUInt16(value);
   }

   public virtual byte[] Encode()
   {
      // Only the first call builds the header; later calls return the buffer as it stands.
      if (remainingLength < 0) // Not yet serialized
         EncodeHeader();
      return buffer.ToArray();
   }

   public void SeekPastHeader()
   {
      // For a built packet that is not yet encoded, lengthByteCount is 0, so the position is 1.
      buffer.SetPosition(lengthByteCount + 1);
   }

   public byte ReadByte()
   {
      return buffer.ReadByte();
   }

   public String ReadString()
   {
      int length = buffer.ReadInt16();
      return StringHelper.DecodeUtf8(buffer.ReadBytes(length));
   }

   public int ReadUInt16()
   {
      // Masking keeps the result in 0..65535 whatever the sign of the 16-bit read.
      return buffer.ReadInt16() & 65535;
   }

   public byte[] ReadBytes(int count)
   {
      return buffer.ReadBytes(count);
   }

   public int GetPosition()
   {
      return buffer.Position;
   }

   public int ReadVarInt()
   {
      return DecodeVarInt(buffer, null);
   }

   /// <summary>
   /// Each byte holds 7 value bits, lowest group first, and the high bit marks that another byte
   /// follows. For example, bytes 0xC1 0x02 give 65 + 2*128 = 321.
   /// </summary>
   public static int DecodeVarInt(ByteBuffer4 source, int[] byteCount)
   { // Decodes a variable byte integer from the buffer
      byte current;
      int value = 0;
      int count = 0;
      int multiplier = 1;
      do
      {
         current = source.ReadByte();
         count++;
         value += (current & 127) * multiplier;
         multiplier *= 128;
      }
      while ((current & 128) != 0);
      if (byteCount != null)
         byteCount[0] = count;
      return value;
   }

   public static String PacketTypeNameOf(int type)
   {
      // Index 0 of the table is a placeholder, so valid types index the table directly.
      if ((type < 1) || (type > 14))
         return "UNKNOWN";
      return PacketTypeNames[type];
   }

   public static MqttPacket ReadPacket(ByteBuffer2 source)
   { // Construct protocol message from received raw data
      // At least the type byte and one length byte are needed.
      if (source.GetLength() < 2)
         return null;
      // At most five bytes matter: the type byte plus up to four length bytes.
      byte[] header = (source.GetLength() > 5)? source.Slice(0, 5) : source.ToByteArray();
      int[] byteCount = new int[1];
      int length = ParseRemainingLength(header, byteCount);
      if (length == -1)
         return null;
      // For example, a remaining length of 321 takes 2 length bytes, so the packet spans 1 + 2 +
      // 321 = 324 bytes.
      int total = 1 + byteCount[0] + length;
      // A partial packet returns null and leaves the source untouched, so the call can be repeated
      // once more bytes arrive.
      if (total > source.GetLength())
         return null;
      int type = header[0] >> 4;
      MqttPacket packet = null;
      if (type == 3)
         packet = new PublishPacket(source.Slice(0, total));
      else
         packet = new MqttPacket(source.Slice(0, total));
      // Bytes are removed from the source only after the packet object has been built.
      source.Remove(0, total);
      return packet;
   }

   private static int ParseRemainingLength(byte[] data, int[] byteCount)
   { // Decodes the remaining length of the fixed header; -1 when the data is incomplete
      byte current;
      int value = 0;
      int multiplier = 1;
      int index = 1;
      do
      {
         // Returns -1 instead of reading past the available bytes when the length field is cut
         // off.
         if (index >= data.Length)
            return -1;
         current = data[index];
         index++;
         value += (current & 127) * multiplier;
         multiplier *= 128;
      }
      while ((current & 128) != 0);
      if (byteCount != null)
         byteCount[0] = index - 1;
      return value;
   }

   protected internal void EncodeHeader()
   {
      // Everything after the first byte counts as the body.
      remainingLength = buffer.GetLength() - 1;
      byte first = buffer.GetByteAt(0);
      byte[] body = buffer.ExtractBytes(1, remainingLength);
      lengthByteCount = 0;
      long rest = remainingLength;
      // Holds up to four length bytes; the loop stops after four.
      byte[] encoded = new byte[4];
      do
      {
         // For 321: the first digit is 65 with rest 2, so 0xC1 (continuation bit set) is written,
         // then 0x02.
         byte digit = (byte)(rest % 128); // The remaining length should be encoded using a variable byte integer
         rest = rest / 128;
         if (rest > 0)
            digit = (byte)(digit | 128);
         encoded[lengthByteCount] = digit;
         lengthByteCount++;
      }
      while ((rest > 0) && (lengthByteCount < 4));
      // The buffer is rebuilt as first byte, then length bytes, then body.
      buffer.Reset();
      buffer.AppendByte(first);
      buffer.AppendSegment(encoded, 0, lengthByteCount);
      buffer.AppendBytes(body);
   }

   private static String[] PacketTypeNames = new String[] {"",
      "CONNECT", "CONNACK", "PUBLISH", "PUBACK", "PUBREC", "PUBREL",
      "PUBCOMP", "SUBSCRIBE", "SUBACK", "UNSUBSCRIBE", "UNSUBACK", "PINGREQ",
      "PINGRESP", "DISCONNECT"};
}

} // namespace Ixvazo
