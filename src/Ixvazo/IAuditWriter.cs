namespace Ixvazo
{
    /// <summary>
    /// Extends IPayloadEncoder; all members take a string first.
    /// </summary>
    internal interface IAuditWriter : IPayloadEncoder
    {
        void WriteAuditEntry(string p0, int p1, string p2);
        void WriteAuditFlags(string p0, int p1, bool[] p2);
        void WriteAuditText(string p0, int p1, string p2);
        void WriteAuditLabel(string p0, int p1, string p2);
        void WriteAuditName(string p0);
        void WriteAuditTag(string p0);
        void WriteAuditBuffer(string p0, long p1, byte[] p2);
        void WriteAuditDetail(string p0, int p1, string p2, string p3);
        void WriteAuditFlag(string p0, bool p1);
        void WriteAuditFlagList(string p0, bool[] p1);
    }
}
