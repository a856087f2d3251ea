/*
 * An AlgorithmIdentifier subclass with no added members, typed for CompressedData's algorithm
 * field.
 */
namespace talvoria
{
    internal sealed class CompressionAlgorithmIdentifier : AlgorithmIdentifier
    {
        public CompressionAlgorithmIdentifier()
        {
        }
    }
}
