/*
 * Pairs an identifier with its qualifier in a mutable holder; both start as empty strings, and the
 * two-argument constructor stores whatever it is given, null included.
 */
namespace Ixvazo
{
    internal sealed class EdiPartyInfo : AtomBase
    {
        private string identifier = "";
        private string qualifier = "";

        public EdiPartyInfo() { }

        public EdiPartyInfo(string identifier, string qualifier) { this.identifier = identifier; this.qualifier = qualifier; }

        public string GetIdentifier() { return identifier; }

        public string GetQualifier() { return this.qualifier; }

        public void SetIdentifier(string value) { identifier = value; }

        public void SetQualifier(string value) { this.qualifier = value; }
    }
}
