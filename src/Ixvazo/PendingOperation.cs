/*
 * Holds one deferred callback to the owning MqttClient. Exactly one Set method records a kind
 * number (1 to 5) and its arguments without locking. Later, Execute runs the matching client
 * method while holding the client's SyncLock, then calls DictionaryHelper.Commit before releasing
 * the lock. IsIdle reports whether nothing is queued. The option field is shared by the SetQuad,
 * SetFilter and SetName kinds.
 */
using System;
using System.Net.Security;

namespace Ixvazo
{
internal sealed class PendingOperation
{
   private MqttClient client;
   private Object syncLock;
   private const int KindAcknowledged = 1;
   private const int KindDeliver = 2;
   private const int KindTopicEvent = 3;
   private const int KindTopicStatus = 4;
   private const int KindDelivery = 5;
   private int kind;
   private int id;
   private int argument1;
   private int argument2;
   internal String topic;
   internal int extraInt;
   internal byte[] payload;
   internal bool retain;
   internal bool isEnabled;
   internal String filter;
   internal int count;
   internal int option;
   internal String name;

   internal PendingOperation(MqttClient owner)
   {
      client = owner;
      // Shares the client's lock object, so Execute serialises with other code locking on
      // SyncLock.
      syncLock = owner.SyncLock;
   }

   internal void SetQuad(int first, int second, int third, int fourth)
   {
      this.kind = 1;
      id = first;
      argument1 = second;
      argument2 = third;
      // The fourth value goes into option, which SetFilter and SetName also use.
      option = fourth;
   }

   internal void SetPublish(int packetId, String topicName, int value, byte[] data, bool retainFlag, bool enabled)
   {
      this.kind = 2;
      id = packetId;
      topic = topicName;
      this.extraInt = value;
      payload = data;
      retain = retainFlag;
      isEnabled = enabled;
   }

   internal void SetFilter(String topicFilter, int filterCount, int value)
   {
      this.kind = 3;
      filter = topicFilter;
      count = filterCount;
      option = value;
   }

   internal void SetName(String value, int optionValue)
   {
      this.kind = 4;
      name = value;
      option = optionValue;
   }

   internal void SetRetainedPublish(int packetId, String topicName, int value, byte[] data, bool retainFlag, bool enabled)
   {
      this.kind = 5;
      id = packetId;
      topic = topicName;
      this.extraInt = value;
      payload = data;
      retain = retainFlag;
      isEnabled = enabled;
   }

   internal void Execute()
   {
      lock (syncLock)
      {
         int current = this.kind;
         // kind is cleared before dispatch, so IsIdle is true afterwards even if the callback
         // throws; in that case Commit is skipped.
         this.kind = 0;
         // A kind of 0 runs no callback, but Commit still runs.
         switch (current)
         {
            case 1:
               client.NotifyAcknowledged(id, argument1, argument2, option);
               break;
            case 2:
               client.DeliverMessage(id, topic, this.extraInt, payload, retain, isEnabled);
               break;
            case 3:
               client.NotifyTopicEvent(filter, count, option);
               break;
            case 4:
               client.NotifyTopicStatus(name, option);
               break;
            case 5:
               client.NotifyDelivery(id, topic, this.extraInt, payload, retain, isEnabled);
               break;
         }
         DictionaryHelper.Commit(syncLock);
      }
   }

   internal bool IsIdle()
   {
      return this.kind == 0;
   }
}

} // namespace Ixvazo
