/*
 * Mailbox writer over IBaseWriter2 with coded text, name-value pairs, a flag array, a five-string
 * header with a bool, counts and positioned byte buffers.
 */
namespace Ixvazo
{
    internal interface IMailboxWriter : IBaseWriter2
    {
        void WriteMailboxCode(int code, string message);
        void WriteMailboxText(int code, string message);
        void WriteMailboxFlag(int code);
        void WriteMailboxLabel(int code, string message);
        void WriteMailboxPair(string name, string value);
        /// <summary>
        /// flags is an array, so an implementation can set elements the caller sees afterwards.
        /// </summary>
        void WriteMailboxFlags(string text, bool[] flags);
        void WriteMailboxHeader(string first, string second, string third, string fourth, string fifth, bool flag);
        void WriteMailboxCount(int count);
        void WriteMailboxBuffer(int code, long position, int length, byte[] data);
    }
}
