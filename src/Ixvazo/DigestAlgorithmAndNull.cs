/*
 * Pairs an algorithm identifier with a NullEnd octet-string value inside a SEQUENCE (tag 48),
 * writing and reading them in that order.
 */
namespace Ixvazo
{
	internal sealed class DigestAlgorithmAndNull : Asn1Sequence
	{
		internal AlgorithmIdentifier DigestAlgorithm = new AlgorithmIdentifier();

		internal NullEnd NullParameter = new NullEnd();
		/// <summary>
		/// h and w are read-only views returning the DigestAlgorithm and NullParameter objects
		/// themselves.
		/// </summary>
		internal AlgorithmIdentifier h { get { return DigestAlgorithm; } }
		internal NullEnd w { get { return NullParameter; } }

		public DigestAlgorithmAndNull()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			DigestAlgorithm.WriteTo(encoder);
			NullParameter.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Stops at the first incomplete part, returning the offset reached.
			offset = DigestAlgorithm.DecodeFrom(data, offset);
			if (!DigestAlgorithm.complete)
			{
				return offset;
			}
			offset = NullParameter.DecodeFrom(data, offset);
			if (!NullParameter.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
