/*
 * Abstract base, declared as an IDocumentReader2, whose five virtual callbacks all default to
 * empty bodies, so subclasses override only the notifications they handle.
 */
namespace Ixvazo
{
    internal abstract class CallbackHandler : IDocumentReader2
    {
        public virtual void OnError(string message) {}
        public virtual void OnResponse(int code, string text) {}
        public virtual void OnRequest(int id, string method, string target, string content) {}
        public virtual void OnDataReceived(byte[] data, string name, string type, string source, bool[] flags) {}
        public virtual void OnClosed(string reason) {}
    }
}
