/*
 * Adapts WebSocketClient callbacks to the owning MqttClient. Each override passes its arguments to
 * the client method of the same name, and the instance shares the client's SyncLock. Incoming data
 * frames can be muted while a disconnect is in progress.
 */
namespace Ixvazo
{
internal sealed class ProtocolForwarder : WebSocketClient
{
   private MqttClient client;
   private bool suppressMessages;

   public ProtocolForwarder(MqttClient owner) : base(null, owner.SyncLock)
   {
      client = owner;
      // Sets protocol name "mqtt", frame mode 2 and unsynchronised events before any connection is
      // made.
      Initialize();
   }

   public void RunBaseLoop()
   {
      // Data frames arriving while Disconnect runs are dropped; finally restores forwarding even
      // if Disconnect throws.
      suppressMessages = true;
      try
      {
         Disconnect();
      }
      finally
      {
         suppressMessages = false;
      }
   }

   public override void OnConnectionStateChanged(int code, string text)
   {
      client.OnConnectionStateChanged(code, text);
   }

   public override void OnDisconnectionComplete(int code, string text)
   {
      // The base class handles the disconnection before the client is told.
      base.OnDisconnectionComplete(code, text);
      client.OnDisconnectionComplete(code, text);
   }

   public override void WriteTokenCode(int code, string text)
   {
      client.WriteTokenCode(code, text);
   }

   public override void OnRequestComplete()
   {
      client.OnRequestComplete();
   }

   public override void ForwardMessage(string message)
   {
      client.ForwardMessage(message);
   }

   public override void OnMessageReceived(int type, byte[] data, bool isLast)
   {
      // Frame type is not passed on; only the bytes and the last-fragment flag reach the client.
      if (!suppressMessages)
         client.OnDataReceived(data, isLast);
   }

   public override void OnConnectionMessage(string text, int code, string detail, string extra)
   {
      client.OnConnectionMessage(text, code, detail, extra);
   }

   public override void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
   {
      client.ForwardBlob(data, first, second, third, flags);
   }

   private void Initialize()
   {
      SetProtocolName("mqtt");
      SetFrameMode(2);
      SetSynchronizeEvents(false);
   }
}

} // namespace Ixvazo
