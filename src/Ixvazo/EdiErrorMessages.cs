/*
 * Holds fixed error texts as string constants, each text starting with its EEDM code and a colon.
 */
namespace Ixvazo
{
    // Error message texts used by the components.
    internal sealed class EdiErrorMessages
    {
        public const string DecryptionError = "EEDM699: Decryption Error";
        public const string SignatureNotVerified = "EEDM604: The signature could not be verified.";
        public const string NotEncrypted = "EEDM602: File Not Encrypted.";
        /// <summary>
        /// Uses the same EEDM604 code as SignatureNotVerified; only the text after the colon tells
        /// the two apart.
        /// </summary>
        public const string TransmissionNotSigned = "EEDM604: The transmission was not signed.";
        public const string InvalidReceiptSecurity = "EEDM113: Invalid \"receipt-security-selection\"";
        public const string MissingFromCode = "EEDM100: Missing \"from\" Common Code Identifier code";
        public const string MissingToCode = "EEDM101: Missing \"to\" Common Code Identifier";
        public const string MissingInputFormat = "EEDM102: Missing input format";
        public const string MissingDataFile = "EEDM103: Missing data file";
    }
}
