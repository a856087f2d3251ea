namespace talvoria
{
    /// <summary>
    /// Error message texts, each beginning with its EEDM code. Code EEDM604 is used for two
    /// different messages, so the code alone does not identify which one occurred.
    /// </summary>
    internal sealed class iCl
    {
        /// <summary>
        /// "EEDM699: Decryption Error"
        /// </summary>
		public const string t = "EEDM699: Decryption Error";
        /// <summary>
        /// "EEDM604: The signature could not be verified."
        /// </summary>
		public const string f = "EEDM604: The signature could not be verified.";
        /// <summary>
        /// "EEDM602: File Not Encrypted."
        /// </summary>
		public const string B = "EEDM602: File Not Encrypted.";
        /// <summary>
        /// "EEDM604: The transmission was not signed."
        /// </summary>
		public const string o = "EEDM604: The transmission was not signed.";
        /// <summary>
        /// "EEDM113: Invalid \"receipt-security-selection\""
        /// </summary>
		public const string I = "EEDM113: Invalid \"receipt-security-selection\"";
        /// <summary>
        /// "EEDM100: Missing \"from\" Common Code Identifier code"
        /// </summary>
		public const string j = "EEDM100: Missing \"from\" Common Code Identifier code";
        /// <summary>
        /// "EEDM101: Missing \"to\" Common Code Identifier"
        /// </summary>
		public const string c = "EEDM101: Missing \"to\" Common Code Identifier";
        /// <summary>
        /// "EEDM102: Missing input format"
        /// </summary>
		public const string S = "EEDM102: Missing input format";
        /// <summary>
        /// "EEDM103: Missing data file"
        /// </summary>
		public const string k = "EEDM103: Missing data file";
    }
}
