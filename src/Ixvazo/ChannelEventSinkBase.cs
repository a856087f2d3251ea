/*
 * Gives five frame callbacks empty virtual bodies, so a ChannelEventSink subclass overrides only
 * the ones it needs and calls to the others do nothing.
 */
namespace Ixvazo
{
  internal abstract class ChannelEventSinkBase : ChannelEventSink
  {
    public virtual void WriteFrameFlags(int code, bool[] flags)
    {
    }

    public virtual void WriteFrameCode(int code)
    {
    }

    public virtual void WriteFrameDetails(string name, int first, int second, string text, bool[] flags)
    {
    }

    public virtual void WriteFrameNames(string[] names, bool[] flags)
    {
    }

    public virtual void WriteFramePayload(byte[] data, string name, long size, int count)
    {
    }
  }
}
