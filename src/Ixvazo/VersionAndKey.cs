/*
 * A SEQUENCE (tag 48) of a version number and an EncryptedContentInfo, written in that order and
 * decoded back the same way.
 */
using System;

namespace Ixvazo
{
	internal sealed class VersionAndKey : Asn1Sequence
	{
		internal VersionNumber Version = new VersionNumber();

		internal EncryptedContentInfo Key = new EncryptedContentInfo();

		public VersionAndKey()
		{
			expectedTag = 48;
		}

		public override void WriteTo(BerCodec output)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			Key.WriteTo(encoder);
			encoder.SetPendingTag(expectedTag);
			output.WriteEncodedPart(encoder.EncodeToPart());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// Decoding stops at the offset reached when either part is incomplete;
			// SkipEndOfContents runs only after both finish.
			offset = Version.DecodeFrom(data, offset);
			if (!Version.complete)
			{
				return offset;
			}
			offset = Key.DecodeFrom(data, offset);
			if (!Key.complete)
			{
				return offset;
			}
			offset = SkipEndOfContents(data, offset);
			return offset;
		}
	}
}
