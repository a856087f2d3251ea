/*
 * File state writer extending IBaseWriter2, so implementers owe its members too; calls carry
 * pairs, coded text, a header with a flag, counts, positioned segments and a list with flags.
 */
namespace Ixvazo
{
    internal interface IFileStateWriter : IBaseWriter2
    {
        void WriteFileStatePair(string key, string value);
        void WriteFileStateBuffer(string first, string second, string third, byte[] data);
        void WriteFileStateEntry(string first, string second, string third, string fourth);
        void WriteFileStateCode(int code, string text);
        void WriteFileStateValue(int code, string text);
        void WriteFileStateFlag(int code);
        void WriteFileStateLabel(int code, string text);
        void WriteFileStateName(string name, string value);
        void WriteFileStateHeader(string first, string second, string third, string fourth, string fifth, bool flag);
        void WriteFileStateCount(int count);
        void WriteFileStateSegment(int code, long position, int length, byte[] data);
        /// <summary>
        /// flags is an array, so an implementation can set elements for the caller to read after
        /// the call.
        /// </summary>
        void WriteFileStateList(string name, string[] items, string text, bool[] flags);
    }
}
