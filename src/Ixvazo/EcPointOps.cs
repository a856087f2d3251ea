namespace Ixvazo
{
	using Numeric = System.Numerics.BigInteger;

	internal sealed partial class CurveDefinition
	{
		/// <summary>result = the big-endian value reduced modulo prime.</summary>
		public static void ToFieldElement(byte[] value, BigNumber prime, ref BigNumber result)
		{
			EcPointOps.Store(ref result, Numeric.Remainder(ToNumeric(value), EcPointOps.ToNumeric(prime)));
		}
	}

	/// <summary>
	/// Affine point arithmetic on BigNumber coordinates: y^2 = x^3 + a x + b over GF(p) (the Prime
	/// methods) and y^2 + x y = x^3 + a x^2 + b over GF(2^m) with reduction polynomial p (the
	/// Koblitz methods). The point at infinity has coordinates with WordCount 0.
	/// </summary>
	internal static class EcPointOps
	{
		public static void ScalarMultiplyPrime(BigNumber x, BigNumber y, BigNumber p, BigNumber a, BigNumber k, int fieldSize, ref BigNumber resultX, ref BigNumber resultY)
		{
			Save(Multiply(Load(x, y), ToNumeric(k), ToNumeric(a), ToNumeric(p), false), ref resultX, ref resultY);
		}

		public static void ScalarMultiplyKoblitz(BigNumber x, BigNumber y, BigNumber a, BigNumber b, BigNumber p, BigNumber k, int fieldSize, ref BigNumber resultX, ref BigNumber resultY)
		{
			Save(Multiply(Load(x, y), ToNumeric(k), ToNumeric(a), ToNumeric(p), true), ref resultX, ref resultY);
		}

		public static void AddPointsPrime(BigNumber x1, BigNumber y1, BigNumber x2, BigNumber y2, BigNumber p, BigNumber a, int fieldSize, ref BigNumber resultX, ref BigNumber resultY)
		{
			Save(Add(Load(x1, y1), Load(x2, y2), ToNumeric(a), ToNumeric(p), false), ref resultX, ref resultY);
		}

		public static void AddPointsKoblitz(BigNumber x1, BigNumber y1, BigNumber x2, BigNumber y2, BigNumber a, BigNumber p, int fieldSize, ref BigNumber resultX, ref BigNumber resultY)
		{
			Save(Add(Load(x1, y1), Load(x2, y2), ToNumeric(a), ToNumeric(p), true), ref resultX, ref resultY);
		}

		/// <summary>The value big-endian in exactly length bytes (high bytes dropped or zero-filled).</summary>
		public static byte[] ToByteArray(BigNumber number, int length)
		{
			byte[] result = new byte[length];
			byte[] value = ToNumeric(number).ToByteArray(true, true);
			int count = System.Math.Min(length, value.Length);
			System.Array.Copy(value, value.Length - count, result, length - count, count);
			return result;
		}

		public static Numeric ToNumeric(BigNumber number)
		{
			Numeric result = Numeric.Zero;
			for (int index = number.WordCount - 1; index >= 0; index--)
			{
				result = (result << 32) + number.Words[index];
			}
			return number.IsPositive ? result : -result;
		}

		public static void Store(ref BigNumber result, Numeric value)
		{
			if (result == null)
			{
				result = new BigNumber();
			}
			BigNumber.SetToZero(result);
			result.IsPositive = value.Sign >= 0;
			value = Numeric.Abs(value);
			int count = 0;
			while (!value.IsZero)
			{
				result.Words[count++] = (uint)(value & uint.MaxValue);
				value >>= 32;
			}
			result.WordCount = System.Math.Max(count, 1);
		}

		private static Numeric[] Load(BigNumber x, BigNumber y)
		{
			return x.WordCount == 0 ? null : new Numeric[] { ToNumeric(x), ToNumeric(y) };
		}

		private static void Save(Numeric[] point, ref BigNumber resultX, ref BigNumber resultY)
		{
			Store(ref resultX, point == null ? Numeric.Zero : point[0]);
			Store(ref resultY, point == null ? Numeric.Zero : point[1]);
			if (point == null)
			{
				resultX.WordCount = 0;
				resultY.WordCount = 0;
			}
		}

		private static Numeric[] Multiply(Numeric[] point, Numeric k, Numeric a, Numeric p, bool binary)
		{
			Numeric[] result = null;
			for (long bit = k.GetBitLength() - 1; bit >= 0; bit--)
			{
				result = Add(result, result, a, p, binary);
				if (!((k >> (int)bit) & Numeric.One).IsZero)
				{
					result = Add(result, point, a, p, binary);
				}
			}
			return result;
		}

		private static Numeric[] Add(Numeric[] left, Numeric[] right, Numeric a, Numeric p, bool binary)
		{
			if (left == null || right == null)
			{
				return left ?? right;
			}
			Numeric x1 = left[0], y1 = left[1], x2 = right[0], y2 = right[1], slope, x3;
			if (x1 == x2)
			{
				// Q = -P, or P doubled where its tangent is vertical: the sum is infinity.
				if (y1 != y2 || (binary ? x1.IsZero : y1.IsZero))
				{
					return null;
				}
				if (binary)
				{
					slope = Sum(x1, Multiply(y1, Inverse(x1, p, true), p, true), p, true);
					x3 = Sum(Sum(Multiply(slope, slope, p, true), slope, p, true), a, p, true);
					return new Numeric[] { x3, Sum(Multiply(x1, x1, p, true), Multiply(Sum(slope, Numeric.One, p, true), x3, p, true), p, true) };
				}
				slope = Multiply(3 * x1 * x1 + a, Inverse(2 * y1, p, false), p, false);
			}
			else
			{
				slope = Multiply(Sum(y2, Negate(y1, p, binary), p, binary), Inverse(Sum(x2, Negate(x1, p, binary), p, binary), p, binary), p, binary);
			}
			x3 = Sum(Multiply(slope, slope, p, binary), Negate(Sum(x1, x2, p, binary), p, binary), p, binary);
			if (binary)
			{
				x3 = Sum(Sum(x3, slope, p, true), a, p, true);
				return new Numeric[] { x3, Sum(Sum(Multiply(slope, Sum(x1, x3, p, true), p, true), x3, p, true), y1, p, true) };
			}
			return new Numeric[] { x3, Sum(Multiply(slope, x1 - x3, p, false), -y1, p, false) };
		}

		private static Numeric Sum(Numeric left, Numeric right, Numeric p, bool binary)
		{
			return binary ? left ^ right : Reduce(left + right, p);
		}

		private static Numeric Negate(Numeric value, Numeric p, bool binary)
		{
			return binary ? value : Reduce(-value, p);
		}

		private static Numeric Reduce(Numeric value, Numeric p)
		{
			value = Numeric.Remainder(value, p);
			return value.Sign < 0 ? value + p : value;
		}

		private static Numeric Multiply(Numeric left, Numeric right, Numeric p, bool binary)
		{
			if (!binary)
			{
				return Reduce(left * right, p);
			}
			// carry-less product, then reduction by the polynomial p
			Numeric product = Numeric.Zero;
			for (int bit = 0; !(right >> bit).IsZero; bit++)
			{
				if (!((right >> bit) & Numeric.One).IsZero)
				{
					product ^= left << bit;
				}
			}
			long degree = p.GetBitLength() - 1;
			for (long top = product.GetBitLength() - 1; top >= degree; top = product.GetBitLength() - 1)
			{
				product ^= p << (int)(top - degree);
			}
			return product;
		}

		private static Numeric Inverse(Numeric value, Numeric p, bool binary)
		{
			if (!binary)
			{
				return Numeric.ModPow(Reduce(value, p), p - 2, p);
			}
			// value^(2^m - 2) = the product of value^(2^i) for i = 1 .. m - 1
			Numeric result = Numeric.One, power = value;
			for (long index = 1; index < p.GetBitLength() - 1; index++)
			{
				power = Multiply(power, power, p, true);
				result = Multiply(result, power, p, true);
			}
			return result;
		}
	}
}
