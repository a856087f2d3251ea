/*
 * Decodes and encodes a SEQUENCE (tag 48) of a version, an algorithm identifier and key octets,
 * followed by optional attributes tagged 160. Bytes left between the attributes and the end of the
 * content are kept in trailingBytes and written back after the attributes, so they survive a
 * decode and re-encode.
 */
using System;

namespace Ixvazo
{
	internal class PrivateKeyInfo : Asn1Sequence
	{
		private bool attributesChecked;

		internal byte[] trailingBytes;

		internal VersionNumber Version = new VersionNumber();

		internal PrivateKeyAlgorithmIdentifier PrivateKeyAlgorithm = new PrivateKeyAlgorithmIdentifier();

		internal PrivateKeyNull PrivateKey = new PrivateKeyNull();

		internal AttributeSet Attributes = new AttributeSet();

		public PrivateKeyInfo()
		{
			expectedTag = 48;
			// Attributes start absent; decoding turns them on only when a 160 byte follows the
			// key.
			Attributes.SetIncludeHeader(false);
			Attributes.expectedTag = 160;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			PrivateKeyAlgorithm.WriteTo(encoder);
			PrivateKey.WriteTo(encoder);
			if (Attributes.IsIncludeHeader())
			{
				Attributes.SetExpectedTag(160);
				Attributes.WriteTo(encoder);
			}
			if (trailingBytes != null)
			{
				encoder.WriteRaw(trailingBytes);
			}
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// The content end is worked out up front: offset 10 with contentLength 50 gives 60.
			int end = offset + contentLength;
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			offset = PrivateKeyAlgorithm.DecodeFrom(data, offset);
			if (!PrivateKeyAlgorithm.complete)
			{
				return offset;
			}
			offset = PrivateKey.DecodeFrom(data, offset);
			if (!PrivateKey.complete)
			{
				return offset;
			}
			// Reaching the end exactly means there are no attributes or trailing bytes.
			if (offset == end)
			{
				offset = SkipEndOfContents(data, offset);
				return offset;
			}
			if (!attributesChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectAttributes(data, offset);
			}
			if (Attributes.IsIncludeHeader())
			{
				offset = Attributes.DecodeFrom(data, offset);
			}
			// Trailing bytes are copied only when the whole content lies within the buffer.
			if (offset < end && end <= data.Length)
			{
				trailingBytes = StringHelper.CopyRange(data, offset, end - offset);
				offset = end;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}

		private void DetectAttributes(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 160)
			{
				Attributes.SetIncludeHeader(true);
			}
			attributesChecked = true;
		}
	}
}
