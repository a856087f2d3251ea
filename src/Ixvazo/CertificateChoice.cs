/*
 * Decodes and encodes one of two alternatives: a certificate body tagged 48 or a certificate
 * collection tagged 160, picked from the first byte seen. Decoding copies header length, content
 * length and completion from the chosen element and appends the bytes it consumed to EncodedBytes,
 * so the input form can be handed back. Writing emits whichever alternative is set, preferring the
 * certificate body, and fails with error 226 when neither is.
 */
namespace Ixvazo
{
	internal sealed class CertificateChoice : GenericElement
	{
		public const int ChoiceErrorCode = 226;

		internal SignedCertificateBody Certificate;

		internal SignedCertificateBody y { get { return Certificate; } }

		internal CertificateCollection ExtendedCertificate;

		internal ByteBuffer2 EncodedBytes = new ByteBuffer2(0);

		/// <summary>
		/// Set once the first byte has picked an alternative, so later calls skip the tag check.
		/// </summary>
		private bool choiceResolved;

		public CertificateChoice()
		{
		}

		public override void WriteTo(BerCodec output)
		{
			if (Certificate == null && ExtendedCertificate == null)
			{
				throw new PgpException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
			}
			if (Certificate != null)
			{
				Certificate.WriteTo(output);
			}
			else if (ExtendedCertificate != null)
			{
				ExtendedCertificate.WriteTo(output);
			}
		}

		public override int DecodeFrom(byte[] data, int offset)
		{
			if (complete)
			{
				return offset;
			}
			int start = offset;
			if (Certificate != null && Certificate.complete)
			{
				Certificate = null;
			}
			if (ExtendedCertificate != null && ExtendedCertificate.complete)
			{
				ExtendedCertificate = null;
			}
			if (!choiceResolved)
			{
				// With no byte to inspect, the choice is put off and the offset comes back
				// unchanged.
				if (offset >= data.Length)
				{
					EncodedBytes.Append(data, start, offset);
					return offset;
				}
				if (this.ReadByte(data, offset) == 160)
				{
					ExtendedCertificate = new CertificateCollection();
					ExtendedCertificate.expectedTag = 160;
					choiceResolved = true;
				}
				else if (this.ReadByte(data, offset) == 48)
				{
					Certificate = new SignedCertificateBody();
					choiceResolved = true;
				}
				else
				{
					throw new PgpException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
				}
			}
			if (ExtendedCertificate != null)
			{
				offset = ExtendedCertificate.DecodeFrom(data, offset);
				headerLength = ExtendedCertificate.headerLength;
				contentLength = ExtendedCertificate.contentLength;
				complete = ExtendedCertificate.complete;
			}
			else if (Certificate != null)
			{
				offset = Certificate.DecodeFrom(data, offset);
				headerLength = Certificate.headerLength;
				contentLength = Certificate.contentLength;
				complete = Certificate.complete;
			}
			EncodedBytes.Append(data, start, offset);
			return offset;
		}

		/// <summary>
		/// Returns the recorded input bytes when decoding finished and captured some, otherwise a
		/// fresh encoding from GetEncoded.
		/// </summary>
		public byte[] IsIncludeHeader()
		{
			if (complete && EncodedBytes.GetLength() > 0)
			{
				return EncodedBytes.ToByteArray();
			}
			return GetEncoded();
		}
	}
}
