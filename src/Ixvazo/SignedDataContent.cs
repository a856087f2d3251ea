/*
 * Encodes and decodes a SEQUENCE (tag 48) of a version, a digest algorithm set, a ContentInfo,
 * optional certificates tagged 160, optional CRL data tagged 161 and a signer info set. Each
 * optional part is detected once from the next byte while decoding and written only when flagged
 * present. Writing always sets the version to 1 first, whatever value was decoded.
 */
using System;

namespace Ixvazo
{
	internal sealed class SignedDataContent : Asn1Sequence
	{
		private bool certificatesChecked;

		internal VersionNumber Version = new VersionNumber();

		internal DigestAlgorithmList DigestAlgorithms = new DigestAlgorithmList();

		internal ContentInfo CertificateList = new ContentInfo();

		private bool crlsChecked;

		internal CertificateChoiceSet Certificates = new CertificateChoiceSet();

		internal IndefiniteElement Crls = new IndefiniteElement();

		internal SignerInfoList SignerInfos = new SignerInfoList();

		public SignedDataContent()
		{
			expectedTag = 48;
			Certificates.expectedTag = 160;
			Crls.SetIncludeHeader(false);
		}

		/// <summary>
		/// Same setup as the default constructor, with the ContentInfo built around the given sink.
		/// </summary>
		public SignedDataContent(IBufferSink sink)
		{
			CertificateList = new ContentInfo(sink);
			expectedTag = 48;
			Certificates.expectedTag = 160;
			Crls.SetIncludeHeader(false);
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.Value = 1;
			Version.WriteTo(encoder);
			DigestAlgorithms.WriteTo(encoder);
			CertificateList.WriteTo(encoder);
			if (Certificates.IsIncludeHeader())
			{
				Certificates.SetExpectedTag(160);
				Certificates.WriteTo(encoder);
			}
			if (Crls.IsIncludeHeader())
			{
				Crls.SetExpectedTag(161);
				Crls.WriteTo(encoder);
			}
			SignerInfos.WriteTo(encoder);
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
			offset = DigestAlgorithms.DecodeFrom(data, offset);
			if (!DigestAlgorithms.complete)
			{
				return offset;
			}
			offset = CertificateList.DecodeFrom(data, offset);
			if (!CertificateList.complete)
			{
				return offset;
			}
			if (!certificatesChecked)
			{
				// Without a byte to check, decoding stops here and leaves both presence checks for
				// a later call.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectCertificates(data, offset);
			}
			if (Certificates.IsIncludeHeader())
			{
				// An incomplete certificate set returns at once, before the CRL check is made.
				offset = Certificates.DecodeFrom(data, offset);
				if (!Certificates.complete)
				{
					return offset;
				}
			}
			if (!crlsChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectCrls(data, offset);
			}
			if (Crls.IsIncludeHeader())
			{
				offset = Crls.DecodeFrom(data, offset);
				if (!Crls.complete)
				{
					return offset;
				}
			}
			offset = SignerInfos.DecodeFrom(data, offset);
			if (!SignerInfos.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}

		private void DetectCertificates(byte[] data, int offset)
		{
			// Any byte other than 160 means no certificate set is present, so decoding moves to
			// the CRL check.
			if (ReadByte(data, offset) == 160)
			{
				Certificates.SetIncludeHeader(true);
			}
			else
			{
				Certificates.SetIncludeHeader(false);
			}
			certificatesChecked = true;
		}

		private void DetectCrls(byte[] data, int offset)
		{
			// Likewise only a 161 byte marks CRL data present; otherwise the signer info set is
			// read next.
			if (ReadByte(data, offset) == 161)
			{
				Crls.SetIncludeHeader(true);
			}
			else
			{
				Crls.SetIncludeHeader(false);
			}
			crlsChecked = true;
		}
	}
}
