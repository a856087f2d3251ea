/*
 * Encodes a SEQUENCE (tag 48) of an object identifier, an optional element tagged 1 and an octet
 * string. While decoding, the byte after the identifier decides once whether the optional element
 * is present; writing includes it only when that flag is set.
 */
namespace Ixvazo
{
	internal sealed class Extension : Asn1Sequence
	{
		internal Asn1ObjectId ExtensionId = new Asn1ObjectId();

		/// <summary>
		/// Keeps the presence check from being repeated on later calls.
		/// </summary>
		private bool criticalChecked;

		internal Asn1Sequence Critical = new Asn1Sequence();

		internal Asn1OctetString ExtensionValue = new Asn1OctetString();

		public Extension()
		{
			expectedTag = 48;
			Critical.SetExpectedTag(1);
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			ExtensionId.WriteTo(encoder);
			if (Critical.IsIncludeHeader())
			{
				Critical.WriteTo(encoder);
			}
			ExtensionValue.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = ExtensionId.DecodeFrom(data, offset);
			if (!ExtensionId.complete)
			{
				return offset;
			}
			if (!criticalChecked)
			{
				// No byte to look at yet, so the check is put off.
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectCritical(data, offset);
			}
			if (Critical.IsIncludeHeader())
			{
				offset = Critical.DecodeFrom(data, offset);
			}
			offset = ExtensionValue.DecodeFrom(data, offset);
			if (!ExtensionValue.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}

		private void DetectCritical(byte[] data, int offset)
		{
			// A byte of 1, the tag the optional element expects, marks it present; any other byte
			// means the value comes next.
			if (ReadByte(data, offset) == 1)
			{
				Critical.SetIncludeHeader(true);
			}
			else
			{
				Critical.SetIncludeHeader(false);
			}
			criticalChecked = true;
		}
	}
}
