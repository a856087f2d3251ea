namespace Ixvazo
{
	/// <summary>
	/// Algorithm identifier for content encryption.
	/// </summary>
	internal sealed class EncryptionAlgorithmIdentifier : AlgorithmIdentifier2
	{
	}
}
