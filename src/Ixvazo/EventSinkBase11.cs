/*
 * Gives each EventSink status callback declared here an empty virtual body, so a subclass
 * overrides only the events it cares about and the rest are dropped. SshClientFacade's WriteBase
 * relays call these same members on the sink it holds.
 */
namespace Ixvazo
{
  internal abstract class EventSinkBase11 : EventSink
  {
    public virtual void StatusCode(int code, string description)
    {
    }

    public virtual void StatusNamedEvent(string name, int code, string text)
    {
    }

    public virtual void StatusMessage(int code, string description)
    {
    }

    public virtual void StatusQuad(int code, string first, string second, string third)
    {
    }

    public virtual void StatusFivefold(int code, string first, string second, string third, string fourth)
    {
    }

    public virtual void StatusTriple(int code, string first, string second)
    {
    }

    public virtual void StatusNames(string[] names)
    {
    }

    public virtual void StatusNameList(string first, string second, string third, string[] items, bool flag)
    {
    }

    public virtual void StatusBlob(byte[] data, string first, string second, string third, string fourth, string fifth, bool[] flags)
    {
    }

    public virtual void StatusText(string message)
    {
    }

    public virtual void StatusListed(int code, string first, string second, string third, string[] items)
    {
    }

    /// <summary>
    /// Receives exactly the arguments of SshClientFacade.WriteBaseBufferD, in the same order,
    /// including the long size and the byte array.
    /// </summary>
    public virtual void StatusPayload(int code, string first, string second, string third, long size, int count, byte[] data)
    {
    }
  }
}
