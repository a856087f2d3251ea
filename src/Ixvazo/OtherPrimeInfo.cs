/*
 * A SEQUENCE (tag 48) of three integers, Prime, Exponent and Coefficient, written and decoded in
 * that fixed order.
 */
namespace Ixvazo
{
	internal sealed class OtherPrimeInfo : Asn1Sequence
	{
		internal Asn1Integer Prime = new Asn1Integer();

		internal Asn1Integer Exponent = new Asn1Integer();

		internal Asn1Integer Coefficient = new Asn1Integer();

		public OtherPrimeInfo()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Prime.WriteTo(encoder);
			Exponent.WriteTo(encoder);
			Coefficient.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// An incomplete integer ends decoding at the offset reached; SkipEndOfContents runs
			// only once all three are complete.
			offset = Prime.DecodeFrom(data, offset);
			if (!Prime.complete)
			{
				return offset;
			}
			offset = Exponent.DecodeFrom(data, offset);
			if (!Exponent.complete)
			{
				return offset;
			}
			offset = Coefficient.DecodeFrom(data, offset);
			if (!Coefficient.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
