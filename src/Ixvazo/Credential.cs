/*
 * Holds the three fields of an XML declaration (version, encoding, standalone), starting at "1.0",
 * "utf-8" and true and returning to them on Reset. The setters turn null into an empty string.
 * IsEmpty treats an empty version as no declaration, which SessionCore2 checks before writing one.
 */
namespace Ixvazo
{
    internal sealed class Credential : AtomBase
    {
        private string version = "1.0";
        private string encoding = "utf-8";
        private bool standalone = true;

        public Credential() {}

        public Credential(
            string declarationVersion,
            string declarationEncoding,
            bool isStandalone)
        {
            version = declarationVersion;
            encoding = declarationEncoding;
            standalone = isStandalone;
        }

        public void Reset()
        {
            version = "1.0";
            encoding = "utf-8";
            standalone = true;
        }

        public string GetVersion()
        {
            return version;
        }

        public void SetVersion(
            string value)
        {
            version = ((value == null) ? "" : value);
        }

        public string GetEncoding()
        {
            return encoding;
        }

        public void SetEncoding(
            string value) {
            encoding = ((value == null) ? "" : value);
        }

        public bool GetStandalone()
        {
            return standalone;
        }

        public void SetStandalone(
            bool value)
        {
            standalone = value;
        }

        /// <summary>
        /// Only the version decides emptiness; an empty encoding with a non-empty version still
        /// counts as a declaration.
        /// </summary>
        public bool IsEmpty()
        {
            return (version.Length <= 0);
        }

        /// <summary>
        /// A shallow copy is enough because every field is a string or a bool.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
