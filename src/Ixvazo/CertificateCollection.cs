/*
 * Models a SEQUENCE (tag 48) of a certificate entry, an algorithm identifier and a bit string,
 * written and read in that fixed order. Decoding halts at the first part still incomplete and
 * returns the offset it reached; after the third part the offset is passed through
 * SkipEndOfContents.
 */
namespace Ixvazo
{
	internal sealed class CertificateCollection : Asn1Sequence
	{
		internal CertificateEntry CertificateEntry = new CertificateEntry();

		internal PlainAlgorithmIdentifier ReservedSlot = new PlainAlgorithmIdentifier();

		internal Asn1BitString Trailer = new Asn1BitString();

		public CertificateCollection()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			CertificateEntry.WriteTo(encoder);
			ReservedSlot.WriteTo(encoder);
			Trailer.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = CertificateEntry.DecodeFrom(data, offset);
			if (!CertificateEntry.complete)
			{
				return offset;
			}
			offset = ReservedSlot.DecodeFrom(data, offset);
			if (!ReservedSlot.complete)
			{
				return offset;
			}
			offset = Trailer.DecodeFrom(data, offset);
			if (!Trailer.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
