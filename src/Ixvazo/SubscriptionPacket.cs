/*
 * Builds SUBSCRIBE or UNSUBSCRIBE requests and reads their acknowledgement body. The constructor
 * sets the QoS 1 header flag, writes the packet id and stores the topic, QoS and separator
 * strings. On its first call, Encode optionally writes a properties block holding the subscription
 * identifier, then splits and validates the filters and parses the QoS list. For subscribe it
 * writes each filter followed by a QoS/options byte; for unsubscribe it writes the filter only.
 * ReadPayload pulls the acknowledgement's return bytes out of a received packet. Several members
 * hide base members with new and return fields of this class.
 */
using System;

namespace Ixvazo
{

internal sealed class SubscriptionPacket : MqttPacket
{
   private int subscribeId;
   private bool isUnsubscribe;
   private String[] topicFilters;
   private int[] qosValues;
   private byte[] payload;
   private bool useProperties;
   private int subscriptionId;
   private String qosList = "";
   private String topicFilterList = "";
   private String delimiter = ",";
   private byte[] options = SecurityProvider.EmptyBytes;

   public SubscriptionPacket(int type, int packetId, String topics, String qos, String separator) : base(type)
   {
      // The base call is needed because this class redefines SetQualityOfService. Type 8 thus gets
      // first byte 0x82 and type 10 gets 0xA2.
      base.SetQualityOfService(1);
      SetPacketId(packetId);
      // The id is written straight after the header, so it precedes properties and filters.
      this.WriteLength(packetId);
      delimiter = separator;
      isUnsubscribe = type == 10;
      qosList = qos;
      topicFilterList = topics;
   }

   public String GetQosList()
   {
      return qosList;
   }

   public String GetTopicFilterList()
   {
      return topicFilterList;
   }

   /// <summary>
   /// Returns subscribeId.
   /// </summary>
   public new int ReadVarInt()
   {
      return subscribeId;
   }

   public String[] GetTopicFilters()
   {
      return topicFilters;
   }

   /// <summary>
   /// Returns the QoS array filled by Encode; it is null before then.
   /// </summary>
   public new int[] ReadString()
   {
      return qosValues;
   }

   /// <summary>
   /// Returns the payload.
   /// </summary>
   public new byte[] IsRetain()
   {
      return payload;
   }

   public bool IsUnsubscribe()
   {
      return isUnsubscribe;
   }

   public void SetSubscribeId(int id)
   {
      subscribeId = id;
   }

   public void SetPayload(byte[] data)
   {
      payload = data;
   }

   public void SetHasSubscriptionId(bool value)
   {
      useProperties = value;
   }

   /// <summary>
   /// Stores the subscription identifier; Encode writes it only when properties are enabled and the
   /// value is above 0.
   /// </summary>
   public new void SetQualityOfService(int id)
   {
      subscriptionId = id;
   }

   public void SetOptions(byte[] value)
   {
      options = value;
   }

   public void ReadPayload(MqttPacket packet)
   { // Subscribe result
      // The received packet must be positioned at its body start, which its constructor ensures;
      // the 2 subtracted covers the id.
      int remaining = packet.GetRemainingLength();
      packet.ReadUInt16(); // ProtocolMessageID
      remaining -= 2;
      if (useProperties)
      {
         int start = packet.GetPosition();
         int propertiesLength = packet.ReadVarInt();
         if (propertiesLength > 0)
            packet.ReadBytes(propertiesLength);
         remaining -= packet.GetPosition() - start;
      }
      payload = packet.ReadBytes(remaining);
   }

   public void Read(MqttPacket packet)
   { // Unsubscribe result
      ReadPayload(packet);
   }

   private String[] SplitAndValidateTopics(String topics, String separator)
   {
      // Rejects a null or empty list with code 503 before splitting.
      if ((topics == null) || (topics.Length == 0))
         throw new PgpException(503, "Must supply at least one topic filter.");
      String[] filters = SplitTopics(topics, separator);
      for (int i = 0; i < filters.Length; i++)
         ValidateTopicFilter(filters[i]);

      return filters;
   }

   private int[] ParseQosList(String text)
   {
      // The QoS list is always comma-separated, whatever topic separator is set.
      String[] parts = StringHelper.Split(text, ",", true, false);
      int[] values = new int[parts.Length];
      for (int i = 0; i < values.Length; i++)
      {
         values[i] = StringHelper.ParseInt32(parts[i]);
         if ((values[i] > 2) || (values[i] < 0))
            throw new PgpException(505, "Invalid QoS '" + values[i].ToString() + "' in '" + text + "'; must be 0, 1, or 2.");
      }
      return values;
   }

   /// <summary>
   /// Empty entries are dropped: "a,,b" with "," gives "a" and "b", because a separator at position
   /// 0 is skipped without adding anything.
   /// </summary>
   private String[] SplitTopics(String topics, String separator)
   { // Split separated topics
      ObjectList list = new ObjectList();
      int position = 0;
      while ((position = topics.IndexOf(separator, StringComparison.Ordinal)) >= 0)
      {
         if (position > 0)
         { // Cannot be topic at first pos
            list.Add(StringHelper.Substring(topics, 0, position));
            topics = StringHelper.Substring(topics, position);
         }
         topics = StringHelper.Substring(topics, separator.Length);
      }
      if (topics.Length > 0)
         list.Add(topics);
      return (String[])list.ToArray(typeof(String));
   }

   private void ValidateTopicFilter(String filter)
   { // Checks the topic filter (full or part)
      // The length is measured in encoded bytes and must be 1..65535.
      int length = StringHelper.ToByteArray(filter).Length;
      if ((length < 1) || (length > 65535))
         throw new PgpException(503, "Topic filter must be between '1' and '65535' characters long.");

      if (filter.Contains("#"))
      { // Multi-level wildcard
         if (filter.Length == 1)
            return; // '#' at first and only pos
         int position = filter.IndexOf("#", StringComparison.Ordinal);
         // '#' must be last and follow '/': "a/#" passes, while "a#" and "a/#/b" throw. When '#'
         // is first in a longer filter, the first test throws before filter[position - 1] is read.
         if (((filter.Length - 1) != position) || (filter[position - 1] != '/'))
            throw new PgpException(503, "Invalid usage of '#' wildcard in topic filter.");  // MQTT-4.7.1-1.
      }

      char[] chars = filter.ToCharArray();
      int count = chars.Length;
      for (int index = 0; index < count; index++)
      {
         // 0 stands for the start or end of the filter, so "+", "a/+" and "+/b" pass and "a+"
         // throws.
         int previous = (index - 1 < 0)? 0 : chars[index - 1];
         int next = (index + 1 >= count)? 0 : chars[index + 1];
         if (chars[index] == '+')
         { // Single-level wildcard
            if (((previous != '/') && (previous != 0)) || ((next != '/') && (next != 0)))
               throw new PgpException(503, "Invalid usage of '+' wildcard in topic filter.");  // MQTT-4.7.1-3.
         }
      }

   }

   public override byte[] Encode()
   {
      if (GetRemainingLength() < 0)
      {
         bool isSubscribe = !isUnsubscribe;
         if (useProperties)
         { // Add properties according to subscribe action flag
            ByteBuffer4 buffer = new ByteBuffer4();
            ValueStack names = new ValueStack();
            ValueStack values = new ValueStack();
            // With id 0 the property list is written empty.
            if (subscriptionId > 0)
            {
               names.PushString("SubscriptionIdentifier");
               values.PushInt(subscriptionId);
            }
            MqttClient.WriteProperties(buffer, names, values); // Out
            WriteBytes(buffer.ToArray());
         }
         // Validation runs here, so bad filters or QoS values surface as exceptions from Encode.
         topicFilters = SplitAndValidateTopics(topicFilterList, delimiter);
         qosValues = ParseQosList(qosList);
         // With filters "a,b,c" a single QoS "1" becomes [1,1,1]; "1,2" throws code 202.
         if ((isSubscribe && (topicFilters.Length != qosValues.Length)))
         {
            if (qosValues.Length == 1)
            {
               int qos = qosValues[0];
               qosValues = new int[topicFilters.Length];
               for (int i = 0; i < topicFilters.Length; i++)
                  qosValues[i] = qos;
            }
            else
               throw new PgpException(202, "Topic filter count must match requested topic QoS value count.");
         }
         // The options count is checked only for subscribe with properties enabled; an empty
         // options array is allowed.
         if ((useProperties) && isSubscribe && (options.Length > 0) && (options.Length != topicFilters.Length))
            throw new PgpException(202, "Subscription options count must match topic filters count.");
         for (int index = 0; index < topicFilters.Length; index++)
         {
            WriteString(topicFilters[index]);
            if (isSubscribe)
            {
               // The option bits are ORed above the QoS bits; without options only QoS is written.
               if (options.Length > index)
                  base.WriteByte((qosValues[index] & 3) | options[index]);
               else
                  base.WriteByte((qosValues[index] & 3));
            }
         }
      }
      return base.Encode();
   }
}

} // namespace Ixvazo
