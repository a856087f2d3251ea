/*
 * Abstract base for IHeaderWriter2 whose callbacks all do nothing, so subclasses override only
 * what they need.
 */
namespace Ixvazo {
internal abstract class MessageHandlerBase2: IHeaderWriter2 {
public virtual void Notify(int code, string message) {}
public virtual void Publish(string topic, string key, string name, string value) {}
public virtual void PublishBinary(string topic, string key, string name, byte[] data) {}
}
}
