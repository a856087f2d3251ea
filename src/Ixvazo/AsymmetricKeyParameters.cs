namespace Ixvazo
{
	/// <summary>
	/// Base of the key specifications (modulus and exponents, domain values and so on) that an
	/// AsymmetricKeyFactory turns into key objects.
	/// </summary>
	internal abstract class AsymmetricKeyParameters
	{
	}
}
