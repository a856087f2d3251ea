namespace Ixvazo
{
	/// <summary>
	/// PKCS #10 certification request: the request info (y), the signature algorithm (l) and the
	/// signature bits (b).
	/// </summary>
	internal sealed class CertificateRequestAsn : Asn1Sequence
	{
		internal CertificateRequestInfo y = new CertificateRequestInfo();

		internal AlgorithmIdentifier2 l = new AlgorithmIdentifier2();

		internal Asn1BitString b = new Asn1BitString();

		public CertificateRequestAsn()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			y.WriteTo(encoder);
			l.WriteTo(encoder);
			b.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = y.DecodeFrom(data, offset);
			if (!y.complete)
			{
				return offset;
			}
			offset = l.DecodeFrom(data, offset);
			if (!l.complete)
			{
				return offset;
			}
			offset = b.DecodeFrom(data, offset);
			if (!b.complete)
			{
				return offset;
			}
			return SkipEndOfContents(data, offset);
		}
	}

	/// <summary>
	/// The signed part of a certification request: version (y), subject (x), subject public key
	/// (l) and the attributes (fiw, context tag 0, written only when its header is included).
	/// </summary>
	internal sealed class CertificateRequestInfo : Asn1Sequence
	{
		internal VersionNumber y = new VersionNumber();

		internal RawNameSequence x = new RawNameSequence();

		internal SubjectPublicKeyInfo l = new SubjectPublicKeyInfo();

		internal AttributeSet fiw = new AttributeSet();

		public CertificateRequestInfo()
		{
			expectedTag = 48;
			fiw.SetExpectedTag(160);
			fiw.SetIncludeHeader(false);
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			y.WriteTo(encoder);
			x.WriteTo(encoder);
			l.WriteTo(encoder);
			if (fiw.IsIncludeHeader())
			{
				fiw.SetExpectedTag(160);
				fiw.WriteTo(encoder);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = y.DecodeFrom(data, offset);
			if (!y.complete)
			{
				return offset;
			}
			offset = x.DecodeFrom(data, offset);
			if (!x.complete)
			{
				return offset;
			}
			offset = l.DecodeFrom(data, offset);
			if (!l.complete)
			{
				return offset;
			}
			if (offset < data.Length && ReadByte(data, offset) == 160)
			{
				fiw.SetIncludeHeader(true);
				offset = fiw.DecodeFrom(data, offset);
				if (!fiw.complete)
				{
					return offset;
				}
			}
			return SkipEndOfContents(data, offset);
		}
	}
}
