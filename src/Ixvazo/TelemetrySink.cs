/*
 * Gives each callback here an empty virtual body, so a derived sink overrides only the
 * notifications it needs and the rest are quietly ignored.
 */
namespace Ixvazo
{
    /// <summary>
    /// No member is abstract, yet the class is, so it must be subclassed; a subclass overriding
    /// nothing compiles.
    /// </summary>
    internal abstract class TelemetrySink : IRecordEditor
    {
        public virtual void OnTextEntry(string text, int index, string value)
        {
        }

        public virtual void OnCount(int count)
        {
        }

        public virtual void OnIndexedName(int index, string name)
        {
        }

        public virtual void OnPairText(string key, string value)
        {
        }

        public virtual void OnTripleValue(int first, string text, int second)
        {
        }

        public virtual void OnNamedIndex(int index, string name)
        {
        }

        public virtual void OnBinaryPayload(byte[] data, string first, string second, string third, bool[] flags)
        {
        }

        public virtual void OnLabel(string label)
        {
        }

        public virtual void OnOrdinal(int ordinal)
        {
        }

        /// <summary>
        /// Base version ignores all five arguments.
        /// </summary>
        public virtual void OnBlobRecord(int id, long offset, int length, byte[] data, bool flag)
        {
        }
    }
}
