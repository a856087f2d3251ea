/*
 * Supplies an abstract base whose document-writing methods all do nothing by default, so
 * subclasses override only the calls they handle.
 */
namespace Ixvazo {
    abstract class MessageSinkBase : IDocumentWriter
    {
        public virtual void WriteDocumentCode(int code, string text) { }
        public virtual void WriteDocumentEntry(string name, int index, bool firstFlag, bool secondFlag, string value) { }
        public virtual void WriteDocumentBlock(byte[] data, string name, string type, string value, bool[] flags) { }
        public virtual void WriteDocumentName(string name) { }
    }
}
