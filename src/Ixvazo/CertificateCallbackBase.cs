/*
 * Implements IRecordReader with nine empty virtual callbacks, so a subclass overrides only the
 * ones it needs and inherits a do-nothing handler for every other notification.
 */
namespace Ixvazo
{
    internal abstract class CertificateCallbackBase : IRecordReader
    {
        public virtual void ReadRecord(string name, bool flag, long size, string text)
        {
        }
        public virtual void ReadCode(int code)
        {
        }
        public virtual void ReadText(int code, string text)
        {
        }
        public virtual void ReadPair(int code, string name, string text)
        {
        }
        public virtual void ReadRange(int code, long start, long end, int length)
        {
        }
        public virtual void ReadBlock(byte[] data, string name, string text, string detail, bool[] flags)
        {
        }
        public virtual void ReadName(string name)
        {
        }
        public virtual void ReadFlag(int code)
        {
        }
        public virtual void ReadBuffer(int code, long position, int length, byte[] data)
        {
        }

        /// <summary>
        /// Protected because the class is abstract, so it exists only as the base of a subclass
        /// that overrides the callbacks it needs.
        /// </summary>
        protected CertificateCallbackBase()
        {
        }
    }
}
