/*
 * Message store writer over IBaseWriter2 whose calls carry long runs of positional strings with
 * ints, sizes, arrays and byte data; none returns a value.
 */
namespace Ixvazo
{
    internal interface IMessageStoreWriter : IBaseWriter2
    {
        void WriteStoredMessage(string first, string second, string third, string fourth, string fifth, int number, string sixth, string[] items, string seventh, int code);
        void WriteStoredCode(int code, string text);
        /// <summary>
        /// Eleven positional values with five adjacent strings, so a swapped pair still compiles;
        /// keep the declared order.
        /// </summary>
        void WriteStoredDetail(int code, string first, string second, string third, string fourth, string fifth, int number, string sixth, long size, string seventh, bool[] flags);
        void WriteStoredList(int code, string[] items, string first, string second, string third, string fourth);
        void WriteStoredNumber(string text, int number);
        void WriteStoredBuffer(int code, string first, string second, string third, string fourth, string fifth, long size, byte[] data);
        /// <summary>
        /// flags, states and counts are arrays, so an implementation can set elements the caller
        /// reads afterwards.
        /// </summary>
        void WriteStoredGroup(string first, string second, string third, string fourth, bool[] flags, string[] names, bool[] states, int[] counts, string[] values);
        void WriteStoredBlock(int code, byte[] data, int length, string text);
    }
}
