/*
 * Extends IBaseWriter with coded text, header and multi-string writes plus a data segment with a
 * cancel array.
 */
namespace Ixvazo
{
    internal interface IBaseWriterC : IBaseWriter
    {
        void WriteBaseCodeC(int code, string text);
        void WriteBaseEntryC(string name, int code, string text);
        void WriteBaseHeaderC(string name, string path, bool flag, long size, string text, bool done);
        void WriteBaseValueC(int code, string text);
        void WriteBasePairC(int code, string first, string second);
        void WriteBaseDetailC(int code, string first, string second, string third);
        void WriteBaseLabelC(int code, string first, string second);
        /// <summary>
        /// cancel is an array reference, so an implementation can set an element to signal the
        /// caller from this void call.
        /// </summary>
        void WriteBaseSegmentC(int code, string first, string second, long size, int percent, byte[] data, bool[] cancel);
    }
}
