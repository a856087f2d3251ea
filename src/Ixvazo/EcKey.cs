namespace Ixvazo
{
	using System;

	/// <summary>
	/// Elliptic-curve key object built from its BigIntegerValue parts by Load. CurveId uses the
	/// CertificateKey curve ids; -1 means unset.
	/// </summary>
	internal sealed class EcKey : AsymmetricKeyBase
	{
		public BigIntegerValue PublicX;

		public BigIntegerValue PublicY;

		public BigIntegerValue PrivateValue;

		public int CurveId = -1;

		public EcKey()
		{
			this.KeyType = 3;
		}

		/// <summary>
		/// CurveId must be set and the key needs both coordinates or the private scalar; every
		/// later failure becomes error 280.
		/// </summary>
		public void Load(string password)
		{
			if (this.CurveId == -1)
			{
				string message = "EC key data contained no EC parameter.";
				throw new PgpException(280, message);
			}
			if ((this.PublicX == null) || (this.PublicY == null))
			{
				if (this.PrivateValue == null)
				{
					string message = "EC key data contained no public or private values.";
					throw new PgpException(280, message);
				}
			}
			try
			{
				string curveName = CertificateKey.OidFromCurveId(this.CurveId);
				EcDomainParameters curve = EcKey.GetCurveParameters(this.CurveId);
				if ((this.PublicX != null) && (this.PublicY != null))
				{
					// A public key is created only when both coordinates are present; a key with
					// only one coordinate gets just the private half.
					this.PublicKey = new EcPublicKey(this.PublicX, this.PublicY, curve, curveName);
				}
				if (this.PrivateValue != null)
				{
					// The private key also carries both coordinates, which may be null when only
					// the scalar is known.
					this.PrivateKey = new EcPrivateKey(this.PrivateValue, this.PublicX, this.PublicY, curve, curveName);
				}
			}
			catch (Exception)
			{
				string message = "Could not validate EC key data.";
				throw new PgpException(280, message);
			}
		}

		/// <summary>
		/// Size comes from the private scalar when present, otherwise from PublicX, and is 0 with
		/// neither.
		/// </summary>
		public override int GetKeySize()
		{
			if (this.PrivateValue != null)
			{
				return this.PrivateValue.BitLength();
			}
			if (this.PublicX != null)
			{
				return this.PublicX.BitLength();
			}
			return 0;
		}

		/// <summary>
		/// Domain parameters of a curve id; an unsupported curve throws error 280.
		/// </summary>
		public static EcDomainParameters GetCurveParameters(int curve)
		{
			CurveDefinition domain;
			try
			{
				domain = CurveDefinition.Get(curve);
			}
			catch (Exception ex)
			{
				throw new PgpException(280, ex.Message);
			}
			if (domain == null)
			{
				throw new PgpException(280, "Error decoding key: Unsupported EC curve.");
			}
			return new EcDomainParameters(new EcCurve(new PrimeField(new BigIntegerValue(1, domain.Prime)), new BigIntegerValue(1, domain.A), new BigIntegerValue(1, domain.B), null), new EcPoint(new BigIntegerValue(1, domain.Gx), new BigIntegerValue(1, domain.Gy)), new BigIntegerValue(1, domain.Order), domain.Cofactor);
		}

		/// <summary>
		/// Only the three NIST names map to ids; every other name, including the secp*k1 curves,
		/// returns -1.
		/// </summary>
		public static int CurveIdFromName(string name)
		{
			if (name == null)
			{
				return -1;
			}
			if (string.Equals(name, "nistp256", StringComparison.OrdinalIgnoreCase))
			{
				return 0;
			}
			if (string.Equals(name, "nistp384", StringComparison.OrdinalIgnoreCase))
			{
				return 1;
			}
			if (string.Equals(name, "nistp521", StringComparison.OrdinalIgnoreCase))
			{
				return 2;
			}
			return -1;
		}

		/// <summary>
		/// Returns null for -1 and for any id not listed.
		/// </summary>
		public static string CurveNameFromId(int algorithm)
		{
			string result = null;
			if (algorithm == -1)
			{
				return result;
			}
			if (algorithm == 0)
			{
				return "nistp256";
			}
			else if (algorithm == 1)
			{
				return "nistp384";
			}
			else if (algorithm == 2)
			{
				return "nistp521";
			}
			else if (algorithm == 7)
			{
				return "secp160k1";
			}
			else if (algorithm == 8)
			{
				return "secp192k1";
			}
			else if (algorithm == 9)
			{
				return "secp224k1";
			}
			else if (algorithm == 10)
			{
				return "secp256k1";
			}
			return result;
		}

		/// <summary>
		/// Compares the curve values with each supported curve, so the result depends on the
		/// values and not on a name; -1 when none matches.
		/// </summary>
		public static int CurveIdFromParameters(EcDomainParameters curve)
		{
			if (curve == null)
			{
				return -1;
			}
			CurveDefinition ecc = new CurveDefinition(EcKey.ToByteArray(((PrimeField)curve.Curve().Field()).Characteristic()), EcKey.ToByteArray(curve.Curve().CoefficientA()), EcKey.ToByteArray(curve.Curve().CoefficientB()), EcKey.ToByteArray(curve.Generator().AffineX()), EcKey.ToByteArray(curve.Generator().AffineY()), EcKey.ToByteArray(curve.Order()), curve.Cofactor());
			int[] curveIds = new int[] { 0, 1, 2, 7, 8, 9, 10 };
			foreach (int curveId in curveIds)
			{
				if (ecc.SameCurve(CurveDefinition.Get(curveId)))
				{
					return curveId;
				}
			}
			return -1;
		}

		/// <summary>
		/// Null-tolerant conversion to bytes; a null value gives null.
		/// </summary>
		protected internal static byte[] ToByteArray(BigIntegerValue value)
		{
			if (value == null)
			{
				return null;
			}
			return value.ToByteArray();
		}
	}
}
