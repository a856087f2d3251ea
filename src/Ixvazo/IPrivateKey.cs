namespace Ixvazo
{
	/// <summary>
	/// Private key as produced by an AsymmetricKeyFactory.
	/// </summary>
	internal interface IPrivateKey : AsymmetricKey
	{
	}
}
