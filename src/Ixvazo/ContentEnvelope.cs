/*
 * Encodes and decodes a SEQUENCE (tag 48) holding a version number, an encryption algorithm
 * identifier and a ContentInfo, in that order.
 */
namespace Ixvazo
{
	internal sealed class ContentEnvelope : Asn1Sequence
	{
		internal VersionNumber ContentType = new VersionNumber();

		internal EncryptionAlgorithmIdentifier EncryptionAlgorithm = new EncryptionAlgorithmIdentifier();

		internal ContentInfo Content = new ContentInfo();

		public ContentEnvelope()
		{
			expectedTag = 48;
		}

		/// <summary>
		/// Builds the ContentInfo around the given sink instead of the default one; the other two
		/// parts keep their defaults.
		/// </summary>
		public ContentEnvelope(IBufferSink sink)
		{
			expectedTag = 48;
			Content = new ContentInfo(sink);
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			ContentType.WriteTo(encoder);
			EncryptionAlgorithm.WriteTo(encoder);
			Content.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Decoding stops with the offset reached at the first part that is not complete.
			offset = ContentType.DecodeFrom(data, offset);
			if (!ContentType.complete)
			{
				return offset;
			}
			offset = EncryptionAlgorithm.DecodeFrom(data, offset);
			if (!EncryptionAlgorithm.complete)
			{
				return offset;
			}
			offset = Content.DecodeFrom(data, offset);
			if (!Content.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
