namespace Ixvazo
{
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Ed448 field arithmetic on EdFieldVector, modulo p = 2^448 - 2^224 - 1. Results are written
	/// into the ref target (allocated when null) and are fully reduced; the target may be one of
	/// the inputs.
	/// </summary>
	internal sealed partial class CurveMath
	{
		/// <summary>Message for a buffer of the wrong length.</summary>
		private static readonly string BadLengthMessage = "Bad key parameter length";

		/// <summary>Message for a field element that does not fit its encoding.</summary>
		private static readonly string OutOfRangeMessage = "Field element out of range";

		/// <summary>Message for an all-zero shared secret.</summary>
		private static readonly string ZeroSecretMessage = "Shared secret is zero";

		/// <summary>A square root of d - 1 = -39082 modulo p, as PowProjective takes it.</summary>
		private static readonly EdFieldVector SqrtDMinusOne = SquareRootOf(EdFieldVector.Prime - 39082);

		private static EdFieldVector SquareRootOf(Numeric value)
		{
			EdFieldVector root = new EdFieldVector();
			root.SetNumeric(Numeric.ModPow(value, (EdFieldVector.Prime + 1) >> 2, EdFieldVector.Prime));
			return root;
		}

		private static Numeric P448
		{
			get { return EdFieldVector.Prime; }
		}

		private static void Store(ref EdFieldVector target, Numeric value)
		{
			if (target == null)
			{
				target = new EdFieldVector();
			}
			target.SetNumeric(value);
		}

		/// <summary>c = e.</summary>
		public static void CopyElement(ref EdFieldVector c, EdFieldVector e)
		{
			if (c == null)
			{
				c = new EdFieldVector();
			}
			if (!object.ReferenceEquals(c, e))
			{
				c.CopyFrom(e);
			}
		}

		/// <summary>c = e * f.</summary>
		public static void Multiply(ref EdFieldVector c, EdFieldVector e, EdFieldVector f)
		{
			Store(ref c, e.ToNumeric() * f.ToNumeric());
		}

		/// <summary>c = e^2.</summary>
		public static void Square(ref EdFieldVector c, EdFieldVector e)
		{
			Numeric value = e.ToNumeric();
			Store(ref c, value * value);
		}

		/// <summary>c = e + f.</summary>
		public static void Add(ref EdFieldVector c, EdFieldVector e, EdFieldVector f)
		{
			Store(ref c, e.ToNumeric() + f.ToNumeric());
		}

		/// <summary>c = e - f.</summary>
		public static void Subtract(ref EdFieldVector c, EdFieldVector e, EdFieldVector f)
		{
			Store(ref c, e.ToNumeric() - f.ToNumeric());
		}

		/// <summary>c = -e.</summary>
		public static void Negate(ref EdFieldVector c, EdFieldVector e)
		{
			Store(ref c, -e.ToNumeric());
		}

		/// <summary>c = e * f for a small constant f.</summary>
		public static void MultiplySmall(ref EdFieldVector c, EdFieldVector e, int f)
		{
			Store(ref c, e.ToNumeric() * f);
		}

		/// <summary>c = c + e, e read as a signed 32-bit value (0xFFFFFFFF adds -1).</summary>
		public static void AddWord(ref EdFieldVector c, uint e)
		{
			Store(ref c, c.ToNumeric() + unchecked((int)e));
		}

		/// <summary>c = c - e, e read as a signed 32-bit value.</summary>
		public static void SubtractWord(ref EdFieldVector c, uint e)
		{
			Store(ref c, c.ToNumeric() - unchecked((int)e));
		}

		/// <summary>Sets c to the small value e.</summary>
		public static void SetSmall(EdFieldVector c, uint e)
		{
			c.SetNumeric(e);
		}

		/// <summary>Swaps c and e when f is nonzero; the limbs are exchanged with a mask.</summary>
		public static void ConditionalSwap(ref EdFieldVector c, ref EdFieldVector e, int f)
		{
			uint mask = (uint)-(f & 1);
			for (int index = 0; index < EdFieldVector.LimbCount; index++)
			{
				uint difference = (c[index] ^ e[index]) & mask;
				c[index] ^= difference;
				e[index] ^= difference;
			}
		}

		/// <summary>1 when c is zero modulo p, otherwise 0.</summary>
		public static int IsZero(EdFieldVector c)
		{
			return Numeric.Remainder(c.ToNumeric(), P448).IsZero ? 1 : 0;
		}

		/// <summary>1 when e and f are equal modulo p, otherwise 0.</summary>
		public static int ElementsEqual(EdFieldVector e, EdFieldVector f)
		{
			EdFieldVector difference = null;
			Subtract(ref difference, e, f);
			return IsZero(difference);
		}

		/// <summary>Sets c to one.</summary>
		public static void SetOne(EdFieldVector c)
		{
			c.SetNumeric(Numeric.One);
		}

		/// <summary>Sets c to zero.</summary>
		public static void SetZero(EdFieldVector c)
		{
			c.SetNumeric(Numeric.Zero);
		}

		/// <summary>Reduces c to its canonical limbs (value below p, limbs below 2^28).</summary>
		public static void Reduce(ref EdFieldVector c)
		{
			c.SetNumeric(c.ToNumeric());
		}
		/// <summary>Order of the Ed448 base point.</summary>
		private static readonly Numeric Ed448Order = (Numeric.One << 446) - Numeric.Parse("13818066809895115352007386748515426880336692474882178609894547503885");

		/// <summary>
		/// Reads the first 56 bytes of e, little-endian, into the 14 words of c (least significant
		/// first). Returns 1 when the value is below the group order, otherwise 0.
		/// </summary>
		public static int DecodeScalar(ref uint[] c, byte[] e)
		{
			if (e.Length < 56)
			{
				throw new CryptoException2(BadLengthMessage);
			}
			if (c == null || c.Length < 14)
			{
				c = new uint[14];
			}
			for (int index = 0; index < 14; index++)
			{
				c[index] = (uint)(e[index * 4] | (e[index * 4 + 1] << 8) | (e[index * 4 + 2] << 16) | (e[index * 4 + 3] << 24));
			}
			return ScalarValue(c) < Ed448Order ? 1 : 0;
		}

		public static int uH(ref uint[] c, byte[] e)
		{
			return DecodeScalar(ref c, e);
		}

		/// <summary>c = e times the Ed448 base point, with Z = 1.</summary>
		public static void ScalarMultiplyBaseExtended(Ed448Field c, uint[] e)
		{
			Numeric x;
			Numeric y;
			EdwardsMath.Ed448MultiplyBase(ScalarValue(e), out x, out y);
			c.X.SetNumeric(x);
			c.Y.SetNumeric(y);
			c.Z.SetNumeric(Numeric.One);
			c.T1.SetNumeric(x);
			c.T2.SetNumeric(y);
		}

		public static void uB(Ed448Field c, uint[] e)
		{
			ScalarMultiplyBaseExtended(c, e);
		}

		private static Numeric ScalarValue(uint[] words)
		{
			Numeric result = Numeric.Zero;
			for (int index = words.Length - 1; index >= 0; index--)
			{
				result = (result << 32) + words[index];
			}
			return result;
		}
		/// <summary>
		/// c = the little-endian value of the first f bytes of e, reduced modulo the Ed448 group
		/// order.
		/// </summary>
		public static void ReduceScalar448(ref uint[] c, byte[] e, int f)
		{
			byte[] value = new byte[f + 1];
			System.Array.Copy(e, 0, value, 0, f);
			StoreScalar(ref c, Numeric.Remainder(new Numeric(value), Ed448Order));
		}

		/// <summary>
		/// c = (c + e * g) modulo the Ed448 group order; the word counts give how many words of each
		/// operand are read.
		/// </summary>
		public static void MultiplyAddWords(ref uint[] c, int d, uint[] e, int f, uint[] g, int h, int mask)
		{
			Numeric value = ScalarValue(c, d) + ScalarValue(e, f) * ScalarValue(g, h);
			StoreScalar(ref c, Numeric.Remainder(value, Ed448Order));
		}

		/// <summary>c = -c modulo the Ed448 group order, reading the first d words.</summary>
		public static void ReduceWords(ref uint[] c, int d)
		{
			Numeric value = Numeric.Remainder(ScalarValue(c, d), Ed448Order);
			StoreScalar(ref c, value.IsZero ? value : Ed448Order - value);
		}

		/// <summary>
		/// c = the first d words of e plus the f words of g from offset h, each of those ANDed with
		/// mask; returns the carry out of word d - 1.
		/// </summary>
		public static int SubtractWords(ref uint[] c, uint[] e, int d, uint[] g, int h, int f, int mask)
		{
			ulong carry = 0;
			uint[] result = new uint[d];
			for (int index = 0; index < d; index++)
			{
				carry += e[index];
				if (index < f)
				{
					carry += g[h + index] & (uint)mask;
				}
				result[index] = (uint)carry;
				carry >>= 32;
			}
			System.Array.Copy(result, 0, c, 0, d);
			return (int)carry;
		}

		/// <summary>
		/// c = (e * 2^(32 d) + the first d words of c) modulo the Ed448 group order, e being the
		/// carry word left above c.
		/// </summary>
		public static void AddOrderConditional(ref uint[] c, int d, uint e)
		{
			StoreScalar(ref c, Numeric.Remainder(((Numeric)e << (32 * d)) + ScalarValue(c, d), Ed448Order));
		}

		/// <summary>Writes the first f bytes of the little-endian form of e into c.</summary>
		public static void EncodeScalar(ref byte[] c, uint[] e, int f)
		{
			if (c == null || c.Length < f)
			{
				c = new byte[f];
			}
			for (int index = 0; index < f; index++)
			{
				int word = index / 4;
				c[index] = word < e.Length ? (byte)(e[word] >> (8 * (index % 4))) : (byte)0;
			}
		}

		private static void StoreScalar(ref uint[] c, Numeric value)
		{
			if (c == null || c.Length < 14)
			{
				c = new uint[14];
			}
			for (int index = 0; index < c.Length; index++)
			{
				c[index] = (uint)(value & uint.MaxValue);
				value >>= 32;
			}
		}

		private static Numeric ScalarValue(uint[] words, int count)
		{
			Numeric result = Numeric.Zero;
			for (int index = System.Math.Min(count, words.Length) - 1; index >= 0; index--)
			{
				result = (result << 32) + words[index];
			}
			return result;
		}
	}
}
