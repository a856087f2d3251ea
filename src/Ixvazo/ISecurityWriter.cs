/*
 * Eight of its calls take one Segment3 with identical shape, so only the method chosen
 * distinguishes them; the others take a name, a label, an envelope with a string, or nothing.
 */
namespace Ixvazo
{
    internal interface ISecurityWriter
    {
        void WriteSecurityToken(Segment3 segment);
        void WriteSecurityKey(Segment3 segment);
        void WriteSecurityCert(Segment3 segment);
        void WriteSecurityHash(Segment3 segment);
        void WriteSecuritySignature(Segment3 segment);
        void WriteSecurityPolicy(Segment3 segment);
        void WriteSecurityName(string name);
        void ResetSecurity();
        void WriteSecurityAccess(Segment3 segment);
        void WriteSecurityLabel(string label);
        void WriteSecurityTicket(Segment3 segment);
        void WriteSecurityPair(EnvelopeBase envelope, string transactionSet);
    }
}
