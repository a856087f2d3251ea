namespace Ixvazo
{
	using System;
	using System.Text;
	using System.Security.Cryptography;
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Immutable arbitrary-precision integer. The state is a sign (y: -1, 0 or 1) and a magnitude;
	/// x exposes the magnitude as 32-bit words, most significant first. Byte arrays are big-endian:
	/// V() gives the minimal two's-complement form, the (signum, bytes) constructor reads an
	/// unsigned magnitude.
	/// </summary>
	internal class BigIntegerValue : IComparable
	{
		/// <summary>Zero.</summary>
		public static readonly BigIntegerValue Zero = new BigIntegerValue(Numeric.Zero);

		/// <summary>One.</summary>
		public static readonly BigIntegerValue One = new BigIntegerValue(Numeric.One);

		private static readonly BigIntegerValue Two = new BigIntegerValue(new Numeric(2));

		private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

		private static readonly int[] SmallPrimes = BuildSmallPrimes(2000);

		private Numeric magnitude;
		private int sign;

		private BigIntegerValue(Numeric value)
		{
			SetValue(value);
		}

		/// <summary>Reads a big-endian two's-complement value.</summary>
		public BigIntegerValue(byte[] value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			SetValue(new Numeric(value, false, true));
		}

		/// <summary>Reads a big-endian unsigned magnitude and applies the sign (-1, 0 or 1).</summary>
		public BigIntegerValue(int signum, byte[] magnitude)
		{
			if (magnitude == null)
			{
				throw new ArgumentNullException("magnitude");
			}
			if (signum < -1 || signum > 1)
			{
				throw new FormatException("Invalid signum value");
			}
			Numeric value = new Numeric(magnitude, true, true);
			if (signum == 0 && !value.IsZero)
			{
				throw new FormatException("signum-magnitude mismatch");
			}
			SetValue(signum < 0 ? -value : value);
		}

		public BigIntegerValue(string value) : this(value, 10)
		{
		}

		public BigIntegerValue(string value, int radix)
		{
			SetValue(Parse(value, radix));
		}

		/// <summary>Uniformly distributed random value in [0, 2^numBits - 1].</summary>
		public BigIntegerValue(int numBits, Random random)
		{
			if (numBits < 0)
			{
				throw new ArgumentException("numBits must be non-negative");
			}
			SetValue(RandomBits(numBits, random));
		}

		/// <summary>Random probable prime with exactly bitLength bits.</summary>
		public BigIntegerValue(int bitLength, int certainty, Random random)
		{
			if (bitLength < 2)
			{
				throw new ArithmeticException("bitLength < 2");
			}
			SetValue(RandomPrime(bitLength, certainty, random));
		}

		/// <summary>Magnitude as 32-bit words, most significant first.</summary>
		public int[] MagnitudeWords
		{
			get
			{
				byte[] bytes = magnitude.IsZero ? new byte[0] : magnitude.ToByteArray(true, true);
				int count = (bytes.Length + 3) / 4;
				int[] words = new int[count];
				int offset = count * 4 - bytes.Length;
				for (int i = 0; i < bytes.Length; i++)
				{
					int position = i + offset;
					words[position / 4] |= bytes[i] << (8 * (3 - position % 4));
				}
				return words;
			}
			set
			{
				byte[] bytes = new byte[value == null ? 0 : value.Length * 4];
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = (byte)(value[i / 4] >> (8 * (3 - i % 4)));
				}
				magnitude = new Numeric(bytes, true, true);
			}
		}

		/// <summary>Sign: -1, 0 or 1.</summary>
		public int Sign
		{
			get { return sign; }
			set { sign = value; }
		}

		private Numeric Value
		{
			get { return sign < 0 ? -magnitude : magnitude; }
		}

		private void SetValue(Numeric value)
		{
			sign = value.Sign;
			magnitude = Numeric.Abs(value);
		}

		/// <summary>Value of a long.</summary>
		public static BigIntegerValue FromLong(long value)
		{
			if (value == 0)
			{
				return Zero;
			}
			if (value == 1)
			{
				return One;
			}
			return new BigIntegerValue(new Numeric(value));
		}

		public static BigIntegerValue ValueOf(long value)
		{
			return FromLong(value);
		}

		/// <summary>this + other.</summary>
		public BigIntegerValue Plus(BigIntegerValue other)
		{
			return new BigIntegerValue(Value + other.Value);
		}

		public BigIntegerValue Add(BigIntegerValue other)
		{
			return Plus(other);
		}

		/// <summary>this - other.</summary>
		public BigIntegerValue Minus(BigIntegerValue other)
		{
			return new BigIntegerValue(Value - other.Value);
		}

		public BigIntegerValue Subtract(BigIntegerValue other)
		{
			return Minus(other);
		}

		/// <summary>this * other.</summary>
		public BigIntegerValue Times(BigIntegerValue other)
		{
			return new BigIntegerValue(Value * other.Value);
		}

		public BigIntegerValue Multiply(BigIntegerValue other)
		{
			return Times(other);
		}

		/// <summary>this / other, rounded toward zero.</summary>
		public BigIntegerValue DividedBy(BigIntegerValue other)
		{
			if (other.sign == 0 && other.magnitude.IsZero)
			{
				throw new ArithmeticException("BigInteger divide by zero");
			}
			return new BigIntegerValue(Numeric.Divide(Value, other.Value));
		}

		public BigIntegerValue Divide(BigIntegerValue other)
		{
			return DividedBy(other);
		}

		/// <summary>this mod modulus, always in [0, modulus - 1]; the modulus must be positive.</summary>
		public BigIntegerValue Modulo(BigIntegerValue modulus)
		{
			Numeric m = modulus.Value;
			if (m.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			Numeric result = Numeric.Remainder(Value, m);
			if (result.Sign < 0)
			{
				result += m;
			}
			return new BigIntegerValue(result);
		}

		public BigIntegerValue Mod(BigIntegerValue modulus)
		{
			return Modulo(modulus);
		}

		/// <summary>this^exponent mod modulus; a negative exponent uses the modular inverse.</summary>
		public BigIntegerValue PowerMod(BigIntegerValue exponent, BigIntegerValue modulus)
		{
			Numeric m = modulus.Value;
			if (m.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			if (m.IsOne)
			{
				return Zero;
			}
			Numeric e = exponent.Value;
			Numeric b = Reduce(Value, m);
			if (e.Sign < 0)
			{
				b = Inverse(b, m);
				e = -e;
			}
			return new BigIntegerValue(Numeric.ModPow(b, e, m));
		}

		public BigIntegerValue ModPow(BigIntegerValue exponent, BigIntegerValue modulus)
		{
			return PowerMod(exponent, modulus);
		}

		/// <summary>this^-1 mod modulus.</summary>
		public BigIntegerValue ModularInverse(BigIntegerValue modulus)
		{
			Numeric m = modulus.Value;
			if (m.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			if (m.IsOne)
			{
				return Zero;
			}
			return new BigIntegerValue(Inverse(Reduce(Value, m), m));
		}

		public BigIntegerValue ModInverse(BigIntegerValue modulus)
		{
			return ModularInverse(modulus);
		}

		/// <summary>Greatest common divisor of |this| and |other|.</summary>
		public BigIntegerValue GreatestCommonDivisor(BigIntegerValue other)
		{
			return new BigIntegerValue(Numeric.GreatestCommonDivisor(Value, other.Value));
		}

		public BigIntegerValue Gcd(BigIntegerValue other)
		{
			return GreatestCommonDivisor(other);
		}

		/// <summary>this^exponent.</summary>
		public BigIntegerValue Power(int exponent)
		{
			if (exponent < 0)
			{
				throw new ArithmeticException("Negative exponent");
			}
			return new BigIntegerValue(Numeric.Pow(Value, exponent));
		}

		public BigIntegerValue Pow(int exponent)
		{
			return Power(exponent);
		}

		/// <summary>this shifted left by n bits (right for a negative n, rounding down).</summary>
		public BigIntegerValue Shift(int n)
		{
			if (n >= 0)
			{
				return new BigIntegerValue(Value << n);
			}
			return new BigIntegerValue(Value >> -n);
		}

		public BigIntegerValue ShiftLeft(int n)
		{
			return Shift(n);
		}

		public BigIntegerValue ShiftRight(int n)
		{
			return ShiftLeft(-n);
		}

		/// <summary>Whether bit n of the two's-complement form is set.</summary>
		public bool IsBitSet(int n)
		{
			if (n < 0)
			{
				throw new ArithmeticException("Negative bit address");
			}
			return !((Value >> n) & Numeric.One).IsZero;
		}

		public bool TestBit(int n)
		{
			return IsBitSet(n);
		}

		/// <summary>-1, 0 or 1 as this is less than, equal to or greater than other.</summary>
		public int CompareWith(BigIntegerValue other)
		{
			return Value.CompareTo(other.Value);
		}

		public int CompareTo(BigIntegerValue other)
		{
			return CompareWith(other);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo((BigIntegerValue)obj);
		}

		/// <summary>Number of bits of the minimal two's-complement form, sign bit excluded.</summary>
		public int GetBitLength()
		{
			return (int)Value.GetBitLength();
		}

		public int BitLength()
		{
			return GetBitLength();
		}

		/// <summary>Low 32 bits as an int.</summary>
		public int ToInt32()
		{
			return unchecked((int)(uint)(Value & uint.MaxValue));
		}

		public int IntValue()
		{
			return ToInt32();
		}

		public long LongValue()
		{
			return unchecked((long)(ulong)(Value & ulong.MaxValue));
		}

		/// <summary>-1, 0 or 1 as this is negative, zero or positive.</summary>
		public int GetSign()
		{
			return Value.Sign;
		}

		public int Signum()
		{
			return GetSign();
		}

		public BigIntegerValue Negate()
		{
			return new BigIntegerValue(-Value);
		}

		public BigIntegerValue Abs()
		{
			return sign < 0 ? new BigIntegerValue(magnitude) : this;
		}

		/// <summary>Minimal big-endian two's-complement bytes (a leading zero byte when the top bit
		/// of a positive value is set).</summary>
		public byte[] ToSignedBytes()
		{
			return Value.ToByteArray(false, true);
		}

		public byte[] ToByteArray()
		{
			return ToSignedBytes();
		}

		/// <summary>Big-endian magnitude without a sign byte; zero gives one zero byte.</summary>
		public byte[] ToUnsignedBytes()
		{
			if (magnitude.IsZero)
			{
				return new byte[1];
			}
			return magnitude.ToByteArray(true, true);
		}

		/// <summary>Probably prime: false for composites, true for primes except with a chance
		/// below 2^-certainty.</summary>
		public bool IsLikelyPrime(int certainty)
		{
			if (certainty <= 0)
			{
				return true;
			}
			Numeric n = Numeric.Abs(Value);
			return IsProbablePrime(n, certainty);
		}

		public bool IsProbablePrime(int certainty)
		{
			return IsLikelyPrime(certainty);
		}

		/// <summary>
		/// Digits in the given radix (lower case), with a leading minus sign when negative.
		/// </summary>
		public string ToRadixString(int radix)
		{
			if (radix < 2 || radix > 36)
			{
				radix = 10;
			}
			if (magnitude.IsZero)
			{
				return "0";
			}
			if (radix == 10)
			{
				return Value.ToString();
			}
			StringBuilder builder = new StringBuilder();
			Numeric rest = magnitude;
			Numeric divisor = radix;
			while (!rest.IsZero)
			{
				Numeric digit;
				rest = Numeric.DivRem(rest, divisor, out digit);
				builder.Append(Digits[(int)digit]);
			}
			if (sign < 0)
			{
				builder.Append('-');
			}
			char[] chars = builder.ToString().ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}

		public string ToString(int radix)
		{
			return ToRadixString(radix);
		}

		public override string ToString()
		{
			return ToRadixString(10);
		}

		public override bool Equals(object obj)
		{
			BigIntegerValue other = obj as BigIntegerValue;
			if (other == null)
			{
				return false;
			}
			return Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		private static Numeric Reduce(Numeric value, Numeric modulus)
		{
			Numeric result = Numeric.Remainder(value, modulus);
			if (result.Sign < 0)
			{
				result += modulus;
			}
			return result;
		}

		private static Numeric Inverse(Numeric value, Numeric modulus)
		{
			Numeric r0 = modulus;
			Numeric r1 = value;
			Numeric t0 = Numeric.Zero;
			Numeric t1 = Numeric.One;
			while (!r1.IsZero)
			{
				Numeric q = Numeric.Divide(r0, r1);
				Numeric r2 = r0 - q * r1;
				r0 = r1;
				r1 = r2;
				Numeric t2 = t0 - q * t1;
				t0 = t1;
				t1 = t2;
			}
			if (!r0.IsOne)
			{
				throw new ArithmeticException("BigInteger not invertible.");
			}
			return Reduce(t0, modulus);
		}

		private static Numeric Parse(string text, int radix)
		{
			if (text == null)
			{
				throw new ArgumentNullException("value");
			}
			if (radix < 2 || radix > 36)
			{
				throw new FormatException("Radix out of range");
			}
			int index = 0;
			bool negative = false;
			if (text.Length > 0 && (text[0] == '-' || text[0] == '+'))
			{
				negative = text[0] == '-';
				index = 1;
			}
			if (index >= text.Length)
			{
				throw new FormatException("Zero length BigInteger");
			}
			Numeric result = Numeric.Zero;
			for (; index < text.Length; index++)
			{
				int digit = Digits.IndexOf(char.ToLowerInvariant(text[index]));
				if (digit < 0 || digit >= radix)
				{
					throw new FormatException("Illegal digit");
				}
				result = result * radix + digit;
			}
			return negative ? -result : result;
		}

		private static byte[] NextBytes(Random random, int count)
		{
			byte[] bytes = new byte[count];
			if (random != null)
			{
				random.NextBytes(bytes);
			}
			else
			{
				RandomNumberGenerator.Fill(bytes);
			}
			return bytes;
		}

		private static Numeric RandomBits(int numBits, Random random)
		{
			if (numBits == 0)
			{
				return Numeric.Zero;
			}
			byte[] bytes = NextBytes(random, (numBits + 7) / 8);
			int excess = bytes.Length * 8 - numBits;
			bytes[0] &= (byte)(0xFF >> excess);
			return new Numeric(bytes, true, true);
		}

		private static Numeric RandomPrime(int bitLength, int certainty, Random random)
		{
			Numeric top = Numeric.One << (bitLength - 1);
			while (true)
			{
				Numeric candidate = RandomBits(bitLength, random) | top;
				if (bitLength > 2)
				{
					candidate |= Numeric.One;
				}
				if (IsProbablePrime(candidate, certainty))
				{
					return candidate;
				}
			}
		}

		private static int[] BuildSmallPrimes(int limit)
		{
			bool[] composite = new bool[limit + 1];
			int count = 0;
			for (int i = 2; i <= limit; i++)
			{
				if (!composite[i])
				{
					count++;
					for (int k = i * i; k <= limit; k += i)
					{
						composite[k] = true;
					}
				}
			}
			int[] primes = new int[count];
			count = 0;
			for (int i = 2; i <= limit; i++)
			{
				if (!composite[i])
				{
					primes[count++] = i;
				}
			}
			return primes;
		}

		private static bool IsProbablePrime(Numeric n, int certainty)
		{
			if (n < 2)
			{
				return false;
			}
			foreach (int prime in SmallPrimes)
			{
				if (n == prime)
				{
					return true;
				}
				if ((n % prime).IsZero)
				{
					return false;
				}
			}
			Numeric minusOne = n - 1;
			Numeric d = minusOne;
			int s = 0;
			while (d.IsEven)
			{
				d >>= 1;
				s++;
			}
			int rounds = Math.Max(1, Math.Min(64, (certainty + 1) / 2));
			int byteCount = n.GetByteCount(true);
			for (int round = 0; round < rounds; round++)
			{
				Numeric witness;
				do
				{
					byte[] bytes = new byte[byteCount];
					RandomNumberGenerator.Fill(bytes);
					witness = new Numeric(bytes, true, true) % minusOne;
				}
				while (witness < 2);
				Numeric value = Numeric.ModPow(witness, d, n);
				if (value.IsOne || value == minusOne)
				{
					continue;
				}
				bool passed = false;
				for (int i = 1; i < s; i++)
				{
					value = Numeric.ModPow(value, 2, n);
					if (value == minusOne)
					{
						passed = true;
						break;
					}
					if (value.IsOne)
					{
						break;
					}
				}
				if (!passed)
				{
					return false;
				}
			}
			return true;
		}
	}
}
