/*
 * Holds a SEQUENCE (tag 48) of a TbsCertificate, a signature algorithm identifier and a signature
 * bit string. If RawEncoding is set, writing emits those bytes unchanged and ignores the three
 * parts; otherwise the parts are encoded in order.
 */
namespace Ixvazo
{
	internal sealed class SignedCertificateBody : Asn1Sequence
	{
		internal TbsCertificate TbsCertificate = new TbsCertificate();

		/// <summary>
		/// d and Q hand back the same objects as TbsCertificate and SignatureAlgorithm, so setting
		/// d replaces TbsCertificate.
		/// </summary>
		internal TbsCertificate d { get { return TbsCertificate; } set { TbsCertificate = value; } }

		internal AlgorithmIdentifier2 SignatureAlgorithm = new AlgorithmIdentifier2();
		internal AlgorithmIdentifier2 Q { get { return SignatureAlgorithm; } }

		internal Asn1BitString SignatureValue = new Asn1BitString();

		internal byte[] RawEncoding;

		public SignedCertificateBody()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			if (RawEncoding != null)
			{
				output.WriteRaw(RawEncoding);
				return;
			}
			BerCodec encoder = new BerCodec();
			TbsCertificate.WriteTo(encoder);
			SignatureAlgorithm.WriteTo(encoder);
			SignatureValue.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Decoding stops at the first incomplete part, returning the offset reached.
			offset = TbsCertificate.DecodeFrom(data, offset);
			if (!TbsCertificate.complete)
			{
				return offset;
			}
			offset = SignatureAlgorithm.DecodeFrom(data, offset);
			if (!SignatureAlgorithm.complete)
			{
				return offset;
			}
			offset = SignatureValue.DecodeFrom(data, offset);
			if (!SignatureValue.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
