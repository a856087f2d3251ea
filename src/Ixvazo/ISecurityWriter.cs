namespace Ixvazo
{
    /// <summary>
    /// Security sink. Most members take one Segment3 and differ only by name.
    /// </summary>
    internal interface ISecurityWriter
    {
        void WriteSecurityToken(Segment3 p0);
        void WriteSecurityKey(Segment3 p0);
        void WriteSecurityCert(Segment3 p0);
        void WriteSecurityHash(Segment3 p0);
        void WriteSecuritySignature(Segment3 p0);
        void WriteSecurityPolicy(Segment3 p0);
        void WriteSecurityName(string p0);
        void ResetSecurity();
        void WriteSecurityAccess(Segment3 p0);
        void WriteSecurityLabel(string p0);
        void WriteSecurityTicket(Segment3 p0);
        /// <summary>
        /// The only member that takes an EnvelopeBase.
        /// </summary>
        void WriteSecurityPair(EnvelopeBase p0, string p1);
    }
}
