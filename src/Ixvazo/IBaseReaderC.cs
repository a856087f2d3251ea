/*
 * Thirteen reader callbacks over IBaseWriter; it repeats IBaseReaderA's code, entry, name, bytes,
 * block and data shapes and adds wide detail and record calls ending in a flag array.
 */
namespace Ixvazo
{
    internal interface IBaseReaderC : IBaseWriter
    {
        void ReadBaseCodeC(int code, string text);
        void ReadBaseEntryC(string name, int index, string value);
        void ReadBaseValueC(int code, string text);
        void ReadBaseLabelC(int code, string text);
        void ReadBaseNameC(string name);
        void ReadBaseBytesC(string name, byte[] data);
        void ReadBaseTitleC(string title);
        void ReadBaseDetailC(string first, string second, string third, int number, string fourth, int count, bool[] flags);
        void ReadBaseBlockC(string name, string type, byte[] data, bool[] flags);
        void ReadBaseDataC(string name, string type, byte[] data);
        void ReadBaseTagC(string tag);
        /// <summary>
        /// Seven ints travel positionally, so callers must keep their order; the compiler cannot
        /// catch two swapped values.
        /// </summary>
        void ReadBaseRecordC(string name, int value1, int value2, int value3, int value4, int value5, int value6, int value7, bool[] flags);
        void ReadBaseKeyC(string key);
    }
}
