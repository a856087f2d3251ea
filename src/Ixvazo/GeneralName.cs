/*
 * Reads and writes one context-tagged name whose low four tag bits select its form. Forms 1, 2 and
 * 6 carry text, form 7 carries four bytes shown as a dotted address, and form 0 is an OtherName
 * from which one identifier's UTF-8 content is taken as text. The decoded form number is kept in
 * TagNumber, and header and content lengths are copied from the inner element.
 */
using System;

namespace Ixvazo
{
	internal sealed class GeneralName : Asn1Sequence
	{
		internal string Value = "";

		internal int TagNumber;

		public GeneralName()
		{
			expectedTag = 160;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			encoder.SetPendingTag(expectedTag);
			// Only the low four bits matter: an expectedTag of 0x82 gives form 2, and 0x87 gives
			// form 7.
			TagNumber = expectedTag & 0xF;
			switch (expectedTag & 0xF)
			{
			case 1:
			case 2:
			case 6:
				encoder.WriteRaw(StringHelper.GetBytes(Value));
				break;
			case 7:
			{
				string[] parts = StringHelper.Split(Value, ".");
				if (parts.Length != 4)
				{
					throw new PgpException(Value + " not supported");
				}
				byte[] address = new byte[4]
				{
					(byte)(int.Parse(parts[0]) & 0xFF),
					(byte)(int.Parse(parts[1]) & 0xFF),
					(byte)(int.Parse(parts[2]) & 0xFF),
					(byte)(int.Parse(parts[3]) & 0xFF)
				};
				encoder.WriteRaw(address);
				break;
			}
			default:
				throw new PgpException("SubjectAltName:" + expectedTag + " not supported.");
			}
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		public override int DecodeFrom(byte[] data, int offset)
		{
			if (offset >= data.Length)
			{
				return offset;
			}
			int start = offset;
			Asn1Sequence element = null;
			int tagNumber = this.ReadByte(data, offset) & 0xF;
			TagNumber = tagNumber;
			switch (tagNumber)
			{
			case 0:
				element = new OtherName();
				break;
			case 1:
				element = new Asn1Ia5String();
				break;
			case 2:
				element = new Asn1Ia5String();
				break;
			case 6:
				element = new Asn1Ia5String();
				break;
			case 7:
				element = new Asn1OctetString();
				break;
			default:
				// Forms 3, 4, 5 and 8 are read whole but give no value.
				element = new Asn1Sequence();
				break;
			}
			// The tag kept for writing is rebuilt from the form number with bit 0x80 set, so
			// reading 0xA0 stores 0x80.
			expectedTag = (tagNumber | 0x80);
			element.SetExpectedTag(this.ReadByte(data, offset));
			offset = element.DecodeFrom(data, offset);
			if (!element.complete)
			{
				// On a partial read the offset goes back to the start, so nothing of this name
				// counts as consumed.
				return start;
			}
			if (tagNumber == 0 && ((OtherName)element).Oid.objectId.Equals("1.3.6.1.4.1.311.20.2.3"))
			{
				byte[] nameBytes = ((OtherName)element).Content.Inner.content;
				int length;
				// The text ends at the first zero byte or at the end of the array.
				for (length = 0; length < nameBytes.Length && nameBytes[length] != 0; length++)
				{
				}
				Value = StringHelper.GetUtf8String(nameBytes, 0, length);
			}
			else if (tagNumber == 7)
			{
				if (element.content.Length != 4)
				{
					throw new PgpException(446, "Error decoding.");
				}
				Value = (element.content[0] & 0xFF) + "." + (element.content[1] & 0xFF) + "." + (element.content[2] & 0xFF) + "." + (element.content[3] & 0xFF);
			}
			else if (tagNumber <= 2 || tagNumber == 6)
			{
				Value = StringHelper.GetString(element.content);
			}
			else
			{
				Value = null;
			}
			headerLength = element.headerLength;
			contentLength = element.contentLength;
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
