/*
 * A sealed subtype of AlgorithmIdentifier2 that adds no members or behaviour.
 */
namespace Ixvazo
{
	internal sealed class AlgorithmIdentifier : AlgorithmIdentifier2
	{
	}
}
