/*
 * Holds one channel's counters, a list of messages found by delivery number, and a list of
 * send-link endpoints. The constructor calls Reset to set the starting values. Tick and Consume
 * move the counters forward. Once the countdown reaches zero or less, each Tick calls
 * UpdateFlowState(1) on every endpoint. AddChild gives each message the next serial number before
 * storing it, so FindChild and RemoveChild can look it up by that number.
 */
using System.Collections.Generic;

namespace Ixvazo
{
  internal sealed class ChannelState : AtomBase
  {
    private long nextSerial;
    private long available = -1L;
    private long remaining = -1L;
    private long countdown = -1L;
    private long markOffset = -1L;
    private string label = "";
    private long consumed = -1L;
    private long elapsed = -1L;
    private long capacity = -1L;
    private int priority = -1;
    private int slotIndex = -1;
    private int mode = -1;
    /// <summary>
    /// children holds only AmqpMessage objects and endpoints holds only LinkSendState objects,
    /// since the lookup methods cast items to those types.
    /// </summary>
    private ObjectList children = new ObjectList();
    private ObjectList endpoints = new ObjectList();

    public ChannelState() => this.Reset();

    public long Available() => this.available;

    public string Label() => this.label;

    public long Remaining() => this.remaining;

    public int Mode() => this.mode;

    public long Consumed() => this.consumed;

    public long Elapsed() => this.elapsed;

    public long Capacity() => this.capacity;

    public long Countdown() => this.countdown;

    public long MarkOffset() => this.markOffset;

    public int Priority() => this.priority;

    public int SlotIndex() => this.slotIndex;

    public void Available(long c) => this.available = c;

    public void Label(string c) => this.label = c;

    public void Remaining(long c) => this.remaining = c;

    public void Mode(int c) => this.mode = c;

    public void Consumed(long c) => this.consumed = c;

    public void Elapsed(long c) => this.elapsed = c;

    public void Capacity(long c) => this.capacity = c;

    public void Countdown(long c) => this.countdown = c;

    public void MarkOffset(long c) => this.markOffset = c;

    public void Priority(int c) => this.priority = c;

    public void SlotIndex(int c) => this.slotIndex = c;

    /// <summary>
    /// Copies only the scalar fields; nextSerial and both lists keep their current contents.
    /// </summary>
    public void CopyFrom(ChannelState c)
    {
      this.available = c.available;
      this.remaining = c.remaining;
      this.countdown = c.countdown;
      this.markOffset = c.markOffset;
      this.label = c.label;
      this.consumed = c.consumed;
      this.elapsed = c.elapsed;
      this.capacity = c.capacity;
      this.priority = c.priority;
      this.slotIndex = c.slotIndex;
      this.mode = c.mode;
    }

    public void Reset()
    {
      this.available = 2014L;
      this.remaining = 2014L;
      this.countdown = -1L;
      this.markOffset = -1L;
      this.label = "";
      this.consumed = 0L;
      this.elapsed = 0L;
      this.capacity = 262144L;
      this.priority = -1;
      this.slotIndex = -1;
      this.mode = -1;
      this.nextSerial = 0L;
      this.children.Clear();
      this.endpoints.Clear();
    }

    /// <summary>
    /// Reset leaves countdown at -1, so every Tick notifies the endpoints until Countdown is set
    /// above 1. For example, after Countdown(3) the ticks give 2, 1, then 0, and the third tick
    /// notifies.
    /// </summary>
    public void Tick()
    {
      --this.countdown;
      --this.remaining;
      ++this.elapsed;
      if (this.countdown <= 0L)
      {
        for (int index = 0; index < this.endpoints.GetCount(); ++index)
          this.GetEndpoint(index).UpdateFlowState(1);
      }
    }

    /// <summary>
    /// Each call moves one unit from available to consumed, so their sum stays the same across
    /// calls.
    /// </summary>
    public void Consume()
    {
      --this.available;
      ++this.consumed;
    }

    /// <summary>
    /// Returns the current value and then advances it. At long.MaxValue it returns that value and
    /// wraps to 0 instead of overflowing, so serials repeat after the wrap.
    /// </summary>
    public long NextSerial()
    {
      long serial = this.nextSerial;
      if (this.nextSerial == long.MaxValue)
      {
        this.nextSerial = 0L;
        return serial;
      }
      ++this.nextSerial;
      return serial;
    }

    public void AddChild(AmqpMessage c)
    {
      c.SetDeliveryNumber(this.NextSerial());
      this.children.Add((object) c);
    }

    /// <summary>
    /// Removes only the first message that has this number; an unknown number leaves the list
    /// unchanged.
    /// </summary>
    public void RemoveChild(long c)
    {
      AmqpMessage message = this.FindChild(c);
      if (message == null)
        return;
      this.children.Remove((object) message);
    }

    public AmqpMessage FindChild(long c)
    {
      for (int index = 0; index < this.children.GetCount(); ++index)
      {
        AmqpMessage message = (AmqpMessage) this.children.Get(index);
        if (message.GetDeliveryNumber() == c)
          return message;
      }
      return (AmqpMessage) null;
    }

    public void AddEndpoint(LinkSendState c) => this.endpoints.Add((object) c);

    public void RemoveEndpoint(LinkSendState c) => this.endpoints.Remove((object) c);

    public int EndpointCount() => this.endpoints.GetCount();

    public LinkSendState GetEndpoint(int c) => (LinkSendState) this.endpoints.Get(c);

    /// <summary>
    /// Linear search on GetLastSettledId that returns the first match, or null if none matches.
    /// </summary>
    public LinkSendState FindEndpoint(long c)
    {
      for (int index = 0; index < this.endpoints.GetCount(); ++index)
      {
        LinkSendState endpoint = (LinkSendState) this.endpoints.Get(index);
        if (endpoint.GetLastSettledId() == c)
          return endpoint;
      }
      return (LinkSendState) null;
    }
  }
}
