namespace Ixvazo
{
	using System.Formats.Asn1;

	/// <summary>
	/// Elliptic-curve private key: the scalar, the public coordinates when known, the domain
	/// parameters and the curve OID.
	/// </summary>
	internal sealed class EcPrivateKey : IExtendedProvider, AsymmetricKey, IReadable, IProvider
	{
		protected internal BigIntegerValue PrivateValue;
		protected internal BigIntegerValue PublicX;
		protected internal BigIntegerValue PublicY;

		private EcDomainParameters parameters;

		private string curveName;

		/// <summary>
		/// x and y may be null when only the scalar is known; Encode reads them without a null
		/// check.
		/// </summary>
		public EcPrivateKey(BigIntegerValue d, BigIntegerValue x, BigIntegerValue y, EcDomainParameters parameters, string curveName)
		{
			this.PrivateValue = d;
			this.PublicX = x;
			this.PublicY = y;
			this.parameters = parameters;
			this.curveName = curveName;
		}

		public BigIntegerValue GetPrivateValue()
		{
			return this.PrivateValue;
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
		/// PKCS#8 with an ECPrivateKey (version 1, the scalar, and the uncompressed point as [1]);
		/// the scalar and both coordinates are padded to the field size of the named curve.
		/// </summary>
		public byte[] Encode()
		{
			CertificateKey key = new CertificateKey();
			key.SetAlgorithm(this.curveName);
			key.privateScalar = CertificateKey.PadLeft(this.PrivateValue.ToByteArray(), key.GetKeySize());
			key.publicX = CertificateKey.PadLeft(this.PublicX.ToByteArray(), key.GetKeySize());
			key.publicY = CertificateKey.PadLeft(this.PublicY.ToByteArray(), key.GetKeySize());
			AsnWriter inner = new AsnWriter(AsnEncodingRules.DER);
			inner.PushSequence();
			inner.WriteInteger(1);
			inner.WriteOctetString(key.privateScalar);
			Asn1Tag publicTag = new Asn1Tag(TagClass.ContextSpecific, 1, true);
			inner.PushSequence(publicTag);
			inner.WriteBitString(key.EncodePoint(false));
			inner.PopSequence(publicTag);
			inner.PopSequence();
			AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
			writer.PushSequence();
			writer.WriteInteger(0);
			writer.PushSequence();
			writer.WriteObjectIdentifier("1.2.840.10045.2.1");
			writer.WriteObjectIdentifier(this.curveName);
			writer.PopSequence();
			writer.WriteOctetString(inner.Encode());
			writer.PopSequence();
			return writer.Encode();
		}

		public EcDomainParameters GetCurveParameters()
		{
			return this.parameters;
		}
	}
}
