/*
 * A sealed AlgorithmIdentifier2 subtype adding no members.
 */
namespace Ixvazo
{
	internal sealed class PlainAlgorithmIdentifier : AlgorithmIdentifier2
	{
	}
}
