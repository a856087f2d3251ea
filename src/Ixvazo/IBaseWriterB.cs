/*
 * Adds code, value, label and byte calls to IBaseWriter.
 */
namespace Ixvazo
{
    internal interface IBaseWriterB : IBaseWriter
    {
        void WriteBaseCode(int code, string text);
        void WriteBaseEntry2(string text, int code, string detail);
        void WriteBaseValue(int code, string text);
        /// <summary>
        /// Overloads the inherited three-argument WriteBaseLabel, so implementers provide both
        /// forms.
        /// </summary>
        void WriteBaseLabel(int code, string text);
        void WriteBaseBuffer(byte[] data);
        void WriteBaseData(byte[] data);
    }
}
