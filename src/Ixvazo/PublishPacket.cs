/*
 * Represents a PUBLISH packet, either parsed or built. Parsing lets the base constructor skip the
 * fixed header, then reads the topic, the packet id when QoS is above 0, and a state code of 6 for
 * QoS 2 or 5 otherwise. Building sets the flags and writes topic and id, but keeps the payload
 * aside until Encode appends properties (when hasProperties is set) and payload before the base
 * adds the header. Properties are kept as parallel name and value stacks and looked up by name;
 * user properties are stored as "name:value" under "UserProperty". Several members hide base
 * members with new and return other data.
 */
using System;

namespace Ixvazo
{

internal sealed class PublishPacket : MqttPacket
{
   private String topic;
   private byte[] payload;
   private int stateCode;
   private bool hasProperties;
   private long stateTime;
   private ValueStack propertyNames;
   private ValueStack propertyValues;

   public PublishPacket(byte[] data) : base(data)
   {
      // The parsed payload is not stored here; ExtractPayload reads it from the buffer on demand.
      payload = SecurityProvider.EmptyBytes;
      topic = this.ReadString();
      // The base call is needed because this class hides GetQualityOfService.
      if (base.GetQualityOfService() > 0)
         SetPacketId(base.ReadUInt16());
      stateCode = (base.GetQualityOfService() == 2)? 6 : 5;
      propertyNames = new ValueStack();
      propertyValues = new ValueStack();
   }

   public PublishPacket(bool duplicate, int qos, bool retainFlag, String topicName, int packetId, byte[] data) : base(3)
   {
      // The duplicate flag is kept only for QoS 1 or 2.
      SetDuplicate((qos != 0) & duplicate);
      SetQualityOfService(qos);
      SetRetain(retainFlag);
      WriteString(topicName);
      // The packet id goes on the wire only for QoS above 0.
      if (qos > 0)
         WriteLength(packetId);
      payload = data;
      SetPacketId(packetId);
      topic = topicName;
      // -1 until SetStateCode is called.
      stateCode = -1;
      propertyNames = new ValueStack();
      propertyValues = new ValueStack();
   }

   /// <summary>
   /// Returns the topic name.
   /// </summary>
   public new String GetQualityOfService()
   {
      return topic;
   }

   public int GetStateCode()
   {
      return stateCode;
   }

   public bool HasDuplicateFlag()
   {
      return base.IsDuplicate();
   }

   public bool GetRetain()
   {
      return IsRetain();
   }

   /// <summary>
   /// Returns the millisecond time recorded by SetStateCode, or 0 if it was never called.
   /// </summary>
   public new long ReadUInt16()
   {
      return stateTime;
   }

   /// <summary>
   /// Returns the PayloadFormatIndicator property, or 0 when it is absent.
   /// </summary>
   public new int GetPacketId()
   {
      int index = propertyNames.IndexOf("PayloadFormatIndicator");
      if (index < 0)
         return 0;
      else
         return propertyValues.ItemAsInt(index);
   }

   public String GetContentType()
   {
      int index = propertyNames.IndexOf("ContentType");
      if (index < 0)
         return "";
      else
         return propertyValues.ItemAsText(index);
   }

   public new String IsDuplicate()
   {
      int index = propertyNames.IndexOf("ResponseTopic");
      if (index < 0)
         return "";
      else
         return propertyValues.ItemAsText(index);
   }

   public String GetCorrelationData()
   {
      int index = propertyNames.IndexOf("CorrelationData");
      if (index < 0)
         return "";
      else
         return propertyValues.ItemAsText(index);
   }

   public new int SeekPastHeader()
   {
      int index = propertyNames.IndexOf("MessageExpInterval");
      if (index < 0)
         return 0;
      else
         return propertyValues.ItemAsInt(index);
   }

   public String GetSubscriptionIds()
   {
      String result = "";
      int index = propertyNames.IndexOf("SubscriptionIdentifier");
      while (index >= 0)
      {
         result = result + propertyValues.ItemAsInt(index).ToString() + ",";
         // The search resumes after the match just used, so every SubscriptionIdentifier entry is
         // visited once.
         index = propertyNames.IndexOfFrom("SubscriptionIdentifier", ++index);
      }
      // For ids 3 and 7 the result is "3,7"; it is empty when there are none.
      if (result.EndsWith(",", StringComparison.Ordinal))
         result = StringHelper.Substring(result, 0, result.Length - 1);
      return result;
   }

   public new int GetPacketTypeName()
   {
      int index = propertyNames.IndexOf("TopicAlias");
      if (index < 0)
         return 0;
      else
         return propertyValues.ItemAsInt(index);
   }

   public void CopyUserPropertiesTo(ValueStack names, ValueStack values)
   {
      names.Clear();
      values.Clear();
      for (int i = 0; i < propertyNames.Count(); ++i)
      {
         if (StringHelper.EqualsIgnoreCase(propertyNames.ItemAsText(i), "UserProperty"))
         {
            // The first part becomes the name and the second the value; a missing part becomes an
            // empty string.
            String[] parts = StringHelper.Split(propertyValues.ItemAsText(i), ":", true, false);
            names.PushString((parts.Length > 0)? parts[0] : "");
            values.PushString((parts.Length > 1)? parts[1] : "");
         }
      }
   }

   /// <summary>
   /// Re-reads the body from its start. For example, a remaining length of 20 with a 5-byte topic
   /// leaves 13 bytes, and 11 bytes with QoS 1.
   /// </summary>
   public byte[] ExtractPayload()
   {
      base.SeekPastHeader();
      int remaining = this.GetRemainingLength();
      int topicLength = base.ReadUInt16();
      ReadBytes(topicLength);
      remaining -= topicLength + 2;
      if (base.GetQualityOfService() > 0)
      {
         base.ReadUInt16(); // ProtocolMessageID
         remaining -= 2;
      }
      // Properties are skipped only if SetHasProperties(true) was called first; otherwise their
      // bytes end up in the payload.
      if (hasProperties)
      {
         int start = this.GetPosition();
         int propertiesLength = ReadVarInt();
         ReadBytes(propertiesLength);
         // Subtracts both the variable-length properties size and the properties themselves.
         remaining -= this.GetPosition() - start;
      }
      return ReadBytes(remaining);
   }

   public void SetStateCode(int code)
   {
      stateCode = code;
      stateTime = SystemUtils.GetUnixTimeMillis();
   }

   public void SetHasProperties(bool value)
   {
      hasProperties = value;
   }

   public void SetUserProperties(ValueStack names, ValueStack values)
   {
      propertyNames.Clear();
      propertyValues.Clear();
      // A null argument leaves both stacks empty.
      if (names == null || values == null)
         return;
      for (int i = 0; i < names.Count(); ++i)
      {
         propertyNames.PushString(names.ItemAsText(i));
         propertyValues.PushString(values.ItemAsText(i));
      }
   }

   public void ReplaceUserProperties(ValueStack names, ValueStack values)
   {
      // Walks backwards so discarding an entry does not shift the entries still to be visited.
      for (int i = propertyNames.Count() - 1; i >= 0; --i)
      {
         if (StringHelper.EqualsIgnoreCase(propertyNames.ItemAsText(i), "UserProperty"))
         {
            propertyNames.Discard(i);
            propertyValues.Discard(i);
         }
      }
      // values must hold at least as many items as names.
      for (int j = 0; j < names.Count(); ++j)
      {
         propertyNames.PushString("UserProperty");
         propertyValues.PushString(names.ItemAsText(j) + ":" + values.ItemAsText(j));
      }
   }

   public override byte[] Encode()
   {
      // Properties and payload are appended only on the first Encode, after the topic and id.
      if (GetRemainingLength() < 0)  // Protocol message is not yet serialized
      {
         if (hasProperties)  // Properties supported (v5.0)
         {
            ByteBuffer4 buffer = new ByteBuffer4();
            MqttClient.WriteProperties(buffer, propertyNames, propertyValues);
            this.WriteBytes(buffer.ToArray());
         }
         this.WriteBytes(payload); // Payload
      }
      return base.Encode();
   }
}

} // namespace Ixvazo
