/*
 * Implements arithmetic on 448-bit field elements, each held as sixteen 28-bit limbs, together
 * with point formulas, byte encodings and scalar multiplication built on that arithmetic. All
 * exponentiation goes through two fixed chains, PowInverse and PowSquareRoot, and decoding,
 * encoding, sign tests, ratios and coordinate conversions all call into them. A field element is
 * stored as 56 little-endian bytes, seven bytes per pair of limbs. Points add a 57th byte whose
 * top bit is the parity of x. DeriveSecret runs a fixed-base path when the peer input is the
 * encoding of 5 and LadderMultiply for any other input, and most point routines overwrite their
 * output's fields in place, reusing them as scratch.
 */
using System;

using uint_32 = System.UInt32;
using uint_64 = System.UInt64;
using int_32 = System.Int32;

namespace Ixvazo {

internal sealed partial class CurveMath {

/// <summary>
/// Raises e to the power 2^446 − 2^222 − 1 through a fixed chain of squarings and multiplications.
/// Tracing the exponents gives 2^6−1 in _3, then 2^9−1 in _3, 2^18−1 in _2, 2^37−1 in _5, 2^74−1
/// and then 2^111−1 in _2, and 2^222−1 in _5. The final product adds (2^223−1)·2^223 to that. c is
/// written only in the last step, so the same element may be passed as both c and e.
/// </summary>
public static void PowInverse(
	ref EdFieldVector c,
	EdFieldVector 	   e)
{
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _15 = new EdFieldVector();
	EdFieldVector _30 = new EdFieldVector();

	Square(ref _2, e);
	Multiply(ref _5, e, _2);
	Square(ref _2, _5);
	Multiply(ref _5, e, _2);
	Square(ref _15, _5);
	Square(ref _30, _15);
	Square(ref _2, _30);
	Multiply(ref _3, _5, _2);
	Square(ref _15, _3);
	Square(ref _30, _15);
	Square(ref _2, _30);
	Multiply(ref _3, _5, _2);
	Square(ref _5, _3);
	// Each pass of these loops squares twice. Across the chain the loops add 8, 18, 36, 36, 110
	// and 222 squarings, and the sequence of operations does not depend on the value of e.
	int i = 0;
	for (; i <= 3; i++)
	{
		Square(ref _30, _5);
		Square(ref _5, _30);
	}
	Multiply(ref _2, _5, _3);
	Square(ref _3, _2);
	Multiply(ref _15, e, _3);
	i = 0;
	for (; i <= 8; i++)
	{
		Square(ref _30, _15);
		Square(ref _15, _30);
	}
	Multiply(ref _5, _2, _15);
	Square(ref _3, _5);
	i = 0;
	for (; i <= 17; i++)
	{
		Square(ref _30, _3);
		Square(ref _3, _30);
	}
	Multiply(ref _2, _5, _3);
	Square(ref _3, _2);
	i = 0;
	for (; i <= 17; i++)
	{
		Square(ref _30, _3);
		Square(ref _3, _30);
	}
	Multiply(ref _2, _5, _3);
	Square(ref _3, _2);
	i = 0;
	for (; i <= 54; i++)
	{
		Square(ref _30, _3);
		Square(ref _3, _30);
	}
	Multiply(ref _5, _2, _3);
	Square(ref _3, _5);
	Multiply(ref _2, _3, e);
	Square(ref _3, _2);
	i = 0;
	for (; i <= 110; i++)
	{
		Square(ref _30, _3);
		Square(ref _3, _30);
	}
	Multiply(ref c, _5, _3);
}

/// <summary>
/// Runs the same chain as PowInverse on e² and then squares the result and multiplies by e. That
/// gives e^(4·(2^446 − 2^222 − 1) + 1), which is e^(2^448 − 2^224 − 3). c is written only by the
/// final copy, so callers such as LadderMultiply pass one element as both arguments.
/// </summary>
public static void PowSquareRoot(
	ref EdFieldVector c,
	EdFieldVector 	   e)
{
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _6 = new EdFieldVector();
	EdFieldVector _15 = new EdFieldVector();
	EdFieldVector _30 = new EdFieldVector();
	EdFieldVector _60 = new EdFieldVector();

	Square(ref _2, e);
	Square(ref _30, _2);
	Multiply(ref _15, _2, _30);
	Square(ref _30, _15);
	Multiply(ref _15, _2, _30);
	Square(ref _30, _15);
	Square(ref _60, _30);
	Square(ref _30, _60);
	Multiply(ref _6, _15, _30);
	Square(ref _30, _6);
	Square(ref _60, _30);
	Square(ref _30, _60);
	Multiply(ref _6, _15, _30);
	Square(ref _30, _6);
	int i = 0;
	for (; i <= 3; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _15, _6, _30);
	Square(ref _30, _15);
	// Every exponent in this chain is double the matching exponent in PowInverse. So where
	// PowInverse multiplies by e, this chain multiplies by _2, which holds e², here and once more
	// near the end.
	Multiply(ref _6, _2, _30);
	CopyElement(ref _30, _6);
	i = 0;
	for (; i <= 8; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _6, _15, _30);
	Square(ref _30, _6);
	i = 0;
	for (; i <= 17; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _15, _6, _30);
	Square(ref _30, _15);
	i = 0;
	for (; i <= 17; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _15, _6, _30);
	Square(ref _30, _15);
	i = 0;
	for (; i <= 54; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _6, _15, _30);
	Square(ref _30, _6);
	Multiply(ref _15, _2, _30);
	Square(ref _30, _15);
	i = 0;
	for (; i <= 110; i++)
	{
		Square(ref _60, _30);
		Square(ref _30, _60);
	}
	Multiply(ref _3, _6, _30);
	Square(ref _2, _3);
	Multiply(ref _3, _2, e);
	CopyElement(ref c, _3);
}

/// <summary>
/// Unpacks 56 little-endian bytes into the sixteen limbs. It then reports whether the 448-bit value
/// is below 2^448 − 2^224 − 1.
/// </summary>
public static bool TryDecodeElement(
	ref EdFieldVector		  c,
	byte[]		  e)
{
	// Input shorter than 56 bytes throws instead of returning false. Any bytes after index 55 are
	// ignored.
	if (e.Length < 56)
	{
		throw new CryptoException2(BadLengthMessage);
	}

	// Each group of seven bytes becomes a 56-bit value. Its low 28 bits go to the even limb and
	// its high 28 bits to the odd limb, so every limb is below 2^28.
	uint_64 src = (uint)e[0] & 0xFF;
	src |= ((uint)e[1] & 0xFF) << 8;
	src |= ((uint)e[2] & 0xFF) << 16;
	src |= ((uint)e[3] & 0xFF) << 24;
	src |= ((ulong)e[4] & 0xFF) << 32;
	src |= ((ulong)e[5] & 0xFF) << 40;
	src |= ((ulong)e[6] & 0xFF) << 48;

	c.Limb0 = (uint_32)(src & 0xFFFFFFF);
	c.Limb1 = (uint_32)(src >> 28);

	src = (uint)e[7];
	src |= ((uint)e[8] & 0xFF) << 8;
	src |= ((uint)e[9] & 0xFF) << 16;
	src |= ((uint)e[10] & 0xFF) << 24;
	src |= ((ulong)e[11] & 0xFF) << 32;
	src |= ((ulong)e[12] & 0xFF) << 40;
	src |= ((ulong)e[13] & 0xFF) << 48;

	c.Limb2 = (uint_32)(src & 0xFFFFFFF);
	c.Limb3 = (uint_32)(src >> 28);

	src = (uint)e[14];
	src |= ((uint)e[15] & 0xFF) << 8;
	src |= ((uint)e[16] & 0xFF) << 16;
	src |= ((uint)e[17] & 0xFF) << 24;
	src |= ((ulong)e[18] & 0xFF) << 32;
	src |= ((ulong)e[19] & 0xFF) << 40;
	src |= ((ulong)e[20] & 0xFF) << 48;

	c.Limb4 = (uint_32)(src & 0xFFFFFFF);
	c.Limb5 = (uint_32)(src >> 28);

	src = (uint)e[21];
	src |= ((uint)e[22] & 0xFF) << 8;
	src |= ((uint)e[23] & 0xFF) << 16;
	src |= ((uint)e[24] & 0xFF) << 24;
	src |= ((ulong)e[25] & 0xFF) << 32;
	src |= ((ulong)e[26] & 0xFF) << 40;
	src |= ((ulong)e[27] & 0xFF) << 48;

	c.Limb6 = (uint_32)(src & 0xFFFFFFF);
	c.Limb7 = (uint_32)(src >> 28);

	src = (uint)e[28];
	src |= ((uint)e[29] & 0xFF) << 8;
	src |= ((uint)e[30] & 0xFF) << 16;
	src |= ((uint)e[31] & 0xFF) << 24;
	src |= ((ulong)e[32] & 0xFF) << 32;
	src |= ((ulong)e[33] & 0xFF) << 40;
	src |= ((ulong)e[34] & 0xFF) << 48;

	c.Limb8 = (uint_32)(src & 0xFFFFFFF);
	c.Limb9 = (uint_32)(src >> 28);

	src = (uint)e[35];
	src |= ((uint)e[36] & 0xFF) << 8;
	src |= ((uint)e[37] & 0xFF) << 16;
	src |= ((uint)e[38] & 0xFF) << 24;
	src |= ((ulong)e[39] & 0xFF) << 32;
	src |= ((ulong)e[40] & 0xFF) << 40;
	src |= ((ulong)e[41] & 0xFF) << 48;

	c.Limb10 = (uint_32)(src & 0xFFFFFFF);
	c.Limb11 = (uint_32)(src >> 28);

	src = (uint)e[42];
	src |= ((uint)e[43] & 0xFF) << 8;
	src |= ((uint)e[44] & 0xFF) << 16;
	src |= ((uint)e[45] & 0xFF) << 24;
	src |= ((ulong)e[46] & 0xFF) << 32;
	src |= ((ulong)e[47] & 0xFF) << 40;
	src |= ((ulong)e[48] & 0xFF) << 48;

	c.Limb12 = (uint_32)(src & 0xFFFFFFF);
	c.Limb13 = (uint_32)(src >> 28);

	src = (uint)e[49];
	src |= ((uint)e[50] & 0xFF) << 8;
	src |= ((uint)e[51] & 0xFF) << 16;
	src |= ((uint)e[52] & 0xFF) << 24;
	src |= ((ulong)e[53] & 0xFF) << 32;
	src |= ((ulong)e[54] & 0xFF) << 40;
	src |= ((ulong)e[55] & 0xFF) << 48;

	c.Limb14 = (uint_32)(src & 0xFFFFFFF);
	c.Limb15 = (uint_32)(src >> 28);

	// i ends as 0x0FFFFFFF only when limbs 9–15 are all 0x0FFFFFFF and one of two cases holds:
	// limb 8 is 0x0FFFFFFF, or limb 8 is 0x0FFFFFFE, so that limb 8 + 1 is 0x0FFFFFFF, and limbs
	// 0–7 are all 0x0FFFFFFF. Those are exactly the values from 2^448 − 2^224 − 1 upward. c is
	// filled before this test, so the decoded limbs remain in c even when false is returned.
	int i = -1;
	if ((c.Limb8 ^ 0xFFFFFFF) != 0)
	{
		i &= (int)c.Limb0;
		i &= (int)c.Limb1;
		i &= (int)c.Limb2;
		i &= (int)c.Limb3;
		i &= (int)c.Limb4;
		i &= (int)c.Limb5;
		i &= (int)c.Limb6;
		i &= (int)c.Limb7;
		i &= (((int)(c.Limb8)) + 1);
	}
	i &= (int)c.Limb9;
	i &= (int)c.Limb10;
	i &= (int)c.Limb11;
	i &= (int)c.Limb12;
	i &= (int)c.Limb13;
	i &= (int)c.Limb14;
	i &= (int)c.Limb15;

	return (i ^ (0x0FFFFFFF)) != 0;
}

/// <summary>
/// Writes the low 56 bits of e little-endian into c[f] through c[f+6]. If e has any higher bit set
/// it throws, and the seven bytes have already been written by then. For example, e = 2^56 writes
/// seven zero bytes and then throws.
/// </summary>
public static void WriteSevenBytes(
	byte[] 		  c,
	uint_64		  e,
	int			  f)
{
	for (int i = 0; i <= 6; i++)
	{
		c[f + i] = (byte)(e & 0xFF);
		e >>= 8;
	}
	if (e != 0)
	{
		throw new CryptoException2(OutOfRangeMessage);
	}
}

public static void EncodeElement(
	byte[] 		  c,
	EdFieldVector 		  	  e)
{
	EdFieldVector x = new EdFieldVector();

	if (c.Length < 56)
	{
		throw new CryptoException2(BadLengthMessage);
	}
	// Reduce works on this copy, so the caller's element is left unchanged.
	CopyElement(ref x, e);

	Reduce(ref x);

	/* Write to the bytes array */
	ulong dest =
		x.Limb0 + (((ulong)(x.Limb1)) << 28);
	// Each limb pair is recombined as low + high·2^28. If a limb is 2^28 or more after Reduce, the
	// excess carries into the higher bits of the pair. WriteSevenBytes throws only when the pair
	// as a whole no longer fits in 56 bits.
	WriteSevenBytes(c, dest, 0);
	dest = x.Limb2 + (((ulong)(x.Limb3)) << 28);
	WriteSevenBytes(c,dest, 7);
	dest = x.Limb4 + (((ulong)(x.Limb5)) << 28);
	WriteSevenBytes(c,dest, 14);
	dest = x.Limb6 + (((ulong)(x.Limb7)) << 28);
	WriteSevenBytes(c,dest, 21);
	dest = x.Limb8 + (((ulong)(x.Limb9)) << 28);
	WriteSevenBytes(c,dest, 28);
	dest = x.Limb10 + (((ulong)(x.Limb11)) << 28);
	WriteSevenBytes(c,dest, 35);
	dest = x.Limb12 + (((ulong)(x.Limb13)) << 28);
	WriteSevenBytes(c,dest, 42);
	dest = x.Limb14 + (((ulong)(x.Limb15)) << 28);
	WriteSevenBytes(c,dest, 49);
}

/// <summary>
/// Returns the parity of the reduced 56-byte encoding, which is bit 0 of byte 0. It builds a new
/// buffer on every call.
/// </summary>
public static int GetSignBit(
	EdFieldVector			  c)
{
	byte[] e = new byte[56];

	EncodeElement(e, c);

	return e[0] & 1;
}
 
/// <summary>
/// When f ≥ 2, replaces each c[i] with P^k times the product of all e except e[i], where P is the
/// product of e[0..f−1] and k = 2^448 − 2^224 − 3. For f = 2 the steps are: c[1] = e0, c[0] =
/// (e0·e1)^k, then c[1] = e0·(e0·e1)^k and c[0] = (e0·e1)^k·e1. c and e must each hold at least f
/// elements.
/// </summary>
public static void ReduceBatch(
	ref EdFieldVector[]	  c,
	EdFieldVector[]		  e,
	int			  f)
{
	EdFieldVector _1 = new EdFieldVector();

	// f = 0 leaves c untouched, and f = 1 only raises e[0] to the power k.
	if (f == 0)
	{
		return;
	}

	if (f == 1)
	{
		PowSquareRoot(ref c[0], e[0]);
		return;
	}
	// Builds prefix products so that c[i] = e[0]·…·e[i−1] for i from 1 to f−1. c[0] then takes the
	// full product P.
	CopyElement(ref c[1], e[0]);
	int i = 1;
	for (; i <= f - 2; i++)
	{
		Multiply(ref c[i + 1], c[i], e[i]);
	}
	Multiply(ref c[0], c[f - 1], e[f - 1]);
	PowSquareRoot(ref _1, c[0]);
	CopyElement(ref c[0], _1);
	// Walks backwards and multiplies each prefix by the running value in c[0]. That running value
	// starts at P^k and gains one more factor e[i] per step.
	i = f - 1;
	for (; i >= 1; i--)
	{
		Multiply(ref _1, c[i], c[0]);
		CopyElement(ref c[i], _1);
		Multiply(ref _1, c[0], e[i]);
		CopyElement(ref c[0], _1);
	}
}

/// <summary>
/// Takes a 56-byte scalar c and a 56-byte coordinate e and writes a 56-byte result to f. The result
/// is computed by a 448-step ladder over the bits of a clamped copy of the scalar.
/// </summary>
public static void LadderMultiply(
	byte[] 		  c,
	byte[]		  e,
	byte[]		  f)
{
	int i, j, k;
	byte[] scalar = new byte[56];
	byte t;

	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _7 = new EdFieldVector();
	EdFieldVector _u = new EdFieldVector();
	EdFieldVector V = new EdFieldVector();
	EdFieldVector _35 = new EdFieldVector();
	EdFieldVector _45 = new EdFieldVector();
	EdFieldVector _59 = new EdFieldVector();

	// All three buffers must be exactly 56 bytes long, not merely at least 56.
	if (c.Length != 56 || e.Length != 56 || f.Length != 56)
	{
		throw new CryptoException2(BadLengthMessage);
	}
	for (i = 0; i <= 55; i++)
	{
		scalar[i] = c[i];
	}

	// Clamping clears bits 0 and 1 and sets bit 447, which is the top bit of byte 55. The caller's
	// c is not modified.
	scalar[0] = (byte)(scalar[0] & 0xFC);
	scalar[55] = (byte)(scalar[55] | 0x80);

	TryDecodeElement(ref _1, e);
	// Initial ladder state: (_7, V) = (1, 0) and (_u, _35) = (u, 1), where _1 keeps the decoded u
	// for the whole loop.
	SetOne(_7);
	SetZero(V);
	CopyElement(ref _u, _1);
	SetOne(_35);

	k = 0;
	for (i = 447; i >= 0; i--)
	{
		// Reads scalar bit i. For i = 447 this is scalar[55] >> 7, which is always 1 after
		// clamping. For i = 0 it is scalar[0] & 1, which is always 0.
		j = (scalar[i / 8] & 0xFF) >> (i % 8);
		j &= 1;

		// The swap flag is the current bit XOR the previous bit, so the two pairs trade places
		// only when consecutive bits differ. Storing j in k carries this bit forward to the next
		// pass.
		k ^= j;
		ConditionalSwap(ref _7, ref _u, k);
		ConditionalSwap(ref V, ref _35, k);
		k = j;

		// One ladder step. _45 and _59 hold the sum and difference of _7 and V, the cross terms
		// are combined with _u and _35, and the result is scaled by the decoded u in _1 and by the
		// constant 39081. Every step runs the same operations whatever the bit.
		Add(ref _45, _7, V);
		Subtract(ref _59, _7, V);
		Subtract(ref V, _u, _35);
		Multiply(ref _7, _45, V);
		Add(ref V, _35, _u);
		Multiply(ref _u, _59, V);
		Subtract(ref _35, _7, _u);
		Square(ref V, _35);
		Multiply(ref _35, _1, V);
		Add(ref V, _7, _u);
		Square(ref _u, V);
		Square(ref V, _45);
		Square(ref _45, _59);
		Multiply(ref _7, V, _45);
		Subtract(ref _59, V, _45);
		MultiplySmall(ref _45, _59, 39081);
		Add(ref _45, _45, V);
		Multiply(ref V, _59, _45);
	}

	// After the loop k holds bit 0, which clamping forced to 0, so these swaps receive k = 0.
	ConditionalSwap(ref _7, ref _u, k);
	ConditionalSwap(ref V, ref _35, k);
	// Replaces V with V^(2^448 − 2^224 − 3) and multiplies it by _7 to form the output element.
	PowSquareRoot(ref V, V);
	Multiply(ref _1, _7, V);
	EncodeElement(f, _1);
	// ORs every output byte together. An all-zero result throws, but f has already been written
	// when that happens.
	t = 0;
	for (i=0;i<=55;i++){
		t |= f[i];
	}
	if (t == 0){
		throw new CryptoException2(ZeroSecretMessage);
	}
}

/// <summary>
/// Computes a 56-byte shared value into f from scalar c and peer input e. All three buffers must be
/// exactly 56 bytes.
/// </summary>
public static void DeriveSecret(
	byte[] 		  c,
	byte[] 		  e,
	byte[] 		  f)
{
	Ed448Field u = new Ed448Field();
	int i;
	byte b;
	bool p;

	EdFieldVector U = new EdFieldVector();
	EdFieldVector V = new EdFieldVector();
	EdFieldVector _35 = new EdFieldVector();

	if (c.Length != 56 || e.Length != 56 || f.Length != 56)
	{
		throw new CryptoException2(BadLengthMessage);
	}

	// p stays true only when e[0] is 5 and bytes 1–55 are all zero, which is the little-endian
	// encoding of the value 5.
	p = true;
	if (e[0] == 0x05)
	{
		b = 0;
		for (i = 1; i <= 55; i++)
		{
			b |= e[i];
		}
		if (b != 0)
		{
			p = false;
		}
	}
	else p = false;

	if (p)
	{
		byte[] aa = new byte[56];
		uint_32[] b_0 = new uint_32[14];
		System.Array.Copy(c, 0, aa, 0, aa.Length);

		// Applies the same clamping as LadderMultiply to a copy of the scalar, which is then
		// unpacked into fourteen 32-bit words.
		aa[0] = (byte)(aa[0] & 0xFC);
		aa[55] = (byte)(aa[55] | 0x80);

		DecodeScalar(ref b_0, aa);
		ScalarMultiplyBaseExtended(u, b_0);

		// Writes u.Y² · (u.X²)^(2^448 − 2^224 − 3) in the same 56-byte form.
		Square(ref U, u.Y);
		Square(ref V, u.X);
		PowSquareRoot(ref _35, V);
		Multiply(ref V, U, _35);
		EncodeElement(f, V);
	}
	else
	{
		LadderMultiply(c, e, f);
	}
}

public static void AssignAffinePoint(
	ref Ed448AffinePoint		d,
	Ed448AffinePoint			n)
{
	CopyElement(ref d.X, n.X);
	CopyElement(ref d.Y, n.Y);
}

public static void AssignExtendedPoint(
	ref Ed448Field		d,
	Ed448Field			n)
{
	CopyElement(ref d.X, n.X);
	CopyElement(ref d.Y, n.Y);
	CopyElement(ref d.Z, n.Z);
	CopyElement(ref d.T1, n.T1);
	CopyElement(ref d.T2, n.T2);
}

public static void AssignProjectivePoint(
	ref Ed448Point		d,
	Ed448Point			n)
{
	CopyElement(ref d.X, n.X);
	CopyElement(ref d.Y, n.Y);
	CopyElement(ref d.Z, n.Z);
	CopyElement(ref d.Ta, n.Ta);
	CopyElement(ref d.Tb, n.Tb);
}

public static void AssignTriplePoint(
	ref TriplePoint		d,
	TriplePoint			n)
{
	CopyElement(ref d.l, n.l);
	CopyElement(ref d.q, n.q);
	CopyElement(ref d.y, n.y);
}

/// <summary>
/// A buffered point is a triple plus a TwoZ factor, and the triple is copied through
/// AssignTriplePoint.
/// </summary>
public static void AssignBufferedPoint(
	ref Ed448Scalar		d,
	Ed448Scalar			n)
{
	AssignTriplePoint(ref d.Triple, n.Triple);
	CopyElement(ref d.TwoZ, n.TwoZ);
}

/// <summary>
/// Sets the affine point to x = 0, y = 1.
/// </summary>
public static void ResetAffinePoint(
	Ed448AffinePoint			d)
{
	SetZero(d.X);
	SetOne(d.Y);
}

/// <summary>
/// Sets x = 0, y = 1 with Z = 1. Because X and T1 are both zero, X·Y = Z·T1·T2 holds.
/// </summary>
public static void ResetExtendedPoint(
	Ed448Field			d)
{
	SetZero(d.X);
	SetOne(d.Y);
	SetOne(d.Z);
	SetZero(d.T1);
	SetZero(d.T2);
}

public static void ResetProjectivePoint(
	Ed448Point			d)
{
	SetZero(d.X);
	SetOne(d.Y);
	SetOne(d.Z);
	SetZero(d.Ta);
	SetZero(d.Tb);
}

public static void ResetTriplePoint(
	TriplePoint			d)
{
	SetZero(d.l);
	SetZero(d.q);
	SetZero(d.y);
}

public static void ResetBufferedPoint(
	Ed448Scalar			d)
{
	ResetTriplePoint(d.Triple);
	SetZero(d.TwoZ);
}

/// <summary>
/// With Z = 1 and T1, T2 set to x and y, X·Y = Z·T1·T2 holds. The doubling routines keep that
/// relation.
/// </summary>
public static void LoadExtendedFromAffine(
	ref Ed448Field		R,
	Ed448AffinePoint			N)
{
	CopyElement(ref R.X, N.X);
	CopyElement(ref R.Y, N.Y);
	SetOne(R.Z);
	CopyElement(ref R.T1, N.X);
	CopyElement(ref R.T2, N.Y);
}

public static void LoadProjectiveFromPrecomputed(
	ref Ed448Point		R,
	Ed448PrecomputedPoint			N)
{
	CopyElement(ref R.X, N.X);
	CopyElement(ref R.Y, N.Y);
	SetOne(R.Z);
	CopyElement(ref R.Ta, N.X);
	CopyElement(ref R.Tb, N.Y);
}

/// <summary>
/// Scales X and Y by Z^(2^448 − 2^224 − 3) and writes the scaled y to bytes 0–55. Byte 56 holds the
/// parity of the scaled x in bit 7, and its other seven bits are zero.
/// </summary>
public static void EncodeExtendedPoint(
	byte[] 		  c,
	Ed448Field			  e)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	if (c.Length < 57)
	{
		throw new CryptoException2(BadLengthMessage);
	}
	PowSquareRoot(ref _3, e.Z);

	Multiply(ref _1, e.X, _3);
	Multiply(ref _2, e.Y, _3);
	EncodeElement(c, _2);
	c[56] = (byte)((GetSignBit(_1) << 7) & 0xFF); 
}

/// <summary>
/// Rebuilds a point from its y value and the x-parity bit in the top bit of byte 56. The other
/// seven bits of byte 56 are ignored.
/// </summary>
public static bool TryDecodePoint(
	ref Ed448Field		c,
	byte[] 		  e)
{
	if (e.Length < 57)
	{
		throw new CryptoException2(BadLengthMessage);
	}
	// An out-of-range y returns false, but c.Y has already been overwritten.
	if (!TryDecodeElement(ref c.Y, e))
	{
		return false;
	}

	// Forms y² − 1 in T1 and −(39081·y² + 1) in T2. T2 is then raised to 2^448 − 2^224 − 3, and Z
	// takes their product.
	Square(ref c.T1, c.Y);
	MultiplySmall(ref c.T2, c.T1, 39081);
	AddWord(ref c.T2, 1);
	Negate(ref c.T2, c.T2);
	SubtractWord(ref c.T1, 1);
	PowSquareRoot(ref c.T2, c.T2);
	Multiply(ref c.Z, c.T1, c.T2);
	// A zero result from GetSignOfElement rejects the encoding. By this point every field of c
	// except X has been overwritten.
	if (GetSignOfElement(c.Z) == 0)
	{
		return false;
	}
	// X becomes Z^(2^446 − 2^222), because PowInverse's exponent is one less than that and the
	// result is multiplied by Z once more.
	PowInverse(ref c.T1, c.Z);
	Multiply(ref c.X, c.Z, c.T1);
	// X is negated when its encoded parity differs from the parity bit stored in byte 56.
	if (GetSignBit(c.X) != ((e[56] & 0xFF) >> 7))
	{
		Negate(ref c.X, c.X);
	}
	
	// Returns the point with Z = 1, T1 = x and T2 = y.
	SetOne(c.Z);
	CopyElement(ref c.T1, c.X);
	CopyElement(ref c.T2, c.Y);

	return true;
}

/// <summary>
/// Adds a triple (l, q, y) into d. With A = l·(Y−X), B = q·(X+Y) and C = y·Ta·Tb, the result is Ta
/// = B−A, Tb = A+B, X = (Z−C)(B−A), Y = (Z+C)(A+B) and Z = (Z+C)(Z−C). Since X·Y = Z·Ta·Tb on
/// output, the result can be fed straight into another addition.
/// </summary>
public static void AddTriplePointA(
	ref Ed448Point d,
	TriplePoint			n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	Subtract(ref _2, d.Y, d.X);

	Multiply(ref _1, n.l, _2);

	Add(ref _2, d.X, d.Y);
	Multiply(ref d.Y, n.q, _2);

	Multiply(ref _2, d.Tb, d.Ta);

	Multiply(ref d.X, n.y, _2);

	Add(ref d.Tb, _1, d.Y);
	Subtract(ref d.Ta, d.Y, _1);

	Subtract(ref d.Y, d.Z, d.X);
	Add(ref _1, d.X, d.Z);

	Multiply(ref d.Z, _1, d.Y);
	Multiply(ref d.X, d.Y, d.Ta);
	Multiply(ref d.Y, _1, d.Tb);
}

/// <summary>
/// Same as AddTriplePointA with l and q swapped and the sign of C reversed. For a triple made by a
/// Prepare routine, negating x swaps l and q and negates y, so this adds the point with its x
/// negated.
/// </summary>
public static void AddTriplePointB(
	ref Ed448Point d,
	TriplePoint			n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	Subtract(ref _2, d.Y, d.X);

	Multiply(ref _1, n.q, _2);

	Add(ref _2, d.X, d.Y);
	Multiply(ref d.Y, n.l, _2);

	Multiply(ref _2, d.Tb, d.Ta);

	Multiply(ref d.X, n.y, _2);

	Add(ref d.Tb, _1, d.Y);
	Subtract(ref d.Ta, d.Y, _1);

	Add(ref d.Y, d.X, d.Z);
	Subtract(ref _1, d.Z, d.X);

	Multiply(ref d.Z, _1, d.Y);
	Multiply(ref d.X, d.Y, d.Ta);
	Multiply(ref d.Y, _1, d.Tb);
}

/// <summary>
/// First multiplies d.Z by TwoZ and then adds the triple. The B variant follows the same steps.
/// </summary>
public static void AddBufferedPointA(
	ref Ed448Point		O,
	Ed448Scalar			Z)
{
	EdFieldVector _c1 = new EdFieldVector();

	Multiply(ref _c1, O.Z, Z.TwoZ);
	
	CopyElement(ref O.Z, _c1);

	AddTriplePointA(ref O, Z.Triple);
}

public static void AddBufferedPointB(
	ref Ed448Point		O,
	Ed448Scalar			Z)
{
	EdFieldVector _c1 = new EdFieldVector();

	Multiply(ref _c1, O.Z, Z.TwoZ);
	
	CopyElement(ref O.Z, _c1);

	AddTriplePointB(ref O, Z.Triple);
}

/// <summary>
/// Doubles in place. Tb = X² + Y², Ta = 2XY, F = 2Z² − (Y² − X²), and the outputs are Z = (Y² −
/// X²)·F, X = F·Ta and Y = (Y² − X²)·Tb, so X·Y = Z·Ta·Tb.
/// </summary>
public static void DoubleProjectivePoint(
	Ed448Point c)
{
	EdFieldVector _37 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	Square(ref _3, c.X);
	Square(ref _37, c.Y);

	Add(ref c.Tb, _3, _37);
	Add(ref c.Ta, c.Y, c.X);

	Square(ref _5, c.Ta);

	Subtract(ref c.Ta, _5, c.Tb);
	Subtract(ref _5, _37, _3);

	Square(ref c.X, c.Z);
	Add(ref c.Z, c.X, c.X);
	Subtract(ref _37, c.Z, _5);
	Multiply(ref c.Z, _5, _37);
	Multiply(ref c.X, _37, c.Ta);
	Multiply(ref c.Y, _5, c.Tb);
}

/// <summary>
/// Uses the same steps as the projective doubling, except that T2 receives Y² − X² and X² + Y²
/// stays in a local. The output still meets X·Y = Z·T1·T2.
/// </summary>
public static void DoubleExtendedPoint(
	Ed448Field c)
{
	EdFieldVector _37 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	Square(ref _3, c.X);
	Square(ref _37, c.Y);

	Add(ref _5, _3, _37);
	Add(ref c.T1, c.Y, c.X);

	Square(ref c.T2, c.T1);

	Subtract(ref c.T1, c.T2, _5);
	Subtract(ref c.T2, _37, _3);

	Square(ref c.X, c.Z);
	Add(ref c.Z, c.X, c.X);
	Subtract(ref _37, c.Z, _5);
	Multiply(ref c.Z, _5, _37);
	Multiply(ref c.X, _37, c.T1);
	Multiply(ref c.Y, _5, c.T2);
}

/// <summary>
/// Adds n into r using only the X, Y and Z of each point. With A = X1X2, B = Y1Y2, C = Z1Z2, D =
/// 39081·A·B, E = C² + D and F = C² − D, the outputs are Z = E·F, Y = C·F·(B − A) and X =
/// C·E·((X1+Y1)(X2+Y2) − A − B). T1 and T2 are left holding C·E and C·F.
/// </summary>
public static void AddExtendedPoints(
	ref Ed448Field r,
	Ed448Field	n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _6 = new EdFieldVector();
	EdFieldVector _7 = new EdFieldVector();

	Multiply(ref _1, r.X, n.X);
	Multiply(ref _2, r.Y, n.Y);
	Multiply(ref _3, r.Z, n.Z);
	Multiply(ref _4, _1, _2);
	MultiplySmall(ref _5, _4, 39081);
	Square(ref _4, _3);
	Add(ref _6, _4, _5);
	Subtract(ref _7, _4, _5);

	Multiply(ref r.T1, _3, _6);
	Multiply(ref r.T2, _3, _7);
	Multiply(ref r.Z, _6, _7);

	Subtract(ref _4, _2, _1);
	Add(ref _5, r.X, r.Y);
	Multiply(ref r.Y, r.T2, _4);

	// If r and n are the same point, r.Y has already been overwritten before n.Y is read here.
	Add(ref _4, n.X, n.Y);
	Multiply(ref _3, _5, _4);
	Subtract(ref _6, _3, _1);
	Subtract(ref _3, _6, _2);

	Multiply(ref r.X, r.T1, _3);
}

/// <summary>
/// Applies a doubling-shaped formula to e's X, Y and Z and writes the result into c. Its second
/// factor is 2Z² − (X² + Y²), and e's T fields are not read. The output meets X·Y = Z·Ta·Tb.
/// </summary>
public static void LoadProjectiveFromExtended(
	ref Ed448Point c,
	Ed448Field e)
{
	EdFieldVector _3 = new EdFieldVector();

	Square(ref c.X, e.X);
	Square(ref c.Z, e.Y);
	Add(ref c.Tb, c.X, c.Z);
	Add(ref c.Ta, e.Y, e.X);
	Square(ref _3, c.Ta);
	Subtract(ref c.Ta, _3, c.Tb);
	Subtract(ref _3, c.Z, c.X);
	Square(ref c.X, e.Z);
	Add(ref c.Z, c.X, c.X);
	Subtract(ref c.Y, c.Z, c.Tb);
	Multiply(ref c.Z, _3, c.Y);
	Multiply(ref c.X, c.Y, c.Ta);
	Multiply(ref c.Y, _3, c.Tb);
}

/// <summary>
/// Uses the same formula shape as LoadProjectiveFromExtended but writes an extended point, with T1
/// = 2XY and T2 = Y² − X². The output meets X·Y = Z·T1·T2.
/// </summary>
public static void LoadExtendedFromProjective(
	ref Ed448Field	c,
	Ed448Point				e)
{
	EdFieldVector _3 = new EdFieldVector();

	Square(ref c.X, e.X);
	Square(ref c.Z, e.Y);

	Add(ref _3, c.X, c.Z);
	Add(ref c.T1, e.Y, e.X);
	Square(ref c.T2, c.T1);
	Subtract(ref c.T1, c.T2, _3);
	Subtract(ref c.T2, c.Z, c.X);
	Square(ref c.X, e.Z);
	Add(ref c.Z, c.X, c.X);
	Subtract(ref c.Y, c.Z, c.T2);
	Multiply(ref c.Z, _3, c.Y);
	Multiply(ref c.X, c.Y, c.T1);
	Multiply(ref c.Y, _3, c.T2);
}

/// <summary>
/// Sets l = y − x, q = x + y and Triple.y = −78164·x·y. TwoZ serves only as scratch here until its
/// final set.
/// </summary>
public static void PrepareBufferedFromPrecomputed(
	ref Ed448Scalar		c,
	Ed448PrecomputedPoint			e)
{
	Subtract(ref c.Triple.l, e.Y, e.X);
	Add(ref c.Triple.q, e.X, e.Y);
	Multiply(ref c.Triple.y, e.Y, e.X);
	MultiplySmall(ref c.TwoZ, c.Triple.y, 78164);
	Negate(ref c.Triple.y, c.TwoZ);
	// Unlike the projective variant, TwoZ ends up set by SetSmall with the constant 2, not derived
	// from an input field.
	SetSmall(c.TwoZ, 2);
}

/// <summary>
/// Uses Tb·Ta in place of x·y and sets TwoZ to 2Z. An input with Z = 1, Ta = x and Tb = y yields
/// the same buffer as the precomputed variant.
/// </summary>
public static void PrepareBufferedFromProjective(
	ref Ed448Scalar		c,
	Ed448Point				e)
{
	Subtract(ref c.Triple.l, e.Y, e.X);
	Add(ref c.Triple.q, e.X, e.Y);
	Multiply(ref c.Triple.y, e.Tb, e.Ta);
	MultiplySmall(ref c.TwoZ, c.Triple.y, 78164);
	Negate(ref c.Triple.y, c.TwoZ);
	Add(ref c.TwoZ, e.Z, e.Z);
}

/// <summary>
/// Sets Tb = q + l and Ta = q − l, then scales both by TwoZ into X and Y and sets Z = TwoZ². The
/// output therefore meets X·Y = Z·Ta·Tb.
/// </summary>
public static void ExtractProjectiveFromBuffered(
	ref Ed448Point c,
	Ed448Scalar		e)
{
	Add(ref c.Tb, e.Triple.q, e.Triple.l);
	Subtract(ref c.Ta, e.Triple.q, e.Triple.l);
	Multiply(ref c.X, e.TwoZ, c.Ta);
	Multiply(ref c.Y, e.TwoZ, c.Tb);
	Square(ref c.Z, e.TwoZ);
}

public static void LoadProjectiveFromTriple(
	ref Ed448Point c,
	TriplePoint e)
{
	Add(ref c.Y, e.q, e.l);
	Subtract(ref c.X, e.q, e.l);
	SetOne(c.Z);
	CopyElement(ref c.Ta, c.X);
	CopyElement(ref c.Tb, c.Y);
}


/// <summary>
/// Writes to N the value (Y−Z)²·Z·X · S^m, where S = (Y−Z)³(Y+Z)·Z²·X² and m = 2^446 − 2^222 − 1.
/// </summary>
public static void ComputeExtendedRatio(
	ref EdFieldVector	N,
	Ed448Field				e)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	Subtract(ref _1, e.Y, e.Z);
	Add(ref N, e.Z, e.Y);

	Multiply(ref _2, e.Z, e.X);
	Multiply(ref _3, _1, _2);
	
	Multiply(ref _2, _3, _1);
	Multiply(ref _1, _3, N);

	Multiply(ref _3, _2, _1);
	PowInverse(ref _1, _3);
	Multiply(ref N, _2, _1);

	Square(ref _2, _1);
	Multiply(ref _1, _3, _2);
}

/// <summary>
/// Computes s = X² + Y² as (X+Y)² − 2XY, which reuses the XY product also needed later. The two
/// rounds of MultiplySmall and Negate leave o = 2·39082²·s and _3 = −2·39082·s.
/// </summary>
public static void ComputeProjectiveRatio(
	ref EdFieldVector	o,
	Ed448Point	a)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	Multiply(ref _4, a.Y, a.X);

	Add(ref o, a.Y, a.X);
	Square(ref _2, o);
	Add(ref _3, _4, _4);
	Subtract(ref o, _2, _3);

	Square(ref _3, a.Z);
	Square(ref _2, _3);

	Add(ref _3, o, o);
	MultiplySmall(ref o, _3, 39082);
	Negate(ref _3, o);
	MultiplySmall(ref _1, _3, 39082);
	Negate(ref o, _1);

	// The final o equals the earlier o multiplied by T^m and by XY, where T = o·_3·Z⁴ and m is the
	// PowInverse exponent.
	Multiply(ref _1, _3, _2);
	Multiply(ref _3, o, _1);
	PowInverse(ref _1, _3);
	Multiply(ref _2, o, _1);
	Square(ref o, _1);
	Multiply(ref _1, _3, o);
	Multiply(ref o, _2, _4);
}

/// <summary>
/// Let W = (Z−X)(Z−Y)·Y and G = Z² − X². The scale factor W·(W²·G)^m multiplies both X and Y, and Z
/// is then set to 1.
/// </summary>
public static void ComputeProjectiveFromExtended(
	ref Ed448Point	r,
	Ed448Field	n)
{
	Square(ref r.Y, n.Z);
	Square(ref r.Z, n.X);
	Subtract(ref r.Tb, r.Y, r.Z);
	Subtract(ref r.Z, n.Z, n.X);

	Multiply(ref r.Y, r.Z, n.Y);
	Subtract(ref r.Z, n.Z, n.Y);

	Multiply(ref r.X, r.Z, r.Y);
	Multiply(ref r.Ta, r.X, r.Tb);
	Multiply(ref r.Y, r.X, r.Ta);
	PowInverse(ref r.Ta, r.Y);
	Multiply(ref r.Tb, r.X, r.Ta);

	Square(ref r.X, r.Ta);
	Multiply(ref r.Ta, r.Y, r.X);

	Multiply(ref r.X, n.X, r.Tb);
	Multiply(ref r.Y, n.Y, r.Tb);

	// The value from IsZero is negated before being passed as the uint argument. A 0/1 result
	// therefore becomes 0 or all ones (0xFFFFFFFF).
	int zeroMask = -IsZero(r.Z);
	AddWord(ref r.Y, (uint)zeroMask);
	SetOne(r.Z);

	CopyElement(ref r.Ta, r.X);
	CopyElement(ref r.Tb, r.Y);
}

/// <summary>
/// Same as ComputeProjectiveFromExtended but with sums: W = (Z+X)(Z+Y)·Y and G = Z² + X². The zero
/// mask is taken from Z + Y.
/// </summary>
public static void ComputeExtendedFromProjective(
	ref Ed448Field	r,
	Ed448Point				n)
{
	Square(ref r.Y, n.Z);
	Square(ref r.Z, n.X);

	Add(ref r.T2, r.Y, r.Z);
	Add(ref r.Z, n.Z, n.X);
	Multiply(ref r.Y, r.Z, n.Y);
	Add(ref r.Z, n.Z, n.Y);

	Multiply(ref r.X, r.Z, r.Y);
	Multiply(ref r.T1, r.X, r.T2);
	Multiply(ref r.Y, r.X, r.T1);
	PowInverse(ref r.T1, r.Y);
	Multiply(ref r.T2, r.X, r.T1);

	Square(ref r.X, r.T1);
	Multiply(ref r.T1, r.Y, r.X);

	Multiply(ref r.X, n.X, r.T2);
	Multiply(ref r.Y, n.Y, r.T2);

	int i = -IsZero(r.Z);
	AddWord(ref r.Y, (uint)i);
	SetOne(r.Z);

	CopyElement(ref r.T1, r.X);
	CopyElement(ref r.T2, r.Y);
}

/// <summary>
/// Builds its scale factor from r.X^m and applies three zero tests. The test values are n.Z − n.X,
/// held in r.Y until it is overwritten, n.Z − n.Y, held in r.Z until the final set, and n.Y.
/// </summary>
public static void ComputeProjectiveDifference(
	ref Ed448Point	r,
	Ed448Field	n)
{
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	Square(ref r.Tb, n.Z);
	Square(ref r.Y, n.X);
	Subtract(ref r.Z, r.Tb, r.Y);
	Add(ref r.Y, r.Z, r.Z);
	Add(ref r.Tb, r.Y, r.Y);
	Subtract(ref r.Y, n.Z, n.X);
	Multiply(ref r.X, r.Y, n.Y);
	Subtract(ref r.Z, n.Z, n.Y);
	Multiply(ref r.Ta, r.Z, r.X);
	Multiply(ref _2, r.Ta, r.Tb);
	Multiply(ref r.X, r.Ta, _2);

	PowInverse(ref _3, r.X);
	Multiply(ref r.Tb, r.Ta, _3);
	Square(ref _2, _3);
	Multiply(ref r.Ta, r.X, _2);
	Add(ref _2, n.Y, n.X);
	Subtract(ref _3, n.X, n.Y);
	Multiply(ref r.X, r.Ta, _3);
	Add(ref _3, r.X, _2);
	Subtract(ref r.Ta, _2, r.X);
	Multiply(ref r.X, _3, r.Tb);

	int i = IsZero(r.Y);
	int i_0 = -i;
	AddWord(ref r.X, (uint)i_0);
	Multiply(ref r.Y, r.Ta, r.Tb);

	i = IsZero(r.Z);
	i_0 = -i;
	AddWord(ref r.Y, (uint)i_0);

	// Here IsZero(n.Y) + 1 is passed unnegated, so a 0/1 result gives 1 or 2.
	i_0 = IsZero(n.Y);
	i = i_0 + 1;
	SetSmall(r.Z, (uint)i);

	CopyElement(ref r.Ta, r.X);
	CopyElement(ref r.Tb, r.Y);
}

/// <summary>
/// ComputeExtendedFromProjective leaves Z = 1, and the encoding then follows EncodeExtendedPoint.
/// The buffer needs at least 57 bytes.
/// </summary>
public static void EncodeProjectivePoint(
	byte[] 		  c,
	Ed448Point				e)
{
	Ed448Field _1 = new Ed448Field();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	if (c.Length < 57)
	{
		throw new CryptoException2(BadLengthMessage);
	}
	ComputeExtendedFromProjective(ref _1, e);
	
	PowSquareRoot(ref _4, _1.Z);
	Multiply(ref _2, _1.X, _4);
	Multiply(ref _3, _1.Y, _4);

	EncodeElement(c, _3);
	c[56] = (byte)((GetSignBit(_2) << 7) & 0xFF);
}

/// <summary>
/// With r = N^m, N·r² equals N^(2^447 − 2^223 − 1). The result is 1 when that power equals 1.
/// </summary>
public static int GetSignOfElement(
	EdFieldVector		N)
{
	EdFieldVector _1 = new EdFieldVector();
	PowInverse(ref _1, N);

	EdFieldVector _2 = new EdFieldVector();
	Square(ref _2, _1);

	Multiply(ref _1, N, _2);
	SubtractWord(ref _1, 1);

	int i = IsZero(_1);
	int i_0 = IsZero(N);
	// The result ORs the two IsZero values, so it is nonzero when either of them is.
	return (i | i_0);
}

/// <summary>
/// Tests Z² − X² with GetSignOfElement. The projective variant below tests X² + Z² instead.
/// </summary>
public static int GetSignOfExtended(
	Ed448Field		c)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	EdFieldVector _3 = new EdFieldVector();

	Square(ref _3, c.Z);
	Square(ref _2, c.X);

	Subtract(ref _1, _3, _2);
	return GetSignOfElement(_1);
}

public static int GetSignOfProjective(
	Ed448Point		c)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	EdFieldVector _3 = new EdFieldVector();

	Square(ref _3, c.Z);
	Square(ref _2, c.X);

	Add(ref _1, _2, _3);
	return GetSignOfElement(_1);
}

/// <summary>
/// Writes r.X and r.Y from n. The check value is (1 − n²)·_4, where _4 ends as a product involving
/// (…)^m built from n², 39082 and 4n². The method returns 1 when that check value equals 1.
/// </summary>
public static int ComputeAffineInverse(
	ref Ed448AffinePoint	r,
	EdFieldVector	n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	Square(ref _2, n);
	CopyElement(ref _4, _2);
	AddWord(ref _4, 1);
	Square(ref r.X, _4);
	MultiplySmall(ref _4, r.X, 39082);
	
	Negate(ref r.X, _4);
	Add(ref _4, _2, _2);
	Add(ref r.Y, _4, _4);
	Add(ref _4, r.Y, r.X);
	CopyElement(ref r.Y, _2);
	SubtractWord(ref r.Y, 1);
	Negate(ref r.X, r.Y);
	Multiply(ref r.Y, r.X, _4);

	Square(ref _3, r.X);
	Multiply(ref _1, _3, r.Y);
	Multiply(ref r.Y, r.X, _1);

	PowInverse(ref _4, r.Y);
	Multiply(ref r.Y, _3, _4);
	Square(ref _3, _4);
	Multiply(ref _4, _1, _3);
	Multiply(ref _1, r.X, _4);

	Add(ref _3, r.Y, r.Y);
	Multiply(ref r.X, n, _3);

	AddWord(ref _2, 1);
	Multiply(ref r.Y, _2, _4);
	SubtractWord(ref _1, 1);

	return IsZero(_1);
}

/// <summary>
/// Uses r's own fields as scratch from the first step, so any earlier contents of r are lost. It
/// returns the zero test of r.Ta − 1 and then sets Z = 1, Ta = X and Tb = Y.
/// </summary>
public static int PowProjective(ref Ed448Point r, EdFieldVector n, EdFieldVector n_0)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	Square(ref r.Z, n_0);
	CopyElement(ref r.Y, r.Z);
	AddWord(ref r.Y, 1);
	Square(ref r.X, r.Y);
	MultiplySmall(ref r.Y, r.X, 39082);

	Negate(ref r.X, r.Y);
	Add(ref r.Y, r.Z, r.Z);
	Add(ref r.Tb, r.Y, r.Y);
	Add(ref r.Y, r.Tb, r.X);
	Square(ref r.X, r.Z);

	SubtractWord(ref r.X, 1);
	Negate(ref r.Tb, r.X);

	Multiply(ref r.X, n, r.Tb);
	Multiply(ref _1, r.X, r.Y);
	Multiply(ref r.Ta, _1, r.Y);

	Multiply(ref r.Tb, r.X, r.Ta);
	Multiply(ref r.Ta, r.Tb, _1);
	Multiply(ref r.Y, r.X, r.Ta);
	PowInverse(ref _1, r.Y);
	Multiply(ref r.Y, r.Tb, _1);
	Square(ref _2, _1);
	Multiply(ref r.Tb, r.Ta, _2);
	Multiply(ref r.Ta, r.X, r.Tb);
	Add(ref r.X, n_0, n_0);

	Multiply(ref _1, r.Tb, r.X);
	CopyElement(ref r.X, r.Z);
	SubtractWord(ref r.X, 1);
	Negate(ref _2, r.X);

	Multiply(ref r.X, _2, _1);
	Multiply(ref _1, r.Tb, r.Y);
	AddWord(ref r.Z, 1);
	Multiply(ref r.Y, r.Z, _1);
	SubtractWord(ref r.Ta, 1);
	int result = IsZero(r.Ta);
	SetOne(r.Z);
	CopyElement(ref r.Ta, r.X);
	CopyElement(ref r.Tb, r.Y);

	return result;
}

public static int PowBaseProjective(ref Ed448Point r, EdFieldVector n)
{
	// This is PowProjective with SqrtDMinusOne as its first input.
	return PowProjective(ref r, SqrtDMinusOne, n);
}

public static bool HaveSameSignAffine(
	Ed448AffinePoint	a,
	Ed448AffinePoint	b)
{
	EdFieldVector _1 = new EdFieldVector();
	Subtract(ref _1, a.X, b.X);

	int xEqual = IsZero(_1);
	Subtract(ref _1, a.Y, b.Y);
	int num_0 = IsZero(_1);

	// The result is true only when both IsZero results share a set bit; a single matching
	// coordinate is not enough.
	return (xEqual & num_0) != 0;
}

/// <summary>
/// Compares X/Z and Y/Z of the two points by cross-multiplying, so no division is needed. The
/// projective variant below does the same.
/// </summary>
public static bool HaveSameSignExtended(
	Ed448Field	n,
	Ed448Field	o)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();

	Multiply(ref _5, o.Z, n.X);
	Multiply(ref _3, n.Z, o.X);

	Subtract(ref _1, _5, _3);
	int xEqual = IsZero(_1);

	Multiply(ref _5, o.Z, n.Y);
	Multiply(ref _3, n.Z, o.Y);
	Subtract(ref _1, _5, _3);

	int num_0 = IsZero(_1);
	return ((xEqual & num_0) != 0);
}
public static bool HaveSameSignProjective(
	Ed448Point	a,
	Ed448Point	b)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _45 = new EdFieldVector();
	Multiply(ref _45, b.Z, a.X);
	Multiply(ref _2, a.Z, b.X);
	Subtract(ref _1, _45, _2);

	int xEqual = IsZero(_1);
	Multiply(ref _45, b.Z, a.Y);
	Multiply(ref _2, a.Z, b.Y);
	Subtract(ref _1, _45, _2);

	int num_0 = IsZero(_1);
	return ((xEqual & num_0) != 0);
}

} // CurveMath
} // Ixvazo
