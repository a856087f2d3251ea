namespace Ixvazo
{
	/// <summary>
	/// PKCS #10 certification request: the request info (y), the signature algorithm (l) and the
	/// signature bits (b).
	/// </summary>
	internal sealed class CertificateRequestAsn : Asn1Sequence
	{
		internal CertificateRequestInfo RequestInfo = new CertificateRequestInfo();

		internal AlgorithmIdentifier2 SignatureAlgorithm = new AlgorithmIdentifier2();

		internal Asn1BitString Signature = new Asn1BitString();

		public CertificateRequestAsn()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			RequestInfo.WriteTo(encoder);
			SignatureAlgorithm.WriteTo(encoder);
			Signature.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = RequestInfo.DecodeFrom(data, offset);
			if (!RequestInfo.complete)
			{
				return offset;
			}
			offset = SignatureAlgorithm.DecodeFrom(data, offset);
			if (!SignatureAlgorithm.complete)
			{
				return offset;
			}
			offset = Signature.DecodeFrom(data, offset);
			if (!Signature.complete)
			{
				return offset;
			}
			return SkipEndOfContents(data, offset);
		}
	}

	/// <summary>
	/// The signed part of a certification request: version (y), subject (x), subject public key
	/// (l) and the attributes (Attributes, context tag 0, written only when its header is
	/// included).
	/// </summary>
	internal sealed class CertificateRequestInfo : Asn1Sequence
	{
		internal VersionNumber Version = new VersionNumber();

		internal RawNameSequence Subject = new RawNameSequence();

		internal SubjectPublicKeyInfo SubjectPublicKeyInfo = new SubjectPublicKeyInfo();

		internal AttributeSet Attributes = new AttributeSet();

		public CertificateRequestInfo()
		{
			expectedTag = 48;
			Attributes.SetExpectedTag(160);
			Attributes.SetIncludeHeader(false);
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			Subject.WriteTo(encoder);
			SubjectPublicKeyInfo.WriteTo(encoder);
			if (Attributes.IsIncludeHeader())
			{
				Attributes.SetExpectedTag(160);
				Attributes.WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			offset = Subject.DecodeFrom(data, offset);
			if (!Subject.complete)
			{
				return offset;
			}
			offset = SubjectPublicKeyInfo.DecodeFrom(data, offset);
			if (!SubjectPublicKeyInfo.complete)
			{
				return offset;
			}
			if (offset < data.Length && ReadByte(data, offset) == 160)
			{
				Attributes.SetIncludeHeader(true);
				offset = Attributes.DecodeFrom(data, offset);
				if (!Attributes.complete)
				{
					return offset;
				}
			}
			return SkipEndOfContents(data, offset);
		}
	}
}
