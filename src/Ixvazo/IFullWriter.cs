/*
 * Full writer contract whose members mostly take an id, an int code and a message followed by
 * extra strings; IsWriterOpen and GetWriterName are its only value-returning members, and
 * WriteFullXml takes a DavFileInfo instead.
 */
namespace Ixvazo
{
    internal interface IFullWriter
    {
        bool IsWriterOpen();
        string GetWriterName();
        /// <summary>
        /// Same signature as WriteTokenCode in IBlockWriter, ITokenWriter and IRangeReader, so one
        /// public method in a class implementing several can satisfy them all.
        /// </summary>
        void WriteTokenCode(int code, string message);
        void WriteFullEntry(string id, int code, string message, string first, string second);
        /// <summary>
        /// cancel is an array, so an implementation can set an element to signal the caller.
        /// </summary>
        void WriteFullSegment(string id, int code, string message, string first, string second, long offset, int length, byte[] data, bool[] cancel);
        void WriteFullList(string id, int code, string message, string first, string second, string[] values);
        void WriteFullPair(string id, int code, string message, string first, string second);
        void WriteFullXml(string id, DavFileInfo entry);
        void WriteFullRecord(string id, int code, string message, string first, string second, string third);
        void WriteFullDetail(string id, int code, string message, string first, string second, string third);
        void WriteFullNote(string id, int code, string message, string first, string second, string third);
        void WriteFullHeader(string id, int code, string message, string first, string second);
        void WriteFullFooter(string id, int code, string message, string first, string second);
        void WriteFullTag(string id, int code, string message, string first);
        void WriteFullTitle(string id, int code, string message, string first);
        void WriteFullLabel(string id, int code, string message, string first, string second);
        void WriteFullValue(string id, int code, string message, string first, string second, string third);
        void WriteFullItem(string id, int code, string message, string first, string second);
    }
}
