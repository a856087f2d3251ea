namespace Ixvazo
{
	using System;
	using System.Security.Cryptography;
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Public-key derivation for Ed25519, Ed448, X25519 and X448 (RFC 8032 and RFC 7748), on
	/// arbitrary-precision integers. Keys and coordinates are little-endian byte strings.
	/// </summary>
	internal static class EdwardsMath
	{
		private static readonly Numeric P25519 = (Numeric.One << 255) - 19;
		private static readonly Numeric P448 = (Numeric.One << 448) - (Numeric.One << 224) - 1;
		private static readonly Numeric D25519 = Mod(-121665 * Inverse(121666, P25519), P25519);
		private static readonly Numeric D448 = Mod(-39081, P448);

		private static readonly Numeric Ed448BaseY = Numeric.Parse("298819210078481492676017930443930673437544040154080242095928241372331506189835876003536878655418784733982303233503462500531545062832660");

		private static Point base25519;
		private static Point base448;

		internal struct Point
		{
			public Numeric X;
			public Numeric Y;
			public Numeric Z;
		}

		public static byte[] X25519BasePoint()
		{
			byte[] u = new byte[32];
			u[0] = 9;
			return u;
		}

		public static byte[] X448BasePoint()
		{
			byte[] u = new byte[56];
			u[0] = 5;
			return u;
		}

		/// <summary>Ed25519 public key of a 32-byte secret.</summary>
		public static byte[] Ed25519Public(byte[] secret)
		{
			if (secret == null || secret.Length != 32)
			{
				throw new PgpException(280, "Bad Ed25519 private key length.");
			}
			byte[] hash;
			using (SHA512 sha = SHA512.Create())
			{
				hash = sha.ComputeHash(secret);
			}
			byte[] scalar = new byte[32];
			Array.Copy(hash, scalar, 32);
			scalar[0] &= 248;
			scalar[31] &= 127;
			scalar[31] |= 64;
			Point point = Multiply(FromLittleEndian(scalar), Base25519(), -1, D25519, P25519);
			return Encode(point, P25519, 32);
		}

		/// <summary>Ed448 public key of a 57-byte secret.</summary>
		public static byte[] Ed448Public(byte[] secret)
		{
			if (secret == null || secret.Length != 57)
			{
				throw new PgpException(280, "Bad Ed448 private key length.");
			}
			byte[] hash = Shake256.HashData(secret, 114);
			byte[] scalar = new byte[57];
			Array.Copy(hash, scalar, 57);
			scalar[0] &= 252;
			scalar[55] |= 128;
			scalar[56] = 0;
			Point point = Multiply(FromLittleEndian(scalar), Base448(), 1, D448, P448);
			return Encode(point, P448, 57);
		}

		/// <summary>Affine coordinates of scalar times the Ed448 base point.</summary>
		public static void Ed448MultiplyBase(Numeric scalar, out Numeric x, out Numeric y)
		{
			Point point = Multiply(scalar, Base448(), 1, D448, P448);
			Numeric inverse = Inverse(point.Z, P448);
			x = point.X * inverse % P448;
			y = point.Y * inverse % P448;
		}

		/// <summary>Scalar times the Ed25519 base point.</summary>
		internal static Point Ed25519MultiplyBase(Numeric scalar)
		{
			return Multiply(scalar, Base25519(), -1, D25519, P25519);
		}

		/// <summary>Scalar times an Ed25519 point.</summary>
		internal static Point Ed25519Multiply(Numeric scalar, Point point)
		{
			return Multiply(scalar, point, -1, D25519, P25519);
		}

		/// <summary>Sum of two Ed25519 points.</summary>
		internal static Point Ed25519Add(Point left, Point right)
		{
			return Add(left, right, -1, D25519, P25519);
		}

		/// <summary>Negated Ed25519 point.</summary>
		internal static Point Ed25519Negate(Point point)
		{
			Point result = point;
			result.X = Mod(-point.X, P25519);
			return result;
		}

		/// <summary>32-byte encoding of an Ed25519 point.</summary>
		internal static byte[] Ed25519Encode(Point point)
		{
			return Encode(point, P25519, 32);
		}

		/// <summary>Decodes a 32-byte Ed25519 point; false when it is not a valid encoding.</summary>
		internal static bool Ed25519Decode(byte[] data, out Point point)
		{
			point = new Point { X = Numeric.Zero, Y = Numeric.One, Z = Numeric.One };
			if (data == null || data.Length < 32)
			{
				return false;
			}
			byte[] bytes = new byte[32];
			Array.Copy(data, bytes, 32);
			int sign = bytes[31] >> 7;
			bytes[31] &= 0x7F;
			Numeric y = FromLittleEndian(bytes);
			if (y >= P25519)
			{
				return false;
			}
			Numeric y2 = y * y % P25519;
			Numeric x2 = Mod(y2 - 1, P25519) * Inverse(Mod(D25519 * y2 + 1, P25519), P25519) % P25519;
			Numeric x = Numeric.ModPow(x2, (P25519 + 3) / 8, P25519);
			if (x * x % P25519 != x2)
			{
				x = x * Numeric.ModPow(2, (P25519 - 1) / 4, P25519) % P25519;
			}
			if (x * x % P25519 != x2)
			{
				return false;
			}
			if (x.IsZero && sign == 1)
			{
				return false;
			}
			if ((x.IsEven ? 0 : 1) != sign)
			{
				x = P25519 - x;
			}
			point = new Point { X = x, Y = y, Z = Numeric.One };
			return true;
		}

		/// <summary>X25519 function: scalar times the point with u-coordinate u.</summary>
		public static byte[] X25519(byte[] scalar, byte[] u)
		{
			if (scalar == null || scalar.Length != 32 || u == null || u.Length != 32)
			{
				throw new PgpException(280, "Bad X25519 key length.");
			}
			byte[] k = (byte[])scalar.Clone();
			k[0] &= 248;
			k[31] &= 127;
			k[31] |= 64;
			byte[] uCopy = (byte[])u.Clone();
			uCopy[31] &= 127;
			Numeric result = Ladder(FromLittleEndian(k), Mod(FromLittleEndian(uCopy), P25519), 255, 121665, P25519);
			return ToLittleEndian(result, 32);
		}

		/// <summary>X448 function: scalar times the point with u-coordinate u.</summary>
		public static byte[] X448(byte[] scalar, byte[] u)
		{
			if (scalar == null || scalar.Length != 56 || u == null || u.Length != 56)
			{
				throw new PgpException(280, "Bad X448 key length.");
			}
			byte[] k = (byte[])scalar.Clone();
			k[0] &= 252;
			k[55] |= 128;
			Numeric result = Ladder(FromLittleEndian(k), Mod(FromLittleEndian(u), P448), 448, 39081, P448);
			return ToLittleEndian(result, 56);
		}

		private static Point Base25519()
		{
			if (base25519.Z.IsZero)
			{
				Numeric y = Mod(4 * Inverse(5, P25519), P25519);
				base25519 = new Point { X = RecoverX(y, -1, D25519, P25519), Y = y, Z = Numeric.One };
			}
			return base25519;
		}

		private static Point Base448()
		{
			if (base448.Z.IsZero)
			{
				base448 = new Point { X = RecoverX(Ed448BaseY, 1, D448, P448), Y = Ed448BaseY, Z = Numeric.One };
			}
			return base448;
		}

		/// <summary>Even x with a*x^2 + y^2 = 1 + d*x^2*y^2.</summary>
		private static Numeric RecoverX(Numeric y, int a, Numeric d, Numeric p)
		{
			Numeric y2 = y * y % p;
			Numeric numerator = Mod(1 - y2, p);
			Numeric denominator = Mod(a - d * y2, p);
			Numeric x2 = numerator * Inverse(denominator, p) % p;
			Numeric x;
			if (p % 4 == 3)
			{
				x = Numeric.ModPow(x2, (p + 1) / 4, p);
			}
			else
			{
				x = Numeric.ModPow(x2, (p + 3) / 8, p);
				if (x * x % p != x2)
				{
					x = x * Numeric.ModPow(2, (p - 1) / 4, p) % p;
				}
			}
			if (x * x % p != x2)
			{
				throw new PgpException(280, "Point is not on the curve.");
			}
			return x.IsEven ? x : p - x;
		}

		/// <summary>Unified projective addition on a*x^2 + y^2 = 1 + d*x^2*y^2.</summary>
		private static Point Add(Point left, Point right, int a, Numeric d, Numeric p)
		{
			Numeric za = left.Z * right.Z % p;
			Numeric zb = za * za % p;
			Numeric c = left.X * right.X % p;
			Numeric dd = left.Y * right.Y % p;
			Numeric e = d * c % p * dd % p;
			Numeric f = Mod(zb - e, p);
			Numeric g = (zb + e) % p;
			Numeric cross = Mod((left.X + left.Y) * (right.X + right.Y) - c - dd, p);
			Point result;
			result.X = za * f % p * cross % p;
			result.Y = za * g % p * Mod(dd - a * c, p) % p;
			result.Z = f * g % p;
			return result;
		}

		private static Point Multiply(Numeric scalar, Point point, int a, Numeric d, Numeric p)
		{
			Point result = new Point { X = Numeric.Zero, Y = Numeric.One, Z = Numeric.One };
			for (long bit = scalar.GetBitLength() - 1; bit >= 0; bit--)
			{
				result = Add(result, result, a, d, p);
				if (!((scalar >> (int)bit) & Numeric.One).IsZero)
				{
					result = Add(result, point, a, d, p);
				}
			}
			return result;
		}

		private static byte[] Encode(Point point, Numeric p, int size)
		{
			Numeric inverse = Inverse(point.Z, p);
			Numeric x = point.X * inverse % p;
			Numeric y = point.Y * inverse % p;
			byte[] result = ToLittleEndian(y, size);
			if (!x.IsEven)
			{
				result[size - 1] |= 0x80;
			}
			return result;
		}

		private static Numeric Ladder(Numeric k, Numeric u, int bits, int a24, Numeric p)
		{
			Numeric x1 = u;
			Numeric x2 = Numeric.One;
			Numeric z2 = Numeric.Zero;
			Numeric x3 = u;
			Numeric z3 = Numeric.One;
			int swap = 0;
			for (int t = bits - 1; t >= 0; t--)
			{
				int bit = ((k >> t) & Numeric.One).IsZero ? 0 : 1;
				swap ^= bit;
				if (swap != 0)
				{
					Numeric temp = x2;
					x2 = x3;
					x3 = temp;
					temp = z2;
					z2 = z3;
					z3 = temp;
				}
				swap = bit;
				Numeric aa = (x2 + z2) % p;
				Numeric a2 = aa * aa % p;
				Numeric bb = Mod(x2 - z2, p);
				Numeric b2 = bb * bb % p;
				Numeric e = Mod(a2 - b2, p);
				Numeric c = (x3 + z3) % p;
				Numeric dd = Mod(x3 - z3, p);
				Numeric da = dd * aa % p;
				Numeric cb = c * bb % p;
				Numeric sum = (da + cb) % p;
				Numeric difference = Mod(da - cb, p);
				x3 = sum * sum % p;
				z3 = x1 * (difference * difference % p) % p;
				x2 = a2 * b2 % p;
				z2 = e * ((a2 + a24 * e) % p) % p;
			}
			if (swap != 0)
			{
				x2 = x3;
				z2 = z3;
			}
			return x2 * Numeric.ModPow(z2, p - 2, p) % p;
		}

		private static Numeric Mod(Numeric value, Numeric modulus)
		{
			Numeric result = Numeric.Remainder(value, modulus);
			return result.Sign < 0 ? result + modulus : result;
		}

		private static Numeric Inverse(Numeric value, Numeric p)
		{
			return Numeric.ModPow(Mod(value, p), p - 2, p);
		}

		private static Numeric FromLittleEndian(byte[] value)
		{
			return new Numeric(value, true, false);
		}

		private static byte[] ToLittleEndian(Numeric value, int size)
		{
			byte[] bytes = value.IsZero ? new byte[0] : value.ToByteArray(true, false);
			byte[] result = new byte[size];
			Array.Copy(bytes, result, Math.Min(size, bytes.Length));
			return result;
		}
	}
}
