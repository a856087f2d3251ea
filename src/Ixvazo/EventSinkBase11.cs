namespace Ixvazo
{
  /// <summary>
  /// Base listener whose handlers all do nothing, so a subclass overrides only the events it needs
  /// and ignores the rest.
  /// </summary>
  internal abstract class EventSinkBase11 : EventSink
  {
    public virtual void OnStatusCode(int code, string description)
    {
    }

    public virtual void OnNamedEvent(string name, int code, string text)
    {
    }

    public virtual void OnErrorCode(int code, string description)
    {
    }

    public virtual void OnRequestDetails(int code, string first, string second, string third)
    {
    }

    public virtual void OnExtendedRequest(int code, string first, string second, string third, string fourth)
    {
    }

    public virtual void OnTripleValue(int code, string first, string second)
    {
    }

    public virtual void OnNameList(string[] names)
    {
    }

    public virtual void OnPromptRequest(string first, string second, string third, string[] items, bool flag)
    {
    }

    public virtual void OnKeyExchangeData(byte[] data, string first, string second, string third, string fourth, string fifth, bool[] flags)
    {
    }

    public virtual void OnTextMessage(string message)
    {
    }

    public virtual void OnListedItems(int code, string first, string second, string third, string[] items)
    {
    }

    /// <summary>
    /// The size is a long so totals past the int range still fit; count and data describe the
    /// current piece of the transfer.
    /// </summary>
    public virtual void OnTransferData(int code, string first, string second, string third, long size, int count, byte[] data)
    {
    }
  }
}
