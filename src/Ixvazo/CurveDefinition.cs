namespace Ixvazo
{
	using System;
	using System.Security.Cryptography;
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Domain parameters of a short Weierstrass curve y^2 = x^3 + A x + B over GF(Prime), all
	/// values big-endian. Curves are looked up by CertificateKey curve id.
	/// </summary>
	internal sealed partial class CurveDefinition
	{
		/// <summary>FieldType of a prime field.</summary>
		public const int PrimeFieldType = 0x6001;

		public byte[] Prime;
		public byte[] A;
		public byte[] B;
		public byte[] Gx;
		public byte[] Gy;
		public byte[] Order;
		public int Cofactor;
		public int FieldType;

		/// <summary>Byte length of the prime.</summary>
		public int FieldSize;

		private static readonly System.Collections.Hashtable Cache = new System.Collections.Hashtable();

		public CurveDefinition()
		{
		}

		public CurveDefinition(byte[] prime, byte[] a, byte[] b, byte[] gx, byte[] gy, byte[] order, int cofactor)
		{
			this.Prime = prime;
			this.A = a;
			this.B = b;
			this.Gx = gx;
			this.Gy = gy;
			this.Order = order;
			this.Cofactor = cofactor;
			this.FieldType = PrimeFieldType;
			this.FieldSize = (BitLength(prime) + 7) / 8;
		}

		/// <summary>
		/// Parameters of a Weierstrass curve id (P-256, P-384, P-521 and the secp-k1 curves); null
		/// for other ids.
		/// </summary>
		public static CurveDefinition Get(int curveId)
		{
			lock (Cache)
			{
				if (Cache.ContainsKey(curveId))
				{
					return (CurveDefinition)Cache[curveId];
				}
			}
			CurveDefinition result = Load(curveId);
			lock (Cache)
			{
				Cache[curveId] = result;
			}
			return result;
		}

		private static CurveDefinition Load(int curveId)
		{
			CertificateKey probe = new CertificateKey();
			probe.curveId = curveId;
			if (!probe.IsWeierstrassCurve())
			{
				return null;
			}
			ECCurve named;
			if (curveId == CertificateKey.CurveP256)
			{
				named = ECCurve.NamedCurves.nistP256;
			}
			else if (curveId == CertificateKey.CurveP384)
			{
				named = ECCurve.NamedCurves.nistP384;
			}
			else if (curveId == CertificateKey.CurveP521)
			{
				named = ECCurve.NamedCurves.nistP521;
			}
			else
			{
				named = ECCurve.CreateFromValue(CertificateKey.OidFromCurveId(curveId));
			}
			ECCurve curve;
			using (ECDiffieHellman generator = ECDiffieHellman.Create(named))
			{
				curve = generator.ExportExplicitParameters(false).Curve;
			}
			int cofactor = curve.Cofactor == null ? 1 : (int)new Numeric(curve.Cofactor, true, true);
			return new CurveDefinition(curve.Prime, curve.A, curve.B, curve.G.X, curve.G.Y, curve.Order, cofactor);
		}

		/// <summary>Bit length of the prime.</summary>
		public int GetFieldBits()
		{
			return BitLength(this.Prime);
		}

		/// <summary>
		/// Checks that all values are present, the prime is odd, A and B are below it, the
		/// generator lies on the curve and the order is nonzero.
		/// </summary>
		public bool IsValid()
		{
			if (IsEmpty(this.Prime) || this.A == null || this.B == null || IsEmpty(this.Gx) || IsEmpty(this.Gy) || IsEmpty(this.Order))
			{
				return false;
			}
			Numeric p = ToNumeric(this.Prime);
			if (p < 3 || p.IsEven)
			{
				return false;
			}
			Numeric a = ToNumeric(this.A);
			Numeric b = ToNumeric(this.B);
			Numeric x = ToNumeric(this.Gx);
			Numeric y = ToNumeric(this.Gy);
			if (a >= p || b >= p || x >= p || y >= p || ToNumeric(this.Order).IsZero)
			{
				return false;
			}
			return (y * y - (x * x * x + a * x + b)) % p == 0;
		}

		/// <summary>Number of significant bits of a big-endian unsigned value.</summary>
		public static int BitLength(byte[] value)
		{
			if (value == null)
			{
				return 0;
			}
			return (int)ToNumeric(value).GetBitLength();
		}

		/// <summary>True when both describe the same curve (prime, coefficients, generator, order).</summary>
		public bool SameCurve(CurveDefinition other)
		{
			return other != null && ToNumeric(this.Prime) == ToNumeric(other.Prime) && ToNumeric(this.A) == ToNumeric(other.A) && ToNumeric(this.B) == ToNumeric(other.B) && ToNumeric(this.Gx) == ToNumeric(other.Gx) && ToNumeric(this.Gy) == ToNumeric(other.Gy) && ToNumeric(this.Order) == ToNumeric(other.Order);
		}

		private static bool IsEmpty(byte[] value)
		{
			return value == null || value.Length == 0;
		}

		private static Numeric ToNumeric(byte[] value)
		{
			return value == null ? Numeric.Zero : new Numeric(value, true, true);
		}
	}
}
