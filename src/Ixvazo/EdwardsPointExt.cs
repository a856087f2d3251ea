namespace Ixvazo
{
	/// <summary>
	/// Ed25519 point in projective coordinates.
	/// </summary>
	internal sealed class EdwardsPointExt
	{
		internal EdwardsMath.Point Value = EdwardsMath.Ed25519MultiplyBase(System.Numerics.BigInteger.Zero);

		public EdwardsPointExt()
		{
		}
	}
}
