/*
 * An element tagged 4 whose decode skips its whole content without reading it.
 */
namespace Ixvazo
{
	internal sealed class RawOctetString : Asn1Sequence
	{
		public RawOctetString()
		{
			expectedTag = 4;
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			complete = true;
			return offset + contentLength;
		}
	}
}
