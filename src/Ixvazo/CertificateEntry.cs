/*
 * Represents a SEQUENCE (tag 48) of a version number, a signed certificate body and an
 * IndefiniteElement, encoded and decoded in that order.
 */
using System;

namespace Ixvazo
{
	internal sealed class CertificateEntry : Asn1Sequence
	{
		internal VersionNumber Version = new VersionNumber();

		internal SignedCertificateBody CertificateBody = new SignedCertificateBody();

		internal IndefiniteElement Extras = new IndefiniteElement();

		public CertificateEntry()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			CertificateBody.WriteTo(encoder);
			Extras.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Each part must be complete before the next is read; otherwise the offset reached so
			// far is returned.
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			offset = CertificateBody.DecodeFrom(data, offset);
			if (!CertificateBody.complete)
			{
				return offset;
			}
			offset = Extras.DecodeFrom(data, offset);
			if (!Extras.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
