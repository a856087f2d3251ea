namespace Ixvazo
{
	using System;
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Ed25519 and X25519 operations. Scalars are little-endian byte strings; points are
	/// EdwardsPointExt (decoded or computed) and EdwardsScalar (verification combination).
	/// </summary>
	internal sealed partial class CurveMath
	{
		/// <summary>Order of the Ed25519 base point.</summary>
		private static readonly Numeric Ed25519Order = (Numeric.One << 252) + Numeric.Parse("27742317777372353535851937790883648493");

		/// <summary>
		/// Reduces the little-endian value of c (64 bytes, or fewer) modulo the group order and
		/// writes it back as 32 little-endian bytes, zeroing the rest of c.
		/// </summary>
		public static void ReduceScalar(byte[] c)
		{
			Numeric value = Numeric.Remainder(FromLittleEndian(c, 0, c.Length), Ed25519Order);
			byte[] reduced = ToLittleEndian(value, 32);
			Array.Clear(c, 0, c.Length);
			Array.Copy(reduced, 0, c, 0, Math.Min(32, c.Length));
		}

		/// <summary>c = e (first 32 bytes, little-endian) times the base point.</summary>
		public static void ScalarMultiplyBase(ref EdwardsPointExt c, byte[] e)
		{
			if (c == null)
			{
				c = new EdwardsPointExt();
			}
			c.Value = EdwardsMath.Ed25519MultiplyBase(FromLittleEndian(e, 0, 32));
		}

		/// <summary>Writes the 32-byte encoding of e into c[0..32).</summary>
		public static void EncodePoint(byte[] c, EdwardsPointExt e)
		{
			Array.Copy(EdwardsMath.Ed25519Encode(e.Value), 0, c, 0, 32);
		}

		/// <summary>Decodes a 32-byte point into c; false when e is not a valid encoding.</summary>
		public static bool DecodePoint(ref EdwardsPointExt c, byte[] e)
		{
			if (c == null)
			{
				c = new EdwardsPointExt();
			}
			EdwardsMath.Point point;
			if (!EdwardsMath.Ed25519Decode(e, out point))
			{
				return false;
			}
			c.Value = point;
			return true;
		}

		/// <summary>
		/// Writes S = (g + e * f) mod L, 32 bytes little-endian, at c[d..d+32); e, f and g are read
		/// as 32-byte little-endian scalars.
		/// </summary>
		public static void ComputeSignature(byte[] c, int d, byte[] e, byte[] f, byte[] g)
		{
			Numeric value = FromLittleEndian(g, 0, 32) + FromLittleEndian(e, 0, 32) * FromLittleEndian(f, 0, 32);
			byte[] result = ToLittleEndian(Numeric.Remainder(value, Ed25519Order), 32);
			Array.Copy(result, 0, c, d, 32);
		}

		/// <summary>c = g times the base point minus e times f, for the check against R.</summary>
		public static void VerifyCombination(ref EdwardsScalar c, byte[] e, EdwardsPointExt f, byte[] g)
		{
			if (c == null)
			{
				c = new EdwardsScalar();
			}
			EdwardsMath.Point sB = EdwardsMath.Ed25519MultiplyBase(FromLittleEndian(g, 0, 32));
			EdwardsMath.Point kA = EdwardsMath.Ed25519Multiply(FromLittleEndian(e, 0, 32), f.Value);
			c.Value = EdwardsMath.Ed25519Add(sB, EdwardsMath.Ed25519Negate(kA));
		}

		/// <summary>Writes the 32-byte encoding of e into c[0..32).</summary>
		public static void EncodeCombination(byte[] c, EdwardsScalar e)
		{
			Array.Copy(EdwardsMath.Ed25519Encode(e.Value), 0, c, 0, 32);
		}

		/// <summary>X25519: f = c times the point with u-coordinate e (all 32 bytes).</summary>
		public static void ComputeX25519(byte[] c, byte[] e, byte[] f)
		{
			byte[] result = EdwardsMath.X25519(c, e);
			Array.Copy(result, 0, f, 0, 32);
		}

		private static Numeric FromLittleEndian(byte[] value, int offset, int length)
		{
			byte[] bytes = new byte[length + 1];
			Array.Copy(value, offset, bytes, 0, Math.Min(length, value.Length - offset));
			return new Numeric(bytes);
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
