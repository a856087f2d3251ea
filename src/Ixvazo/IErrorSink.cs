namespace Ixvazo
{
    /// <summary>
    /// Callback sink. Parameter names carry no meaning, so implementers must keep the argument
    /// positions as they are.
    /// </summary>
    internal interface IErrorSink
    {
        void ReportError(int p0, string p1);
        void ReportWarning(int p0, string p1, string p2);
        void ReportDetail(string p0, string p1, string p2, string p3);
        void ReportPayload(string p0, string p1, string p2, byte[] p3);
    }
}
