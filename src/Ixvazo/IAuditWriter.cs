/*
 * Audit callbacks layered on IPayloadEncoder, so implementers owe its members too; each call takes
 * a name, some with codes, texts, flags or a byte buffer at a long position.
 */
namespace Ixvazo
{
    internal interface IAuditWriter : IPayloadEncoder
    {
        void WriteAuditEntry(string name, int code, string text);
        void WriteAuditFlags(string name, int code, bool[] values);
        void WriteAuditText(string name, int index, string text);
        void WriteAuditLabel(string name, int index, string text);
        void WriteAuditName(string name);
        void WriteAuditTag(string name);
        void WriteAuditBuffer(string name, long position, byte[] data);
        void WriteAuditDetail(string name, int code, string first, string second);
        void WriteAuditFlag(string name, bool value);
        void WriteAuditFlagList(string name, bool[] values);
    }
}
