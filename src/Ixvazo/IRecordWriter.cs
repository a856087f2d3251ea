/*
 * Record writer over IBaseWriter whose members mostly start with an id, an int code and a message,
 * then add strings named p3 to p5, values, arrays or data; no member returns a value.
 */
namespace Ixvazo
{
    internal interface IRecordWriter : IBaseWriter
    {
        /// <summary>
        /// Shares its (int, string) shape with WriteRecordValue, so calling one in place of the
        /// other compiles silently.
        /// </summary>
        void WriteRecordCode(int code, string description);
        void WriteRecordEntry(string id, int code, string message);
        void WriteRecordValue(int code, string description);
        void WriteRecordDetail(string id, int code, string message, string p3, string p4);
        void WriteRecordBytes(string id, byte[] data);
        void WriteRecordData(string id, byte[] data);
        void WriteRecordHeader(string id, string name, string contentType, bool isCollection, long size, string etag, bool locked);
        void WriteRecordPair(string id, int code, string message, string p3, string p4);
        /// <summary>
        /// values is an array reference, so elements an implementation writes reach the caller.
        /// </summary>
        void WriteRecordList(string id, int code, string message, string p3, string p4, string[] values);
        /// <summary>
        /// cancel is an array, so an implementation can set an element the caller can read after
        /// this void call.
        /// </summary>
        void WriteRecordSegment(string id, int code, string message, string p3, string p4, long offset, int length, byte[] data, bool[] cancel);
        void WriteRecordNumber(string id, int code, string message, int value);
        void WriteRecordField(string id, int code, string message, string p3, string p4, string p5);
        void WriteRecordItem(string id, int code, string message, string p3, string p4, string p5);
        void WriteRecordTitle(string id, int code, string message, string p3, string p4, string p5);
        void WriteRecordTag(string id, int code, string message, string p3, string p4);
        void WriteRecordName(string id, int code, string message, string p3, string p4);
        void WriteRecordKey(string id, int code, string message, string p3);
        void WriteRecordRange(string id, int code, string message, string p3);
        void WriteRecordMark(string id, int code, string message, string p3, string p4);
        void WriteRecordStamp(string id, int code, string message, string p3, string p4, string p5);
        void WriteRecordNote(string id, int code, string message, string p3, string p4);
    }
}
