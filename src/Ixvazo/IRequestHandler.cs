namespace Ixvazo
{
    /// <summary>
    /// Request event sink. Every implementation must provide all fifteen members, because an
    /// interface has no default bodies on this target.
    /// </summary>
    internal interface IRequestHandler
    {
        /// <summary>
        /// Twelve positional arguments. Three runs of consecutive strings mean transposed arguments
        /// still compile, so keep call sites aligned with this order.
        /// </summary>
        void HandleRequest(string p0, string p1, int p2, string p3, long p4, string p5, string p6, string p7, string p8, bool p9, bool p10, int p11);
        void HandleRange(string p0, int p1, int p2);
        void HandleOption(string p0, string p1, string p2, bool p3, int p4);
        void HandleCode(int p0);
        void HandleMessage(int p0, string p1);
        void HandleFlags(int p0, int p1, bool[] p2);
        void HandlePair(string p0, string p1);
        void HandleField(int p0, string p1, string p2);
        void HandleRecord(string p0, string p1, string p2, string p3, string p4);
        void HandleName(string p0);
        void HandleSpan(int p0, long p1, long p2, int p3);
        void HandleBlock(byte[] certificate, string subject, string issuer, string status, bool[] accept);
        void HandleKey(string p0);
        void HandleStatus(int p0);
        void HandleBuffer(int p0, long p1, int p2, byte[] p3);
    }
}
