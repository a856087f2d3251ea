/*
 * Supplies empty virtual bodies for the reader callbacks below, so a subclass overrides only the
 * ones it needs and any other call does nothing.
 */
namespace Ixvazo
{
    /// <summary>
    /// Abstract though it declares no abstract members, so it cannot be created directly.
    /// </summary>
    internal abstract class EventSinkBase : IFileReader
    {
        public virtual void BeginRead(int id)
        {
        }
        public virtual void ReadFileLine(int id, string line)
        {
        }
        /// <summary>
        /// Here count and flags go unchecked against each other; an override must compare count
        /// with the array length itself.
        /// </summary>
        public virtual void ReadFileFlags(int id, int count, bool[] flags)
        {
        }
        public virtual void ReadFileEntry(string key, string value)
        {
        }
        public virtual void ReadFileField(int id, string name, string value)
        {
        }
        public virtual void ReadFileRecord(string first, string second, int number, string third, string fourth, string fifth)
        {
        }
        public virtual void ReadFileRange(int id, long start, long end, int length)
        {
        }
        public virtual void ReadFileHeader(string first, string second, string third, int number, string fourth, string fifth, long size, string sixth, string seventh, string eighth, bool flag, string ninth)
        {
        }
        public virtual void ReadFileBlock(byte[] data, string first, string second, string third, bool[] flags)
        {
        }
        public virtual void ReadFileName(string name)
        {
        }
        public virtual void EndRead(int id)
        {
        }
        /// <summary>
        /// An override is required to receive the buffer's bytes.
        /// </summary>
        public virtual void ReadFileBuffer(int id, long offset, int length, byte[] buffer)
        {
        }
    }
}
