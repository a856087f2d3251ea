/*
 * Decodes a SEQUENCE (tag 48) of an object identifier followed by content wrapped in tag 160. The
 * identifier picks the inner type: a UTF-8 string for one value, an octet string for another, and
 * a generic sequence that does not check its tag for any other. Writing emits the identifier and
 * wrapped content in that order.
 */
using System;

namespace Ixvazo
{
	internal sealed class OtherName : Asn1Sequence
	{
		internal Asn1ObjectId Oid = new Asn1ObjectId();

		internal TaggedContent Content = new TaggedContent(160);

		public OtherName()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Oid.WriteTo(encoder);
			Content.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Oid.DecodeFrom(data, offset);
			if (!Oid.complete)
			{
				return offset;
			}
			// The comparison is exact on the dotted string, so any other spelling falls through to
			// the generic branch.
			if (Oid.objectId.Equals("1.3.6.1.4.1.311.20.2.3"))
			{
				offset = Content.DecodeInto(data, offset, new Asn1Utf8String());
				if (!Content.complete)
				{
					return offset;
				}
			}
			else if (Oid.objectId.Equals("1.3.6.1.4.1.311.25.1"))
			{
				offset = Content.DecodeInto(data, offset, new Asn1OctetString());
				if (!Content.complete)
				{
					return offset;
				}
			}
			else
			{
				// Any other type is read whole, so the offset stays after this name.
				Asn1Sequence value = new Asn1Sequence();
				value.SetCheckTag(false);
				offset = Content.DecodeInto(data, offset, value);
				if (!Content.complete)
				{
					return offset;
				}
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
