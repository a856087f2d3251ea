/*
 * Implements IStringListReader with five empty virtual callbacks, so a subclass overrides only the
 * notifications it needs; StoreWrapper forwards its ReadSpan notifications to a reader of this
 * interface.
 */
namespace Ixvazo
{
    internal abstract class CallbackSinkBase : IStringListReader
    {
        public virtual void ReadFlags(int code, bool[] flags)
        {
        }
        public virtual void ReadCount(int count)
        {
        }
        public virtual void ReadEntry(string name, int first, int second, string text, bool[] flags)
        {
        }
        public virtual void ReadEntries(string[] names, bool[] flags)
        {
        }
        public virtual void ReadSpan(byte[] data, string name, long position, int length)
        {
        }
        /// <summary>
        /// Protected because the class is abstract; only subclasses construct it.
        /// </summary>
        protected CallbackSinkBase()
        {
        }
    }
}
