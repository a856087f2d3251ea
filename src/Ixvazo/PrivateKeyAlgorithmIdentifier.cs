/*
 * A sealed subtype of AlgorithmIdentifier2 with no behaviour of its own.
 */
namespace Ixvazo
{
	internal sealed class PrivateKeyAlgorithmIdentifier : AlgorithmIdentifier2
	{
	}
}
