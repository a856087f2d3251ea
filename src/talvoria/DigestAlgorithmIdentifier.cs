/*
 * An AlgorithmIdentifier subclass with no added members, used by digest lists, DigestInfo and
 * SignerInfo.
 */
namespace talvoria
{
    internal sealed class DigestAlgorithmIdentifier : AlgorithmIdentifier
    {
        public DigestAlgorithmIdentifier()
        {
        }
    }
}
