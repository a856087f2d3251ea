namespace Ixvazo
{
	using System.Formats.Asn1;

	/// <summary>
	/// Elliptic-curve public key: the point, the domain parameters and the curve OID.
	/// </summary>
	internal sealed class EcPublicKey : IExtendedSource, Certificate, IReadable, IProvider
	{
		private EcPoint point;
		private EcDomainParameters parameters;
		private string curveName;

		/// <summary>
		/// The parameter order is (x, y); EcKey.Load passes its PublicX and PublicY.
		/// </summary>
		public EcPublicKey(BigIntegerValue x, BigIntegerValue y, EcDomainParameters parameters, string curveName)
		{
			this.point = new EcPoint(x, y);
			this.parameters = parameters;
			this.curveName = curveName;
		}

		public EcPoint GetPoint()
		{
			return this.point;
		}

		public string GetAlgorithmName()
		{
			return "IdEcPublicKey";
		}

		public string GetFormat()
		{
			return "";
		}

		/// <summary>
		/// SubjectPublicKeyInfo with the named curve and the uncompressed point, each coordinate
		/// padded to the curve's field size.
		/// </summary>
		public byte[] Encode()
		{
			CertificateKey key = new CertificateKey();
			key.SetAlgorithm(this.curveName);
			key.publicX = CertificateKey.PadLeft(this.point.AffineX().ToByteArray(), key.GetKeySize());
			key.publicY = CertificateKey.PadLeft(this.point.AffineY().ToByteArray(), key.GetKeySize());
			byte[] publicKeyValue = key.EncodePoint(false);
			AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
			writer.PushSequence();
			writer.PushSequence();
			writer.WriteObjectIdentifier("1.2.840.10045.2.1");
			writer.WriteObjectIdentifier(this.curveName);
			writer.PopSequence();
			writer.WriteBitString(publicKeyValue);
			writer.PopSequence();
			return writer.Encode();
		}

		public EcDomainParameters GetCurveParameters()
		{
			return this.parameters;
		}

		/// <summary>
		/// Two keys are equal when both coordinates and the curve name match; the parameters object
		/// is not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is EcPublicKey))
			{
				return false;
			}
			EcPublicKey xkey = (EcPublicKey)obj;
			if (!this.point.AffineX().Equals(xkey.point.AffineX()) || !this.point.AffineY().Equals(xkey.point.AffineY()))
			{
				return false;
			}
			return this.curveName.Equals(xkey.curveName);
		}

		public override int GetHashCode()
		{
			return this.point.AffineX().GetHashCode() ^ this.point.AffineY().GetHashCode();
		}
	}
}
