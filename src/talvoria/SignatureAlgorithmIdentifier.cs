namespace talvoria
{
    /// <summary>
    /// An algorithm identifier used for signatures. It has no added behavior.
    /// </summary>
    internal sealed class SignatureAlgorithmIdentifier : AlgorithmIdentifier
    {
        public SignatureAlgorithmIdentifier()
        {
        }
    }
}
