using System;

using uint_32 = System.UInt32;
using uint_64 = System.UInt64;
using int_32 = System.Int32;

namespace Ixvazo {

internal sealed partial class CurveMath {

public static void PowInverse(
	ref EdFieldVector c,
	EdFieldVector 	   e)
{
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _15 = new EdFieldVector();
	EdFieldVector _30 = new EdFieldVector();

	wC(ref _2, e);
	wB(ref _5, e, _2);
	wC(ref _2, _5);
	wB(ref _5, e, _2);
	wC(ref _15, _5);
	wC(ref _30, _15);
	wC(ref _2, _30);
	wB(ref _3, _5, _2);
	wC(ref _15, _3);
	wC(ref _30, _15);
	wC(ref _2, _30);
	wB(ref _3, _5, _2);
	wC(ref _5, _3);
	int i = 0;
	for (; i <= 3; i++)
	{
		wC(ref _30, _5);
		wC(ref _5, _30);
	}
	wB(ref _2, _5, _3);
	wC(ref _3, _2);
	wB(ref _15, e, _3);
	i = 0;
	for (; i <= 8; i++)
	{
		wC(ref _30, _15);
		wC(ref _15, _30);
	}
	wB(ref _5, _2, _15);
	wC(ref _3, _5);
	i = 0;
	for (; i <= 17; i++)
	{
		wC(ref _30, _3);
		wC(ref _3, _30);
	}
	wB(ref _2, _5, _3);
	wC(ref _3, _2);
	i = 0;
	for (; i <= 17; i++)
	{
		wC(ref _30, _3);
		wC(ref _3, _30);
	}
	wB(ref _2, _5, _3);
	wC(ref _3, _2);
	i = 0;
	for (; i <= 54; i++)
	{
		wC(ref _30, _3);
		wC(ref _3, _30);
	}
	wB(ref _5, _2, _3);
	wC(ref _3, _5);
	wB(ref _2, _3, e);
	wC(ref _3, _2);
	i = 0;
	for (; i <= 110; i++)
	{
		wC(ref _30, _3);
		wC(ref _3, _30);
	}
	wB(ref c, _5, _3);
}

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

	wC(ref _2, e);
	wC(ref _30, _2);
	wB(ref _15, _2, _30);
	wC(ref _30, _15);
	wB(ref _15, _2, _30);
	wC(ref _30, _15);
	wC(ref _60, _30);
	wC(ref _30, _60);
	wB(ref _6, _15, _30);
	wC(ref _30, _6);
	wC(ref _60, _30);
	wC(ref _30, _60);
	wB(ref _6, _15, _30);
	wC(ref _30, _6);
	int i = 0;
	for (; i <= 3; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _15, _6, _30);
	wC(ref _30, _15);
	wB(ref _6, _2, _30);
	wd(ref _30, _6);
	i = 0;
	for (; i <= 8; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _6, _15, _30);
	wC(ref _30, _6);
	i = 0;
	for (; i <= 17; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _15, _6, _30);
	wC(ref _30, _15);
	i = 0;
	for (; i <= 17; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _15, _6, _30);
	wC(ref _30, _15);
	i = 0;
	for (; i <= 54; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _6, _15, _30);
	wC(ref _30, _6);
	wB(ref _15, _2, _30);
	wC(ref _30, _15);
	i = 0;
	for (; i <= 110; i++)
	{
		wC(ref _60, _30);
		wC(ref _30, _60);
	}
	wB(ref _3, _6, _30);
	wC(ref _2, _3);
	wB(ref _3, _2, e);
	wd(ref c, _3);
}

public static bool TryDecodeElement(
	ref EdFieldVector		  c,
	byte[]		  e)
{
	// Only the first 56 bytes are read; anything after them, such as a point's sign byte, is
	// ignored here.
	if (e.Length < 56)
	{
		throw new CryptoException2(byr);
	}

	// The 56 bytes form eight little-endian groups of 7 bytes (56 bits). Each group splits into
	// two 28-bit limbs, giving 16 limbs and 448 bits in total.
	uint_64 src = (uint)e[0] & 0xFF;
	src |= ((uint)e[1] & 0xFF) << 8;
	src |= ((uint)e[2] & 0xFF) << 16;
	src |= ((uint)e[3] & 0xFF) << 24;
	src |= ((ulong)e[4] & 0xFF) << 32;
	src |= ((ulong)e[5] & 0xFF) << 40;
	src |= ((ulong)e[6] & 0xFF) << 48;

	// The low 28 bits go to the first limb of the pair and the high 28 bits to the second, so both
	// limbs are always below 2^28.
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

	// The mask starts as all ones and is ANDed with limbs, so it keeps only bits set in every limb
	// it includes. The lower limbs are included only when N is not 0xFFFFFFF.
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

	// The result is false only when the combined mask equals 0x0FFFFFFF.
	return (i ^ (0x0FFFFFFF)) != 0;
}

public static void WriteSevenBytes(
	byte[] 		  c,
	uint_64		  e,
	int			  f)
{
	// Writes the low 56 bits of e little-endian into c[f..f+6]. The caller must leave 7 bytes of
	// room from offset f.
	for (int i = 0; i <= 6; i++)
	{
		c[f + i] = (byte)(e & 0xFF);
		e >>= 8;
	}
	// Any bits left above bit 55 throw rather than being silently dropped. For a limb pair lo +
	// (hi << 28), this requires hi < 2^28.
	if (e != 0)
	{
		throw new CryptoException2(bys);
	}
}

public static void EncodeElement(
	byte[] 		  c,
	EdFieldVector 		  	  e)
{
	// The packing below works on the local copy x.
	EdFieldVector x = new EdFieldVector();

	if (c.Length < 56)
	{
		throw new CryptoException2(byr);
	}
	wd(ref x, e);

	// The limb pairs are recombined as lo + (hi << 28), matching the split in TryDecodeElement.
	// Limbs at or above 2^28 make WriteSevenBytes throw.
	Z(ref x);

	/* Write to the bytes array */
	ulong dest =
		x.Limb0 + (((ulong)(x.Limb1)) << 28);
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
/// The sign is the lowest bit of the first byte of the 56-byte encoding, so it depends on the
/// encoding step above.
/// </summary>
public static int GetSignBit(
	EdFieldVector			  c)
{
	byte[] e = new byte[56];

	EncodeElement(e, c);

	return e[0] & 1;
}
 
public static void ReduceBatch(
	ref EdFieldVector[]	  c,
	EdFieldVector[]		  e,
	int			  f)
{
	EdFieldVector _1 = new EdFieldVector();

	// With no entries, nothing is written. With one entry, PowSquareRoot is applied directly.
	if (f == 0)
	{
		return;
	}

	if (f == 1)
	{
		PowSquareRoot(ref c[0], e[0]);
		return;
	}
	// For two or more entries, c[1..f-1] are built as running combinations of e[0..i-1]. c[0] then
	// holds the combination of all f entries, so only one PowSquareRoot call is needed for the
	// whole batch. Both arrays need at least f entries.
	wd(ref c[1], e[0]);
	int i = 1;
	for (; i <= f - 2; i++)
	{
		wB(ref c[i + 1], c[i], e[i]);
	}
	wB(ref c[0], c[f - 1], e[f - 1]);
	PowSquareRoot(ref _1, c[0]);
	wd(ref c[0], _1);
	// The backward walk reads c[0] before replacing it in each step. Reordering the four calls
	// inside the loop would mix values from different indices.
	i = f - 1;
	for (; i >= 1; i--)
	{
		wB(ref _1, c[i], c[0]);
		wd(ref c[i], _1);
		wB(ref _1, c[0], e[i]);
		wd(ref c[0], _1);
	}
}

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

	// All three buffers must be exactly 56 bytes, or CryptoException2 is thrown.
	if (c.Length != 56 || e.Length != 56 || f.Length != 56)
	{
		throw new CryptoException2(byr);
	}
	// The scalar is copied so that clamping never alters the caller's array c.
	for (i = 0; i <= 55; i++)
	{
		scalar[i] = c[i];
	}

	// Clamping clears the two lowest bits and sets the top bit. For example, a first byte of 0xFF
	// becomes 0xFC, and a last byte of 0x00 becomes 0x80.
	scalar[0] = (byte)(scalar[0] & 0xFC);
	scalar[55] = (byte)(scalar[55] | 0x80);

	TryDecodeElement(ref _1, e);
	U(_7);
	O(V);
	wd(ref _u, _1);
	U(_35);

	k = 0;
	// The loop visits all 448 scalar bits from most to least significant. Bit i is bit (i % 8) of
	// byte i / 8.
	for (i = 447; i >= 0; i--)
	{
		j = (scalar[i / 8] & 0xFF) >> (i % 8);
		j &= 1;

		// k holds the previous bit, so a conditional swap happens only when the current bit
		// differs from it. The work done is the same for every bit value.
		k ^= j;
		wI(ref _7, ref _u, k);
		wI(ref V, ref _35, k);
		k = j;

		wp(ref _45, _7, V);
		wu(ref _59, _7, V);
		wu(ref V, _u, _35);
		wB(ref _7, _45, V);
		wp(ref V, _35, _u);
		wB(ref _u, _59, V);
		wu(ref _35, _7, _u);
		wC(ref V, _35);
		wB(ref _35, _1, V);
		wp(ref V, _7, _u);
		wC(ref _u, V);
		wC(ref V, _45);
		wC(ref _45, _59);
		wB(ref _7, V, _45);
		wu(ref _59, V, _45);
		wN(ref _45, _59, 39081);
		wp(ref _45, _45, V);
		wB(ref V, _59, _45);
	}

	// A final swap, using the last bit, undoes the pending swap state left by the loop.
	wI(ref _7, ref _u, k);
	wI(ref V, ref _35, k);
	PowSquareRoot(ref V, V);
	wB(ref _1, _7, V);
	EncodeElement(f, _1);
	// An all-zero output is rejected with an exception rather than returned.
	t = 0;
	for (i=0;i<=55;i++){
		t |= f[i];
	}
	if (t == 0){
		throw new CryptoException2(x);
	}
}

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

	// Every buffer must be exactly 56 bytes.
	if (c.Length != 56 || e.Length != 56 || f.Length != 56)
	{
		throw new CryptoException2(byr);
	}

	// The separate path is taken only when e is exactly 0x05 followed by 55 zero bytes. Any other
	// input, including 0x05 followed by a non-zero byte, goes through LadderMultiply.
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
		// This branch copies and clamps the scalar in the same way as LadderMultiply, so c itself
		// is never modified.
		System.Array.Copy(c, 0, aa, 0, aa.Length);

		aa[0] = (byte)(aa[0] & 0xFC);
		aa[55] = (byte)(aa[55] | 0x80);

		uH(ref b_0, aa);
		uB(u, b_0);

		wC(ref U, u.E);
		wC(ref V, u.h);
		PowSquareRoot(ref _35, V);
		wB(ref V, U, _35);
		EncodeElement(f, V);
	}
	else
	{
		LadderMultiply(c, e, f);
	}
}

/// <summary>
/// The Assign methods copy the coordinates field by field into the ref target. The order does not
/// matter, because source and target fields are distinct.
/// </summary>
public static void AssignAffinePoint(
	ref jD		d,
	jD			n)
{
	wd(ref d.X, n.X);
	wd(ref d.Y, n.Y);
}

public static void AssignExtendedPoint(
	ref Ed448Field		d,
	Ed448Field			n)
{
	wd(ref d.h, n.h);
	wd(ref d.E, n.E);
	wd(ref d.N, n.N);
	wd(ref d.y, n.y);
	wd(ref d.K, n.K);
}

public static void AssignProjectivePoint(
	ref Ed448Point		d,
	Ed448Point			n)
{
	wd(ref d.X, n.X);
	wd(ref d.Y, n.Y);
	wd(ref d.Z, n.Z);
	wd(ref d.Ta, n.Ta);
	wd(ref d.Tb, n.Tb);
}

public static void AssignTriplePoint(
	ref TriplePoint		d,
	TriplePoint			n)
{
	wd(ref d.l, n.l);
	wd(ref d.q, n.q);
	wd(ref d.y, n.y);
}

public static void AssignBufferedPoint(
	ref Ed448Scalar		d,
	Ed448Scalar			n)
{
	AssignTriplePoint(ref d.Triple, n.Triple);
	wd(ref d.TwoZ, n.TwoZ);
}

public static void ResetAffinePoint(
	jD			d)
{
	O(d.X);
	U(d.Y);
}

public static void ResetExtendedPoint(
	Ed448Field			d)
{
	O(d.h);
	U(d.E);
	U(d.N);
	O(d.y);
	O(d.K);
}

public static void ResetProjectivePoint(
	Ed448Point			d)
{
	O(d.X);
	U(d.Y);
	U(d.Z);
	O(d.Ta);
	O(d.Tb);
}

public static void ResetTriplePoint(
	TriplePoint			d)
{
	O(d.l);
	O(d.q);
	O(d.y);
}

public static void ResetBufferedPoint(
	Ed448Scalar			d)
{
	ResetTriplePoint(d.Triple);
	O(d.TwoZ);
}

/// <summary>
/// The y and K fields repeat the e and P values.
/// </summary>
public static void LoadExtendedFromAffine(
	ref Ed448Field		R,
	jD			N)
{
	wd(ref R.h, N.X);
	wd(ref R.E, N.Y);
	U(R.N);
	wd(ref R.y, N.X);
	wd(ref R.K, N.Y);
}

public static void LoadProjectiveFromPrecomputed(
	ref Ed448Point		R,
	jA			N)
{
	wd(ref R.X, N.X);
	wd(ref R.Y, N.Y);
	U(R.Z);
	wd(ref R.Ta, N.X);
	wd(ref R.Tb, N.Y);
}

public static void EncodeExtendedPoint(
	byte[] 		  c,
	Ed448Field			  e)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	// The point encoding needs 57 bytes: 56 for the coordinate and one extra byte for the sign.
	if (c.Length < 57)
	{
		throw new CryptoException2(byr);
	}
	PowSquareRoot(ref _3, e.N);

	wB(ref _1, e.h, _3);
	wB(ref _2, e.E, _3);
	EncodeElement(c, _2);
	// Only the top bit of byte 56 carries the sign, and its other seven bits are always written as
	// zero.
	c[56] = (byte)((GetSignBit(_1) << 7) & 0xFF); 
}

public static bool TryDecodePoint(
	ref Ed448Field		c,
	byte[] 		  e)
{
	// This mirrors EncodeExtendedPoint. It reads 56 bytes of coordinate and takes the sign from
	// the top bit of byte 56.
	if (e.Length < 57)
	{
		throw new CryptoException2(byr);
	}
	// On rejection, c.E may already be partly overwritten, so callers must not reuse c after a
	// false result.
	if (!TryDecodeElement(ref c.E, e))
	{
		return false;
	}

	wC(ref c.y, c.E);
	wN(ref c.K, c.y, 39081);
	wt(ref c.K, 1);
	wJ(ref c.K, c.K);
	wK(ref c.y, 1);
	PowSquareRoot(ref c.K, c.K);
	wB(ref c.N, c.y, c.K);
	if (GetSignOfElement(c.N) == 0)
	{
		return false;
	}
	PowInverse(ref c.y, c.N);
	wB(ref c.h, c.N, c.y);
	// Only bit 7 of e[56] is compared; its lower seven bits are ignored.
	if (GetSignBit(c.h) != ((e[56] & 0xFF) >> 7))
	{
		wJ(ref c.h, c.h);
	}
	
	// The final U, y and K assignments must come after the sign adjustment, because y and K copy
	// the adjusted h and E.
	U(c.N);
	wd(ref c.y, c.h);
	wd(ref c.K, c.E);

	return true;
}

public static void AddTriplePointA(
	ref Ed448Point d,
	TriplePoint			n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	wu(ref _2, d.Y, d.X);

	wB(ref _1, n.l, _2);

	wp(ref _2, d.X, d.Y);
	wB(ref d.Y, n.q, _2);

	wB(ref _2, d.Tb, d.Ta);

	wB(ref d.X, n.y, _2);

	wp(ref d.Tb, _1, d.Y);
	wu(ref d.Ta, d.Y, _1);

	wu(ref d.Y, d.Z, d.X);
	wp(ref _1, d.X, d.Z);

	wB(ref d.Z, _1, d.Y);
	wB(ref d.X, d.Y, d.Ta);
	wB(ref d.Y, _1, d.Tb);
}

/// <summary>
/// This has the same steps as AddTriplePointA, except that n.l and n.q trade places and the pair in
/// the d.D/_1 step is swapped.
/// </summary>
public static void AddTriplePointB(
	ref Ed448Point d,
	TriplePoint			n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	wu(ref _2, d.Y, d.X);

	wB(ref _1, n.q, _2);

	wp(ref _2, d.X, d.Y);
	wB(ref d.Y, n.l, _2);

	wB(ref _2, d.Tb, d.Ta);

	wB(ref d.X, n.y, _2);

	wp(ref d.Tb, _1, d.Y);
	wu(ref d.Ta, d.Y, _1);

	wp(ref d.Y, d.X, d.Z);
	wu(ref _1, d.Z, d.X);

	wB(ref d.Z, _1, d.Y);
	wB(ref d.X, d.Y, d.Ta);
	wB(ref d.Y, _1, d.Tb);
}

public static void AddBufferedPointA(
	ref Ed448Point		O,
	Ed448Scalar			Z)
{
	EdFieldVector _c1 = new EdFieldVector();

	// The i field of O is replaced before the triple addition runs, and that addition reads O.i.
	// Both B variants follow the same order.
	wB(ref _c1, O.Z, Z.TwoZ);
	
	wd(ref O.Z, _c1);

	AddTriplePointA(ref O, Z.Triple);
}

public static void AddBufferedPointB(
	ref Ed448Point		O,
	Ed448Scalar			Z)
{
	EdFieldVector _c1 = new EdFieldVector();

	wB(ref _c1, O.Z, Z.TwoZ);
	
	wd(ref O.Z, _c1);

	AddTriplePointB(ref O, Z.Triple);
}

public static void DoubleProjectivePoint(
	Ed448Point c)
{
	EdFieldVector _37 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	wC(ref _3, c.X);
	wC(ref _37, c.Y);

	wp(ref c.Tb, _3, _37);
	wp(ref c.Ta, c.Y, c.X);

	wC(ref _5, c.Ta);

	wu(ref c.Ta, _5, c.Tb);
	wu(ref _5, _37, _3);

	wC(ref c.X, c.Z);
	wp(ref c.Z, c.X, c.X);
	wu(ref _37, c.Z, _5);
	wB(ref c.Z, _5, _37);
	wB(ref c.X, _37, c.Ta);
	wB(ref c.Y, _5, c.Tb);
}

public static void DoubleExtendedPoint(
	Ed448Field c)
{
	EdFieldVector _37 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	wC(ref _3, c.h);
	wC(ref _37, c.E);

	wp(ref _5, _3, _37);
	wp(ref c.y, c.E, c.h);

	wC(ref c.K, c.y);

	wu(ref c.y, c.K, _5);
	wu(ref c.K, _37, _3);

	wC(ref c.h, c.N);
	wp(ref c.N, c.h, c.h);
	wu(ref _37, c.N, _5);
	wB(ref c.N, _5, _37);
	wB(ref c.h, _37, c.y);
	wB(ref c.E, _5, c.K);
}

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

	wB(ref _1, r.h, n.h);
	wB(ref _2, r.E, n.E);
	wB(ref _3, r.N, n.N);
	wB(ref _4, _1, _2);
	wN(ref _5, _4, 39081);
	wC(ref _4, _3);
	wp(ref _6, _4, _5);
	wu(ref _7, _4, _5);

	wB(ref r.y, _3, _6);
	wB(ref r.K, _3, _7);
	wB(ref r.N, _6, _7);

	wu(ref _4, _2, _1);
	wp(ref _5, r.h, r.E);
	wB(ref r.E, r.K, _4);

	wp(ref _4, n.h, n.E);
	wB(ref _3, _5, _4);
	wu(ref _6, _3, _1);
	wu(ref _3, _6, _2);

	wB(ref r.h, r.y, _3);
}

public static void LoadProjectiveFromExtended(
	ref Ed448Point c,
	Ed448Field e)
{
	EdFieldVector _3 = new EdFieldVector();

	wC(ref c.X, e.h);
	wC(ref c.Z, e.E);
	wp(ref c.Tb, c.X, c.Z);
	wp(ref c.Ta, e.E, e.h);
	wC(ref _3, c.Ta);
	wu(ref c.Ta, _3, c.Tb);
	wu(ref _3, c.Z, c.X);
	wC(ref c.X, e.N);
	wp(ref c.Z, c.X, c.X);
	wu(ref c.Y, c.Z, c.Tb);
	wB(ref c.Z, _3, c.Y);
	wB(ref c.X, c.Y, c.Ta);
	wB(ref c.Y, _3, c.Tb);
}

public static void LoadExtendedFromProjective(
	ref Ed448Field	c,
	Ed448Point				e)
{
	EdFieldVector _3 = new EdFieldVector();

	wC(ref c.h, e.X);
	wC(ref c.N, e.Y);

	wp(ref _3, c.h, c.N);
	wp(ref c.y, e.Y, e.X);
	wC(ref c.K, c.y);
	wu(ref c.y, c.K, _3);
	wu(ref c.K, c.N, c.h);
	wC(ref c.h, e.Z);
	wp(ref c.N, c.h, c.h);
	wu(ref c.E, c.N, c.K);
	wB(ref c.N, _3, c.E);
	wB(ref c.h, c.E, c.y);
	wB(ref c.E, _3, c.K);
}

public static void PrepareBufferedFromPrecomputed(
	ref Ed448Scalar		c,
	jA			e)
{
	wu(ref c.Triple.l, e.Y, e.X);
	wp(ref c.Triple.q, e.X, e.Y);
	wB(ref c.Triple.y, e.Y, e.X);
	wN(ref c.TwoZ, c.Triple.y, 78164);
	wJ(ref c.Triple.y, c.TwoZ);
	// Unlike the projective variant, buf ends up set by wF with the constant 2, not derived from
	// an input field.
	wF(c.TwoZ, 2);
}

public static void PrepareBufferedFromProjective(
	ref Ed448Scalar		c,
	Ed448Point				e)
{
	wu(ref c.Triple.l, e.Y, e.X);
	wp(ref c.Triple.q, e.X, e.Y);
	wB(ref c.Triple.y, e.Tb, e.Ta);
	wN(ref c.TwoZ, c.Triple.y, 78164);
	wJ(ref c.Triple.y, c.TwoZ);
	wp(ref c.TwoZ, e.Z, e.Z);
}

public static void ExtractProjectiveFromBuffered(
	ref Ed448Point c,
	Ed448Scalar		e)
{
	wp(ref c.Tb, e.Triple.q, e.Triple.l);
	wu(ref c.Ta, e.Triple.q, e.Triple.l);
	wB(ref c.X, e.TwoZ, c.Ta);
	wB(ref c.Y, e.TwoZ, c.Tb);
	wC(ref c.Z, e.TwoZ);
}

public static void LoadProjectiveFromTriple(
	ref Ed448Point c,
	TriplePoint e)
{
	wp(ref c.Y, e.q, e.l);
	wu(ref c.X, e.q, e.l);
	U(c.Z);
	wd(ref c.Ta, c.X);
	wd(ref c.Tb, c.Y);
}


public static void ComputeExtendedRatio(
	ref EdFieldVector	N,
	Ed448Field				e)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();

	wu(ref _1, e.E, e.N);
	wp(ref N, e.N, e.E);

	wB(ref _2, e.N, e.h);
	wB(ref _3, _1, _2);
	
	wB(ref _2, _3, _1);
	wB(ref _1, _3, N);

	wB(ref _3, _2, _1);
	PowInverse(ref _1, _3);
	wB(ref N, _2, _1);

	wC(ref _2, _1);
	wB(ref _1, _3, _2);
}

public static void ComputeProjectiveRatio(
	ref EdFieldVector	o,
	Ed448Point	a)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	wB(ref _4, a.Y, a.X);

	wp(ref o, a.Y, a.X);
	wC(ref _2, o);
	wp(ref _3, _4, _4);
	wu(ref o, _2, _3);

	wC(ref _3, a.Z);
	wC(ref _2, _3);

	wp(ref _3, o, o);
	wN(ref o, _3, 39082);
	wJ(ref _3, o);
	wN(ref _1, _3, 39082);
	wJ(ref o, _1);

	wB(ref _1, _3, _2);
	wB(ref _3, o, _1);
	PowInverse(ref _1, _3);
	wB(ref _2, o, _1);
	wC(ref o, _1);
	wB(ref _1, _3, o);
	wB(ref o, _2, _4);
}

public static void ComputeProjectiveFromExtended(
	ref Ed448Point	r,
	Ed448Field	n)
{
	wC(ref r.Y, n.N);
	wC(ref r.Z, n.h);
	wu(ref r.Tb, r.Y, r.Z);
	wu(ref r.Z, n.N, n.h);

	wB(ref r.Y, r.Z, n.E);
	wu(ref r.Z, n.N, n.E);

	wB(ref r.X, r.Z, r.Y);
	wB(ref r.Ta, r.X, r.Tb);
	wB(ref r.Y, r.X, r.Ta);
	PowInverse(ref r.Ta, r.Y);
	wB(ref r.Tb, r.X, r.Ta);

	wC(ref r.X, r.Ta);
	wB(ref r.Ta, r.Y, r.X);

	wB(ref r.X, n.h, r.Tb);
	wB(ref r.Y, n.E, r.Tb);

	// The value from Dl is negated before being passed as the uint argument. A 0/1 result
	// therefore becomes 0 or all ones (0xFFFFFFFF).
	int num = -Dl(r.Z);
	wt(ref r.Y, (uint)num);
	U(r.Z);

	wd(ref r.Ta, r.X);
	wd(ref r.Tb, r.Y);
}

public static void ComputeExtendedFromProjective(
	ref Ed448Field	r,
	Ed448Point				n)
{
	wC(ref r.E, n.Z);
	wC(ref r.N, n.X);

	wp(ref r.K, r.E, r.N);
	wp(ref r.N, n.Z, n.X);
	wB(ref r.E, r.N, n.Y);
	wp(ref r.N, n.Z, n.Y);

	wB(ref r.h, r.N, r.E);
	wB(ref r.y, r.h, r.K);
	wB(ref r.E, r.h, r.y);
	PowInverse(ref r.y, r.E);
	wB(ref r.K, r.h, r.y);

	wC(ref r.h, r.y);
	wB(ref r.y, r.E, r.h);

	wB(ref r.h, n.X, r.K);
	wB(ref r.E, n.Y, r.K);

	int i = -Dl(r.N);
	wt(ref r.E, (uint)i);
	U(r.N);

	wd(ref r.y, r.h);
	wd(ref r.K, r.E);
}

public static void ComputeProjectiveDifference(
	ref Ed448Point	r,
	Ed448Field	n)
{
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	wC(ref r.Tb, n.N);
	wC(ref r.Y, n.h);
	wu(ref r.Z, r.Tb, r.Y);
	wp(ref r.Y, r.Z, r.Z);
	wp(ref r.Tb, r.Y, r.Y);
	wu(ref r.Y, n.N, n.h);
	wB(ref r.X, r.Y, n.E);
	wu(ref r.Z, n.N, n.E);
	wB(ref r.Ta, r.Z, r.X);
	wB(ref _2, r.Ta, r.Tb);
	wB(ref r.X, r.Ta, _2);

	PowInverse(ref _3, r.X);
	wB(ref r.Tb, r.Ta, _3);
	wC(ref _2, _3);
	wB(ref r.Ta, r.X, _2);
	wp(ref _2, n.E, n.h);
	wu(ref _3, n.h, n.E);
	wB(ref r.X, r.Ta, _3);
	wp(ref _3, r.X, _2);
	wu(ref r.Ta, _2, r.X);
	wB(ref r.X, _3, r.Tb);

	int i = Dl(r.Y);
	int i_0 = -i;
	wt(ref r.X, (uint)i_0);
	wB(ref r.Y, r.Ta, r.Tb);

	i = Dl(r.Z);
	i_0 = -i;
	wt(ref r.Y, (uint)i_0);

	// Here Dl(n.E) + 1 is passed unnegated, so a 0/1 result gives 1 or 2.
	i_0 = Dl(n.E);
	i = i_0 + 1;
	wF(r.Z, (uint)i);

	wd(ref r.Ta, r.X);
	wd(ref r.Tb, r.Y);
}

public static void EncodeProjectivePoint(
	byte[] 		  c,
	Ed448Point				e)
{
	Ed448Field _1 = new Ed448Field();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	// The output must have room for 57 bytes. The layout matches EncodeExtendedPoint, with the
	// sign in the top bit of byte 56.
	if (c.Length < 57)
	{
		throw new CryptoException2(byr);
	}
	ComputeExtendedFromProjective(ref _1, e);
	
	PowSquareRoot(ref _4, _1.N);
	wB(ref _2, _1.h, _4);
	wB(ref _3, _1.E, _4);

	EncodeElement(c, _3);
	c[56] = (byte)((GetSignBit(_2) << 7) & 0xFF);
}

public static int GetSignOfElement(
	EdFieldVector		N)
{
	EdFieldVector _1 = new EdFieldVector();
	PowInverse(ref _1, N);

	EdFieldVector _2 = new EdFieldVector();
	wC(ref _2, _1);

	wB(ref _1, N, _2);
	wK(ref _1, 1);

	int i = Dl(_1);
	int i_0 = Dl(N);
	// The result ORs the two Dl values, so it is nonzero when either of them is.
	return (i | i_0);
}

public static int GetSignOfExtended(
	Ed448Field		c)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	EdFieldVector _3 = new EdFieldVector();

	wC(ref _3, c.N);
	wC(ref _2, c.h);

	wu(ref _1, _3, _2);
	return GetSignOfElement(_1);
}

public static int GetSignOfProjective(
	Ed448Point		c)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	EdFieldVector _3 = new EdFieldVector();

	wC(ref _3, c.Z);
	wC(ref _2, c.X);

	wp(ref _1, _2, _3);
	return GetSignOfElement(_1);
}

public static int ComputeAffineInverse(
	ref jD	r,
	EdFieldVector	n)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _4 = new EdFieldVector();

	wC(ref _2, n);
	wd(ref _4, _2);
	wt(ref _4, 1);
	wC(ref r.X, _4);
	wN(ref _4, r.X, 39082);
	
	wJ(ref r.X, _4);
	wp(ref _4, _2, _2);
	wp(ref r.Y, _4, _4);
	wp(ref _4, r.Y, r.X);
	wd(ref r.Y, _2);
	wK(ref r.Y, 1);
	wJ(ref r.X, r.Y);
	wB(ref r.Y, r.X, _4);

	wC(ref _3, r.X);
	wB(ref _1, _3, r.Y);
	wB(ref r.Y, r.X, _1);

	PowInverse(ref _4, r.Y);
	wB(ref r.Y, _3, _4);
	wC(ref _3, _4);
	wB(ref _4, _1, _3);
	wB(ref _1, r.X, _4);

	wp(ref _3, r.Y, r.Y);
	wB(ref r.X, n, _3);

	wt(ref _2, 1);
	wB(ref r.Y, _2, _4);
	wK(ref _1, 1);

	return Dl(_1);
}

public static int PowProjective(ref Ed448Point r, EdFieldVector n, EdFieldVector n_0)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();

	wC(ref r.Z, n_0);
	wd(ref r.Y, r.Z);
	wt(ref r.Y, 1);
	wC(ref r.X, r.Y);
	wN(ref r.Y, r.X, 39082);

	wJ(ref r.X, r.Y);
	wp(ref r.Y, r.Z, r.Z);
	wp(ref r.Tb, r.Y, r.Y);
	wp(ref r.Y, r.Tb, r.X);
	wC(ref r.X, r.Z);

	wK(ref r.X, 1);
	wJ(ref r.Tb, r.X);

	wB(ref r.X, n, r.Tb);
	wB(ref _1, r.X, r.Y);
	wB(ref r.Ta, _1, r.Y);

	wB(ref r.Tb, r.X, r.Ta);
	wB(ref r.Ta, r.Tb, _1);
	wB(ref r.Y, r.X, r.Ta);
	PowInverse(ref _1, r.Y);
	wB(ref r.Y, r.Tb, _1);
	wC(ref _2, _1);
	wB(ref r.Tb, r.Ta, _2);
	wB(ref r.Ta, r.X, r.Tb);
	wp(ref r.X, n_0, n_0);

	wB(ref _1, r.Tb, r.X);
	wd(ref r.X, r.Z);
	wK(ref r.X, 1);
	wJ(ref _2, r.X);

	wB(ref r.X, _2, _1);
	wB(ref _1, r.Tb, r.Y);
	wt(ref r.Z, 1);
	wB(ref r.Y, r.Z, _1);
	wK(ref r.Ta, 1);
	int num = Dl(r.Ta);
	U(r.Z);
	wd(ref r.Ta, r.X);
	wd(ref r.Tb, r.Y);

	return num;
}

public static int PowBaseProjective(ref Ed448Point r, EdFieldVector n)
{
	// This is PowProjective with byo as its first input.
	return PowProjective(ref r, byo, n);
}

public static bool HaveSameSignAffine(
	jD	a,
	jD	b)
{
	EdFieldVector _1 = new EdFieldVector();
	wu(ref _1, a.X, b.X);

	int num = Dl(_1);
	wu(ref _1, a.Y, b.Y);
	int num_0 = Dl(_1);

	// The result is true only when both Dl results share a set bit; a single matching coordinate
	// is not enough.
	return (num & num_0) != 0;
}

public static bool HaveSameSignExtended(
	Ed448Field	n,
	Ed448Field	o)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _3 = new EdFieldVector();
	EdFieldVector _5 = new EdFieldVector();

	wB(ref _5, o.N, n.h);
	wB(ref _3, n.N, o.h);

	wu(ref _1, _5, _3);
	int num = Dl(_1);

	wB(ref _5, o.N, n.E);
	wB(ref _3, n.N, o.E);
	wu(ref _1, _5, _3);

	int num_0 = Dl(_1);
	return ((num & num_0) != 0);
}
public static bool HaveSameSignProjective(
	Ed448Point	a,
	Ed448Point	b)
{
	EdFieldVector _1 = new EdFieldVector();
	EdFieldVector _2 = new EdFieldVector();
	EdFieldVector _45 = new EdFieldVector();
	wB(ref _45, b.Z, a.X);
	wB(ref _2, a.Z, b.X);
	wu(ref _1, _45, _2);

	int num = Dl(_1);
	wB(ref _45, b.Z, a.Y);
	wB(ref _2, a.Z, b.Y);
	wu(ref _1, _45, _2);

	int num_0 = Dl(_1);
	return ((num & num_0) != 0);
}

} // CurveMath
} // Ixvazo
