/*
 * Gives IRowSender2 an abstract base whose write methods all do nothing, so a subclass overrides
 * only the calls it handles and the rest are dropped.
 */
namespace Ixvazo
{
    /// <summary>
    /// Abstract, so only subclasses are created; since no member is abstract, a subclass compiles
    /// without overriding any method.
    /// </summary>
    internal abstract class MessageWriter : IRowSender2
    {
        public virtual void WriteIntText(int value, string text)
        {

        }

        public virtual void WriteIndexedText(int index, string text)
        {

        }

        public virtual void WriteCode(int code)
        {

        }

        public virtual void WriteTaggedText(int tag, string text)
        {

        }

        public virtual void WriteNamedText(string name, string text)
        {

        }

        public virtual void WriteFlags(string name, bool[] flags)
        {

        }

        public virtual void WriteRecord(string first, string second, string third, string fourth, string fifth, bool flag)
        {

        }

        public virtual void WriteBlob(byte[] data, string first, string second, string third, bool[] flags)
        {

        }

        public virtual void WriteLabel(string label)
        {

        }

        public virtual void WriteCount(int count)
        {

        }

        /// <summary>
        /// A writer that doesn't override this discards every chunk, leaving its offset, length and
        /// data unread.
        /// </summary>
        public virtual void WriteChunk(int id, long offset, int length, byte[] data)
        {

        }
    }
}
