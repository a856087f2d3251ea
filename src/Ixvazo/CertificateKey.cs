namespace Ixvazo
{
	using System;
	using System.Security.Cryptography;
	using Numeric = System.Numerics.BigInteger;

	/// <summary>
	/// Elliptic-curve key material. curveId is the curve id: 0 P-256, 1 P-384, 2 P-521, 3 Ed25519,
	/// 4 Ed448, 5 X25519, 6 X448, 7 secp160k1, 8 secp192k1, 9 secp224k1, 10 secp256k1.
	/// Weierstrass keys keep the public point in publicX (X) and publicY (Y) and the private scalar
	/// in privateScalar, all big-endian; Edwards and Montgomery keys keep the raw public key in
	/// rawPublicKey and the raw private key in rawPrivateKey.
	/// </summary>
	internal class CertificateKey
	{
		public const int CurveP256 = 0;
		public const int CurveP384 = 1;
		public const int CurveP521 = 2;
		public const int CurveEd25519 = 3;
		public const int CurveEd448 = 4;
		public const int CurveX25519 = 5;
		public const int CurveX448 = 6;
		public const int CurveSecp160k1 = 7;
		public const int CurveSecp192k1 = 8;
		public const int CurveSecp224k1 = 9;
		public const int CurveSecp256k1 = 10;

		public static string P256Oid = "1.2.840.10045.3.1.7";
		public static string P384Oid = "1.3.132.0.34";
		public static string P521Oid = "1.3.132.0.35";
		public static string Ed25519Oid = "1.3.101.112";
		public static string Ed448Oid = "1.3.101.113";

		/// <summary>X25519 algorithm OID.</summary>
		public static string X25519Oid = "1.3.101.110";

		/// <summary>X448 algorithm OID.</summary>
		public static string X448Oid = "1.3.101.111";

		public static string P160Oid = "1.3.132.0.9";
		public static string P192Oid = "1.3.132.0.31";
		public static string P224Oid = "1.3.132.0.32";
		public static string Secp256k1Oid = "1.3.132.0.10";

		/// <summary>Curve id.</summary>
		public int curveId;

		/// <summary>Algorithm OID last given to X, if any.</summary>
		public string Algorithm;

		/// <summary>Public X coordinate (big-endian).</summary>
		public byte[] publicX;

		/// <summary>Public Y coordinate (big-endian).</summary>
		public byte[] publicY;

		/// <summary>Private scalar of a Weierstrass key (big-endian).</summary>
		public byte[] privateScalar;

		/// <summary>Raw public key of an Edwards or Montgomery key.</summary>
		public byte[] rawPublicKey;

		/// <summary>Raw private key of an Edwards or Montgomery key.</summary>
		public byte[] rawPrivateKey;

		public CertificateKey()
		{
		}

		/// <summary>
		/// Key holding only a public value: an encoded point for Weierstrass curves, the raw
		/// public key otherwise.
		/// </summary>
		public CertificateKey(int curveId, byte[] publicValue)
		{
			this.curveId = curveId;
			if (this.IsWeierstrassCurve())
			{
				this.SetPublicKey(publicValue);
			}
			else
			{
				this.rawPublicKey = publicValue;
			}
		}

		public int CurveId
		{
			get { return this.curveId; }
			set { this.curveId = value; }
		}

		public int CurveParameters
		{
			get { return this.curveId; }
			set { this.curveId = value; }
		}

		public int CurveType
		{
			get { return this.curveId; }
			set { this.curveId = value; }
		}

		public byte[] PublicX
		{
			get { return this.publicX; }
			set { this.publicX = value; }
		}

		public byte[] PublicY
		{
			get { return this.publicY; }
			set { this.publicY = value; }
		}

		public byte[] PrivateKey
		{
			get { return this.privateScalar; }
			set { this.privateScalar = value; }
		}

		public byte[] PrivateKeyValue
		{
			get { return this.privateScalar; }
			set { this.privateScalar = value; }
		}

		public byte[] EdPublicKey
		{
			get { return this.rawPublicKey; }
			set { this.rawPublicKey = value; }
		}

		public byte[] RawKey
		{
			get { return this.rawPublicKey; }
			set { this.rawPublicKey = value; }
		}

		public byte[] PublicKeyBytes
		{
			get { return this.rawPublicKey; }
			set { this.rawPublicKey = value; }
		}

		public byte[] EdPrivateKey
		{
			get { return this.rawPrivateKey; }
			set { this.rawPrivateKey = value; }
		}

		public byte[] PrivateKeyBytes
		{
			get { return this.rawPrivateKey; }
			set { this.rawPrivateKey = value; }
		}

		/// <summary>Curve id for an OID (curve or algorithm OID); -1 when unknown.</summary>
		public static int CurveIdFromOid(string oid)
		{
			if (oid == null)
			{
				return -1;
			}
			if (oid == P256Oid)
			{
				return CurveP256;
			}
			if (oid == P384Oid)
			{
				return CurveP384;
			}
			if (oid == P521Oid)
			{
				return CurveP521;
			}
			if (oid == Ed25519Oid)
			{
				return CurveEd25519;
			}
			if (oid == Ed448Oid)
			{
				return CurveEd448;
			}
			if (oid == X25519Oid)
			{
				return CurveX25519;
			}
			if (oid == X448Oid)
			{
				return CurveX448;
			}
			if (oid == P160Oid)
			{
				return CurveSecp160k1;
			}
			if (oid == P192Oid)
			{
				return CurveSecp192k1;
			}
			if (oid == P224Oid)
			{
				return CurveSecp224k1;
			}
			if (oid == Secp256k1Oid)
			{
				return CurveSecp256k1;
			}
			return -1;
		}

		/// <summary>OID of a curve id (the algorithm OID for Edwards and Montgomery curves).</summary>
		public static string OidFromCurveId(int curveId)
		{
			switch (curveId)
			{
				case CurveP256:
					return P256Oid;
				case CurveP384:
					return P384Oid;
				case CurveP521:
					return P521Oid;
				case CurveEd25519:
					return Ed25519Oid;
				case CurveEd448:
					return Ed448Oid;
				case CurveX25519:
					return X25519Oid;
				case CurveX448:
					return X448Oid;
				case CurveSecp160k1:
					return P160Oid;
				case CurveSecp192k1:
					return P192Oid;
				case CurveSecp224k1:
					return P224Oid;
				case CurveSecp256k1:
					return Secp256k1Oid;
				default:
					return null;
			}
		}

		/// <summary>Coordinate (or raw key) size in bytes for a curve id; 0 when unknown.</summary>
		public static int GetCoordinateSize(int curveId)
		{
			switch (curveId)
			{
				case CurveP256:
					return 32;
				case CurveP384:
					return 48;
				case CurveP521:
					return 66;
				case CurveEd25519:
					return 32;
				case CurveEd448:
					return 57;
				case CurveX25519:
					return 32;
				case CurveX448:
					return 56;
				case CurveSecp160k1:
					return 20;
				case CurveSecp192k1:
					return 24;
				case CurveSecp224k1:
					return 28;
				case CurveSecp256k1:
					return 32;
				default:
					return 0;
			}
		}

		public static int GetFieldSize(int curveId)
		{
			return GetCoordinateSize(curveId);
		}

		public static int GetFieldSizeBytes(int curveId)
		{
			return GetFieldSize(curveId);
		}

		/// <summary>Coordinate (or raw key) size in bytes of this key's curve.</summary>
		public int GetCoordinateSize()
		{
			return GetFieldSize(this.curveId);
		}

		public int GetKeySize()
		{
			return this.GetCoordinateSize();
		}

		/// <summary>Curve id.</summary>
		public int GetCurveId()
		{
			return this.curveId;
		}

		/// <summary>Sets the curve from a curve or algorithm OID.</summary>
		public void SetCurveFromOid(string oid)
		{
			this.Algorithm = oid;
			int curveId = CurveIdFromOid(oid);
			if (curveId < 0)
			{
				throw new PgpException(280, "Unsupported curve: " + oid);
			}
			this.curveId = curveId;
		}

		public void SetCurveOid(string oid)
		{
			this.SetAlgorithm(oid);
		}

		public void SetAlgorithm(string oid)
		{
			this.SetCurveFromOid(oid);
		}

		/// <summary>OID of this key's curve (the algorithm OID for Edwards and Montgomery curves).</summary>
		public string GetCurveOid()
		{
			return OidFromCurveId(this.curveId);
		}

		public string GetAlgorithmOid()
		{
			return this.GetCurveOid();
		}

		/// <summary>Ed25519 or Ed448.</summary>
		public bool IsEdDsaCurve()
		{
			return this.curveId == CurveEd25519 || this.curveId == CurveEd448;
		}

		public bool IsEdwardsCurve()
		{
			return this.IsEdDsaCurve();
		}

		/// <summary>X25519.</summary>
		public bool IsCurveX25519()
		{
			return this.curveId == CurveX25519;
		}

		public bool IsX25519()
		{
			return this.IsCurveX25519();
		}

		public bool IsX448()
		{
			return this.curveId == CurveX448;
		}

		public bool IsEd25519()
		{
			return this.curveId == CurveEd25519;
		}

		public bool IsEd448()
		{
			return this.curveId == CurveEd448;
		}

		public bool IsCurve25519Family()
		{
			return this.curveId == CurveEd25519 || this.curveId == CurveX25519;
		}

		/// <summary>A short Weierstrass curve (NIST or secp-k1), i.e. one with a public point.</summary>
		public bool IsShortWeierstrass()
		{
			switch (this.curveId)
			{
				case CurveP256:
				case CurveP384:
				case CurveP521:
				case CurveSecp160k1:
				case CurveSecp192k1:
				case CurveSecp224k1:
				case CurveSecp256k1:
					return true;
				default:
					return false;
			}
		}

		public bool IsWeierstrassCurve()
		{
			return this.IsShortWeierstrass();
		}

		/// <summary>Whether the public value is present.</summary>
		public bool HasPublicValue()
		{
			if (this.IsWeierstrassCurve())
			{
				return !IsEmpty(this.publicX) && !IsEmpty(this.publicY);
			}
			return !IsEmpty(this.rawPublicKey);
		}

		public bool HasPublicKey()
		{
			return this.HasPublicValue();
		}

		public bool HasPrivateKey()
		{
			if (this.IsWeierstrassCurve())
			{
				return !IsEmpty(this.privateScalar);
			}
			return !IsEmpty(this.rawPrivateKey);
		}

		/// <summary>
		/// Left-pads with zero bytes, or drops leading bytes, to exactly size bytes. null stays null.
		/// </summary>
		public static byte[] FitToSize(byte[] value, int size)
		{
			if (value == null)
			{
				return null;
			}
			if (value.Length == size)
			{
				return value;
			}
			byte[] result = new byte[size];
			if (value.Length > size)
			{
				Array.Copy(value, value.Length - size, result, 0, size);
			}
			else
			{
				Array.Copy(value, 0, result, size - value.Length, value.Length);
			}
			return result;
		}

		public static byte[] PadLeft(byte[] value, int size)
		{
			return FitToSize(value, size);
		}

		/// <summary>
		/// SEC 1 encoded public point: 04 || X || Y, or 02/03 || X when compressed. Coordinates are
		/// padded to the curve size.
		/// </summary>
		public byte[] EncodePublicPoint(bool compressed)
		{
			if (!this.IsWeierstrassCurve())
			{
				return this.rawPublicKey;
			}
			if (IsEmpty(this.publicX) || IsEmpty(this.publicY))
			{
				throw new PgpException(280, "The key has no public point.");
			}
			int size = this.GetKeySize();
			byte[] x = PadLeft(TrimZeros(this.publicX), size);
			byte[] y = PadLeft(TrimZeros(this.publicY), size);
			if (compressed)
			{
				byte[] shortForm = new byte[1 + size];
				shortForm[0] = (byte)((y[size - 1] & 1) == 0 ? 2 : 3);
				Array.Copy(x, 0, shortForm, 1, size);
				return shortForm;
			}
			byte[] result = new byte[1 + size * 2];
			result[0] = 4;
			Array.Copy(x, 0, result, 1, size);
			Array.Copy(y, 0, result, 1 + size, size);
			return result;
		}

		public byte[] GetEncodedPoint(bool compressed)
		{
			return this.EncodePoint(compressed);
		}

		public byte[] EncodePoint(bool compressed)
		{
			return this.EncodePublicPoint(compressed);
		}

		/// <summary>
		/// Reads a SEC 1 encoded public point into publicX and publicY. For curves without points
		/// the value is taken as the raw public key.
		/// </summary>
		public void ReadEncodedPoint(byte[] point)
		{
			if (!this.IsWeierstrassCurve())
			{
				this.rawPublicKey = point;
				return;
			}
			if (point == null || point.Length == 0)
			{
				throw new PgpException(280, "Invalid encoded point.");
			}
			int size = this.GetKeySize();
			if (point[0] == 4 && point.Length == 1 + size * 2)
			{
				this.publicX = new byte[size];
				this.publicY = new byte[size];
				Array.Copy(point, 1, this.publicX, 0, size);
				Array.Copy(point, 1 + size, this.publicY, 0, size);
				return;
			}
			if ((point[0] == 2 || point[0] == 3) && point.Length == 1 + size)
			{
				byte[] x = new byte[size];
				Array.Copy(point, 1, x, 0, size);
				ECCurve curve = GetExplicitCurve(this.curveId);
				Numeric p = ToNumeric(curve.Prime);
				Numeric xValue = ToNumeric(x);
				Numeric rhs = Mod(xValue * xValue * xValue + ToNumeric(curve.A) * xValue + ToNumeric(curve.B), p);
				Numeric yValue = SquareRoot(rhs, p);
				if (yValue.Sign < 0)
				{
					throw new PgpException(280, "Invalid encoded point.");
				}
				if ((yValue.IsEven ? 2 : 3) != point[0])
				{
					yValue = p - yValue;
				}
				this.publicX = x;
				this.publicY = ToBytes(yValue, size);
				return;
			}
			throw new PgpException(280, "Invalid encoded point.");
		}

		public void SetEncodedPoint(byte[] point)
		{
			this.SetPublicKey(point);
		}

		public void ImportPublicPoint(byte[] point)
		{
			this.SetPublicKey(point);
		}

		public void DecodePoint(byte[] point)
		{
			this.SetPublicKey(point);
		}

		public void SetPublicKey(byte[] point)
		{
			this.ReadEncodedPoint(point);
		}

		/// <summary>Copies the curve and public values, and the private values when asked.</summary>
		public void CopyKeyFrom(CertificateKey source, bool includePrivate)
		{
			this.curveId = source.curveId;
			this.Algorithm = source.Algorithm;
			this.publicX = Copy(source.publicX);
			this.publicY = Copy(source.publicY);
			this.rawPublicKey = Copy(source.rawPublicKey);
			this.privateScalar = includePrivate ? Copy(source.privateScalar) : null;
			this.rawPrivateKey = includePrivate ? Copy(source.rawPrivateKey) : null;
		}

		public void CopyFrom(CertificateKey source, bool includePrivate)
		{
			this.CopyKeyFrom(source, includePrivate);
		}

		/// <summary>Overwrites and drops the private values.</summary>
		public void Clear()
		{
			if (this.privateScalar != null)
			{
				Array.Clear(this.privateScalar, 0, this.privateScalar.Length);
			}
			if (this.rawPrivateKey != null)
			{
				Array.Clear(this.rawPrivateKey, 0, this.rawPrivateKey.Length);
			}
			this.privateScalar = null;
			this.rawPrivateKey = null;
		}

		/// <summary>
		/// Checks sizes and, for Weierstrass curves, that the public point lies on the curve; with
		/// checkPrivate the private value must also match the public one.
		/// </summary>
		public bool IsValid(bool checkPrivate)
		{
			int size = this.GetKeySize();
			if (size == 0)
			{
				return false;
			}
			try
			{
				if (this.IsWeierstrassCurve())
				{
					if (!this.HasPublicKey())
					{
						return false;
					}
					ECCurve curve = GetExplicitCurve(this.curveId);
					Numeric p = ToNumeric(curve.Prime);
					Numeric x = ToNumeric(this.publicX);
					Numeric y = ToNumeric(this.publicY);
					if (x >= p || y >= p)
					{
						return false;
					}
					Numeric left = Mod(y * y, p);
					Numeric right = Mod(x * x * x + ToNumeric(curve.A) * x + ToNumeric(curve.B), p);
					if (left != right)
					{
						return false;
					}
					if (checkPrivate && this.HasPrivateKey())
					{
						Numeric d = ToNumeric(this.privateScalar);
						if (d.IsZero || d >= ToNumeric(curve.Order))
						{
							return false;
						}
					}
					return true;
				}
				int publicSize = this.curveId == CurveEd448 ? 57 : size;
				if (!this.HasPublicKey() || this.rawPublicKey.Length != publicSize)
				{
					return false;
				}
				if (checkPrivate && this.HasPrivateKey())
				{
					if (this.rawPrivateKey.Length != publicSize)
					{
						return false;
					}
					byte[] expected = DerivePublic(this.curveId, this.rawPrivateKey);
					return ConstantEquals(expected, this.rawPublicKey);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>Derives rawPublicKey from rawPrivateKey for Edwards and Montgomery keys.</summary>
		public void DerivePublicKey()
		{
			if (this.IsWeierstrassCurve())
			{
				throw new PgpException(280, "Cannot compute the public key of this curve.");
			}
			if (IsEmpty(this.rawPrivateKey))
			{
				throw new PgpException(280, "The key has no private value.");
			}
			this.rawPublicKey = DerivePublic(this.curveId, this.rawPrivateKey);
		}

		public void ComputePublicKey()
		{
			this.DerivePublicKey();
		}

		/// <summary>Fills in a missing public key from the private key.</summary>
		public void Initialize()
		{
			if (!this.IsWeierstrassCurve() && IsEmpty(this.rawPublicKey) && !IsEmpty(this.rawPrivateKey))
			{
				this.ComputePublicKey();
			}
		}

		/// <summary>Domain parameters of this key's Weierstrass curve; null for other curves.</summary>
		public CurveDefinition GetCurve()
		{
			return CurveDefinition.Get(this.curveId);
		}

		/// <summary>Fresh random key pair on the given curve.</summary>
		public static CertificateKey GenerateKeyPair(int curveId)
		{
			CertificateKey key = new CertificateKey();
			key.curveId = curveId;
			if (key.IsWeierstrassCurve())
			{
				using (ECDiffieHellman generator = ECDiffieHellman.Create(GetNamedCurve(curveId)))
				{
					ECParameters parameters = generator.ExportParameters(true);
					int size = key.GetKeySize();
					key.publicX = PadLeft(parameters.Q.X, size);
					key.publicY = PadLeft(parameters.Q.Y, size);
					key.privateScalar = PadLeft(parameters.D, size);
				}
				return key;
			}
			int length = GetFieldSize(curveId);
			if (length == 0)
			{
				throw new PgpException(280, "Unsupported curve.");
			}
			byte[] secret = new byte[length];
			RandomNumberGenerator.Fill(secret);
			key.rawPrivateKey = secret;
			key.ComputePublicKey();
			return key;
		}

		private static ECCurve GetNamedCurve(int curveId)
		{
			switch (curveId)
			{
				case CurveP256:
					return ECCurve.NamedCurves.nistP256;
				case CurveP384:
					return ECCurve.NamedCurves.nistP384;
				case CurveP521:
					return ECCurve.NamedCurves.nistP521;
				default:
					string oid = OidFromCurveId(curveId);
					if (oid == null)
					{
						throw new PgpException(280, "Unsupported curve.");
					}
					return ECCurve.CreateFromValue(oid);
			}
		}

		private static ECCurve GetExplicitCurve(int curveId)
		{
			using (ECDiffieHellman generator = ECDiffieHellman.Create(GetNamedCurve(curveId)))
			{
				return generator.ExportExplicitParameters(false).Curve;
			}
		}

		private static byte[] DerivePublic(int curveId, byte[] secret)
		{
			switch (curveId)
			{
				case CurveEd25519:
					return EdwardsMath.Ed25519Public(secret);
				case CurveEd448:
					return EdwardsMath.Ed448Public(secret);
				case CurveX25519:
					return EdwardsMath.X25519(secret, EdwardsMath.X25519BasePoint());
				case CurveX448:
					return EdwardsMath.X448(secret, EdwardsMath.X448BasePoint());
				default:
					throw new PgpException(280, "Unsupported curve.");
			}
		}

		private static bool IsEmpty(byte[] value)
		{
			return value == null || value.Length == 0;
		}

		private static byte[] Copy(byte[] value)
		{
			return value == null ? null : (byte[])value.Clone();
		}

		private static byte[] TrimZeros(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			if (start == 0)
			{
				return value;
			}
			byte[] result = new byte[value.Length - start];
			Array.Copy(value, start, result, 0, result.Length);
			return result;
		}

		private static bool ConstantEquals(byte[] left, byte[] right)
		{
			if (left == null || right == null || left.Length != right.Length)
			{
				return false;
			}
			int difference = 0;
			for (int i = 0; i < left.Length; i++)
			{
				difference |= left[i] ^ right[i];
			}
			return difference == 0;
		}

		private static Numeric ToNumeric(byte[] bigEndian)
		{
			return new Numeric(bigEndian, true, true);
		}

		private static byte[] ToBytes(Numeric value, int size)
		{
			return PadLeft(value.IsZero ? new byte[] { 0 } : value.ToByteArray(true, true), size);
		}

		private static Numeric Mod(Numeric value, Numeric modulus)
		{
			Numeric result = Numeric.Remainder(value, modulus);
			return result.Sign < 0 ? result + modulus : result;
		}

		/// <summary>Square root modulo an odd prime (Tonelli-Shanks); -1 when there is none.</summary>
		private static Numeric SquareRoot(Numeric value, Numeric p)
		{
			value = Mod(value, p);
			if (value.IsZero)
			{
				return Numeric.Zero;
			}
			if (!Numeric.ModPow(value, (p - 1) / 2, p).IsOne)
			{
				return Numeric.MinusOne;
			}
			if (p % 4 == 3)
			{
				return Numeric.ModPow(value, (p + 1) / 4, p);
			}
			Numeric q = p - 1;
			int s = 0;
			while (q.IsEven)
			{
				q >>= 1;
				s++;
			}
			Numeric z = 2;
			while (Numeric.ModPow(z, (p - 1) / 2, p).IsOne)
			{
				z++;
			}
			Numeric c = Numeric.ModPow(z, q, p);
			Numeric r = Numeric.ModPow(value, (q + 1) / 2, p);
			Numeric t = Numeric.ModPow(value, q, p);
			int m = s;
			while (!t.IsOne)
			{
				int i = 0;
				Numeric t2 = t;
				while (!t2.IsOne)
				{
					t2 = t2 * t2 % p;
					i++;
				}
				Numeric b = Numeric.ModPow(c, Numeric.One << (m - i - 1), p);
				r = r * b % p;
				c = b * b % p;
				t = t * c % p;
				m = i;
			}
			return r;
		}
	}
}
