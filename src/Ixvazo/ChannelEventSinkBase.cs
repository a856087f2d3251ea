namespace Ixvazo
{
  /// <summary>
  /// A channel listener that ignores every event by default. Subclasses override only the handlers
  /// they need.
  /// </summary>
  internal abstract class ChannelEventSinkBase : ChannelEventSink
  {
    public virtual void OnChannelFlags(int code, bool[] flags)
    {
    }

    public virtual void OnChannelCode(int code)
    {
    }

    public virtual void OnChannelDetails(string name, int first, int second, string text, bool[] flags)
    {
    }

    public virtual void OnChannelNames(string[] names, bool[] flags)
    {
    }

    /// <summary>
    /// Size is a long, so data beyond the int range can still be reported.
    /// </summary>
    public virtual void OnChannelData(byte[] data, string name, long size, int count)
    {
    }
  }
}
