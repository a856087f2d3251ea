namespace Ixvazo
{
    /// <summary>
    /// The base class for the data encryption and decryption sessions.
    /// </summary>
    internal class AlgorithmClassifier : XmlCryptoUtilities
    {
        /// <summary>
        /// The encryption algorithm.
        /// </summary>
        protected internal TextBuffer Algorithm = new TextBuffer();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="errorSink">Error message distributor.</param>
        /// <param name="externalData">Other external data.</param>
        public AlgorithmClassifier(object errorSink, object externalData)
            : base(errorSink, externalData)
        {
        }

        /// <summary>
        /// If the encrypt method is AES.
        /// </summary>
        protected internal bool IsPlatformSecurityEnabled()
        {
            if (!XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes128Name) && !XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes192Name) && !XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes256Name))
            {
                return PopDepth();
            }

            return true;
        }

        /// <summary>
        /// If the encrypt method is AES-GCM.
        /// </summary>
        protected internal bool PopDepth()
        {
            if (!XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes128GcmName) && !XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes192GcmName))
            {
                return XmlCryptoUtilities.CompareOrdinal(Algorithm.GetText(), Aes256GcmName);
            }

            return true;
        }
    }
}
