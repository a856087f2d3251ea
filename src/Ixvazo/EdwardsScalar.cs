namespace Ixvazo
{
	/// <summary>
	/// Ed25519 point combined from scalar multiples during signature verification.
	/// </summary>
	internal sealed class EdwardsScalar
	{
		internal EdwardsMath.Point Value = EdwardsMath.Ed25519MultiplyBase(System.Numerics.BigInteger.Zero);

		public EdwardsScalar()
		{
		}
	}
}
