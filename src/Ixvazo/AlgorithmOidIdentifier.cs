/*
 * A sealed AlgorithmIdentifier2 subtype with no members or behaviour of its own.
 */
namespace Ixvazo
{
	internal sealed class AlgorithmOidIdentifier : AlgorithmIdentifier2
	{
	}
}
