namespace Ixvazo
{
	/// <summary>
	/// Public key as produced by an AsymmetricKeyFactory.
	/// </summary>
	internal interface IPublicKey : Certificate
	{
	}
}
