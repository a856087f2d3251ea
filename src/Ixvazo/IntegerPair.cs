/*
 * A SEQUENCE (tag 48) of two big integers, First then Second, written in that order and read back
 * in the same order.
 */
namespace Ixvazo
{
	internal sealed class IntegerPair : Asn1Sequence
	{
		internal Asn1BigInteger First = new Asn1BigInteger();

		internal Asn1BigInteger Second = new Asn1BigInteger();

		public IntegerPair()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			First.WriteTo(encoder);
			Second.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Returns early with the offset reached if First or Second is still incomplete.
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
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
