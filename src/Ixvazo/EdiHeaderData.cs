/*
 * Stores header settings as plain fields with get and set pairs and no checks: raw bytes, prefix
 * and suffix text, an enabled flag, delimiter and terminator strings, and version, label, agency,
 * qualifier and identifier values. Every field starts as null or false until it is set.
 */
namespace Ixvazo
{
    internal sealed class EdiHeaderData : AtomBase
    {
        private byte[] bytes;
        private string prefix;
        private string suffix;
        private bool enabled;
        private string delimiter;
        private string terminator;
        private string version;
        private string label;
        private string agency;
        private string qualifier;
        private string identifier;

        /// <summary>
        /// Returns the stored array itself, so any change the caller makes to it is seen by later
        /// readers.
        /// </summary>
        public byte[] GetBytes() { return bytes; }
        public void SetBytes(byte[] value) { bytes = value; }
        /// <summary>
        /// Passes StringHelper.CopyRange(value, offset, count) to SetBytes; with offset 2 and count
        /// 3, the range requested is bytes 2 to 4.
        /// </summary>
        public void SetBytesRange(byte[] value, int offset, int count) { this.SetBytes(StringHelper.CopyRange(value, offset, count)); }

        public string GetPrefix() { return prefix; }
        public void SetPrefix(string value) { prefix = value; }

        public string GetSuffix() { return suffix; }
        public void SetSuffix(string value) { suffix = value; }

        public bool IsEnabled() { return enabled; }
        public void SetEnabled(bool value) { enabled = value; }

        public string GetDelimiter() { return delimiter; }
        public void SetDelimiter(string value) { delimiter = value; }

        public string GetTerminator() { return terminator; }
        public void SetTerminator(string value) { terminator = value; }

        public string GetVersion() { return version; }
        public void SetVersion(string value) { version = value; }

        public string GetLabel() { return label; }
        public void SetLabel(string value) { label = value; }

        public string GetAgency() { return agency; }
        public void SetAgency(string value) { agency = value; }

        public string GetQualifier() { return qualifier; }
        public void SetQualifier(string value) { qualifier = value; }

        public string GetIdentifier() { return identifier; }
        public void SetIdentifier(string value) { identifier = value; }
    }
}
