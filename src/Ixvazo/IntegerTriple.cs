/*
 * A SEQUENCE (tag 48) of three big integers, First, Second and Third, written and decoded in that
 * order.
 */
namespace Ixvazo
{
	internal sealed class IntegerTriple : Asn1Sequence
	{
		internal Asn1BigInteger First = new Asn1BigInteger();

		internal Asn1BigInteger Second = new Asn1BigInteger();

		internal Asn1BigInteger Third = new Asn1BigInteger();

		public IntegerTriple()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			First.WriteTo(encoder);
			Second.WriteTo(encoder);
			Third.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Each integer must finish before the next starts; an incomplete one makes decoding
			// return the offset reached, and only after all three is SkipEndOfContents applied.
			offset = First.DecodeFrom(data, offset);
			if (!First.complete)
			{
				return offset;
			}
			offset = Second.DecodeFrom(data, offset);
			if (!Second.complete)
			{
				return offset;
			}
			offset = Third.DecodeFrom(data, offset);
			if (!Third.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
