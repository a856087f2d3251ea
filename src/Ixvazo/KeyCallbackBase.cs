/*
 * Implements IStreamWriter with six empty virtual handlers, so a subclass overrides only what it
 * needs; KeyStoreFacade sends each of its Raise methods to the matching handler, for example
 * RaiseStatusText to WriteCode.
 */
namespace Ixvazo
{
    internal abstract class KeyCallbackBase : IStreamWriter
    {
        public virtual void WriteChunk(byte[] data, string name, string text, string detail, int first, int second)
        {
        }
        public virtual void WriteFlagged(byte[] data, string name, string text, string detail, bool flag)
        {
        }
        public virtual void WriteCode(int code, string text)
        {
        }
        public virtual void WriteRange(string name, int first, string text, int second)
        {
        }
        public virtual void WriteLabel(int code, string name, string text)
        {
        }
        public virtual void WriteName(string name)
        {
        }

        /// <summary>
        /// Protected because the class is abstract; a concrete subclass is what gets passed to
        /// KeyStoreFacade as its sink.
        /// </summary>
        protected KeyCallbackBase()
        {
        }
    }
}
