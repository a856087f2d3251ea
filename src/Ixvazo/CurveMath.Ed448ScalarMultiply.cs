namespace Ixvazo
{
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Ed448 scalar multiplication in the projective form used by the signature checks.
	/// </summary>
	internal sealed partial class CurveMath
	{
		/// <summary>c = e times the base point, in the projective form of ComputeProjectiveFromExtended.</summary>
		public static void MultiplyBasePoint(ref Ed448Point c, uint[] e, int f)
		{
			Ed448Field extended = new Ed448Field();
			ScalarMultiplyBaseExtended(extended, e);
			if (c == null)
			{
				c = new Ed448Point();
			}
			ComputeProjectiveFromExtended(ref c, extended);
		}

		/// <summary>c = e times c (double and add, most significant bit first).</summary>
		public static void ScalarMultiplyProjective(ref Ed448Point c, uint[] e)
		{
			Ed448Scalar addend = new Ed448Scalar();
			PrepareBufferedFromProjective(ref addend, c);
			Ed448Point result = new Ed448Point();
			ResetProjectivePoint(result);
			Numeric scalar = ScalarValue(e, e.Length);
			for (long bit = scalar.GetBitLength() - 1; bit >= 0; bit--)
			{
				DoubleProjectivePoint(result);
				if (!((scalar >> (int)bit) & Numeric.One).IsZero)
				{
					AddBufferedPointA(ref result, addend);
				}
			}
			AssignProjectivePoint(ref c, result);
		}

		/// <summary>
		/// c = e times c plus g times the base point; f and h give the bit lengths of the scalars.
		/// </summary>
		public static void DoubleScalarMultiply(Ed448Point c, uint[] e, int f, uint[] g, int h)
		{
			ScalarMultiplyProjective(ref c, e);
			Ed448Point product = new Ed448Point();
			MultiplyBasePoint(ref product, g, h);
			Ed448Scalar addend = new Ed448Scalar();
			PrepareBufferedFromProjective(ref addend, product);
			AddBufferedPointA(ref c, addend);
		}
	}
}
