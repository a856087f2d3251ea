/*
 * Reports by index and label, optionally with an oid, an algorithm and a hash as text or bytes.
 */
namespace Ixvazo
{
    internal interface IErrorSink
    {
        void ReportError(int index, string label);
        void ReportWarning(int index, string oid, string label);
        void ReportDetail(string algorithm, string oid, string label, string hash);
        void ReportPayload(string algorithm, string oid, string label, byte[] hash);
    }
}
